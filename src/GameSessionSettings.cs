using System;

/// <summary>
/// One race's settings: mode, training, time of day, the player's car, difficulty and what the
/// chosen level offers.
/// </summary>
[Serializable]
public class GameSessionSettings
{
    public enum GameModes { Time, Duel, Drag, Drift, Gymkhana, Circle, Chase, Bet }
    public enum TrainingModes { none, withShadow, withGhostBot }

    public GameModes GameMode;
    public TrainingModes TrainingMode;
    // 0 day, 1 evening, 2 night.
    public int TimeOfDay;
    public CarSettings carSettings = new CarSettings();
    public int Difficult;
    // -1 means no result saved yet.
    public float BestResult = -1;
    public float targetResult;
    public int MoneyPrize;
    public int XPPrize;
    public string saveName;
    public int currentLevel;
}
