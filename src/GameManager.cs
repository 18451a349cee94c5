using System;
using System.IO;
using System.Text.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's one lasting object: holds the player, the race session, the kept ghost run and the
/// ads.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager Access;
    public static event Action VideoWasShowen;
    public static event Action FullScreenAdWasShowen;

    public PlayerData Player;
    public Painter painter;
    [HideInInspector]
    public bool Pause;
    public bool FirstLaunch;
    // 1 when the last race was won, -1 when lost.
    [HideInInspector]
    public int lastGameResult;

    GameSessionSettings session = new GameSessionSettings();
    CarGameManager.Ghost ghost;
    static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };
    static readonly string[] BotNames = { "Max", "Viktor", "Alex", "Nina", "Leo", "Kira", "Sam", "Dina", "Oleg", "Tom" };

    void Awake()
    {
        // A scene loaded again brings its own copy; the first one stays.
        if (Access != null && Access != this)
        {
            Destroy(gameObject);
            return;
        }
        Access = this;
        DontDestroyOnLoad(gameObject);
        Player = PlayerData.Load();
    }

    public GameSessionSettings GetSessionSettings()
    {
        return session;
    }

    /// <summary>
    /// The opponent drives the player's car model; strength 0 matches the player, each unit adds
    /// 10% to torque, top speed and acceleration rating. Its parts are picked among the variants
    /// up to the player's own, so each index exists on the model.
    /// </summary>
    public CarSettings MakeBot(CarSettings player, float strength)
    {
        CarSettings bot = JsonSerializer.Deserialize<CarSettings>(JsonSerializer.Serialize(player, json), json);
        float k = Mathf.Max(0.5f, 1 + strength * 0.1f);
        bot.EngineTorque *= k;
        bot.MaxSpeed *= k;
        bot.accelerationRating *= k;
        bot.fullName = BotNames[UnityEngine.Random.Range(0, BotNames.Length)];
        bot.BodyItem = UnityEngine.Random.Range(0, player.BodyItem + 1);
        bot.HoodItem = UnityEngine.Random.Range(0, player.HoodItem + 1);
        bot.RoofItem = UnityEngine.Random.Range(0, player.RoofItem + 1);
        bot.SpoilerItem = UnityEngine.Random.Range(0, player.SpoilerItem + 1);
        bot.WheelsItem = UnityEngine.Random.Range(0, player.WheelsItem + 1);
        int colors = Enum.GetValues(typeof(Painter.AwalibleColors)).Length;
        bot.BodyColor = (Painter.AwalibleColors)UnityEngine.Random.Range(0, colors);
        bot.WheelsColor = (Painter.AwalibleColors)UnityEngine.Random.Range(0, colors);
        return bot;
    }

    #region Ghost
    public void SaveGhost(CarGameManager.Ghost g)
    {
        ghost = g;
    }

    /// <summary>
    /// Writes the kept run for the level; the frame keys carry it, so the jagged arrays are left
    /// out and FramekeysToGhost rebuilds them on load.
    /// </summary>
    public void SaveGhost(string scene)
    {
        if (ghost == null)
        {
            return;
        }
        ghost.positions = ghost.rotations = null;
        ghost.wheelsPos = ghost.wheelsRot = null;
        File.WriteAllText(GhostPath(scene), JsonSerializer.Serialize(ghost, json));
        ghost = null;
    }

    public CarGameManager.Ghost GetGhost()
    {
        CarGameManager.Ghost g = JsonSerializer.Deserialize<CarGameManager.Ghost>(File.ReadAllText(GhostPath(SceneManager.GetActiveScene().name)), json);
        g.FramekeysToGhost();
        return g;
    }

    string GhostPath(string scene)
    {
        return Path.Combine(Application.persistentDataPath, scene + ".ghost.json");
    }
    #endregion

    #region Ads
    public void CheckAdsAndHash()
    {
        if (Player.DoUseAds())
        {
            AdNetwork.LoadInterstitial();
        }
    }

    public void CheckVideoAds()
    {
        AdNetwork.LoadRewardedVideo();
    }

    public bool isVideoAdReady()
    {
        return AdNetwork.IsRewardedVideoReady();
    }

    public void ShowVideo()
    {
        AdNetwork.ShowRewardedVideo(() => { if (VideoWasShowen != null) VideoWasShowen(); });
    }

    public bool isFullscreenAdReady()
    {
        return AdNetwork.IsInterstitialReady();
    }

    public void ShowFullscreenAd()
    {
        AdNetwork.ShowInterstitial(() => { if (FullScreenAdWasShowen != null) FullScreenAdWasShowen(); });
    }
    #endregion
}
