/*
 * Dynamic list of help FAQ entries with one row per HelpData record, each 150 units high.
 * CreateItem takes a pooled object, fills it from the record at the given index and attaches its
 * click handler.
 */
using UnityEngine;

using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Game.Shared;

public class UIHelp_Panel : UIVListDynamic
{
    public override string debugName()
    {
        return "UIHelp_Panel";
    }

    public override int ItemFixedHeight()
    {
        return 150;
    }
    
    public override int NumbersOfItem()
    {
        return GameData.Instance.data.HelpData.Count;
    }

    public override UIEntity CreateItem(int idx)
    {
        GameObject obj = GetItemFromPool();

        obj.SetActive(true);
        obj.transform.parent = transform;

        UIHelp_Item item = obj.GetComponent<UIHelp_Item>();

        if (item != null)
        {
            HelpData helpData = GameData.Instance.data.HelpData;
            Localization localization = GameData.Instance.data.Localization;

            HelpFAQ faq = helpData.Get(idx);

            // Numbers rows from 1, so index 0 shows "1. " followed by the localized question.
            item.questionText.SetText((idx + 1).ToString() + ". " + localization.Get(faq.question));

            // Odd indices get the beige background and even ones get white, the same two colours
            // as guild rows.
            if (idx % 2 == 1)
                item.bg.color = new Color(230f / 255f, 223f / 255f, 210f / 255f, 1f);
            else
                item.bg.color = Color.white;

            item.id = idx;
            item.faq = faq;

            // Uses the unique add because rows come from a pool and can be filled again.
            item.AddUniqueEventHandler(item.OnClicked);
        }

        // Returns null when the pooled object has no UIHelp_Item component.
        return item;
    }
}
