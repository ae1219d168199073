/*
 * Stacks items in one vertical column separated by padding. Each item is placed below the previous
 * one by its own height, so heights may differ.
 */
using UnityEngine;
using System.Collections;   // IEnumerator
using System.Collections.Generic;   // dictionary
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

public class UIVList : UIBoxCommon
{
    public float padding = 5f;

    public override string debugName()
    {
        return "UIVList";
    }

    public override void Awake()
    {
        base.Awake();

        vScroll = false;
        hScroll = true;
    }

    public override void Clear()
    {
        base.Clear();
    }

    /// <summary>
    /// Index 0 starts at the anchor (offset by half the template size) or at the template's own
    /// position. A later index continues just below item fromIdx-1, so earlier items keep their
    /// places. A negative index does nothing.
    /// </summary>
    public override void UpdatePosition(int fromIdx)
    {
        if (fromIdx < 0)
            return;

        // get start position
        float startX = 0f, startY = 0f;
        if (fromIdx == 0)
        {
            if (itemAnchor != null)
            {
                Rect rect = itemObject.GetRect();
                startX = rect.width / 2 + itemAnchor.transform.position.x;
                startY = rect.height / 2 + itemAnchor.transform.position.y;
            }
            else
            {
                UIEntity item = itemObject.GetComponent<UIEntity>();
                if (item != null)
                {
                    Vector2 pos = item.GetPosition();
                    startX = pos.x;
                    startY = pos.y;
                }
            }
        }
        else
        {
            int idx = fromIdx - 1;
            if (idx < _list.Count)
            {
                Rect rect = _list[idx].GetRect();
                startX = rect.x;
                startY = rect.y - rect.height - padding;
            }
        }

        float z = itemObject.transform.position.z;  // Z cordinate set the priority
        for (int i = fromIdx; i < _list.Count; i++)
        {
            UIEntity itemEntity = _list[i];
            itemEntity.gameObject.transform.position = new Vector3(startX, startY, z);

            // Steps down by this item's height plus padding, which lets mixed heights stack
            // without overlap.
            startY += -itemEntity.GetSize().y - padding;
        }
    }

    /// <summary>
    /// The width is taken from the first item; the height spans from the first item's y to the last
    /// item's bottom. Example: first y 0, last y -90 with height 30 gives 120. An empty list gives
    /// zero. UpdatePosition does not call this.
    /// </summary>
    public void UpdateContentSize()
    {
        Vector2 size = new Vector2(0, 0);
        if (_list.Count > 0)
        {
            Rect first = _list[0].GetRect();
            Rect last = _list[_list.Count - 1].GetRect();
            size.x = first.width;
            size.y = Mathf.Abs(last.y - first.y) + last.height;
        }
        _contentSize = size;
    }
}
