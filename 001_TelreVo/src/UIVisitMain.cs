/*
 * Runs the UI for visiting a base: a single registered instance, a selected building and an info
 * button. SelectBuilding deselects the previous building, selects the new one and calls
 * OnSelectBuilding. OnSelectBuilding slides the info button down and decides whether it may come
 * back. Update then slides it up once it is inactive and allowed. Start localizes the fonts of the
 * enclosing BattleGUI hierarchy.
 */
using UnityEngine;

using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Net;

////////////////////////////////////////////////////////////////////////////////////
public class UIVisitMain : UIEntity
{
    //--------------------------------------------------------------------------
    public UIButton btnInfo;
    /// <summary>
    /// Set by OnSelectBuilding when the selected building is not deleted and can display info;
    /// Update reads it every frame.
    /// </summary>
    bool IsBtnInfoActivated = false;
    public UIInfo info;

    //--------------------------------------------------------------------------
    BuildingEntity mCurrentBuilding;
    public BuildingEntity CurrentBuilding { get { return mCurrentBuilding; } }
    
    /////////////////////////////////////////////////
    // create singleton instance
    static UIVisitMain _instance = null;
    public static UIVisitMain Instance { get { 	return _instance; } }
    /////////////////////////////////////////////////

    public override void Awake()
    {
        base.Awake();

        // The first instance to wake becomes Instance; later ones only log an error and are not
        // registered.
        if (_instance == null)
            _instance = this;
        else
            TelreVo.Ninja.Game.Shared.UniversalLogger.LogError("More than 1 instance of " + name);
    }

	//--------------------------------------------------------------------------
	public override void Start()
	{
		base.Start();
		
		Transform trBattleUI = transform;
		// Walks up the parents to the nearest object named BattleGUI; if none is found, the font
		// is left unchanged.
		while(trBattleUI != null && trBattleUI.name != "BattleGUI")
		{
			trBattleUI = trBattleUI.parent;
		}
		if(trBattleUI != null)
		{
			// The font is looked up by the current language's integer value in langFontMapping.
			Font font = GameData.Instance.langFontMapping[(int)GameData.Instance.data.Localization.Language];
			GameUtils.ChangeFont(font, trBattleUI.gameObject);
		}
		
		mCurrentBuilding = null;
		
		btnInfo.evClick += OnInfoClick;		
		// Both handlers run on every click, so the input GUI mode is refreshed after the info
		// panel opens.
		btnInfo.evClick += this.UpdateInputGUIElements;
	}
	
	//--------------------------------------------------------------------------------------------------------------------
	public void OnInfoClick(UIButton sender)
	{
        if (mCurrentBuilding == null)
		{
			return;	
		}
		
		info.previousPanel = null;
		info.backToInfoSelf = false;
		info.SetActive(true);
		info.isUpgradeInfo = false;
		// Level 0 means the building is not built yet, so only its asset id is passed and the
		// panel shows static data.
		if(mCurrentBuilding.Level == 0)
		{
			info.SetBuildingEntity(mCurrentBuilding.assetId, null);				// to be constructed
		}
		else
		{
			info.SetBuildingEntity(mCurrentBuilding.assetId, mCurrentBuilding);	// under or done construction
		}
		
	}
	
	//-----------------------------------------------------------------------------------------------------------------------
	public void OnSelectBuilding(BuildingEntity e)
	{
		// The button slides down whenever it is visible, even when the same building is selected
		// again.
		if (btnInfo.gameObject.activeSelf)
		{
			UIMove moveInfo = btnInfo.gameObject.GetComponent<UIMove>();
			if (moveInfo != null)
			{
				moveInfo.MoveDown();
			}
		}

		IsBtnInfoActivated = false;

		if (e == null)
		{
            return;
        }

        // A null selection returns with the flag cleared, so the button stays hidden.
        if (e.Dto.State != WorldEntityState.Deleted && e.CanDisplayInfo())
		{
			IsBtnInfoActivated = true;
        }
    }

    public void UpdateInputGUIElements(UIButton sender)
    {
	    InputManager.Instance.modeGUI.Refresh();
    }
    
    //---------------------------------------------------------------------------------------------------------------------
	private void UpdateActiveCommandButtons()
	{
		if (!IsBtnInfoActivated)
		{
            return;            
        }

        // Runs only while the button is inactive; once it is active again this check stops the
        // move from repeating every frame.
        if (btnInfo.gameObject.activeSelf)
		{
			return;
        }
		
		UIMove moveInfo = btnInfo.gameObject.GetComponent<UIMove>();
		if (moveInfo != null)
		{
			moveInfo.MoveUp();
			// Zeroing delayTime after MoveUp removes any wait before the slide.
			moveInfo.delayTime = 0;
		}
	}
	
	public void Update()
	{
		UpdateActiveCommandButtons();		
	}
	
    //--------------------------------------------------------------------------
    // handle selecting object (SelectedBuilding can be null)
    public void SelectBuilding(BuildingEntity e)
    {
	    // hide if selected, but not current
	    if (mCurrentBuilding != null && mCurrentBuilding != e)
	    {
		    // Only a different previous building is deselected; selecting the same building again
		    // skips OnDeselected but still calls OnSelected.
		    mCurrentBuilding.OnDeselected();
	    }
	    
	    mCurrentBuilding = null;
	    // Clearing first resets the button state even when e is null.
	    OnSelectBuilding(null);
	    
	    // make new one
	    if (e != null)
	    {
		    mCurrentBuilding = e;
		    mCurrentBuilding.OnSelected(false);
		    OnSelectBuilding(e);
	    }
    }
}//class UIVisitMain
