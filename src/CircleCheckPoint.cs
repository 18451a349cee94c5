using UnityEngine;

/// <summary>
/// A Circle race checkpoint, passed when the player's car drives through it.
/// </summary>
public class CircleCheckPoint : MonoBehaviour
{
    public bool passed;

    void OnTriggerEnter(Collider c)
    {
        CarGameManager car = c.GetComponentInParent<CarGameManager>();
        if (car != null && car.CompareTag("Player"))
        {
            passed = true;
        }
    }
}
