/*
 * Skill button in the hero throne view that previews its spell while held and shows whether the
 * hero's level unlocks it. SetSkill fixes spellId, spellLevel and the enabled state, and builds
 * requirementDescStr for locked skills. OnDown and OnUp drive the parent UIHeroThrone's preview
 * and let a click through only on a quick release.
 */
using System;
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.GameData;

public class UIHeroThrone_SkillItem : UIButton
{
    public eSpellId spellId;
    public int spellLevel;

    public UIUnitDeployedIcon icon;
    
    public exSprite iconBg;
    public exSprite iconBgInactive;
    
    public string requirementDescStr;
    public UITextMeshShadow requirementDesc;

    bool mEnabled = false;

    public bool isEnabled { get { return mEnabled; } }

    float lastClick;
    /// <summary>
    /// Seconds allowed between press and release for the release to count as a click.
    /// </summary>
    float clickTime = 0.5f;

    public override string debugName() { return "UIHeroThrone_SkillItem"; }

    public override bool OnDown(Vector2 pos)
    {
        lastClick = Time.time;
        UIMain.Instance.heroThrone.SetSelectedSkillInfo(spellId);
        return base.OnDown(pos);
    }

    public override bool OnUp(Vector2 pos, bool retainHit)
    {
        // Example: pressed at 10.0 s and released at 10.6 s gives 0.6, which is not under 0.5, so
        // base.OnUp gets retainHit false and no click fires.
        bool isWithinClickTime = Time.time - lastClick < clickTime;

        UIHeroThrone heroThrone = UIMain.Instance.heroThrone;
        heroThrone.SetSelectedSkillInfo(eSpellId.SPB_NULL);
        bool ret = base.OnUp(pos, isWithinClickTime && retainHit);
        // Once the preview is hidden, the current skill info is shown again.
        heroThrone.RefreshCurrentSkillInfo();

        return ret;
    }

    public void SetSkill(eSpellId skillId, eEntityAssetId heroId, int heroLevel)
    {
        spellId = skillId;

        // Set Spell Level
        spellLevel = HeroHelper.GetSkillLevel(skillId, heroId, heroLevel, GameData.Instance.data);

        // If Spell Level #0 is still unobtainable, set Disabled
        Localization Loc = GameData.Instance.data.Localization;

        // A computed level of 0 or less means the hero's current level does not unlock the skill
        // yet.
        mEnabled = spellLevel > 0;
        if(false == mEnabled)
        {
            requirementDesc.gameObject.SetActive(false);

            eEntityAssetId searchedHeroId = eEntityAssetId.CBS_NULL;
            // The level needed for skill level 1 goes into the requirement text together with the
            // localized hero name, which is looked up with the MSG_NAME_ prefix.
            int requireLv = HeroHelper.IsHeroSkill(skillId, 1, ref searchedHeroId, GameData.Instance.data);
            
            string heroName = Loc.Get("MSG_NAME_" + heroId.ToString());
            requirementDescStr = String.Format(Loc.Get(eLocalizationId.MSG_GEN_REQUIRED_HERO_LEVEL), requireLv, heroName);
            
            iconBg.gameObject.SetActive(false);
            iconBgInactive.gameObject.SetActive(true);
        }
        else
        {
            requirementDesc.gameObject.SetActive(false);

            icon.gameObject.SetActive(true);

            iconBg.gameObject.SetActive(true);
            iconBgInactive.gameObject.SetActive(false);
        }
        // The icon is set in both states, using the computed level.
        icon.SetSkill(skillId, 1, spellLevel);
    }
}
