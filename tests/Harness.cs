using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one shared world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the example does, with its persistent data in a new temporary folder.</summary>
public static class Harness
{
    public static string NewDataPath() => Directory.CreateTempSubdirectory("race-test-").FullName;

    public static GameManager Boot(bool withGameManager = true) => Scenes.Boot(NewDataPath(), withGameManager);

    /// <summary>A race of the mode from the example's level, started by the start signal.</summary>
    public static LevelManager Race(GameSessionSettings.GameModes mode, GameSessionSettings.TrainingModes training = GameSessionSettings.TrainingModes.none, int difficulty = 1, int stake = 100, int seed = 1)
    {
        Boot();
        UnityEngine.Random.InitState(seed);
        Play.Setup(mode, training, difficulty, 0);
        return Play.StartRace(stake);
    }

    /// <summary>The same race on the data of the one before, as a player's next run.</summary>
    public static LevelManager Again(GameSessionSettings.GameModes mode, GameSessionSettings.TrainingModes training = GameSessionSettings.TrainingModes.none, int seed = 1)
    {
        Scenes.Boot(Engine.DataPath);
        UnityEngine.Random.InitState(seed);
        Play.Setup(mode, training, 1, 0);
        return Play.StartRace(100);
    }
}
