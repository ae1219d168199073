/*
 * Runs the scrolling list of mission rows. Show first briefly enables the template row to measure
 * each mission's localized title and description into the shared width tables. It then finds the
 * first unclaimed mission and lets the base list build rows through CreateItem. Last, it scrolls
 * to focusIndex when set, else to that first mission. AddPanel applies a sepia effect to claimed
 * rows, and Clear empties the width tables along with the list.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Ninja;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UIMission_Panel : UIVListDynamic
{
    /////////////////////////////////////// 완료 되지 않은 가장 첫 미션으로 포커스 하기...
    private int firstMisstionIdx = -1;

    /// <summary>
    /// When zero or more, Show scrolls here instead of to the first unclaimed mission.
    /// </summary>
    public int focusIndex = -1;

    public override string debugName()
    {
        return "UIMission_Panel";
    }

    public override int NumbersOfItem()
    {
        // Matches the fixed 27 used by the loops in GetFirstMission and Show.
        return 27;
    }

    public override void Clear()
    {
        UIMission_Item.dictTextDetail.Clear();
        UIMission_Item.dictTextTitle.Clear();

        base.Clear();
    }

    /// <summary>
    /// Gives the row a 1-based number, calls _Start before SetData because SetData uses the icon
    /// clone, and highlights the first unclaimed mission. Returns null when the mission data or the
    /// row component is missing.
    /// </summary>
    public override UIEntity CreateItem(int idx)
    {
        TelreVo.Ninja.Game.Shared.PlayerMissionData l2d = GameData.Instance.data.PlayerMissionData;
        var d = l2d.data[idx];

        if (d == null)
        {
            return null;
        }

        GameObject itemGO = GetItemFromPool();
        int count = idx + 1;

        itemGO.name = "UIMission_Item_" + count;
        itemGO.SetActive(true);
        itemGO.transform.parent = transform;

        UIMission_Item uiItem = itemGO.GetComponent<UIMission_Item>();
        if (uiItem == null)
        {
            return null;
        }

        uiItem._Start();
        uiItem.SetData(d, count);

        // 첫 실행 가능한 미션을 강조함
        if(idx == firstMisstionIdx)
        {
            uiItem.textCount.SetSkinColor(UITextMeshShadow.SkinColor.Yellow);
        }
        else
        {
            uiItem.textCount.SetSkinColor(UITextMeshShadow.SkinColor.White);
        }

        var localization = GameData.Instance.data.Localization;
        string missionStr = localization.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_MISSION_NUMBER);
        uiItem.textCount.SetText(string.Format(missionStr, count));

        return uiItem;
    }

    public override void AddPanel(GameObject obj, bool add_all_children)
    {

        base.AddPanel(obj, add_all_children);

        UIMission_Item uiItem = obj.GetComponent<UIMission_Item>();
        if (uiItem == null)
        {
            return;
        }

        // isFinished was set by SetData during CreateItem, so claimed rows get the sepia effect on
        // their backgrounds and whichever icon exists.
        if (uiItem.isFinished == true)
        {
            UIMain.Instance.SetSepiaToneClipping(this.gameObject, uiItem.spBg.gameObject);
            UIMain.Instance.SetSepiaToneClipping(this.gameObject, uiItem.spDeco.gameObject);
            UIMain.Instance.SetSepiaToneClipping(this.gameObject, uiItem.spIconBg.gameObject);

            if (uiItem.entityIcon != null)
            {
                uiItem.entityIcon.SetSepiaToneClipping(this.gameObject);
            }

            if (uiItem.spIcon != null)
            {
                UIMain.Instance.SetSepiaToneClipping(this.gameObject, uiItem.spIcon.gameObject);
            }
        }
    }

    /// <summary>
    /// Scans missions in order and keeps the index of the first one whose baseId isn't claimed;
    /// null entries are skipped.
    /// </summary>
    public void GetFirstMission()
    {
        // 완료 되지 않은 첫 미션 으로 포커스.

        MissionDto m = Player.Instance.UserState.Dto.Mission;

        // 첫 미션을 찾음
        TelreVo.Ninja.Game.Shared.PlayerMissionData l2d = GameData.Instance.data.PlayerMissionData;

        for (int i = 0; i < 27; i++)
        {
            var d = l2d.data[i];
            if (d == null)
            {
                continue;
            }
            bool ret = m.IsClaim(d.baseId.ToString());
            if (ret)
            {
                continue;
            }

            firstMisstionIdx = i;
            return;
        }
    }

    public override void Show()
    {
        SetActive(true);

        TelreVo.Ninja.GameData.Localization localization = GameData.Instance.data.Localization;
        UIMission_Item item = itemObject.GetComponent<UIMission_Item> ();
        if(item != null)
        {
            item.gameObject.SetActive(true);

            // Fonts are switched before measuring so the stored widths match the font the rows
            // will draw with.
            item.textDetail.ChangeFont();
            item.textTitle.ChangeFont();
            
            TelreVo.Ninja.Game.Shared.PlayerMissionData l2d = GameData.Instance.data.PlayerMissionData;
            
            for (int i = 0; i < 27; i++)
            {
                var d = l2d.data[i];
                if (d == null)
                {
                    continue;
                }

                item.textDetail.StringWidthToDict(UIMission_Item.dictTextDetail, 
                                                localization.Get(d.desc));

                item.textTitle.StringWidthToDict(UIMission_Item.dictTextTitle, 
                                                localization.Get(d.name));
            }

            item.gameObject.SetActive(false);
        }

        // Runs before base.Show so CreateItem already knows which row to highlight.
        GetFirstMission();

        base.Show();

        if (focusIndex < 0)
        {
            FocusToIndex(firstMisstionIdx);
        }
        else
        {
            FocusToIndex(focusIndex);
        }
	}
}
