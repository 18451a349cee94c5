/*
 * Runs one race session. Start reads the session settings from GameManager, sets sky and lighting,
 * spawns racers into Racers by game mode and records which index is the player. Update then moves
 * the shared time field up as a clock or down as a countdown. Cars report finishing through
 * CarIsFinished, which stamps each with the current time; the first qualifying finish starts the
 * FinishProcess coroutine, which decides the winner, scales prizes, fills the results board and
 * shows the finish screen. The clock only runs after StartRace sets game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using SmartLocalization;
using CodeStage.AntiCheat.ObscuredTypes;

public class LevelManager : MonoBehaviour
{
    [HideInInspector]
    public List<CarGameManager> Racers = new List<CarGameManager>();
    [HideInInspector]
    public RCC_AIWaypointsContainer[] Waypoints;
    public delegate void RaceFinished(GameSessionSettings session,bool isWinner,int DriftPoints,int XPPoints,int Money);
    public static event RaceFinished OnRaceFinished;
    public CarGameManager[] AwalibleCars;
    [HideInInspector]
    public RCC_Skidmarks smm;
    [HideInInspector]
    public GameUI gameUI;
    [HideInInspector]
    public CamFollow cam;
    public PoliceSpawner pc;
    public Transform[] spawnPoints;
    /// <summary>
    /// Shared clock. It counts up from 0 in most modes, starts at targetResult * 2.5 and drains by
    /// 10 per second in Gymkhana, and counts down from 60 in Drift; CarIsFinished copies it into
    /// each finishing racer.
    /// </summary>
    public float time;
    public bool doLevelHaveLightObstacles;
    [HideInInspector]
    public bool game;

    GameSessionSettings settings;
    /// <summary>
    /// Index of the player's car in Racers: 0 in most modes, the last car added in Time mode.
    /// </summary>
    int playerId;

    float opponentAccelerationRating;

    int PlayerBetSize;

    bool useAdBoost;
    /// <summary>
    /// Set at the start of FinishProcess, before its first yield, so later CarIsFinished calls do
    /// not start a second finish.
    /// </summary>
    bool PlayerFinished;
    int winnerId;
    RCC_Settings GameSettings;
    /// <summary>
    /// Index in Racers of the car the camera follows; in Bet mode it is the car the player picked,
    /// and it decides whether the bet is won.
    /// </summary>
    int camFollowID;
    /// <summary>
    /// Starts at -1 and CarIsFinished increments it first, so the first finisher sees 0, the second
    /// 1, and so on.
    /// </summary>
    int FinishCarPosition=-1;

    IEnumerator CheckInternetConnection()
    {
        WWW www = new WWW("http://google.com");
        yield return www;
    }

    public GameSessionSettings getSessionSettings()
    {
        return settings;
    }

    /// <summary>
    /// Changes the session difficulty in place; FinishProcess reads it for the prize multiplier, so
    /// a change made before the finish changes the payout.
    /// </summary>
    public void SetDifficult(int d)
    {
        settings.Difficult = d;
    }

    public void CheckFlares()
    {
        foreach(CarGameManager c in Racers)
        {
            c.carController.ls.gameObject.SetActive(GameSettings.GameSettings.Flares);
        }
    }
    /// <summary>
    /// Passes the camera mode to each racer's flare setup, then applies the same Flares visibility
    /// as CheckFlares.
    /// </summary>
    public void SetupFlares(int camMode)
    {
        foreach (CarGameManager c in Racers)
        {
            c.carController.ls.SetupFlares(camMode);
            c.carController.ls.gameObject.SetActive(GameSettings.GameSettings.Flares);
        }
    }

    /// <summary>
    /// Everything in FinishProcess before its first yield, including setting PlayerFinished, runs
    /// before this call returns.
    /// </summary>
    public void FinishRace()
    {
        StartCoroutine(FinishProcess());
    }

    public bool allowOffroad;
    IEnumerator FinishProcess()
    {
        // Only Duel, Drag and Gymkhana turn this on; it becomes the last argument of ShowFinishUI.
        bool DifficultySettingAwalible = false;
        // Stops Update's countdown. These modes end when time drops below 1, so without this
        // Update would call FinishRace again on later frames.
        if (settings.GameMode == GameSessionSettings.GameModes.Gymkhana || settings.GameMode == GameSessionSettings.GameModes.Drift)
        {
            game = false;
        }
        if (settings.GameMode == GameSessionSettings.GameModes.Chase)
        {
            pc.FinishChase();
        }
        PlayerFinished = true;
        Racers[playerId].FinishRace();               
        float multiply = 1;

        // Difficulty 1 raises prizes by 15 percent and 2 by 25 percent; any other value leaves
        // them at 1.
        switch (settings.Difficult)
        {
            case 1:
                multiply = 1.15f;
                break;
            case 2:
                multiply = 1.25f;
                break;
        }
        // A scaled prize that is a multiple of 5 is kept, otherwise it is floored to whole
        // hundreds: 1000 at difficulty 2 gives 1250 and is kept, 333 at difficulty 0 gives 300,
        // and 42 would give 0.
        int moneyPrize = (int)(settings.MoneyPrize * multiply % 5 == 0 ? settings.MoneyPrize * multiply : Mathf.FloorToInt(settings.MoneyPrize * multiply * 0.01f) * 100);
        int xpPrize = (int)(settings.XPPrize * multiply % 5 == 0 ? settings.XPPrize * multiply : Mathf.FloorToInt(settings.XPPrize * multiply * 0.01f) * 100);

        GameManager.Access.Player.totalRaces++;
        // The player's time rounded to two decimals, so 12.347 becomes about 12.35.
        float playerResult = Mathf.Round(Racers[playerId].time * 100) * 0.01f;
        float opponentResult = 999;
        // Two rows by default and four for Circle; Bet, Gymkhana and Drift replace this array with
        // their own.
        GameUI.ResultInfoPanel[] results = new GameUI.ResultInfoPanel[settings.GameMode != GameSessionSettings.GameModes.Circle ? 2 : 4];
        bool isPlayerWinner = false;
        string opponentName = string.Empty;
        float multiplyPrizes = 1;
        int driftMultiplier = 1;
        switch (settings.GameMode)
        {
            case GameSessionSettings.GameModes.Time:
                // Time mode compares against the lower of the saved best (stored as -1 when none,
                // read as 999) and the target, and names the row after the one used. The player
                // must be strictly faster, so a tie loses.
                opponentResult = settings.BestResult == -1 ? 999 : settings.BestResult;
                if (opponentResult > settings.targetResult)
                {
                    opponentResult = settings.targetResult;
                    opponentName = LanguageManager.Instance.GetTextValue("target");
                }
                else
                {
                    opponentName = LanguageManager.Instance.GetTextValue("Your best");
                }

                isPlayerWinner = opponentResult > playerResult;
                // A new best is saved both in the session and under saveName in ObscuredPrefs, and
                // saveThisToGhost is cleared before it is passed to ShowFinishUI.
                if (isPlayerWinner)
                {
                    settings.BestResult = playerResult;
                    ObscuredPrefs.SetFloat(settings.saveName, playerResult);
                    Racers[playerId].saveThisToGhost = false;
                }
                // The winning row goes to index 0, so the board lists the winner first.
                results[isPlayerWinner ? 0 : 1] = new GameUI.ResultInfoPanel(LanguageManager.Instance.GetTextValue("You"), playerResult.ToString(), isPlayerWinner, true, GameUI.ResultInfoPanel.ResultIconType.Time);
                results[isPlayerWinner ? 1 : 0] = new GameUI.ResultInfoPanel(opponentName, opponentResult.ToString(), !isPlayerWinner, false, GameUI.ResultInfoPanel.ResultIconType.Time);
                break;
            case GameSessionSettings.GameModes.Chase:
                // Chase reverses the rule: higher is better, the opponent is the higher of the
                // saved best (0 when none) and the target, and the player must beat it strictly.
                opponentResult = settings.BestResult == -1 ? 0 : settings.BestResult;
                if (opponentResult < settings.targetResult)
                {
                    opponentResult = settings.targetResult;
                    opponentName = LanguageManager.Instance.GetTextValue("target");
                }
                else
                {
                    opponentName = LanguageManager.Instance.GetTextValue("Your best");
                }

                isPlayerWinner = opponentResult < playerResult;
                if (isPlayerWinner)
                {
                    settings.BestResult = playerResult;
                    ObscuredPrefs.SetFloat(settings.saveName, playerResult);
                    Racers[playerId].saveThisToGhost = false;
                }
                results[isPlayerWinner ? 0 : 1] = new GameUI.ResultInfoPanel(LanguageManager.Instance.GetTextValue("You"), playerResult.ToString(), isPlayerWinner, true, GameUI.ResultInfoPanel.ResultIconType.Time);
                results[isPlayerWinner ? 1 : 0] = new GameUI.ResultInfoPanel(opponentName, opponentResult.ToString(), !isPlayerWinner, false, GameUI.ResultInfoPanel.ResultIconType.Time);
                break;
            case GameSessionSettings.GameModes.Circle:
            case GameSessionSettings.GameModes.Duel:
            case GameSessionSettings.GameModes.Drag:
                // These modes compare against real opponents, each written to its own Racers
                // index, so rows follow Racers order rather than finishing order. Circle keeps the
                // difficulty setting off.
                DifficultySettingAwalible = settings.GameMode != GameSessionSettings.GameModes.Circle;
                bool allWin=true;
                for (int i = 0; i < Racers.Count; i++)
                {
                    if (i == playerId) continue;
                    opponentName = Racers[i].RacerName;
                    // An opponent that has not finished yet is read with its current time value;
                    // CarIsFinished later sends its finishing time to the board.
                    opponentResult = Mathf.Round(Racers[i].time * 100) * 0.01f;
                    // The player wins only by beating every opponent, and a tie still counts as a
                    // win. An opponent's row shows the winner flag when it beat the player.
                    if (opponentResult < playerResult) allWin = false;
                    results[i] = new GameUI.ResultInfoPanel(opponentName, opponentResult.ToString(), opponentResult < playerResult, false, GameUI.ResultInfoPanel.ResultIconType.Time);
                }
                isPlayerWinner = allWin;
                // Winning raises the player rating by 0.05 and losing lowers it by 0.1; only these
                // three modes change the rating here.
                GameManager.Access.Player.ChangeRating(isPlayerWinner ? 0.05f : -0.1f);
                results[playerId] = new GameUI.ResultInfoPanel(LanguageManager.Instance.GetTextValue("You"), playerResult.ToString(), isPlayerWinner, true, GameUI.ResultInfoPanel.ResultIconType.Time);
                break;
            case GameSessionSettings.GameModes.Bet:
                // Bet mode judges the cars against each other: the first car to finish is
                // winnerId, and the player wins only if that is the followed car.
                results = new GameUI.ResultInfoPanel[Racers.Count];
                driftMultiplier = 0;
                opponentName = Racers[1 - playerId].RacerName;
                isPlayerWinner = winnerId==camFollowID;
                // A win pays twice the stake that SetBetMoneyCount accepted. XP is a flat 50,
                // which the loss multiplier below cuts to 10.
                moneyPrize = isPlayerWinner ? PlayerBetSize * 2 : 0;
                xpPrize = 50;
                 // Row 0 is the winner; the other cars fill rows 1 onward in Racers order, with j
                 // counting only the rows written. The followed car is labelled You.
                 results[0] = new GameUI.ResultInfoPanel(isPlayerWinner?LanguageManager.Instance.GetTextValue("You"):Racers[winnerId].RacerName, (Mathf.Round(Racers[winnerId].time * 100) * 0.01f).ToString(), isPlayerWinner, isPlayerWinner, GameUI.ResultInfoPanel.ResultIconType.Time);
                for (int i = 0, j = 1; i < Racers.Count; i++)
                {
                    if (i == winnerId) continue;                  
                    results[j] = new GameUI.ResultInfoPanel(i == camFollowID ? LanguageManager.Instance.GetTextValue("You") : Racers[i].RacerName, (Mathf.Round(Racers[i].time * 100) * 0.01f).ToString(), i == winnerId, i == camFollowID, GameUI.ResultInfoPanel.ResultIconType.Time);
                    j++;
                }

                break;
            case GameSessionSettings.GameModes.Gymkhana:
                DifficultySettingAwalible = true;
                // Gymkhana scores the rounded points left on the clock after drain and fouls,
                // compares them with the higher of saved best and target, and the player must
                // exceed that.
                opponentResult = settings.BestResult == -1 ? 0 : settings.BestResult;
                if (opponentResult < settings.targetResult)
                {
                    opponentResult = settings.targetResult;
                    opponentName = LanguageManager.Instance.GetTextValue("target");
                }
                else
                {
                    opponentName = LanguageManager.Instance.GetTextValue("Your best");
                }

                results = new GameUI.ResultInfoPanel[2];

                playerResult = Mathf.Round(time);
                isPlayerWinner = playerResult > opponentResult;
                if (isPlayerWinner)
                {
                    settings.BestResult = playerResult;
                    ObscuredPrefs.SetFloat(settings.saveName, playerResult);
                }
                results[isPlayerWinner ? 0 : 1] = new GameUI.ResultInfoPanel(LanguageManager.Instance.GetTextValue("You"), playerResult.ToString(), isPlayerWinner, true, GameUI.ResultInfoPanel.ResultIconType.GymkhanaPoints);
                results[isPlayerWinner ? 1 : 0] = new GameUI.ResultInfoPanel(opponentName, opponentResult.ToString(), !isPlayerWinner, false, GameUI.ResultInfoPanel.ResultIconType.GymkhanaPoints);
                break;
            case GameSessionSettings.GameModes.Drift:
                // Drift scores driftCounter times 100, rounded: a counter of 12.3456 scores 1235.
                // Higher wins, against the same best-or-target rule as Chase.
                playerResult = Mathf.Round(Racers[playerId].carController.driftCounter * 100);
                opponentResult = settings.BestResult == -1 ? 0 : settings.BestResult;
                if (opponentResult < settings.targetResult)
                {
                    opponentResult = settings.targetResult;
                    opponentName = LanguageManager.Instance.GetTextValue("target");
                }
                else
                {
                    opponentName = LanguageManager.Instance.GetTextValue("Your best");
                }

                results = new GameUI.ResultInfoPanel[2];

                isPlayerWinner = playerResult > opponentResult;
                if (isPlayerWinner)
                {
                    settings.BestResult = playerResult;
                    ObscuredPrefs.SetFloat(settings.saveName, playerResult);
                }
                results[isPlayerWinner ? 0 : 1] = new GameUI.ResultInfoPanel(LanguageManager.Instance.GetTextValue("You"), playerResult.ToString(), isPlayerWinner, true, GameUI.ResultInfoPanel.ResultIconType.DriftPoints);
                results[isPlayerWinner ? 1 : 0] = new GameUI.ResultInfoPanel(opponentName, opponentResult.ToString(), !isPlayerWinner, false, GameUI.ResultInfoPanel.ResultIconType.DriftPoints);
                break;


        }
        // Any loss keeps 20 percent of both prizes, so a 1250 money prize becomes 250;
        // lastGameResult records 1 for a win and -1 for a loss.
        if (!isPlayerWinner) multiplyPrizes = 0.2f;
        GameManager.Access.lastGameResult = isPlayerWinner ? 1 : -1;
        moneyPrize = (int)(moneyPrize * multiplyPrizes);
        xpPrize = (int)(xpPrize * multiplyPrizes);

        // driftMultiplier is 0 in Bet mode, so no drift points are awarded there.
        int driftPoints = (int)(Racers[playerId].carController.driftCounter * 10) * driftMultiplier;

        // The counter times 10 is truncated and capped at 100: a counter of 7.5 gives 75, and 12
        // gives 100.
        driftPoints = driftPoints > 100 ? 100 : driftPoints;
        // The board holds the rows before the short wait, so that a car finishing within it can
        // update its time there; the wait delays the finish screen for a quarter of a second.
        gameUI.UpdateResultsBoard(results);
        yield return new WaitForSeconds(0.25f);
        // The second-to-last argument is false only in Bet mode.
        gameUI.ShowFinishUI(results, GameManager.Access.Player.DoBoostActive(), moneyPrize, xpPrize, driftPoints, isPlayerWinner, Racers[playerId].saveThisToGhost,settings.GameMode!= GameSessionSettings.GameModes.Bet,DifficultySettingAwalible);
        // Logs the outcome, prizes, booster, map, mode, result, rating and AI difficulty as one
        // analytics event after the finish screen is shown.
        SocialManager.Access.LogEvent("Race finished", 0, new Dictionary<string, object>() {  {"Is player winner",isPlayerWinner.ToString() },
                {"Money prize",moneyPrize },
                {"XP prize",xpPrize },
                {"Booster multiplier",GameManager.Access.Player.GetBoostMultiplier() },
                {"Map",settings.currentLevel.ToString() },
                {"Mode",settings.GameMode.ToString() },
                {"Result",playerResult },
                {"Player Rating",GameManager.Access.Player.GetRating() },
                {"AI Difficult",settings.Difficult }
        });
    }

    /// <summary>
    /// Cuts a numeric string to at most two digits after the point, without rounding: "12.3456"
    /// becomes "12.34", and a string with no point is returned unchanged.
    /// </summary>
    string formatToView(string _time)
    {
        if (_time.Contains(".") && _time.Length > _time.IndexOf('.') + 3)
            return _time.Remove(_time.IndexOf('.') + 3);
        else return _time;
    }

    /// <summary>
    /// Rounds to two decimals before converting, so 12.347 shows as 12.35.
    /// </summary>
    string formatToView(float _time)
    {
        _time = Mathf.Round(_time * 100f) / 100f;
        return _time.ToString();
    }

    /// <summary>
    /// Stamps car id with the current clock value. For the player, or for any car in Bet mode, the
    /// first such call records winnerId and starts FinishRace; calls after that only refresh the
    /// board.
    /// </summary>
    public void CarIsFinished(int id)
    {
        // Counts every finish, including the one that starts the finish process.
        FinishCarPosition++;
        Racers[id].time = time;
        // PlayerFinished guards this, so in Bet mode only the first car to finish becomes
        // winnerId.
        if ((settings.GameMode == GameSessionSettings.GameModes.Bet ) || id == playerId) {
            if (!PlayerFinished)
            {
                winnerId = id;
                FinishRace();
                return;
            }
        }
        // Only cars that finish after the player update the opponent time display; Time mode's
        // board has no row for its ghost bot.
        if (FinishCarPosition != 0 && PlayerFinished && settings.GameMode != GameSessionSettings.GameModes.Time)
        {
            // Circle rows follow Racers, so a later finisher's time goes to its own row.
            gameUI.UpdateOpponentTime(Mathf.Round(Racers[id].time * 100f)*0.01f, settings.GameMode == GameSessionSettings.GameModes.Circle ? id : FinishCarPosition);
        }
    }

    /// <summary>
    /// Linear search of AwalibleCars by vehicle; an unknown vehicle falls back to index 0, the
    /// first prefab.
    /// </summary>
    int GetCarId(Garage.AwalibleVehicles car)
    {
        for (int i = 0; i < AwalibleCars.Length; i++)
        {
            if (AwalibleCars[i].Vehicle == car) return i;
        }
        return 0;
    }
    /// <summary>
    /// Instantiates the car prefab at the spawn point with no rotation, appends it to Racers and
    /// uses its list index as carID. Callers then make it a player, bot or drag car, so the order
    /// of LoadCar calls fixes every index.
    /// </summary>
    CarGameManager LoadCar(Garage.AwalibleVehicles car,int spawnPos)
    {
        GameObject c = Instantiate(AwalibleCars[GetCarId(car)].gameObject, spawnPoints[spawnPos].position, Quaternion.identity);
        CarGameManager cm = c.GetComponent<CarGameManager>();
        cm.GameMode = settings.GameMode;
        Racers.Add(cm);
        cm.Setup(false);
        cm.carPositionId= spawnPos;
        cm.carID = Racers.IndexOf(cm);
        cm.lm = this;
        // Each car picks a random waypoint container when the level has any; with none this step
        // is skipped.
        if(Waypoints.Length>0)cm.ai.waypointsContainer = Waypoints[Random.Range(0, Waypoints.Length)];
        if (doLevelHaveLightObstacles) cm.UseObstacleCollider();
        cm.carController.AllowOffroad = allowOffroad;
        return cm;
    }
    /// <summary>
    /// Past the input and skidmark setup, nothing runs when GameManager is absent or on first
    /// launch. Otherwise it applies the session, spawns racers by mode, and starts the camera and
    /// UI.
    /// </summary>
    void Start()
    {
        gameUI.lm = this;
        // Registers each virtual axis only when it is not already registered, so a repeated scene
        // load does not add it twice.
        if (!CrossPlatformInputManager.AxisExists("Horizontal")) CrossPlatformInputManager.RegisterVirtualAxis(new CrossPlatformInputManager.VirtualAxis("Horizontal"));
        if (!CrossPlatformInputManager.AxisExists("Vertical")) CrossPlatformInputManager.RegisterVirtualAxis(new CrossPlatformInputManager.VirtualAxis("Vertical"));

        // Detaches the skidmark manager and puts it at the world origin, so its marks no longer
        // move with a parent.
        smm.transform.parent = null;
        smm.transform.position = Vector3.zero;
        if (GameManager.Access != null)
        {
            if (!GameManager.Access.FirstLaunch)
            {
                GameManager.Access.CheckAdsAndHash();
                GameManager.Access.CheckVideoAds();
                settings = GameManager.Access.GetSessionSettings();

                // TimeOfDay 0, 1 and 2 set progressively lower skybox exposure; 1 and 2 also dim
                // the light on the object tagged Light.
                switch (settings.TimeOfDay)
                {
                    case 0:
                        RenderSettings.skybox.SetFloat("_AtmosphereThickness", 1);
                        RenderSettings.skybox.SetFloat("_Exposure", 1.3f);
                        break;
                    case 1:
                        RenderSettings.skybox.SetFloat("_AtmosphereThickness", 1);
                        RenderSettings.skybox.SetFloat("_Exposure", .5f);
                        GameObject.FindGameObjectWithTag("Light").GetComponent<Light>().intensity = 0.4f;
                        break;
                    case 2:
                        RenderSettings.skybox.SetFloat("_AtmosphereThickness", 0.65f);
                        RenderSettings.skybox.SetFloat("_Exposure", 0.3f);
                        GameObject.FindGameObjectWithTag("Light").GetComponent<Light>().intensity = 0.2f;
                        break;
                }
                GameSettings = RCC_Settings.Instance;
                AudioManager.Access.PlayRaceTrack();
                gameUI.SetupResultIcon(settings.GameMode);
                int controlTypeId = GameSettings.GameSettings.ControlType;

                Time.timeScale = 1;
                time = 0;
                // The physics setting is global and Time mode below turns these collisions off, so
                // they are switched back on at every load; without this a previous Time race would
                // leave them off.
                Physics.IgnoreLayerCollision(8, 8, false);
                Physics.IgnoreLayerCollision(8, 11, false);
                // Circle uses four spawn points and other modes two. CarPos is a random start, and
                // spawnpointCounts - 1 - CarPos gives the opposite slot, so with two points 0 and
                // 1 swap.
                int spawnpointCounts = settings.GameMode == GameSessionSettings.GameModes.Circle ? 4 : 2;
                int CarPos = Random.Range(0, spawnpointCounts);
                playerId = 0;
                switch (settings.GameMode)
                {
                    case GameSessionSettings.GameModes.Time:
                        Physics.IgnoreLayerCollision(8, 8, true);
                        Physics.IgnoreLayerCollision(8, 11, true);
                        if (settings.TrainingMode == GameSessionSettings.TrainingModes.withShadow)
                        {
                            // The recorded ghost takes its saved spawn and the player the other
                            // one; with a ghost bot, the bot loads first. Either way the player
                            // loads last, hence playerId = Racers.Count - 1.
                            CarPos = LoadGhost();
                            CarPos = spawnpointCounts - 1 - CarPos;
                        }
                        else if (settings.TrainingMode == GameSessionSettings.TrainingModes.withGhostBot)
                        {
                            LoadCar(settings.carSettings.CarName, CarPos).MakeCarBot(settings.carSettings, 2,true);
                            CarPos = spawnpointCounts - 1 - CarPos;
                        }
                        LoadCar(settings.carSettings.CarName, CarPos).MakeCarPlayer(settings.carSettings,1);
                        playerId = Racers.Count - 1;
                        break;
                    case GameSessionSettings.GameModes.Duel:
                        // Duel, Circle, Chase, Gymkhana and Drift load the player first, matching
                        // playerId 0. Duel and Circle bots are built from the player's car
                        // settings with rating plus difficulty.
                        LoadCar(settings.carSettings.CarName, CarPos).MakeCarPlayer(settings.carSettings, settings.Difficult);
                        var carSetting = GameManager.Access.MakeBot(settings.carSettings, GameManager.Access.Player.GetRating() + settings.Difficult);
                        CarPos = spawnpointCounts - 1 - CarPos;
                        LoadCar(carSetting.CarName, CarPos).MakeCarBot(carSetting, settings.Difficult,false);
                        break;
                    case GameSessionSettings.GameModes.Drag:
                        // Drag always puts the player on spawn 0 and the bot on 1. The bot value
                        // is the player's rating divided by 10, kept between -0.05 and 0.5, so
                        // rating 3 gives 0.3 and rating 8 gives 0.5.
                        controlTypeId = -1;
                        CarPos = 0;
                        LoadCar(settings.carSettings.CarName, CarPos).MakeCarDrag(settings.carSettings, true,gameUI.rpmPanel);
                        carSetting = GameManager.Access.MakeBot(settings.carSettings, Mathf.Clamp(GameManager.Access.Player.GetRating() / 10, -0.05f, 0.5f));
                        CarPos = spawnpointCounts - 1 - CarPos;
                        LoadCar(carSetting.CarName, CarPos).MakeCarDrag(carSetting,false);
                        gameUI.rpmPanel.vehicle = Racers[playerId].carController;
                        print("Enemy: "+carSetting.accelerationRating+" Player: "+settings.carSettings.accelerationRating);
                        gameUI.rpmPanel.transform.parent.gameObject.SetActive(true);
                        break;
                    case GameSessionSettings.GameModes.Bet:
                        // Bet mode spawns two bots: a rival made with a random value from -0.5 to
                        // 0.5 in steps of 0.1, then one with the player's own car settings.
                        // camFollowID becomes 0 and ChangeCamTo(1) moves it to 1, so the camera
                        // starts on the player's car.
                        controlTypeId = -1;
                        carSetting =GameManager.Access.MakeBot(settings.carSettings,  Mathf.Round(Random.Range(-5f, 5f)) / 10);
                        LoadCar(carSetting.CarName, CarPos).MakeCarBot(carSetting, 2,false);
                        CarPos = spawnpointCounts - 1 - CarPos;
                        LoadCar(settings.carSettings.CarName, CarPos).MakeCarBot(settings.carSettings, 2, false);
                        ShowBetUI();
                        camFollowID = Racers.Count - 2;
                        ChangeCamTo(1);
                        break;
                    case GameSessionSettings.GameModes.Gymkhana:
                        // A target of 40 starts the points at 100, which drain below 1 in just
                        // under 10 seconds with no fouls.
                        time = settings.targetResult * 2.5f;
                        LoadCar(settings.carSettings.CarName, 0).MakeCarPlayer(settings.carSettings, settings.Difficult);
                        break;
                    case GameSessionSettings.GameModes.Drift:
                        time = 60f;
                        LoadCar(settings.carSettings.CarName, 0).MakeCarPlayer(settings.carSettings, settings.Difficult);
                        break;
                    case GameSessionSettings.GameModes.Circle:
                        GameObject spawnPosHolder = GameObject.FindGameObjectWithTag("CircleRaceSpawnPoints");
                        // Circle replaces the spawn points with the first four children of the
                        // tagged holder. The player takes CarPos and the three bots take the next
                        // slots, wrapping after 3: CarPos 2 puts the bots at 3, 0 and 1.
                        spawnPoints = new Transform[] { spawnPosHolder.transform.GetChild(0), spawnPosHolder.transform.GetChild(1) , spawnPosHolder.transform.GetChild(2) , spawnPosHolder.transform.GetChild(3) };
                        LoadCar(settings.carSettings.CarName, CarPos).MakeCarPlayer(settings.carSettings, settings.Difficult);
                        for (int i = 0; i < 3; i++)
                        {
                            CarPos++;
                            if (CarPos > 3) CarPos = 0;
                            carSetting = GameManager.Access.MakeBot(settings.carSettings, GameManager.Access.Player.GetRating() + settings.Difficult);
                            LoadCar(carSetting.CarName, CarPos).MakeCarBot(carSetting, settings.Difficult, false);
                        }

                        break;
                    case GameSessionSettings.GameModes.Chase:
                        LoadCar(settings.carSettings.CarName, CarPos).MakeCarPlayer(settings.carSettings, settings.Difficult);
                        // The first waypoint container's target is set to the player before
                        // StartSpawning receives that same container.
                        Waypoints[0].target = Racers[playerId].transform;
                        pc.StartSpawning(4, 10, Racers[playerId].transform, Waypoints[0], settings.Difficult, this);
                        gameUI.ShowHealth();
                        break;


                }
                gameUI.ApplyControls();
                // Bet mode skips the fade and the player camera, because ChangeCamTo already
                // follows the chosen car and ShowBetUI turned the fade off.
                if (settings.GameMode != GameSessionSettings.GameModes.Bet)
                {
                    Invoke("FadeOut", 0.5f);
                    cam.StartFollow(Racers[playerId].gameObject,false);
                }
                cam.ChangeView((CamFollow.CameraType)GameSettings.GameSettings.CamType, false);
                // Passes the saved best, -1 when none is stored, to the player's car.
                Racers[playerId].bestTime = settings.BestResult;
                gameUI.settings.Init();
                gameUI.settings.CheckEffects();
            }
        }
    }
    /// <summary>
    /// Steps camFollowID by pos and wraps it: with two racers, 1 + 1 becomes 0 and 0 - 1 becomes 1.
    /// An overshoot snaps to the other end instead of wrapping by the excess. The bet panel's
    /// sliders then show the followed car's settings.
    /// </summary>
    public void ChangeCamTo(int pos)
    {
        camFollowID += pos;
        if (camFollowID > Racers.Count-1) camFollowID = 0;
        if (camFollowID < 0) camFollowID = Racers.Count - 1;
        cam.StartFollow(Racers[camFollowID].gameObject,true);
        gameUI.BetUI.GetComponentInChildren<CarInfo>().UpdateSliders(Racers[camFollowID].carSettings);
    }

    /// <summary>
    /// Switches the screen to the betting panel. It hides gameUI's last child and sets the fade to
    /// a transparent grey, then turns it off, since Bet mode does not run FadeOut.
    /// </summary>
    void ShowBetUI()
    {
        gameUI.BetUI.SetActive(true);
        gameUI.transform.GetChild(gameUI.transform.childCount - 1).gameObject.SetActive(false);
        gameUI.Fade.ChangeSetState(false);
        gameUI.Fade.GetComponent<UnityEngine.UI.Image>().color= new Color(0.155f, 0.155f, 0.155f, 0);
        gameUI.Fade.gameObject.SetActive(false);
    }

    /// <summary>
    /// Charges the stake through BuyItem; if the purchase fails the stake is 0, so a win pays
    /// nothing. The followed car is tagged BetPlayer in both cases.
    /// </summary>
    public void SetBetMoneyCount(int count)
    {
        if (GameManager.Access.Player.BuyItem(count))
        {
            PlayerBetSize = count;
        }
        else
        {
            PlayerBetSize = 0;
        }
        Racers[camFollowID].gameObject.tag = "BetPlayer";

    }

    /// <summary>
    /// Called by name through Invoke, half a second after Start in every mode except Bet.
    /// </summary>
    public void FadeOut()
    {
        gameUI.Fade.OpenCloseObjectAnimation();
    }

    /// <summary>
    /// Starts every racer and the clock, and resets the finish counter so the first finisher is
    /// position 0.
    /// </summary>
    public void StartRace()
    {
        foreach (CarGameManager c in Racers)
        {
            c.StartRace();
        }
        FinishCarPosition = -1;
        game = true;
    }

    float LastFoul;
    /// <summary>
    /// Only in Gymkhana, and at most once per 2 seconds of game time, subtracts count from the
    /// points and shows it rounded: a 12.6 foul shows -13.
    /// </summary>
    public void GymkhanaFoul(float count)
    {
        if (settings.GameMode == GameSessionSettings.GameModes.Gymkhana)
        {
            if (Time.time - LastFoul > 2)
            {
                LastFoul = Time.time;
                time -= count;
                gameUI.NewFoul("-" + Mathf.Round(count).ToString());
            }
        }
    }

    float lastTimeUpdate;
    /// <summary>
    /// The clock moves only while game is true; once time drops below 1 in Gymkhana or Drift,
    /// FinishRace is called.
    /// </summary>
    void Update()
    {
        if (game)
        {
            if (settings.GameMode == GameSessionSettings.GameModes.Gymkhana)
            {
                // Gymkhana points drain at 10 per second and show floored to whole numbers, and the
                // race ends when they fall below 1.
                time -= Time.deltaTime*10;
                if (Time.time-lastTimeUpdate > 0.05f && !PlayerFinished)
                {
                    gameUI.GameResultText.text = Mathf.Floor(time).ToString();
                }
                if (time < 1)
                {
                    FinishRace();
                }
            }
            else if (settings.GameMode == GameSessionSettings.GameModes.Drift)
            {
                time -= Time.deltaTime;
                if (Time.time - lastTimeUpdate > 0.05f && !PlayerFinished)
                {
                    gameUI.GameResultText.text = formatToView(time);
                }
                if (time < 1)
                {
                    FinishRace();
                }
            }
            else
            {
                // Other modes count up and refresh the display at most every 0.05 seconds after
                // the player finishes.
                time += Time.deltaTime;
                if (Time.time - lastTimeUpdate > 0.05f && !PlayerFinished)
                {
                    gameUI.GameResultText.text = formatToView(time);
                    lastTimeUpdate = Time.time;
                }
            }
        }
    }

    /// <summary>
    /// Spawns the recorded ghost with its saved vehicle at its saved spawn, makes it a ghost and
    /// appends it to Racers. It returns that spawn so Start can put the player opposite.
    /// </summary>
    int LoadGhost()
    {
        CarGameManager.Ghost ghost = GameManager.Access.GetGhost();
        GameObject c = Instantiate(AwalibleCars[GetCarId(ghost.Vehicle)].gameObject, spawnPoints[ghost.CarPosition].position, Quaternion.identity);
        CarGameManager cm = c.GetComponent<CarGameManager>();
        cm.lm = this;
        cm.MakeCarGhost(ghost);
        Racers.Add(cm);
        return ghost.CarPosition;
    }
}
