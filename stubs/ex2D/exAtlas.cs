// Stands in for ex2D's exAtlas: the names of the elements packed in one texture.
using System.Collections.Generic;
using UnityEngine;

public class exAtlas : ScriptableObject
{
    public List<string> elementNames = new List<string>();

    /// <summary>
    /// The index of the named element; -1 when the atlas holds none.
    /// </summary>
    public int GetIndexByName(string name)
    {
        return elementNames.IndexOf(name);
    }
}
