/*
 * Shows one mission row in a scrolling mission list: its title, description, up to two rewards, a
 * completed state, an icon, and a button that takes the player to where the mission can be done.
 * SetData fills a pooled row from a PlayerMissionItem. It first undoes the previous layout shifts
 * through ResetExpand, then pushes the detail text and button down by the measured text height and
 * grows the background and collider to match. Each shift is recorded so the next SetData can
 * reverse it. OnDoItNow closes the mission window and reads typeParam1, and for some types
 * typeParam2 as a level, to focus a building, open a shop entry or open another screen.
 */
using UnityEngine;
using System.Collections;
using TelreVo;
using TelreVo.Ninja;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UIMission_Item : UIEntity
{
    public UITextMeshShadow textComplete;
    public UITextMeshShadow textReward;
    public UITextMeshShadow textCount;
    public UITextMeshShadow textTitle;
    public UITextMeshShadow textDetail;

    public UIResourceLabel rewards1;
    public UIResourceLabel rewards2;

    public exSpriteBorder spBg;
    public exSpriteBorder spDeco;
    public exSprite spIconBg;
    public UIEntityIcon iconPrefab;

    public UIUnitDeployedIcon deployedIcon1;
    public UIUnitDeployedIcon deployedIcon2;

    public exSprite spIcon;
    public UIButton btnDoItNow;
    public UIButton infoBtn;

    /// <summary>
    /// The 1-based position given to SetData; OnInfoClicked passes missionId - 1 back as a
    /// zero-based index.
    /// </summary>
    public int missionId
    {
        get;
        set;
    }

    /// <summary>
    /// Set by SetData and read by both button handlers, so a row must be filled before its buttons
    /// are used.
    /// </summary>
    public TelreVo.Ninja.Game.Shared.PlayerMissionItem data;

    /// <summary>
    /// The UIEntityIcon on the pooled icon object, assigned only when an asset icon is shown; the
    /// list panel reads it to apply its sepia effect.
    /// </summary>
    public UIEntityIcon entityIcon
    {
        get;
        set;
    }

    /// <summary>
    /// Static, so every row shares these two tables; the list panel fills them through
    /// StringWidthToDict and empties them in its Clear, and SetText receives them.
    /// </summary>
    public static System.Collections.Hashtable dictTextDetail = new System.Collections.Hashtable();
    public static System.Collections.Hashtable dictTextTitle = new System.Collections.Hashtable();
    /// <summary>
    /// One clone of iconPrefab per row, made by _Start and reparented under spIconBg whenever an
    /// asset icon is shown.
    /// </summary>
    private GameObject icon = null;
    /// <summary>
    /// The height last added by ExpandY; ResetExpand passes its negation to shrink the row back.
    /// </summary>
    private float _expandY;

    /// <summary>
    /// How far textDetail and btnDoItNow were moved down by the last SetData; ResetExpand moves
    /// them back up by these amounts and zeroes them.
    /// </summary>
    private float _textDetailOffY = 0f;
    private float _btnDoItNowOffY = 0f;

    /// <summary>
    /// True when the mission's reward is claimed; the list panel reads it after SetData to decide
    /// on the sepia effect.
    /// </summary>
    public bool isFinished
    {
        get;
        set;
    }

    public override string debugName()
    {
        return "UIMission_Item";
    }

    public override void Start()
    {

        base.Start();
        btnDoItNow.evClick += OnDoItNow;
        infoBtn.evClick += OnInfoClicked;
    }

    /// <summary>
    /// The null check means repeated calls on a reused row make only one clone, kept inactive until
    /// SetData shows it. This must run before SetData, which uses the clone without checking it.
    /// </summary>
    public void _Start()
    {
        if (icon == null)
        {
            icon = Instantiate(iconPrefab.gameObject) as GameObject;
            icon.SetActive(false);
        }
    }

    /// <summary>
    /// Moves the main camera to the building and selects it without a further prompt flag.
    /// </summary>
    private void FocusBuilding(BuildingEntity e)
    {
        World.Instance.MainCamera.LookAt(e);
        BuildStructure.ForceSelectEntity(e, false);
    }

    /// <summary>
    /// Picks one building of the asset. An exact level match wins at once; otherwise the last
    /// building whose level is above targetLv is used; otherwise the first in the list. For
    /// example, levels 1, 4, 3 with targetLv 2 give the level-3 building. Returns null without
    /// moving the camera when none exist.
    /// </summary>
    private BuildingEntity FocusBuilding(eEntityAssetId aid, int targetLv)
    {
        var buildings = World.Instance.FindEntitysByAssetId(aid);
        if (buildings.Count == 0)
        {
            return null;
        }

        var target = buildings[0];
        foreach (var e in buildings)
        {
            if (e.Level == targetLv)
            {
                target = e;
                break;
            }
            else if (e.Level > targetLv)
            {
                target = e;
            }
        }

        FocusBuilding(target);
        return target;
    }

    /// <summary>
    /// Opens the shop on the entry's category and scrolls to its menu item; returns quietly when
    /// the shop id has no entry.
    /// </summary>
    private void OpenShopUI(eShop_Id sid)
    {
        TelreVo.Ninja.Game.Shared.ShopData.ShopItem si = GameData.Instance.data.ShopData.FindById(sid);
        if (si == null)
        {
            return;
        }


        UIShop shop = UIMain.Instance.shop;
        shop.OpenCategory(si.category);

        UIShop_ShopPanel panel = shop.GetCurrentShopPanel();
        UIShop_ShopItem item = panel.GetMenuItemByShopId(sid);
        panel.FocusOnItem(item);
    }

    /// <summary>
    /// Same flow as the shop-id overload, but finds the entry by the asset id's enum name and the
    /// menu item by asset id.
    /// </summary>
    private void OpenShopUI(eEntityAssetId aid)
    {
        var si = GameData.Instance.data.ShopData.FindByItemId(aid.ToString());
        if (si == null)
        {
            return;
        }

        var shop = UIMain.Instance.shop;
        shop.OpenCategory(si.category);

        var panel = shop.GetCurrentShopPanel();
        var item = panel.GetMenuItemByAssetId(aid);
        panel.FocusOnItem(item);
    }

    public void OnInfoClicked(UIButton sender)
    {
        UIMain.Instance.OpenHelpPopup(data.name, data.chatMessage, data.hintMessage, data.hintresource, UIMain.Instance.mission, UIMain.Instance.mission.panel, missionId - 1);
    }

    /// <summary>
    /// Selection is cleared and the mission window closed before anything else, so types with no
    /// case, and cases that return early, simply close the window.
    /// </summary>
    public void OnDoItNow(UIButton sender)
    {
        UIMain.Instance.SelectBuilding(null);
        UIMain.Instance.mission.Close();

        switch (data.typeId)
        {
        // Prefers the first building that is ENHANCING and can be collected; if there is none, the
        // first building of the asset is focused.
        case PlayerMissionTypeId.PAT_BUILD_COLLECT_RESOURCE_STRUCTURE:
            eEntityAssetId assetType;
            bool ret = TelreVo.DrUtils.GetEnum<eEntityAssetId>(out assetType, data.typeParam1);
            if (ret == true)
            {
                var buildings = World.Instance.FindEntitysByAssetId(assetType);
                if (buildings.Count == 0)
                {
                    return;
                }

                var target = buildings[0];
                foreach (var e in buildings)
                {
                    if (e.Dto.State != WorldEntityState.ENHANCING)
                    {
                        continue;
                    }

                    if (e.IsCanCollect() == false)
                    {
                        continue;
                    }

                    target = e;
                    break;
                }

                World.Instance.MainCamera.LookAt(target);
                BuildStructure.ForceSelectEntity(target, false);
            }
            break;

        case PlayerMissionTypeId.PAT_BUILD_MAKE_STRUCTURE_START:
            eEntityAssetId eid1;

            bool succeed = TelreVo.DrUtils.GetEnum<eEntityAssetId>(out eid1, data.typeParam1);
            if (succeed == false)
            {
                return;
            }

            OpenShopUI(eid1);
            break;

        // Looks for a building whose construction can be finished now; an error message is shown
        // if none qualifies.
        case PlayerMissionTypeId.PAT_BUILD_ENHANCE_COMPLETE_NOW_USE:
            eEntityAssetId eid2;

            bool ret2 = TelreVo.DrUtils.GetEnum<eEntityAssetId>(out eid2, data.typeParam1);
            if (ret2 == false)
            {
                return;
            }

            // typeParam2 is parsed as a level and lowered by one, so a value of 3 looks for a
            // building now at level 2; int.Parse throws on text that isn't a number.
            int needLv = (int.Parse(data.typeParam2) - 1);

            var entits = World.Instance.FindEntitysByAssetId(eid2);
            if (entits.Count == 0)
            {
                return;
            }

            // 활성화 상태의 건설 중인 건물
            BuildingEntity targetEntity = null;

            // Only VALID buildings count. A building at exactly needLv stops the search; otherwise
            // the last one at or below needLv and under its max level is kept. With needLv 2 and
            // levels 3, 1, 2, the level-1 building is kept and then replaced by the level-2 match.
            foreach (var el in entits)
            {
                if (el.Dto.State != WorldEntityState.VALID)
                {
                    continue;
                }

                if (el.Dto.Level == needLv) //완료시켜야 할 건물(요구 레벨과 건물 레벨이 같다면)
                {
                    targetEntity = el;
                    break;
                }
                else if (needLv >= el.Dto.Level && el.Dto.Level < el.data.GetBuildingMaxLevel())
                {
                    targetEntity = el;
                }
            }

            if (targetEntity == null)
            {
                UIStatic.Instance.logger.LogError(eLocalizationId.MSG_GEN_MISSION_NO_COMPLETE_NOW_ERROR);
            }
            else
            {

                World.Instance.MainCamera.LookAt(targetEntity);
                BuildStructure.ForceSelectEntity(targetEntity, false);
            }
            break;

        case PlayerMissionTypeId.PAT_BUILD_ENHANCE_STRUCTURE_START:
            eEntityAssetId eid3;

            bool ret3 = TelreVo.DrUtils.GetEnum<eEntityAssetId>(out eid3, data.typeParam1);
            if (ret3 == false)
            {
                return;
            }

            // Same minus-one level rule as above, resolved through FocusBuilding's exact-or-higher
            // choice.
            int needLv3 = (int.Parse(data.typeParam2) - 1);
            FocusBuilding(eid3, needLv3);
            break;

        // A VALID building at level 0 is focused first. Otherwise the building count is compared
        // with the limit for the current TreeOfLife level; the shop opens only when another can
        // still be built.
        case PlayerMissionTypeId.PAT_BUILD_MAKE_COMPLETE_NOW_USE:
            eEntityAssetId eid4;

            bool ret4 = TelreVo.DrUtils.GetEnum<eEntityAssetId>(out eid4, data.typeParam1);
            if (ret4 == false)
            {
                return;
            }

            var entits4 = World.Instance.FindEntitysByAssetId(eid4);
            if (entits4.Count == 0)
            {
                return;
            }

            bool flgDone = false;

            // 활성화 상태의 건설 중인 건물
            foreach (var el in entits4)
            {
                if (el.Dto.State != WorldEntityState.VALID)
                {
                    continue;
                }

                if (el.Dto.Level == 0)
                {
                    World.Instance.MainCamera.LookAt(el);
                    BuildStructure.ForceSelectEntity(el, false);
                    flgDone = true;
                    break;
                }
            }

            if (!flgDone)
            {
                var w = World.Instance;
                int count = WorldDtoHelper.BuildingCount(w.Dto, eid4);
                int numLimit = GameData.Instance.data.BuildingTreeData.GetNumAvailable(w.TreeOfLife.Level, eid4);
                if (count >= numLimit)
                {
                    UIStatic.Instance.logger.LogError(eLocalizationId.MSG_GEN_MISSION_NO_COMPLETE_NOW_ERROR);
                }
                else
                {
                    OpenShopUI(eid4);
                }

            }

            break;

        case PlayerMissionTypeId.PAT_SHOP_ITEM_PURCHASE:
            eShop_Id shopId;

            bool ret5 = TelreVo.DrUtils.GetEnum<eShop_Id>(out shopId, data.typeParam1);
            if (ret5 == false)
            {
                return;
            }

            OpenShopUI(shopId);
            break;

        // Only the defense-base type has a destination, the barriers shop entry; other types only
        // close the window.
        case PlayerMissionTypeId.PAT_BUILD_MAKE_STRUCTURE_TYPE_COUNT:
           
            eEntityTypeId et;

            bool ret6 = TelreVo.DrUtils.GetEnum<eEntityTypeId>(out et, data.typeParam1);
            if (ret6 == false)
            {
                return;
            }

            if (et == eEntityTypeId.BTY_DEF_BASE)
            {
                OpenShopUI(eEntityAssetId.BBS_BARRIERS);
            }

            break;
        // Focuses the first camp whose state isn't VALID, or the first camp when all are VALID.
        case PlayerMissionTypeId.PAT_CHAR_TRAIN_START:
            eEntityAssetId cam;

            bool ret7 = TelreVo.DrUtils.GetEnum<eEntityAssetId>(out cam, data.typeParam1);
            if (ret7 == false)
            {
                return;
            }

            var camps = World.Instance.FindEntitysByAssetId(cam);
            if (camps.Count == 0)
            {
                return;
            }

            var mainCamp = camps[0];
            foreach (var c in camps)
            {
                if (c.Dto.State != WorldEntityState.VALID)
                {
                    mainCamp = c;
                    break;
                }
            }

            FocusBuilding(mainCamp);
            break;

        case PlayerMissionTypeId.PAT_BUILD_ENHANCE_STRUCTURE:
            eEntityAssetId eid5;

            bool ret8 = TelreVo.DrUtils.GetEnum<eEntityAssetId>(out eid5, data.typeParam1);
            if (ret8 == false)
            {
                return;
            }

            int needLv8 = (int.Parse(data.typeParam2) - 1);
            FocusBuilding(eid5, needLv8);
            break;

        // VALID camps are skipped. The first ENHANCING camp ends the search; without one, the last
        // non-VALID camp is used, and if all are VALID, the first camp.
        case PlayerMissionTypeId.PAT_CHAR_TRAIN_COMPLETE_NOW_USE:
            eEntityAssetId eid6;

            bool ret9 = TelreVo.DrUtils.GetEnum<eEntityAssetId>(out eid6, data.typeParam1);
            if (ret9 == false)
            {
                return;
            }

            var camps6 = World.Instance.FindEntitysByAssetId(eid6);

            if (camps6.Count == 0)
            {
                return;
            }

            var mainCamp6 = camps6[0];
            foreach (var c in camps6)
            {
                if (c.Dto.State == WorldEntityState.VALID)
                {
                    continue;
                }

                mainCamp6 = c;
                if (c.Dto.State == WorldEntityState.ENHANCING)
                {
                    mainCamp6 = c;
                    break;
                }
            }

            FocusBuilding(mainCamp6);

            break;

        case PlayerMissionTypeId.PAT_BUILD_REPAIR_STRUCTURE:

            eEntityAssetId eid7;

            bool ret10 = TelreVo.DrUtils.GetEnum<eEntityAssetId>(out eid7, data.typeParam1);
            if (ret10 == false)
            {
                return;
            }

            // A target level of 0 makes FocusBuilding prefer a level-0 building of this asset.
            FocusBuilding(eid7, 0);

            break;

        // Tries the pack's nodes in order and stops at the first whose RepopItem exists in the
        // world.
        case PlayerMissionTypeId.PAT_BUILD_REMOVE_STRUCTURE_REPOP:
            var repopPack = GameData.Instance.data.RepopPackData.GetById(data.typeParam1);
            if (repopPack == null)
            {
                return;
            }

            foreach (var node in repopPack.nodes)
            {
                var e = FocusBuilding(node.RepopItem, 0);
                if (e == null)
                {
                    continue;
                }

                return;
            }

            break;

        // Focuses the guild fort. If it is built (level above 0) and the player has a guild id,
        // the closed left panel is opened on page 1.
        case PlayerMissionTypeId.PAT_GUILD_DONATE_TROOPS_COUNT:
            var fort = FocusBuilding(eEntityAssetId.BBS_GUILD_FORT, 0);
            if (fort == null)
            {
                return;
            }

            if (fort.Dto.Level > 0)
            {
                PlayerState uState = Player.Instance.UserState;
                if (string.IsNullOrEmpty(uState.Summary.GuildId) == false)
                {
                    var lp = UIMain.Instance.leftPanel;
                    if (lp.isOpen == false)
                    {
                        lp.OnOpenClose(null);
                        lp.ShowPage(1);
                    }
                }
            }
            break;

        case PlayerMissionTypeId.PAT_GUILD_REQUEST_TROOPS:
            FocusBuilding(eEntityAssetId.BBS_GUILD_FORT, 0);
            break;

        case PlayerMissionTypeId.PAT_PVE_CAMPAIGN_CLEAR:
        case PlayerMissionTypeId.PAT_PVP_WIN_RAID_COUNT:
        case PlayerMissionTypeId.PAT_PVE_DAILY_ITEM_GET:
            // All three types open the attack screen.
            UIMain.Instance.OnAttackClick(null);
            break;
        }
    }

    /// <summary>
    /// Grows the collider by offY and moves its centre down by half, so the top edge stays put. The
    /// two border sprites grow by offY and the icon background moves down by half. With offY 40:
    /// centre.y -20, size.y +40, icon -20. A negative offY shrinks the row; with no BoxCollider
    /// nothing changes.
    /// </summary>
    public void ExpandY(float offY)
    {
        var bc = gameObject.GetComponent<BoxCollider>();
        if (bc == null)
        {
            return;
        }

        // Only the latest amount is kept, so calls must alternate with ResetExpand for the undo to
        // be exact.
        _expandY = offY;

        var center = bc.center;
        center.y -= offY / 2f;
        bc.center = center;

        var size = bc.size;
        size.y += offY;
        bc.size = size;

        spBg.height += offY;
        spDeco.height += offY;

        var v = spIconBg.gameObject.transform.position;
        var nv = new Vector3(v.x, v.y - (offY / 2f), v.z);
        spIconBg.gameObject.transform.position = nv;
    }

    public void ResetExpand()
    {
        if (_expandY != 0f)
        {
            // ExpandY overwrites _expandY with the negated value, so it must be zeroed afterwards.
            ExpandY(-_expandY);
            _expandY = 0f;
        }

        if (_textDetailOffY != 0f)
        {
            textDetail.Move(0f, _textDetailOffY);
            _textDetailOffY = 0f;
        }

        if (_btnDoItNowOffY != 0f)
        {
            btnDoItNow.Move(0f, _btnDoItNowOffY);
            _btnDoItNowOffY = 0f;
        }
    }

    public void SetData(TelreVo.Ninja.Game.Shared.PlayerMissionItem item, int i)
    {
        missionId = i;
        data = item;

        // A pooled row may still carry the previous mission's shifts, so they are undone before
        // measuring.
        ResetExpand();

        textTitle.SetText(item.name, 1000, dictTextTitle);

        // y adds up the height above the rewards: the title height first, then the detail text
        // height.
        float y = 0;

        y += textTitle.GetSize().y;

        // 미션 항목들
        textComplete.SetActive(false);
        textReward.SetActive(true);
        textDetail.SetActive(true);

        // The offset is recorded before the move so ResetExpand can reverse it exactly.
        _textDetailOffY = y;
        textDetail.Move(0f, -y);
        textDetail.SetText(item.desc, 950, dictTextDetail);
        y += textDetail.GetSize().y;

        // NULL hides both reward widgets; ITY_CHAR shows a character icon with the amount; any
        // other type shows a resource label with the amount cast to int. The second reward follows
        // the same rule.
        if (item.reward1Type == eItemTypeId.NULL)
        {
            rewards1.SetActive(false);
            deployedIcon1.SetActive(false);
        }
        else if (item.reward1Type == eItemTypeId.ITY_CHAR)
        {
            rewards1.SetActive(false);
            deployedIcon1.SetActive(true);
            deployedIcon1.SetChar(item.reward1Id, 0, item.reward1Level);
            deployedIcon1.count.SetText("" + item.reward1Amount);
        }
        else
        {
            deployedIcon1.SetActive(false);
            rewards1.SetActive(true);
            rewards1.Set(item.reward1Type, (int)item.reward1Amount, UIResourceLabel.State.s_Normal);
        }

        if (item.reward2Type == eItemTypeId.NULL)
        {
            rewards2.SetActive(false);
            deployedIcon2.SetActive(false);
        }
        else if (item.reward2Type == eItemTypeId.ITY_CHAR)
        {
            rewards2.SetActive(false);
            deployedIcon2.SetActive(true);
            deployedIcon2.SetChar(item.reward2Id, 0, item.reward2Level);
            deployedIcon2.count.SetText("" + item.reward2Amount);
        }
        else
        {
            deployedIcon2.SetActive(false);
            rewards2.SetActive(true);
            rewards2.Set(item.reward2Type, (int)item.reward2Amount, UIResourceLabel.State.s_Normal);
        }

        // The total is cut by a fixed 55 before use: title 30 plus detail 60 gives a 35 shift for
        // the button and the row.
        y -= 55f;

        _btnDoItNowOffY = y;
        btnDoItNow.Move(0f, -y);

        MissionDto m = Player.Instance.UserState.Dto.Mission;
        // A claimed mission shows only the title and the completed text; ResetExpand then returns
        // the detail text and button to their start positions, and the row is not expanded.
        isFinished = m.IsClaim(data.baseId.ToString());
        if (isFinished)
        {
            textComplete.SetActive(true);
            textReward.SetActive(false);
            textDetail.SetActive(false);
            rewards1.SetActive(false);
            rewards2.SetActive(false);
            deployedIcon1.SetActive(false);
            deployedIcon2.SetActive(false);
            btnDoItNow.SetActive(false);
            ResetExpand();
        }
        else
        {
            btnDoItNow.SetActive(true);
            ExpandY(y);

        }

        spIconBg.gameObject.SetActive(true);

        // Both icons are hidden first so a reused row doesn't keep the previous mission's icon.
        if (icon != null)
        {
            icon.gameObject.SetActive(false);
        }
        spIcon.gameObject.SetActive(false);

        // 현재 진행중인 미션에 따른 아이콘별 구분
        eEntityAssetId aid = eEntityAssetId.NULL;
        // Asset icons default to level 1 unless a case below changes it.
        int lv = 1;

        string spriteStr = string.Empty;
        exAtlas altas = UIMain.Instance.atlasGUI;
        float iconScale = 1f;
        switch (item.typeId)
        {
        case PlayerMissionTypeId.PAT_BUILD_MAKE_STRUCTURE_TYPE_COUNT:
            
            eEntityTypeId entityType;

            bool ret2 = TelreVo.DrUtils.GetEnum<eEntityTypeId>(out entityType, item.typeParam1);
            if (ret2 == true)
            {
                if(entityType == eEntityTypeId.BTY_DEF_BASE)
                {
                    aid = eEntityAssetId.BBS_BARRIERS;
                    iconScale = 2f;
                }
            }
            break;

        case PlayerMissionTypeId.PAT_BUILD_COLLECT_RESOURCE_STRUCTURE:

        case PlayerMissionTypeId.PAT_BUILD_MAKE_STRUCTURE_START:

        case PlayerMissionTypeId.PAT_BUILD_ENHANCE_STRUCTURE_START:

        case PlayerMissionTypeId.PAT_BUILD_ENHANCE_COMPLETE_NOW_USE:

        case PlayerMissionTypeId.PAT_BUILD_MAKE_COMPLETE_NOW_USE:

        case PlayerMissionTypeId.PAT_CHAR_TRAIN_START:

        case PlayerMissionTypeId.PAT_CHAR_TRAIN_COMPLETE_NOW_USE:

        case PlayerMissionTypeId.PAT_BUILD_ENHANCE_STRUCTURE:
            // The GetEnum result is not checked here; only the aid it leaves decides whether an
            // asset icon is shown.
            TelreVo.DrUtils.GetEnum<eEntityAssetId>(out aid, item.typeParam1);
            break;

        case PlayerMissionTypeId.PAT_GUILD_REQUEST_TROOPS:
        case PlayerMissionTypeId.PAT_GUILD_DONATE_TROOPS_COUNT:
            aid = eEntityAssetId.BBS_GUILD_FORT;
            break;

        case PlayerMissionTypeId.PAT_BUILD_REPAIR_STRUCTURE: // 어느건물이든 레벨 0은 파손 빌딩 이므로 오지선다형.
            TelreVo.DrUtils.GetEnum<eEntityAssetId>(out aid, item.typeParam1);
            lv = 0;
            break;

        case PlayerMissionTypeId.PAT_PVE_DAILY_ITEM_GET:
            spriteStr = "Icon_Crystal";
            break;

        case PlayerMissionTypeId.PAT_BUILD_REMOVE_STRUCTURE_REPOP:
            spriteStr = "Command_Remove";
            break;

        case PlayerMissionTypeId.PAT_PVE_CAMPAIGN_CLEAR:
        case PlayerMissionTypeId.PAT_PVP_WIN_RAID_COUNT:
            spriteStr = "MainScreen_BigButton_RaidIcon";
            iconScale = 0.7f;
            break;

        case PlayerMissionTypeId.PAT_SHOP_ITEM_PURCHASE:
            eShop_Id shopId;

            TelreVo.DrUtils.GetEnum<eShop_Id>(out shopId, item.typeParam1);
            if (shopId == eShop_Id.SHP_ESSENCE_100_PERCENT)
            {
                altas = UIMain.Instance.atlasShop;
                spriteStr = "Menu_Shop_ESSENCE100PERCENT";
            }

            break;
        }

        // A named sprite wins over an asset icon; the asset icon is used only when no sprite name
        // was chosen.
        bool flgLoadedSprite = false;

        if (string.IsNullOrEmpty(spriteStr) == false)
        {
            spIcon.name = "Mission_spIcon_" + i;
            spIcon.transform.parent = spIconBg.transform;
            spIcon.transform.position = Vector3.zero;
            spIcon.transform.localPosition = new Vector3(0, 0, -1);
            spIcon.gameObject.SetActive(true);
            
            spIcon.scale = new Vector2(iconScale, iconScale);

            // A name missing from the atlas gives a negative index and SetSprite is skipped, but
            // the sprite object is still shown and counts as loaded.
            int iconIdx = altas.GetIndexByName(spriteStr);
            if (iconIdx >= 0)
            {
                spIcon.SetSprite(altas, iconIdx, false);
            }
            
            flgLoadedSprite = true;
        }

        if(flgLoadedSprite == false)
        {
            // This asset always shows its level-5 icon, whatever lv the mission case set.
            if (aid == eEntityAssetId.BBS_ESSENCE_STORAGE)
            {
                lv = 5;
            }
            
            if (aid != eEntityAssetId.NULL)
            {
                // Uses the clone from _Start, so _Start must have run on this row.
                icon.transform.parent = spIconBg.transform;
                icon.name = "Mission_AssetIcon_" + i;
                icon.transform.position = Vector3.zero;
                icon.transform.localPosition = new Vector3(0, 0, -1);
                icon.gameObject.SetActive(true);
                entityIcon = icon.GetComponent<UIEntityIcon>();
                entityIcon.SetScale(new Vector2(iconScale, iconScale));
                entityIcon.SetIcon(aid, lv);
            }
        }
    }
}
