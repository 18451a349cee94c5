/*
 * Runs one car in a race. Setup caches the RCC controller and AI, then MakeCarPlayer, MakeCarBot,
 * MakeCarDrag or MakeCarGhost applies part and tuning arrays through Configure and decides who
 * controls the car. StartRace branches on isGhost and isBot: a ghost replays GhostFrames, a bot
 * starts its AI, and the player gets drift polling and, in Time mode, a recording coroutine.
 * Finish triggers and collisions report to the LevelManager in lm, and FinishRace stops control
 * and polling. A recording becomes a Ghost of nested float arrays, converted to frame-key structs
 * for GameManager to save.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System;

public class CarGameManager : MonoBehaviour
{
    /// <summary>
    /// Sent to gameUI.NewTrick; only Drift is reported in this class, by CheckDrift.
    /// </summary>
    public enum TrickType
    {
        Drift,
        AirTime,
    }

    public CarSettings carSettings;
    [HideInInspector]
    public Material ghostMaterial;

    /// <summary>
    /// Copied into each saved Ghost by SaveData.
    /// </summary>
    public Garage.AwalibleVehicles Vehicle;

    [HideInInspector]
    public LevelManager lm;

    /// <summary>
    /// Stored as CarPosition in a saved Ghost.
    /// </summary>
    [HideInInspector]
    public int carPositionId;
    /// <summary>
    /// Passed to lm.CarIsFinished when this car's race ends.
    /// </summary>
    [HideInInspector]
    public int carID;

    /// <summary>
    /// Tag of the finish trigger checked in OnTriggerEnter.
    /// </summary>
    private string FinishString = "Finish";
    public GameSessionSettings.GameModes GameMode;

    /// <summary>
    /// Set by StartRace and cleared by FinishRace; it gates finish triggers and drift reports, and
    /// it controls when recording moves into its two-second tail.
    /// </summary>
    private bool isRacingNow;
    [HideInInspector]
    public bool isGhost;

    //Time Controller
    [HideInInspector]
    public float time = 999f;
    [HideInInspector]
    public float bestTime;

    //Parts
    private int[] StylingItems;
    [HideInInspector]
    public Ghost ghost;
    [HideInInspector]
    public RCC_CarControllerV3 carController;
    [HideInInspector]
    public RCC_AICarController ai;

    private Transform carTransform;

    //Styling
    [HideInInspector]
    public GameObject[] Bodies;
    [HideInInspector]
    public GameObject[] Roofs;
    [HideInInspector]
    public GameObject[] Hoods;
    [HideInInspector]
    public GameObject[] Spoilers;
    [HideInInspector]
    public WheelsModels[] WheelsM;
    /// <summary>
    /// Alternative rim models for one wheel slot; GetAllMeshes builds four of these, and
    /// SetCurrentWheels keeps the same index active in each.
    /// </summary>
    [System.Serializable]
    public class WheelsModels
    {
        public GameObject[] Models;

        public WheelsModels(int length)
        {
            Models = new GameObject[length];
        }
    }


    public bool isBot;

    /// <summary>
    /// Built on the player's first finish crossing from the SphereColliders under the
    /// WaypointContainer object; bots never fill it.
    /// </summary>
    private CircleCheckPoint[] CheckPoints;
    /// <summary>
    /// Stays at -1 until the first finish crossing; a Circle race ends when it reaches 2, which is
    /// the third crossing (-1, 0, 1, 2).
    /// </summary>
    private int laps = -1;
    /// <summary>
    /// One sample per fixed step while recording; SaveNewGhost flattens it into a Ghost.
    /// </summary>
    private List<CarPositions> RecordedPositions = new List<CarPositions>();
    /// <summary>
    /// Timestamp read and updated by checkLastTimeTriggerInteraction.
    /// </summary>
    private float lastTimeColliderTrigger = 0f;
    /// <summary>
    /// Time of the last counted Chase hit, used for the 0.1 second spacing between damage hits.
    /// </summary>
    private float lastCarSmash;
    [HideInInspector]
    public string RacerName;

    /// <summary>
    /// Chase-mode health; hits subtract their relative speed, and reaching zero or less finishes
    /// the race.
    /// </summary>
    private float VehicleHealth = 100;

    /// <summary>
    /// A saved run: vehicle, styling ids, finish time and per-frame transforms of the chassis and
    /// four wheels.
    /// </summary>
    [System.Serializable]
    public class Ghost
    {
        public Garage.AwalibleVehicles Vehicle;

        public int CarPosition;

        public float time;

        public int[] StylingItems;

        //Строка описывает все моменты записи
        //Каждый массив - это кар позишн
        //каждый элемент i-ый массива - положение объекта в i-й момент записи
        //у каждого элемента по три значения x, y, z
        public float[][] positions;
        /// <summary>
        /// Same layout as positions, holding Euler angles in degrees.
        /// </summary>
        public float[][] rotations;

        /// <summary>
        /// Indexed [frame][wheel][x, y, z], with four wheels per frame as SaveNewGhost writes them.
        /// </summary>
        public float[][][] wheelsPos;
        public float[][][] wheelsRot;

        /// <summary>
        /// Wraps one inner array so the data can be kept as an array of serializable structs, a
        /// shape Unity serialization handles where nested arrays are not stored.
        /// </summary>
        [System.Serializable]
        public struct FrameKey
        {
            public float[] Values;

            public FrameKey(int length = 3)
            {
                Values = new float[length];
            }
        }


        public FrameKey[] positionFrameKeys;
        public FrameKey[] rotationFrameKeys;

        [System.Serializable]
        public struct WheelsValues
        {
            public float[] Values;

            public WheelsValues(int count = 3)
            {
                Values = new float[count];
            }
        }

        [System.Serializable]
        public struct WheelsFrames
        {
            public WheelsValues[] WheelNumbers;

            public WheelsFrames(int count = 4)
            {
                WheelNumbers = new WheelsValues[count];
            }
        }

        public WheelsFrames[] wheelsPosFrames;
        public WheelsFrames[] wheelsRotFrames;


        /// <summary>
        /// Copies the jagged arrays into the struct arrays before saving; FramekeysToGhost is its
        /// reverse after loading.
        /// </summary>
        public void GhostToFramekeys()
        {
            positionFrameKeys = new FrameKey[positions.Length];
            rotationFrameKeys = new FrameKey[rotations.Length];
            // Loop bounds come from positions only, so rotations must have the same number of
            // frames and values per frame, or indexing fails.
            for (int i = 0; i < positionFrameKeys.Length; i++)
            {
                positionFrameKeys[i] = new FrameKey(positions[i].Length);
                rotationFrameKeys[i] = new FrameKey(rotations[i].Length);

                for (int j = 0; j < positions[i].Length; j++)
                {
                    positionFrameKeys[i].Values[j] = positions[i][j];
                    rotationFrameKeys[i].Values[j] = rotations[i][j];
                }
            }

            wheelsPosFrames = new WheelsFrames[wheelsPos.Length];
            wheelsRotFrames = new WheelsFrames[wheelsRot.Length];
            for (int i = 0; i < wheelsPos.Length; i++)
            {
                // The WheelsFrames count is the number of wheels in this frame; each wheel keeps
                // only its first three values.
                wheelsPosFrames[i] = new WheelsFrames(wheelsPos[i].Length);
                wheelsRotFrames[i] = new WheelsFrames(wheelsRot[i].Length);

                for (int j = 0; j < wheelsPos[i].Length; j++)
                {
                    wheelsPosFrames[i].WheelNumbers[j] = new WheelsValues();
                    wheelsPosFrames[i].WheelNumbers[j].Values = new float[] {wheelsPos[i][j][0],
                                                                            wheelsPos[i][j][1],
                                                                            wheelsPos[i][j][2],};

                    wheelsRotFrames[i].WheelNumbers[j] = new WheelsValues();
                    wheelsRotFrames[i].WheelNumbers[j].Values = new float[] {wheelsRot[i][j][0],
                                                                                wheelsRot[i][j][1],
                                                                                wheelsRot[i][j][2],};


                }
            }
        }

        /// <summary>
        /// Rebuilds the jagged arrays from the struct arrays so that GetData can turn them into
        /// playback frames.
        /// </summary>
        public void FramekeysToGhost()
        {
            positions = new float[positionFrameKeys.Length][];
            rotations = new float[rotationFrameKeys.Length][];
            for (int i = 0; i < positions.Length; i++)
            {
                positions[i] = new float[positionFrameKeys[i].Values.Length];
                rotations[i] = new float[rotationFrameKeys[i].Values.Length];
                for (int j = 0; j < positions[i].Length; j++)
                {
                    positions[i][j] = positionFrameKeys[i].Values[j];
                    rotations[i][j] = rotationFrameKeys[i].Values[j];
                }
            }


            wheelsPos = new float[wheelsPosFrames.Length][][];
            wheelsRot = new float[wheelsRotFrames.Length][][];
            for (int i = 0; i < wheelsPos.Length; i++)
            {
                // Each frame is rebuilt with exactly four wheels of three values, so every stored
                // WheelsFrames needs at least four entries of length three.
                wheelsPos[i] = new float[4][];
                wheelsRot[i] = new float[4][];
                for (int j = 0; j < wheelsPos[i].Length; j++)
                {
                    wheelsPos[i][j] = new float[] { wheelsPosFrames[i].WheelNumbers[j].Values[0],
                                                    wheelsPosFrames[i].WheelNumbers[j].Values[1],
                                                    wheelsPosFrames[i].WheelNumbers[j].Values[2]};

                    wheelsRot[i][j] = new float[] { wheelsRotFrames[i].WheelNumbers[j].Values[0],
                                                    wheelsRotFrames[i].WheelNumbers[j].Values[1],
                                                    wheelsRotFrames[i].WheelNumbers[j].Values[2]};
                }
            }
        }


    }

    private Transform ObstaclesCollider;

    public bool parking;

    [HideInInspector]
    public bool saveThisToGhost;

    /// <summary>
    /// One recorded sample of the chassis and visible wheels, all in world space.
    /// </summary>
    private struct CarPositions
    {
        public Vector3 pos;
        public Quaternion rot;

        public Vector3[] wheelsPos;
        public Quaternion[] wheelsRot;

        /// <summary>
        /// Reads the first four wheel colliders, so the car needs at least four, each with a
        /// wheelModel.
        /// </summary>
        public CarPositions(Vector3 _pos, Quaternion _rot, RCC_WheelCollider[] _wheels)
        {
            pos = _pos;
            rot = _rot;

            wheelsPos = new Vector3[4];
            wheelsRot = new Quaternion[4];
            for (int i = 0; i < 4; i++)
            {
                wheelsPos[i] = _wheels[i].wheelModel.position;
                wheelsRot[i] = _wheels[i].wheelModel.rotation;
            }
        }
    }

    /// <summary>
    /// One playback frame rebuilt from stored floats; for example r = [0, 90, 0] becomes a 90
    /// degree turn around Y through Quaternion.Euler.
    /// </summary>
    private struct SavedDataToGame
    {
        public Vector3 pos;
        public Quaternion rot;

        public Vector3[] wheelsPos;
        public Quaternion[] wheelsRot;

        public SavedDataToGame(float[] p, float[] r, float[][] wheelsP, float[][] wheelsR)
        {
            pos = new Vector3(p[0], p[1], p[2]);
            rot = Quaternion.Euler(new Vector3(r[0], r[1], r[2]));

            wheelsPos = new Vector3[4];
            wheelsRot = new Quaternion[4];
            for (int i = 0; i < 4; i++)
            {
                wheelsPos[i] = new Vector3(wheelsP[i][0], wheelsP[i][1], wheelsP[i][2]);
                wheelsRot[i] = Quaternion.Euler(new Vector3(wheelsR[i][0], wheelsR[i][1], wheelsR[i][2]));
            }
        }
    }

    /// <summary>
    /// Filled by MakeCarGhost; the ghost branch of StartRace plays every entry, so MakeCarGhost
    /// must run before StartRace.
    /// </summary>
    private SavedDataToGame[] GhostFrames;
    /// <summary>
    /// Visible wheel transforms in front-left, front-right, rear-left, rear-right order, matching
    /// the wheel index of each frame.
    /// </summary>
    private Transform[] WheelModels;

    /// <summary>
    /// Applies styling ids and tuning values to this car; the part arrays from GetAllMeshes and
    /// carController must already be set.
    /// </summary>
    public void Configure(int[] items, float[] tunning)
    {
        StylingItems = items;
        // items holds ids for body, hood, roof, spoiler and wheels, in that order; each id is an
        // index into its part array.
        SetCurrentItem(items[0], Bodies);
        SetCurrentItem(items[1], Hoods);
        SetCurrentItem(items[2], Roofs);
        SetCurrentItem(items[3], Spoilers);
        SetCurrentWheels(items[4]);


        // tunning holds mass, torque, max speed, brake torque, shift delay, steer angle,
        // high-speed steer angle and its speed, track offset, spring, damper and target position,
        // so it needs at least twelve values.
        carController.gameObject.GetComponent<Rigidbody>().mass = tunning[0];
        carController.engineTorque = tunning[1];
        carController.maxspeed = tunning[2];
        carController.brakeTorque = tunning[3];
        carController.gearShiftingDelay = tunning[4];
        carController.steerAngle = tunning[5];
        carController.orgSteerAngle = tunning[5];
        carController.highspeedsteerAngle = tunning[6];
        carController.highspeedsteerAngleAtspeed = tunning[7];
        // Collects wheel colliders from the children when the controller has none listed, so the
        // loop below has wheels to tune.
        if (carController.allWheelColliders.Length == 0)
            carController.allWheelColliders = GetComponentsInChildren<RCC_WheelCollider>();


        for (int i = 0; i < carController.allWheelColliders.Length; i++)

        {
            WheelCollider wheel = carController.allWheelColliders[i].wheelCollider;
            // Keeps each wheel on its own side; a wheel at x = -0.8 with tunning[8] = 0.85 moves
            // to -0.85, and a wheel at exactly 0 is treated as left.
            var side = wheel.transform.localPosition.x > 0 ? 1 : -1;

            wheel.transform.localPosition = new Vector3(side * tunning[8],
                wheel.transform.localPosition.y,
                wheel.transform.localPosition.z);
            // JointSpring is a struct, so it is copied, edited and assigned back; editing it in
            // place would not change the collider.
            JointSpring js = wheel.suspensionSpring;
            js.spring = tunning[9];
            js.damper = tunning[10];
            js.targetPosition = tunning[11];
            wheel.suspensionSpring = js;

        }
    }

    public void StartRace()
    {

        isRacingNow = true;
        time = 999f;

        //Загрузка модели всех записаных заездов
        if (isGhost)
        {
            // Replays one recorded frame per fixed step, from first to last.
            StartCoroutine(GhostPlay(GhostFrames.Length));
        }
        //бот запускает свою игру
        else if (isBot)
        {
            ai.currentWaypoint = 0;
            carController.canControl = true;
            carController.handbrakeInput = 0;
        }
        else
        {

            // Polls CheckDrift every 0.075 seconds until CancelInvoke in FinishRace stops it.
            InvokeRepeating("CheckDrift", 0.0f, 0.075f);
            carController.useHandbrake = RCC_Settings.Instance.GameSettings.HandbrakeAsBrake;
            carController.canControl = true;

            // Time mode's two mirrored slots are where LevelManager.LoadGhost puts the saved run.
            if (GameMode == GameSessionSettings.GameModes.Time)
            {
                // With this set, StartRecord saves the run as a ghost when it ends.
                saveThisToGhost = true;
                StartCoroutine(StartRecord());
            }
        }


    }
    /// <summary>
    /// Clearing isRacingNow blocks further finish triggers and starts the two-second tail in
    /// StartRecord; CancelInvoke stops CheckDrift.
    /// </summary>
    public void FinishRace()
    {
        CancelInvoke();
        isRacingNow = false;
        carController.canControl = false;
    }

    /// <summary>
    /// Activates only the child at id; with id 2 and four parts, index 2 is shown and 0, 1 and 3
    /// are hidden, and an out-of-range id hides them all.
    /// </summary>
    private void SetCurrentItem(int id, GameObject[] Detail)
    {
        for (int i = 0; i < Detail.Length; i++)
        {
            if (i != id)
            {
                Detail[i].SetActive(false);
            }
            else
            {
                Detail[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Fouls count only in Gymkhana; in other modes the call does nothing.
    /// </summary>
    public void AccuracyDamage(float count)
    {
        if (GameMode == GameSessionSettings.GameModes.Gymkhana)
        {
            lm.GymkhanaFoul(count);
        }
    }


    /// <summary>
    /// The same index chooses the model in every wheel slot, so all four wheels show the same rim.
    /// </summary>
    private void SetCurrentWheels(int id)
    {
        {
            for (int i = 0; i < WheelsM.Length; i++)
            {
                for (int j = 0; j < WheelsM[i].Models.Length; j++)
                {
                    if (j != id)
                    {
                        WheelsM[i].Models[j].SetActive(false);
                    }
                    else
                    {
                        WheelsM[i].Models[j].SetActive(true);
                    }

                }
            }
        }
    }

    /// <summary>
    /// The first call adds a CircleCheckPoint to each sphere; later calls reset their passed flags.
    /// Either way the lap count goes up by one.
    /// </summary>
    private void newLap(bool first)
    {
        if (first)
        {
            SphereCollider[] col = GameObject.FindGameObjectWithTag("WaypointContainer").GetComponentsInChildren<SphereCollider>();
            CheckPoints = new CircleCheckPoint[col.Length];
            for (int i = 0; i < CheckPoints.Length; i++)
            {
                CheckPoints[i] = col[i].gameObject.AddComponent<CircleCheckPoint>();
            }
        }
        else
        {
            for (int i = 0; i < CheckPoints.Length; i++)
            {
                CheckPoints[i].passed = false;
            }
        }
        laps++;
    }


    /// <summary>
    /// The first crossing (laps == -1) always counts, so the player's opening pass starts lap 0
    /// without any checkpoints.
    /// </summary>
    private bool doPlayerEndedLap()
    {
        if (laps == -1) return true;
        int passed = 0;
        for (int i = 0; i < CheckPoints.Length; i++)
        {
            if (CheckPoints[i].passed) passed++;
        }
        // Needs more than 75 percent: with 8 checkpoints, 6 passed gives 0.75 and fails, while 7
        // gives 0.875 and passes. With no checkpoints the ratio is NaN and the check fails.
        return (float)passed / CheckPoints.Length > 0.75f;
    }


    /// <summary>
    /// Returns true at most once per second, stamping the time on each success.
    /// </summary>
    private bool checkLastTimeTriggerInteraction()
    {
        if (Time.time - lastTimeColliderTrigger > 1.0f)
        {
            lastTimeColliderTrigger = Time.time;
            return true;
        }
        return false;
    }

    private void OnTriggerEnter(Collider c)
    {
        if (c.CompareTag(FinishString) && isRacingNow)
        {
            if (GameMode == GameSessionSettings.GameModes.Circle)
            {
                // Bots skip the checkpoint check, so every crossing adds a lap.
                if (isBot)
                {
                    laps++;
                }
                else
                {
                    if (doPlayerEndedLap()) newLap(laps == -1);
                }

                // Circle races end at laps == 2, after the opening crossing and two completed
                // laps.
                if (laps == 2)
                {
                    FinishRace();
                    lm.CarIsFinished(carID);
                }
            }
            else
            {
                // Every mode other than Circle ends at the first finish crossing while racing.
                FinishRace();
                lm.CarIsFinished(carID);
            }
        }
    }

    /// <summary>
    /// Gymkhana turns contact into fouls; Chase turns hard hits on the player into damage. Bots and
    /// other modes ignore collisions.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (GameMode == GameSessionSettings.GameModes.Gymkhana)
        {
            // Any contact with an object on one of these layers is a foul of 100.
            if (collision.gameObject.layer == 8 ||
                collision.gameObject.layer == 14 ||
                collision.gameObject.layer == 15 ||
                collision.gameObject.layer == 19)
            {
                AccuracyDamage(100);
            }
        }
        else if (!isBot && GameMode == GameSessionSettings.GameModes.Chase)
        {
            if (collision.collider.gameObject.layer == 10)
            {
                // Only hits faster than 7.5 count, and at most one every 0.1 seconds.
                if (collision.relativeVelocity.magnitude > 7.5f && Time.time - lastCarSmash > 0.1f)
                {
                    lastCarSmash = Time.time;
                    // Damage equals the impact speed: hits of 30, 40 and 35 take health from 100
                    // to 70, then 30, then -5, which ends the race.
                    VehicleHealth -= collision.relativeVelocity.magnitude;
                    lm.gameUI.GetDamage(VehicleHealth);
                    if (VehicleHealth <= 0)
                    {

                        FinishRace();
                        lm.CarIsFinished(carID);
                    }
                }

            }
        }
    }

    public void Shake(float magnitude)
    {
    }

    /// <summary>
    /// Moves audio from the main camera onto the car, so the scene keeps a single listener that
    /// follows the car.
    /// </summary>
    public void AddAudioListener()
    {
        Destroy(Camera.main.GetComponent<AudioListener>());
        GameObject soundPlace = new GameObject("AudioListener");
        // Placed 15 units above the car and parented to it, so it moves with the car.
        soundPlace.transform.position = new Vector3(transform.position.x, transform.position.y + 15, transform.position.z);
        soundPlace.transform.parent = transform;
        soundPlace.AddComponent<AudioListener>();
    }

    /// <summary>
    /// Sets up a drag-race car: the player car gets the Player tag, the listener and the rpm
    /// display, while an opponent gets a delay from session difficulty and its paint.
    /// </summary>
    public void MakeCarDrag(CarSettings carSettings, bool isPlayer, RPM _rpm = null)
    {
        RacerName = carSettings.fullName;
        // No AI drives a drag car, and canControl is left false here.
        Destroy(ai);
        Configure(carSettings.GetStylingItems(), carSettings.GetTunning());
        carController.Init(this);
        carController.AIController = false;
        carController.canControl = false;
        carController.MakeCarForDrag(isPlayer);

        if (isPlayer)
        {
            gameObject.tag = "Player";

            AddAudioListener();
            carController.rpm = _rpm;
        }
        else
        {
            carController.SetDelay(GameManager.Access.GetSessionSettings().Difficult);
            gameObject.tag = "Bot";
            PaintCar(carSettings);
        }
    }


    /// <summary>
    /// Sets up an AI racer; difficult selects both the controller delay and the AI racer type.
    /// </summary>
    public void MakeCarBot(CarSettings _carSettings, int difficult, bool training = false)
    {
        carSettings = _carSettings;
        Configure(carSettings.GetStylingItems(), carSettings.GetTunning());

        RacerName = carSettings.fullName;
        carController.Init(this);
        // The integer overload excludes the maximum, so the pass radius is 10, 11 or 12.
        ai.nextWaypointPassRadius = UnityEngine.Random.Range(10, 13);
        carController.SetDelay(difficult);
        // Values other than 0, 1 and 2 keep whatever Racer type is already set.
        switch (difficult)
        {
            case 0:
                ai.Racer = RCC_AICarController.RacerType.Beginner;
                break;
            case 1:
                ai.Racer = RCC_AICarController.RacerType.Basic;
                break;
            case 2:
                ai.Racer = RCC_AICarController.RacerType.Pro;
                break;
        }
        ai.EnableMe();
        carController.canControl = false;
        carController.automaticGear = true;

        gameObject.tag = "Bot";
        isBot = true;
        // Training bots get the ghost look instead of their colour scheme.
        if (training)
        {
            PaintCarToGhost();
        }
        else
        {
            PaintCar(carSettings);
        }
    }

    /// <summary>
    /// Body colour goes to the active paintable details under the chassis, and wheel colour to
    /// those under the Wheels object.
    /// </summary>
    private void PaintCar(CarSettings carSettings)
    {
        var details = carController.chassis.GetComponentsInChildren<DetailToPaint>(false);
        PaintItem(details, carSettings.BodyColor);
        details = GetComponentInChildren<Wheels>().GetComponentsInChildren<DetailToPaint>(false);
        PaintItem(details, carSettings.WheelsColor);
    }

    /// <summary>
    /// One new Standard material gets the colour and is shared by every detail given; each detail's
    /// id picks the material slot it replaces.
    /// </summary>
    public void PaintItem(DetailToPaint[] details, Painter.AwalibleColors color)
    {

        Material mat = new Material(Shader.Find("Standard"));

        GameManager.Access.painter.Paint(mat, color);

        Material[] mats;

        for (int i = 0; i < details.Length; i++)
        {
            // The array is edited and then assigned back, because the renderer only takes the
            // change on assignment.
            mats = details[i].GetComponent<Renderer>().sharedMaterials;
            mats[details[i].id] = mat;
            details[i].GetComponent<Renderer>().sharedMaterials = mats;
        }
    }




    /// <summary>
    /// Configure runs before Init and SetupCarSystems, so the controller starts with the chosen
    /// tuning values.
    /// </summary>
    public void MakeCarPlayer(CarSettings carSettings, int difficultDelay)
    {
        Destroy(ai);
        Configure(carSettings.GetStylingItems(), carSettings.GetTunning());
        carController.SetDelay(difficultDelay);
        carController.Init(this);
        carController.SetupCarSystems();
        carController.AIController = false;
        gameObject.tag = "Player";
        AddAudioListener();
    }

    /// <summary>
    /// Copies the car's collider set into a separate kinematic object on layer 17, with tags
    /// cleared and trigger children removed, and hands it to DontGoThroughThings.
    /// </summary>
    public void UseObstacleCollider()
    {
        Transform objectToAdd;
        // Uses the object holding Colliders if there is one, and otherwise the first
        // MeshCollider's object.
        if (carTransform.GetComponentInChildren<Colliders>() != null)
        {
            objectToAdd = carTransform.GetComponentInChildren<Colliders>().transform;
        }
        else
        {
            objectToAdd = carTransform.GetComponentInChildren<MeshCollider>().transform;
        }

        ObstaclesCollider = new GameObject("Obstacle Collider").transform;
        Transform c = Instantiate(objectToAdd);
        c.SetParent(ObstaclesCollider);
        c.localPosition = Vector3.zero;
        c.localRotation = Quaternion.identity;

        ObstaclesCollider.gameObject.layer = 17;

        c.tag = "Untagged";
        for (int i = 0; i < c.childCount; i++)
        {
            c.GetChild(i).gameObject.tag = "Untagged";
            c.GetChild(i).gameObject.layer = 17;
            // Only direct children of the copy are checked, and triggers among them are removed so
            // the copy holds only solid colliders.
            if (c.GetChild(i).GetComponent<Collider>().isTrigger)
            {
                Destroy(c.GetChild(i).gameObject);
            }
        }
        c.gameObject.layer = 17;


        // A kinematic rigidbody without gravity does not react to physics forces.
        Rigidbody rb = ObstaclesCollider.gameObject.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        rb.useGravity = false;
        rb.interpolation = RigidbodyInterpolation.None;
        rb.collisionDetectionMode = CollisionDetectionMode.Discrete;

        var check = ObstaclesCollider.gameObject.AddComponent<DontGoThroughThings>();
        check.Init(this, objectToAdd);
    }

    /// <summary>
    /// Caches the controller, chassis transform and AI component; most other methods rely on these,
    /// so this runs first.
    /// </summary>
    public void Setup(bool initAuto = true)
    {
        carController = GetComponent<RCC_CarControllerV3>();

        carTransform = carController.chassis.transform;
        ai = GetComponent<RCC_AICarController>();
        carController.canControl = false;
        if (initAuto)
        {
            carController.Init(this);
        }

    }

    /// <summary>
    /// Fills the part arrays from the children of the Bodies, Hoods, Roofs and Spoilers objects;
    /// child order gives the ids Configure uses.
    /// </summary>
    public void GetAllMeshes()
    {
        Bodies = new GameObject[GetComponentInChildren<Bodies>().transform.childCount];
        Hoods = new GameObject[GetComponentInChildren<Hoods>().transform.childCount];
        Roofs = new GameObject[GetComponentInChildren<Roofs>().transform.childCount];
        Spoilers = new GameObject[GetComponentInChildren<Spoilers>().transform.childCount];
        WheelsM = new WheelsModels[4];

        for (int i = 0; i < Bodies.Length; i++)
        {
            Bodies[i] = GetComponentInChildren<Bodies>().transform.GetChild(i).gameObject;
        }

        for (int i = 0; i < Hoods.Length; i++)
        {
            Hoods[i] = GetComponentInChildren<Hoods>().transform.GetChild(i).gameObject;
        }

        for (int i = 0; i < Roofs.Length; i++)
        {
            Roofs[i] = GetComponentInChildren<Roofs>().transform.GetChild(i).gameObject;
        }

        for (int i = 0; i < Spoilers.Length; i++)
        {
            Spoilers[i] = GetComponentInChildren<Spoilers>().transform.GetChild(i).gameObject;
        }

        for (int i = 0; i < WheelsM.Length; i++)
        {
            // Each of the first four children of the Wheels object is one wheel slot, and its
            // children are that slot's rim models.
            WheelsM[i] = new WheelsModels(GetComponentInChildren<Wheels>().transform.GetChild(i).childCount);
            for (int j = 0; j < WheelsM[i].Models.Length; j++)
            {
                WheelsM[i].Models[j] = GetComponentInChildren<Wheels>().transform.GetChild(i).GetChild(j).gameObject;
            }
        }
    }

    private void Awake()
    {

        // A parked car is set up at once without AI and with its engine off.
        if (parking)
        {
            Setup();
            carController.canControl = false;
            // DestroyImmediate removes the AI within this Awake call instead of at the end of the
            // frame.
            DestroyImmediate(GetComponent<RCC_AICarController>());
            carController.runEngineAtAwake = false;
            carController.AIController = false;
            carTransform = carController.chassis.transform;
            carController.Init(this);
            carController.SetupCarSystems();

        }
    }

    /// <summary>
    /// Prepares a car outside the normal setup path; only testing or bot cars are configured, and a
    /// testing car also gets the camera.
    /// </summary>
    public void InitForTesting(bool testing = false)
    {
        lm = FindObjectOfType<LevelManager>();

        Setup();
        if (testing || isBot)
        {
            carController.Init(this);
            carTransform = carController.chassis.transform;
            carController.SetupCarSystems();
            if (lm != null)
            {
                // In Chase the AI is started, the health bar updater runs and the car can move at
                // once.
                if (GameMode == GameSessionSettings.GameModes.Chase)
                {
                    ai.EnableMe();
                    lm.gameUI.StartCoroutine(lm.gameUI.HealtBarUpdater());
                    carController.canControl = true;
                }
                if (lm.doLevelHaveLightObstacles)
                {
                    UseObstacleCollider();
                }
            }



            // A player keeps no AI; a bot follows a randomly picked waypoint container.
            if (!isBot)
            {
                Destroy(GetComponent<RCC_AICarController>());
                carController.AIController = false;
            }
            else
            {
                RCC_AIWaypointsContainer[] points = FindObjectsOfType<RCC_AIWaypointsContainer>();
                GetComponent<RCC_AICarController>().waypointsContainer = points[UnityEngine.Random.Range(0, points.Length)];
                GetComponent<RCC_AICarController>().EnableMe();
            }


            carController.canControl = true;


            if (testing)
            {
                GameObject.FindGameObjectWithTag("CamFollow").GetComponent<CamFollow>().StartFollow(gameObject, false);
                // Without a GameManager the camera switches to the Reportage view.
                if (GameManager.Access == null)
                {
                    GameObject.FindGameObjectWithTag("CamFollow").GetComponent<CamFollow>().ChangeView(CamFollow.CameraType.Reportage, true);
                }
            }
        }
    }

    /// <summary>
    /// Gives every mesh renderer fresh copies of the ghost material, one per material slot.
    /// </summary>
    private void PaintCarToGhost()
    {
        var meshes = GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < meshes.Length; i++)
        {
            Material[] materials = new Material[meshes[i].sharedMaterials.Length];
            for (int j = 0; j < materials.Length; j++)
            {
                materials[j] = new Material(GameManager.Access.painter.GhostMaterial);
            }
            meshes[i].materials = materials;
        }
    }



    /// <summary>
    /// Turns this car into a replay: styling applied, ghost paint, physics and controller removed,
    /// frames loaded and the first frame shown.
    /// </summary>
    public void MakeCarGhost(Ghost g)
    {
        ghost = g;
        carController = GetComponent<RCC_CarControllerV3>();
        // Only the styling ids matter here; the tuning array is all zeros, and the controller and
        // rigidbody are removed below.
        Configure(ghost.StylingItems, new float[12]);

        PaintCarToGhost();

        print("Ghost 1");

        carTransform = carController.chassis.transform;


        Destroy(GetComponent<RCC_AICarController>());

        // The wheel transforms are read before the controller is destroyed.
        WheelModels = new Transform[4] { carController.FrontLeftWheelTransform,
                                        carController.FrontRightWheelTransform,
                                        carController.RearLeftWheelTransform,
                                        carController.RearRightWheelTransform};

        Destroy(carController.RearRightWheelCollider.gameObject);
        Destroy(carController.RearLeftWheelCollider.gameObject);
        Destroy(carController.FrontLeftWheelCollider.gameObject);
        Destroy(carController.FrontRightWheelCollider.gameObject);
        // Wheel colliders count as colliders too, so every collider on the car goes.
        foreach (Collider c in GetComponentsInChildren<Collider>())
        {
            Destroy(c);
        }

        Destroy(carController);
        Destroy(GetComponent<Rigidbody>());

        gameObject.tag = "Untagged";
        isGhost = true;

        GhostFrames = GetData(
            g.positions,
            g.rotations,
            g.wheelsPos,
            g.wheelsRot);
        time = g.time;

        // Plays a single frame, which places the ghost at its starting pose; StartRace then plays
        // the whole run. This needs at least one frame.
        StartCoroutine(GhostPlay(1));
    }

    private void CheckDrift()
    {
        // Reports while racing, drifting and faster than 50; in Drift mode it reports on every
        // poll.
        if ((isRacingNow && carController.driftingNow && carController.speed > 50) || GameMode == GameSessionSettings.GameModes.Drift)
        {

            // The score is driftCounter times 100, rounded, so 1.234 becomes 123.
            lm.gameUI.NewTrick(TrickType.Drift, Mathf.Round(carController.driftCounter * 100));
        }
    }

    /// <summary>
    /// Samples the chassis and wheels every fixed step during the race and for about two seconds
    /// after it ends, then saves the run if saveThisToGhost is set.
    /// </summary>
    IEnumerator StartRecord()
    {
        WaitForFixedUpdate fu = new WaitForFixedUpdate();
        float extraTime = 2f;
        while (isRacingNow || extraTime > 0)
        {
            RecordedPositions.Add(new CarPositions(carTransform.position, carTransform.rotation, carController.allWheelColliders));
            if (!isRacingNow) extraTime -= Time.deltaTime;
            yield return fu;
        }
        if (saveThisToGhost) SaveData(RecordedPositions.ToArray());
    }

    /// <summary>
    /// Builds the Ghost, fills its metadata and frame keys, and passes it to GameManager.Access for
    /// saving.
    /// </summary>
    private void SaveData(CarPositions[] p)
    {
        Ghost ghost = SaveNewGhost(p);
        ghost.time = time;
        ghost.CarPosition = carPositionId;
        ghost.Vehicle = Vehicle;
        ghost.StylingItems = StylingItems;
        ghost.GhostToFramekeys();
        GameManager.Access.SaveGhost(ghost);
    }


    /// <summary>
    /// Flattens the samples into per-frame arrays of three floats; rotations are stored as Euler
    /// angles from 0 to 360 degrees.
    /// </summary>
    private Ghost SaveNewGhost(CarPositions[] p)
    {
        Ghost g = new Ghost();
        g.positions = new float[p.Length][];
        g.rotations = new float[p.Length][];

        g.wheelsPos = new float[p.Length][][];
        g.wheelsRot = new float[p.Length][][];
        for (int i = 0; i < p.Length; i++)
        {
            g.positions[i] = new float[3];
            g.rotations[i] = new float[3];

            for (int j = 0; j < 3; j++)
            {
                if (j == 0)
                {
                    g.positions[i][j] = p[i].pos.x;
                    g.rotations[i][j] = p[i].rot.eulerAngles.x;
                }
                if (j == 1)
                {
                    g.positions[i][j] = p[i].pos.y;
                    g.rotations[i][j] = p[i].rot.eulerAngles.y;
                }
                if (j == 2)
                {
                    g.positions[i][j] = p[i].pos.z;
                    g.rotations[i][j] = p[i].rot.eulerAngles.z;
                }
            }

            // Wheel data goes in as [frame][wheel][x, y, z], always with four wheels.
            g.wheelsPos[i] = new float[4][];
            g.wheelsRot[i] = new float[4][];
            for (int j = 0; j < 4; j++)
            {
                g.wheelsPos[i][j] = new float[3];
                g.wheelsRot[i][j] = new float[3];

                for (int k = 0; k < 3; k++)
                {
                    if (k == 0)
                    {
                        g.wheelsPos[i][j][k] = p[i].wheelsPos[j].x;
                        g.wheelsRot[i][j][k] = p[i].wheelsRot[j].eulerAngles.x;
                    }
                    if (k == 1)
                    {
                        g.wheelsPos[i][j][k] = p[i].wheelsPos[j].y;
                        g.wheelsRot[i][j][k] = p[i].wheelsRot[j].eulerAngles.y;
                    }
                    if (k == 2)
                    {
                        g.wheelsPos[i][j][k] = p[i].wheelsPos[j].z;
                        g.wheelsRot[i][j][k] = p[i].wheelsRot[j].eulerAngles.z;
                    }
                }
            }

        }
        return g;
    }
    /// <summary>
    /// r, wp and wr must each have at least as many frames as p, since p's length sets the count.
    /// </summary>
    private SavedDataToGame[] GetData(float[][] p, float[][] r, float[][][] wp, float[][][] wr)
    {
        SavedDataToGame[] s = new SavedDataToGame[p.Length];

        for (int i = 0; i < p.Length; i++)
        {
            s[i] = new SavedDataToGame(p[i], r[i], wp[i], wr[i]);
        }

        return s;
    }

    /// <summary>
    /// Moves the chassis and wheel models to each frame in turn, yielding one fixed step between
    /// frames; GhostFrames must hold at least length entries.
    /// </summary>
    IEnumerator GhostPlay(int length)
    {

        WaitForFixedUpdate fu = new WaitForFixedUpdate();
        for (int i = 0; i < length; i++)
        {
            carTransform.position = GhostFrames[i].pos;
            carTransform.rotation = GhostFrames[i].rot;
            for (int j = 0; j < 4; j++)
            {
                WheelModels[j].position = GhostFrames[i].wheelsPos[j];
                WheelModels[j].rotation = GhostFrames[i].wheelsRot[j];
            }

            yield return fu;

        }
    }
}
