using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drag-race gauge: shows its vehicle's speed against its top speed.
/// </summary>
public class RPM : MonoBehaviour
{
    public RCC_CarControllerV3 vehicle;
    public Image Gauge;
    public Text SpeedText;

    void Update()
    {
        if (vehicle == null)
        {
            return;
        }
        Gauge.fillAmount = vehicle.speed / vehicle.maxspeed;
        SpeedText.text = Mathf.Round(vehicle.speed).ToString();
    }
}
