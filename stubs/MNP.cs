// Stand-in for MNPlugin's native dialogs: prints what a device would show.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MNPlugin
{
	public static class MNP
	{
		public static void ShowPreloader(string title, string message)
		{
			Debug.Log("[Preloader] shown: " + title + " " + message);
		}

		public static void HidePreloader()
		{
			Debug.Log("[Preloader] hidden");
		}
	}

	public class MNPopup
	{
		readonly string title, message;
		readonly List<string> buttons = new List<string>();

		public MNPopup(string title, string message)
		{
			this.title = title;
			this.message = message;
		}

		// With no one to press a button, the actions are only listed.
		public void AddAction(string title, Action action)
		{
			buttons.Add(title);
		}

		public void Show()
		{
			Debug.Log("[Popup] " + title + ": " + message + " [" + string.Join("] [", buttons) + "]");
		}
	}
}
