/*
 * Lays out items on a grid with noOfItemPerCol items across each row, filling rows left to right
 * and stacking them downward, then sizes the scrollable content to fit.
 */
using UnityEngine;
using System.Collections.Generic;   // dictionary
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

public class UIVBox : UIBoxCommon
{
    public int noOfItemPerCol = 2;
    public Vector2 padding = new Vector2(10f, 10f);
    public override string debugName()
    {
        return "VBox";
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
    /// Every cell uses the template's size. The origin is the template rect offset by _currPos, or
    /// the anchor offset by half the item size when an anchor exists. Example: with 2 per row, i=5
    /// gives col 1 and row 2, so x = px + (w+pad.x) and y = py - 2*(h+pad.y).
    /// </summary>
    public override void UpdatePosition(int fromIdx)
    {
        for (int i = fromIdx; i < _list.Count; i++)
        {
            int row = 0;
            int col = 0;
            col = i % noOfItemPerCol;
            row = i / noOfItemPerCol;

            Rect itemSize = itemObject.GetRect();

            // default position value
            float px = itemSize.x + _currPos.x;
            float py = itemSize.y + _currPos.y;
            float pz = itemObject.transform.position.z;

            if (itemAnchorTransform != null)
            {
                px = itemSize.width / 2 + itemAnchorTransform.position.x;
                py = itemSize.height / 2 + itemAnchorTransform.position.y;
                pz = itemAnchorTransform.position.z;
            }
            float x = px + (col * (itemSize.width + padding.x));
            float y = py - (row * (itemSize.height + padding.y));
            _list[i].gameObject.transform.position = new Vector3(x, y, pz);
        }


        UpdateContentSize();
    }


    /// <summary>
    /// A numItems of 0 means the list count is used. Rows round up: 5 items at 2 per row give 3
    /// rows. An empty list or zero items per row leaves the size unchanged.
    /// </summary>
    public void UpdateContentSize(int numItems = 0)
    {
        int n = (numItems != 0) ? numItems : _list.Count;

        if (n > 0 && noOfItemPerCol > 0)
        {
            Vector2 sz = itemObject.GetSize();
            int row = n / noOfItemPerCol;
            if (n % noOfItemPerCol > 0)
                row++;
            _contentSize.x = padding.x + noOfItemPerCol * (sz.x + padding.x);
            _contentSize.y = padding.y + row * (sz.y + padding.y);
        }
    }


}
