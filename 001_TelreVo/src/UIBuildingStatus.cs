/*
 * Controls a status marker above a building that shows either a resource icon on an alert or info
 * background, or a localized text. SetIconResource records which resource the marker tracks.
 * OnResourceChange is subscribed in Start and removed in OnDestroy, and it keeps the alert state
 * in step as that resource changes. Update bobs the marker around its rest position while bob is
 * on, and SetStatusText turns bobbing off.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class UIBuildingStatus : MonoBehaviour
{
	public exSprite AlertBG;
	public exSprite InfoBG;
	public exSprite GoldIcon;
	public exSprite EssenceIcon;
	public exSprite REssenceIcon;
	
	////////////////////////////////

	private BuildingEntity parent;
	private Transform cacheTransform;
	private Vector3 localPosition;
	
	////////////////////////////////

	public UITextMeshShadow StatusText;

	////////////////////////////////
	
	public bool bob;
	
	private eItemTypeId RscType;

	////////////////////////////////////////////////////////////////////////////

	private void Awake()
	{
		cacheTransform = transform;
		// The position captured here is the rest position that bobbing offsets from and that
		// SetBob restores.
		localPosition = cacheTransform.localPosition;
		bob = true;
	}

	////////////////////////////////////////////////////////////////////////////

	private void Start()
	{
		InventoryHelper.OnInventoryResourceChange += OnResourceChange;
	}
	
	////////////////////////////////////////////////////////////////////////////

	private void OnDestroy()
	{
		InventoryHelper.OnInventoryResourceChange -= OnResourceChange;
	}

	////////////////////////////////////////////////////////////////////////////

	public bool IsAlertIconVisible()
	{
		return AlertBG.gameObject.activeSelf;
	}

	////////////////////////////////////////////////////////////////////////////

	public void SetStatusText(eLocalizationId id)
	{
		//-- hide others
		GoldIcon.gameObject.SetActive(false);
		EssenceIcon.gameObject.SetActive(false);
		REssenceIcon.gameObject.SetActive(false);
		AlertBG.gameObject.SetActive(false);
		InfoBG.gameObject.SetActive(false);
		
		StatusText.gameObject.SetActive(true);
		StatusText.SetText(id);
		
		SetBob(false);
	}

	////////////////////////////////////////////////////////////////////////////

	public void SetIconResource(eItemTypeId type, bool full)
	{
		// Exactly one icon shows for each of the three known resource types, and none shows for
		// any other type.
		GoldIcon.gameObject.SetActive(type == eItemTypeId.ITY_GOLD_DUST);
		EssenceIcon.gameObject.SetActive(type == eItemTypeId.ITY_ESSENCE);
		REssenceIcon.gameObject.SetActive(type == eItemTypeId.ITY_RAINBOWESSENCE);
		
		AlertBG.gameObject.SetActive(full);
		InfoBG.gameObject.SetActive(!full);

		RscType = type;
	}
	
	////////////////////////////////////////////////////////////////////////////

	private void OnResourceChange(eItemTypeId type, float newAmount, float max)
	{
		if (RscType != type) { return; }

		// Full means the new amount equals the maximum exactly; 1000 of 1000 shows the alert
		// background, while 999 shows the info one.
		bool full = newAmount == max;

		AlertBG.gameObject.SetActive(full);
		InfoBG.gameObject.SetActive(!full);
	}

	////////////////////////////////////////////////////////////////////////////

	private void SetBob(bool enabled)
	{
		bob = enabled;

		if (!bob)
		{
			cacheTransform.localPosition = localPosition;
		}
	}

	////////////////////////////////////////////////////////////////////////////

	private void Update()
	{
		// Moved to an update function to prevent it from not being set if the prefab is deactived and another one is activated.
		if (bob)
		{
			// The offset is read from the shared UIStatic every frame, so all bobbing markers move
			// by the same amount.
			Vector3 wobble = Vector3.up * UIStatic.Instance.statusIconYOffset;
			cacheTransform.localPosition = localPosition + wobble;
		}
	}
}
