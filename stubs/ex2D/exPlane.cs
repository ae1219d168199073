// Stands in for ex2D's exPlane: a 2D plane component that holds its anchor, size and offset; nothing is drawn.
using UnityEngine;

// A plane is drawn through a mesh renderer, which the code reaches as .renderer.
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class exPlane : MonoBehaviour
{
    public enum Anchor
    {
        TopLeft,
        TopRight,
        MC,
        BotLeft,
        BotCenter,
        BC = BotCenter
    }

    /// <summary>
    /// What changed since the last Commit.
    /// </summary>
    [System.Flags]
    public enum UpdateFlags
    {
        Color = 1,
        Vertex = 2,
        OffsetChanged = 4,
        ColorChanged = 8,
        UF_POS = 16,
        UF_COLOR = 32
    }

    public Anchor anchor = Anchor.MC;
    public float width;
    public float height;
    public Vector2 offset;
    public Camera renderCamera;
    public UpdateFlags updateFlags;

    /// <summary>
    /// The plane's rect in its local space: width by height placed by the anchor, moved by offset.
    /// </summary>
    public Rect boundingRect
    {
        get
        {
            float x = offset.x;
            float y = offset.y;
            switch (anchor)
            {
                case Anchor.TopLeft: y -= height; break;
                case Anchor.TopRight: x -= width; y -= height; break;
                case Anchor.MC: x -= width * 0.5f; y -= height * 0.5f; break;
                case Anchor.BotCenter: x -= width * 0.5f; break;
            }
            return new Rect(x, y, width, height);
        }
    }

    /// <summary>
    /// Applies the pending changes; nothing is drawn, so they are only cleared.
    /// </summary>
    public void Commit()
    {
        updateFlags = 0;
    }
}
