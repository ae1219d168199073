/*
 * Shows a resource amount with its icon, text colour and optional button border, all chosen from
 * the resource type and a State. Set_ByCheckInv picks the state from the player's inventory, using
 * the not-enough state when they cannot pay. The other overloads pass a state straight to the
 * string Set, which does all the drawing. Unknown types hide the whole label.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UIResourceLabel : UIEntity
{
    public UITextMeshShadow label;
	public exSprite icon;
	public exAtlas atlasGUI;

    public exGUIBorder normalBorder;
    public exGUIBorder disableBorder;

    /// <summary>
    /// Filled in Start from this object's exSpriteBorder; when that component is absent, or before
    /// Start has run, Set leaves the border alone.
    /// </summary>
    private exSpriteBorder spriteBorderCache;

    public enum State
    {
        s_Null,
        s_Normal,
        s_NotEnoughtResource,
        s_Disable,
        /// <summary>
        /// Normal and Dimmed are other names for the same values, so cases on s_Normal and
        /// s_NotEnoughtResource also match them.
        /// </summary>
        Normal = s_Normal,
        Dimmed = s_NotEnoughtResource,
    }
	
	public override string debugName ()
	{
		return "UIResourceLabel";
	}

    public override void Start()
    {
        base.Start();
        spriteBorderCache = GetComponent<exSpriteBorder>();
    }

    public void Set_ByCheckInv(eItemTypeId type, int amt)
    {
        PlayerDto player = Player.Instance.UserState.Dto;
        InventoryDto inv = player.Inventory;
        InventoryMax invMax = Player.Instance.UserState.InventoryMax;

        State s;
        // A negative amount tests whether the player holds at least amt of type.
        bool canAdd = InventoryHelper.CanAdd(player.Id, inv, invMax, type, -amt,false);

        if (canAdd)
        {
            s = State.s_Normal;
        }
        else
        {
            s = State.s_NotEnoughtResource;
        }

        Set(type, amt.ToString(), s);
    }

    public void SetNormal(eItemTypeId type, string amount)
    {
        Set(type, amount, State.s_Normal);
    }

    public void Set(eItemTypeId type, int amount, State s)
    {
        Set(type, amount.ToString(), s);
    }

    public void Set(eItemTypeId type, string amount, State s)
    {
        string iconName = string.Empty;

        // Only the three resources have disabled icons; XP and crystal use one icon in every
        // state.
        switch (type)
        {
        case eItemTypeId.ITY_XP:
            iconName = "Icon_Generic_XPIcon";
            break;

        case eItemTypeId.ITY_CRYSTAL:
            iconName = "MainScreen_CrystalIcon";
            break;

        case eItemTypeId.ITY_GOLD_DUST:
            if(s == State.s_Disable)
            {
                iconName = "Icon_GenericResources_GoldDust_Disable";
            }
            else
            {
                iconName = "Icon_GenericResources_GoldDust";
            }
            break;

        case eItemTypeId.ITY_ESSENCE:
            if(s == State.s_Disable)
            {
                iconName = "Icon_GenericResources_Essence_Disable";
            }
            else
            {
                iconName = "Icon_GenericResources_Essence";
            }
            break;

        case eItemTypeId.ITY_RAINBOWESSENCE:
            if(s == State.s_Disable)
            {
                iconName = "Icon_GenericResources_RainbowEssence_Disable";
            }
            else
            {
                iconName = "Icon_GenericResources_RainbowEssence";
            }
            break;
        // US currency gets no icon name, so the icon is hidden and only the amount shows.
        case eItemTypeId.ITY_US_CURRENCY:
            break;

        default:
            // Any other type hides this whole label and skips the colour and text; Set itself
            // never makes the label active again.
            SetActive(false);
            return;
        }

        if (iconName == string.Empty)
        {
			icon.gameObject.SetActive(false);
        }
        else
        {
			icon.gameObject.SetActive(true);

			int index = atlasGUI.GetIndexByName(iconName);
			icon.SetSprite(atlasGUI, index, true);
        }

        // s_Null matches no case here or in the border switch below, so the colour and border stay
        // as they were.
        switch (s)
        {
        case State.s_Normal:
            if (type == eItemTypeId.ITY_GOLD_DUST)
            {
                label.SetSkinColor(UITextMeshShadow.SkinColor.Gold);
            }
            else if (type == eItemTypeId.ITY_ESSENCE)
            {
                label.SetSkinColor(UITextMeshShadow.SkinColor.Essence);
            }
            else if (type == eItemTypeId.ITY_RAINBOWESSENCE)
            {
                label.SetSkinColor(UITextMeshShadow.SkinColor.RainbowEssence);
            }
            else
            {
                label.SetSkinColor(UITextMeshShadow.SkinColor.White);
            }
            break;

        case State.s_NotEnoughtResource:
            label.SetSkinColor(UITextMeshShadow.SkinColor.Red);
            break;

        case State.s_Disable:
            label.SetSkinColor(UITextMeshShadow.SkinColor.Gray);
            break;
        }

        
        exSpriteBorder spriteBorder = spriteBorderCache;
        if(spriteBorder != null)
        {
            int index;
            // The normal and not-enough states share the active border, and only s_Disable uses
            // the inactive one; each border is applied only if its exGUIBorder is assigned.
            switch (s)
            {
                case State.s_Normal:
                case State.s_NotEnoughtResource:
                    index = atlasGUI.GetIndexByName("Menu_GenericTextButton_GREEN");
                    if(normalBorder != null)
                    {
                        spriteBorder.SetBorder(normalBorder, atlasGUI, index);
                    }
                    break;
                case State.s_Disable:
                    index = atlasGUI.GetIndexByName("Menu_GenericTextButton_GREEN_Inactive");
                    if(disableBorder != null)
                    {
                        spriteBorder.SetBorder(disableBorder, atlasGUI, index);
                    }
                    break;
            }
        }
        // The text is set last, for every known type and state.
        label.SetText("" + amount);
    }
}
