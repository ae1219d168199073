/*
 * Guild info page that clones a UIGuild_Info template under itself on its first Show and reuses
 * the clone for later guild ids. Deactivating the page also deactivates the clone, then updates
 * the leaderboard position and refreshes the rankings window.
 */
using UnityEngine;

using TelreVo.Ninja;
using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Net;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UIViewGuild_Page: UIEntity
{
    public UIGuild_Info infoTemplate;
    UIGuild_Info info = null;
    
    public override string debugName()
    {
        return "UIViewGuild_Page";
    }

    public void HideActionList()
    {
        if (info == null)
            return;

        info.HideActionList();
    }

    public override void SetActive(bool b)
    {
        if (info != null)
        {
            info.SetActive(b);
        }

        base.SetActive(b);

        // The leaderboard and rankings updates run on every deactivation, including one made
        // before the clone exists.
        if (b == false)
        {
            GUIController.Instance.leaderboard.UpdatePosition(null);
            GUIController.Instance.RankingsWindow.Refresh();
        }
    }

    public void Show(string guildId)
    {
        // On the first call the clone does not exist yet, so this activation cannot reach it; the
        // clone is activated on its own below.
        SetActive(true);

        if (info == null)
        {
            GameObject infoObj = Object.Instantiate(infoTemplate.gameObject) as GameObject;
            float originY = infoObj.transform.position.y;
            infoObj.transform.parent = transform;
            // Placed the same way as in the my-guild panel, except that z stays at 0.
            infoObj.transform.localPosition = new Vector3(0f, originY, 0f);
            infoObj.SetActive(true);

            info = infoObj.GetComponent<UIGuild_Info>();
        }

        info.Show(guildId, false);
    }
}
