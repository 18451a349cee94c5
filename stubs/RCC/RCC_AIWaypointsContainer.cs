// Stand-in for the car-physics asset's AI route: its child transforms are the waypoints, in order.
using UnityEngine;

public class RCC_AIWaypointsContainer : MonoBehaviour
{
    // When set, AI cars on this route chase it instead of the waypoints.
    public Transform target;
}
