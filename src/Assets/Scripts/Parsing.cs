/*
 * Turns settings XML and compact delimited strings into dictionaries, lists, vectors and colours,
 * reading numbers with World._culture, and also makes weighted random picks and mouth open/close
 * timing for speech. The XML walkers recurse down to leaf text nodes and key each value by its
 * parent element name. The embedded variant keys by the grandparent name plus an optional running
 * counter held in the static _index, which persists between calls and is never reset in this
 * class.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class Parsing {

	public static int _index;

	//parse xml by nodes recursively
	public static void ParseSettingsXml( Dictionary<string, string> settings, XmlNodeList nodes, string language = "", bool readAttributes = false ) {
		// Leaf values are stored under the parent element's name. With no language, repeated names
		// concatenate, e.g. two <title> leaves "Ab" and "c" give "Abc", and attributes become
		// name_attribute keys. With a language, only elements whose name ends in _language are
		// stored, e.g. "title_en" for "en", and a later duplicate overwrites an earlier one.
		for ( int i=0; i<nodes.Count; i++ ) {
			if ( nodes[i].NodeType != XmlNodeType.Comment ) {
				if ( nodes[i].HasChildNodes ) {
					ParseSettingsXml( settings, nodes[i].ChildNodes, language, readAttributes );
				}
				else {
					if ( nodes[i].Value != string.Empty && nodes[i].NodeType != XmlNodeType.Comment ) {
						//language neutral xml segment
						if ( language == string.Empty ) {
							if ( settings.ContainsKey(nodes[i].ParentNode.Name) ) {
								settings[nodes[i].ParentNode.Name] += nodes[i].Value;
							} else {
								settings[nodes[i].ParentNode.Name] = nodes[i].Value;
							}

							if ( readAttributes ) {
								//parse node attributes
								for ( int j=0; j<nodes[i].ParentNode.Attributes.Count; j++ ) {
									settings[nodes[i].ParentNode.Name+"_"+nodes[i].ParentNode.Attributes[j].Name] = nodes[i].ParentNode.Attributes[j].Value;
								}
							}
						} else {
							//language specific xml segment, defined by passed language parameter
							string[] parentTagName = nodes[i].ParentNode.Name.Split('_');
							// Split keeps the text after the last underscore, so a name with no
							// underscore is compared whole against the language.
							if ( parentTagName[parentTagName.Length-1] == language ) {
								settings[nodes[i].ParentNode.Name] = nodes[i].Value;
							}
						}
					}
				}
			}
		}
	}

	public static void ParseEmbeddedSettingsXml( Dictionary<string, string> settings, XmlNodeList nodes, string language = "", bool readAttributes = false, bool useIndex = false ) {
		// This is the same walk as ParseSettingsXml, but the key is the grandparent name, then the
		// current _index when useIndex is set, then an underscore and the parent name; e.g.
		// <item><name>x</name></item> with _index 2 gives "item2_name".
		for ( int i=0; i<nodes.Count; i++ ) {
			if ( nodes[i].NodeType != XmlNodeType.Comment ) {
				if ( nodes[i].HasChildNodes ) {
					ParseEmbeddedSettingsXml( settings, nodes[i].ChildNodes, language, readAttributes, useIndex );
				} else {
					if ( nodes[i].Value != string.Empty && nodes[i].NodeType != XmlNodeType.Comment ) {
						//language neutral xml segment
						string tagName = nodes[i].ParentNode.ParentNode.Name;
						if ( useIndex ) {
							tagName += _index.ToString( World._culture );
						}
						tagName += "_"+nodes[i].ParentNode.Name;

						if ( language == string.Empty ) {
							if ( settings.ContainsKey(tagName) ) {
								settings[tagName] += nodes[i].Value;
							} else {
								settings[tagName] = nodes[i].Value;
							}

							if ( readAttributes ) {
								//parse node attributes
								for ( int j=0; j<nodes[i].ParentNode.Attributes.Count; j++ ) {
									settings[ tagName+"_"+nodes[i].ParentNode.Attributes[j].Name ] = nodes[i].ParentNode.Attributes[j].Value;
								}
							}

							//increase index if it's last child
							if ( nodes[i].ParentNode.ParentNode.LastChild == nodes[i].ParentNode ) {
								_index ++;
							}
						} else {
							string[] parentTagName = nodes[i].ParentNode.Name.Split('_');
							if ( parentTagName[parentTagName.Length-1] == language ) {
								settings[tagName] = nodes[i].Value;
							}
						}
					}
				}
			}
		}
	}

	// parse items string into dictionary
	public static Dictionary<string, float> ParseItemsString( string itemsString, float defaultValue = 100 ) {
		Dictionary<string, float> itemsInfo = new Dictionary<string, float>();
		// Entries are separated by ';' and name from value by ','. E.g. "a,5;b" gives a=5 and
		// b=defaultValue. An entry with more than one comma also gets defaultValue, and a repeated
		// name keeps the last value.
		string[] items = itemsString.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
		foreach( string item in items ) {
			string[] itemInfo = item.Split(',');
			if ( itemInfo.Length == 2 ) {
				itemsInfo[ itemInfo[0] ] = Convert.ToSingle(itemInfo[1], World._culture);
			} else {
				itemsInfo[ itemInfo[0] ] = defaultValue;
			}
		}
		return itemsInfo;
	}

	// pass a string to determine the starting letter sequence for probability selection
	public static string RandomItem( Dictionary<string, float> probabilities, string keyStart = "" ) {
		//get total probability sum
		float totalProbability = 0.0f;
		// Adds up the weights of keys whose leading non-digit prefix equals keyStart, e.g. "s12"
		// has the prefix "s". With an empty keyStart the prefix is never built, so every key
		// counts.
		foreach( KeyValuePair< string, float > item in probabilities ) {
			string itemKeyStart = string.Empty;
			if ( keyStart != string.Empty ) {
				for ( int i=0; i<item.Key.Length; i++ ) {
					if ( !Char.IsNumber(item.Key[i]) ) {
						itemKeyStart += item.Key[i];
					} else {
						break;
					}
				}
			}
			if ( itemKeyStart == keyStart ) {
				totalProbability += item.Value;
			}
		}

		float randomValue;
		// For these four prefixes the draw comes from HouseBuilder._houseRandom.Next, with the
		// total truncated to int; all other prefixes draw a float from Unity's global generator.
		if ( keyStart == "s" || keyStart == "b" || keyStart == "us" || keyStart == "ub" ) {
			randomValue = HouseBuilder._houseRandom.Next(0, (int)totalProbability);
		} else {
			randomValue = UnityEngine.Random.Range(0.0f, totalProbability);
		}

		//get item
		float tmpTotalProbability = 0.0f;
		string chosen = string.Empty;
		// Walks the same matching keys in dictionary enumeration order, keeping a running sum, and
		// returns the first key whose sum reaches the drawn value; e.g. with weights a=30, b=70
		// and a draw of 45 it picks b. Returns an empty string if no key matches.
		foreach( KeyValuePair< string, float > item in probabilities ) {
			string itemKeyStart = string.Empty;
			if ( keyStart != string.Empty ) {
				for ( int i=0; i<item.Key.Length; i++ ) {
					if ( !Char.IsNumber(item.Key[i]) ) {
						itemKeyStart += item.Key[i];
					} else {
						break;
					}
				}
			}
			if ( itemKeyStart == keyStart ) {
				tmpTotalProbability += item.Value;
				if ( randomValue <= tmpTotalProbability ) {
					chosen = item.Key;
					break;
				}
			}
		}

		return chosen;
	}

	public static List<string> EnumerateTextSegments( string text ) {
		List<string> segments = new List<string>();
		// Empty pieces are dropped, so leading, trailing or doubled markers give no empty
		// segments.
		string[] textSegments = text.Split( new string[] { "###" }, StringSplitOptions.RemoveEmptyEntries );
		foreach( string segment in textSegments ) {
			segments.Add( segment );
		}
		return segments;
	}

	/// <summary>
	/// One step of the mouth animation: whether the mouth is open, how long the step lasts, and a
	/// start index into the text.
	/// </summary>
	public struct SpeechSegment {
		public bool open;
		public float time;
		public int start;
	}

	/// <summary>
	/// The list is bracketed by closed pauses, the first with start -1 and the last with start
	/// equal to the text length. "..." adds a single one-second closed segment between them, and
	/// empty text gives only the two pauses.
	/// </summary>
	public static List<SpeechSegment> EnumerateSpeechSegments( string text ) {
		List<SpeechSegment> segments = new List<SpeechSegment>();
		int letterCount = 0;
		int startIndex = 0;
		SpeechSegment pause = new SpeechSegment();
		pause.open = false;
		pause.time = Hero._speakPauseTime;
		pause.start = -1;
		segments.Add( pause );
		
		if ( text == "..." ) {
			pause.time = 1.0f;
			pause.start = 0;
			segments.Add( pause );
		} else if ( text != string.Empty ) {
			for ( int i=0; i<text.Length; i++ ) {
				//if there's a new word style the mouth to the open position
				if ( Char.IsWhiteSpace(text[i]) || (Char.IsPunctuation(text[i]) && text[i] != '-') ) {
					SpeechSegment word = new SpeechSegment();
					word.open = !segments[segments.Count-1].open;
					word.time = Hero._speakTalkTime;
					word.start = startIndex;
					segments.Add( word );

					//if character after word end is letter/number or dash
					if ( i < text.Length-1 && !Char.IsWhiteSpace(text[i+1]) && !Char.IsPunctuation(text[i+1]) ) {
						//add pause
						SpeechSegment utterPause = new SpeechSegment();
						utterPause.open = false;
						utterPause.time = Hero._speakPauseTime;
						utterPause.start = startIndex;
						segments.Add( utterPause );
						startIndex = i+1;
					}
					letterCount = 0;
				} else if ( text[i] != '-' ) {
					letterCount ++;
					//each three letters style the mouth to the opposite position
					if ( letterCount == 3 ) {
						SpeechSegment part = new SpeechSegment();
						part.open = !segments[segments.Count-1].open;
						part.time = Hero._speakTalkTime;
						part.start = startIndex;
						segments.Add( part );
						letterCount = 0;
					}
				}
			}
		}

		pause.time = Hero._speakPauseTime;
		pause.start = text.Length;
		segments.Add( pause );
		return segments;
	}

	// Convert a string into int array
	public static int[] StringToIntArray( string stringToParse ) {
		// Empty pieces from doubled or trailing commas are skipped, so "1,,2," gives [1, 2]; a
		// non-numeric piece makes Convert throw.
		string[] numbers = stringToParse.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
		int[] intArray = new int[numbers.Length];
		for ( int i=0; i<numbers.Length; i++ ) {
			intArray[i] = Convert.ToInt32(numbers[i], World._culture);
		}
		return intArray;
	}

	// Convert a string into int list
	public static List<int> StringToIntList( string stringToParse ) {
		List<int> intList = new List<int>();
		string[] numbers = stringToParse.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
		for ( int i=0; i<numbers.Length; i++ ) {
			intList.Add( Convert.ToInt32(numbers[i], World._culture) );
		}
		return intList;
	}

	// Convert a string into float array
	public static float[] StringToFloatArray( string stringToParse ) {
		string[] numbers = stringToParse.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
		float[] floatArray = new float[numbers.Length];
		for ( int i=0; i<numbers.Length; i++ ) {
			floatArray[i] = Convert.ToSingle(numbers[i], World._culture);
		}
		return floatArray;
	}

	//Parse int list into string
	public static string IntListToString( List<int> numbers ) {
		string stringValue = string.Empty;
		for ( int i=0; i<numbers.Count; i++ ) {
			// Every number is followed by a comma, the last one included, e.g. [1,2] gives "1,2,",
			// which StringToIntList reads back unchanged.
			stringValue += numbers[i].ToString( World._culture )+",";
		}
		return stringValue;
	}

	//Parse string column into string list
	public static List<string> StringColumnToList( string column ) {
		List<string> stringCell = new List<string>();
		// Splits only on a newline followed by a tab, so other line breaks stay inside an item.
		string[] lines = column.Split( new string[] { "\n\t" }, StringSplitOptions.RemoveEmptyEntries );
		for ( int i=0; i<lines.Length; i++ ) {
			stringCell.Add( lines[i] );
		}
		return stringCell;
	}

	// Convert a string into Vector2 List
	public static List<Vector2> StringToVector2List( string stringToParse ) {
		List<Vector2> vector2List = new List<Vector2>();
		// Pairs are separated by ';' and coordinates by ','; e.g. "1,2;3.5,4" gives (1,2) and
		// (3.5,4). A pair that lacks a coordinate throws on the index.
		string[] vectors = stringToParse.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
		for ( int i=0; i<vectors.Length; i++ ) {
			string[] vector = vectors[i].Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
			float x = Convert.ToSingle(vector[0],World._culture);
			float y = Convert.ToSingle(vector[1],World._culture);
			vector2List.Add( new Vector2(x, y) );
		}
		return vector2List;
	}

	// Convert "249,218,189" into Color
	public static Color StringToColor( string colorStr ) {
		// Channels are integers from 0 to 255, scaled to 0-1, and alpha is left at 1. Input with
		// fewer than three parts throws.
		string[] colors = colorStr.Split(',');
		int r = Convert.ToInt32(colors[0], World._culture);
		int g = Convert.ToInt32(colors[1], World._culture);
		int b = Convert.ToInt32(colors[2], World._culture);
		return new Color(r/255f,g/255f,b/255f);
	}

	//Convert string with segments marked with # into list of segments
	public static List<string> ParseCreditsList( string stringToParse ) {
		// Empty pieces are kept, so blank segments inside the list survive; only a leading or
		// trailing marker, checked on the trimmed text, drops the first or last piece. E.g.
		// "###A######B###" gives "A", "", "B". The split uses the untrimmed text, so any
		// whitespace before a leading marker is the piece that gets dropped.
		string[] segments = stringToParse.Split(new string[] {"###"}, StringSplitOptions.None);
		List<string> list = new List<string>();
		int start = 0;
		int end = segments.Length;

		stringToParse = stringToParse.Trim();
		if ( stringToParse.StartsWith("###") ) {
			start = 1;
		}

		if ( stringToParse.EndsWith("###") ) {
			end = segments.Length - 1;
		}

		for ( int i=start; i<end; i++ ) {
			list.Add(segments[i]);
		}

		return list;
	}
}
