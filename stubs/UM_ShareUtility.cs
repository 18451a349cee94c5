// Stand-in for the system share sheet: prints what a device would share.
using UnityEngine;

public static class UM_ShareUtility
{
	public static void ShareMedia(string caption, string message)
	{
		Debug.Log("[Share sheet] " + caption + " " + message);
	}

	public static void ShareMedia(string caption, string message, Texture2D texture)
	{
		Debug.Log("[Share sheet] " + caption + " " + message + " with a " + texture.width + "x" + texture.height + " image");
	}

	public static void WhatsappShare(string link)
	{
		Debug.Log("[Share sheet] WhatsApp: " + link);
	}
}
