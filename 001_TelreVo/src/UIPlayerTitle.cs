/*
 * Title-selection window: Show opens the panel, scrolls it to the player's current title and shows
 * the unlocked count out of 27. Close clears the panel before hiding, and OnPlayerTitleSet
 * refreshes the selection only while the window is active.
 */
using UnityEngine;
using System;
using TelreVo;
using TelreVo.Ninja;
using TelreVo.Ninja.Game.Shared;
using Store.Model;

public class UIPlayerTitle : UIEntity
{
    public UIButton btnClose;
    public UITextMeshShadow unlockedCountText;
    public UIPlayerTitle_Panel panel;

    public override string debugName()
    {
        return "UIPlayerTitle";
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
        panel.Clear();
        SetActive(false);
    }

    public void Show()
    {
        SetActive(true);
        panel.Show();

        if (string.IsNullOrEmpty(Player.Instance.UserState.Summary.Title) == false)
        {
            // Enum.Parse throws if the stored title is not an ePlayerTitleId name.
            TelreVo.Ninja.Game.Shared.ePlayerTitleId ePlayerTitle =
                (ePlayerTitleId)Enum.Parse(typeof(ePlayerTitleId),
									Player.Instance.UserState.Summary.Title);

            // The index is clamped to 0..22, so a value of 30 focuses index 22.
            int idx = Mathf.Clamp((int)ePlayerTitle, 0, 22);
            panel.FocusToIndex(idx);
        }

        UIMain.Instance.UpdateInputGUIElements(null);

        var count = 0;
        if (Player.Instance.UserState.Dto.UnlockedTitles != null)
        {
            count = Player.Instance.UserState.Dto.UnlockedTitles.Count;
        }
        unlockedCountText.SetText(count.ToString() + " / " + 27.ToString());
    }

    public void OnPlayerTitleSet()
    {
        if (gameObject.activeSelf)
        {
            panel.RefreshSelection();
        }
    }

}
