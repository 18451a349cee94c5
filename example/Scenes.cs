using System;
using System.Collections.Generic;
using System.Linq;
using EZCameraShake;
using SA.GIF;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

/// <summary>
/// The engine's part: builds the objects that the game's scenes and prefabs hold, with the values their
/// saved data would give, under an inactive root so that nothing wakes before its fields are set.
/// </summary>
public static class Scenes
{
    public const string RaceScene = "Level1", GarageScene = "Garage", LevelSelectScene = "LevelSelect";
    /// <summary>The on-screen pedals and wheel: the player's virtual axes.</summary>
    public static readonly CrossPlatformInputManager.VirtualAxis Gas = new("Vertical"), Steer = new("Horizontal");
    /// <summary>The track's route: a ring of radius 80 that leaves the first straight (x = 0, spawn points at z = 0) at the finish line, z = 280.</summary>
    public static readonly Vector3[] Route = Enumerable.Range(1, 12).Select(i => new Vector3(80 - 80 * Mathf.Cos(i * 30 * Mathf.Deg2Rad), 0, 280 + 80 * Mathf.Sin(i * 30 * Mathf.Deg2Rad))).ToArray();

    /// <summary>Starts the game: its lasting object with the player's data from dataPath, and the scene loaders.</summary>
    public static GameManager Boot(string dataPath, bool withGameManager = true)
    {
        Engine.Reset();
        Engine.DataPath = dataPath;
        // Uploads go to the hosting replacement on this machine.
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + GiphyServer.Start());
        WWW.TrustedRoot = GiphyServer.Certificate;
        // The project's collision matrix: light obstacles (17) meet only each other and the replay zones (18).
        for (int layer = 0; layer < 32; layer++)
            Physics.IgnoreLayerCollision(17, layer, layer != 17 && layer != 18);
        Engine.RegisterScene(RaceScene, BuildRace);
        Engine.RegisterScene(GarageScene, BuildGarage);
        Engine.RegisterScene(LevelSelectScene, BuildLevelSelect);
        CrossPlatformInputManager.RegisterVirtualAxis(Gas);
        CrossPlatformInputManager.RegisterVirtualAxis(Steer);
        Gas.Update(0);
        Steer.Update(0);
        if (!withGameManager)
            return null;
        var root = new GameObject("GameManager");
        root.SetActive(false);
        var gm = root.AddComponent<GameManager>();
        gm.painter = root.AddComponent<Painter>();
        var audio = root.AddComponent<AudioManager>();
        audio.Music = root.AddComponent<AudioSource>();
        audio.RaceTracks = new[] { AudioClip.Create("Race track", 44100 * 90, 2, 44100, false) };
        root.AddComponent<SocialManager>();
        root.SetActive(true);
        return gm;
    }

    public static GameObject Make(string name, Transform parent, params Type[] types)
    {
        var g = new GameObject(name, types.Where(t => t == typeof(RectTransform)).ToArray());
        g.transform.SetParent(parent, false);
        foreach (Type t in types.Where(t => t != typeof(RectTransform)))
            g.AddComponent(t);
        return g;
    }

    public static T Add<T>(string name, Transform parent, params Type[] more) where T : Component =>
        Make(name, parent, more.Prepend(typeof(T)).ToArray()).GetComponent<T>();

    static T Ui<T>(string name, Transform parent, params Type[] more) where T : Component => Add<T>(name, parent, more.Append(typeof(RectTransform)).ToArray());
    static RectTransform Rect(string name, Transform parent) => (RectTransform)Make(name, parent, typeof(RectTransform)).transform;

    static Transform Point(string name, Transform parent, Vector3 at)
    {
        Transform t = Make(name, parent).transform;
        t.localPosition = at;
        return t;
    }

    /// <summary>Blank art.</summary>
    static Sprite Art(string name)
    {
        Sprite s = Sprite.Create(new Texture2D(1, 1), new UnityEngine.Rect(0, 0, 1, 1), Vector2.zero);
        s.name = name;
        return s;
    }

    static void SetLayer(Transform t, int layer)
    {
        t.gameObject.layer = layer;
        for (int i = 0; i < t.childCount; i++)
            SetLayer(t.GetChild(i), layer);
    }

    static EasyTween Tween(string name, Transform parent, bool open)
    {
        var tween = Ui<EasyTween>(name, parent);
        tween.ChangeSetState(open);
        tween.gameObject.SetActive(open);
        return tween;
    }

    /// <summary>A car prefab: a body on layer 8 with part variants, four wheels with their colliders, lights and a hood camera.</summary>
    public static CarGameManager CarPrefab(string name, Garage.AwalibleVehicles model)
    {
        GameObject root = Engine.Prefab(name, typeof(Rigidbody), typeof(RCC_CarControllerV3), typeof(RCC_AICarController), typeof(CarGameManager));
        var car = root.GetComponent<CarGameManager>();
        var rcc = root.GetComponent<RCC_CarControllerV3>();
        car.Vehicle = model;
        root.GetComponent<Rigidbody>().mass = 1350;
        Transform chassis = Make("Chassis", root.transform).transform;
        rcc.chassis = chassis.gameObject;
        var body = Add<BoxCollider>("Body collider", Make("Colliders", chassis, typeof(Colliders)).transform);
        body.size = new Vector3(1.8f, 1.4f, 4.2f);
        body.center = new Vector3(0, 0.7f, 0);
        foreach (var (part, marker, at) in new[] { ("Bodies", typeof(Bodies), 0.7f), ("Hoods", typeof(Hoods), 1.5f), ("Roofs", typeof(Roofs), 1.4f), ("Spoilers", typeof(Spoilers), 1.2f) })
        {
            Transform holder = Make(part, chassis, marker).transform;
            for (int i = 0; i < 3; i++)
                Model(part + " " + i, holder, new Vector3(0, at, part == "Hoods" ? 1.4f : part == "Spoilers" ? -2 : 0));
        }
        Point("Hood camera", chassis, new Vector3(0, 1.3f, 0.6f)).gameObject.AddComponent<HoodCam>();
        rcc.COM = Point("COM", root.transform, new Vector3(0, 0.4f, 0));
        Transform wheels = Make("Wheels", root.transform, typeof(Wheels)).transform, colliders = Make("WheelColliders", root.transform).transform;
        var models = new Transform[4];
        var wheelColliders = new WheelCollider[4];
        for (int i = 0; i < 4; i++)
        {
            var at = new Vector3(i % 2 == 0 ? -0.8f : 0.8f, 0.35f, i < 2 ? 1.3f : -1.3f);
            models[i] = Point(new[] { "FL", "FR", "RL", "RR" }[i], wheels, at);
            for (int v = 0; v < 3; v++)
                Model("Rim " + v, models[i], Vector3.zero);
            var wheel = Add<RCC_WheelCollider>(models[i].name, colliders, typeof(WheelCollider));
            wheel.transform.localPosition = at;
            wheel.wheelCollider = wheelColliders[i] = wheel.GetComponent<WheelCollider>();
            wheel.wheelModel = models[i];
        }
        (rcc.FrontLeftWheelCollider, rcc.FrontRightWheelCollider, rcc.RearLeftWheelCollider, rcc.RearRightWheelCollider) = (wheelColliders[0], wheelColliders[1], wheelColliders[2], wheelColliders[3]);
        (rcc.FrontLeftWheelTransform, rcc.FrontRightWheelTransform, rcc.RearLeftWheelTransform, rcc.RearRightWheelTransform) = (models[0], models[1], models[2], models[3]);
        rcc.ls = Add<CarLights>("Lights", root.transform);
        Point("Flare left", rcc.ls.transform, new Vector3(-0.6f, 0.7f, 2.1f));
        Point("Flare right", rcc.ls.transform, new Vector3(0.6f, 0.7f, 2.1f));
        SetLayer(root.transform, 8);
        // As the editor did when the prefab was made.
        car.GetAllMeshes();
        return car;
    }

    /// <summary>A paintable part: slot 0 takes the paint, slot 1 is glass or trim.</summary>
    static void Model(string name, Transform parent, Vector3 at)
    {
        var r = Add<MeshRenderer>(name, parent, typeof(DetailToPaint));
        r.transform.localPosition = at;
        r.sharedMaterials = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };
    }

    static void BuildRace()
    {
        var root = new GameObject("Level");
        root.SetActive(false);
        Transform level = root.transform;
        Make("Sun", level, typeof(Light)).tag = "Light";

        var follow = Add<CamFollow>("Camera", Make("Camera pivot", level).transform);
        follow.tag = "CamFollow";
        var cam = Add<Camera>("Main Camera", follow.transform, typeof(CameraShaker), typeof(Colorful.Pixelate), typeof(PostProcessVolume), typeof(PostProcessLayer), typeof(AudioListener), typeof(Recorder));
        cam.tag = "MainCamera";
        cam.GetComponent<PostProcessVolume>().profile.AddSettings<MotionBlur>();
        (follow.cam, follow.zoom, follow.previz, follow.MinMaxOrtho) = (cam, true, true, new Vector2(20, 30));
        // The stored view that a test drive reapplies (CarGameManager.InitForTesting); a race sets its own.
        follow.CamType = CamFollow.CameraType.Reportage;

        Transform track = Make("Track", level).transform;
        Transform circle = Make("Circle spawn points", track).transform;
        circle.tag = "CircleRaceSpawnPoints";
        for (int i = 0; i < 4; i++)
            Point("Slot " + i, circle, new Vector3(i % 2 == 0 ? -3 : 3, 0, 240 + i / 2 * 10));
        Trigger<BoxCollider>("Finish", track, new Vector3(0, 0, 280), new Vector3(30, 6, 2)).tag = "Finish";
        var route = Add<RCC_AIWaypointsContainer>("Waypoints", track);
        route.tag = "WaypointContainer";
        foreach (Vector3 p in Route)
            Trigger<SphereCollider>("Waypoint", route.transform, p, Vector3.zero).radius = 12;
        var warning = Trigger<BoxCollider>("Road sign", track, new Vector3(0, 0, 40), new Vector3(30, 6, 2), typeof(Instructor)).GetComponent<Instructor>();
        (warning.Warning, warning.angle, warning.distance) = (Instructor.RoadType.Turn, 30, 100);
        var zone = Trigger<BoxCollider>("Replay zone", track, new Vector3(0, 0, 140), new Vector3(30, 6, 40), typeof(GifZone)).GetComponent<GifZone>();
        zone.gameObject.layer = 18;
        zone.cams = new[] { ReplayCamera(track, new Vector3(15, 4, 120), false), ReplayCamera(track, new Vector3(-15, 6, 170), true) };
        for (int i = 0; i < 3; i++)
            Add<BoxCollider>("Crate " + i, track, typeof(Rigidbody), typeof(DynamicObstacle)).transform.localPosition = new Vector3(i * 4 - 4, 0.5f, 150);
        // A gymkhana gate: a row of cones across the road.
        foreach (float z in new[] { 60f, 200f })
        {
            var cones = Add<BoxCollider>("Cones", track);
            (cones.transform.localPosition, cones.size, cones.gameObject.layer) = (new Vector3(0, 0.5f, z), new Vector3(30, 1, 1), 14);
        }

        var lm = Add<LevelManager>("Level manager", level);
        lm.spawnPoints = new[] { Point("Spawn 0", track, new Vector3(-3, 0, 0)), Point("Spawn 1", track, new Vector3(3, 0, 0)) };
        lm.AwalibleCars = new[] { CarPrefab("Hatch", Garage.AwalibleVehicles.Hatch), CarPrefab("Coupe", Garage.AwalibleVehicles.Coupe) };
        lm.Waypoints = new[] { route };
        lm.smm = Add<RCC_Skidmarks>("Skidmarks", level);
        lm.cam = follow;
        lm.pc = Add<PoliceSpawner>("Police", level);
        lm.pc.PolicePrefab = CarPrefab("Police car", Garage.AwalibleVehicles.Coupe).gameObject;
        lm.doLevelHaveLightObstacles = true;
        lm.gameUI = BuildRaceUI(level, cam);
        root.SetActive(true);
    }

    static T Trigger<T>(string name, Transform parent, Vector3 at, Vector3 size, params Type[] more) where T : Collider
    {
        var c = Add<T>(name, parent, more);
        c.transform.localPosition = at;
        c.isTrigger = true;
        if (c is BoxCollider box)
            box.size = size;
        return c;
    }

    static GifZone.ReplayCamera ReplayCamera(Transform parent, Vector3 at, bool smooth)
    {
        var cam = Add<Camera>("Replay camera", parent);
        cam.transform.localPosition = at;
        cam.enabled = false;
        return new GifZone.ReplayCamera { cam = cam, followTarget = true, smoothFollow = smooth, smoothFollowSpeed = 4 };
    }

    static GameUI BuildRaceUI(Transform level, Camera cam)
    {
        var ui = Ui<GameUI>("UI", level, typeof(Canvas), typeof(EventSystem));
        Transform u = ui.transform;
        ui.replayZones = new List<GifZone>();
        (ui.BrakeIcon, ui.HandBrakeIcon, ui.Winner, ui.DoubleMoney, ui.Drift, ui.TimeIcon) = (Art("Brake"), Art("Handbrake"), Art("Winner"), Art("Double money"), Art("Drift"), Art("Clock"));
        (ui.XPBooster150, ui.XPBooster200, ui.XPBosster250) = (Art("XP x1.5"), Art("XP x2"), Art("XP x2.5"));
        ui.resultIcons = new[] { Art("Time"), Art("Gymkhana points") };
        ui.InstructorSprites = Enum.GetNames(typeof(Instructor.RoadType)).Select(Art).ToArray();
        ui.green = Color.green;
        ui.GameResultText = Ui<Text>("Clock", u);
        ui.resultIcon = Ui<Image>("Result icon", u);
        ui.SlomoFade = Ui<Image>("Slomo fade", u);
        ui.SlomoFade.tag = "SlomoFade";
        ui.SlomoFade.enabled = false;
        (ui.TotalXP, ui.TotalMoney) = (Ui<Text>("Total XP", u), Ui<Text>("Total money", u));
        ui.Difficult = Ui<Slider>("Difficulty", Rect("Difficulty panel", u));
        ui.Difficult.maxValue = 2;
        ui.Difficult.transform.parent.gameObject.SetActive(false);
        ui.FOV = Ui<Slider>("FOV", u);
        (ui.FOV.minValue, ui.FOV.maxValue) = (10, 120);
        ui.settings = Ui<Settings>("Settings", u);
        ui.settings.gameUI = ui;
        ui.settings.EffectsTogglers = new[] { Rect("Effects toggle", ui.settings.transform).gameObject };

        RectTransform rpmPanel = Rect("RPM panel", u);
        ui.rpmPanel = Ui<RPM>("RPM", rpmPanel);
        (ui.rpmPanel.Gauge, ui.rpmPanel.SpeedText) = (Ui<Image>("Gauge", ui.rpmPanel.transform), Ui<Text>("Speed", ui.rpmPanel.transform));
        rpmPanel.gameObject.SetActive(false);
        ui.BetUI = Rect("Bet", u).gameObject;
        var info = Ui<CarInfo>("Car info", ui.BetUI.transform);
        info.CarName = Ui<Text>("Name", info.transform);
        Slider Bar(string name, float max) { var s = Ui<Slider>(name, info.transform); s.maxValue = max; return s; }
        (info.Acceleration, info.Speed, info.Brakes, info.Handling) = (Bar("Acceleration", 10), Bar("Speed", 300), Bar("Brakes", 5000), Bar("Handling", 60));
        ui.BetUI.SetActive(false);
        var health = Ui<Image>("Health bar", u);
        health.enabled = false;
        ui.HealthImage = Ui<Image>("Health", health.transform);

        ui.Signals = Tween("Signals", u, true);
        ui.GreenLights = Enumerable.Range(0, 3).Select(i => Ui<Image>("Light " + i, ui.Signals.transform)).ToArray();
        foreach (Image light in ui.GreenLights)
            light.color = Color.red;
        ui.TrickNotif = Tween("Trick note", u, false);
        ui.TrickPointsText = Ui<Text>("Points", ui.TrickNotif.transform);
        ui.FoulNotif = Tween("Foul note", u, false);
        ui.FoulPointsText = Ui<Text>("Points", ui.FoulNotif.transform);
        ui.Instructor = Tween("Road warning", u, false);
        ui.InstructorImage = Ui<Image>("Sign", ui.Instructor.transform, typeof(InstructorPanel));
        ui.Finish = Tween("Finish", u, false);
        ui.Result = Tween("Result", u, false);
        ui.ResultInfo = Enumerable.Range(0, 4).Select(i =>
        {
            var row = Ui<Image>("Row " + i, ui.Result.transform);
            Ui<Text>("Name", row.transform);
            Ui<Image>("Icon", row.transform);
            Ui<Text>("Result", row.transform);
            Ui<Image>("Winner", row.transform);
            row.gameObject.SetActive(false);
            return row.gameObject;
        }).ToArray();
        ui.PrizePosition = Rect("Prizes", ui.Result.transform);
        ui.PrizePrefab = Engine.Prefab("Prize", typeof(RectTransform), typeof(EasyTween));
        Ui<Text>("Count", ui.PrizePrefab.transform);
        Ui<Image>("Icon", ui.PrizePrefab.transform);
        ui.PauseButton = Tween("Pause button", u, true);
        (ui.RestartButton, ui.BackToGarageButton, ui.DoubleMoneyButton, ui.GIF, ui.EnableAds) =
            (Tween("Restart", u, false), Tween("Back to garage", u, false), Tween("Double money", u, false), Tween("GIF", u, false), Tween("Enable ads", u, false));
        ui.Fade = Tween("Fade", u, true);
        ui.Fade.gameObject.AddComponent<Image>().color = Color.black;

        ui.gifRecorder = cam.GetComponent<Recorder>();
        ui.gifPlayer = Ui<GIFPlayer>("Small GIF", u, typeof(AspectRatioFitter));
        ui.SmallGif = ui.gifPlayer.gameObject;
        ui.gifPlayer.PauseIcon = Rect("Pause icon", ui.SmallGif.transform).gameObject;
        ui.gifPlayer.destination = Ui<RawImage>("Frame", ui.SmallGif.transform);
        ui.gifPlayer.fullGif = Ui<RawImage>("Big GIF", ui.SmallGif.transform, typeof(EasyTween));
        // The big view waits see-through until the player opens it (GIFPlayer.PlayBigGif fades it to white).
        ui.gifPlayer.fullGif.color = Color.clear;
        ui.gifPlayer.fullGif.gameObject.SetActive(false);

        // The driving controls come last: the bet screen hides the UI's last child.
        var controls = Ui<CustomController>("Driving controls", u);
        ui.Controls = new[] { "Arrows", "Wheel", "Tilt" }.Select(name =>
        {
            RectTransform layout = Rect(name, controls.transform);
            (Rect("Left", layout).offsetMax, Rect("Right", layout).offsetMin) = (new Vector2(-960, 0), new Vector2(960, 0));
            return layout.gameObject;
        }).ToArray();
        controls.Layouts = ui.Controls;
        ui.controller = controls;
        return ui;
    }

    static void BuildGarage()
    {
        var root = new GameObject("Garage");
        root.SetActive(false);
        // The car and its focus points stand on the turntable; the camera's pivot stands beside it.
        Transform rotation = Make("Turntable", root.transform).transform;
        Transform pivot = Make("Pivot", root.transform, typeof(Garage)).transform;
        var rig = Add<GarageCamera>("Camera rig", Make("Camera offset", pivot).transform);
        var cam = Add<Camera>("Garage camera", rig.transform);
        (cam.tag, cam.orthographic) = ("MainCamera", true);
        (rig.pivot, rig.RotationObject) = (pivot, rotation);
        rig.CenterPosition = Point("Center", rotation, new Vector3(0, 0.8f, 0));
        rig.WheelsPosition = Point("Wheels", rotation, new Vector3(-0.8f, 0.35f, 1.3f));
        rig.TuningPosition = Point("Tuning", rotation, new Vector3(0, 0.8f, -1));
        (rig.HoodPos, rig.RoofPos, rig.SpoilerPos) = (Point("Hood", root.transform, Vector3.zero), Point("Roof", root.transform, Vector3.zero), Point("Spoiler", root.transform, Vector3.zero));

        CarGameManager prefab = CarPrefab("Garage car", GameManager.Access.GetSessionSettings().carSettings.CarName);
        prefab.parking = true;
        var car = UnityEngine.Object.Instantiate(prefab);
        CarSettings settings = GameManager.Access.GetSessionSettings().carSettings;
        // The garage shows the player's car as it is set up.
        car.Configure(settings.GetStylingItems(), settings.GetTunning());
        car.PaintItem(car.carController.chassis.GetComponentsInChildren<DetailToPaint>(), settings.BodyColor);
        car.PaintItem(car.GetComponentInChildren<Wheels>().GetComponentsInChildren<DetailToPaint>(), settings.WheelsColor);
        pivot.GetComponent<Garage>().CurrentVehicle = car;
        root.SetActive(true);
        car.transform.SetParent(rotation, false);
    }

    static void BuildLevelSelect()
    {
        var root = new GameObject("Level select");
        root.SetActive(false);
        var select = Ui<LevelSelect>("Levels", root.transform);
        select.LevelPosition = Rect("Chosen level", select.transform);
        select.LevelPosition.anchoredPosition = new Vector2(0, 300);
        select.LevelsContent = Rect("Content", select.transform).gameObject;
        for (int i = 0; i < 4; i++)
        {
            var card = Ui<Level>("Level " + (i + 1), select.LevelsContent.transform, typeof(EasyTween), typeof(LevelTargetResults));
            ((RectTransform)card.transform).anchoredPosition = new Vector2(0, -160 * i);
            card.LevelNameText = Ui<Text>("Name", card.transform);
            card.LevelNameText.text = card.name;
            card.MinimumLevel = Ui<Text>("Minimum level", Rect("Lock", card.transform)).transform.parent.gameObject;
            card.PriceToUnlock = Ui<Text>("Price", Rect("Price", card.transform)).transform.parent.gameObject;
            (card.MinLevel, card.price) = (i * 2, 250 * (i + 1));
            (card.Time, card.Duel, card.Drag, card.Drift, card.Gymkhana, card.Circle, card.Chase, card.Bet) = (true, true, true, true, true, true, true, true);
            // Per mode in GameModes order: Time, Duel, Drag, Drift, Gymkhana, Circle, Chase, Bet.
            card.targets = card.GetComponent<LevelTargetResults>();
            card.targets.MoneyPrizes = new[] { 500, 600, 400, 450, 500, 800, 700, 0 }.Select(m => m * (i + 1)).ToArray();
            card.targets.XPPrizes = new[] { 100, 120, 80, 90, 100, 160, 140, 50 }.Select(x => x * (i + 1)).ToArray();
            card.targets.TargetResults = new[] { 13.5f, 0, 0, 2000, 900, 0, 15, 0 };
        }
        root.SetActive(true);
    }
}
