/*
 * Button holding an entity asset id, a spell id (both starting as NULL) and an availability flag.
 */
using TelreVo.Ninja.Game.Shared;

public class UIEntityCostInfoPanel : UIButton
{
	public eEntityAssetId		entityId;
	public eSpellId				spellId;
	public bool					isAvailable;

	public UIEntityCostInfoPanel()
	{
		entityId		= eEntityAssetId.NULL;
		spellId			= eSpellId.NULL;
	}

	public override string debugName() {
		return "UIEntityCostInfoPanel";
	}
}
