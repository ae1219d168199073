/*
 * Builds and drives the row of troop cards on the training screen. LoadData creates one card per
 * trainable character the first time and only reactivates the cards after that. UpdateCharacter
 * passes the parent screen's capacity state on to every card. A card click goes through a
 * purchaser check and, once confirmed, trains one unit locally, queues a server command and
 * reports the start to the mission tracker.
 */
using System.Collections.Generic;

using TelreVo.Ninja.Game.Shared;

using UnityEngine;

public class UIBuildTroops_Panel : UIHBox
{
    private bool tutorialLock;

    public UIBuildTroops_Panel()
    {
        tutorialLock = false;
    }

    public override string debugName()
    {
        return "UIBuildTroops_Panel";
    }

    /// <summary>
    /// Filled once by LoadData, in the order of eEntityAssetIdEnums.Characters, with villager,
    /// fairy, melee-enemy NPC and hero ids skipped.
    /// </summary>
    public List<UIBuildTroops_Item> all_items = new List<UIBuildTroops_Item>();

    public void LoadData()
    {
        enableClipping = false;
        vScroll = false;
        hScroll = false;
        // loaded makes creation happen only once. Later calls just reactivate the existing cards.
        if (!loaded)
        {
            Clear();
            all_items.Clear();

            var characterData = GameData.Instance.data.CharacterData;

            foreach (var assetId in eEntityAssetIdEnums.Characters)
            {
                var charProperties = characterData.GetProperties(assetId);
                if (charProperties.type == eEntityTypeId.CTY_NPC_VILLAGER ||
                    charProperties.type == eEntityTypeId.CTY_NPC_FAIRY ||
                    charProperties.type == eEntityTypeId.CTY_NPC_ENEMY_MELEE ||
                    eEntityAssetIdEnums.IsHeroes(assetId))
                {
                    continue;
                }

                UIBuildTroops_Item item = Add(assetId);
                all_items.Add(item);
            }
            loaded = true;
        }
        else
        {
            foreach (var item in all_items)
            {
                item.SetActive(true);
            }
        }
    }

    public UIBuildTroops GetParentUI()
    {
        return transform.parent.gameObject.GetComponent<UIBuildTroops>();
    }

    /// <summary>
    /// Searches from the end and returns null when no card has the id.
    /// </summary>
    public UIBuildTroops_Item GetItemByAssetId(eEntityAssetId assetId)
    {
        for (var i = all_items.Count - 1; i >= 0; i--)
        {
            if (all_items[i].assetId == assetId)
            {
                return all_items[i];
            }
        }

        return null;
    }

    public void SetTutorialMode(bool tutorial)
    {
        for (var i = all_items.Count - 1; i >= 0; i--)
        {
            all_items[i].infoBtn.gameObject.SetActive(!tutorial);
        }
    }

    /// <summary>
    /// Creates a child object and names it after the asset id. The card is bound to the troop
    /// screen's current trainingShed, so that shed should already be set.
    /// </summary>
    public UIBuildTroops_Item Add(eEntityAssetId assetId)
    {
        GameObject obj = NewAppendItem();
        //For UIController to respond
        obj.SetActive(true);
        obj.transform.parent = this.transform;
        var item = obj.GetComponentInChildren<UIBuildTroops_Item>();
        var charName = assetId.ToString();
        item.SetText(charName);
        obj.name = "TroopsItem: " + charName;

        item.assetId = assetId;
        item.SetCharacter(assetId, UIMain.Instance.troops.trainingShed, this);

        return item;
    }

    public void UpdateCharacterCount(bool is_full)
    {
        foreach (var item in all_items)
        {
            item.UpdateCharacterCount(is_full);
        }
    }

    public void UpdateCharacter(bool is_full, bool is_inventory_full, int current_queue_count, int max_queue_count)
    {
        foreach (var item in all_items)
        {
            item.UpdateCharacter(is_full, is_inventory_full, current_queue_count, max_queue_count);
        }
    }

    public void SetTutorialLock()
    {
        tutorialLock = true;
    }

    /// <summary>
    /// Holds the clicked card across the asynchronous purchaser callback. OnTroopsClick_OK reads
    /// it.
    /// </summary>
    private UIBuildTroops_Item currentClickedItem;

    private bool loaded = false;

    /// <summary>
    /// Returns without effect when the tutorial lock is set, when the card is disabled, or when
    /// there is no requirement data. Otherwise it asks the purchaser to cover the requirement's
    /// payType and payAmt. Once SetTutorialLock has set the lock, nothing in this class clears it.
    /// </summary>
    public void OnTroopsClick(object sender)
    {
        if (tutorialLock)
            return;

        currentClickedItem = (UIBuildTroops_Item)sender;
        if (currentClickedItem == null)
        {
            return;
        }

        UIStatic.Instance.logger.LogError(currentClickedItem.requirementDescStr);
        if (false == currentClickedItem.isEnabled)
        {
            return;
        }

        var require = GameData.Instance.data.CharacterData.GetRequireProperties(currentClickedItem.assetId,
            currentClickedItem.characterLevel);
        if (require == null)
        {
            return;
        }

        UIMain.Instance.purchaser.Check(require.payType, require.payAmt, OnTroopsClick_OK);
    }

    /// <summary>
    /// Checks the card's enabled state again because it can change before the callback arrives. The
    /// server command is queued only when the local OnBuildTroops call succeeds.
    /// </summary>
    public void OnTroopsClick_OK(bool is_OK)
    {
        var ent = UIMain.Instance.troops.trainingShed;
        if (!is_OK || currentClickedItem == null || false == currentClickedItem.isEnabled)
            return;

        World world = World.Instance;
        long nowTick = world.Clock.Ticks;
        bool ret = ent.OnBuildTroops(nowTick, currentClickedItem.assetId, true);
        if (!ret)
            return;
        MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_MoveItem);
        var build_troop_com_dto = new TelreVo.Ninja.Game.ServiceModel.Dtos.TrainingShedBuildTroopCommandDto(ent.Dto.Id, currentClickedItem.assetId.ToString(),
            true);
        World.Instance.QueueCommand(build_troop_com_dto, nowTick);
        UIMain.Instance.mission.CharTrainStart(currentClickedItem.assetId);
    }
}
