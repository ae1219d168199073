/*
 * Modal page for viewing a guild by id. ShowGuild turns on the UI modal lock, activates this page,
 * switches to page 0 and passes the id to infoPage. Close hides the info page's action list and
 * the page, then releases the lock and hides itself.
 */
using UnityEngine;


using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UIViewGuild : UIPage
{
    public UIButton btnClose;

    public UIViewGuild_Page infoPage;

    public override string debugName()
    {
        return "UIViewGuild";
    }

    public void Refersh()
    {
       
    }

    public void ShowGuild(string guildId)
    {
        InputManager.Instance.SetUIModalLock(true);

        SetActive(true);

        ShowPage(0);
        infoPage.Show(guildId);
    }

    public override void Start() 
    {
        base.Start();

        btnClose.evClick += OnClose;
    }

    public void OnClose(UIButton sender) 
    {
        Close();
    }

    public void Close()
    {
        // The action list is hidden before the page is deactivated.
        infoPage.HideActionList();
        infoPage.SetActive(false);

        InputManager.Instance.SetUIModalLock(false);
        SetActive(false);
    }
}
