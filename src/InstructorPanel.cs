using UnityEngine;

public class InstructorPanel : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        // The lerp factor grows with unscaled time, so the panel snaps to zero faster the longer
        // the game has run, and it keeps moving while the game is paused.
        GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(GetComponent<RectTransform>().anchoredPosition, Vector2.zero, Time.unscaledTime * 0.1f);
	}
}
