/*
 * A scroll view holding a list of item entities cloned from a hidden template item. Items are
 * inserted at the front or appended at the back, and each is registered as a clipping panel when
 * clipping is on. Layout is left to subclasses through UpdatePosition(int), which receives the
 * first index whose position changed after an insert, append or removal.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIBoxCommon : UIScrollView
{
	public UIEntity itemObject;
	public GameObject itemAnchor;
	public Transform itemAnchorTransform;
	public bool enableClipping = true;

	protected List<UIEntity> _list = new List<UIEntity>();
	
	public override string debugName() { return "UIBoxCommon"; }

	public override void Awake()
	{
		base.Awake();
		
		// The template stays inactive; each clone is activated on its own.
		if (itemObject != null) itemObject.SetActive(false);
		if (null != itemAnchor) itemAnchorTransform = itemAnchor.transform;
	}
	
	/// <summary>
	/// Resets the scroll position, takes every listed item off its panel before destroying it, and
	/// empties the clipping component if there is one.
	/// </summary>
	public override void Clear()
	{
		_currPos = Vector2.zero;
		
		foreach (var element in _list)
		{
			element.SetActive(false);
			element.name = string.Empty;
			RemovePanel(element.gameObject, false);
			Destroy(element.gameObject);
		}
		
		_list.Clear();
		
		exClipping clipping = this.GetComponent<exClipping>();
		if( null != clipping )
			clipping.Clear();
	}
	
	
	public void UpdatePosition(GameObject fromGameObject)
	{
		UIEntity fromEntity = fromGameObject.GetComponent<UIEntity>();
		
		if (fromEntity == null)
			return;
		
		int fromIdx = _list.IndexOf(fromEntity);
		
		if (fromIdx < 0)
			return;
		
		UpdatePosition(fromIdx);
	}
	
	/// <summary>
	/// Subclasses lay out items from fromIdx onward; this base version only logs an error.
	/// </summary>
	public virtual void UpdatePosition(int fromIdx)
	{
		TelreVo.Ninja.Game.Shared.UniversalLogger.LogError("Please override UpdatePosition fromId" + fromIdx);
	}

	/// <summary>
	/// Unlike RemoveItem, this does not lay out the remaining items again.
	/// </summary>
	public void RemoveItemByIndex(int idx) {
		UIEntity element = _list[idx];
		_list.RemoveAt(idx);
		element.gameObject.transform.parent = null;
		DestroyObject(element.gameObject);
	}
	
	public bool RemoveItem(UIEntity e)
	{
		if ((e == null))
			return false;
		
		int idx = _list.IndexOf(e);
		if (idx < 0)
			return false;
		
		_list.RemoveAt(idx);
		
		// Unparenting takes the item out of its parent's children at once, since the destroy
		// itself happens at the end of the frame.
		e.transform.parent = null;
		
		DestroyObject(e.gameObject);
		
		// The items after the removed one have shifted down by one, so layout resumes at its old
		// index.
		UpdatePosition(idx);
		
		return true;
	}

	public GameObject NewInsertItem()
	{
		GameObject newObject = NewInsertItem_Only();
		
		UpdatePosition(0);
		
		AddPanel(newObject);
		
		return newObject;
	}

	public GameObject NewInsertItem_Only()
	{
		// The clone goes under the template's parent; a clone without a UIEntity is destroyed and
		// null is returned.
		GameObject newObject = Instantiate(itemObject.gameObject) as GameObject;
		
		newObject.transform.parent = itemObject.transform.parent;
		
		newObject.SetActive(true);
		
		UIEntity e = newObject.GetComponent<UIEntity>();
		
		if (e == null)
		{
			DestroyObject(newObject);
			return null;
		}
		
		_list.Insert(0, e);

		return newObject;
	}
	
	public GameObject NewAppendItem_Only()
	{
		GameObject newObject = Instantiate(itemObject.gameObject) as GameObject;
		
		newObject.transform.parent = itemObject.transform.parent;
		
		newObject.SetActive(true);
		
		UIEntity e = newObject.GetComponent<UIEntity>();
		
		if (e == null)
		{
			DestroyObject(newObject);
			return null;
		}
		
		_list.Add(e);

		return newObject;
	}

	public void AddPanel(GameObject obj) {
		if( enableClipping )
			base.AddPanel (obj, true);
	}
	
	/// <summary>
	/// Adds the panel even when enableClipping is off.
	/// </summary>
	public void ForceAddPanel(GameObject obj) {
		base.AddPanel (obj, true);
	}

	public GameObject NewAppendItem()
	{
		GameObject newObject = NewAppendItem_Only();
		
		UpdatePosition(newObject);

		AddPanel(newObject);
		
		return newObject;
	}
	
	/// <summary>
	/// Adopts an existing entity instead of cloning the template.
	/// </summary>
	public void Append(UIEntity e)
	{
		GameObject newObject = e.gameObject;
		
		newObject.transform.parent = itemObject.transform.parent;
		
		newObject.SetActive(true);
		
		_list.Add(e);

		UpdatePosition(newObject);
		AddPanel(newObject);
	}
}
