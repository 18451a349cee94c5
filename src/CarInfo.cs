using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bet panel: the followed car's name and figures.
/// </summary>
public class CarInfo : MonoBehaviour
{
    public Text CarName;
    public Slider Acceleration, Speed, Brakes, Handling;

    public void UpdateSliders(CarSettings car)
    {
        CarName.text = car.fullName;
        Acceleration.value = car.accelerationRating;
        Speed.value = car.MaxSpeed;
        Brakes.value = car.BrakeTorque;
        Handling.value = car.SteerAngle;
    }
}
