/*
 * Runs the game's camera code through xUnit tests on the simulated engine. Each test boots a race
 * or the garage scene, advances it with Engine.Run and checks lens values, positions and angles.
 * Race and Garage build the scene and hand back the parts a test needs. Small helpers compare
 * vectors within a tolerance and round floats to two places so tuples compare exactly. Input,
 * touches, scroll and resolution are static, so Dispose, which xUnit calls after every test, sets
 * them back. Several tests feed input between steps, so the order of the Input calls and the
 * Engine.Run counts carry the meaning.
 */
using System;
using EZCameraShake;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using Xunit;
using V = CamFollow.CameraType;

public class CameraTests : IDisposable
{
    public void Dispose()
    {
        Input.SetMouseButton(0, false);
        Input.SetTouches();
        Input.SetAxisRaw("Scroll", 0);
        Screen.SetResolution(960, 540, true);
    }

    /// <summary>
    /// Starts a time-mode race and runs ten steps before reading the parts, so the scene has run
    /// its first updates. The tuple holds the level manager, the follow component, its camera and
    /// the Player-tagged car's transform.
    /// </summary>
    static (LevelManager, CamFollow, Camera, Transform) Race()
    {
        LevelManager lm = Harness.Race(GameSessionSettings.GameModes.Time);
        Engine.Run(10);
        return (lm, lm.cam, lm.cam.cam, GameObject.FindGameObjectWithTag("Player").transform);
    }

    /// <summary>
    /// Boots, loads the garage scene and runs one step before looking up the GarageCamera.
    /// </summary>
    static GarageCamera Garage()
    {
        Harness.Boot();
        SceneManager.LoadScene(Scenes.GarageScene);
        Engine.Run(1);
        return UnityEngine.Object.FindObjectOfType<GarageCamera>();
    }

    /// <summary>
    /// Passes when the Euclidean distance is under tol, which defaults to 0.01; the failure message
    /// shows both vectors.
    /// </summary>
    static void Near(Vector3 want, Vector3 got, float tol = 0.01f) => Assert.True(Vector3.Distance(want, got) < tol, $"{want} != {got}");
    /// <summary>
    /// Gives -1 when the profile holds no MotionBlur, so a missing effect is told apart from a
    /// shutter angle of 0.
    /// </summary>
    static float Blur(Camera cam) => cam.GetComponent<PostProcessVolume>().profile.TryGetSettings(out MotionBlur b) ? b.shutterAngle.value : -1;
    /// <summary>
    /// Rounds to two places so angles and sizes compare exactly inside tuples, e.g. 154.9999
    /// becomes 155.
    /// </summary>
    static float R(float v) => MathF.Round(v, 2);
    /// <summary>
    /// The turntable heading is read from the car's Y angle, the pitch from the pivot's X angle,
    /// and the focus from the pivot's first child.
    /// </summary>
    static float Yaw(GarageCamera g) => g.pivot.GetComponent<Garage>().CurrentVehicle.transform.eulerAngles.y;
    static float Pitch(GarageCamera g) => g.pivot.eulerAngles.x;
    static Vector3 Focus(GarageCamera g) => g.pivot.GetChild(0).position;

    [Theory]
    [InlineData(V.Classic, 25f, 1f, 50f, "TrueTrueTrue", 0f, 5f, -15.5f)]
    [InlineData(V.Hood, 60f, 0.1f, 50f, "FalseTrueFalse", 0f, 1.3f, 0.6f)]
    [InlineData(V.Reportage, 10f, 15f, 150f, "FalseTrueFalse", 50f, 42f, -50f)]
    [InlineData(V.Retro, 25f, 15f, 150f, "FalseTrueFalse", 50f, 42f, -50f)]
    public void ViewSetsLensAndPlace(V view, float fov, float near, float shadows, string axes, float x, float y, float z)
    {
        var (_, f, cam, car) = Race();
        // shadowDistance is zeroed first so the assertion proves that ChangeView writes it; axes
        // joins the three flags, e.g. Classic gives TrueTrueTrue.
        QualitySettings.shadowDistance = 0;
        f.ChangeView(view);
        Engine.Run(1);
        Assert.Equal((fov, near, shadows, axes), (cam.fieldOfView, cam.nearClipPlane, QualitySettings.shadowDistance, $"{f.x}{f.y}{f.z}"));
        Assert.Equal(LightShadows.Hard, GameObject.FindGameObjectWithTag("Light").GetComponent<Light>().shadows);
        // Only Retro switches to orthographic with Pixelate on and MSAA off; every other row
        // expects perspective and MSAA.
        bool retro = view == V.Retro;
        Assert.Equal((retro, retro, !retro), (cam.orthographic, cam.GetComponent<Colorful.Pixelate>().enabled, cam.allowMSAA));
        // The camera's world offset from the car must match the row, e.g. Classic sits 5 up and
        // 15.5 back on z.
        Near(car.position + new Vector3(x, y, z), cam.transform.position);
    }

