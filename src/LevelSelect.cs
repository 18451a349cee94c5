using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// The level list: sets up its cards for the player's level and takes the chosen one into the
/// race session.
/// </summary>
public class LevelSelect : MonoBehaviour
{
    public RectTransform LevelPosition;
    public GameObject LevelsContent;

    void Start()
    {
        int playerLevel = GameManager.Access.Player.GetLevel();
        foreach (Level l in LevelsContent.GetComponentsInChildren<Level>(true))
        {
            l.ls = this;
            l.tween = l.GetComponent<EasyTween>();
            l.Init(playerLevel);
        }
    }

    /// <summary>
    /// index is the card's place in the list. A locked card is not taken.
    /// </summary>
    public void SelectLevel(int index)
    {
        Level level = LevelsContent.transform.GetChild(index).GetComponent<Level>();
        if (!level.isAwalible)
        {
            return;
        }
        // Out of the list and beside LevelPosition, so that both positions are in one space;
        // Level.SetLastSibling puts it back.
        level.transform.SetParent(LevelPosition.parent, false);
        level.MoveToPos();

        GameSessionSettings s = GameManager.Access.GetSessionSettings();
        s.MoneyPrize = level.GetMoneyPrize(s.GameMode);
        s.XPPrize = level.GetXPPrize(s.GameMode);
        s.targetResult = level.GetTargetResult(s.GameMode);
        s.currentLevel = index;
        s.saveName = "Level" + index + s.GameMode;
        s.BestResult = ObscuredPrefs.GetFloat(s.saveName, -1);
    }
}
