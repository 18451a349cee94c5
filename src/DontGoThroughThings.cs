using UnityEngine;

/// <summary>
/// Keeps a car's obstacle collider on the car each physics step.
/// </summary>
public class DontGoThroughThings : MonoBehaviour
{
    CarGameManager car;
    Transform target;
    Rigidbody rb;

    public void Init(CarGameManager _car, Transform _target)
    {
        car = _car;
        target = _target;
        rb = GetComponent<Rigidbody>();
        transform.position = target.position;
        transform.rotation = target.rotation;
    }

    void FixedUpdate()
    {
        // The collider goes with its car.
        if (car == null)
        {
            Destroy(gameObject);
            return;
        }
        // The kinematic body carries the step's travel as its velocity, so a hit pushes with the
        // car's speed.
        rb.velocity = (target.position - transform.position) / Time.fixedDeltaTime;
        transform.position = target.position;
        transform.rotation = target.rotation;
    }
}
