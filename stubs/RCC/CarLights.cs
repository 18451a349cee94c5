// Stand-in for the car's lights component: holds its light flares and sizes them for the camera view.
using UnityEngine;

public class CarLights : MonoBehaviour
{
    public int camMode;

    public void SetupFlares(int mode)
    {
        camMode = mode;
        // The far views (Reportage, Retro) get larger flares so that they still show.
        float size = mode >= 2 ? 3f : 1f;
        for (int i = 0; i < transform.childCount; i++)
            transform.GetChild(i).localScale = Vector3.one * size;
    }
}
