using UnityEngine;

/// <summary>
/// The garage's car on show.
/// </summary>
public class Garage : MonoBehaviour
{
    public enum AwalibleVehicles { Hatch, Coupe, Rally, Muscle, Pickup }

    public CarGameManager CurrentVehicle;
}

public static class GarageParts
{
    /// <summary>
    /// The centre of the variant now shown; with none shown, the place of their holder.
    /// </summary>
    public static Vector3 GetCenterPosition(this GameObject[] parts)
    {
        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i].activeSelf)
            {
                return parts[i].GetComponent<Renderer>().bounds.center;
            }
        }
        return parts[0].transform.parent.position;
    }
}
