using UnityEngine;
using Xunit;

public class SmokeTests
{
    [Fact]
    public void TimeRaceRunsToPrizes()
    {
        LevelManager lm = Harness.Race(GameSessionSettings.GameModes.Time);
        Play.DriveToPrizes(lm);
        Assert.Empty(Engine.Errors);
    }
}
