using UnityEngine;

/// <summary>
/// The car palette: sets a material's colour from it, and holds the see-through ghost material.
/// </summary>
public class Painter : MonoBehaviour
{
    public enum AwalibleColors { White, Black, Silver, Red, Orange, Yellow, Green, Blue, Purple }

    // One colour per AwalibleColors value, in its order.
    static readonly Color[] palette =
    {
        new Color(0.95f, 0.95f, 0.95f), new Color(0.05f, 0.05f, 0.05f), new Color(0.6f, 0.62f, 0.65f),
        new Color(0.8f, 0.05f, 0.05f), new Color(1f, 0.45f, 0f), new Color(1f, 0.85f, 0.05f),
        new Color(0.1f, 0.65f, 0.2f), new Color(0.05f, 0.3f, 0.85f), new Color(0.45f, 0.1f, 0.6f)
    };

    public Material GhostMaterial;

    void Awake()
    {
        if (GhostMaterial == null)
        {
            GhostMaterial = new Material(Shader.Find("Standard"));
            GhostMaterial.color = new Color(0.6f, 0.8f, 1f, 0.3f);
        }
    }

    public void Paint(Material mat, AwalibleColors color)
    {
        mat.color = palette[(int)color];
    }
}
