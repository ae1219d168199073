/*
 * One hero entry: SetHero stores the id and draws its icon, and the info button opens the
 * character info screen for that stored hero.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class UIUpgradeUnlockHeroItem : UIEntity {

    public UIUnitDeployedIcon icon;
    public UIButton info;

    public eEntityAssetId assetId { get; set; }

    public void SetHero(eEntityAssetId id)
    {
        assetId = id;

        icon.SetChar(assetId, 1, 0);

        info.AddUniqueEventHandler(OnInfoClicked);
    }

    public void OnInfoClicked(UIButton sender)
    {
        var ui = UIMain.Instance.info;
        UIMain.Instance.OpenInfo();
        ui.isUpgradeInfo = false;
        ui.SetCharacter(assetId);
    }
}
