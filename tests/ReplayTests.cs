/*
 * Tests replay zones, the GIF recorder and player, sharing, and the share reward. The constructor
 * redirects Console.Out into a StringWriter, and Dispose restores it. Sharing and upload results
 * are read from that log, such as "[Share sheet]" and "[Preloader] hidden" lines. Race starts a
 * Time race and runs 200 frames so the recorder holds frames. Save waits for the recorder's
 * OnFileSaved event. DriveTo gives full gas until the player passes a z.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;
using Modes = GameSessionSettings.GameModes;
using Obj = UnityEngine.Object;

public class ReplayTests : IDisposable
{
    /// <summary>
    /// Collects all console output of one test; each instance gets a new writer.
    /// </summary>
    readonly StringWriter log = new StringWriter();
    readonly TextWriter stdout = Console.Out;

    public ReplayTests() => Console.SetOut(log);

    public void Dispose()
    {
        Console.SetOut(stdout);
    }

    static Transform Player => GameObject.FindGameObjectWithTag("Player").transform;
    static int Money => GameManager.Access.Player.money;

    static GameUI Race()
    {
        GameUI ui = Harness.Race(Modes.Time).gameUI;
        // 200 frames give the GIF recorder frames to play and share.
        Engine.Run(200);
        return ui;
    }

    static string Save(GameUI ui)
    {
        string path = null;
        // The handler is attached before Save, so the event can't be missed.
        ui.gifRecorder.OnFileSaved += (worker, file) => path = file;
        ui.gifRecorder.Save();
        // Still null right after Save, so the file is written in a later frame; up to 5000 frames
        // are allowed.
        Assert.Null(path);
        Assert.True(Engine.RunUntil(() => path != null, 5000));
        return path;
    }

    static void DriveTo(float z)
    {
        Scenes.Gas.Update(1);
        Engine.RunUntil(() => Player.position.z > z, 2000);
        // Gas is released once the z is passed or after 2000 frames, whichever comes first.
        Scenes.Gas.Update(0);
    }

    [Fact]
    public void ZoneRecordsRacersAndCrates()
    {
        LevelManager lm = Harness.Race(Modes.Duel);
        GifZone zone = Obj.FindObjectOfType<GifZone>();
        DynamicObstacle[] crates = Obj.FindObjectsOfType<DynamicObstacle>();
        DriveTo(170);
        // Only this zone was recorded.
        Assert.Equal(new[] { zone }, lm.gameUI.replayZones);
        Assert.All(lm.Racers, c => Assert.NotNull(c.GetComponent<RCC_Recorder>()));
        Assert.All(crates, o => Assert.NotNull(o.GetComponent<LightObstacleRecorder>()));
        // The player's car pushed a crate on; the replay (as GameUI.GifShower starts it) brings it back.
        Transform pushed = crates.Single(o => o.transform.position.z > 155).transform;
        zone.NextCam(true);
        zone.LoopReplay();
        Engine.Run(2);
        // Two replay frames put the pushed crate back at z 150.
        Assert.Equal(150, pushed.position.z, 0.01);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void FinishShowsZoneReplay(bool zoneOnTrack)
    {
        LevelManager lm = Harness.Race(Modes.Time);
        GameUI ui = lm.gameUI;
        GifZone zone = Obj.FindObjectOfType<GifZone>();
        Camera main = Camera.main;
        if (!zoneOnTrack)
            Obj.Destroy(zone.gameObject);
        Play.DriveToPrizes(lm);
        Assert.Equal(zoneOnTrack, ui.SmallGif.activeSelf);
        // The main camera is switched off only when a replay is shown.
        Assert.Equal(!zoneOnTrack, main.enabled);
        if (!zoneOnTrack)
            return;
        RenderTexture rt = ui.gifPlayer.renderTexture;
        // Both zone cameras, the small view and the full view share one RenderTexture.
        Assert.All(zone.cams, c => Assert.Same(rt, c.cam.targetTexture));
        Assert.Same(rt, ui.gifPlayer.destination.texture);
        Assert.Same(rt, ui.gifPlayer.fullGif.texture);
        Camera first = zone.cams[0].cam, second = zone.cams[1].cam;
        Assert.True(first.enabled && !second.enabled);
        // Recorded from entering the zone until leaving it, replayed in a loop.
        var z = new List<float>();
        for (int i = 0; i < 100; i++)
        {
            Engine.Run(1);
            z.Add(Player.position.z);
            // Each frame, the first camera points at the player within 1 degree.
            Assert.InRange(Vector3.Angle(first.transform.forward, Player.position - first.transform.position), 0, 1);
        }
        Assert.InRange(z.Min(), 115, 120);
        Assert.InRange(z.Max(), 155, 165);
        // Positions span entry (115–120) to exit (155–165), and a drop in z shows the replay
        // looped.
        Assert.Contains(z.Zip(z.Skip(1)), p => p.Second < p.First);
        ui.NextCamReplay();
        Assert.True(second.enabled && !first.enabled);
        Func<float> angle = () => Vector3.Angle(second.transform.forward, Player.position - second.transform.position);
        Engine.Run(1);
        float before = angle();
        Assert.InRange(before, 60, 180);
        Engine.Run(40);
        // The second camera turns toward the player: within 40 frames, the angle falls below a
        // quarter of its start.
        Assert.True(angle() < before / 4, $"{before} -> {angle()}");
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void GifPlayerShowsFramesInTurn()
    {
        GameUI ui = Race();
        RenderTexture[] frames = ui.gifRecorder.Frames;
        ui.gifPlayer.SetParameters(ui.gifRecorder.FPS, frames);
        ui.gifPlayer.Play();
        var shown = new List<Texture>();
        for (int i = 0; i < 195; i++)
        {
            Engine.Run(1);
            shown.Add(ui.gifPlayer.destination.texture);
        }
        // Distinct keeps first-seen order, so every frame is shown, in recorded order.
        Assert.Equal<Texture>(frames, shown.Distinct());
        // The last frame shown is the one at 3.9 s of playback, wrapped by the frame count; for
        // example, FPS 10 with 30 frames gives 39 % 30 = 9.
        Assert.Same(frames[(int)(3.9f * ui.gifRecorder.FPS) % frames.Length], shown.Last());
    }

    [Fact]
    public void GifPlayerPausesSetsSpeedAndFadesBigView()
    {
        GIFPlayer p = Race().gifPlayer;
        p.SetupTime(0.5f);
        p.PlayPauseGif();
        // Pausing sets time scale to 0.
        Assert.Equal(0, Time.timeScale);
        Assert.True(p.PauseIcon.activeSelf);
        p.PlayBigGif();
        Engine.Run(60);
        // The big view fades in within 60 frames, even while the time scale is 0.
        Assert.InRange(p.fullGif.color.a, 0.99f, 1);
        p.PlayPauseGif();
        // Resuming restores the 0.5 speed from SetupTime, and CloseBigGif returns the time scale
        // to 1.
        Assert.Equal(0.5f, Time.timeScale);
        Assert.False(p.PauseIcon.activeSelf);
        p.CloseBigGif();
        Assert.Equal(1, Time.timeScale);
        Engine.Run(60);
        Assert.InRange(p.fullGif.color.a, 0, 0.01f);
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(true, true)]
    [InlineData(false, false)]
    [InlineData(false, true)]
    public void FacebookAndTwitterPostRecorderOrFile(bool facebook, bool saved)
    {
        GameUI ui = Race();
        string net = facebook ? "Facebook" : "Twitter", path = saved ? Save(ui) : null;
        if (facebook)
            ui.ShareGIFFB();
        else
            ui.ShareGIFTwitter();
        // With a saved file, the post carries its path; without one, it carries the recorder's
        // frame count.
        Assert.Contains($"[{net}] posts \"message\" with " + (saved ? path : ui.gifRecorder.Frames.Length + " recorded frames"), log.ToString());
        Assert.Contains("GIF shared Social=" + net, log.ToString());
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, false)]
    [InlineData(true, true)]
    [InlineData(false, true)]
    public void WhatsAppAndUniversalShareUploadedLink(bool whatsApp, bool saved)
    {
        GameUI ui = Race();
        // A GIF saved before, never uploaded, is uploaded first.
        if (saved)
            Save(ui);
        if (whatsApp)
            ui.ShareGIFWhatsApp();
        else
            ui.ShareGIFUniversal();
        Assert.True(Engine.RunUntil(() => log.ToString().Contains("GIF shared Social=" + (whatsApp ? "WhatsApp" : "Univarsal")), 5000));
        // The file exists in both cases, so sharing saves it first when needed.
        Assert.True(File.Exists(ui.gifRecorder.SavedFilePath));
        // The shared link ends in 16 word characters.
        Assert.Matches(@"\[Share sheet\] " + (whatsApp ? "WhatsApp:" : "(?i:gif replay)") + @" http://gph\.is/\w{16}", log.ToString());
    }

    [Fact]
    public void FailedUploadHidesPreloaderAndSharesNothing()
    {
        GameUI ui = Race();
        Save(ui);
        var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        closed.Start();
        // Points the HTTP proxy at a reserved loopback port; once the listener stops, connections
        // there are refused and the upload fails.
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + ((System.Net.IPEndPoint)closed.LocalEndpoint).Port);
        closed.Stop();
        ui.ShareGIFWhatsApp();
        Engine.Run(20);
        Assert.Empty(Engine.Errors);
        // The last log line is the preloader being hidden.
        Assert.EndsWith("[Preloader] hidden", log.ToString().Trim());
        Assert.DoesNotContain("[Share sheet]", log.ToString());
    }

    [Fact]
    public void SharesScreenshotAndGifFrames()
    {
        GameUI ui = Race();
        int money = Money;
        ui.ShareFromOverview();
        Engine.Run(1);
        // After one frame, the canvas is shown again.
        Assert.True(ui.GetComponent<Canvas>().enabled);
        ui.gifPlayer.SetParameters(ui.gifRecorder.FPS, ui.gifRecorder.Frames);
        ui.gifPlayer.Play();
        ui.gifPlayer.Share();
        ui.gifPlayer.ShareBigGif();
        string image = $" with a {Screen.width}x{Screen.height} image", frame = "http://games.example/needforskid" + image;
        Assert.Equal(new[] { "http://racing-studio.example/needforskid" + image, frame, frame },
            log.ToString().Split(Environment.NewLine).Where(l => l.StartsWith("[Share sheet]  #SkidRally ")).Select(l => l.Substring(26)));
        // Three shares pay the 500 reward only once.
        Assert.Equal(money + 500, Money);
    }

    // Rules

    [Theory]
    [InlineData(Modes.Duel)]
    [InlineData(Modes.Bet)]
    public void ZoneRecordsOnceWhenPlayerOrBetCarEnters(Modes mode)
    {
        LevelManager lm = Harness.Race(mode);
        List<GifZone> zones = lm.gameUI.replayZones;
        Transform me = lm.Racers.First(c => c.CompareTag(mode == Modes.Bet ? "BetPlayer" : "Player")).transform;
        if (mode == Modes.Duel)
        {
            // Bots pass the zone while the player stands still; no zone is recorded, so bots don't
            // trigger it.
            Engine.RunUntil(() => lm.Racers.All(c => c.transform == me || c.transform.position.z > 170), 3000);
            Assert.Empty(zones);
            Scenes.Gas.Update(1);
        }
        float before = 0;
        Engine.RunUntil(() =>
        {
            if (zones.Count == 0)
                before = me.position.z;
            return me.position.z > 170;
        }, 3000);
        // Recording begins between z 110 and 118.
        Assert.InRange(before, 110, 118);
        me.position = new Vector3(me.position.x, 0, 100);
        // The car is put back at z 100 and driven through again; the zone is still recorded once,
        // and each racer keeps one recorder.
        Engine.RunUntil(() => me.position.z > 170, 3000);
        Assert.Single(zones);
        Assert.All(lm.Racers, c => Assert.Single(c.GetComponents<RCC_Recorder>()));
    }

    [Fact]
    public void ReplayCamerasStepAcrossZonesAndWrap()
    {
        LevelManager lm = Harness.Race(Modes.Time);
        GifZone a = Obj.FindObjectOfType<GifZone>();
        var box = Scenes.Add<BoxCollider>("Zone B", null, typeof(GifZone));
        (box.isTrigger, box.size, box.transform.position) = (true, new Vector3(30, 6, 20), new Vector3(0, 0, 230));
        Camera b0 = Scenes.Add<Camera>("Replay camera B", box.transform);
        b0.enabled = false;
        // The second zone, at z 230, has a single camera that starts disabled.
        box.GetComponent<GifZone>().cams = new[] { new GifZone.ReplayCamera { cam = b0 } };
        Play.DriveToPrizes(lm);
        GameUI ui = lm.gameUI;
        Assert.Equal(2, ui.replayZones.Count);
        Camera[] all = { a.cams[0].cam, a.cams[1].cam, b0 };
        Action next = ui.NextCamReplay, prev = ui.PrevCamReplay;
        // Next steps through cameras 1, 2, 0 and prev steps through 2, 1, 0, 2, so the index wraps
        // both ways across the two zones.
        foreach (var (press, on) in new[] { (next, 1), (next, 2), (next, 0), (prev, 2), (prev, 1), (prev, 0), (prev, 2) })
        {
            press();
            Engine.Run(2);
            Assert.Equal(new[] { all[on] }, all.Where(c => c.enabled));
        }
        Assert.Empty(Engine.Errors);
    }

    [Theory]
    [InlineData(-1, 500)]
    [InlineData(10, 500)]
    [InlineData(1, 0)]
    public void ShareRewardOncePerPlayerByStoredTime(int minutesAgo, int paid)
    {
        GIFPlayer p = Harness.Race(Modes.Time).gameUI.gifPlayer;
        // −1 leaves no stored time; 10 and 1 store a share that many minutes ago.
        if (minutesAgo >= 0)
            ObscuredPrefs.SetString("lastShare", DateTime.Now.AddMinutes(-minutesAgo).ToBinary().ToString());
        string stored = ObscuredPrefs.GetString("lastShare", "0");
        int money = Money;
        p.GetMoneyForShare();
        p.GetMoneyForShare();
        // Two calls pay at most once: 500 when unset or 10 minutes ago, nothing at 1 minute.
        Assert.Equal(money + paid, Money);
        // The stored time changes only when a reward is paid.
        Assert.Equal(paid > 0, ObscuredPrefs.GetString("lastShare", "0") != stored);
    }

    [Fact]
    public void UploadPostsGifThenLooksUpItsLink()
    {
        GameUI ui = Race();
        Save(ui);
        var links = new List<string>();
        for (int i = 0; i < 2; i++)
        {
            bool done = false;
            ui.Upload(() => done = true);
            // Each upload must report done within 100 frames.
            Assert.True(Engine.RunUntil(() => done, 100));
            ui.ShareGIFWhatsApp();
            links.Add(Regex.Matches(log.ToString(), @"WhatsApp: (\S*)").Last().Groups[1].Value);
        }
        Assert.All(links, l => Assert.Matches(@"^http://gph\.is/\w{16}$", l));
        // Two uploads of the same file give different links.
        Assert.NotEqual(links[0], links[1]);
    }
}
