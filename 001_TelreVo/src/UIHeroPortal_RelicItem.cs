/*
 * Shows one required relic either as an icon with an owned/required count or as an empty slot, and
 * opens the relic info view when its info button is pressed. SetRelic sets up every visual and
 * records relicId, which OnInfoClicked and Refresh read later. CharTable decides which relics have
 * an icon name: an id missing from it gets no atlas sprite and opens no info. Refresh, called
 * after SetRelic, treats the red count colour as its sign that the requirement is unmet.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class UIHeroPortal_RelicItem : UIEntity
{
    public eRelicId relicId;
    public exSprite sprite;
    public exAtlas iconAtlas;
    public UITextMeshShadow count;
    public exSprite iconBg;
    public exSprite iconBgInactive;
    public UIButton infoBtn;

    public bool isEnhanceHero { get; set; }

    /// <summary>
    /// Keys are the enum member names produced by ToString, and each value repeats its key, so a
    /// lookup returns a sprite name only for listed relics.
    /// </summary>
    static Dictionary<string, string> CharTable = new Dictionary<string, string>()
    {
        // Sinkong
        { TelreVo.Ninja.Game.Shared.eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R1.ToString().ToString(), "RBS_CHAR_HERO_SINGA_KING_RELIC_R1" },
        { TelreVo.Ninja.Game.Shared.eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R2.ToString().ToString(), "RBS_CHAR_HERO_SINGA_KING_RELIC_R2" },
        { TelreVo.Ninja.Game.Shared.eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R5.ToString().ToString(), "RBS_CHAR_HERO_SINGA_KING_RELIC_R5" },
        
        // Mamaki
        { TelreVo.Ninja.Game.Shared.eRelicId.RBS_CHAR_HERO_MAMAKI_KING_RELIC_R1.ToString().ToString(), "RBS_CHAR_HERO_MAMAKI_KING_RELIC_R1" },
        { TelreVo.Ninja.Game.Shared.eRelicId.RBS_CHAR_HERO_MAMAKI_KING_RELIC_R2.ToString().ToString(), "RBS_CHAR_HERO_MAMAKI_KING_RELIC_R2" },
        { TelreVo.Ninja.Game.Shared.eRelicId.RBS_CHAR_HERO_MAMAKI_KING_RELIC_R3.ToString().ToString(), "RBS_CHAR_HERO_MAMAKI_KING_RELIC_R3" },
        { TelreVo.Ninja.Game.Shared.eRelicId.RBS_CHAR_HERO_MAMAKI_KING_RELIC_R5.ToString().ToString(), "RBS_CHAR_HERO_MAMAKI_KING_RELIC_R5" },

        { TelreVo.Ninja.Game.Shared.eRelicId.RBS_CHAR_HERO_RANGER_QUEEN_RELIC_R1.ToString().ToString(), "RBS_CHAR_HERO_RANGER_QUEEN_RELIC_R1" },
        { TelreVo.Ninja.Game.Shared.eRelicId.RBS_CHAR_HERO_RANGER_QUEEN_RELIC_R2.ToString().ToString(), "RBS_CHAR_HERO_RANGER_QUEEN_RELIC_R2" },
        { TelreVo.Ninja.Game.Shared.eRelicId.RBS_CHAR_HERO_RANGER_QUEEN_RELIC_R3.ToString().ToString(), "RBS_CHAR_HERO_RANGER_QUEEN_RELIC_R3" },
        { TelreVo.Ninja.Game.Shared.eRelicId.RBS_CHAR_HERO_RANGER_QUEEN_RELIC_R4.ToString().ToString(), "RBS_CHAR_HERO_RANGER_QUEEN_RELIC_R4" },
        { TelreVo.Ninja.Game.Shared.eRelicId.RBS_CHAR_HERO_RANGER_QUEEN_RELIC_R5.ToString().ToString(), "RBS_CHAR_HERO_RANGER_QUEEN_RELIC_R5" }
    };

    public override string debugName() { return "UIHeroPortal_RelicItem"; }

    public void SetRelic(eRelicId relicId, int ownedRelicCount, int requireNum)
    {
        this.relicId = relicId;

        // An id whose integer value is 0 marks an empty slot: only the inactive background shows,
        // and no info handler is added, so empty slots never open info.
        if((int)relicId == 0)
        {
            iconBgInactive.gameObject.SetActive(true);
            iconBg.gameObject.SetActive(false);
            sprite.gameObject.SetActive(false);
            infoBtn.gameObject.SetActive(false);
        }
        else
        {
            string finalRelicId = String.Empty;
            // If the name is missing or not found in the atlas, SetSprite is skipped and the
            // sprite keeps whatever it showed before, yet it is still switched on below.
            if(CharTable.TryGetValue(relicId.ToString(), out finalRelicId))
            {
                int index = iconAtlas.GetIndexByName(finalRelicId);
                if(index >= 0)
                {
                    sprite.SetSprite(iconAtlas, index, true);
                }
            }
            sprite.gameObject.SetActive(true);

            // Example: owning 2 of 3 gives red text reading 2/3 on the inactive background, while
            // owning 3 or more gives white text on the active background.
            if(ownedRelicCount >= requireNum)
            {
                count.SetSkinColor(UITextMeshShadow.SkinColor.White);
                iconBgInactive.gameObject.SetActive(false);
                iconBg.gameObject.SetActive(true);
            }
            else
            {
                count.SetSkinColor(UITextMeshShadow.SkinColor.Red);
                iconBgInactive.gameObject.SetActive(true);
                iconBg.gameObject.SetActive(false);
            }
            count.SetText(ownedRelicCount.ToString() + "/" + requireNum.ToString());

            infoBtn.AddUniqueEventHandler(OnInfoClicked);
        }
    }

    public void OnInfoClicked(UIButton sender)
    {
        // Relics without an entry in CharTable have no icon name, so no info is opened for them.
        string iconName;
        if(!CharTable.TryGetValue(relicId.ToString(), out iconName))
            return;

        UIInfo info = UIMain.Instance.info;
        // The info view is opened first and then configured, with isUpgradeInfo cleared before
        // SetRelic fills in this relic.
        UIMain.Instance.OpenInfo();
        info.isUpgradeInfo = false;
        info.SetRelic(this.relicId, iconAtlas, iconName);

        // Only items that RelicPanel flagged as part of the enhance-hero view set backToInfoSelf
        // on the info view.
        if(isEnhanceHero == true)
            info.backToInfoSelf = true;
    }

    public void Refresh(GameObject parentObject)
    {
        // Empty slots are skipped; for the others, a red count means fewer owned than required,
        // and the sprite gets sepia clipping inside parentObject.
        if((int)relicId == 0) return;

        if(count.skinColor == UITextMeshShadow.SkinColor.Red)
            UIMain.Instance.SetSepiaToneClipping(parentObject, sprite.gameObject);
    }
}
