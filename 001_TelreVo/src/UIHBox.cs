/*
 * Lays items out in a grid that fills each column of noOfItemPerCol items from top to bottom, then
 * moves right to the next column. It also computes the content size for that grid.
 */
#region Using Statements
using UnityEngine;
#endregion

public class UIHBox : UIBoxCommon
{
	public int noOfItemPerCol = 2;
	public Vector2 padding = new Vector2(10.0f, 10.0f);

	public override string debugName ()
	{
		return "HBox";
	}

	public override void Awake ()
	{
		base.Awake();

		vScroll = true;
		hScroll = false;
	}

	public override void Clear ()
	{
		base.Clear();
	}
	
	public override void UpdatePosition (int fromIdx)
	{
		UpdatePosition(fromIdx, false);
	}
	
	public void  UpdatePosition (int fromIdx, bool centerItems)
	{
		UpdateContentSize();

		if (centerItems)
			RefreshViewSize();

		for (int i = fromIdx; i < _list.Count; i++)
		{	
			// Here col is the slot within a column and row is the column index. Item 5 with 2 per
			// column lands at col 1, row 2, so nx = x + 2*(w+pad.x) and ny = y - (h+pad.y).
			int col = i % noOfItemPerCol;
			int row = i / noOfItemPerCol;

			Rect rect = itemObject.GetRect();

			float x = rect.x;
			float y = rect.y;
			float z = itemObject.transform.position.z;
			if (itemAnchor != null)
			{
				x = rect.width / 2 + itemAnchor.transform.position.x ;
				y = rect.height / 2 + itemAnchor.transform.position.y;
				z = itemAnchor.transform.position.z;
			}

			// For example, with a view 500 wide and content 300 wide, the items shift right by
			// 100.
			if (_contentSize.x < _viewSize.x && centerItems)
			{
				x += (_viewSize.x - _contentSize.x) / 2;
			}

			float nx = x + row * (rect.width + padding.x);
			float ny = y - col * (rect.height + padding.y);
			
			_list[i].gameObject.transform.position = new Vector3(nx, ny, z);
		}
	}

	public void UpdateContentSize()
	{
		int size = _list.Count;

		if (size > 0 && noOfItemPerCol > 0)
		{
			Vector2 itemSize = itemObject.GetSize();
			// The column count rounds up: 5 items at 2 per column gives 3 columns.
			int rSize = size / noOfItemPerCol;
			if (size % noOfItemPerCol > 0)
				rSize ++;
            _contentSize.x = padding.x + rSize * (itemSize.x + padding.x);
            _contentSize.y = padding.y + noOfItemPerCol * (itemSize.y + padding.y);
        }
    }
}
