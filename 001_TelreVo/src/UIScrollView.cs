/*
 * Clipped scroll panel that moves its active UIEntity children by drag, wheel or a coasting speed,
 * and sets up clipping materials for content added under it. _currPos sums every move made by
 * MoveChild and is the only record of the scroll offset; the bound-back in OnUpdate compares it
 * with _contentSize and _viewSize. OnDown stops coasting, OnDrag moves and records a speed, and
 * OnUp starts coasting if that speed is not zero. AddPanel and RemovePanel walk a whole hierarchy
 * and share per-texture materials through the exClipping table.
 */
using System;
using UnityEngine;

using TelreVo.Ninja.Game.Shared;

[RequireComponent(typeof(exClipping))]
public class UIScrollView : UIEntity {

    private Transform _cacheTransform;

	// Use this for initialization
	public override void Awake () {
        base.Awake();
        // MoveChild does nothing to children until this cache exists, though it still adds to
        // _currPos.
        _cacheTransform = transform;
	}
	
    public override string debugName()
    {
        return "ScrollView";
    }

	public override void Start() {
        // View size comes only from a BoxCollider; without one it stays zero.
        RefreshViewSize();
	}

    public void RefreshViewSize()
    {
        BoxCollider cd = GetComponent<BoxCollider>();
        if(cd == null) return;
        _viewSize.x = cd.size.x;
        _viewSize.y = cd.size.y;
    }

    public virtual void Clear()
    {
        // Children are destroyed, so the offset restarts at zero for new content.
        _currPos = Vector2.zero;
        foreach(Transform tr in gameObject.transform)
        {
            Destroy(tr.gameObject);
        }
    }

    public virtual void AddPanel(GameObject obj, bool add_all_children = true)
    {
        Shader fontShader = null;
        Shader imageShader = null;

        if(UIMain.Instance != null)
        {
            fontShader = UIMain.Instance.clippingFontShader;
            imageShader = UIMain.Instance.clippingShader;
        }
        else if(UIBattleMain.Instance != null)
        {
            fontShader = UIBattleMain.Instance.clippingFontShader;
            imageShader = UIBattleMain.Instance.clippingShader;
        }
        else
        {
            UniversalLogger.LogError("Cannot find clipping shader in main UI. Missing UIMain or UIBattleMain");
        }

        exClipping cp = GetComponent<exClipping>();
        if(cp == null || cp.enabled == false) return; // not a panel
        exPlane pl = obj.GetComponent<exPlane>();

        // With add_all_children false, an object without an exPlane ends the walk there and its
        // children are skipped.
        if(pl == null && add_all_children == false) return;

        TextMesh tm = obj.GetComponent<TextMesh>();
        if(tm != null)
        {

                // setup clipping information
                Renderer rend = obj.renderer;                            

                if(rend != null && rend.sharedMaterial != null)
                {

                    Texture2D tex = rend.sharedMaterial.mainTexture as Texture2D;
                    if(tex != null)
                    {
                        // One clip material is made per texture and stored in the exClipping
                        // table, so every text mesh using the same texture shares it.
                        if(!cp.textureToClipMaterialTable.ContainsKey(tex))
                        {
                            // Create new material wityh 
                            rend.material = new Material(fontShader);											
                            rend.material.mainTexture = tex;
                            cp.AddClipMaterial(tex, rend.material);
                        }
                        else
                        {
                            // assign cached material
                            rend.material = cp.textureToClipMaterialTable[tex];
                        }
                    }
                }
        }
        if(obj.GetComponent<exSpriteBase>() != null)
        {
            // Sprites are only given a clip material when a clipping image shader was found.
            if(imageShader != null)
            {
    	        // setup clipping information
    	        Renderer rend = obj.renderer;                            
    	
        	    if(rend != null && rend.sharedMaterial != null)
    		    {
        	
        		    Texture2D tex = rend.sharedMaterial.mainTexture as Texture2D;
        		    if(tex != null)
    			    {
    				    if(!cp.textureToClipMaterialTable.ContainsKey(tex))
    				    {
    					    // Create new material wityh 
    					    rend.material = new Material(imageShader);											
    					    rend.material.mainTexture = tex;
    					    cp.AddClipMaterial(tex, rend.material);
    				    }
    				    else
    				    {
    					    // assign cached material
    					    rend.material = cp.textureToClipMaterialTable[tex];
    				    }
    			    }
    		    }
            }
        }

        foreach(Transform tr in obj.transform)
        {
            if(tr.gameObject == obj) continue; // escape self

            // The flag passes down unchanged, so every level of the hierarchy follows the same
            // rule.
            AddPanel(tr.gameObject, add_all_children);
        }
    }

