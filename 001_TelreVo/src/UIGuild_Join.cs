/*
 * Requests the full guild list from the server and passes the results to a shared UIGuild_List,
 * which rebuilds its rows in its own Update. The response callback fills list.data under a lock on
 * that list, and UIGuild_List.Update takes the same lock while it drains the data.
 */
using UnityEngine;


using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Net;
using TelreVo.Ninja.GameData;

public class UIGuild_Join : UIPanel
{
    public UIGuild_List list;

    public override string debugName()
    {
        return "UIGuild_Join";
    }

    public override void OnShow()
    {
        UIMain.Instance.guild.HideAllPopup();
    }

    public void GetDataFromServer()
    {
        GuildList dto = new GuildList();

        lock (list.data)
        {
            // Setting the flag before the request makes the list clear its old rows on its next
            // Update.
            list.isDirty = true;
        }

        Connection.Instance.Server.GuildList(dto, OnGuildList);
    }

    void OnGuildList(Response response)
    {
        GuildListResponseDto guildListData = (GuildListResponseDto)(response.Object);
        
        lock (list.data)
        {
            list.isDirty = true;

            foreach (GuildSummary gaildSummaryData in guildListData.GuildList)
            {
                list.data.Add(gaildSummaryData);
            }
        }
    }
}
