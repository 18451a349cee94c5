// Stand-in for the car-physics asset's AI driver: drives its car along a waypoint route or at a target.
using UnityEngine;

public class RCC_AICarController : MonoBehaviour
{
    public enum RacerType { Beginner, Basic, Pro }

    public RCC_AIWaypointsContainer waypointsContainer;
    public int currentWaypoint;
    public float nextWaypointPassRadius = 10f;
    public RacerType Racer = RacerType.Basic;
    RCC_CarControllerV3 car;

    public void EnableMe()
    {
        car = GetComponent<RCC_CarControllerV3>();
        car.AIController = true;
    }

    void FixedUpdate()
    {
        if (!car || !car.AIController || !car.canControl || !waypointsContainer)
            return;
        Transform route = waypointsContainer.transform, goal = waypointsContainer.target;
        if (!goal)
        {
            if (route.childCount == 0)
                return;
            currentWaypoint %= route.childCount;
            goal = route.GetChild(currentWaypoint);
        }
        Vector3 local = transform.InverseTransformPoint(goal.position);
        local.y = 0f;
        if (!waypointsContainer.target && local.magnitude < nextWaypointPassRadius)
            currentWaypoint = (currentWaypoint + 1) % route.childCount;

        float angle = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
        float share = Racer == RacerType.Beginner ? 0.85f : Racer == RacerType.Basic ? 0.93f : 1f;
        // The sharper the bend ahead, the slower it takes it: its share of top speed down to 40 km/h.
        float limit = Mathf.Lerp(car.maxspeed * share, 40f, (Mathf.Abs(angle) - 10f) / 50f);
        car.steerInput = Mathf.Clamp(angle / 20f, -1f, 1f);
        car.gasInput = car.speed < limit ? 1f : 0f;
        car.brakeInput = car.speed > limit + 10f ? 0.5f : 0f;
    }
}
