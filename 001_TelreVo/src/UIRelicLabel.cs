/*
 * Shows one relic's icon and count. The sprite is looked up in the icon's own atlas by the relic
 * enum name, so each sprite must be named exactly like its eRelicId value.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UIRelicLabel : UIEntity
{
	public UITextMeshShadow label;	
    public exSprite icon;
	
	public override string debugName ()
	{
		return "UIResourceLabel";
	}

    public void Set(eRelicId relicId, int amount)
    {
        icon.gameObject.SetActive(true);

        int index = icon.atlas.GetIndexByName(relicId.ToString());
        icon.SetSprite(icon.atlas, index, true);

        label.SetText("" + amount);
    }
}
