/*
 * Text label that pairs a TextMesh with a shadow group copied from a UIStatic template, with
 * colors taken from a SkinColor preset or set directly. EnsureShadow runs first in every path; it
 * reapplies the skin colors each time, and on its first call it caches the TextMesh and the
 * current text and builds the shadow group when the skin has a shadow color. SetText variants
 * resolve localized strings, optionally wrap to a width, and end in SetText_, which writes the
 * text and colors to the main mesh and the shadows. Awake switches the font for the current
 * language, and Start applies locId.
 */
using System;
using UnityEngine;
using System.Collections;

using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;

public class UITextMeshShadow : MonoBehaviour
{
    private string mainText;

    [UIEnumSearchBox]
    public string locId;

    /// <summary>
    /// Fully transparent black is used as the marker for no shadow, both when deciding whether to
    /// build the group and when deciding whether to show it.
    /// </summary>
    public static Color invalid = new Color(0, 0, 0, 0);

    public float Thickness = 3.0f;
    public Color color = Color.white;
    public Color shadowColor = Color.black;

    public bool dropShadow = true;

    private TextMesh mainTextMesh;
    private UIShadowGroup ShadowGroup;

    public SkinColor skinColor;

    private bool isChangeFont = false;

    public enum SkinColor {
        Null = 0,
        Deault,
        Yellow = 2,
        White,
        Info1,
        Info2,
        LightGreen,
        Brown,
        Black,
        Orange,
        LighOrange = 10,
        Gold,
        Essence,
        RainbowEssence,
        Valor,
        Pink,
        Green,
        Gray,
        Red,
        DailyYellow,
        BuildingName = 20,
        LevelName,
        Info1NoShadow,
        RankUp,
        RankDown,
        GuildChatRed,
        GuildChatYellow,
        GuildChatGreen,
        BubbleBrown,
        // Rating delta colours of the battle log: won, lost.
        s_GarnetBright = RankUp,
        s_OrangeMedium = RankDown
    }

    public void SetSkinColor(SkinColor c){
        // Only stores the value; the colors change on the next EnsureShadow call.
        skinColor = c;
    }

    public string GetText()
    {
        return mainText;
    }

    public void SetText(eLocalizationId textId, float width, Hashtable dict=null)
    {
        // The enum name is stored so SetLabelFromLocId can look the text up again by string.
        locId = textId.ToString();
        Localization localization = GameData.Instance.data.Localization;
        SetText(localization.Get(textId), width, dict);
    }

    public void SetText(eLocalizationId textId)
    {
        locId = textId.ToString();
        Localization localization = GameData.Instance.data.Localization;
        SetText(localization.Get(textId));
    }

    public void SetLabelFromLocId()
    {
        // Does nothing until EnsureShadow has cached the TextMesh, which Start does just before
        // calling this.
        if (mainTextMesh == null) return;
        if (string.IsNullOrEmpty(locId)) return;

        Localization localization = GameData.Instance.data.Localization;
        SetText(localization.Get(locId));
    }

    private void EnsureShadow()
    {
        // Runs on every call, so any color assigned directly is overwritten by the skin preset
        // unless it is applied straight to the mesh afterwards.
        SetSkinColor();

        if (mainTextMesh == null)
        {
            mainTextMesh = GetComponent<TextMesh>();
            mainTextMesh.richText = true;

            // The mesh's existing text seeds mainText, so Refresh and AppendText work from it
            // before any SetText call.
            mainText = mainTextMesh.text;
            
            // The group is only built on this first pass; a skin that gains a shadow color later
            // gets no shadow group.
            if (shadowColor != invalid)
            {
                // dropShadow chooses between the two templates on UIStatic.
                GameObject tpl = dropShadow ? UIStatic.Instance.textDropShadowTemplate : UIStatic.Instance.textShadowTemplate;
                // Instantiate parent
                Transform original = transform;
                GameObject obj = Instantiate(tpl, original.position, original.rotation) as GameObject;
                ShadowGroup = obj.GetComponent<UIShadowGroup >();
                Transform tr = ShadowGroup.transform;
                // Parenting to this label with unit local scale makes the shadow copies follow its
                // transform.
                tr.parent = original;
                tr.localScale = Vector3.one;
                ShadowGroup.Initialize(mainTextMesh, Thickness, shadowColor);
            }
        }
    }

    private void Awake()
    {
        ChangeFont();
    }

    private void Start()
    {
        EnsureShadow();
        SetLabelFromLocId();
    }

