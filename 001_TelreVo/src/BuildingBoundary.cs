/*
 * Draws a tile outline around counted buildings on the isometric map and fades it in and out.
 * UpdateBoundaryDisplay starts a coroutine that fills legalArr over several frames, marking cells
 * that lie away from any counted building. When that finishes, UpdateBoundaryDisplayInner creates
 * or reuses one GameObject per shown cell and picks one of 16 meshes by which sides touch an
 * unshown cell. Enable and Flash start fades that Update drives through the alpha of
 * mBoundaryMaterial, and Update holds back a fade-in until the rebuild is done.
 */
using UnityEngine;
using System.Collections;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Math;

public class BuildingBoundary : MonoBehaviour
{
    /// <summary>
    /// Count of rows in NeighbourLocs: the four edge and four diagonal neighbours of a cell.
    /// </summary>
    private const int NumNeighbourDirs = 8;

	public Material mBoundaryMaterial;
	public float mFadeOutDuration = 0.3f;
	public float mFadeInDuration = 0.3f;
	public Color mBoundaryColorNormal;
	public Color mBoundaryColorBattle;
	public Color mBoundaryColor { get; set;}
	public bool mEnabled { get; private set; }
	private bool mIsFading;
	private float mFadeTimer;
	private float mAlpha = 1f;
	private float mFadeOutAlpha = 1f;
    public Transform meshCollection;
    /// <summary>
    /// One mesh per border pattern, indexed by the 4-bit borderIndex built in
    /// UpdateBoundaryDisplayInner.
    /// </summary>
    private Mesh [] gridMeshes = new Mesh[16];
	/// <summary>
	/// Per-cell tile objects, created on first use and afterwards reused and toggled rather than
	/// destroyed.
	/// </summary>
	private GameObject [,] meshArr = new GameObject[40,40];
    /// <summary>
    /// True where a cell is excluded from the outline; filled by ConstructInner and read by
    /// IsGridExcluded.
    /// </summary>
    private bool [,] legalArr = new bool[40,40];

    private static int[,] NeighbourLocs =
        new int[NumNeighbourDirs, 2] { { -1, 0 }, { -1, 1 }, { 0, 1 }, { 1, 1 },
                                        { 1, 0 }, { 1, -1 }, { 0, -1 }, { -1, -1 } };

    private GameObject boundaryGridGroup;

    void Awake()
    {
        boundaryGridGroup = new GameObject();
        boundaryGridGroup.name = "BoundaryGridGroup";
        boundaryGridGroup.transform.parent = transform.root;
        int index = 0;
        // Children of meshCollection are read in hierarchy order, so child n must hold the mesh
        // for border pattern n, and there can be at most 16 of them.
        foreach (Transform t in meshCollection)
        {
            gridMeshes[index] = t.GetComponent<MeshFilter>().sharedMesh;
            ++index;
        }

        mEnabled = false;
        // The outline starts hidden until Enable or Flash activates the group.
        boundaryGridGroup.SetActive(false);
        mIsFading = false;
        mBoundaryColor = mBoundaryColorNormal;
        mBoundaryColorNormal = new Color(mBoundaryColorNormal.r, mBoundaryColorNormal.g, mBoundaryColorNormal.b, mAlpha);
        mBoundaryColorBattle = new Color(mBoundaryColorBattle.r, mBoundaryColorBattle.g, mBoundaryColorBattle.b, mAlpha);
    }
	
	public void UpdateBoundaryDisplay()
    {
        // Only starts the rebuild; the tiles are refreshed when the coroutine finishes some frames
        // later.
        ConstructLegalArr();             
	}

