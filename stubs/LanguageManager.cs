// Stand-in for SmartLocalization's LanguageManager: the loaded language's strings by key.
using System.Collections.Generic;

namespace SmartLocalization
{
	public class LanguageManager
	{
		public static readonly LanguageManager Instance = new LanguageManager();
		// The loaded language's strings; empty until the host loads some.
		public readonly Dictionary<string, string> LanguageDatabase = new Dictionary<string, string>();

		// The key itself when no string is loaded for it.
		public string GetTextValue(string key)
		{
			string value;
			return LanguageDatabase.TryGetValue(key, out value) ? value : key;
		}
	}
}
