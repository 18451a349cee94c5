// Stand-in for the ad network service: loads an ad while online, "shows" it by printing and reports it watched.
using System;
using UnityEngine;

public static class AdNetwork
{
	static bool interstitial, rewardedVideo;

	/// <summary>A fresh start of the game has no ads loaded.</summary>
	internal static void Reset()
	{
		interstitial = rewardedVideo = false;
	}

	public static void LoadInterstitial()
	{
		interstitial = interstitial || Load("interstitial");
	}

	public static bool IsInterstitialReady()
	{
		return interstitial;
	}

	public static void ShowInterstitial(Action onClosed)
	{
		if (Show(ref interstitial, "interstitial")) onClosed();
	}

	public static void LoadRewardedVideo()
	{
		rewardedVideo = rewardedVideo || Load("rewarded video");
	}

	public static bool IsRewardedVideoReady()
	{
		return rewardedVideo;
	}

	public static void ShowRewardedVideo(Action onWatched)
	{
		if (Show(ref rewardedVideo, "rewarded video")) onWatched();
	}

	static bool Load(string ad)
	{
		bool online = Application.internetReachability != NetworkReachability.NotReachable;
		Debug.Log("[Ads] " + (online ? "loaded " : "offline, not loaded: ") + ad);
		return online;
	}

	// An ad is shown once, then has to be loaded again.
	static bool Show(ref bool ready, string ad)
	{
		Debug.Log("[Ads] " + (ready ? "shows " : "nothing to show: ") + ad);
		bool shown = ready;
		ready = false;
		return shown;
	}
}
