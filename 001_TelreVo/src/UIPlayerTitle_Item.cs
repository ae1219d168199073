/*
 * Renders one row of the player title list and lets the player equip that title. SetTitle reads
 * the title's properties, takes the unlocked state from the user state DTO and colours the name to
 * match. It fills the localized description according to the unlock requirement type and picks the
 * icon from an atlas by name, then calls RefreshSelection to paint the background.
 * RefreshSelection compares the row against the summary's current title. OnClicked queues a
 * set-title command, writes the new title into the local summary at once and asks the main UI to
 * redraw.
 */
using UnityEngine;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;

public class UIPlayerTitle_Item : UIButton
{
    public UITextMeshShadow  	nameText;
    public UITextMeshShadow  	descText;
    public exSpriteBorder       bg;
    public GameObject   		lockIcon;
    public exSprite             titleIcon;
    public exAtlas              titleIconAtals;

    #region Properties

    /// <summary>
    /// The title shown by this row; its ToString name is what gets compared with the summary Title
    /// and sent in the command.
    /// </summary>
    public ePlayerTitleId id { get; set; }
    /// <summary>
    /// Computed only in SetTitle. RefreshSelection, OnClicked and the panel's AddPanel read this
    /// cached value rather than checking the DTO again.
    /// </summary>
    public bool isUnlocked { get; set; }
    
    #endregion

    #region Interface	

    public override string debugName()
    {
        return "UIPlayerTitle_Item";
    }

    #endregion
    
    #region Public

    public void SetTitle( ePlayerTitleId id )
    {
		this.id = id;
		
		PlayerData playerData = GameData.Instance.data.PlayerData;
		TitleProperties titleProp = playerData.GetTitleProperties( id);
		Localization localize = GameData.Instance.data.Localization;	
				
		string titleName = id.ToString();	
		// Unlock state is looked up by the title's enum name against the user state DTO, not by
		// the numeric id.
		isUnlocked 	= PlayerDtoHelper.IsTitleUnlocked( titleName, Player.Instance.UserState.Dto );
		if (isUnlocked) {
			nameText.SetSkinColor(UITextMeshShadow.SkinColor.LighOrange);
		} else {
			nameText.SetSkinColor(UITextMeshShadow.SkinColor.Gray);	
		}
		nameText.SetText( localize.Get( titleProp.name ) );
		
		// The localized template is filled per requirement type. Slot {0} always gets an empty
		// string, {1} usually the required value and {2} a localized name. For example,
		// URT_TREELIFELV with unlockReqValue 5 puts "5" in {1} and the localized building name in
		// {2}. A type with no case keeps the template unformatted.
		string descStr  = localize.Get( titleProp.desc );
		switch ( titleProp.unlockReqType )
		{		
			case UnlockRequireType.URT_PLAYERRATING:
            {	
				descStr = string.Format( descStr, string.Empty, titleProp.unlockReqValue.ToString(), localize.Get(eLocalizationId.MSG_NAME_ITY_RATING));
				break;
			}
			case UnlockRequireType.URT_GLOBALRNK_ALL:
			case UnlockRequireType.URT_LOCALRNK_ALL:
			case UnlockRequireType.URT_FRESHRNK_ALL:
			case UnlockRequireType.URT_FRESHRNK_WK:
			{						
				descStr = string.Format( descStr, string.Empty, titleProp.unlockReqValue);
				break;
			}
			case UnlockRequireType.URT_TREELIFELV:
			{	
				descStr = string.Format( descStr, string.Empty, titleProp.unlockReqValue, localize.Get(eLocalizationId.MSG_NAME_BBS_TREE_OF_LIFE));
				break;
			}
			case UnlockRequireType.URT_RESEARCHLABLV:
			{				
				descStr = string.Format( descStr, string.Empty, titleProp.unlockReqValue, localize.Get(eLocalizationId.MSG_NAME_BBS_RESEARCH_LAB));
				break;
			}
			case UnlockRequireType.URT_SPELLFORGELV:
			{					
				descStr = string.Format( descStr, string.Empty, titleProp.unlockReqValue, localize.Get(eLocalizationId.MSG_NAME_BBS_SPELL_FORGE));
				break;
			}	
			case UnlockRequireType.URT_HEROPORTALLV:
			{					
				descStr = string.Format( descStr, string.Empty, titleProp.unlockReqValue, localize.Get(eLocalizationId.MSG_NAME_BBS_HERO_PORTAL));
				break;
			}	
			case UnlockRequireType.URT_GUILDFORTLV:
			{					
				descStr = string.Format( descStr, string.Empty, titleProp.unlockReqValue, localize.Get(eLocalizationId.MSG_NAME_BBS_GUILD_FORT));
				break;
			}	
			case UnlockRequireType.URT_FAIRYNESTCOUNT:
			{					
				descStr = string.Format( descStr, string.Empty, titleProp.unlockReqValue, localize.Get(eLocalizationId.MSG_NAME_BBS_FAIRYS_NEST));
				break;
			}	
			case UnlockRequireType.URT_GUARDIANCOUNT:
			{					
				descStr = string.Format( descStr, string.Empty, titleProp.unlockReqValue);
				break;
			}	
			case UnlockRequireType.URT_LANDMODETYPE:
			{			
				// The required value is cast to eMapModeId, and its enum name is appended to
				// "MSG_NAME_" to build the localization key for the mode name.
				descStr = string.Format( descStr, string.Empty, localize.Get("MSG_NAME_" + (eMapModeId)titleProp.unlockReqValue));
				break;
			}	
			case UnlockRequireType.URT_LANDMODE_NORMAL_TROPHYCOUNT:
			{	
				// The trophy-count cases pass four arguments: the count, the trophy label and the
				// localized land mode name in {3}.
				descStr = string.Format( descStr, string.Empty, titleProp.unlockReqValue, localize.Get(eLocalizationId.MSG_NAME_ITY_TROPHY_CONQUEST), localize.Get(eLocalizationId.MSG_NAME_LMT_NORMAL));
				break;
			}	
			case UnlockRequireType.URT_LANDMODE_HEROIC_TROPHYCOUNT:
			{	
				descStr = string.Format( descStr, string.Empty, titleProp.unlockReqValue, localize.Get(eLocalizationId.MSG_NAME_ITY_TROPHY_CONQUEST), localize.Get(eLocalizationId.MSG_NAME_LMT_HEROIC));
				break;
			}	
			case UnlockRequireType.URT_LANDMODE_LEGENDARY_TROPHYCOUNT:
			{	
				descStr = string.Format( descStr, string.Empty, titleProp.unlockReqValue, localize.Get(eLocalizationId.MSG_NAME_ITY_TROPHY_CONQUEST), localize.Get(eLocalizationId.MSG_NAME_LMT_LEGENDARY));
				break;
			}				
		}
		descText.SetText( descStr );
		
		// The icon frame is found by name in titleIconAtals, so iconName must match a sprite name
		// in that atlas.
		int index = titleIconAtals.GetIndexByName( titleProp.iconName );
		titleIcon.SetSprite( titleIconAtals, index, false);
		
        // This runs last because it needs both id and isUnlocked, which are set above.
        RefreshSelection();
    }
    