    public void ChangeFont()
    {
        // The font is switched at most once, and only after GameData exists; an earlier call
        // leaves the flag unset so a later call can try again.
        if (isChangeFont) return;

        if (GameData.Instance != null)
        {
            var langFontMapping = GameData.Instance.langFontMapping;
            // The font list is indexed by the language value cast to int.
            Font font = langFontMapping[(int)GameData.Instance.data.Localization.Language];
            GameUtils.ChangeFont(font, gameObject);
            isChangeFont = true;
        }
    }

    public void SetVisual(Color color, Color shadowColor)
    {
        EnsureShadow();
        this.color = color;
        this.shadowColor = shadowColor;
        // Applied directly: SetText would first reapply the skin's colours over these.
        mainTextMesh.color = color;
        if (ShadowGroup != null)
            ShadowGroup.SetText(mainText, shadowColor);
    }

    public void SetText(string text)
    {
        // Reuses the width from the last wrapped call, so text set this way keeps that wrapping;
        // -1 means no wrap.
        SetText(text, textWarpWidth);
    }

    public void Refresh()
    {
        EnsureShadow();
        // With a positive stored width, text that was already wrapped is passed through the
        // wrapper again.
        SetText(mainText);
    }

    public float textWarpWidth = -1f;

    public void SetText(string text, float width, Hashtable dict = null)
    {
        EnsureShadow();

        if(mainTextMesh == null) return;

        // The width is stored even when it is zero or negative, turning off wrapping for later
        // SetText(string) calls.
        textWarpWidth = width;
        bool forceRawWrap = false;
        if (width > 0f)
        {
            // Thai text is always passed to the wrapper with forceRawWrap set.
            if (GameData.Instance.data.Localization.Language == Localization.eLanguages.Thai)
                forceRawWrap = true;

            SetText_(StringUtils.StringWrap(mainTextMesh, text, width, forceRawWrap, dict));
        }
        else
        {
            SetText_(text);
        }
    }

    public void SetSkinColor()
    {
        // Every named skin has a case; a value outside the enum leaves both colors as they were.
        // Several presets set shadowColor to invalid, which hides the shadow group on the next
        // SetText_.
        switch (skinColor)
        {
            case( SkinColor.Null):
                color = Color.white;
                shadowColor = new Color(0.203f, 0.176f, 0.062f);
                break;
            case (SkinColor.Deault):
                color = new Color(0.203f, 0.176f, 0.062f);
                shadowColor = invalid;
                break;
            case (SkinColor.Yellow):
                color = new Color(1,0.921f,0);
                shadowColor = new Color(0.203f, 0.176f, 0.062f);
                break;
            case (SkinColor.White):
                color = Color.white;
                shadowColor = new Color(0.203f, 0.176f, 0.062f);
                break;
            case (SkinColor.Info1):
                color = new Color(0.576f, 0.541f, 0.431f);
                shadowColor = invalid;
                break;
            case (SkinColor.Info2):
                color = new Color(0.952f, 0.909f, 0.800f);
                shadowColor = new Color(0.203f, 0.176f, 0.062f);
                break;
            case (SkinColor.Info1NoShadow):
                color = new Color(0.576f, 0.541f, 0.431f);
                shadowColor = invalid;
                break;
            case (SkinColor.LightGreen):
                color = new Color(0.733f, 0.796f, 0.266f);
                shadowColor = invalid;
                break;
            case (SkinColor.Brown):
                color = new Color(0.709f, 0.56f, 0.349f);
                shadowColor = invalid;
                break;
            case (SkinColor.Black):
                color = Color.black;
                shadowColor = invalid;
                break;
            case (SkinColor.Orange):
                color = new Color(0.949f, 0.396f, 0.133f);
                shadowColor = new Color(0.203f, 0.176f, 0.062f);
                break;
            case (SkinColor.LighOrange):
                color = new Color(0.968f, 0.58f, 0.113f);
                shadowColor = new Color(0.203f, 0.176f, 0.062f);
                break;
            case (SkinColor.Gold):
                color = new Color(1, 0.87f, 0.713f);
                shadowColor = new Color(0.203f, 0.176f, 0.062f);
                break;
            case (SkinColor.Essence):
                color = new Color(0.792f, 1, 0.862f);
                shadowColor = new Color(0.203f, 0.176f, 0.062f);
                break;
            case (SkinColor.RainbowEssence):
                color = new Color(0.862f, 0.847f, 1);
                shadowColor = new Color(0.203f, 0.176f, 0.062f);
                break;
            case (SkinColor.Valor):
                color = new Color(1f, 0.984f, 0.772f);
                shadowColor = new Color(0.203f, 0.176f, 0.062f);
                break;
            case (SkinColor.Pink) :
                color =  new Color(1,0.6f,0.6f);
                shadowColor = new Color(0.203f, 0.176f, 0.062f);
                break;
            case (SkinColor.Green) :
                color =  new Color(0.768f,0.874f,0.607f);
                shadowColor = new Color(0.203f, 0.176f, 0.062f);
                break;
            case (SkinColor.Gray) :
                color =  new Color(0.5f,0.5f,0.5f);
                shadowColor = new Color(0.203f, 0.176f, 0.062f);
                break;
            case (SkinColor.Red) :
                color =  new Color(0.929f,0.109f,0.141f);
                shadowColor = new Color(0.203f, 0.176f, 0.062f);
                break;
            case (SkinColor.DailyYellow) :
                color =  new Color(1,0.968f,0.6f);
                shadowColor = new Color(0.203f, 0.176f, 0.062f);
                break;
            case (SkinColor.BuildingName) :
                color = new Color(0.886f, 1, 0.666f);
                shadowColor = new Color(0.203f, 0.176f, 0.062f);
                break;
            case (SkinColor.LevelName) :
                color = new Color(0.6f,0.8f,0f);
                shadowColor = new Color(0.203f, 0.176f, 0.062f);
                break;
            case (SkinColor.RankUp) :
                color = new Color(0.5529412f,0.7764706f,0.24705882f);
                shadowColor = invalid;
                break;
            case (SkinColor.RankDown) :
                color = new Color(0.7764706f,0.24705882f,0.24705882f);
                shadowColor = invalid;
                break;
            case (SkinColor.GuildChatRed) :
                color = new Color(0.92941177f,0.10980392f,0.14117648f);
                shadowColor = invalid;
                break;
            case (SkinColor.GuildChatYellow) :
                color = new Color(1f,0.92156863f,0.0f);
                shadowColor = invalid;
                break;
            case (SkinColor.GuildChatGreen) :
                color = new Color(0.73333335f,0.79607844f,0.26666668f);
                shadowColor = invalid;
                break;
            case (SkinColor.BubbleBrown) :
                color = new Color(0.231f,0.184f,0.066f);
                shadowColor = invalid;
                break;
             
        }
    }

