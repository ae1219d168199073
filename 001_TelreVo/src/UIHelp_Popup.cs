/*
 * Detail popup for a help or mission entry that remembers the screen and list that opened it. Show
 * fills the title and description, then stacks an optional picture and the picture caption below
 * the description with 20-unit gaps. Close closes the owning screen if it is a UIMission or
 * UIHelp. Back hides the popup, reactivates the owner and shows its list again at the remembered
 * index.
 */
using UnityEngine;

using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Game.Shared;

public class UIHelp_Popup : UIEntity
{
    public UIButton btnClose;
    public UIButton btnBack;

    public exSprite picMain;

    public UITextMeshShadow title;
    public UITextMeshShadow descText;
    public UITextMeshShadow picDescText;

    public exSprite playCycle;

    public override string debugName()
    {
        return "UIHelp_Popup";
    }

    public UIEntity owner
    {
        get;
        set;
    }

    public UIVListDynamic ownerPanel
    {
        get;
        set;
    }
    public int ownerFocusIndex
    {
        get;
        set;
    }

    public override void Start()
    {
        base.Start();

        btnClose.evClick += OnClose;
        btnBack.evClick += OnBackClicked;
    }

    public void OnClose(UIButton sender)
    {
        Close();
    }

    /// <summary>
    /// For any other owner type, Close does nothing.
    /// </summary>
    public void Close()
    {
        UIMission rankUI = owner as UIMission;
        if (rankUI != null)
        {
            rankUI.Close();
            UIMain.Instance.CloseHelpPopup();
            return;
        }

        UIHelp helpUI = owner as UIHelp;
        if (helpUI != null)
        {
            helpUI.Close();
            UIMain.Instance.CloseHelpPopup();
            return;
        }
    }

    public void OnBackClicked(UIButton sender)
    {
        SetActive(false);

        owner.SetActive(true);

        // A mission panel receives the focus index through its focusIndex field while it is shown,
        // and the field is reset to -1 afterwards. Other panels are shown first and then focused
        // with FocusToIndex.
        UIMission_Panel rankPanel = ownerPanel as UIMission_Panel;
        if (rankPanel != null)
        {
            rankPanel.focusIndex = ownerFocusIndex;
        }
        ownerPanel.Show();
        if (rankPanel != null)
        {
            rankPanel.focusIndex = -1;
        }
        else
            ownerPanel.FocusToIndex(ownerFocusIndex);         
    }

    public void Show(eLocalizationId title_loc, eLocalizationId desc_loc, eLocalizationId pic_desc_loc, string pic_name)
    {
        Localization localization = GameData.Instance.data.Localization;

        title.SetText(localization.Get(title_loc));

        descText.SetText(localization.Get(desc_loc));

        // Layout runs downward in world Y. For example, a description at y 100 with a rendered
        // height of 60 puts the next element at 100 - 60 - 20 = 20.
        float currentY = descText.gameObject.transform.position.y;
        currentY -= descText.gameObject.renderer.bounds.size.y;
        currentY -= 20f;

        Vector3 newPosition;

        exSprite imageSprite = null;

        // The picture is shown only if the name is non-empty and the texture loads. It is assigned
        // to the material shared with any other renderer that uses it.
        Texture2D image = Resources.Load("UI/Mission/" + pic_name) as Texture2D;
        if (pic_name != string.Empty && image!=null)
        {
            picMain.gameObject.renderer.enabled = true;
            picMain.gameObject.renderer.sharedMaterial.mainTexture = image;

            imageSprite = picMain;
        }
        else
        {
            picMain.gameObject.renderer.enabled = false;
        }


        // This one picture name also activates the separate playCycle sprite, which replaces
        // picMain as the element laid out. For any other name, playCycle is hidden.
        if (pic_name == "PlayCycle_Eng")
        {
            if (playCycle.gameObject.activeSelf == false)
                playCycle.gameObject.SetActive(true);

            imageSprite = playCycle;
        }
        else
        {
            if (playCycle.gameObject.activeSelf == true)
                playCycle.gameObject.SetActive(false);
        }


        // The chosen image is placed at the running Y, and the cursor moves below it by its height
        // plus 20. With no image, the caption takes the image's place.
        if (imageSprite != null)
        {
            newPosition = imageSprite.gameObject.transform.position;
            newPosition.y = currentY;
            imageSprite.gameObject.transform.position = newPosition;

            currentY -= imageSprite.gameObject.renderer.bounds.size.y;
            currentY -= 20f;
        }
        
        
        picDescText.SetText(localization.Get(pic_desc_loc));

        // Only Y changes; the caption keeps its X and Z.
        newPosition = picDescText.gameObject.transform.position;
        newPosition.y = currentY;
        picDescText.gameObject.transform.position = newPosition;
    }
}
