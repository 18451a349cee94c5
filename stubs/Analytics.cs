// Stand-in for the analytics service: prints each event and its values.
using System.Collections.Generic;
using UnityEngine;

public static class Analytics
{
	public static void LogEvent(string name, Dictionary<string, object> values = null)
	{
		string text = "[Analytics] " + name;
		if (values != null)
			foreach (KeyValuePair<string, object> pair in values)
				text += " " + pair.Key + "=" + pair.Value;
		Debug.Log(text);
	}
}
