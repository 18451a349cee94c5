/*
 * Plays a captured sequence of render textures as a looping animation in a RawImage, fades a
 * full-size view in and out, pauses the game clock, and shares one frame as a screenshot with a
 * money reward. SetParameters must supply the frames and rate before Play starts the clock. Update
 * then keeps index on the shown frame, and Share reads from that frame. Both share methods end in
 * GetMoneyForShare, which keeps the last paid share time in ObscuredPrefs through the timestamp
 * helpers.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GIFPlayer : MonoBehaviour {

    [HideInInspector]
    public RenderTexture[] sequence;

    public GameObject PauseIcon;
    public RawImage destination;
    public RawImage fullGif;
    /// <summary>
    /// Set only by Play; until then Update leaves destination alone.
    /// </summary>
    bool play = false;
    float startTime = 0f;
    int index = 0;
    /// <summary>
    /// Seconds per frame, set by SetParameters as 1 / fps.
    /// </summary>
    float diff;
    private bool WasShared;

    Color start;
    Color white = Color.white;

    public RenderTexture renderTexture;

    #region gif color
    /// <summary>
    /// Each frame moves the colour part of the way to the target, for about one real second.
    /// Unscaled time keeps the fade running while PlayPauseGif holds timeScale at 0. At 60 fps each
    /// step closes 6/60 = 10% of the gap, so after 60 steps about 0.2% remains.
    /// </summary>
    private IEnumerator ChangeImageColor(Color to)
    {
        float time = 1f;
        while(time > 0)
        {
           fullGif.color = Color.Lerp(fullGif.color, to, Time.unscaledDeltaTime * 6f);
            time -= Time.unscaledDeltaTime;
            yield return null;
        }
    }

    public void PlayBigGif()
    {
        // Saved so CloseBigGif can fade back to the colour the image had before it opened.
        start = fullGif.color;
        StartCoroutine(ChangeImageColor(white));
    }

    public void CloseBigGif()
    {
        StartCoroutine(ChangeImageColor(start));
        // Closing also puts the clock back to normal speed, whatever PlayPauseGif or SetupTime
        // left it at.
        Time.timeScale = 1;
    }

    public void ShareBigGif()
    {
        var screenShot = new Texture2D(Screen.width, Screen.height);
        // ReadPixels copies from the active render target, so renderTexture is made active for the
        // read and cleared right after.
        RenderTexture.active = renderTexture;
        screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);

        screenShot.Apply();
        RenderTexture.active = null;

        UM_ShareUtility.ShareMedia(string.Empty, "#SkidRally http://games.example/needforskid", screenShot);
        GetMoneyForShare();
    }
    #endregion

    bool playing = true;
    float prevTimeScale;
    /// <summary>
    /// Toggles between paused and running. The scale in use before pausing is restored on resume,
    /// so a scale set by SetupTime survives a pause.
    /// </summary>
    public void PlayPauseGif()
    {
        if (playing)
        {
            PauseIcon.SetActive(true);
            prevTimeScale = Time.timeScale;
            Time.timeScale = 0;
            playing = false;
        }
        else
        {
            Time.timeScale = prevTimeScale;
            playing = true;
            PauseIcon.SetActive(false);
        }
    }

    /// <summary>
    /// Sets a new time scale and clears the paused state, so the next PlayPauseGif call pauses.
    /// </summary>
    public void SetupTime(float newTime)
    {
        playing = true;
        Time.timeScale = newTime;
        PauseIcon.SetActive(false);
    }

    DateTime ReadTimestamp(string key, DateTime def)
    {
        // A missing key yields "0", which maps to def. Any other stored text must be a number
        // written by WriteTimestamp, or Convert.ToInt64 throws.
        var str = ObscuredPrefs.GetString(key, "0");
        var val = Convert.ToInt64(str);
        if (val == 0)
        {
            return def;
        }
        return DateTime.FromBinary(val);
    }

    void WriteTimestamp(string key, DateTime time)
    {
        // ToBinary keeps the DateTime kind, so FromBinary in ReadTimestamp rebuilds the same
        // value.
        ObscuredPrefs.SetString(key, time.ToBinary().ToString());
    }

    public void GetMoneyForShare()
    {
        // A share within 5 minutes of the stored one is not paid; with none stored, the default
        // lies far enough back for the first share to be paid.
        if((UnbiasedTime.Instance.Now() - ReadTimestamp("lastShare", DateTime.MinValue)).TotalMinutes < 5)
        {
            WasShared = true;
        }
        // Pays 500 at most once per instance, and only once 5 minutes have passed since the stored
        // share.
        if (!WasShared)
        {
            WasShared = true;
            WriteTimestamp("lastShare", UnbiasedTime.Instance.Now());
            GameManager.Access.Player.AddMoney(500);
        }
    }

    public void Share()
    {
        Texture2D screenShot = new Texture2D(Screen.width, Screen.height);
        // Captures whichever frame Update showed last.
        RenderTexture.active = sequence[index];
        screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);

        screenShot.Apply();
        RenderTexture.active = null;

        UM_ShareUtility.ShareMedia(string.Empty, "#SkidRally http://games.example/needforskid", screenShot);
        GetMoneyForShare();
    }

    void Update()
    {
        // One frame every diff seconds of real time, looping.
        if (play)
        {
            // Example: at 10 fps diff is 0.1, so 2.35 s after Play gives frame 23, which wraps to
            // 3 in a 20-frame sequence. Real time keeps the animation moving while timeScale is 0.
            index = (int)((Time.realtimeSinceStartup - startTime) / diff) % sequence.Length;
            destination.texture = sequence[index];
        }
    }

    public void Play()
    {
        destination.texture = sequence[0];
        destination.SetNativeSize();
        destination.rectTransform.sizeDelta = new Vector2(750, 0);
        // The float cast keeps the ratio fractional: 1920/1080 gives 1.78 rather than the integer
        // 1.
        GetComponent<AspectRatioFitter>().aspectRatio = (float)Screen.width / Screen.height;
        play = true;
        startTime = Time.realtimeSinceStartup;
    }
    public void SetParameters(int fps, RenderTexture[] sprites)
    {
        diff = 1f / fps;
        sequence = sprites;
    }
}
