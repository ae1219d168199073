/*
 * Moves the object by each drag delta in x and y and reports the drag as handled.
 */
using UnityEngine;

public class UIDraggable : UIEntity
{
	public override bool OnDrag(Vector2 pos, Vector2 delta)
	{
		transform.Translate(delta.x, delta.y, 0);
		return true;
	}
}
