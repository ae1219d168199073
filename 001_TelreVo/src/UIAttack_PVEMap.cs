/*
 * Horizontal scroll area for the campaign map. LoadData builds one map item from the template, and
 * taps are forwarded as evClick. After drags, Goto calls and smooth scrolling, each active child's
 * x is clamped to the view's bounds.
 */
using UnityEngine;
using System.Collections;
using TelreVo.Ninja.Game.Shared;

public class UIAttack_PVEMap : UIHBox
{
	public delegate void EventHandler(UIAttack_PVEMap src);
	public event EventHandler evClick;

	
	public override string debugName()
	{
	    return "UIAttack_PVEMap";
	}
	
	public void LoadData()
	{
		Clear();
		
		RefreshViewSize();
		
		GameObject go = NewAppendItem();
		go.SetActive(true);
		go.transform.position = transform.position;
		go.transform.parent = transform;
		// The template is destroyed once its single copy exists.
		GameObject.Destroy(itemObject.gameObject);
	}
	
	public override bool OnTap(Vector2 pos)
	{
		// Taps are always reported as handled, with or without listeners.
		if( evClick == null )
			return true;
		
		evClick(this);
		return true;
	}
	
	public override bool OnDrag(Vector2 pos, Vector2 delta)
	{
		base.OnDrag(pos, delta);
		Clamp(pos, delta);
		return true;
	}
	
	void Clamp(Vector2 pos)
	{	
		_currPos = pos;
		Clamp(pos, Vector2.zero);	
	}
	
	public void Goto( Vector2 pos )
	{
		MoveChild( pos - _currPos );
		Clamp(pos);
	}
	
	public void Goto(Vector2 pos, float duration)
	{
		StartCoroutine( Goto( _currPos, pos, duration ) );
	}
	
	IEnumerator Goto( Vector2 fr, Vector2 to, float duration)
	{
		float t = 0;
		while (t < 1)
		{
			// t grows by frame time divided by duration, and SmoothStep eases the motion; the
			// final Goto lands exactly on the target because t can pass 1.
			t += Time.smoothDeltaTime / duration;
			Vector2 p = Vector2.Lerp( fr, to, Mathf.SmoothStep(0, 1, t));
			Goto( p );
			yield return null;
		}
		Goto( to );
	}
	
	void Clamp(Vector2 pos, Vector2 delta)
	{
		// x for now
		foreach ( Transform tr in transform)
		{
			Bounds b = collider.bounds;
			float minX = - b.size.x / 2;
			float maxX = - minX;
			
			Bounds cb = tr.collider.bounds;
			// Children must stay between clampMin and minX, e.g. a 600 wide view and a 2000 wide
			// map allow x from -1700 to -300.
			float clampMin = maxX - cb.size.x;
			
			bool clamped = false;
	
			if (tr.gameObject == this.gameObject)
			{
				continue;
			}
			else
			{
			
			UIEntity entity = tr.gameObject.GetComponent<UIEntity>();
			if (entity == null)
			{
				continue;
			}
			if (!tr.gameObject.activeSelf)
			{//skip
				continue;
			}
			
			Vector3 p = tr.position;
			if ( p.x > minX )//filter to clip out edge of screen
			{
				p.x = minX;
				clamped = true;
			}
			if ( p.x < clampMin )
			{
				p.x = clampMin;
				clamped = true;
			}
			tr.position = p;
			
			// On a clamp the position is resynced, and drag and scroll momentum are cancelled so
			// the map stops at the edge.
			if ( clamped)
			{
				_currPos.x = p.x - minX;
				lastDragPos -= delta;
				scrollSpeed = Vector2.zero;
			}
			

			
			}
			
		}
		
	}
	
	public override void OnUpdate(float deltaT)
	{
		base.OnUpdate(deltaT);
		
		if (isSmoothScrolling)
		{
			Clamp(_currPos);
		}		
	}
}