    /// <summary>
    /// Locked rows get a fixed tint and the lock icon. Unlocked rows get the highlight colour when
    /// they match the current summary title, and white otherwise. A null summary counts as no title
    /// equipped.
    /// </summary>
    public void RefreshSelection()
    {
    	string titleName = id.ToString();		
        if ( !isUnlocked )
        {
        	bg.color = new Color(0.902f, 0.875f, 0.824f, 1.0f);
        	lockIcon.SetActive(true);
        }
        else
        {
        	lockIcon.SetActive(false);			
			PlayerSummaryDto summary = Player.Instance.UserState.Summary;
			if ( summary != null && summary.Title == titleName)
			{
				bg.color = new Color(200f / 255f, 237f / 255f, 89f / 255f);
			}
			else
			{
				bg.color = Color.white;
			}
		}
    }
    
    #endregion

    #region UI Callback

    public void OnClicked( UIButton sender )
    {
    	// Locked titles and the title already equipped both return early, so no redundant command
    	// is queued.
    	if ( !isUnlocked )
			return;
		
		string titleName = id.ToString();
		
		if ( Player.Instance.UserState.Summary.Title == titleName )
			return;
		
		SetPlayerTitleCommandDto dto = new SetPlayerTitleCommandDto();
		dto.TitleName = titleName;
        // The command is stamped with the current world clock tick.
        World.Instance.QueueCommand(dto, World.Instance.Clock.Ticks );
        
        Localization localize = GameData.Instance.data.Localization;
        string msg = localize.Get(eLocalizationId.MSG_GEN_PLAYER_TITLE_SET_TXT);
        msg = string.Format(msg, localize.Get(id));
        UIStatic.Instance.logger.LogInfo(msg);
        
        // The local summary is updated without waiting for a reply, so the two UI calls below
        // already see the new title.
        Player.Instance.UserState.Summary.Title = titleName;
        UIMain.Instance.playerTitle.OnPlayerTitleSet();
        UIMain.Instance.UpdatePlayerName( Player.Instance.UserState.Summary );
    }

    #endregion
}
