// Stand-in for the social sharing utility (posts through a sign-in service): prints what it posts and calls back.
using System;
using System.IO;
using SA.Common.Models;
using SA.GIF;
using UnityEngine;

namespace TelnetroGame.BasicCalalogue.NativeSharingUtility
{
	public static class Share
	{
		public static void Facebook(Recorder recorder, string message, Action<Result> callback)
		{
			Post("Facebook", message, recorder, callback);
		}

		public static void Facebook(string path, string message, Action<Result> callback)
		{
			Post("Facebook", message, path, callback);
		}

		public static void Twitter(Recorder recorder, string message, Action<Result> callback)
		{
			Post("Twitter", message, recorder, callback);
		}

		public static void Twitter(string path, string message, Action<Result> callback)
		{
			Post("Twitter", message, path, callback);
		}

		static void Post(string site, string message, Recorder recorder, Action<Result> callback)
		{
			int frames = recorder.Frames.Length;
			Debug.Log("[" + site + "] posts \"" + message + "\" with " + frames + " recorded frames");
			callback(new Result(frames > 0));
		}

		static void Post(string site, string message, string path, Action<Result> callback)
		{
			bool found = File.Exists(path);
			Debug.Log("[" + site + "] posts \"" + message + "\" with " + path + (found ? " (" + new FileInfo(path).Length + " bytes)" : " (missing)"));
			callback(new Result(found));
		}
	}
}
