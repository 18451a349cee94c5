using UnityEngine;

/// <summary>
/// Holder of the car's spoiler variants.
/// </summary>
public class Spoilers : MonoBehaviour
{
}