    public void SetText_(string text)
    {
        // Null becomes an empty string so the mesh and shadows never receive null.
        if (text == null) text = String.Empty;
        EnsureShadow();
        mainText = text;
        mainTextMesh.text = mainText;
        mainTextMesh.color = color;

        if (ShadowGroup != null)
        {
            if (shadowColor != invalid)
            {
                ShadowGroup.SetText(mainText, shadowColor);
            }
            else
            {
                // Only the hide path is here; setting a visible shadow color later sends text to
                // the group but does not make it active again.
                ShadowGroup.gameObject.SetActive(false);
            }
        }
    }

    public void AppendText(string text)
    {
        EnsureShadow();
        // Goes through SetText, so the joined text is wrapped again with the stored width.
        SetText(mainText + text);
    }

    public Vector3 GetSize()
    {
        if (mainTextMesh == null) return Vector3.zero;
        // Renderer bounds, so the size includes the object's world transform.
        return mainTextMesh.renderer.bounds.size;
    }

    public Vector2 GetColliderSize()
    {
        Vector2 retSize = new Vector2(0,0);
        // Any collider other than a BoxCollider yields zero size; the absolute value keeps
        // mirrored boxes positive.
        if (gameObject.collider is BoxCollider)
        {
            BoxCollider box = (BoxCollider)gameObject.collider;
            retSize.x = System.Math.Abs(box.size.x);
            retSize.y = System.Math.Abs(box.size.y);
        }
        return retSize;
    }

    public void SetActive(bool b)
    {
        this.gameObject.SetActive(b);
    }

    public void Move(float x, float y)
    {
        Vector3 pos = this.transform.position;
        pos.x += x;
        pos.y += y;
        this.transform.position = pos;
    }

    public void StringWidthToDict(Hashtable dict, string str)
    {
        // EnsureShadow caches the TextMesh the string measurement needs.
        EnsureShadow();
        StringUtils.StringWidthToDict(dict, mainTextMesh, str);
    }

    public bool activeSelf()
    {
        return this.gameObject.activeSelf;
    }
}
