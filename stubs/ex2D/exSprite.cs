// Stands in for ex2D's exSprite: holds the atlas element it shows; nothing is drawn.
public class exSprite : exSpriteBase
{
    public bool customSize;

    public void SetSprite(exAtlas atlas, int index)
    {
        SetSprite(atlas, index, true);
    }

    /// <summary>
    /// Stores the atlas and element index. The atlas holds no element sizes, so resize changes
    /// nothing.
    /// </summary>
    public void SetSprite(exAtlas atlas, int index, bool resize)
    {
        this.atlas = atlas;
        this.index = index;
    }

    public void Clear()
    {
        atlas = null;
        index = -1;
    }

    /// <summary>
    /// Flips the shown image upside down; nothing is drawn.
    /// </summary>
    public void VFlip()
    {
    }
}
