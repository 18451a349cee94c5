using UnityEngine;

/// <summary>
/// A vehicle's data.
/// </summary>
public class Vehicle : MonoBehaviour
{
}
