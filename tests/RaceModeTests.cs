/*
 * Tests each race mode end to end: Time, Duel, Drag, Bet, Circle, Gymkhana, Drift and Chase. Races
 * start through Harness.Race, or through Go when session values must be overridden between
 * Play.Setup and Play.StartRace. Started waits for the race to begin. Cross and Hit move cars or
 * throw boxes at them frame by frame. Row and Paid read the results rows and the prize panel. Most
 * tests also reload PlayerData or ObscuredPrefs to check that what the screen showed was also
 * saved, which works because each boot uses a fresh data path that starts at zero.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using M = GameSessionSettings.GameModes;
using T = GameSessionSettings.TrainingModes;

public class RaceModeTests
{
    static LevelManager Go(M mode, Action<GameSessionSettings> set, int stake = 100)
    {
        Harness.Boot();
        // A fixed seed keeps bot choices and results repeatable between runs.
        UnityEngine.Random.InitState(1);
        Play.Setup(mode, T.none, 1, 0);
        set(GameManager.Access.GetSessionSettings());
        return Play.StartRace(stake);
    }

    static LevelManager Started(LevelManager lm)
    {
        // The race must begin within 200 frames.
        Assert.True(Engine.RunUntil(() => lm.game, 200));
        return lm;
    }

    static bool Open(EasyTween t) => t.animationParts.ObjectState == UI.UITween.AnimationParts.State.OPEN;

    /// <summary>
    /// The restart button tween being open marks that the prize screen is up.
    /// </summary>
    static void ToPrizes(LevelManager lm) => Assert.True(Engine.RunUntil(() => Open(lm.gameUI.RestartButton), 1000));

    /// <summary>Puts the car just short of the line, then on it beside the last waypoint.</summary>
    static void Cross(Component car)
    {
        car.transform.position = new Vector3(-14, 0, 270);
        // Each move is followed by one frame so the physics sees two separate positions either
        // side of the line.
        Engine.Run(1);
        car.transform.position = new Vector3(-14, 0, 280);
        Engine.Run(1);
    }

    /// <summary>A box on the layer meets the car at the speed for one frame.</summary>
    static void Hit(CarGameManager car, int layer, float speed = 0)
    {
        var box = Scenes.Add<BoxCollider>("Hit", null, typeof(Rigidbody));
        (box.gameObject.layer, box.transform.position) = (layer, car.transform.position);
        box.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, -speed);
        Engine.Run(1);
        // The box lives one frame, then six frames let the hit's effects settle before the caller
        // reads results.
        UnityEngine.Object.Destroy(box.gameObject);
        Engine.Run(6);
    }

    static void Row(LevelManager lm, int i, string name, float result, bool winner, bool you)
    {
        // Logged errors are checked first, so an exception shows up instead of a confusing text
        // mismatch.
        Assert.Empty(Engine.Errors);
        Transform r = lm.gameUI.ResultInfo[i].transform;
        // Child 0 holds the name, child 3 is the winner mark, and the row's own Image marks the
        // player's row.
        Assert.Equal((name, winner, you), (r.GetChild(0).GetComponent<Text>().text, r.GetChild(3).GetComponent<Image>().enabled, r.GetComponent<Image>().enabled));
        // The shown result is parsed back and compared with a 0.006 tolerance.
        Assert.Equal(result, float.Parse(r.GetChild(2).GetComponent<Text>().text), 0.006);
    }

    static void Paid(LevelManager lm, string money, string xp, string icons)
    {
        GameUI ui = lm.gameUI;
        Assert.Equal((money, xp), (ui.TotalMoney.text, ui.TotalXP.text));
        // Joins the sprite names of each prize icon; an empty string means no prize icons were
        // shown.
        Assert.Equal(icons, string.Join(",", Enumerable.Range(0, ui.PrizePosition.childCount).Select(i => ui.PrizePosition.GetChild(i).GetChild(1).GetComponent<Image>().sprite.name)));
    }

    /// <summary>
    /// A JSON ghost in persistentDataPath, separate from the binary Saves ghost used in
    /// GarageTests.
    /// </summary>
    static string GhostFile => Path.Combine(Application.persistentDataPath, Scenes.RaceScene + ".ghost.json");

    [Fact]
    public void TimeStoresNewBest()
    {
        LevelManager lm = Harness.Race(M.Time);
        Play.DriveToPrizes(lm);
        CarGameManager me = lm.Racers[0];
        // The race must have set layer 8 to ignore collisions with itself.
        Assert.True(Physics.GetIgnoreLayerCollision(8, 8));
        Row(lm, 0, "You", me.time, true, true);
        Row(lm, 1, "target", 13.5f, false, false);
        Paid(lm, "+575", "+115", "Winner,Winner");
        PlayerData saved = PlayerData.Load();
        // The data started empty, so the saved totals equal this race's prizes, and totalRaces is
        // 1.
        Assert.Equal((575, 115, 1), (saved.money, saved.experience, saved.totalRaces));
        // The best time is stored under the session's saveName.
        Assert.Equal(me.time, ObscuredPrefs.GetFloat(GameManager.Access.GetSessionSettings().saveName), 0.006);
        Play.BackToGarage(lm.gameUI);
        Assert.False(File.Exists(GhostFile));
    }

    [Fact]
    public void TimeWithShadowReplaysKeptRun()
    {
        // A stored best of 5 can't be beaten, so the kept run stays first and the player's row
        // comes second.
        LevelManager lm = Go(M.Time, s => s.BestResult = 5);
        Play.DriveToPrizes(lm);
        Row(lm, 0, "Your best", 5, true, false);
        Row(lm, 1, "You", lm.Racers[0].time, false, true);
        // The slot is read before leaving, so the shadow run can be checked against it.
        int slot = lm.Racers[0].carPositionId;
        Play.BackToGarage(lm.gameUI);
        JsonElement keys = JsonDocument.Parse(File.ReadAllText(GhostFile)).RootElement.GetProperty("positionFrameKeys");
        // Each positionFrameKeys entry holds x, y and z in its Values array.
        Vector3 Key(int i) => new Vector3(keys[i].GetProperty("Values")[0].GetSingle(), keys[i].GetProperty("Values")[1].GetSingle(), keys[i].GetProperty("Values")[2].GetSingle());

        // Again boots on the same data path, so the first run's ghost file and prefs are read
        // back.
        lm = Harness.Again(M.Time, T.withShadow);
        CarGameManager ghost = lm.Racers[0];
        Transform body = ghost.GetComponentInChildren<Bodies>().transform.parent;
        Assert.True(ghost.isGhost);
        // A car with two body colliders keeps none as a ghost.
        CarGameManager twoBodies = UnityEngine.Object.Instantiate(lm.AwalibleCars[0]);
        Scenes.Add<BoxCollider>("Cabin collider", twoBodies.GetComponentInChildren<Colliders>().transform);
        twoBodies.MakeCarGhost(GameManager.Access.GetGhost());
        Engine.Run(1);
        Assert.Empty(twoBodies.GetComponentsInChildren<Collider>());
        UnityEngine.Object.Destroy(twoBodies.gameObject);
        // The player takes the other of slots 0 and 1.
        Assert.Equal(1 - slot, lm.Racers[1].carPositionId);
        Assert.Equal(lm.spawnPoints[slot].position, body.position);
        Started(lm);
        Engine.Run(300);
        // After 300 frames, the ghost body matches key 300 within 0.01.
        Assert.True(Vector3.Distance(Key(300), body.position) < 0.01f);
    }

    [Fact]
    public void TimeWithGhostBotRacesPaintedBot()
    {
        LevelManager lm = Harness.Race(M.Time, T.withGhostBot);
        CarGameManager bot = lm.Racers[0], me = lm.Racers[1];
        // The bot is tagged Bot, named "Hatch", and placed in the slot the player doesn't use.
        Assert.Equal(("Bot", "Hatch", 1 - me.carPositionId), (bot.tag, bot.RacerName, bot.carPositionId));
        Color ghost = GameManager.Access.painter.GhostMaterial.color;
        // Every material on every bot renderer uses the ghost material's color.
        Assert.All(bot.GetComponentsInChildren<MeshRenderer>().SelectMany(r => r.sharedMaterials), m => Assert.Equal(ghost, m.color));
        Play.DriveToPrizes(lm);
        // A time stays 999 until a racer finishes, as CircleLapNeedsMostCheckpoints checks, so
        // this waits for the bot to finish.
        Assert.True(Engine.RunUntil(() => bot.time < 999, 500));
        Row(lm, 0, "You", me.time, true, true);
        Row(lm, 1, "target", 13.5f, false, false);
    }

    [Fact]
    public void DuelWinRaisesRating()
    {
        LevelManager lm = Harness.Race(M.Duel, difficulty: 0);
        Play.DriveToPrizes(lm);
        CarGameManager bot = lm.Racers[1];
        Assert.Equal("Bot", bot.tag);
        Row(lm, 0, "You", lm.Racers[0].time, true, true);
        Row(lm, 1, bot.RacerName, bot.time, false, false);
        Paid(lm, "+600", "+120", "Winner,Winner");
        // Rating starts at 0, so one Duel win at difficulty 0 gives 0.05.
        Assert.Equal(0.05f, PlayerData.Load().rating);
    }

    [Fact]
    public void DragShowsPlayerRpmAndLossLowersRating()
    {
        LevelManager lm = Started(Harness.Race(M.Drag));
        CarGameManager me = lm.Racers[0], bot = lm.Racers[1];
        Scenes.Gas.Update(0.5f);
        Engine.Run(50);
        RPM rpm = lm.gameUI.rpmPanel;
        Assert.True(rpm.transform.parent.gameObject.activeSelf);
        // The two speeds differ, so the panel's values can only match the player's car.
        Assert.NotEqual(me.carController.speed, bot.carController.speed);
        // The text is the rounded speed and the gauge fills at speed / maxspeed.
        Assert.Equal((Mathf.Round(me.carController.speed).ToString(), me.carController.speed / me.carController.maxspeed), (rpm.SpeedText.text, rpm.Gauge.fillAmount));
        Assert.NotEqual("0", rpm.SpeedText.text);
        Play.DriveToPrizes(lm);
        Row(lm, 0, "You", lm.Racers[0].time, false, true);
        Row(lm, 1, bot.RacerName, bot.time, true, false);
        // The loss still pays +92 money, with no xp and no prize icons.
        Paid(lm, "+92", "+0", "");
        Assert.Equal(-0.1f, PlayerData.Load().rating);
    }

    [Fact]
    public void BetOnWinnerPaysTwiceStake()
    {
        // Money is set in the hook, before StartRace takes the 100 stake.
        LevelManager lm = Go(M.Bet, _ => GameManager.Access.Player.money = 500);
        var bet = GameObject.FindGameObjectWithTag("BetPlayer").GetComponent<CarGameManager>();
        Assert.Equal(bet.RacerName, lm.gameUI.BetUI.GetComponentInChildren<CarInfo>().CarName.text);
        // 500 minus the 100 stake leaves 400.
        Assert.Equal(400, GameManager.Access.Player.money);
        Play.DriveToPrizes(lm);
        Row(lm, 0, "You", bet.time, true, true);
        Paid(lm, "+200", "+50", "Winner,Winner");
        // 400 left plus the 200 prize gives 600.
        Assert.Equal(600, PlayerData.Load().money);
    }

    [Fact]
    public void CircleFourCarsEachTimeOnItsRow()
    {
        LevelManager lm = Harness.Race(M.Circle);
        Transform spawns = GameObject.FindGameObjectWithTag("CircleRaceSpawnPoints").transform;
        // Positions 0 to 3 are each used once.
        Assert.Equal(new[] { 0, 1, 2, 3 }, lm.Racers.Select(c => c.carPositionId).OrderBy(i => i));
        Assert.All(lm.Racers, c => Assert.Equal(spawns.GetChild(c.carPositionId).position, c.transform.position));
        Play.DriveToPrizes(lm);
        // Waits until all four cars have finished.
        Assert.True(Engine.RunUntil(() => lm.Racers.All(c => c.time < 999), 3000));
        Row(lm, 0, "You", lm.Racers[0].time, false, true);
        // The winner flag goes to the cars that finished ahead of the player.
        for (int i = 1; i < 4; i++)
            Row(lm, i, lm.Racers[i].RacerName, lm.Racers[i].time, lm.Racers[i].time < lm.Racers[0].time, false);
        // At least one car finished behind the player.
        Assert.Contains(lm.Racers, c => c.time > lm.Racers[0].time);
        Paid(lm, "+184", "+120", "Drift");
    }

    [Fact]
    public void GymkhanaPointsDrainAndFoulsCount()
    {
        LevelManager lm = Started(Harness.Race(M.Gymkhana));
        // Gymkhana starts at 2250 points, and after 50 frames about 10 have drained.
        Assert.Equal(2250, lm.time);
        Engine.Run(50);
        Assert.Equal(2240, lm.time, 0.05);
        Play.DriveToPrizes(lm);
        Assert.Equal("-100", lm.gameUI.FoulPointsText.text);
        // The result is the remaining points, rounded.
        Row(lm, 0, "You", Mathf.Round(lm.time), true, true);
        Row(lm, 1, "target", 900, false, false);
        Paid(lm, "+575", "+115", "Winner,Winner");
    }

    [Fact]
    public void DriftScoresDriftCounter()
    {
        LevelManager lm = Harness.Race(M.Drift);
        Play.DriveToPrizes(lm);
        // The shown result is driftCounter × 100, rounded.
        Row(lm, 0, "You", Mathf.Round(lm.Racers[0].carController.driftCounter * 100), true, true);
        Row(lm, 1, "target", 2000, false, false);
        Paid(lm, "+500", "+200", "Drift,Winner,Winner");
        Assert.Equal(200, PlayerData.Load().experience);
    }

    [Fact]
    public void ChasePoliceHuntToFinish()
    {
        LevelManager lm = Harness.Race(M.Chase);
        Play.DriveToPrizes(lm);
        CarGameManager me = lm.Racers[0];
        // Cars on layer 10 are the ones taken as police here.
        var police = UnityEngine.Object.FindObjectsOfType<CarGameManager>().Where(c => c.gameObject.layer == 10).ToArray();
        Assert.NotEmpty(police);
        Assert.All(police, c => Assert.Same(me.transform, c.ai.waypointsContainer.target));
        // The health bar's right edge must lie between 20 and 270.
        Assert.InRange(lm.gameUI.HealthImage.rectTransform.offsetMax.x, 20, 270);
        Row(lm, 0, "You", me.time, true, true);
        Row(lm, 1, "target", 15, false, false);
    }

    [Theory]
    [InlineData(0, 430, 80, 13.5f, "+430", "+80")]
    [InlineData(1, 430, 80, 13.5f, "+400", "+0")]
    [InlineData(2, 500, 100, 13.5f, "+625", "+125")]
    [InlineData(1, 500, 100, 0f, "+115", "+23")]
    public void PrizesRoundAndScaleWithDifficulty(int difficulty, int money, int xp, float target, string paid, string xpPaid)
    {
        // The hook replaces difficulty, prizes and target before the race starts.
        LevelManager lm = Started(Go(M.Time, s => (s.Difficult, s.MoneyPrize, s.XPPrize, s.targetResult) = (difficulty, money, xp, target)));
        Cross(lm.Racers[0]);
        ToPrizes(lm);
        Assert.Equal((paid, xpPaid), (lm.gameUI.TotalMoney.text, lm.gameUI.TotalXP.text));
        // Saved money equals the shown prize because the data path starts at 0.
        Assert.Equal(paid, "+" + PlayerData.Load().money);
    }

    [Fact]
    public void CircleLapNeedsMostCheckpoints()
    {
        LevelManager lm = Started(Harness.Race(M.Circle));
        CarGameManager me = lm.Racers[0];
        // The first crossing passes no checkpoints, so it doesn't finish.
        Cross(me);
        CircleCheckPoint[] points = lm.Waypoints[0].GetComponentsInChildren<CircleCheckPoint>();
        Assert.Equal(12, points.Length);
        // 9 and 10 of the 12 checkpoints don't finish the lap, but all 12 do, so 10 is too few.
        foreach (int passed in new[] { 9, 10, 9, 12 })
        {
            Assert.Equal(999, me.time);
            foreach (CircleCheckPoint p in points.Take(passed))
                p.passed = true;
            Cross(me);
        }
        Assert.True(me.time < 999);
    }

    [Fact]
    public void GymkhanaFoulLayersAndCoolDown()
    {
        LevelManager lm = Started(Harness.Race(M.Gymkhana));
        CarGameManager me = lm.Racers[0];
        bool Fouled(int layer)
        {
            // A foul costs 100, well over the few points drained across Hit's seven frames, so a
            // drop above 50 means a foul was counted.
            float before = lm.time;
            Hit(me, layer);
            return before - lm.time > 50;
        }
        Assert.True(Fouled(15));
        Assert.Equal("-100", lm.gameUI.FoulPointsText.text);
        // The layer 19 hit comes right after the first foul.
        Assert.False(Fouled(19));
        Engine.Run(100);
        // 100 frames later, layer 12 still isn't counted while layer 8 is.
        Assert.False(Fouled(12));
        Assert.True(Fouled(8));
    }

    [Fact]
    public void ChaseHitsOverThresholdTakeHealthUntilZero()
    {
        LevelManager lm = Started(Harness.Race(M.Chase));
        lm.pc.FinishChase();
        CarGameManager me = lm.Racers[0];
        // The speed-7 hit comes first, then the speed-20 one.
        Hit(me, 10, 7);
        Hit(me, 10, 20);
        Engine.Run(150);
        // The expected bar right edge is 280 − 216 = 64.
        Assert.Equal(280 - 80 * 2.7f, lm.gameUI.HealthImage.rectTransform.offsetMax.x, 0.5);
        Assert.Equal(999, me.time);
        // A speed-81 hit ends the chase, and the target takes the winner row.
        Hit(me, 10, 81);
        ToPrizes(lm);
        Row(lm, 0, "target", 15, true, false);
        Row(lm, 1, "You", me.time, false, true);
    }

    [Theory]
    [InlineData(50, true, 50)]
    [InlineData(500, false, 400)]
    public void BetPaysNothingUnpaidOrLost(int money, bool followedWins, int left)
    {
        // With 50, the 100 stake isn't taken and money stays 50; with 500, it drops to 400.
        LevelManager lm = Started(Go(M.Bet, _ => GameManager.Access.Player.money = money));
        Assert.Equal(left, GameManager.Access.Player.money);
        // Crosses with the followed car when it should win, and with another car when it should
        // lose; neither case pays.
        Cross(lm.Racers.First(c => c.CompareTag("BetPlayer") == followedWins));
        ToPrizes(lm);
        Assert.Equal("+0", lm.gameUI.TotalMoney.text);
        Assert.Equal(left, PlayerData.Load().money);
    }
}
