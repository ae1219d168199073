/*
 * Virtualizes a vertical list. One ListItem record holds the height and an optional entity for
 * each logical row, but entities exist only for rows overlapping the view, and up to five hidden
 * ones are kept in a pool. Subclasses supply the item count, fixed height and CreateItem. Show
 * rebuilds the records through Init. Changes set a dirty flag, which OnUpdate turns into a
 * LoadCurrentView pass at most every 0.2 seconds. The scroll offset _currPos decides which rows
 * are visible, and dragging well past the end calls OnLoadMore.
 */
using UnityEngine;
using System.Collections;   // IEnumerator
using System.Collections.Generic;   // dictionary
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

public class UIVListDynamic : UIScrollView
{
    public UIEntity itemObject;
    public float padding = 5f;
    public bool enableClipping = true;
    /// <summary>
    /// -1 means rows have varying heights and must be measured from created entities.
    /// </summary>
    protected float itemFixedHeight = -1f;

    protected List<ListItem> _itemList = new List<ListItem>();
    private Vector2 _startPos;
    private bool _isFixedHeight;
    private Vector2 _templateItemSize;
    private float updateTimer;

    public class ListItem
    {
        public UIEntity entity;
        /// <summary>
        /// -1 marks a row whose height has not been measured yet.
        /// </summary>
        public float height = -1;
        public ListItem()
        {

        }
    }

    public override string debugName()
    {
        return "UIVListDynamic";
    }

    public override void Awake()
    {
        base.Awake();

        vScroll = false;
        hScroll = true;
    }

    /// <summary>
    /// Hidden entity objects awaiting reuse, capped at five by _RemoveEntity; GetItemFromPool takes
    /// from it.
    /// </summary>
    private Queue<GameObject> pool = new Queue<GameObject>();
    private bool dirty = true;

    public void ClearPool()
    {
        while (pool.Count > 0)
        {
            GameObject go = pool.Dequeue();
            RemovePanel(go.gameObject, false);
            Destroy(go.gameObject);
        }
    }

    /// <summary>
    /// Resets the scroll offset, then destroys live entities, clipping state and pooled objects.
    /// The records are emptied too.
    /// </summary>
    public override void Clear()
    {
        _currPos = Vector2.zero;
        foreach (ListItem item in _itemList)
        {
            if (item.entity == null)
                continue;

            RemovePanel(item.entity.gameObject, false);
            Destroy(item.entity.gameObject);
        }
        _itemList.Clear();

        // remove the clipping effect
        exClipping clip = this.GetComponent<exClipping>();
        if (clip != null)
            clip.Clear();

        ClearPool();
    }


    /// <summary>
    /// Override by derivative class to tell the list size. (Note: is called only once a time)
    /// </summary>
    /// <returns>-1: Each item has different height, need to call CreateItem() to query the item height.</returns>
    public virtual int ItemFixedHeight()
    {
        return -1;
    }

    /// <summary>
    /// Override by derivative class.
    /// </summary>
    public virtual int NumbersOfItem()
    {
        return 0;
    }


    /// <summary>
    /// Override by derivative class.
    /// </summary>
    public virtual UIEntity CreateItem(int idx)
    {
        return null;
    }

    /// <summary>
    /// Override by derivative class.
    /// </summary>
    public virtual void OnRemoveEntity(UIEntity entity)
    {
    }

    /// <summary>
    /// Call this happen when the item size changed, and have call ItemFixedHeight()
    /// </summary>
    /// <param name="idx"></param>
    public void ItemSizeChanged(int idx)
    {
        if (idx < 0 || idx >= _itemList.Count)
            return;

        ListItem n = _itemList[idx];
        if (n.entity != null)
        {
            n.height = n.entity.GetSize().y;
            dirty = true;
        }
    }

    public void RemoveItem(int idx)
    {
        if (idx < 0 || idx >= _itemList.Count)
            return;

        ListItem n = _itemList[idx];
        if (n.entity != null)
        {
            _RemoveEntity(n);
            dirty = true;
        }

        _itemList.Remove(n);
    }

    public void _AppendItem()
    {
        ListItem n = new ListItem();
        n.height = itemFixedHeight;

        _itemList.Add(n);

        dirty = true;
    }

    /// <summary>
    /// Inserting at the front shifts every later index, so CreateItem(i) then sees the new
    /// positions.
    /// </summary>
    public void _InsertItem()
    {
        ListItem n = new ListItem();
        n.height = itemFixedHeight;

        _itemList.Insert(0, n);
        dirty = true;
    }

    /// <summary>
    /// Remove entity from visible screen
    /// </summary>
    private void _RemoveEntity(ListItem n)
    {
        if (n.entity == null)
            return;
        
        if (InputManager.Instance.modeGUI.GetHitUI() == n.entity) 
            return;

        OnRemoveEntity(n.entity);
        n.entity.gameObject.transform.position = new Vector3(0, 0, -10000.0f);

        if (this.pool.Count < 5)
        {
            pool.Enqueue(n.entity.gameObject);
        }
        else
        {
            Destroy(n.entity.gameObject);
        }
        n.entity = null;
    }

    /// <summary>
    /// Does nothing if an entity already exists or CreateItem returns null. Variable-height rows
    /// take their height from the entity after it is added to the scroll view.
    /// </summary>
    private void _CreateItem(ListItem n, int i)
    {
        if (n.entity != null)
            return;

        // recreate entity
        n.entity = CreateItem(i);
        if (n.entity == null)
            return;

        // add into scrollview
        AddPanel(n.entity.gameObject, true);
        if (!_isFixedHeight)
        {
            n.height = n.entity.GetSize().y;
        }
    }

