/*
 * One screen serves both the research lab and the hero portal. Open stores the building in the
 * property that matches its asset id and switches panels: the lab shows the character and spell
 * panels, the portal shows the hero panel. It then loads the main content. A modal input lock is
 * taken on open and released by Close, which also reactivates the main UI.
 */
using UnityEngine;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UIResearchLab : UIEntity {
    #region Properties

    public ResearchLab entity { get; set; }
    public HeroPortal heroPortalEntity { get; set; }

    #endregion

    #region Interface

    public UIButton closeButton;

    public UIResearchLab_Main main;

    public override string debugName() {
        return "UIResearch";
    }

    public override void Start() {
        base.Start();

        closeButton.evClick += OnCloseClick;
    }

    public void OnCloseClick(UIButton sender) {
        Close();
    }

    /// <summary>
    /// Releases the modal lock taken in Open, hides this screen and shows the main UI again.
    /// </summary>
    public void Close() {
        InputManager.Instance.SetUIModalLock(false);

        gameObject.SetActive(false);
        UIMain.Instance.gameObject.SetActive(true);
    }

    public void Open(BuildingEntity e) {
        // A null building returns before the modal lock is taken, so no lock is left behind.
        if (e == null) {
            return;
        }

        InputManager.Instance.SetUIModalLock(true);

        if( e.assetId == TelreVo.Ninja.Game.Shared.eEntityAssetId.BBS_RESEARCH_LAB ) {
            // entity and heroPortalEntity keep whatever an earlier Open stored; only the one
            // matching this asset is overwritten.
            entity = e as ResearchLab;

            main.heroPanel.gameObject.SetActive(false);
            main.charPanel.gameObject.SetActive(true);
            main.spellPanel.gameObject.SetActive(true);
        }

        if( e.assetId == TelreVo.Ninja.Game.Shared.eEntityAssetId.BBS_HERO_PORTAL ) {
            heroPortalEntity = e as HeroPortal;

            main.heroPanel.gameObject.SetActive(true);
            main.charPanel.gameObject.SetActive(false);
            main.spellPanel.gameObject.SetActive(false);
        }

        // This runs for any non-null building, including asset ids that match neither branch, in
        // which case panel visibility stays as it was.
        main.LoadData();

        main.SetActive(true);
    } 

    public void Refresh() {
        main.Refresh();
    }

    #endregion
}
