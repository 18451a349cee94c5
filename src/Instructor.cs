/*
 * Trigger zone that, when the Instructor game setting is on, hands its Warning, angle, xAxis and
 * distance to the game UI as the player's car enters.
 */
using UnityEngine;

public class Instructor : MonoBehaviour {
    public RoadType Warning;
    public float angle;
    public int distance;

    [HideInInspector]
    public Collider _collider;
    public int xAxis = 1;
    string PlayerString = "Player";
    public enum RoadType { Turn, Spread, DoubleRoad, ClampTurn,LightTurn}
    void Start () {
        _collider = GetComponent<Collider>();
        if (!RCC_Settings.Instance.GameSettings.Instructor) {
            _collider.enabled = false;
        }
	}
    private void OnTriggerEnter(Collider c)
    {
        // Any child collider counts, because the car is found by searching up through parents.
        CarGameManager vehicle = c.GetComponentInParent<CarGameManager>();
        if (vehicle != null && vehicle.CompareTag(PlayerString))
        {
            vehicle.lm.gameUI.SetNewWarning(Warning, angle, xAxis, distance);
        }
    }
}
