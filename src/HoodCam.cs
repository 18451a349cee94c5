using UnityEngine;

/// <summary>
/// Where the hood camera sits on the car.
/// </summary>
public class HoodCam : MonoBehaviour
{
}
