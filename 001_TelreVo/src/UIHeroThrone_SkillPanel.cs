/*
 * Builds the row of skill buttons for one hero in the throne view and applies a chosen skill to
 * the throne. SetSkills stores heroId and heroLevel before creating any item, because AddSkillItem
 * passes those fields to each item's SetSkill. A click on an enabled item asks the throne to set
 * the skill. When that succeeds, it queues a command for the skill and shows a success message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Math;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.GameData;

public class UIHeroThrone_SkillPanel : UIHBox
{
	public override string debugName() { return "UIHeroThrone_SkillPanel"; }

    eEntityAssetId heroId;
    int heroLevel;

    public void SetSkills(eEntityAssetId heroId, int level)
    {
        this.heroId = heroId;
        this.heroLevel = level;

        Clear();

        List<eSpellId> spellIds = new List<eSpellId>();
        HeroHelper.GetAvailableSkills(heroId, -1, spellIds, GameData.Instance.data);

        foreach (var spellId in spellIds)
        {
            int level_ = HeroHelper.GetSkillLevel(spellId, heroId, level, GameData.Instance.data);
            AddSkillItem(spellId, level_);
        }
    }

    public void AddSkillItem(eSpellId spellId, int level)
    {
        GameObject newboxItem = NewAppendItem();
        newboxItem.SetActive(true);
        newboxItem.transform.parent = this.transform;

        UIHeroThrone_SkillItem script = newboxItem.GetComponent<UIHeroThrone_SkillItem>();
        script.SetSkill(spellId, heroId, heroLevel);
        
        // Locked skills get sepia clipping on their icon within this panel.
        if(false == script.isEnabled)
        {
            UIMain.Instance.SetSepiaToneClipping(gameObject, script.icon.gameObject);
        }

        script.evClick += new UIButton.ButtonEventHandler(OnSkillClick);
    }

    public void OnSkillClick(UIButton sender)
	{
        UIHeroThrone_SkillItem script = (UIHeroThrone_SkillItem)sender;
        if(script == null) return;

        UIStatic.Instance.logger.LogError(script.requirementDescStr);

        // Locked skills stop here, after their requirement text has been logged.
        if(!script.isEnabled) return;

        HeroThrone heroThrone = UIMain.Instance.heroThrone.heroThroneEntity;
        if(heroThrone == null) return;

        // Process Command
        bool success = heroThrone.OnSetHeroSkill(script.spellId);
        if(success)
        {
            HeroSkillCommandDto dto = new HeroSkillCommandDto(heroThrone.Dto.Id, script.spellId.ToString());
            World.Instance.QueueCommand(dto, World.Instance.Clock.Ticks);

            Localization Loc = GameData.Instance.data.Localization;

            string spellName = Loc.Get("MSG_NAME_" + script.spellId.ToString());
            // The message shows the localized spell name and the level that SetSkill stored.
            string str = String.Format(Loc.Get(eLocalizationId.MSG_GEN_HERO_EQUIP_ABILITY_SUCCESS), spellName, script.spellLevel);
            UIStatic.Instance.logger.LogInfo(str);
        }
	}
}
