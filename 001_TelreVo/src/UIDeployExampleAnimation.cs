/*
 * Every frame it advances each sprite animation by the frame time and marks each character sprite
 * for position and colour updates. It then copies that sprite's colour and flags to the shadow at
 * the same index, so shadow needs at least as many entries as charSprites. OnEnd destroys the
 * object.
 */
using UnityEngine;


public class UIDeployExampleAnimation : MonoBehaviour
{ 
    public exSpriteAnimation[] charSpritesAnim;
    public exSprite[] charSprites;
    public exSprite[] shadow;
    
    private void Update()
    {
        foreach (exSpriteAnimation sa in charSpritesAnim)
        {
            sa.SimulationUpdate(Time.deltaTime);
        }

        for (int i = 0; i < charSprites.Length; i++)
        {
            charSprites[i].updateFlags |= exPlane.UpdateFlags.UF_POS;
            charSprites[i].updateFlags |= exPlane.UpdateFlags.UF_COLOR;

            shadow[i].color = charSprites[i].color;
            shadow[i].updateFlags = charSprites[i].updateFlags;
        }
    }

    private void OnEnd()
    {
        Destroy(gameObject);
    }
}
