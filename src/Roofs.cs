using UnityEngine;

/// <summary>
/// Holder of the car's roof variants.
/// </summary>
public class Roofs : MonoBehaviour
{
}
