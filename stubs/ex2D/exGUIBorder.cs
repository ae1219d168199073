// Stands in for ex2D's exGUIBorder: the border widths of a sliced GUI element.
using UnityEngine;

public class exGUIBorder : ScriptableObject
{
    public RectOffset border = new RectOffset();
}
