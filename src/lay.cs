/*
 * Each frame turns this object toward target by at most speed radians per second and draws the new
 * facing as a red debug ray.
 */
using UnityEngine;

public class lay : MonoBehaviour
{
    public Transform target;
    public float speed;

    void Update()
    {
        Vector3 targetDir = target.position - transform.position;

        float speed_t = speed * Time.deltaTime;
        Vector3 newDir = Vector3.RotateTowards(transform.forward, targetDir, speed_t, 0.0f);
        Debug.DrawRay(transform.position, newDir, Color.red);
        transform.rotation = Quaternion.LookRotation(newDir);
    }
}
