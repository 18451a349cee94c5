using UnityEngine;

/// <summary>
/// Holder of the car's body variants.
/// </summary>
public class Bodies : MonoBehaviour
{
}
