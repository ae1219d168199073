/*
 * Panel for the player's own guild. On its first show it clones a UIGuild_Info template, then asks
 * the clone to display the guild id from the player's state summary. The other methods forward to
 * that clone and do nothing before it exists.
 */
using UnityEngine;

using TelreVo.Ninja;
using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Net;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UIGuild_MyGuild : UIPanel
{
    public UIGuild_Info infoTemplate;
    UIGuild_Info info = null;
    
    public override string debugName()
    {
        return "UIGuild_MyGuild";
    }

    public void HideActionList()
    {
        if (info == null)
            return;

        info.HideActionList();
    }

    public void Refersh()
    {
        if (info == null)
            return;

        info.Refersh();
    }
    public void ShowInfo(bool b)
    {
        if (info == null)
            return;
        info.SetActive(b);
    }

    /// <summary>
    /// Sets the clone's own active state as well as this panel's, but only once the clone exists.
    /// </summary>
    public override void SetActive(bool b)
    {
        if (info != null)
        {
            info.SetActive(b);
        }

        base.SetActive(b);
    }

    public override void OnShow()
    {
        UIMain.Instance.guild.HideAllPopup();

        if (info == null)
        {
            GameObject infoObj = Object.Instantiate(infoTemplate.gameObject) as GameObject;
            // The template's world Y becomes the clone's local Y under this panel, with z pulled
            // forward to -1.
            float originY = infoObj.transform.position.y;
            infoObj.transform.parent = transform;
            infoObj.transform.localPosition = new Vector3(0f, originY, -1f);
            infoObj.SetActive(true);

            info = infoObj.GetComponent<UIGuild_Info>();
        }
        
        // ShowInfo re-activates the clone on every show, not only after it is created.
        ShowInfo(true);

        PlayerState me = Player.Instance.UserState;

        // Uses the guild id from the player's state summary.
        info.Show(me.Summary.GuildId, false);
    }
}
