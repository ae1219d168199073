// Stands in for ex2D's exSprite: holds the atlas it shows from; nothing is drawn.
public class exSprite : exSpriteBase
{
    public bool customSize;

    public void SetSprite(exAtlas atlas, int index)
    {
        SetSprite(atlas, index, true);
    }

    /// <summary>
    /// Stores the atlas. The atlas holds no element sizes, so resize changes nothing.
    /// </summary>
    public void SetSprite(exAtlas atlas, int index, bool resize)
    {
        this.atlas = atlas;
    }

    public void Clear()
    {
        atlas = null;
    }

    /// <summary>
    /// Flips the shown image upside down; nothing is drawn.
    /// </summary>
    public void VFlip()
    {
    }
}