    public void RemovePanel(GameObject obj, bool remove_all_children = false)
    {
        exClipping cp = GetComponent<exClipping>();
        if(cp == null || cp.enabled == false) return; // not a panel

        exPlane pl = obj.GetComponent<exPlane>();
        if(pl == null && remove_all_children == false) return;

        TextMesh tm = obj.GetComponent<TextMesh>();
        if(tm != null)
        {
            // setup clipping information
            Renderer rend = obj.renderer;                            

            if(rend != null && rend.sharedMaterial != null)
            {
                Texture2D tex = rend.sharedMaterial.mainTexture as Texture2D;
                
                // Failures while dropping a text mesh's material are swallowed without logging, so
                // removal goes on to the plane and the children.
                try
                {
                    cp.CheckAndRemoveClipMaterial(tex);
                }
                catch(System.Exception)
                {
                }
            }
        }

        if(pl != null)
        {
            try
            {
                cp.RemovePlane(pl);
            }
            catch(System.Exception e)
            {
                UniversalLogger.LogInfo("Error on " + obj.name + " " + e.ToString());
            }
        }

        foreach(Transform tr in obj.transform)
        {
            if(tr.gameObject == obj) continue; // escape self

            RemovePanel(tr.gameObject, remove_all_children);
        }
    }
    
    /// <summary>
    /// Protected so subclasses can set the content extent that OnUpdate clamps against.
    /// </summary>
    protected Vector2 _contentSize = Vector2.zero;
    protected Vector2 _currPos = Vector2.zero;
    protected Vector2 _viewSize = Vector2.zero;

    /// <summary>
    /// Returns the stored content height only; nothing shown here computes it.
    /// </summary>
    public float contenctHeight
    {
        get { return _contentSize.y; }
    }

    public bool vScroll = false;
    public bool hScroll = false;
    public bool canScroll = true;

    protected Vector2 lastDragPos;
    protected Vector2 scrollSpeed;
    protected bool isSmoothScrolling = false;
    /// <summary>
    /// Used both as the speed decay rate and as the bound-back gain in OnUpdate.
    /// </summary>
    private const float kDampening = 5.4f;

    public override bool OnDown(Vector2 pos)
    {
        // Returning false while scrolling is disabled reports the touch as not handled.
        if(!canScroll) return false;

        scrollSpeed = Vector2.zero;
        isSmoothScrolling = false;
        return true;
    }

    public override bool OnUp(Vector2 pos, bool retainHit)
    {
        if(!canScroll) return false;

        if(scrollSpeed != Vector2.zero)
        {
            isSmoothScrolling = true;
        }

        return true;
    }

    public override bool OnDrag(Vector2 pos, Vector2 delta)
    {
        if(!canScroll) return false;

        // Each flag gates one component of the move before it reaches MoveChild.
        if(vScroll == false) delta.x = 0;
        if(hScroll == false) delta.y = 0;

        isSmoothScrolling = false;

        MoveChild(delta);

        // The last drag step becomes the coasting speed that OnUp hands to OnUpdate.
        scrollSpeed = pos - lastDragPos;
        lastDragPos = pos;

        return true;
    }