    public override void OnChildMoved()
    {
        dirty = true;
    }

    public GameObject GetItemFromPool()
    {
        if (this.pool.Count > 0)
        {
            return this.pool.Dequeue();
        }

        GameObject ret = Instantiate(this.itemObject.gameObject) as GameObject;
        ret.transform.parent = this.itemObject.transform.parent;
        return ret;
    }

    /// <summary>
    /// Walks all rows with drawPos.y starting at _currPos.y and dropping by height+padding per row.
    /// A row gets an entity only if it overlaps 0 down to -viewHeight. Example: view 400, fixed
    /// 100, padding 5, offset 250: rows start at 250, 145, 40, -65, -170, -275, -380, -485, so rows
    /// 2-6 are shown, rows 0-1 are removed, and row 7 ends the visible scan.
    /// </summary>
    private void LoadCurrentView()
    {
        if (!dirty)
            return;

        if (_viewSize.x == 0f)
        {
            RefreshViewSize();
        }

        Vector2 drawPos = _currPos;
        float itemZ = itemObject.transform.localPosition.z;
        bool loadAll = false;

        int index = 0;
        foreach (ListItem n in _itemList)
        {
            // Rows after the visible range just get a template height if unmeasured and lose their
            // entities, so every row still counts toward the content size.
            if (loadAll)
            {
                if (n.height < 0f)
                {
                    n.height = _templateItemSize.y;
                }
                _RemoveEntity(n);
            }
            else
            {
                if (drawPos.y < -(_viewSize.y))
                {
                    _RemoveEntity(n);
                    loadAll = true; // don't need to check the rest items
                }

                if (!loadAll)
                {
                    // create entity for dynamic height item
                    if (!_isFixedHeight) _CreateItem(n, index);
                    // check clipping
                    bool clip = false;
                    if (drawPos.y < 0)
                    {
                        clip = true;
                    }
                    else
                    {
                        float top = drawPos.y - n.height;
                        if (top < 0) clip = true;
                    }
                    // clipping
                    if (!clip)
                    {
                        _RemoveEntity(n);
                    }
                    else
                    {
                        _CreateItem(n, index);
                        n.entity.gameObject.transform.localPosition = new Vector3(drawPos.x + _startPos.x, drawPos.y + _startPos.y, itemZ);
                    }
                }
            }

            drawPos.y -= (n.height + padding);
            index++;
        }

        // The content height is the sum of all row heights and paddings. Example: 10 rows of 100
        // plus 5 padding give 250 - (-800) = 1050.
        _contentSize.Set(_templateItemSize.x, _currPos.y - drawPos.y);
        dirty = false;

    }

    /// <summary>
    /// Sums height+padding of rows before idx, creating them in variable mode to measure, then
    /// scrolls by that amount. Example: fixed 100, padding 5, idx 3 gives 315. An idx past the end
    /// is clamped to the row count.
    /// </summary>
    public void FocusToIndex(int idx)
    {
        float posY = 0f;
        int i = 0;
        int last = System.Math.Min(idx, _itemList.Count);
        foreach (ListItem n in _itemList)
        {
            if (i >= last)
                break;

            if (!_isFixedHeight) _CreateItem(n, i);
            posY += _itemList[i].height + padding;
            i++;
        }
        MoveChild(new Vector2(0f, posY));
        dirty = true;
    }

    /// <summary>
    /// Appends records without clearing existing ones, so callers like Show clear first. The
    /// template's size becomes the default row height and the content width.
    /// </summary>
    public void Init()
    {
        itemFixedHeight = ItemFixedHeight();

        for (int n = NumbersOfItem(), i = 0; i < n; i++)
        {
            ListItem item = new ListItem();
            item.height = itemFixedHeight;
            _itemList.Add(item);
        }

        if (itemFixedHeight > 0)
        {
            _isFixedHeight = true;
        }
        else
        {
            _isFixedHeight = false;
        }

        UIEntity entity = itemObject.GetComponent<UIEntity>();
        if (entity != null)
        {
            _startPos = entity.GetLocalPosition();
            _templateItemSize = entity.GetSize();
        }

    }

    /// <summary>
    /// Destroys live entities and rebuilds the records, but leaves pooled objects as they are.
    /// </summary>
    public virtual void Show()
    {
        foreach (ListItem item in _itemList)
        {
            if (item.entity == null)
                continue;

            RemovePanel(item.entity.gameObject, false);
            Destroy(item.entity.gameObject);
        }
        _itemList.Clear();

        Init();

        ForceUpdate();
    }

    public void ForceUpdate()
    {
        dirty = true;
        // A large timer makes the next OnUpdate pass the 0.2 second threshold immediately.
        updateTimer = 999;
    }

    public void SetDirty()
    {
        dirty = true;
    }


    public override void OnUpdate(float deltaT)
    {
        base.OnUpdate(deltaT);

        // update visible items every 0.2 sec
        if (dirty && updateTimer > 0.2)
        {
            updateTimer = 0;
            LoadCurrentView();
        }
        updateTimer += deltaT;
    }

    public override bool OnDrag(Vector2 pos, Vector2 delta)
    {
        // This is how far the offset has scrolled past the scroll range. Example: content 1050 and
        // view 400 give a range of 650, so an offset of 860 yields 210 and triggers OnLoadMore on
        // every drag event. It uses the position from before this drag is applied.
        float lastDelta = _currPos.y - (_contentSize.y - _viewSize.y);
        if (lastDelta > 200)
        {
            OnLoadMore();
        }
        return base.OnDrag(pos, delta);
    }

    public virtual void OnLoadMore()
    {
    }
}
