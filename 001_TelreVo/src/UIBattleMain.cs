/*
 * Owns the resource counters of the battle screen and switches it into result, replay or visit
 * presentation. Awake registers the first instance as the static Instance, which UIBattleLoot uses
 * to push loot values. Start localizes fonts and caches the max label text that every counter
 * refresh puts before its number. Refresh picks visit mode, which shows the player's own stock
 * against inventory caps, or battle mode, which refreshes the inventory panel.
 */
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

public class UIBattleMain : UIEntity
{
    // setup
    public UITextMeshShadow textGoldMax; 
    public UITextMeshShadow textEssenceMax; 
    public UITextMeshShadow textRainbowEssenceMax; 

    // reference
    public UITextMeshShadow textGold; 
    public UITextMeshShadow textEssence; 
    public UITextMeshShadow textRainbowEssence; 
    public UIButton visitReturnBtn;

    public UIButton replaySpeedBtn;

    public UIBattleResult battleResult;
    public UIReplayResult replayResult;
    public GameObject battleLootGroup;
    public GameObject battleInventoryGroup;
    public UIBattleInventory inventory;
    public Shader clippingFontShader;
    public Shader clippingShader;

    InventoryMax userStateInvMax;
    public UIPurchaser purchaser = null;

    private static UIBattleMain _instance = null;
    public static UIBattleMain Instance
    {
        get { return _instance; }
    }
    public bool visitMode;
    public bool replayMode;
    public string maxStr;
    override public void Awake()
    {
        base.Awake();
        // A second instance only logs an error; Instance keeps pointing at the first.
        if(_instance == null)
        {
            _instance = this;
        }
        else
        {
            UniversalLogger.LogError("More than 1 instance of " + name);
        }
    }
    
    override public void Start()
    {
        base.Start();

        // Walks up the parents to the object named BattleGUI and applies the current language's
        // font to that whole subtree; if no ancestor has that name, fonts are left unchanged.
        Transform parent = transform;
        while (parent != null)
        {
            if (parent.name == "BattleGUI")
                break;
            parent = parent.parent;
        }
        if (parent != null)
        {
            Font fontTemp = GameData.Instance.langFontMapping[(int)GameData.Instance.data.Localization.Language];
            GameUtils.ChangeFont(fontTemp, parent.gameObject);
        }

        userStateInvMax = Player.Instance.UserState.InventoryMax;

        if (visitReturnBtn != null)
        {
            visitReturnBtn.evClick += OnVisitReturn;
        }

        // Cached here so the refresh methods can put it before max values without another
        // localization lookup.
        maxStr = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_CONTAINER_MAX);        
    }

    public void Refresh()
    {
        if (visitMode)
        {
            RefreshVisitMode();
        }
        else
        {
            RefreshBattleMode();
        }
    }

    private void RefreshBattleMode()
    {
        var world = Player.Instance.UserState.Dto;        
        userStateInvMax = Player.Instance.UserState.InventoryMax;

        if ( inventory.gameObject.activeSelf )
            inventory.Refresh();
    }
    /// <summary>
    /// The counter shows what is still left to take: max 1000 and amt 300 shows 700, beside the max
    /// label.
    /// </summary>
    public void RefreshGoldText(int amt, int max)
    {        
        textGold.SetText((max - amt).ToString());
        textGoldMax.SetText(maxStr + " " + max);
    }

    public void RefreshEssenceText(int amt, int max)
    {        
        textEssence.SetText((max - amt).ToString());
        textEssenceMax.SetText(maxStr + " " + max); 
    }

    public void RefreshRainbowEssenceText(int amt, int max)
    {        
        textRainbowEssence.SetText((max - amt).ToString());
        textRainbowEssenceMax.SetText(maxStr + " " + max);
    }

    /// <summary>
    /// Visit mode shows the player's own inventory amounts, each with its cap from InventoryMax.
    /// </summary>
    private void RefreshVisitMode()
    {
        PlayerDto player = Player.Instance.UserState.Dto;
        InventoryDto inv = player.Inventory;
        userStateInvMax = Player.Instance.UserState.InventoryMax;

        textGold.SetText((inv.GoldDust).ToString());
        textGoldMax.SetText(maxStr + " " + userStateInvMax.GoldDustMax);
       
        textEssence.SetText((inv.Essence).ToString());
        textEssenceMax.SetText(maxStr + " " + userStateInvMax.EssenceMax);
       
        textRainbowEssence.SetText((inv.RainbowEssence).ToString());
        textRainbowEssenceMax.SetText(maxStr + " " + userStateInvMax.RainbowEssenceMax);
    }

    /// <summary>
    /// Hides loot, inventory and max labels before handing off to battleResult, and deactivates any
    /// tutorial so it cannot cover the result.
    /// </summary>
    public void SetBattleResultMode(BattleResult result, List<TelreVo.Ninja.Game.Shared.RewardPackItem> rewards)
    {      
        battleLootGroup.SetActive(false);
        battleInventoryGroup.SetActive(false);
        textGoldMax.gameObject.SetActive(false);
        textEssenceMax.gameObject.SetActive(false);
        textRainbowEssenceMax.gameObject.SetActive(false);

        battleResult.Show(result, rewards);

        if ( TutorialController.Instance != null )
            TutorialController.Instance.gameObject.SetActive(false);
    }  

    public void SetReplayResultMode(BattleResult result) 
    {
        battleLootGroup.SetActive(false);
        battleInventoryGroup.SetActive(false);
        replaySpeedBtn.SetActive(false);
        textGoldMax.gameObject.SetActive(false);
        textEssenceMax.gameObject.SetActive(false);
        textRainbowEssenceMax.gameObject.SetActive(false);

        replayResult.Show(result);

        if ( TutorialController.Instance != null )
            TutorialController.Instance.gameObject.SetActive(false);
    }      

    public void EnableInventory(bool enable)
    {
        inventory.SetActive(enable);
        if ( enable )
            inventory.Refresh();        
    }
 
    /// <summary>
    /// Locks the inventory and shows the speed button; OnReplaySpeed is added to its click event on
    /// each call.
    /// </summary>
    public void SetReplayMode()
    {        
        inventory.replaylock = true;
        replaySpeedBtn.SetActive(true);
        replaySpeedBtn.evClick += OnReplaySpeed;
    }

    private void OnVisitReturn(object sender)
    {
        GameStateManager.Instance.LoadVisitMapTransition(string.Empty, true);
    }

    private void OnReplaySpeed(object sender)
    {
        BattleGameState battleGS = (BattleGameState)GameStateManager.Instance.CurrentGameState;
        if (battleGS == null)
            return;
        // Cycles the multiplier: 2 goes back to 1 and anything else steps up by one, so 1 gives 2.
        // The direct cast lets a null current state through to the early return.
        int speed = (battleGS.ReplayMultiplier == 2) ? 1 : battleGS.ReplayMultiplier + 1;
        battleGS.SetReplayMultiplier(speed);
        replaySpeedBtn.SetText(speed.ToString() + "x" );
    }
}
