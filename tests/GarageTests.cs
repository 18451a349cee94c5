/*
 * Tests the garage car, the level-select cards, the test-drive setup and the binary ghost recorder
 * by stepping the Unity scene runtime with Engine.Run and reading scene objects back through
 * FindObjectOfType. GarageCar, TestCar and SecondCard each boot the game through Harness and build
 * one starting state. The tests then assert on CarGameManager, the RCC controller, wheel colliders
 * and UI fields. The constructor and Dispose share the captured working directory, so ReadGhost's
 * relative Saves path always resolves inside the current test's own folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Garage car, level cards and the ghost-file recorder; runs in a fresh folder, as the recorder saves under the working one.</summary>
public class GarageTests : IDisposable
{
    /// <summary>
    /// Captured before the constructor body changes it, because the working directory is
    /// process-wide and Dispose must put it back for later tests.
    /// </summary>
    readonly string cwd = Directory.GetCurrentDirectory();
    /// <summary>
    /// Each test instance gets a new temporary directory, so a ghost file written by one test can't
    /// be read by another.
    /// </summary>
    public GarageTests() => Directory.SetCurrentDirectory(Harness.NewDataPath());
    public void Dispose() => Directory.SetCurrentDirectory(cwd);

    /// <summary>
    /// Returns the first live object of the type, or null if there is none; the tests assume each
    /// scene holds a single one that matters.
    /// </summary>
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    /// <summary>
    /// Movement is measured at the RCC chassis transform, not at the CarGameManager root.
    /// </summary>
    static Vector3 Pos(CarGameManager c) => c.carController.chassis.transform.position;
    /// <summary>
    /// Gives one color per material slot; painted parts are expected to have two slots, painted
    /// first and white second.
    /// </summary>
    static Color[] Slots(Component c) => c.GetComponent<Renderer>().sharedMaterials.Select(m => m.color).ToArray();

    static CarGameManager GarageCar(Action<CarSettings> set = null)
    {
        Harness.Boot();
        // The edit runs on the session's car settings before the garage scene loads, so the car is
        // built from them; later edits need an explicit Configure call.
        set?.Invoke(GameManager.Access.GetSessionSettings().carSettings);
        SceneManager.LoadScene(Scenes.GarageScene);
        // One frame lets the loaded scene start, so Garage has a CurrentVehicle to return.
        Engine.Run(1);
        return Find<Garage>().CurrentVehicle;
    }

    /// <summary>The race scene without GameManager, with a car of its own at a spawn point, set up for a test drive.</summary>
    static CarGameManager TestCar(int slot = 0, bool bot = false, Action<CarGameManager> before = null)
    {
        // false skips GameManager, so the car is set up only by InitForTesting and not by a
        // session.
        Harness.Boot(false);
        SceneManager.LoadScene(Scenes.RaceScene);
        Engine.Run(1);
        var lm = Find<LevelManager>();
        // slot indexes lm.spawnPoints; the tests here use 0 and 1.
        CarGameManager car = UnityEngine.Object.Instantiate(lm.AwalibleCars[0], lm.spawnPoints[slot].position, Quaternion.identity);
        car.isBot = bot;
        // Runs after isBot is set but before InitForTesting, so components added here, like the
        // sensor or the InputRecorder, already exist when the car initializes.
        before?.Invoke(car);
        // A player-driven car passes true and a bot passes false.
        car.InitForTesting(!bot);
        return car;
    }

    /// <summary>
    /// The index is sibling order under LevelsContent, so reordering the children changes which
    /// card a given index returns.
    /// </summary>
    static Level Card(int index) => Find<LevelSelect>().LevelsContent.transform.GetChild(index).GetComponent<Level>();

    /// <summary>The second card (MinLevel 2, price 500) of the level select, for a player with xp.</summary>
    static Level SecondCard(int xp)
    {
        Harness.Boot();
        // Experience is set before ShowLevels so the cards are built for that player.
        GameManager.Access.Player.experience = xp;
        Play.ShowLevels();
        return Card(1);
    }

    [Fact]
    public void GarageCarIsConfiguredAndPainted()
    {
        CarGameManager car = GarageCar(s =>
        {
            (s.BodyItem, s.HoodItem, s.RoofItem, s.SpoilerItem, s.WheelsItem, s.BodyColor, s.WheelsColor) = (2, 1, 0, 2, 1, Painter.AwalibleColors.Red, Painter.AwalibleColors.Blue);
            (s.Mass, s.EngineTorque, s.MaxSpeed, s.BrakeTorque, s.GearShiftingDelay, s.SteerAngle, s.HighSpeedSteerAngle, s.HighSpeedSteerAngleAtSpeed, s.TrackWidth, s.Spring, s.Damper, s.TargetPosition)
                = (1500, 2500, 240, 2200, 0.3f, 35, 12, 120, 0.9f, 40000, 1800, 0.4f);
        });
        // GetTunning returns the twelve values in the order set above; the first eight map to the
        // rigidbody and controller, and the last four map to every wheel collider.
        float[] t = GameManager.Access.GetSessionSettings().carSettings.GetTunning();
        // Single throws unless exactly one part is active, so this also proves one and only one
        // model is shown per slot.
        int Shown(GameObject[] parts) => Array.IndexOf(parts, parts.Single(p => p.activeSelf));
        // Expected body 2, hood 1, roof 0, spoiler 2, then model 1 on each of the four wheels from
        // WheelsItem.
        Assert.Equal(new[] { 2, 1, 0, 2, 1, 1, 1, 1 }, new[] { car.Bodies, car.Hoods, car.Roofs, car.Spoilers }.Concat(car.WheelsM.Select(w => w.Models)).Select(Shown));

        RCC_CarControllerV3 c = car.carController;
        Assert.Equal(t[..8], new[] { car.GetComponent<Rigidbody>().mass, c.engineTorque, c.maxspeed, c.brakeTorque, c.gearShiftingDelay, c.steerAngle, c.highspeedsteerAngle, c.highspeedsteerAngleAtspeed });
        // orgSteerAngle must also take SteerAngle (t[5], 35), not only steerAngle.
        Assert.Equal(t[5], c.orgSteerAngle);
        Assert.All(c.allWheelColliders.Select(w => w.wheelCollider), w =>
            Assert.Equal(t[8..], new[] { Mathf.Abs(w.transform.localPosition.x), w.suspensionSpring.spring, w.suspensionSpring.damper, w.suspensionSpring.targetPosition }));

        // Builds the reference color by running the same Painter on a fresh material, so the test
        // needs no RGB values.
        Color Paint(Painter.AwalibleColors color) { var m = new Material((Shader)null); GameManager.Access.painter.Paint(m, color); return m.color; }
        DetailToPaint[] body = c.chassis.GetComponentsInChildren<DetailToPaint>(), wheels = car.GetComponentInChildren<Wheels>().GetComponentsInChildren<DetailToPaint>();
        Assert.Equal((4, 4), (body.Length, wheels.Length));
        // Slot 0 carries the chosen paint and slot 1 stays white on every painted part.
        Assert.All(body, d => Assert.Equal(new[] { Paint(Painter.AwalibleColors.Red), Color.white }, Slots(d)));
        Assert.All(wheels, d => Assert.Equal(new[] { Paint(Painter.AwalibleColors.Blue), Color.white }, Slots(d)));
    }

    [Fact]
    public void ObstacleColliderFollowsCarAndPushesCrates()
    {
        // The trigger sensor is added under Colliders before init; the copy later holds only "Body
        // collider", so the trigger isn't carried over.
        CarGameManager car = TestCar(before: c => Scenes.Add<SphereCollider>("Sensor", c.GetComponentInChildren<Colliders>().transform).isTrigger = true);
        Transform own = car.GetComponentInChildren<Colliders>().transform;
        Transform crate = UnityEngine.Object.FindObjectsOfType<DynamicObstacle>().First(d => d.name == "Crate 0").transform;
        Vector3 start = crate.position;
        Scenes.Gas.Update(1);
        // RunUntil's result isn't checked; if the car doesn't get past z 160 within 2000 frames,
        // the asserts below fail instead.
        Engine.RunUntil(() => Pos(car).z > 160, 2000);

        var copy = Find<DontGoThroughThings>();
        Assert.True(copy.GetComponent<Rigidbody>().isKinematic);
        Assert.All(copy.GetComponentsInChildren<Transform>(), t => Assert.Equal(17, t.gameObject.layer));
        Assert.Equal(new[] { "Body collider" }, copy.GetComponentsInChildren<Collider>().Select(c => c.name));
        // The copy trails the car's own collider transform by 0 to 2 units in z, showing it
        // follows the car.
        Assert.InRange(own.position.z - copy.transform.position.z, 0, 2);
        // The crate must have moved more than 5 units forward, so it was pushed.
        Assert.True(crate.position.z > start.z + 5, $"crate at {crate.position}");
    }

    [Fact]
    public void TestDriveFollowsCarInReportageView()
    {
        CarGameManager car = TestCar();
        Scenes.Gas.Update(1);
        Engine.Run(100);
        var follow = GameObject.FindGameObjectWithTag("CamFollow").GetComponent<CamFollow>();
        Assert.Null(car.GetComponent<RCC_AICarController>());
        // After 100 frames of full gas, the chassis is between z 5 and 20.
        Assert.InRange(Pos(car).z, 5, 20);
        Assert.Equal((new Vector3(50, 40, -50), 15f), (follow.transform.localPosition, follow.cam.nearClipPlane));
        // The follow rig's parent sits between z 5 and 10 units past the car, so it tracks the
        // car.
        Assert.InRange(follow.transform.parent.position.z, 5, Pos(car).z + 10);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TestDriveBotTakesWaypointRoute()
    {
        CarGameManager bot = TestCar(1, bot: true);
        Assert.Same(Find<RCC_AIWaypointsContainer>(), bot.ai.waypointsContainer);
        // currentWaypoint leaving 0 within 1500 frames shows the bot is driving its route.
        Assert.True(Engine.RunUntil(() => bot.ai.currentWaypoint > 0, 1500));
    }

    [Fact]
    public void GarageCarIsParked()
    {
        CarGameManager car = GarageCar();
        Vector3 at = Pos(car);
        Scenes.Gas.Update(1);
        Engine.Run(50);
        Assert.Null(car.GetComponent<RCC_AICarController>());
        // Exact equality after 50 frames of gas shows the garage car doesn't move at all.
        Assert.Equal(at, Pos(car));
    }

    [Fact]
    public void ChosenLevelCardGoesToSessionAndBack()
    {
        // 400 xp unlocks the second card, as the LevelLockedBelowMinLevel case with 400 shows.
        Level card = SecondCard(400);
        GameSessionSettings s = GameManager.Access.GetSessionSettings();
        // The mode is set before Choose because saveName combines level and mode, giving
        // "Level1Drift".
        s.GameMode = GameSessionSettings.GameModes.Drift;
        card.Choose();
        Engine.Run(20);
        Assert.Equal((900, 180, 2000f, 1, "Level1Drift"), (s.MoneyPrize, s.XPPrize, s.targetResult, s.currentLevel, s.saveName));
        // The chosen card is moved onto the LevelPosition anchor.
        Assert.Equal(Find<LevelSelect>().LevelPosition.anchoredPosition, ((RectTransform)card.transform).anchoredPosition);
        card.SetLastSibling();
        Assert.Same(card, Card(1));
    }

    [Theory]
    [InlineData(2, 1)]
    [InlineData(3, 0)]
    public void StylingIndexOutOfRangeHidesAll(int index, int shown)
    {
        CarGameManager car = GarageCar(s => (s.BodyItem, s.WheelsItem) = (index, index));
        // With index 3, all three bodies are inactive; with index 2, only the third is active.
        Assert.Equal(Enumerable.Range(0, 3).Select(i => i == index), car.Bodies.Select(b => b.activeSelf));
        Assert.All(car.WheelsM, w => Assert.Equal(shown, w.Models.Count(m => m.activeSelf)));
    }

    [Fact]
    public void WheelsKeepTheirSideAfterConfigure()
    {
        CarGameManager car = GarageCar();
        CarSettings s = GameManager.Access.GetSessionSettings().carSettings;
        foreach (float width in new[] { 1.1f, 0.7f })
        {
            s.TrackWidth = width;
            // Configure is called a second time with a narrower width, to check that
            // re-configuring keeps each wheel's sign.
            car.Configure(s.GetStylingItems(), s.GetTunning());
            // Wheel order is left, right, left, right by sign of x.
            Assert.Equal(new[] { -width, width, -width, width }, car.carController.allWheelColliders.Select(w => w.transform.localPosition.x));
        }
    }

    [Theory]
    [InlineData(100, true)]
    [InlineData(400, false)]
    public void LevelLockedBelowMinLevel(int xp, bool locked)
    {
        Level card = SecondCard(xp);
        Assert.Equal((locked, locked), (card.MinimumLevel.activeSelf, card.PriceToUnlock.activeSelf));
        if (locked)
            Assert.Equal(("2", "500"), (card.MinimumLevel.GetComponentInChildren<Text>().text, card.PriceToUnlock.GetComponentInChildren<Text>().text));
        card.Choose();
        // Choosing a locked card leaves currentLevel at 0, while an unlocked one sets it to 1.
        Assert.Equal(locked ? 0 : 1, GameManager.Access.GetSessionSettings().currentLevel);
    }

    /// <summary>Per frame: chassis position and angles, then each wheel's position and angles, as the file holds them.</summary>
    static Vector3[][] ReadGhost()
    {
        using var r = new BinaryReader(File.OpenRead($"Saves/{Scenes.RaceScene}.ghost"));
        // Every stored vector is preceded by an int32 that is skipped, then three floats.
        Vector3 V() { r.ReadInt32(); return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }
        // A leading int32 is skipped; the next one is the frame count.
        r.ReadInt32();
        var frames = new Vector3[r.ReadInt32()][];
        for (int i = 0; i < frames.Length; i++)
            frames[i] = new[] { V(), V() }.Concat(Enumerable.Range(0, r.ReadInt32()).SelectMany(w => new[] { V(), V() })).ToArray();
        return frames;
    }

    [Fact]
    public void GhostFileHoldsEveryFrameAndReplaysThem()
    {
        InputRecorder rec = null;
        // record is set in the hook, before InitForTesting, so recording covers the drive from its
        // first frame.
        CarGameManager car = TestCar(before: c => (rec = c.gameObject.AddComponent<InputRecorder>()).record = true);
        Scenes.Gas.Update(1);
        var seen = new List<Vector3>();
        // The position is sampled before each frame until the recorder turns record off, capped at
        // 2000 frames.
        for (int i = 0; rec.record && i < 2000; i++)
        {
            seen.Add(Pos(car));
            Engine.Run(1);
        }
        Scenes.Gas.Update(0);

        Vector3[][] frames = ReadGhost();
        // One recorded chassis position per sampled frame, in order, so the file holds every
        // frame.
        Assert.Equal(seen, frames.Select(f => f[0]));

        var lm = Find<LevelManager>();
        CarGameManager ghost = UnityEngine.Object.Instantiate(lm.AwalibleCars[0], lm.spawnPoints[1].position, Quaternion.identity);
        ghost.Setup();
        var replay = ghost.gameObject.AddComponent<InputRecorder>();
        (replay.Load, replay.play) = (true, true);
        RCC_WheelCollider[] wheels = ghost.carController.allWheelColliders;
        // After the i-th frame run, the ghost must match frames[i]; angles allow 0.1 degrees
        // because they come back from Euler values.
        for (int i = 1; i < frames.Length; i++)
        {
            Engine.Run(1);
            Assert.Equal(frames[i][0], Pos(ghost));
            Assert.True(Quaternion.Angle(Quaternion.Euler(frames[i][1]), ghost.carController.chassis.transform.rotation) < 0.1f);
            for (int w = 0; w < 4; w++)
            {
                // Wheel w's position is at 2 + 2w and its angles at 3 + 2w, after the two chassis
                // vectors.
                Assert.Equal(frames[i][2 + 2 * w], wheels[w].wheelModel.position);
                Assert.True(Quaternion.Angle(Quaternion.Euler(frames[i][3 + 2 * w]), wheels[w].wheelModel.rotation) < 0.1f);
            }
        }
        Engine.Run(1);
        // One frame past the last stored frame, playback turns itself off.
        Assert.False(replay.play);
    }
}
