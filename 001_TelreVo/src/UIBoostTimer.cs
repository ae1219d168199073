/*
 * Redraws a building's boost button on each UI update. While boost time remains, it shows the time
 * left over the disabled background and hides the cost. Once the time reaches zero, it shows the
 * boost label and the crystal cost over the enabled background.
 */
using UnityEngine;

public class UIBoostTimer : UIButton
{
	public BuildingEntity	boostedBuilding;
	public UIResourceLabel	resourceLabel;
	public UITextMeshShadow	timeLabel;
	public exSprite			disabledBg;
	public exSprite			enabledBg;

	public override void OnUIUpdate()
	{
		base.OnUIUpdate();
		// With no building, or one that can't be boosted, nothing is touched, so the labels keep
		// whatever they last showed.
		if (boostedBuilding != null && boostedBuilding.CanBoost())
		{
			long remainTime = boostedBuilding.data.GetBoostRemainTicks(World.Instance.Clock.Ticks);
			string time = StringUtils.FormatTimeString(System.TimeSpan.FromTicks(remainTime));
			
			// Remaining ticks are measured against the world clock. The formatted time string is
			// built every update but only displayed in this branch.
			if (remainTime > 0)
			{
				if (resourceLabel != null)
				{
					resourceLabel.gameObject.SetActive(false);
				}
				timeLabel.SetText(GameData.Instance.data.Localization.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_BOOST_LEFT) + "\n" + time);
				disabledBg.enabled = true;
				enabledBg.enabled = false;
			}
			else
			{
				TelreVo.Ninja.GameData.Localization loc = GameData.Instance.data.Localization;
				string boost = loc.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_BTN_BOOST);
				timeLabel.SetText(boost);
				if (resourceLabel != null)
				{
					resourceLabel.gameObject.SetActive(true);
					resourceLabel.Set_ByCheckInv(TelreVo.Ninja.Game.Shared.eItemTypeId.ITY_CRYSTAL, boostedBuilding.data.GetBoostCost());
				}
				disabledBg.enabled = false;
				enabledBg.enabled = true;
			}
		}
	}
}
