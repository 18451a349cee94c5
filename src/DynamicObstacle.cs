using UnityEngine;

/// <summary>
/// A light obstacle (layer 17) that a hit pushes along and that slows down by itself.
/// </summary>
public class DynamicObstacle : MonoBehaviour
{
    Rigidbody rb;

    void Awake()
    {
        gameObject.layer = 17;
        rb = GetComponent<Rigidbody>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody>();
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // Away from what hit it, along the ground, at the speed of the hit.
        Vector3 away = transform.position - collision.gameObject.transform.position;
        away.y = 0;
        rb.velocity = away.normalized * collision.relativeVelocity.magnitude;
    }

    void FixedUpdate()
    {
        if (!rb.isKinematic)
        {
            rb.velocity = rb.velocity * (1 - Time.fixedDeltaTime);
        }
    }
}
