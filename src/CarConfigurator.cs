/*
 * Holds inspector references to a vehicle prefab, its Vehicle data, its controller and its
 * rigidbody.
 */
using UnityEngine;

public class CarConfigurator : MonoBehaviour
{
    public GameObject VehiclePrefab;

    public Vehicle vehicle;

    public RCC_CarControllerV3 car;
    public Rigidbody rigid;
}
