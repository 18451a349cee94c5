using UnityEngine;

/// <summary>
/// Holder of the car's body colliders.
/// </summary>
public class Colliders : MonoBehaviour
{
}
