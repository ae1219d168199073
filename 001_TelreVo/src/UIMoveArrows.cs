/*
 * Drives the move widget shown on an entity being repositioned: four arrow sprites that also act
 * as buttons, a ground-base sprite chosen by footprint width, and optional extra base sprites laid
 * along a barrier's span. SetParent must run before Show, because it sets the base index and arrow
 * distances that Show and the other base methods read. Show and Hide swap the fade clips, and
 * OnAnimationEnd deactivates the object only after the fade-out clip. The legal and illegal colors
 * tint the active base and, when enableDynamicBase is set, the barrier sprites too.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Math;
using TelreVo.Ninja.Game.Shared;

[RequireComponent(typeof(Animation))]
public class UIMoveArrows : MonoBehaviour {

	public exSprite	left;
	public exSprite	right;
	public exSprite	up;
	public exSprite	down;

	/// <summary>
	/// Indexed by footprint width minus one, so element 0 fits a one-tile-wide entity;
	/// UpdateBarrierBases also clones element 0 for barrier tiles.
	/// </summary>
	public exSprite[]	baseSize;

	public float		offset		= 29.25f;

	private int			barrierXStart;
	private int			barrierXEnd;
	private int			barrierZStart;
	private int			barrierZEnd;

	public AnimationClip	fadeInClip;
	public AnimationClip	fadeOutClip;

	public Color		legalColor;
	public Color		illegalColor;

	public UIInGameButton bLeft		{	get; private set;	}
	public UIInGameButton bRight	{	get; private set;	}
	public UIInGameButton bUp		{	get; private set;	}
	public UIInGameButton bDown		{	get; private set;	}

	public bool enableDynamicBase { get; set; }

	private float mFadeStartTime;

	private exSprite[]					mSprites;
	private int							mGridIndex;

	private List<exSprite>				barrierBases		= new List<exSprite>();

	void Awake() {
		mSprites = new exSprite[]{ left, down, right, up };
		bLeft = left.GetComponent<UIInGameButton>();
		bRight = right.GetComponent<UIInGameButton>();
		bUp = up.GetComponent<UIInGameButton>();
		bDown = down.GetComponent<UIInGameButton>();
		enableDynamicBase = false;
	}

	public void Show (bool hideArrows) {
		gameObject.SetActive(true);
		
		// Uses mGridIndex from the last SetParent; before any SetParent it is 0.
		GameObject activeBase = baseSize[mGridIndex].gameObject;

		activeBase.SetActive(true);
		SetLegalColor(true);
		foreach (exSprite sprite in mSprites)
			sprite.gameObject.SetActive(!hideArrows);

		Vector3 pos = transform.parent.position;

		Isometric.SetLowestPriority(ref pos);

		activeBase.transform.position = pos;
		
		animation.clip = fadeInClip;
		animation.Play();
	}

	public void Update() {

		// always update anyway. better safe than sorry
		if (this.animation.isPlaying) {
			// While a fade clip runs, flags a color and vertex refresh on each arrow sprite every
			// frame so the animated values are picked up.
			foreach (exSprite sprite in mSprites) {
				sprite.updateFlags |= exPlane.UpdateFlags.Color;
				sprite.updateFlags |= exPlane.UpdateFlags.Vertex;
			}
		}
	}

	public void SetMaxPriority() {
		GameObject activeBase = baseSize[mGridIndex].gameObject;
		// Places the active base at a local offset against the camera-facing vector, five grid
		// widths long, instead of the parent-derived position that RefreshPriority uses.
		activeBase.transform.localPosition = -Isometric.CamFacingVector * Isometric.GridX * 5f;

		if (enableDynamicBase)
			UpdateBarrierBasePositions();
	}

	public void RefreshPriority() {
		GameObject activeBase = baseSize[mGridIndex].gameObject;
		Vector3 pos = transform.parent.position;

		Isometric.SetLowestPriority(ref pos);

		activeBase.transform.position = pos;

		if (enableDynamicBase)
			UpdateBarrierBasePositions();
	}

	public void SetLegalColor(bool legal) {
		if (legal)
			baseSize[mGridIndex].color = legalColor;
		else
			baseSize[mGridIndex].color = illegalColor;

		if (enableDynamicBase)
		{
			Color col = ( legal ) ? legalColor : illegalColor;
			foreach ( exSprite sprite in barrierBases )
				sprite.color = col;
		}
	}
	
	public void Hide () {
		if (baseSize != null)
			baseSize[mGridIndex].gameObject.SetActive(false);

		animation.clip = fadeOutClip;
		animation.Play();
	}

	private void OnAnimationEnd() {
		// Compares clip names, so the object is disabled only after the fade-out clip, not after
		// the fade-in.
		if (animation.clip.name == fadeOutClip.name) {
			gameObject.SetActive(false);
		}
	}

	public void SetParent (Entity parent, Transform attachment) {
	
		// Arrow distance is half the footprint plus offset; e.g. a footprint 2 tiles wide gives
		// xOff = 29.25 + 2 * GridX * 0.5 = 29.25 + GridX on each side.
		float xOff = offset + parent.mGroundSizeX * Isometric.GridX * 0.5f;
		float zOff = offset + parent.mGroundSizeZ * Isometric.GridZ * 0.5f;
		
		// World position is set before reparenting; Unity's parent setter keeps world position, so
		// the widget ends up at the attachment's origin.
		transform.position = attachment.position;
		
		left.transform.localPosition = xOff * Vector3.left;
		right.transform.localPosition = xOff * Vector3.right;
		down.transform.localPosition = zOff * Vector3.back;
		up.transform.localPosition = zOff * Vector3.forward;

		// mGroundSizeX must lie between 1 and baseSize.Length; e.g. a width of 3 selects
		// baseSize[2].
		mGridIndex = parent.mGroundSizeX - 1;
		
		transform.parent = attachment;
	}

	public void UpdateBarrierBases ( int x_start, int x_end, int z_start, int z_end )
	{
		if (enableDynamicBase == false)
			return;

		// diff = tiles spanned minus sprites already pooled, and the pool only grows here. E.g. x
		// -1..1 and z 0..2 on an empty pool gives 2 + 2 - 0 = 4 new clones.
		int diff = (x_end - x_start) + (z_end - z_start) - barrierBases.Count;

		//add more sprites if needed
		if ( diff > 0 )
			for ( int i=0; i<diff; ++i )
			{
				// Clones copy baseSize[0] and share its parent.
				GameObject obj = ((GameObject) Instantiate(baseSize[0].gameObject));
				obj.transform.parent = baseSize[0].transform.parent;
				barrierBases.Add(obj.GetComponent<exSprite>());
			}

		barrierXStart = x_start;
		barrierXEnd = x_end;
		barrierZStart = z_start;
		barrierZEnd = z_end;

		UpdateBarrierBasePositions();

		// Each arrow sits half a tile past the outer barrier edge, plus offset; e.g. barrierXStart
		// -2 places left at (2.5 * GridX + offset) to the left.
		left.transform.localPosition = ((-barrierXStart + 0.5f) * Isometric.GridX + offset) * Vector3.left;
		right.transform.localPosition = ((barrierXEnd + 0.5f) * Isometric.GridX + offset) * Vector3.right;
		down.transform.localPosition = ((-barrierZStart + 0.5f) * Isometric.GridZ + offset) * Vector3.back;
		up.transform.localPosition = ((barrierZEnd + 0.5f) * Isometric.GridZ + offset) * Vector3.forward;
	}
	
	private void UpdateBarrierBasePositions ()
	{
		int counter = 0;
		// Positions are measured from baseSize[0]'s world position, and offset 0 is skipped
		// because that tile is the origin itself. With x -1..1 and z 0..2 this fills counters
		// 0..3: x at -1 and +1, z at +1 and +2, matching the four clones in the example above.
		Vector3 origin = baseSize[0].transform.position;

		for ( int i=barrierXStart; i<=barrierXEnd; ++i )
		{
			if ( i == 0 )
				continue;

			Vector3 pos = origin;
			pos.x += i * Isometric.GridX;

			barrierBases[counter].gameObject.transform.position = pos;
			++counter;
		}

		for ( int i=barrierZStart; i<=barrierZEnd; ++i )
		{
			if ( i == 0 )
				continue;
			
			Vector3 pos = origin;
			pos.z += i * Isometric.GridZ;
			
			barrierBases[counter].gameObject.transform.position = pos;
			++counter;
		}
	}
	
	public void ClearBarrierBases ()
	{
		// Destroys every clone and empties the list, so the next UpdateBarrierBases rebuilds the
		// pool from zero.
		foreach ( exSprite sprite in barrierBases )
			Destroy(sprite.gameObject);

		barrierBases.Clear();
	}
}
