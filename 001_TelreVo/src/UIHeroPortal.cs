/*
 * Full-screen hero portal. Show turns on the UI modal lock, deactivates the main UI object,
 * activates this screen and has the hero panel load its data. Close undoes the lock and the
 * visibility changes. Start wires the back button to Close and sets the localized title.
 */
using TelreVo.Ninja;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;
using UnityEngine;

public class UIHeroPortal : UIEntity
{
    public UIHeroPortal_HeroPanel heroPanel;
    public UIHeroPortal_RelicPanel relicPanel;

    public UIButton backButton;

    public UITextMeshShadow title;

    public HeroPortal heroPortalEntity;

    public override string debugName()
    {
        return "UIHeroPortal";
    }

    public override void Start()
    {
        base.Start();

        backButton.evClick += OnBackClick;

        Localization localization = GameData.Instance.data.Localization;

        title.SetText(localization.Get(eLocalizationId.MSG_GEN_POPUP_PORTAL_SUMMON_TITLE));
    }

    public void Show()
    {
        InputManager.Instance.SetUIModalLock(true);

        // The main UI object is deactivated as a whole while the portal is open.
        UIMain.Instance.gameObject.SetActive(false);
        SetActive(true);

        heroPanel.LoadData();
    }

    public void Close()
    {
        InputManager.Instance.SetUIModalLock(false);

        UIMain.Instance.gameObject.SetActive(true);
        SetActive(false);
    }

    public void OnBackClick(UIButton sender)
    {
        Close();
    }
}
