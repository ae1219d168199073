using UnityEngine;

using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;

/// <summary>
/// One hero tile: the next level's cost, or why the hero cannot be upgraded now. Its other members
/// are in UIResearchLab_HeroPanel_Item.cs.
/// </summary>
public partial class UIResearchLab_HeroPanel_Item : UIButton
{
    #region Interface	

    public UIUnitDeployedIcon        unitIcon;

    #endregion
}
