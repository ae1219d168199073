// Stands in for ex2D's exSpriteBorder: a sliced sprite that holds its border and atlas; nothing is drawn.
public class exSpriteBorder : exSpriteBase
{
    public exGUIBorder guiBorder;

    public void SetBorder(exGUIBorder border, exAtlas atlas, int index)
    {
        guiBorder = border;
        this.atlas = atlas;
    }
}
