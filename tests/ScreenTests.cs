/*
 * Tests for the in-race screens, driven by a harness that starts races and steps frames through
 * Engine.Run and Engine.RunUntil. The constructor replaces the shared game settings with a deep
 * copy so that each test can change them freely. Dispose puts back the original settings, the
 * screen size and console output. Racing returns the UI once the race has started, and Finished
 * returns a race already driven to the prize screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using Xunit;
using M = GameSessionSettings.GameModes;

public class ScreenTests : IDisposable
{
    /// <summary>
    /// IncludeFields is needed because System.Text.Json skips public fields by default, so any
    /// field of Options would come back at its default value in the copy.
    /// </summary>
    static readonly JsonSerializerOptions J = new() { IncludeFields = true };
    /// <summary>
    /// Keeps the original settings object; tests only ever change the copy installed by the
    /// constructor.
    /// </summary>
    readonly RCC_Settings.Options saved = RCC_Settings.Instance.GameSettings;
    /// <summary>
    /// Captured so the resolution changed by EffectsCheck is reset after the test.
    /// </summary>
    readonly int w = Screen.width, h = Screen.height;
    /// <summary>
    /// DoubleMoney sends Console output to log; this writer is restored in Dispose.
    /// </summary>
    readonly TextWriter stdout = Console.Out;
    readonly StringWriter log = new();

    /// <summary>
    /// A serialize-then-deserialize round trip gives an independent copy, so changes such as
    /// Instructor or Flares do not persist into later tests.
    /// </summary>
    public ScreenTests() => RCC_Settings.Instance.GameSettings = JsonSerializer.Deserialize<RCC_Settings.Options>(JsonSerializer.Serialize(saved, J), J);

    /// <summary>
    /// xUnit creates a new instance for each test and calls Dispose after it, so the state is
    /// restored per test.
    /// </summary>
    public void Dispose()
    {
        RCC_Settings.Instance.GameSettings = saved;
        Screen.SetResolution(w, h, false);
        Console.SetOut(stdout);
    }

    static bool Open(EasyTween t) => t.animationParts.ObjectState == UI.UITween.AnimationParts.State.OPEN;
    static string Scene => SceneManager.GetActiveScene().name;
    static PlayerData Player => GameManager.Access.Player;

    /// <summary>
    /// Steps frames until lm.game turns true, meaning the start sequence is over and racing has
    /// begun.
    /// </summary>
    static GameUI Racing()
    {
        LevelManager lm = Harness.Race(M.Time);
        Engine.RunUntil(() => lm.game, 200);
        return lm.gameUI;
    }

    static LevelManager Finished(M mode = M.Time, int difficulty = 1)
    {
        LevelManager lm = Harness.Race(mode, difficulty: difficulty);
        Play.DriveToPrizes(lm);
        return lm;
    }

    /// <summary>
    /// Checks the start light sequence. After 35 frames only the first light is green and the race
    /// has not begun. The race starts about 1.5 s after creation, checked to one decimal place. The
    /// signal panel is still shown 20 frames later and hidden 6 frames after that.
    /// </summary>
    [Fact]
    public void StartLights()
    {
        LevelManager lm = Harness.Race(M.Time);
        GameUI ui = lm.gameUI;
        float t0 = Time.time;
        Engine.Run(35);
        Assert.Equal(new[] { true, false, false }, ui.GreenLights.Select(l => l.color.g > 0.5f));
        Assert.False(lm.game);
        Engine.RunUntil(() => lm.game, 200);
        Assert.Equal(1.5, Time.time - t0, 1);
        Engine.Run(20);
        Assert.True(ui.Signals.gameObject.activeSelf);
        Engine.Run(6);
        Assert.False(ui.Signals.gameObject.activeSelf);
        Assert.All(ui.GreenLights, l => Assert.True(l.color.g > 0.9f));
    }

    [Fact]
    public void Pause()
    {
        GameUI ui = Racing();
        ui.Pause(true);
        Assert.True(AudioListener.pause);
        Assert.False(AudioManager.Access.Music.isPlaying);
        Assert.Equal(1, Time.timeScale);
        Engine.Run(1);
        Assert.Equal(0, Time.timeScale);
        float clock = ui.lm.time;
        Engine.Run(20);
        Assert.Equal(clock, ui.lm.time);
        ui.Pause(false);
        Engine.Run(20);
        Assert.InRange(Time.timeScale, 0.2f, 0.4f);
        Engine.Run(50);
        Assert.Equal(1, Time.timeScale);
        Assert.False(AudioListener.pause);
        Assert.True(AudioManager.Access.Music.isPlaying);
    }

    [Fact]
    public void RestartAndGarage()
    {
        GameUI ui = Racing();
        Player.totalRaces = 9;
        ui.Restart();
        Assert.True(Open(ui.EnableAds));
        Assert.False(Open(ui.Fade));
        ui.EnableAdsInGame();
        Assert.True(PlayerData.Load().useAds);
        Assert.True(Open(ui.Fade));
        ui.FadeAction();
        // One frame is run so that the reloaded scene's GameUI can be found.
        Engine.Run(1);
        GameUI next = UnityEngine.Object.FindObjectOfType<GameUI>();
        Assert.NotSame(ui, next);
        Assert.Equal(Scenes.RaceScene, Scene);
        // Waits for the new scene's fade-in to finish before leaving for the garage.
        Engine.RunUntil(() => !Open(next.Fade), 100);
        next.BackToGarage();
        Assert.True(Open(next.Fade));
        next.FadeAction();
        Assert.Equal(Scenes.GarageScene, Scene);
    }

    /// <summary>
    /// The cases show the offer appearing at 25 and 9 races, not at 10, and never while the game is
    /// paused.
    /// </summary>
    [Theory]
    [InlineData(25, false, true)]
    [InlineData(10, false, false)]
    [InlineData(9, true, false)]
    public void AdsOffer(int races, bool paused, bool offered)
    {
        GameUI ui = Racing();
        Player.totalRaces = races;
        if (paused)
            ui.Pause(true);
        ui.Restart();
        Assert.Equal(offered, Open(ui.EnableAds));
        Assert.Equal(!offered, Open(ui.Fade));
    }

    /// <summary>
    /// With ads on and the network reachable, the full-screen ad event must fire while the race
    /// scene is still active, before the garage scene loads.
    /// </summary>
    [Fact]
    public void AdBeforeSceneLoads()
    {
        LevelManager lm = Harness.Race(M.Time);
        Player.SwitchGameAds(true);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Play.DriveToPrizes(lm);
        GameUI ui = lm.gameUI;
        string during = null;
        Action seen = () => during = Scene;
        GameManager.FullScreenAdWasShowen += seen;
        ui.BackToGarage();
        ui.FadeAction();
        // The event is static, so the handler is removed to keep it from firing in later tests.
        GameManager.FullScreenAdWasShowen -= seen;
        Assert.Equal(Scenes.RaceScene, during);
        Assert.Equal(Scenes.GarageScene, Scene);
    }

    [Fact]
    public void DoubleMoney()
    {
        GameUI ui = Finished().gameUI;
        // The prize text has a leading sign, e.g. "+150"; Substring(1) drops it, giving 150.
        int shown = int.Parse(ui.TotalMoney.text.Substring(1)), money = Player.money;
        // The first attempt runs without a reachable network. It only logs the no-connection
        // message and leaves the money unchanged.
        Console.SetOut(log);
        ui.WatchVideoToDoubleMoney();
        Engine.Run(260);
        Assert.Contains("No internet connection", log.ToString());
        Assert.Equal(money, Player.money);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        ui.WatchVideoToDoubleMoney();
        Engine.Run(60);
        // Doubling adds the shown amount once more. With 150 shown, 150 is added to the saved
        // money and the text reads "+300".
        Assert.Equal(money + shown, PlayerData.Load().money);
        Assert.Equal("+" + 2 * shown, ui.TotalMoney.text);
        Assert.False(Open(ui.DoubleMoneyButton));
    }

    /// <summary>
    /// Trick and foul notes. A new trick while the note is still open replaces the text. The trick
    /// note outlasts the foul note and closes about 80 frames after the last trick. A later trick
    /// of 260 after 200 reads "+60", the difference from the previous one.
    /// </summary>
    [Fact]
    public void TrickAndFoulNotes()
    {
        GameUI ui = Racing();
        ui.NewTrick(CarGameManager.TrickType.Drift, 120);
        ui.NewFoul("-50");
        Engine.Run(1);
        Assert.Equal(("+120", "-50"), (ui.TrickPointsText.text, ui.FoulPointsText.text));
        Engine.Run(25);
        ui.NewTrick(CarGameManager.TrickType.Drift, 200);
        Engine.Run(45);
        Assert.Equal("+200", ui.TrickPointsText.text);
        Assert.True(Open(ui.TrickNotif));
        Assert.False(Open(ui.FoulNotif));
        Engine.Run(10);
        Assert.False(Open(ui.TrickNotif));
        ui.NewTrick(CarGameManager.TrickType.Drift, 260);
        Engine.Run(1);
        Assert.True(Open(ui.TrickNotif));
        Assert.Equal("+60", ui.TrickPointsText.text);
    }

    [Theory, InlineData(true), InlineData(false)]
    public void RoadWarning(bool on)
    {
        // This flag decides whether the road warning panel appears at all.
        RCC_Settings.Instance.GameSettings.Instructor = on;
        GameUI ui = Racing();
        RectTransform sign = ui.InstructorImage.rectTransform;
        // The sign starts at x 300 so its slide back toward 0 can be measured.
        sign.anchoredPosition = new Vector2(300, 0);
        Transform car = GameObject.FindGameObjectWithTag("Player").transform;
        Scenes.Gas.Update(1);
        // Drives until the panel opens or the car passes z 50, so the disabled case also ends.
        Engine.RunUntil(() => Open(ui.Instructor) || car.position.z > 50, 1000);
        Assert.Equal(on, Open(ui.Instructor));
        if (!on)
            return;
        float t0 = Time.time;
        Engine.Run(1);
        Assert.Equal("Turn", ui.InstructorImage.sprite.name);
        Assert.Equal(30, sign.eulerAngles.z, 1);
        Assert.Equal(1, sign.localScale.x);
        Assert.InRange(sign.anchoredPosition.x, 1, 299);
        Engine.Run(20);
        Assert.InRange(sign.anchoredPosition.x, 0, 1);
        Engine.RunUntil(() => !Open(ui.Instructor), 200);
        // The panel stays up about two seconds after the first check.
        Assert.InRange(Time.time - t0, 2.04f, 2.1f);
    }

    [Fact]
    public void ReplacedWarningKeepsPanel()
    {
        GameUI ui = Racing();
        // A second warning arriving while the first is shown keeps the panel open. It swaps the
        // sprite and mirrors it through a scale of -1.
        ui.SetNewWarning(Instructor.RoadType.Turn, 30, 1, 100);
        Engine.Run(75);
        ui.SetNewWarning(Instructor.RoadType.DoubleRoad, -45, -1, 50);
        Engine.Run(40);
        Assert.True(Open(ui.Instructor));
        Assert.Equal("DoubleRoad", ui.InstructorImage.sprite.name);
        Assert.Equal(-1, ui.InstructorImage.transform.localScale.x);
        Engine.Run(70);
        Assert.False(Open(ui.Instructor));
    }

    [Fact]
    public void Controls()
    {
        GameUI ui = Racing();
        // Control type 2 enables only the third of the three control sets.
        RCC_Settings.Instance.GameSettings.ControlType = 2;
        ui.ApplyControls();
        Assert.Equal(new[] { false, false, true }, ui.Controls.Select(c => c.activeSelf));
        RectTransform Half(int i) => (RectTransform)ui.Controls[2].transform.GetChild(i);
        // Inverse swaps the two touch halves, so each half's offsets mirror by 960 units.
        ui.Inverse(true, 2);
        Assert.Equal((new Vector2(960, 0), new Vector2(-960, 0)), (Half(0).offsetMin, Half(1).offsetMax));
        ui.Inverse(false, 2);
        Assert.Equal((new Vector2(-960, 0), new Vector2(960, 0)), (Half(0).offsetMax, Half(1).offsetMin));
    }

    /// <summary>
    /// The screen is sized to blackPixels by 1 over a black background, so every pixel is black. At
    /// 256 pixels the effects stay on; at 257 both the post-processing layer and the first effects
    /// toggler are turned off.
    /// </summary>
    [Theory, InlineData(256, true), InlineData(257, false)]
    public void EffectsCheck(int blackPixels, bool kept)
    {
        GameUI ui = Harness.Race(M.Time).gameUI;
        Screen.SetResolution(blackPixels, 1, false);
        Camera.main.backgroundColor = Color.black;
        ui.settings.CheckEffects();
        Engine.Run(2);
        Assert.Equal(kept, Camera.main.GetComponent<PostProcessLayer>().enabled);
        Assert.Equal(kept, ui.settings.EffectsTogglers[0].activeSelf);
    }

    [Fact]
    public void Difficulty()
    {
        // A duel at difficulty 0 shows the difficulty slider at 0. Setting it to 2 carries over
        // the restart, so the reloaded race's bot is a Pro racer.
        GameUI ui = Finished(M.Duel, 0).gameUI;
        Assert.True(ui.Difficult.transform.parent.gameObject.activeSelf);
        Assert.Equal(0, ui.Difficult.value);
        ui.SetGameDifficult(2);
        ui.Restart();
        ui.FadeAction();
        Engine.Run(1);
        LevelManager next = UnityEngine.Object.FindObjectOfType<LevelManager>();
        Assert.Equal(RCC_AICarController.RacerType.Pro, next.Racers.Single(c => c.isBot).ai.Racer);
    }

    [Fact]
    public void Flares()
    {
        LevelManager lm = Harness.Race(M.Duel);
        RCC_Settings.Instance.GameSettings.Flares = false;
        // With flares off, CheckFlares hides every racer's ls object. A camera view change alone
        // then turns them back on with camMode 2.
        lm.CheckFlares();
        Assert.All(lm.Racers, c => Assert.False(c.carController.ls.gameObject.activeSelf));
        RCC_Settings.Instance.GameSettings.Flares = true;
        lm.cam.ChangeView(CamFollow.CameraType.Reportage);
        Assert.All(lm.Racers, c => Assert.True(c.carController.ls.gameObject.activeSelf && c.carController.ls.camMode == 2));
    }

    [Fact]
    public void BetPanel()
    {
        LevelManager lm = Harness.Race(M.Bet);
        CarInfo info = lm.gameUI.BetUI.GetComponentInChildren<CarInfo>();
        Transform pivot = lm.cam.transform.parent;
        // Selects left and then right. After 50 frames the car nearest the camera pivot is taken
        // as the followed one, and the info panel must show its name and top speed. The two picks
        // must be different cars.
        CarGameManager[] followed = new[] { true, false }.Select(left =>
        {
            lm.gameUI.SelectAnotherCarInBetMode(left);
            Engine.Run(50);
            CarGameManager car = lm.Racers.OrderBy(c => Vector3.Distance(c.transform.position, pivot.position)).First();
            Assert.Equal(car.carSettings.fullName, info.CarName.text);
            Assert.Equal(car.carSettings.MaxSpeed, info.Speed.value);
            return car;
        }).ToArray();
        Assert.NotSame(followed[0], followed[1]);
    }
}