    public override bool OnWheel(Vector2 pos, float delta)
    {
        if(!canScroll) return false;

        Vector2 new_pos = Vector2.zero;

        // The wheel delta only ever moves the x component, and only when vScroll is set.
        new_pos.x = delta;
        new_pos.y = 0;

        if(vScroll == false) new_pos.x = 0;

        MoveChild(new_pos);
        return true;
    }

    public virtual void OnChildMoved()
    {

    }

    protected void MoveChild(Vector2 pos)
    {
        // The offset is summed before the cache check, so it stays in step with every requested
        // move.
        _currPos += pos;

        if(_cacheTransform == null) return;

        foreach(Transform tr in _cacheTransform)
        {
            if(tr.gameObject == gameObject) continue;
            UIEntity he = tr.gameObject.GetComponent<UIEntity>();
            if(he == null) continue;
            // Only direct, active children with a UIEntity move, and in world space; a hidden
            // child keeps its place while _currPos still changes.
            if(tr.gameObject.activeSelf == false) continue;

            Vector3 tr_pos = tr.position;
            tr_pos.x += pos.x;
            tr_pos.y += pos.y;
            tr.position = tr_pos;
        }
        // Called after each move, even one where no child qualified.
        OnChildMoved();
    }

    public void ResetChild()
    {
        // Moving by the negated offset brings _currPos back to zero and children to where they
        // started, apart from any that were skipped while inactive.
        MoveChild(-_currPos);
    }

    public void ForceScroll(Vector2 speed)
    {
        isSmoothScrolling = true;
        scrollSpeed = speed;
    }

    public override void OnUpdate (float deltaT)
    {
        base.OnUpdate (deltaT);
        if(isSmoothScrolling)
        {        
            // The step for this frame uses the speed before decay.
            Vector2 new_pos = scrollSpeed;

            // Each frame keeps (1 - deltaT * 5.4) of the speed: at deltaT 0.02 that is 0.892.
            scrollSpeed = Vector2.Lerp(scrollSpeed, Vector2.zero, deltaT * kDampening);

            // x smooth bound back
            if(-_contentSize.x + _viewSize.x > _currPos.x)
            {
                float diff = (_currPos.x - (-_contentSize.x + _viewSize.x));
                // Past the x limit the step becomes a pull back toward -_contentSize.x +
                // _viewSize.x, replacing the coasting speed; x is kept between that value and 0.
                new_pos.x = deltaT * kDampening * -diff;
            }
            if(_currPos.x > 0)
            {
                new_pos.x = deltaT * kDampening * -_currPos.x;
            }

            // y soft bound back
            if(_currPos.y > _contentSize.y - _viewSize.y)
            {
                float diff = (_currPos.y - (_contentSize.y - _viewSize.y));
                // Example: content height 500 and view 300 give a limit of 200; at _currPos.y 260
                // the difference is 60, and with deltaT 0.02 the step is -0.108 * 60 = -6.48.
                new_pos.y = deltaT * kDampening * -diff;
            }
            if(_currPos.y < 0)
            {
                new_pos.y = deltaT * kDampening * -_currPos.y;
            }

            // Axis masks are applied after the bound-back, so a locked axis is never pulled back
            // either.
            if(vScroll == false) new_pos.x = 0;		
            if(hScroll == false) new_pos.y = 0;

            MoveChild(new_pos);

            // stop if too slow
            if(System.Math.Abs(new_pos.x) < 1 && System.Math.Abs(new_pos.y) < 1)
            {
                isSmoothScrolling = false;
            }
        }
    }

    public Vector2 GetClippingSize()
    {
        exClipping cp = GetComponent<exClipping>();
        // Zero doubles as the answer when the object does not clip.
        if(cp == null || cp.enabled == false) return Vector2.zero; // not a panel
        return new Vector2(cp.width,cp.height);

    }
}
