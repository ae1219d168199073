/*
 * Holds a fixed set of shadow TextMesh copies that are laid around a parent text mesh to outline
 * it. Initialize copies the parent's font settings and text into each copy and offsets it along
 * one of eight directions; SetText later changes only text and color.
 */
using UnityEngine;

using TelreVo.Ninja.Game.Shared;

public class UIShadowGroup : MonoBehaviour
{
    public TextMesh[] Shadow; // Self reference
    public Transform[] ShadowTransform; // Self reference

    // 8 direction
    static float[][] OutlineDir = new float[][]{ 
            new float[]{1.0f, -1.0f}, 
            new float[]{-1.0f, 1.0f}, 
            new float[]{0.0f, 1.0f},
            new float[]{1.0f, 1.0f}, 
            new float[]{1.0f, 0.0f},
            new float[]{0.0f, -1.0f},
            new float[]{-1.0f, -1.0f}, 
            new float[]{-1.0f, 0.0f}  };

    public void Initialize(TextMesh parent, float thickness, Color color)
    {
        int count = 0;
        foreach (TextMesh tm in Shadow)
        {
            tm.fontSize = parent.fontSize;
            tm.characterSize = parent.characterSize;
            tm.anchor = parent.anchor;
            tm.alignment = parent.alignment;
            tm.gameObject.layer = parent.gameObject.layer;
            // All copies share the parent's material rather than getting their own.
            tm.renderer.sharedMaterial = parent.renderer.sharedMaterial;

            // Offsets scale with thickness: at 3 the first copy sits at (3, -3, 0.1). The 0.1
            // pushes every copy along local z away from the parent text.
            ShadowTransform[count].localPosition = new Vector3(
                    OutlineDir[count][0] * thickness, OutlineDir[count][1] * thickness, 0.1f);

            tm.richText = true;
            tm.text = parent.text;
            tm.color = color;
            ++count;
        }
    }

    /// <summary>
    /// Position and font settings set in Initialize are left as they are.
    /// </summary>
    public void SetText(string text, Color color)
    {
        foreach (TextMesh tm in Shadow)
        {
            tm.text = text;
            tm.color = color;
        }
    }
}
