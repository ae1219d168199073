/*
 * Base component for UI elements: virtual input hooks report whether they handled an event, and
 * dispatchers bubble unhandled events up the transform hierarchy. Each OnX_ dispatcher calls its
 * own hook and, on false, forwards to the parent's UIEntity. It stops at the first handler or at
 * the first parent without a UIEntity. OnUpdate adds periodic OnUIUpdate callbacks when
 * isEnableUpdateUICallBack is set. The remaining members read or move the object's position and
 * its collider-based size.
 */
using UnityEngine;

public class UIEntity : MonoBehaviour
{
    [HideInInspector]
    public bool isEnableUpdateUICallBack = false;
    protected float uiUpdatetTimer = 0;
    protected float uiUpdateInterval = 1f; 
#region callback
    public delegate void DragEventHandler(Vector2 pos, Vector2 delta);
    public event DragEventHandler  evDrag;
    
    // for debug
    public virtual string debugName ()
    {
        return "UIEntity";
    }

    /// <summary>
    /// Hooks return true to consume the event and stop the bubbling; the defaults consume nothing.
    /// </summary>
    public virtual bool OnTap (Vector2 pos)
    {
        return false;
    }

    public virtual bool OnMultiTouch (InputManager.MyTouch[] touches)
    {
        return false;
    }

    public virtual bool OnDown (Vector2 pos)
    {
        return false;
    }

    public virtual bool OnUp (Vector2 pos, bool retainHit)
    {
        return false;
    }

    public virtual bool OnDrag (Vector2 pos, Vector2 delta)
    {
        return false;
    }

    public virtual bool OnWheel (Vector2 pos, float delta)
    {
        return false;
    }

    public virtual bool OnHold (Vector2 pos, float dur)
    {
        return false;
    }

    public virtual void OnUIUpdate()
    {

    }

    /// <summary>
    /// The timer counts up by deltaT and resets to zero instead of subtracting, so overshoot is
    /// dropped. With an interval of 1 and steps of 0.4, it fires on the third call (1.2) and
    /// restarts at 0.
    /// </summary>
    public virtual void OnUpdate(float deltaT)
    {
        if (isEnableUpdateUICallBack)
        {
            uiUpdatetTimer += deltaT;
            if (uiUpdatetTimer >= uiUpdateInterval)
            {
                uiUpdatetTimer = 0;
                OnUIUpdate();
            }
        }
    }
#endregion

#region Event Caller
    public void OnTap_ (Vector2 pos)
    {
        if (OnTap(pos))
            return;

        if (transform.parent == null) 
            return;

        UIEntity e = transform.parent.GetComponent<UIEntity>();
        if (e == null) 
            return;
        
        e.OnTap_(pos);
    }

    public void OnHold_ (Vector2 pos, float dur)
    {
        if (OnHold(pos, dur))
            return;

        if (transform.parent == null) 
            return;
        
        UIEntity e = transform.parent.GetComponent<UIEntity>();
        if (e == null) 
            return;
        
        e.OnHold_(pos, dur);
    }

    public void OnMultiTouch_ (InputManager.MyTouch[] touches)
    {
        if (OnMultiTouch(touches))
            return;

        if (transform.parent == null) 
            return;

        UIEntity e = transform.parent.GetComponent<UIEntity>();
        if (e == null) 
            return;

        e.OnMultiTouch_(touches);
    }

    public void OnDown_ (Vector2 pos)
    {
        if (OnDown(pos))
            return;

        if (transform.parent == null) 
            return;

        UIEntity e = transform.parent.GetComponent<UIEntity>();
        if (e == null) 
            return;
        
        e.OnDown_(pos);
    }

    /// <summary>
    /// Unlike the other dispatchers, this one reports whether any entity up the chain handled the
    /// release. It returns false when the chain ends unhandled.
    /// </summary>
    public bool OnUp_ (Vector2 pos, bool retainHit)
    {
        if (OnUp(pos, retainHit))
            return true;

        if (transform.parent == null)
            return false;
        
        UIEntity e = transform.parent.GetComponent<UIEntity>();
        if (e == null) 
            return false;
        	
        return e.OnUp_(pos, retainHit);
    }

    public void OnDrag_ (Vector2 pos, Vector2 delta)
    {
        // evDrag fires on every entity the drag reaches, before that entity's hook can consume it.
        if (evDrag != null)
            evDrag(pos, delta);
        
        if (OnDrag(pos, delta))
            return;

        if (transform.parent == null) 
            return;

        UIEntity e = transform.parent.GetComponent<UIEntity>();
        if (e == null) 
            return;

        e.OnDrag_(pos, delta);
    }

    public void OnWheel_ (Vector2 pos, float delta)
    {
        if (OnWheel(pos, delta))
            return;

        if (transform.parent == null) 
            return;

        UIEntity e = transform.parent.GetComponent<UIEntity>();
        if (e == null) 
            return;

        e.OnWheel_(pos, delta);
    }

    /// <summary>
    /// Checks the parent first, not this object. It climbs only through parents that carry a
    /// UIEntity and returns null at the first parent that has neither component.
    /// </summary>
    public UIScrollView getParentScrollView()
    {
        // Find out the parent scrollview first
        Transform p = transform.parent;
        if (p == null)
            return null;

        UIScrollView sv = p.GetComponent<UIScrollView>();
        if (sv != null)
            return sv;

        UIEntity ent = p.GetComponent<UIEntity>();
        if (ent == null) 
            return null;

        return ent.getParentScrollView();
    }
#endregion

    public virtual void Start()
    {
    }

    public virtual void Awake()
    {

    }

    public bool activeSelf ()
    {
        return gameObject.activeSelf;
    }

    public virtual void SetActive(bool b)
    {
        // Skips the call when the object is already in the requested state.
        if (gameObject.activeSelf == b)
            return;
        
        gameObject.SetActive(b);
    }

    public Rect GetRect ()
    {
        // x and y are the transform's world position, not offset by half the size.
        Rect r = new Rect();

        Vector2 pos = GetPosition();
        r.x = pos.x;
        r.y = pos.y;

        Vector2 size = GetSize();
        r.width = size.x;
        r.height= size.y;

        return r;
    }

    public virtual Vector2 GetLocalPosition()
    {
        return new Vector2(transform.localPosition.x, transform.localPosition.y);
    }
    
    public virtual Vector2 GetPosition ()
    {
        return new Vector2(transform.position.x, transform.position.y);
    }
    
    public virtual Vector2 GetSize ()
    {   
        // Only a BoxCollider gives a size, taken from its local size with signs dropped; any other
        // collider, or none, yields zero.
        Vector2 size = new Vector2(0.0f, 0.0f);

        if (gameObject.collider is BoxCollider)
        {
            BoxCollider box = (BoxCollider)gameObject.collider;
            size.x = System.Math.Abs(box.size.x);
            size.y = System.Math.Abs(box.size.y);
        }

        return size;
    }
    
    public void  Move(Vector2 v)
    {
        Move(v.x, v.y);
    }

    public void  Move(float x, float y)
    {
        // Shifts in world space; z is left unchanged.
        Vector3 p = transform.position;
        p.x += x;
        p.y += y;
        transform.position = p;
    }

    public GameObject FindChild (string name)
    {
        // The result includes this object's own transform and, because inactive objects are not
        // requested, only active children. The first name match wins.
        Transform[] ts = GetComponentsInChildren<Transform>();
        foreach (Transform t in ts)
        {
            if (t.gameObject.name == name)
                return t.gameObject;
        }
        
        return null;
    }
}
