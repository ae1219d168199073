/*
 * Central hub for in-world UI on the game map: a first-created singleton that hands out the move
 * widget, the OK/Cancel prompt, the building name label and per-entity timers, and reparents them
 * under itself when they are reset. Timers live in a dictionary keyed by the entity's instance ID,
 * so each entity holds at most one. Update drives a shared bounce offset for status icons and the
 * cooldown that throttles floating reward text. RepositionUI stacks the attached labels above an
 * entity in a fixed order.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Math;
using TelreVo.Ninja.Game.Shared;

public class UIStatic : MonoBehaviour {
	public UIMoveArrows moveArrows;
	public gridUpdate moveGrid;
	public UIBuildingName buildingName;
	public UIOkCancel okCancelOption;
	public GameObject timerPrefab;

	public const float StatusIconHeight 	= 20f;
	public const float StatusIconAnimDuration = 1f;
	public enum eLabelType { Timer, Name, OKCancel, Count };
	public UILogger logger;
	public GameObject healthBarPrefab;
	public GameObject ammoBarPrefab;

	public UISplashNotify splashNotify;

	private Dictionary<int, UITimer> currentTimers;
	public float statusIconYOffset { get; private set; }

	public LayerMask inGameButtonMask;

	public float statusIconTimer;

	public GameObject						floatyTextPrefab;
	public GameObject						textShadowTemplate;
	public GameObject						textDropShadowTemplate;
	private float							FloatyTimer;
	private const float						FloatyInterval		= 0.25f;
	
	private static UIStatic sInstance = null;
	
	public static UIStatic Instance { get { return sInstance; } }
	
	void Awake() {
		// Only the first instance becomes Instance; later ones log a warning but still run the
		// rest of Awake.
		if (sInstance == null)
			sInstance = this;
		else UniversalLogger.LogWarning("Multiple instance detected! " + gameObject.name);

		currentTimers = new Dictionary<int, UITimer>();
		// Starts with the move widget parked under this object and hidden.
		ResetMoveWidget();

		statusIconTimer = 0f;

		if (GameData.Instance != null) {
			// The font list is indexed by the current language's enum value, and both text
			// templates are switched to that font.
			Font fnt = GameData.Instance.langFontMapping[(int)GameData.Instance.data.Localization.Language];
			GameUtils.ChangeFont(fnt, textDropShadowTemplate);
			GameUtils.ChangeFont(fnt, textShadowTemplate);
		}
	}

	public void RepositionUI(Entity parent) {
		int i = 0;
		float iconOffset = parent.mGroundSizeX * Isometric.Max3DTileToUnityTile;
		
		// Walks labels in enum order Timer, Name, OKCancel, and i only advances for placed labels.
		// With no timer, the name takes slot 0 at iconOffset and OK/Cancel takes slot 1 at 50 +
		// iconOffset.
		for (int n = 0; n < (int)eLabelType.Count; ++n) {
			switch (n) {
			case (int)eLabelType.OKCancel:
				OffsetElement(okCancelOption.transform, iconOffset, i++);
				break;
			case (int)eLabelType.Timer:
				UITimer tmr;
				if (currentTimers.TryGetValue(parent.GetInstanceID(), out tmr))
					OffsetElement(tmr.transform, iconOffset, i++);
				break;
				
			case (int)eLabelType.Name:
				OffsetElement(buildingName.transform, iconOffset, i++);
				break;
			}
		}
	}

	private void OffsetElement(Transform trans, float iconOffset, int positionIndex) {
		trans.localPosition = Vector3.up * (50f * positionIndex + iconOffset);
	}
	
	public void RequestAltBar(BuildingEntity parent, Transform attachment, float percentFilled) {
	}
	
	public void RequestTimer(BuildingEntity parent, Transform attachment, long targetTicks, long startTicks, TimerTimeoutCallback timeoutCallback = null) {
		// Clearing any previous timer first keeps the Add below from throwing on a duplicate key.
		CancelTimer(parent);

		// Reuses a UITimer already under the entity's UI attachment and instantiates from the
		// prefab only when none exists.
		UITimer tmr = parent.InGameUIAttachment.GetComponentInChildren<UITimer>();

		if (tmr == null)  {
			GameObject go = Instantiate (timerPrefab, attachment.position, Quaternion.identity) as GameObject;
			tmr = go.GetComponent<UITimer>();
		}

		tmr.gameObject.SetActive(true);
		currentTimers.Add(parent.GetInstanceID(), tmr);
		tmr.Show(parent, attachment, targetTicks, startTicks, timeoutCallback);
	}

	public bool IsStatusActive(BuildingEntity parent) {
		UITimer timer = GetTimer(parent);
		
		if (timer == null) {
			return false;
		}
		
		// Reports the status child's own active flag, not whether it is active in the hierarchy.
		return timer.status.gameObject.activeSelf;
	}

	public UITimer GetTimer(BuildingEntity parent) {
		if (parent == null) return null;
		
		if (currentTimers.ContainsKey(parent.GetInstanceID())) {
			return currentTimers[parent.GetInstanceID()];
		} else {
			return null;
		}
	}

	/// <summary>
	/// Shows the In Game UI for building movement
	/// </summary>
	/// <param name="parent">Parent.</param>
	/// <param name="attachment">Attachment.</param>
	/// <param name="hideArrows">If true, UIInGameButton (green ragdoll icon) will be hidden</param>
	public void RequestMoveWidget(Entity parent, Transform attachment, bool hideArrows) {
		// SetParent must come first: it picks the base sprite and the arrow distances that Show
		// uses.
		moveArrows.SetParent(parent, attachment);
		moveArrows.Show(hideArrows);

		if (moveGrid != null) {
			moveGrid.gameObject.SetActive(true);
			moveGrid.transform.position = parent.WorldCentre;
			moveGrid.transform.parent = parent.transform;
			moveGrid.Show();
		}
	}

	public void Update() {
		// Samples the bounce curve over a one-second loop scaled by 20; the timer wraps to 0 at 1
		// s, so the offset repeats every second.
		statusIconYOffset = CurveHelper.Instance.UIStatusIconBounce.Evaluate(statusIconTimer) * StatusIconHeight;
		statusIconTimer += Time.deltaTime;

		if (statusIconTimer >= StatusIconAnimDuration) {
			statusIconTimer = 0f;
		}

		if (FloatyTimer > 0f) {
			FloatyTimer -= Time.deltaTime;
		}
	}

	public void OnLegalMove() {
		moveArrows.SetLegalColor(true);
	}
	
	public void OnIllegalMove() {
		moveArrows.SetLegalColor(false);
	}

	public void ResetMoveWidget() {
		// Also called from Awake, so moveArrows must be assigned in the editor; unlike
		// ResetArrows, this does not null-check it.
		moveArrows.transform.parent = this.gameObject.transform;
		moveArrows.Hide();

		if (moveGrid != null) {
			moveGrid.transform.parent = this.gameObject.transform;
			moveGrid.Hide();
		}
	}

	public void ResetBuildingName() {
		buildingName.transform.parent = this.gameObject.transform;
		buildingName.Hide();
	}

	public void ResetOKCancel() {
		okCancelOption.transform.parent = this.gameObject.transform;
		okCancelOption.Hide();
	}

	public void CancelTimer(Entity parent) {
		UITimer timer;
		
		// Entities without a timer are ignored.
		if (currentTimers.TryGetValue(parent.GetInstanceID(), out timer)) {
			timer.Hide ();
			currentTimers.Remove(parent.GetInstanceID());
		}
	}

	public UIInGameButton EntityRaycast(Vector2 screenPos) {
		RaycastHit hit;
		Ray ray = InputManager.Instance.GetScreenToWorldRay(screenPos);

		// Casts only against inGameButtonMask with no distance limit and returns null on a miss;
		// the component lookup can also yield null if the hit object has no UIInGameButton.
		if (Physics.Raycast(ray, out hit, float.PositiveInfinity, inGameButtonMask)) {
			GameObject collidedGO = hit.collider.gameObject;
			return collidedGO.GetComponent<UIInGameButton>();
		}

		return null;
	}

	public void SpawnFloatyText(Transform parent, int amount, eItemTypeId type, bool throttle = false) {
		// Only throttled calls respect the cooldown, but every spawned text restarts it, so an
		// unthrottled spawn also suppresses throttled ones for 0.25 s.
		if (throttle && FloatyTimer > 0f) {
			return;
		} else {
			FloatyTimer = FloatyInterval;
			UITextMeshShadow.SkinColor color = UITextMeshShadow.SkinColor.White;
			Vector3 offset = Vector3.zero;

			// Gold stays at the parent position, essence is lifted 40 units and rainbow essence
			// 80, which stacks the three vertically; other types stay white at the parent.
			switch (type) {
			case eItemTypeId.ITY_GOLD_DUST:
				color = UITextMeshShadow.SkinColor.Gold;
				break;

			case eItemTypeId.ITY_ESSENCE:
				color = UITextMeshShadow.SkinColor.Essence;
				offset = Vector3.up * 40f;
				break;

			case eItemTypeId.ITY_RAINBOWESSENCE:
				color = UITextMeshShadow.SkinColor.RainbowEssence;
				offset = Vector3.up * 80f;
				break;
			}

			// Taken from ObjectPool rather than instantiated.
			GameObject clone = ObjectPool.Instance.SpawnObject(floatyTextPrefab, parent.position, null);
			clone.GetComponent<UIFloatyText>().Initialize(parent.position + offset, color, "+" + amount.ToString());
		}
	}

	public void Preload(List<BuildingEntity> blist)
	{
		List<eEntityAssetId> uniquearticonids = new List<eEntityAssetId>();
		
		// Preloads each distinct assetId once; the list lookup is linear, so cost grows with the
		// square of the number of distinct ids.
		foreach(BuildingEntity be in blist)
		{
			if(uniquearticonids.Contains(be.assetId))
			{

			}
			else{
				buildingName.Preload(be.assetId);
				uniquearticonids.Add(be.assetId);
			}
		}
	}

	/// <summary>
	/// Null-guarded variant that also moves the OK/Cancel prompt and the name label back under this
	/// object.
	/// </summary>
	public void ResetArrows() {
		if (moveArrows != null) {
			moveArrows.transform.parent = this.gameObject.transform;
			moveArrows.Hide();
		}

		if (moveGrid != null) {
			moveGrid.transform.parent = this.gameObject.transform;
			moveGrid.Hide();
		}

		if (okCancelOption != null) {
			okCancelOption.transform.parent = this.gameObject.transform;
			okCancelOption.Hide();
		}

		if (buildingName != null) {
			buildingName.transform.parent = this.gameObject.transform;
			buildingName.Hide();
		}
	}
}
