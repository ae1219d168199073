/*
 * Two identical helpers shift an entity down by an offset and remember it. Set undoes the previous
 * offset first, so Set(5) then Set(8) moves -5, +5, -8 instead of stacking, and Reset restores the
 * original position.
 */
#region Using Statements
using UnityEngine;
#endregion

class UIOffsetYHelper
{
	public float 		v;
	public UIEntity  	e;
	public UIOffsetYHelper(UIEntity entity)
	{
		e = entity;
		v = 0.0f;
	}
	
	public void Reset ()
	{
		if (e == null)
			return;
		if (v == 0.0f)
			return;
		e.Move(0.0f, v);
		v = 0.0f;
	}
	
	public void Set (float offset)
	{
		Reset ();
		if (e == null)
			return;
		v = offset;
		e.Move (0.0f, -v);
	}
}

class UITextMeshOffsetYHelper
{
	public float 		v;
	public UITextMeshShadow  	e;
	public UITextMeshOffsetYHelper(UITextMeshShadow entity)
	{
		e = entity;
		v = 0.0f;
	}
	
	public void Reset ()
	{
		if (e == null)
			return;
		if (v == 0.0f)
			return;
		e.Move(0.0f, v);
		v = 0.0f;
	}
	
	public void Set (float offset)
	{
		Reset ();
		if (e == null)
			return;
		v = offset;
		e.Move (0.0f, -v);
	}
}
