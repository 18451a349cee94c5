// Stand-in for CodeStage.AntiCheat's ObscuredPrefs: preferences kept in one JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public static class ObscuredPrefs
	{
		static string folder;
		static Dictionary<string, string> prefs;

		// Read again whenever the data folder changes.
		static Dictionary<string, string> Prefs
		{
			get
			{
				if (prefs == null || folder != Application.persistentDataPath)
				{
					folder = Application.persistentDataPath;
					prefs = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
				}
				return prefs;
			}
		}

		static string FilePath
		{
			get { return Path.Combine(folder, "prefs.json"); }
		}

		static void Set(string key, string value)
		{
			Prefs[key] = value;
			Directory.CreateDirectory(folder);
			// Every set rewrites the whole file at once as plain JSON text, whereas the real
			// ObscuredPrefs keeps its values encrypted in PlayerPrefs.
			File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
		}

		static string Get(string key)
		{
			string value;
			return Prefs.TryGetValue(key, out value) ? value : null;
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, value.ToString("R", CultureInfo.InvariantCulture));
		}

		public static float GetFloat(string key, float defaultValue = 0)
		{
			string value = Get(key);
			return value == null ? defaultValue : float.Parse(value, CultureInfo.InvariantCulture);
		}

		public static void SetString(string key, string value)
		{
			Set(key, value);
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Get(key) ?? defaultValue;
		}
	}
}
