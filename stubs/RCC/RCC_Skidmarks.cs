// Stand-in for the car-physics asset's skidmark manager: a holder that the level places at the origin.
using UnityEngine;

public class RCC_Skidmarks : MonoBehaviour
{
}
