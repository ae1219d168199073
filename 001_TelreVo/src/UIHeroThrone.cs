/*
 * Hero throne view that shows the hero's current skill, previews a pressed skill and locks other
 * UI input while it is open. Show and Close set and release the modal lock as a pair, and Close
 * also re-enables UIMain. OnBackClick closes the view and reopens the building info for
 * heroThroneEntity.
 */
using System;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game;

public class UIHeroThrone : UIEntity
{
    public UIHeroThrone_SkillPanel skillPanel;
    public UIButton backButton;
    public UIInfo currentSkillInfo;
    public UIInfo selectedSkillInfo;
    public UIButton previousButton;

    public HeroThrone heroThroneEntity { get; set; }

    public override string debugName() { return "UIHeroThrone"; }

    public override void Start()
    {
        base.Start();
        backButton.evClick += new UIButton.ButtonEventHandler(OnCloseClick);
        previousButton.evClick += new UIButton.ButtonEventHandler(OnBackClick);
    }

    public void RefreshCurrentSkillInfo()
    {
        if(heroThroneEntity != null)
        {
            // The hero's spell is stored as a string and converted with Enum.Parse, which throws
            // if the string is not an eSpellId member name.
            SetSpellInfo(currentSkillInfo, (eSpellId)Enum.Parse(typeof(eSpellId), heroThroneEntity.hero.SpellId));
        }
    }

    public void SetSelectedSkillInfo(eSpellId cur_spell_id)
    {
        // SPB_NULL hides the preview; UIHeroThrone_SkillItem passes it when the button is
        // released.
        if(cur_spell_id != eSpellId.SPB_NULL)
        {
            selectedSkillInfo.gameObject.SetActive(true);
            SetSpellInfo(selectedSkillInfo, cur_spell_id);
        }
        else
        {
            selectedSkillInfo.gameObject.SetActive(false);
        }
    }

    protected void SetSpellInfo(UIInfo skillInfo, eSpellId cur_spell_id)
    {
        // Both flags are set before SetSpell fills the panel.
        skillInfo.isUpgradeInfo = false;
        skillInfo.isAutoAdjustPositionY = false;
        skillInfo.SetSpell(cur_spell_id);
    }

    public void Show()
    {
        InputManager.Instance.SetUIModalLock(true);
        SetActive(true);
    }

    public void Close()
    {
        SetActive(false);

        UIMain.Instance.gameObject.SetActive(true);
        InputManager.Instance.SetUIModalLock(false);
    }

    public void OnCloseClick(UIButton sender)
    {
        Close();
    }

    public void OnBackClick(UIButton sender)
    {
        // Closing first releases the modal lock and re-enables UIMain, before the info view opens.
        Close();
        
        if(heroThroneEntity != null)
        {
            UIMain.Instance.OpenInfo();
            UIMain.Instance.info.isUpgradeInfo = false;

            UIMain.Instance.info.SetBuildingEntity(heroThroneEntity.assetId, heroThroneEntity);
        }
    }
}
