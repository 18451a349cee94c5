using UnityEngine;

/// <summary>
/// The on-screen controls: one layout per control type.
/// </summary>
public class CustomController : MonoBehaviour
{
    // Indexed by RCC_Settings' ControlType.
    public GameObject[] Layouts;

    public void ChangePositionsInGame()
    {
        int type = RCC_Settings.Instance.GameSettings.ControlType;
        for (int i = 0; i < Layouts.Length; i++)
        {
            Layouts[i].SetActive(i == type);
        }
    }
}
