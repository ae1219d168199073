// Stands in for ex2D's exSpriteBase: a plane that shows an atlas element, with colour and scale.
using UnityEngine;

public class exSpriteBase : exPlane
{
    public Color color = new Color(1f, 1f, 1f, 1f);
    public Vector2 scale = new Vector2(1f, 1f);
    public exAtlas atlas;
}
