/*
 * Controls one selectable level card. Init shows or hides the lock markers by comparing the
 * player's level with MinLevel. Choose saves the card's sibling index and reports it to the
 * LevelSelect, and SetLastSibling later puts the card back at that index. Prize and target queries
 * go to the LevelTargetResults for the given game mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class Level : MonoBehaviour {
    [HideInInspector]
    public LevelSelect ls;
    Vector2 tempPos;
    int tempSiblingIndex;
    public Text LevelNameText;
    public LevelTargetResults targets;
    public bool Time, Duel, Drag, Drift, Gymkhana, Circle,Chase,Bet;
    public GameObject MinimumLevel, PriceToUnlock;
    [Range(50, 1500)]
    public int price;
    [Range(0, 50)]
    public int MinLevel;
    [HideInInspector]
    public EasyTween tween;
    public bool isAwalible;


    /// <summary>
    /// Tweens the card from its current anchored position to the selector's LevelPosition, then
    /// plays the animation.
    /// </summary>
    public void MoveToPos()
    {
        tween.SetAnimationPosition(tween.rectTransform.anchoredPosition, ls.LevelPosition.anchoredPosition, tween.animationParts.PositionPropetiesAnim.TweenCurveEnterPos, tween.animationParts.PositionPropetiesAnim.TweenCurveExitPos);
        tween.OpenCloseObjectAnimation();
    }

    /// <summary>
    /// Reparents the card under LevelsContent without keeping its world position and restores the
    /// index saved by Choose, so it must run after Choose.
    /// </summary>
    public void SetLastSibling()
    {
        transform.SetParent(ls.LevelsContent.transform, false);
        transform.SetSiblingIndex(tempSiblingIndex);
    }
    public int GetMoneyPrize(GameSessionSettings.GameModes mode)
    {
        return targets.GetMoneyPrize(mode);
    }

    public int GetXPPrize(GameSessionSettings.GameModes mode)
    {
        return targets.GetXPPrize(mode);
    }
    public float GetTargetResult(GameSessionSettings.GameModes mode)
    {
        return targets.GetTargetResult(mode);
    }

    public void Choose()
    {
        tempPos = tween.rectTransform.offsetMin;
        tempSiblingIndex = transform.GetSiblingIndex();
        ls.SelectLevel(tempSiblingIndex);
    }

    /// <summary>
    /// A player below MinLevel, such as level 3 against MinLevel 5, sees both markers filled in and
    /// the level marked unavailable.
    /// </summary>
    public void Init(int PlayerLevel)
    {
        if (PlayerLevel < MinLevel)
        {
            MinimumLevel.SetActive(true);
            PriceToUnlock.SetActive(true);
            MinimumLevel.GetComponentInChildren<Text>().text = MinLevel.ToString();
            PriceToUnlock.GetComponentInChildren<Text>().text = price.ToString();
            isAwalible = false;
        }
        else
        {
            MinimumLevel.SetActive(false);
            PriceToUnlock.SetActive(false);
            isAwalible = true;
        }
    }
}
