/*
 * A button that stores an entity asset id and a spell id, both starting as NULL until assigned.
 */
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

public class UIEntityBuildProgressInfoPanel : UIButton
{
	public eEntityAssetId entityId;
	public eSpellId spellId;

	public UIEntityBuildProgressInfoPanel()
	{
		this.entityId = eEntityAssetId.NULL;
		this.spellId = eSpellId.NULL;
	}

	public override string debugName() { return "UIEntityBuildProgressInfoPanel"; }
}
