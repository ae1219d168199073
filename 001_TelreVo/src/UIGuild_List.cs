/*
 * Vertical list of guild rows that other panels fill by adding GuildSummary entries to data and
 * setting isDirty. Update does nothing until isDirty is set. It then clears the existing rows,
 * drains data in order into new row objects and refreshes the input elements.
 */
using UnityEngine;
using System.Collections.Generic;


using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UIGuild_List : UIVBox
{
    public List<GuildSummary> data = new List<GuildSummary>();

    /// <summary>
    /// Alternating background flag for rows. It is reset at each rebuild, so the first row of every
    /// batch gets colour index 0.
    /// </summary>
    bool alt = true;   

    private UIGuild_List()
    {
        isDirty = false;    
    }

    public override string debugName()
    {
        return "UIGuild_List";
    }

    public bool isDirty
    {
        get;
        set;
    }

    private void OnEnable()
    {
        if (UIMain.Instance != null)
            UIMain.Instance.UpdateInputGUIElements(null);
    }

    public void Update()
    {
        if (isDirty == false) return;

        Clear();
        isDirty = false;
        RefreshViewSize();

        lock (data)
        {
            if (data.Count > 0)
            {
                alt = true;

                // Each entry is removed after it is appended, so data is empty afterwards and only
                // later additions appear on the next rebuild.
                while (data.Count > 0)
                {
                    GuildSummary item = data[0];

                    AddAppend(item);
                    data.Remove(item);             
                }

                UIMain.Instance.UpdateInputGUIElements(null);
            }
        }
    }

    public void AddAppend(GuildSummary summary)
    {
        GameObject obj = NewAppendItem();

        obj.SetActive(true);
        obj.transform.parent = transform;
        obj.name = itemObject.name + "_" + summary.Info.Name ;

        UIGuild_ListItem item = obj.GetComponent<UIGuild_ListItem>();

        if (item != null)
        {
            item.SetSummary(summary, alt);
            alt = !alt;
        }

    }
}
