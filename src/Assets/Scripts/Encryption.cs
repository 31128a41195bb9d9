using UnityEngine;
using System;
using System.Text;

public class Encryption {
	const string _resourcesKey = "Knock-knock";
	public static byte[] _resourcesKeyBytes;

	public static void ReadResourcesKey() {
		_resourcesKeyBytes = Encoding.UTF8.GetBytes(_resourcesKey);
	}

	// xmlText is "<xml>" and then, in base 64, the bytes of the XML XORed with the key
	public static string DecryptXorXml(string xmlText, byte[] key) {
		// Everything after the "<xml>" prefix is decoded as base 64 without checking that the
		// prefix is present. Invalid base 64 makes Convert throw FormatException.
		byte[] bytes = Convert.FromBase64String(xmlText.Substring("<xml>".Length));
		for (int i = 0; i < bytes.Length; i++) {
			// The key repeats every key.Length bytes, so an empty key makes the modulo throw.
			// XORing again with the same key restores the input.
			bytes[i] ^= key[i % key.Length];
		}
		return Encoding.UTF8.GetString(bytes);
	}

	public static void CheckSerialNumber(string serialNumber) {
		World._console.AddLog("Check serial number.");
		AuthForm authForm = AuthForm._scriptObject.GetComponent<AuthForm>();
		switch (LicenceServer.Check(serialNumber)) {
			case LicenceServer.Answers.VALID:
				UnityEngine.Object.Destroy(AuthForm._scriptObject);
				World.InitializeAndStart();
				break;
			case LicenceServer.Answers.INVALID:
				authForm.ShowMessage(AuthForm._invalid);
				break;
			case LicenceServer.Answers.DISABLED:
				authForm.ShowMessage(AuthForm._disabled);
				break;
			default:
				authForm.ShowMessage(AuthForm._error);
				break;
		}
	}
}
