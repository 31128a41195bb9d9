/*
 * Plays the end credits. A static list of lines is loaded once by Initialize; each Credits
 * instance builds a column of text and image items starting just below the screen and scrolls them
 * up every frame. When Forest._creditsBackerIndex is set, it draws a single backer's page (paper,
 * tree picture, name and two description lines) instead of the list. Both views fade in only after
 * the hero has stood still for a while, tracked by _heroStayTimer, which also switches the hero's
 * texture offset after one second.
 */
using UnityEngine;
using System.Collections.Generic;

public class Credits : GUIBase
{
	float _textWidth, _textX;
	const float _originalTextWidth = 600f;
	const float _scrollSpeedConst = 60f;
	const float _fastScrollSpeedConst = 360f;
	static float _scrollSpeed = _scrollSpeedConst;
	static float _fastScrollSpeed = _fastScrollSpeedConst;
	static List<string> _credits;
	List<CreditsItem> _creditsList;
	Texture2D _paperBackTex, _treeTex;
	int _treeTexIndex = -1;
	static float _initialHeroPos;
	float _heroStayTimer;
	float _heroPosition;
	float _time;

	public static void Initialize()
	{
		// Must run before any Credits component wakes, since Awake reads the static _credits.
		_credits = Parsing.ParseCreditsList(Forest._pledgersSetting["list"]);
		
		World._styles[World.Styles.CREDITS].RecalcSize();
		UIControls.Initialize();
	}

	void Awake()
	{
		UpdateScale();
		// Speeds are in pixels per second scaled by screen height: at twice the original height
		// the speeds become 120 and 720.
		_scrollSpeed = _scrollSpeedConst * Screen.height / _originalScreenHeight;
		_fastScrollSpeed = _fastScrollSpeedConst * Screen.height / _originalScreenHeight;
		_paperBackTex = Resources.Load("Credits/paper_texture") as Texture2D;
		
		_creditsList = new List<CreditsItem>();
		for (int creditsIndex = 0; creditsIndex < _credits.Count; ++creditsIndex)
		{
			float newItemY;
			// The first item starts at the bottom edge of the screen, and each later one starts at
			// the previous item's bottom, so the column begins fully hidden.
			if (_creditsList.Count == 0)
				newItemY = Screen.height;
			else
				newItemY = _creditsList[_creditsList.Count - 1].bottomY;
			
			CreditsItem creditsItem;
			// An entry such as "[[name]]" is an image; the constructor strips two characters from
			// each end and loads "Credits/name". Images that fail to load are left out of the
			// list.
			if (_credits[creditsIndex].StartsWith("[["))
			{
				creditsItem = new CreditsItem(string.Empty, newItemY, _credits[creditsIndex]);
				if (creditsItem.texture != null)
					_creditsList.Add(creditsItem);
				else
					Debug.Log("EXCEPTION: texture '" + _credits[creditsIndex] + " doesn't exist.");
			}
			else
			{
				creditsItem = new CreditsItem(_credits[creditsIndex], newItemY);
				_creditsList.Add(creditsItem);
			}
		}
	}

	void Update()
	{
		if (Forest._creditsBackerIndex != null)
			_time += Time.deltaTime;
		
		if (_creditsList.Count != 0)
		{
			UpdateScale();

			for (int i = 0; i < _creditsList.Count; ++i)
			{
				CreditsItem item = _creditsList[i];
				item.ScaleAndMove();
				// CreditsItem is a struct, so the updated copy has to be written back or the move
				// is lost.
				_creditsList[i] = item;
			}
		}

		// The timer counts only while the hero's x is unchanged between frames; any movement
		// restarts it.
		if (World._hero._posX == _heroPosition)
			_heroStayTimer += Time.deltaTime;
		else
			_heroStayTimer = 0f;
		
		if (_heroStayTimer > 1f)
			World._hero._renderer.materials[1].mainTextureOffset = new Vector2(0.75f, 0f);
		else
			World._hero._renderer.materials[1].mainTextureOffset = new Vector2(0f, 0f);
		
		_heroPosition = World._hero._posX;
	}

	protected override void UpdateSizes()
	{
		World._styles[World.Styles.CREDITS].RecalcSize();
		_textWidth = _scaleY * _originalTextWidth;
		_textX = _screenCenterX - _textWidth / 2f;
	}

