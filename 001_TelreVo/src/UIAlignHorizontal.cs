using UnityEngine;

public class UIAlignHorizontal : MonoBehaviour
{
	public Transform Anchor;
	public float Width;

	public void Add(GameObject obj)
	{
		obj.transform.parent = Anchor;
	}

	/// <summary>
	/// Destroys the children and takes them off the anchor at once, so an Arrange in the same frame
	/// counts only what is added after.
	/// </summary>
	public void Clear()
	{
		foreach (Transform child in Anchor)
			Destroy(child.gameObject);
		Anchor.DetachChildren();
	}

	/// <summary>
	/// Centres the children on the anchor, spaced Width apart.
	/// </summary>
	public void Arrange() 
	{
		// arrange
		int numOfChild = Anchor.childCount;
		// Example: 3 children with Width 100 give totalWidth 200 and x positions -100, 0 and 100.
		float totalWidth = (numOfChild - 1) * Width;
		for (int i = 0; i < numOfChild; ++i)
		{
			Transform child = Anchor.GetChild(i);
			Vector3 pos = Vector3.zero;
			pos.x = i * Width - totalWidth * 0.5f;
			child.localPosition = pos;
			child.gameObject.layer = Anchor.gameObject.layer;
		}

		// for scale
		transform.localScale = Vector3.one * Mathf.Min(1870.0f / (float)totalWidth, 1.0f);
	}
}
