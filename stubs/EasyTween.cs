// Stand-in for the EasyTween UI asset: opens and closes a UI object, sliding it between two positions.
using System;
using System.Collections;
using UI;
using UnityEngine;

namespace UI
{
	public static class UITween
	{
		[Serializable]
		public class AnimationParts
		{
			public enum State { OPEN, CLOSE }
			public State ObjectState = State.CLOSE;
			public PositionCurves PositionPropetiesAnim = new PositionCurves();
		}

		[Serializable]
		public class PositionCurves
		{
			public AnimationCurve TweenCurveEnterPos = AnimationCurve.EaseInOut(0, 0, 1, 1);
			public AnimationCurve TweenCurveExitPos = AnimationCurve.EaseInOut(0, 0, 1, 1);
		}
	}
}

public class EasyTween : MonoBehaviour
{
	// The animated object; this object's own RectTransform when none is set.
	public RectTransform rectTransform;
	public UITween.AnimationParts animationParts = new UITween.AnimationParts();
	const float Duration = 0.3f;
	bool moves;
	Vector2 start, end;

	void Awake()
	{
		Fill();
	}

	void Fill()
	{
		if (rectTransform == null) rectTransform = GetComponent<RectTransform>();
	}

	public void SetAnimationPosition(Vector2 start, Vector2 end, AnimationCurve enter, AnimationCurve exit)
	{
		this.start = start;
		this.end = end;
		animationParts.PositionPropetiesAnim.TweenCurveEnterPos = enter;
		animationParts.PositionPropetiesAnim.TweenCurveExitPos = exit;
		moves = true;
	}

	public void ChangeSetState(bool opened)
	{
		animationParts.ObjectState = opened ? UITween.AnimationParts.State.OPEN : UITween.AnimationParts.State.CLOSE;
	}

	public void OpenCloseObjectAnimation()
	{
		Fill();
		bool open = animationParts.ObjectState == UITween.AnimationParts.State.CLOSE;
		ChangeSetState(open);
		if (open) rectTransform.gameObject.SetActive(true);
		StopAllCoroutines();
		// Coroutines need an active object; otherwise the end state is set at once.
		if (moves && gameObject.activeInHierarchy) StartCoroutine(Animate(open));
		else Finish(open);
	}

	// Unscaled time, so that menus also move while the game is paused.
	IEnumerator Animate(bool open)
	{
		for (float t = 0; t < Duration; t += Time.unscaledDeltaTime)
		{
			Place(open, t / Duration);
			yield return null;
		}
		Finish(open);
	}

	void Place(bool open, float k)
	{
		UITween.PositionCurves curves = animationParts.PositionPropetiesAnim;
		Vector2 from = open ? start : end, to = open ? end : start;
		rectTransform.anchoredPosition = from + (to - from) * (open ? curves.TweenCurveEnterPos : curves.TweenCurveExitPos).Evaluate(k);
	}

	void Finish(bool open)
	{
		if (moves) Place(open, 1);
		if (!open) rectTransform.gameObject.SetActive(false);
	}
}
