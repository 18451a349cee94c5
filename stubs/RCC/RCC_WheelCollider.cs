// Stand-in for the car-physics asset's wheel: pairs a wheel collider with its wheel model.
using UnityEngine;

public class RCC_WheelCollider : MonoBehaviour
{
    public WheelCollider wheelCollider;
    public Transform wheelModel;
}