    [Fact]
    public void FollowLooksAheadAndWidens()
    {
        var (_, f, cam, car) = Race();
        // Feeds 1 to Scenes.Gas before 300 steps; the check then needs the car past z 30,
        // look-ahead on z above 3 and the field of view widened over 45.
        Scenes.Gas.Update(1);
        Engine.Run(300);
        Assert.True(car.position.z > 30 && f.previzvalueZ > 3 && cam.fieldOfView > 45, $"{car.position} {f.previzvalueZ} {cam.fieldOfView}");
        // The follow rig's parent tracks a point 2 above the car, within 5 units.
        Near(car.position + new Vector3(0, 2, 0), f.transform.parent.position, 5);
        // After the switch to Hood, the camera must sit on the HoodCam child and the field of view
        // must land between 64 and 65.
        f.ChangeView(V.Hood);
        Engine.Run(100);
        Near(car.GetComponentInChildren<HoodCam>().transform.position, cam.transform.position);
        Assert.InRange(cam.fieldOfView, 64, 65);
    }

    [Theory]
    [InlineData(100f, -30f, 20f, -9f)]
    [InlineData(-80f, 50f, -20f, 15f)]
    public void LookAheadCappedPerAxis(float vx, float vz, float ax, float az)
    {
        var (_, f, _, car) = Race();
        var body = car.GetComponent<Rigidbody>();
        (body.isKinematic, body.velocity) = (true, new Vector3(vx, 0, vz));
        Engine.Run(200);
        Near(car.position + new Vector3(ax, 2, az), f.transform.parent.position, 0.05f);
    }

