using UnityEngine;

/// <summary>
/// A paintable part of the car.
/// </summary>
public class DetailToPaint : MonoBehaviour
{
    // The renderer's material slot that takes the paint.
    public int id;
}
