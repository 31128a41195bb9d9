/*
 * xUnit tests drive game start-up through GameRun.Fresh, whose run object takes input and exposes
 * the log and the rendered screen. They check that the auth form rejects serial numbers and leaves
 * settings unloaded, and that a first launch on a non-Android platform logs a failed language read
 * yet picks English. They also check that ReadSettings decodes an encoded file and merges an
 * included one, and that settings XML is flattened into one dictionary.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;
using Xunit;

public class StartTests {
	[Fact]
	public void AuthFormRefusesEverySerialNumber() {
		GameRun.Fresh(run => {
			run.Input("click OK");
			Assert.Contains("Show AUTH_FORM.", run.Log);
			Assert.Contains("Label \"The serial number is invalid.\\nIf you need help, write to support@brameno.com.\"", run.Screen());

			run.Input("type ABC-123", "click OK");
			string screen = run.Screen();
			Assert.Contains("TextField \"ABC-123\"", screen);
			Assert.Contains("The serial number is invalid.\\nIf you need help", screen);
			// Even after a typed serial, the state stays on the form and no settings are loaded.
			Assert.Equal(World.States.AUTH_FORM, World._state);
			Assert.Null(World._settings);
		});
	}

	[Fact]
	public void FirstLaunchOffAndroidStartsInEnglish() {
		GameRun.Fresh(run => {
			Assert.Contains("EXCEPTION: an error occured while trying to read 'Language' setting.", run.Log);
			Assert.Contains("Current language = EN.", run.Log);
			Assert.DoesNotContain("an error occured while trying to run the application", run.Log);
			run.Input("click OK");
			Assert.Contains("The serial number is invalid.", run.Screen());
		}, platform: "LinuxPlayer");
	}

	static string Encrypt(string xml) {
		byte[] bytes = Encoding.UTF8.GetBytes(xml);
		byte[] key = Encryption._resourcesKeyBytes;
		// Each byte is XORed with the key, cycling through it, so with a 3-byte key byte 5 uses
		// key[2].
		for (int i = 0; i < bytes.Length; i++) bytes[i] ^= key[i % key.Length];
		// The "<xml>" prefix followed by Base64 is the encoded form that ReadSettings is expected
		// to decode.
		return "<xml>" + System.Convert.ToBase64String(bytes);
	}

	[Fact]
	public void ReadSettingsDecryptsAndIncludes() {
		GameRun.Fresh(run => {
			string settingsFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Resources", "Settings");
			Directory.CreateDirectory(settingsFolder);
			File.WriteAllText(Path.Combine(settingsFolder, "main.xml"), Encrypt("<s><a>1</a><b>main</b><include>parent</include></s>"));
			File.WriteAllText(Path.Combine(settingsFolder, "parent.xml"), "<p><b>parent</b><c>3</c></p>");
			// Points dataPath two levels above Settings, at the random folder that holds
			// Resources.
			Application.dataPath = Path.GetDirectoryName(Path.GetDirectoryName(settingsFolder));

			var settings = new Dictionary<string, string>();
			Assert.True(World.ReadSettings("main", settings));
			Assert.Equal("1", settings["a"]);
			// Main's own "b" wins over the included file's "b", while "c" comes only from the
			// included file.
			Assert.Equal("main", settings["b"]);
			Assert.Equal("3", settings["c"]);

			Assert.False(World.ReadSettings("absent", new Dictionary<string, string>()));
			Assert.Contains("File 'absent' does not exist.", run.Log);
			File.WriteAllText(Path.Combine(settingsFolder, "broken.xml"), "<s><a>1</a>");
			Assert.False(World.ReadSettings("broken", new Dictionary<string, string>()));
			Assert.Contains("EXCEPTION: an error occured while trying to read settings from file 'broken'.", run.Log);
		});
	}

	[Fact]
	public void ParsingFlattensNestedSettings() {
		var document = new XmlDocument();
		document.LoadXml("<settings><group><a>1</a><!-- note --><inner><b>x</b></inner></group><a>2</a><c_EN>en</c_EN></settings>");
		var settings = new Dictionary<string, string>();
		Parsing.ParseSettingsXml(settings, document.ChildNodes);
		// Repeated keys are concatenated in document order: "1" from group, then "2".
		Assert.Equal("12", settings["a"]);
		Assert.Equal("x", settings["b"]);
		Assert.Equal("en", settings["c_EN"]);
		// Three keys means the comment and the container elements add no entries.
		Assert.Equal(3, settings.Count);
	}
}