	void OnGUI()
	{
		if (Forest._creditsBackerIndex == null)
		{
			float alpha = 0f;
			if (_heroStayTimer > 3f)
			{
				// Fades in over half a second: a timer of 3.25 s gives alpha 0.5.
				alpha = (_heroStayTimer - 3f) / 0.5f;
				if (alpha > 1f) alpha = 1f;
			}
			else
				return;
			
			GUI.color = new Color(1f, 1f, 1f, alpha);
			for (int i = 0; i < _creditsList.Count; ++i)
			{
				if (_creditsList[i].texture == null)
					GUI.Label(new Rect(Screen.width / 40, _creditsList[i].topY, _textWidth, Screen.height),
						_creditsList[i].text, World._styles[World.Styles.CREDITS].style);
				else
					GUI.DrawTexture(new Rect(Screen.width / 80, _creditsList[i].topY,
						_creditsList[i].sizeX, _creditsList[i].sizeY), _creditsList[i].texture);
			}
		}
		else if (Forest._creditsBackerIndex != null)
		{
			float alpha = 0f;
			if (_heroStayTimer > 2f)
			{
				alpha = (_heroStayTimer - 2f) / 0.5f;
				if (alpha > 1f) alpha = 1f;
			}
			else
				return;
			
			GUI.color = new Color(1f, 1f, 1f, alpha);
			int pledgerId = Forest._creditsBackerIndex.Value;
			// The backer entry must hold at least three parts separated by "###"; fewer makes
			// texts[1] or texts[2] throw.
			string[] texts = Forest._pledgers[pledgerId].Split(new string[1]{"###"}, System.StringSplitOptions.None);
			string name = texts[0].Trim();
			string line1 = texts[1].Trim();
			string line2 = texts[2].Trim();
			// One of 32 tree pictures is chosen by id, e.g. id 33 gives index 1 and loads
			// "Credits/tree2"; it is reloaded only when the index changes.
			if (_treeTexIndex != pledgerId % 32)
			{
				_treeTexIndex = pledgerId % 32;
				_treeTex = Resources.Load("Credits/tree" + (_treeTexIndex + 1).ToString()) as Texture2D;
			}
			// The positions below are given in original-screen pixels and multiplied by this
			// factor.
			float scaleY = Screen.height / _originalScreenHeight;
			
			// фон бумаги
			float x = Screen.width / 2 - 319f * scaleY;
			float y = 0f * scaleY;
			float width = 640f * scaleY;
			float height = _originalScreenHeight * scaleY;
			GUI.DrawTexture(new Rect(x, y, width, height), _paperBackTex);
			
			// дерево
			x = Screen.width / 2 - 195f * scaleY;
			y = 34f * scaleY;
			width = 410f * scaleY;
			height = 410f * scaleY;
			GUI.DrawTexture(new Rect(x, y, width, height), _treeTex);
			
			// имя
			x = Screen.width / 2 - 295f * scaleY;
			y = 434f * scaleY;
			width = 610f * scaleY;
			height = 200f * scaleY;
			GUI.Label(new Rect(x, y, width, height), name, World._styles[World.Styles.CREDITS_TREE_NAME].style);
			
			// описание
			x = Screen.width / 2 - 185f * scaleY;
			y = 534f * scaleY;
			width = 410f * scaleY;
			height = 410f * scaleY;
			string pledgerDescription = line1 + "\n" + line2;
			GUI.Label(new Rect(x, y, width, height), pledgerDescription, World._styles[World.Styles.CREDITS_TREE].style);
			
			GUI.color = new Color(1f, 1f, 1f, 1f);
		}
	}

	struct CreditsItem
	{
		public string text;
		public float topY, bottomY;
		public Texture2D texture;
		public float textureX;
		public float sizeX, sizeY;
		float prevScreenHeight, prevTopY;

		/// <summary>
		/// An empty textureName makes a text item sized by the CREDITS style; otherwise the name is
		/// a bracketed image name.
		/// </summary>
		public CreditsItem(string newText, float newTopY, string textureName = "")
		{
			text = newText;
			prevTopY = topY = newTopY;
			prevScreenHeight = Screen.height;
			if (textureName == string.Empty)
			{
				sizeY = World._styles[World.Styles.CREDITS].style.CalcSize(new GUIContent(text)).y;
				sizeX = 0f;
				texture = null;
				textureX = 0f;
			}
			else
			{
				textureName = textureName.Substring(2);
				textureName = textureName.Substring(0, textureName.Length - 2);
				texture = Resources.Load("Credits/" + textureName) as Texture2D;
				if (texture != null)
				{
					sizeX = texture.width * _scaleY;
					textureX = _screenCenterX - sizeX / 2f;
					sizeY = texture.height * _scaleY;
				}
				else
					sizeY = textureX = sizeX = 0f;
				// Image items get a 10-pixel scaled gap below them, including images that failed
				// to load.
				sizeY += 10f * _scaleY;
			}
			bottomY = topY + sizeY;
		}

		public void ScaleAndMove()
		{
			// Rescales the previous position to the current screen height before moving: top 300
			// at height 600 becomes 600 at height 1200.
			topY = Screen.height * prevTopY / prevScreenHeight;
			// Holding Space scrolls at the fast speed.
			if (Input.GetKey(KeyCode.Space))
				topY -= _fastScrollSpeed * Time.deltaTime;
			else
				topY -= _scrollSpeed * Time.deltaTime;
			// Sizes are recomputed each frame so items follow style and scale changes; each item
			// moves on its own and is not re-chained to its neighbour.
			if (texture == null)
			{
				sizeY = World._styles[World.Styles.CREDITS].style.CalcSize(new GUIContent(text)).y;
			}
			else
			{
				sizeX = texture.width * _scaleY;
				textureX = _screenCenterX - sizeX / 2f;
				sizeY = texture.height * _scaleY;
			}
			bottomY = topY + sizeY;
			prevTopY = topY;
			prevScreenHeight = Screen.height;
		}
	}

}
