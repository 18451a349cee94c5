using UnityEngine;

/// <summary>
/// Holder of the car's four wheels, each with its variants.
/// </summary>
public class Wheels : MonoBehaviour
{
}