    [Theory]
    [InlineData(0, 0f, 1.3f)]
    [InlineData(200, 0f, 3.5f)]
    [InlineData(200, 0.6f, 1.5f)]
    public void SlowMotionSlowsTimeThenRecovers(int drive, float leaveAfter, float maxSeconds)
    {
        var (lm, f, _, _) = Race();
        Scenes.Gas.Update(1);
        Engine.Run(drive);
        // slowest starts at 1 and keeps the lowest Time.timeScale seen; timings use unscaled time
        // because scaled time slows with the effect.
        float start = Time.unscaledTime, slowest = 1;
        f.ChangeSlomoState(true, lm.gameUI.SlomoFade);
        Engine.Run(1);
        Assert.True(lm.gameUI.SlomoFade.enabled);
        Engine.RunUntil(() =>
        {
            slowest = Mathf.Min(slowest, Time.timeScale);
            // For a row with leaveAfter above 0, slow motion is ended early once that many
            // unscaled seconds pass; zeroing leaveAfter makes this happen once.
            if (leaveAfter > 0 && Time.unscaledTime - start >= leaveAfter)
            {
                f.ChangeSlomoState(false);
                leaveAfter = 0;
            }
            // Stops when time runs at full speed and the fade is off, or after 500 steps.
            return Time.timeScale == 1 && !lm.gameUI.SlomoFade.enabled;
        }, 500);
        // The whole run must end no more than 0.3 s below maxSeconds; leaving after 0.6 s cuts the
        // 200-step row from 3.5 s to 1.5 s.
        Assert.InRange(Time.unscaledTime - start, maxSeconds - 0.3f, maxSeconds);
        Assert.InRange(slowest, 0.25f, 0.65f);
        // Zoom speed must be back at 2, with no errors logged.
        Assert.Equal(2, f.camZoomSpeed);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ShakeMovesCameraAndSettles()
    {
        var (_, f, cam, _) = Race();
        f.Shake(10);
        // most keeps the largest local offset over 60 single steps, proving that the shake moved
        // the camera before it came back within 1e-4 of rest and 0.01 degrees of its rotation.
        float most = 0;
        for (int i = 0; i < 60; i++)
        {
            Engine.Run(1);
            most = Mathf.Max(most, cam.transform.localPosition.magnitude);
        }
        Assert.True(most > 0.01f, $"{most}");
        Near(Vector3.zero, cam.transform.localPosition, 1e-4f);
        Assert.True(Quaternion.Angle(Quaternion.identity, cam.transform.localRotation) < 0.01f);
    }

    [Fact]
    public void ShakeOncePerSecondAndAThirdOnHood()
    {
        var (_, f, cam, _) = Race();
        var shaker = cam.GetComponent<CameraShaker>();
        // Reads the shaker's X position influence right after each call.
        float Shake(float m) { f.Shake(m); return shaker.DefaultPosInfluence.x; }
        // A second shake with no step between leaves the 0.2 from the first. After 55 steps a new
        // one gives 0.4, and on the hood view the value is a third of 0.4, checked to four places.
        Assert.Equal(0.2f, Shake(10));
        Assert.Equal(0.2f, Shake(30));
        Engine.Run(55);
        Assert.Equal(0.4f, Shake(20));
        f.ChangeView(V.Hood);
        Engine.Run(55);
        Assert.Equal(0.4f / 3, Shake(30), 4);
    }

    [Fact]
    public void OverviewOrbitsAndRestores()
    {
        var (lm, f, cam, car) = Race();
        Transform com = car.GetComponent<RCC_CarControllerV3>().COM;
        // The pose before the overview is kept so the test can check that it is restored.
        var (pos, rot) = (cam.transform.position, cam.transform.rotation);
        lm.gameUI.ToggleOverview(true);
        // Opening the overview copies the camera's field of view into the FOV slider.
        Assert.Equal(cam.fieldOfView, lm.gameUI.FOV.value);
        Engine.Run(51);
        Assert.True(f.isOrbit);
        // After 51 steps the orbit has frozen time, dropped motion blur to 0 and set the near clip
        // to 0.1, with the camera looking at the centre of mass.
        Assert.Equal((0f, 0f, 0.1f), (Time.timeScale, Blur(cam), cam.nearClipPlane));
        Near((com.position - cam.transform.position).normalized, cam.transform.forward);
        float dist = Vector3.Distance(cam.transform.position, com.position), yaw = com.eulerAngles.y;
        Input.mousePosition = new Vector3(500, 300);
        Input.SetMouseButton(0, true);
        // One step with the button down at x 500 registers the drag start. Moving to 355, 145
        // pixels left, while scrolling 1 then pushes the camera over 3 units further out.
        Engine.Run(1);
        Input.mousePosition = new Vector3(355, 300);
        Input.SetAxisRaw("Scroll", 1);
        Engine.Run(100);
        Assert.True(Vector3.Distance(cam.transform.position, com.position) > dist + 3);
        Input.SetAxisRaw("Scroll", 0);
        lm.gameUI.ChangingFOV(true);
        lm.gameUI.SetFOV(70);
        Input.mousePosition = new Vector3(0, 300);
        Engine.Run(100);
        Assert.Equal(70, cam.fieldOfView, 1);
        // By now the centre of mass has turned 20 degrees about Y, and the lens holds the 70 set
        // through the slider.
        Assert.Equal(yaw + 20, com.eulerAngles.y, 1);
        Input.SetMouseButton(0, false);
        // Pressing O leaves the orbit: after 51 steps the old pose and Classic's lens values
        // return, with shutter angle 270.
        Input.PressKey(KeyCode.O);
        Engine.Run(51);
        Assert.False(f.isOrbit);
        Near(pos, cam.transform.position);
        Near(rot * Vector3.forward, cam.transform.forward);
        Assert.Equal((25f, 1f, 50f, 270f), (cam.fieldOfView, cam.nearClipPlane, QualitySettings.shadowDistance, Blur(cam)));
        // The game runs again and the camera follows the car.
        Assert.Equal(1, Time.timeScale);
        Vector3 camAt = cam.transform.position;
        // Time runs again, so driving for 150 steps must move the camera more than a unit.
        Scenes.Gas.Update(1);
        Engine.Run(150);
        Assert.True(Vector3.Distance(camAt, cam.transform.position) > 1);
    }

    [Fact]
    public void OrbitKeepsPitchAndDistanceInBounds()
    {
        var (_, f, cam, car) = Race();
        Transform com = car.GetComponent<RCC_CarControllerV3>().COM;
        // O here enters the orbit, the same key that leaves it in the previous test.
        Input.PressKey(KeyCode.O);
        Engine.Run(51);
        Input.mousePosition = new Vector3(500, 300);
        Input.SetMouseButton(0, true);
        Engine.Run(1);
        // Dragging far down, to y -3000, must leave the pitch clamped at 55 degrees.
        Input.mousePosition = new Vector3(500, -3000);
        Engine.Run(100);
        Assert.Equal(55, com.eulerAngles.x, 1);
        Input.SetMouseButton(0, false);
        float Pinch(float d)
        {
            // Two touches 200 pixels apart each move by d per step, toward each other for positive
            // d. After 300 steps of this the distance ends within 40 to 50; moving apart ends
            // within 4 to 5.
            Input.SetTouches(new Touch { position = new Vector2(400, 300), deltaPosition = new Vector2(d, 0) }, new Touch { position = new Vector2(600, 300), deltaPosition = new Vector2(-d, 0) });
            Engine.Run(300);
            return Vector3.Distance(cam.transform.position, com.position);
        }
        Assert.InRange(Pinch(40), 40, 50);
        Assert.InRange(Pinch(-40), 4, 5);
    }

    // Focus points stand on the turntable with the car; hood and spoiler are placed on the part when the view is called, at heading 155.
    [Theory]
    [InlineData(nameof(GarageCamera.WatchAtWheels), 1.75f, 10f, 15f, 180f, 0.8f, 0.35f, -1.3f)]
    [InlineData(nameof(GarageCamera.WatchAtHood), 1f, 7.5f, 20f, 150f, 0.59f, 1.5f, -1.27f)]
    [InlineData(nameof(GarageCamera.WatchAtBody), 1.75f, 12.5f, 13f, 160f, 0f, 0.8f, 0f)]
    [InlineData(nameof(GarageCamera.WatchAtSpoiler), 1f, 7.5f, 15f, 175f, -0.85f, 1.2f, 1.81f)]
    [InlineData(nameof(GarageCamera.WatchAtRoof), 1.25f, 8f, 16f, 160f, 0f, 1.4f, 0f)]
    [InlineData(nameof(GarageCamera.WatchAtBodyPainting), 2f, 12.5f, 13f, 145f, 0f, 0.8f, 0f)]
    [InlineData(nameof(GarageCamera.WatchAtWheelsPainting), 1.75f, 10f, 10f, 130f, 1.51f, 0.35f, -0.22f)]
    [InlineData(nameof(GarageCamera.TuningView), 2.25f, 15f, 13f, 155f, -0.42f, 0.8f, 0.91f)]
    [InlineData(nameof(GarageCamera.WatchCarAround), 1.5f, 12.5f, 13f, 155f, 0f, 0.8f, 0f)]
    public void GarageViewFramesItsPartThenResets(string view, float ortho, float fov, float pitch, float yaw, float x, float y, float z)
    {
        GarageCamera g = Garage();
        Camera cam = g.GetComponentInChildren<Camera>();
        // GetMethod finds the public view method by name. True shows the view; false, after 120
        // steps, resets to ortho 2, field of view 15, pitch 10 and heading 155, with the focus
        // back on CenterPosition.
        typeof(GarageCamera).GetMethod(view).Invoke(g, new object[] { true });
        Engine.Run(120);
        Assert.Equal((ortho, fov, pitch, yaw), (R(cam.orthographicSize), R(cam.fieldOfView), R(Pitch(g)), R(Yaw(g))));
        Near(new Vector3(x, y, z), Focus(g));
        typeof(GarageCamera).GetMethod(view).Invoke(g, new object[] { false });
        Engine.Run(120);
        Assert.Equal((2f, 15f, 10f, 155f), (R(cam.orthographicSize), R(cam.fieldOfView), R(Pitch(g)), R(Yaw(g))));
        Near(g.CenterPosition.position, Focus(g));
    }

    [Fact]
    public void GarageDragTurnsAndIdleSpins()
    {
        GarageCamera g = Garage();
        Input.mousePosition = new Vector3(500, 300);
        g.StartDrag();
        // Moving from x 500 to 355 turns the heading 20 degrees to 175, and y 3000 drives the
        // pitch to 1. Moving to y -3000 then drives the pitch to 55 and leaves the heading as it
        // was.
        Input.mousePosition = new Vector3(355, 3000);
        g.Drag();
        Engine.Run(100);
        Assert.Equal((175f, 1f), (R(Yaw(g)), R(Pitch(g))));
        Input.mousePosition = new Vector3(355, -3000);
        g.Drag();
        g.PointerExit();
        Engine.Run(140);
        Assert.Equal((175f, 55f), (R(Yaw(g)), R(Pitch(g))));
        // Rate is the heading change over 50 steps. After the pointer leaves and the wait, it lies
        // between 0.78 and 0.86; 1000 steps later it has reached 2.
        float Rate() { float a = Yaw(g); Engine.Run(50); return Yaw(g) - a; }
        Engine.Run(260);
        Assert.InRange(Rate(), 0.78f, 0.86f);
        Engine.Run(1000);
        Assert.Equal(2f, Rate(), 2);
    }

    [Theory]
    [InlineData(0f, 0f)]
    [InlineData(-2537.5f, 360f)]
    [InlineData(1848.75f, -360f)]
    public void XAngleKeepsWholeTurns(float dragX, float turns)
    {
        GarageCamera g = Garage();
        // The drag starts at x 5000. Drags of -2537.5 and 1848.75 pixels each give exactly one
        // whole turn, 360 and -360, while no drag gives 0.
        Input.mousePosition = new Vector3(5000, 300);
        g.StartDrag();
        Input.mousePosition = new Vector3(5000 + dragX, 300);
        g.Drag();
        Assert.Equal(turns, g.xAngle());
    }

    [Theory]
    [InlineData(960, 540, 2f)]
    [InlineData(1024, 768, 2.25f)]
    [InlineData(1500, 1000, 2.25f)]
    [InlineData(1280, 800, 2f)]
    [InlineData(1400, 1000, 2f)]
    public void GarageOrthoFollowsAspect(int w, int h, float ortho)
    {
        // The resolution is set before the scene loads. 4:3 (1024x768) and 3:2 (1500x1000) give
        // ortho 2.25, while 16:9, 16:10 and 1.4 give 2.
        Screen.SetResolution(w, h, true);
        Camera cam = Garage().GetComponentInChildren<Camera>();
        Engine.Run(120);
        Assert.Equal(ortho, cam.orthographicSize, 3);
    }

    [Theory]
    [InlineData(nameof(GarageCamera.WatchAtHood))]
    [InlineData(nameof(GarageCamera.WatchAtRoof))]
    [InlineData(nameof(GarageCamera.WatchAtSpoiler))]
    [InlineData(nameof(GarageCamera.WatchAtWheels))]
    [InlineData(nameof(GarageCamera.WatchAtBody))]
    public void FreeWatchTogglesBackToFocus(string view)
    {
        GarageCamera g = Garage();
        Camera cam = g.GetComponentInChildren<Camera>();
        typeof(GarageCamera).GetMethod(view).Invoke(g, new object[] { true });
        Engine.Run(120);
        var seen = (R(cam.orthographicSize), R(cam.fieldOfView), R(Pitch(g)));
        Vector3 focus = Focus(g);
        // The first FreeWatch call gives the same loose frame (2.1, 14.5, 13) from any view; the
        // second returns to the view's values and focus.
        g.FreeWatch();
        Engine.Run(120);
        Assert.Equal((2.1f, 14.5f, 13f), (R(cam.orthographicSize), R(cam.fieldOfView), R(Pitch(g))));
        g.FreeWatch();
        Engine.Run(120);
        Assert.Equal(seen, (R(cam.orthographicSize), R(cam.fieldOfView), R(Pitch(g))));
        Near(focus, Focus(g));
    }

    [Fact]
    public void LayTurnsAtItsSpeed()
    {
        Harness.Boot();
        // The target sits 10 units along x from the turret, and the speed is 1.
        var l = Scenes.Add<lay>("Turret", null);
        (l.target, l.speed) = (Scenes.Make("Target", null).transform, 1);
        l.target.position = new Vector3(10, 0, 0);
        Engine.Run(25);
        // After 25 steps the forward has turned 28.65 degrees, half a radian, toward the target;
        // after 75 more it points along +x.
        Assert.Equal(28.65f, Vector3.Angle(Vector3.forward, l.transform.forward), 1);
        Engine.Run(75);
        Near(Vector3.right, l.transform.forward);
    }
}
