/*
 * Holds one level's money prizes, XP prizes and target results, and answers each lookup by casting
 * the game mode to its index in the enum; for example Drag is 2, so GetXPPrize(Drag) returns
 * XPPrizes[2].
 */
using UnityEngine;

/// <summary>
/// One level's prizes and targets, indexed by GameSessionSettings.GameModes.
/// </summary>
public class LevelTargetResults : MonoBehaviour
{
    /// <summary>
    /// Eight slots each, one for every GameModes value, so any mode past an array's length throws.
    /// </summary>
    public int[] MoneyPrizes = new int[8];
    public int[] XPPrizes = new int[8];
    public float[] TargetResults = new float[8];

    public int GetMoneyPrize(GameSessionSettings.GameModes mode)
    {
        return MoneyPrizes[(int)mode];
    }

    public int GetXPPrize(GameSessionSettings.GameModes mode)
    {
        return XPPrizes[(int)mode];
    }

    public float GetTargetResult(GameSessionSettings.GameModes mode)
    {
        return TargetResults[(int)mode];
    }
}