    private void UpdateBoundaryDisplayInner()
    {
        CollisionMap collMap = World.Instance.mCollisionMap;
        WorldCollisionMap map = collMap.collision;
        // A cell is a candidate only if CheckGrid passes for this mask, and it is then shown
        // unless legalArr excludes it.
        uint validationMask = WorldCollisionMap.Mask.any | WorldCollisionMap.Mask.safezone;
       
        int shownGridCount = 0;
        for (int gridX = 0; gridX < Isometric.MapSizeInGrid; ++gridX)
        {
            for (int gridZ = 0; gridZ < Isometric.MapSizeInGrid; ++gridZ)
            {
                if (map.CheckGrid(validationMask, gridX, gridZ) && !IsGridExcluded(gridX, gridZ))
                {
                    ++shownGridCount;
                }
            }
        }

        // Every tile is moved along the camera's forward vector by ten times Isometric.GridX.
        Vector3 zOffset = World.Instance.MainCamera.transform.forward * Isometric.GridX * 10f;
        for (int gridX = 0; gridX < Isometric.MapSizeInGrid; ++gridX)
        {
            for (int gridZ = 0; gridZ < Isometric.MapSizeInGrid; ++gridZ)
            {
                if (map.CheckGrid(validationMask, gridX, gridZ) && !IsGridExcluded(gridX, gridZ))
                {
                    // Bits of borderIndex: 1 when the Z+1 neighbour is not shown, 4 for Z-1, 2 for
                    // X-1 and 8 for X+1; past the map edge the neighbour counts as not shown.
                    // Example: a shown cell whose Z+1 and X+1 neighbours are hidden gets 1+8=9 and
                    // uses gridMeshes[9].
                    int borderIndex = 0;
                    bool fourth = true;
                    if (gridZ < 39)
                    {
                        fourth = !(map.CheckGrid(validationMask, gridX, gridZ+1) && !IsGridExcluded(gridX, gridZ+1));                               
                    }
                    if (fourth)
                    {
                        borderIndex = 1;
                    }

                    bool second = true;
                    if (gridZ > 0)
                    {
                        second = !(map.CheckGrid(validationMask, gridX, gridZ-1) && !IsGridExcluded(gridX, gridZ-1));        
                    }
                    if (second)
                    {
                        borderIndex += 4;
                    }

                    bool third = true;
                    if (gridX > 0)
                    {
                        third = !(map.CheckGrid(validationMask, gridX-1, gridZ) && !IsGridExcluded(gridX-1, gridZ));                              
                    }                 
                    if (third)
                    {
                        borderIndex += 2;
                    }

                    bool first = true;
                    if (gridX < 39)
                    {
                        first = !(map.CheckGrid(validationMask, gridX+1, gridZ) && !IsGridExcluded(gridX+1, gridZ));                               
                    }
                    if (first)
                    {
                        borderIndex += 8;
                    }
                   
                	// The tile is centred in its cell: cell (2,3) sits at 2.5 GridX and 3.5 GridZ
                	// before the offset.
                	float xPos = (gridX+0.5f) * Isometric.GridX;
               		float zPos = (gridZ+0.5f) * Isometric.GridZ;
					if (meshArr[gridX,gridZ] == null)
					{
                        GameObject obj = new GameObject("Grid[" + gridX + "," + gridZ + "]");
                        MeshFilter filter = obj.AddComponent<MeshFilter>();
						filter.sharedMesh = gridMeshes[borderIndex];

						MeshRenderer renderer = obj.AddComponent<MeshRenderer>();
						renderer.material = this.mBoundaryMaterial;
						obj.transform.position = new Vector3(xPos, 0, zPos) + zOffset;

                        obj.transform.parent = boundaryGridGroup.transform;
						meshArr[gridX,gridZ] = obj;    
					}
                    else
                    {
						// Reused tiles are reactivated and get their mesh swapped, since their
						// border pattern may differ from the last rebuild.
						meshArr[gridX,gridZ].SetActive(true);
						meshArr[gridX,gridZ].GetComponent<MeshFilter>().sharedMesh = gridMeshes[borderIndex];
					}                    
                }
                else
                {
                    if (meshArr[gridX, gridZ] != null)
					{
						// Cells that are no longer shown keep their object, which is only
						// deactivated.
						meshArr[gridX,gridZ].SetActive(false);
					}	
                }
            }
        }    
    }

    /// <summary>
    /// Returns true for buildings that do not count for the outline: types BTY_OBS_DECO,
    /// BTY_OBS_OBS and BTY_OBS_TOMB, stealth-flagged buildings, and ones whose Dto state is
    /// RECOVERING.
    /// </summary>
    private bool ignoreBuilding(BuildingEntity building)
    {
        bool isStealth = ((building.BattleProps.attributes & EntityFlag.stealth) != 0);
        return building.type == eEntityTypeId.BTY_OBS_DECO
            || isStealth
            || building.type == eEntityTypeId.BTY_OBS_OBS
            || building.type == eEntityTypeId.BTY_OBS_TOMB
            || building.Dto.State == TelreVo.Ninja.Game.ServiceModel.Dtos.WorldEntityState.RECOVERING;
    }

    private int ConstructX = 0;
    private int ConstructZ = 0;
    /// <summary>
    /// False while ConstructInner is still filling legalArr; Update reads it to hold off a fade-in.
    /// </summary>
    private bool ConstructDone = true;

    private void ConstructLegalArr()
    {
        ConstructDone = false;
        ConstructX = 0;
        ConstructZ = 0;
        // Stopping all coroutines cancels an unfinished earlier rebuild so two never fill legalArr
        // at once, and it also cancels a pending auto-close from SetStateAfterTime.
        StopAllCoroutines();
        StartCoroutine(ConstructInner());
    }

    private IEnumerator ConstructInner()
    {
        int load = 0;

        while (ConstructX < 40)
        {
            ConstructZ = 0;

            while (ConstructZ < 40)
            {
                legalArr [ConstructX, ConstructZ] = IsGridExcludedInternal(ConstructX, ConstructZ);
                load++;
                ConstructZ++;
                // Yields once every 101 cells, so the 1600 cells are spread over about 16 frames.
                if (load > 100)
                {
                    load = 0;
                    yield return new WaitForEndOfFrame();
                }
            }
            ConstructX++;
        }
        ConstructDone = true;
        UpdateBoundaryDisplayInner();
        // If the outline is off by now, the fade-out state is reset to full alpha and a full
        // mFadeOutDuration.
        if (!mEnabled)
        {
            mFadeOutAlpha = 1f;
            SetAlpha(1f);
            mFadeTimer = mFadeOutDuration;
        }
        yield return null;
    }

