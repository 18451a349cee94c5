using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// The in-race settings panel over RCC_Settings' game settings.
/// </summary>
public class Settings : MonoBehaviour
{
    public GameUI gameUI;
    // The panel's objects for the effects setting.
    public GameObject[] EffectsTogglers;

    public void Init()
    {
        Camera.main.GetComponent<PostProcessLayer>().enabled = RCC_Settings.Instance.GameSettings.Effects;
    }

    public void CheckEffects()
    {
        if (RCC_Settings.Instance.GameSettings.Effects)
        {
            gameUI.CheckEffectsIsWorking();
        }
    }

    /// <summary>
    /// For devices where post-processing fails: the setting goes off and can no longer be turned on.
    /// </summary>
    public void DisableEffectTogglers()
    {
        RCC_Settings.Instance.GameSettings.Effects = false;
        for (int i = 0; i < EffectsTogglers.Length; i++)
        {
            EffectsTogglers[i].SetActive(false);
        }
    }
}
