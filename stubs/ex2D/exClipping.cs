// Stands in for ex2D's exClipping: a plane that clips the planes under it; holds its planes and clip materials, nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class exClipping : exPlane
{
    public List<exPlane> planes = new List<exPlane>();
    public List<Material> clipMaterialList = new List<Material>();
    public Dictionary<Texture2D, Material> textureToClipMaterialTable = new Dictionary<Texture2D, Material>();

    /// <summary>
    /// The clipping rect in the plane's local space.
    /// </summary>
    public Rect clippedRect
    {
        get { return boundingRect; }
    }

    public void AddClipMaterial(Texture2D texture, Material material)
    {
        textureToClipMaterialTable[texture] = material;
        clipMaterialList.Add(material);
    }

    public void CheckAndRemoveClipMaterial(Texture2D texture)
    {
        Material material;
        if (texture != null && textureToClipMaterialTable.TryGetValue(texture, out material))
        {
            textureToClipMaterialTable.Remove(texture);
            clipMaterialList.Remove(material);
        }
    }

    public void RemovePlane(exPlane plane)
    {
        planes.Remove(plane);
    }

    /// <summary>
    /// Removes the clipping from every plane and drops the clip materials.
    /// </summary>
    public void Clear()
    {
        planes.Clear();
        clipMaterialList.Clear();
        textureToClipMaterialTable.Clear();
    }
}