	private bool IsGridExcluded(int gridX, int gridZ)
    {
        return legalArr[gridX, gridZ];
    }
	

    /// <summary>
    /// Returns true when the cell holds no counted building and none of its eight neighbours does;
    /// a cell with a counted building or touching one returns false and so can be shown.
    /// GetBuilding returns null outside the map, so neighbours past the edge count as empty.
    /// </summary>
    private bool IsGridExcludedInternal(int gridX, int gridZ)
    {
        CollisionMap collMap = World.Instance.mCollisionMap;
        BuildingEntity target = collMap.GetBuilding(gridX, gridZ);
        if (target == null
            || (target != null && ignoreBuilding(target)))
        {
            bool isAdjacentToObstacle = false;
            for (int i = 0; i < NumNeighbourDirs; ++i)
            {
                int searchX =  gridX + NeighbourLocs[i, 0];
                int searchZ = gridZ + NeighbourLocs[i, 1];
                BuildingEntity building = collMap.GetBuilding(searchX, searchZ);

                if(building != null
                    && !ignoreBuilding(building))
                {
                    isAdjacentToObstacle = true;
                    break;
                }
                
            }
            return !isAdjacentToObstacle;
        }
        return false;
    }

	public void Update()
	{
        if (!ConstructDone && mEnabled) // disabled before update done...
        {
            return;
        }

		if (mIsFading)
		{
			mFadeTimer -= Time.deltaTime;
			
			// Example with both durations at 0.3: 0.15 s into a fade-out the alpha is 1 × 0.15/0.3
			// = 0.5, and 0.1 s into a fade-in it is 1 × (1 − 0.2/0.3), about 0.33.
			var alpha = mAlpha;
			if (!mEnabled)
			{
				//fading out
				alpha = mFadeOutAlpha * (mFadeTimer / mFadeOutDuration); 
			}
			else
			{
				//fading in
				alpha = mAlpha * (1f - mFadeTimer / mFadeInDuration); 
			}
			
			SetAlpha(Utils.Clamp(alpha, 0f, 1f));
			
			if(mFadeTimer <= 0f)
			{
                // The group stays active only if enabled, so a finished fade-out hides the tiles.
                boundaryGridGroup.SetActive(mEnabled);
				mIsFading = false;

                // automatically close after a while
                if (autoFade)
                {
                    StartCoroutine(SetStateAfterTime(1.0f,false));
                }
			}
		}
    }

    /// <summary>
    /// Waits sec seconds, then calls Enable(state) without autoFade.
    /// </summary>
    private IEnumerator SetStateAfterTime(float sec, bool state)
    {
        yield return new WaitForSeconds(sec);
        Enable(state);
    }
	
	/// <summary>
	/// Only a change of state resets the timer; calling with the current state still sets
	/// mIsFading, and if the timer has already run out that fade ends on the next frame. Enabling
	/// activates the group at alpha 0 before fading in, and disabling starts from full alpha and
	/// clears autoFade.
	/// </summary>
	public void Enable(bool enabled, bool autoFade = false)
	{
		if (mEnabled != enabled)
		{
			mEnabled = enabled;
			if (!mEnabled)
			{                                                                         
				mFadeTimer = mFadeOutDuration;
				mFadeOutAlpha = 1f;
				SetAlpha(mFadeOutAlpha);
				this.autoFade = false;
			}
			else
			{                                                                         
				mFadeTimer = mFadeInDuration;				
                boundaryGridGroup.SetActive(true);
				SetAlpha(0f);
                this.autoFade = autoFade;
			}
		}
		mIsFading = true;
	}
	
	/// <summary>
	/// Shows the outline at full alpha, then fades it out. It sets mEnabled directly instead of
	/// going through Enable, and clears autoFade itself.
	/// </summary>
	public void Flash()
	{
		mIsFading = true;
		mEnabled = false;
		autoFade = false;
		mFadeTimer = mFadeOutDuration;
        boundaryGridGroup.SetActive(true);
		SetAlpha(1f);      
	}

    void OnDisable()
    {
        SetAlpha(0f);
    }

    private bool autoFade = false;

	private void SetAlpha(float alpha)
	{
		// The fade acts on mBoundaryMaterial as a whole, keeping the RGB of mBoundaryColor and
		// replacing only alpha.
		mBoundaryMaterial.color = new Color(mBoundaryColor.r, mBoundaryColor.g, mBoundaryColor.b, alpha);
	}

    public void Preload()
    {
        // Sets the material fully transparent in the current boundary colour without touching any
        // fade state.
        mBoundaryMaterial.color = new Color(mBoundaryColor.r, mBoundaryColor.g, mBoundaryColor.b, 0f);
    }
}
