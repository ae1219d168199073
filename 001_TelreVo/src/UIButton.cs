/*
 * A touchable entity with an optional localized label that raises evClick on release. A press
 * plays a scale-down curve and moves the button 10 units down its z axis; a release plays the
 * scale-up curve and restores the depth. A click fires only when OnDown armed it, the touch is
 * still on the button at release, and the button has not moved more than 5 units in between, so
 * scrolling a list under the finger doesn't click.
 */
using UnityEngine;
using System.Collections;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;

public class UIButton : UIEntity
{
	public UITextMeshShadow label;
	[UIEnumSearchBox]
	public string locId;
	
	public delegate void ButtonEventHandler(UIButton src);
	public event ButtonEventHandler evClick;

	private bool canFireClickEv = false;

	private Vector3 entityStartPos;

	protected Transform groupTransform;
	private float localPositionDepth;

	public bool isAnimate = true;
	
	[HideInInspector]
	public bool Enabled = true;
	
	public float colliderExpand = 1.2f;
	
	private float animationAdjustment = 1f;
	
	protected float animationSpeed = 1f;
	
	public override string debugName() { return "Button"; }

	public void AddUniqueEventHandler(ButtonEventHandler ev_func)
	{
		if (evClick == null)
		{
			evClick += ev_func;
		}
		else
		{
			// Removing before adding keeps at most one copy of a handler that was already
			// subscribed.
			evClick -= ev_func;  evClick += ev_func;   // block for duplicated handler
		}
	}
	
	public override void Start()
	{
		base.Start();
		SetLabelFromLocId();
		groupTransform = this.transform;
		// The rest depth is kept so the pressed offset can be undone.
		localPositionDepth = groupTransform.localPosition.z;
		
		BoxCollider collider = GetComponent<BoxCollider>();
		if (collider != null)
		{
			Vector3 size = collider.size;
			// Colliders over 450 on either axis get half the scale swing (see LowPass); the
			// collider is then enlarged, so 100 by 50 becomes 120 by 60 at the default 1.2.
			if (size.x > 450f || size.y > 450f)
			{
				animationAdjustment = 0.5f;
			}
			size.x *= colliderExpand;
			size.y *= colliderExpand;
			collider.size = size;
		}
	}
	
	public void SetLabelFromLocId()
	{
		if(label == null)
			return ;
		if(string.IsNullOrEmpty(locId))
			return ;
		if(GameData.Instance == null)
			return ;
		
		var loc = GameData.Instance.data.Localization;
		SetText(loc.Get(locId));
	}
	
	public void SetText(eLocalizationId textId)
	{
		locId = textId.ToString();
		var loc = GameData.Instance.data.Localization;
		SetText(loc.Get(textId));
	}
	
	public void SetText(string str, float width)
	{
		if (label == null)
			return ;
		label.SetText(str, width, null);
	}
	
	public void SetText(string str)
	{
		if (label == null)
			return ;
		
		label.SetText(str);
	}
	
	protected void StartDownAnimation(float start_time = 0.0f)
	{
		if (isAnimate) {
			StopAllCoroutines();
			// Coroutines can't run on an inactive object, so the scale is only reset.
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(Animate(CurveHelper.Instance.UIButtonDown, animationAdjustment, animationAdjustment, start_time));
			}
			else
			{
				groupTransform.localScale = Vector3.one;
			}
			groupTransform.localPosition = new Vector3(groupTransform.localPosition.x, groupTransform.localPosition.y, localPositionDepth - 10.0f);
		}
	}
	
	public override bool OnDown(Vector2 pos/*touch pos*/)
	{
		if( !Enabled ) return false;
		StartDownAnimation();
		
		// With a handler attached, the press is consumed and the click armed; without one, the
		// base class decides.
		if (evClick != null)
		{
			entityStartPos = transform.position;
			canFireClickEv = true;
			return true;
		}

		return base.OnDown(pos);
	}

	public override bool OnUp(Vector2 pos/*touch pos*/, bool retainHit)
	{
		if( !Enabled ) return false;
		
		if (isAnimate) {
			StopAllCoroutines();
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(Animate(CurveHelper.Instance.UIButtonUp, animationAdjustment, 1f, 0.0f));
			}
			else
			{
				groupTransform.localScale = Vector3.one;
			}
			groupTransform.localPosition = new Vector3(groupTransform.localPosition.x, groupTransform.localPosition.y, localPositionDepth);
		}
		
		if( evClick != null && retainHit && canFireClickEv)
		{
			MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_MoveItem);
			evClick(this);
			canFireClickEv = false;
			return true;
		}
		return base.OnUp(pos, retainHit);
	}

	void OnDisable ()
	{
		// Runs only after Start has set groupTransform, and brings a button disabled mid-animation
		// back to rest scale and depth.
		if (groupTransform != null)
		{
			StopAllCoroutines();
			groupTransform.localScale = Vector3.one;
			groupTransform.localPosition = new Vector3(groupTransform.localPosition.x, groupTransform.localPosition.y, localPositionDepth);
		}
	}
	
	public override bool OnDrag(Vector2 pos/*touch pos*/, Vector2 delta)
	{
		// entityStartPos is the button's own world position at press, so this detects the button
		// being scrolled, not finger motion alone.
		Vector3 dist = this.transform.position - entityStartPos;
		if (dist.x > 5f || dist.y > 5f || dist.x < -5f || dist.y < -5f )
		{
			canFireClickEv = false;
		}
		return base.OnDrag(pos, delta);
	}
	
	public override bool OnTap(Vector2 pos)
	{
		if( !Enabled ) return false;
		return true;
	}
	
	/// <summary>
	/// Plays the curve from time t at animationSpeed, keeping z scale at 1, then snaps to the
	/// curve's last value scaled by animEndScale; the up animation passes 1, so it ends on the
	/// exact last value.
	/// </summary>
	private IEnumerator Animate(AnimationCurve curve, float animScale, float animEndScale, float t = 0.0f)
	{
        float lengthSec = CurveHelper.Instance.GetDuration(curve);
        Vector3 scaler = Vector3.one;
		while (t < lengthSec)
		{
			float tval = LowPass(curve.Evaluate(t), animScale);
			scaler = Vector3.one * tval;
			scaler.z = 1f;
			groupTransform.localScale = scaler;
			t += Time.deltaTime * animationSpeed;
			
			yield return new WaitForEndOfFrame();
		}
		
		float eval = LowPass(CurveHelper.Instance.GetLastValue(curve), animEndScale);
        scaler = Vector3.one * eval;
		scaler.z = 1f;
		groupTransform.localScale = scaler;
		
		yield return null;
	}
	
	/// <summary>
	/// Shrinks the distance of val from 1 by scale: with scale 0.5, 1.2 becomes 1.1 and 0.8 becomes
	/// 0.9, while scale 1 returns val unchanged.
	/// </summary>
	private float LowPass(float val, float scale)
	{
		if (scale == 1f)
			return val;
		
		if (val > 1f)
			return 1f + (val - 1f) * scale;
		else
			return 1f - (1f - val) * scale;
	}
	
	public void SetSprite(string texName)
	{
		var sprite = GetComponent<exSprite>();
		if (sprite == null)
			return;
		var atlas = sprite.atlas;
		var texId = atlas.GetIndexByName(texName);
		sprite.SetSprite(atlas, texId, true);
	}
	
	public void SetBorder(exGUIBorder b)
	{
		var border = GetComponent<exSpriteBorder>();
		if (border == null)
			return ;
		var atlas = border.atlas;
		var borderId = atlas.GetIndexByName(b.name);
		border.SetBorder(b, atlas, borderId);
	}
}
