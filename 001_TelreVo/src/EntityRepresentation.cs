/*
 * Drives the on-screen sprite of one game entity: it resolves direction-specific clip names from
 * animation metadata, plays them through an exSpriteAnimation, keeps the sprite's depth in step
 * with the entity's ground position, and tints the sprite for hit flashes and transparency.
 * Initialize needs Awake to have run and BaseEntity and exSprite to be assigned, because it reads
 * the cached transform, the entity's animation and its position. PlayAnimation and SetOrientation
 * both feed one clip-name builder that snaps the facing angle to a preset for the clip's
 * orientation count. A turn during playback switches to the new directional clip at the same
 * frame. SimulationUpdate advances the animation and fades the hit flash, and the sprite offset is
 * recomputed only when the level or animation changes.
 */
using UnityEngine;
using TelreVo.Math;
using System;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class EntityRepresentation : MonoBehaviour
{
	/// <summary>
	/// Length in seconds of the red fade started by FlashDamage; it is also the divisor that turns
	/// the remaining timer into a lerp factor running from 1 down to 0.
	/// </summary>
	const float HitFlashDuration = 0.2f;
	static Color FlashColor = Color.red;

	public float depth;
	public eEntityAssetId AssetId;
	public Entity BaseEntity;
	public exSprite exSprite;
	public exSpriteAnimation SpriteAnimation;

	public Vector3 Direction { get; private set; }
	public float Angle { get; private set; }
	public eAnimation AnimationId { get; private set; }

	/// <summary>
	/// Local position captured in Awake; AdjustDepthFromPriority always offsets from this base, so
	/// repeated depth changes replace each other instead of adding up.
	/// </summary>
	private Vector3 LocalPosition;
	private string AnimationName;
	/// <summary>
	/// One-based row index into PresetAngle, taken from the speed metadata in PlayAnimation and
	/// reset to 1 in Initialize; any value outside 1 to 6 makes the PresetAngle lookup throw.
	/// </summary>
	private int OrientationCount;
	public AnimationCurve SpeedCurve;
	private Transform CacheTransform;
	/// <summary>
	/// Zero means no flash, a positive value means fading, and a value at or below zero after a
	/// step means the flash is reset to white on the next step.
	/// </summary>
	private float HitFlashTimer = 0.0f;
	private bool EnableTransparency = false;
	private UnityEngine.Animation PropertyAnimation;
	private GameObject stateVfx;

	private bool mDisableRefreshPriority = false;
	private Vector2 SpriteOffset = new Vector2();
	/// <summary>
	/// Set to -1 by Initialize so the first SetAnimationFrame or PlayAnimation always refreshes the
	/// sprite offset.
	/// </summary>
	private int PrevLevel;

    public bool disableRefreshPriority {
        set {
            mDisableRefreshPriority = value;
        }
    }

    /// <summary>
    /// Indexed by orientation count minus one; each row lists the angles that have their own
    /// directional clip. A count of 4 allows 15, 75, 195 and 255, a count of 6 allows six angles,
    /// and counts 1, 2, 3 and 5 give a single facing. Every value is at least 15.
    /// </summary>
    private static readonly int[][] PresetAngle =
	{
		new int[] { 45 },
		new int[] { 15 },
		new int[] { 15 },
		new int[] { 15, 75, 195, 255 },
		new int[] { 15 },
		new int[] { 15, 75, 135, 195, 255, 315 },
	};

	void Awake()
	{
		CacheTransform = transform;
		LocalPosition = new Vector3(CacheTransform.localPosition.x, CacheTransform.localPosition.y, CacheTransform.localPosition.z);
	}

	public void Initialize()
	{
		CacheTransform.localScale = Vector3.one;
		Isometric.ApplyOrientation(CacheTransform);

		PropertyAnimation = BaseEntity.animation;

		// Needs BaseEntity assigned, since the depth comes from its world position and ground
		// size.
		RefreshPriority();
		OrientationCount = 1;
		AnimationName = string.Empty;
		PrevLevel = -1;
		exSprite.color = Color.white;
		EnableTransparency = false;
	}

    public void Update()
    {
        // While the entity's Unity property animation is playing, offset and colour are marked
        // dirty every frame so exSprite re-reads them.
        if (PropertyAnimation == null) {
            return;
        }

        if (PropertyAnimation.isPlaying)
        {
            exSprite.updateFlags |= exPlane.UpdateFlags.OffsetChanged;
            exSprite.updateFlags |= exPlane.UpdateFlags.ColorChanged;
        }
    }

    public void FlashDamage()
    {
        HitFlashTimer = HitFlashDuration;
        exSprite.color = FlashColor;
    }

    public void SimulationUpdate(float deltaT)
    {
		SpriteAnimation.SimulationUpdate(deltaT);

		// A zero timer returns early, so the transparency re-apply below runs only on steps where
		// the flash is active or finishing.
		if (HitFlashTimer == 0.0f) {
            return;
        }

        if (HitFlashTimer > 0.0f)
        {
            HitFlashTimer -= deltaT;
            // With a 0.2 s duration, 0.05 s after FlashDamage the timer is 0.15, the factor is
            // 0.75, and the colour is three quarters of the way from white to red.
            exSprite.color = Color.Lerp(Color.white, FlashColor, HitFlashTimer / HitFlashDuration);
        }
        else
        {
            // The previous step took the timer to zero or below, so the fade finishes one step
            // late with plain white and the timer goes back to idle.
            exSprite.color = Color.white;
            HitFlashTimer = 0.0f;
        }

        // The lerp and the reset both write a full-alpha colour, so half alpha has to be applied
        // again afterwards while transparency is on.
        if (EnableTransparency)
        {
            Color color = exSprite.color;
            color.a = 0.5f;
            exSprite.color = color;
        }
    }

    public void SetTransparent(bool enable)
    {
        EnableTransparency = enable;
        if (enable)
        {
            Color color = exSprite.color;
            color.a = 0.5f;
            exSprite.color = color;
        }
        else
        {
            Color color = exSprite.color;
            color.a = 1;
            exSprite.color = color;
        }
    }

    public Vector3 GetLocatorWorldPosition(string name)
    {
        // The name argument is ignored; every locator resolves to the entity's world centre.
        return BaseEntity.WorldCentre;
    }

    public void ResetSpriteColor()
    {
        exSprite.color = Color.white;
        // Flagging the colour and calling Commit pushes the change out immediately rather than
        // waiting for the next Update.
        exSprite.updateFlags |= exPlane.UpdateFlags.ColorChanged;
        exSprite.Commit();
    }

    public void ResetSprite()
    {
        exSprite.scale = Vector2.one;
        exSprite.color = Color.white;

        // Scale effects the offset in this sprite#Update.
        exSprite.updateFlags |= exPlane.UpdateFlags.OffsetChanged;
        exSprite.updateFlags |= exPlane.UpdateFlags.ColorChanged;
        exSprite.Commit();
    }

    public void SetHighlight(bool highlight)
    {
    }

    public void SetMaxPriority()
    {
        AdjustDepthFromPriority(Isometric.MaxPriority);
    }

    public void AdjustDepthFromPriority(float depth)
    {
		// The sprite moves along its negative forward axis by depth from the base captured in
		// Awake, so a larger priority value moves it further toward negative forward.
		CacheTransform.localPosition = LocalPosition + (-CacheTransform.forward * depth);
    }

    public void RefreshPriority()
    {
        // While refresh is disabled, the depth stays wherever SetMaxPriority or the last refresh
        // left it.
        if (mDisableRefreshPriority) {
            return;
        }

        this.depth = Isometric.CalculatePriority(BaseEntity.WorldPosition, BaseEntity.mGroundSizeX, BaseEntity.mGroundSizeZ);
        AdjustDepthFromPriority(this.depth);
    }

    public void RefreshPriority(Vector3 offsetByGrid)
    {
        if (mDisableRefreshPriority) {
            return;
        }

        // The offset is given in grid cells and every component is scaled by Isometric.GridX; an
        // offset of (1,0,0) shifts the priority position by one GridX along x.
        offsetByGrid = offsetByGrid * Isometric.GridX;
        this.depth = Isometric.CalculatePriority(BaseEntity.WorldPosition + offsetByGrid, BaseEntity.mGroundSizeX, BaseEntity.mGroundSizeZ);
        AdjustDepthFromPriority(this.depth);
    }

    public void SetOrientation(float angle)
    {
        Angle = angle;
        // Only angles of 360 or more are wrapped, so 370 becomes 10 while negative angles stay as
        // they are. Direction uses the raw argument, which gives the same rotation.
        if (Angle >= 360.0f)
        {
            Angle = Angle % 360.0f;
        }
        Quaternion quat = Quaternion.Euler(0, angle, 0);
        // Negative Vector3.left is +x, so an angle of 0 faces +x and the vector is then rotated
        // about y.
        Direction = quat * -Vector3.left;
        UpdateAnimationOrientation();
    }

    public bool IsAnimationClipAvailable(eAnimation animId)
    {
        // Resolves the name the same way PlayAnimation would, using the orientation count of the
        // requested clip rather than the current one. It then asks the animation component whether
        // that directional clip exists. The speed curve returned by Get is discarded.
        string srcName = GameData.Instance.gameAnimationMeta.GetAnimationClipName(AssetId, BaseEntity.Level, animId);

        // Get the desired clip name and see if it is in the clip
        int outOrientationCount = 1;
        GameData.Instance.animationExtractSpeedMeta.Get(AssetId, srcName, out outOrientationCount);
        string dstName = GetAnimationClipName(srcName, outOrientationCount);

        exSpriteAnimState clip = SpriteAnimation.GetAnimation(dstName);
        return (clip != null);
    }

    public bool IsCurrentAnimationReachedEnd()
    {
        exSpriteAnimState clip = SpriteAnimation.GetCurrentAnimation();
        if (clip == null)
        {
            return true;
        }

        // A missing current clip counts as finished.
        return clip.time >= clip.length;
    }

    public float GetAnimationLength(eAnimation animId)
    {
        string srcName = GameData.Instance.gameAnimationMeta.GetAnimationClipName(AssetId, BaseEntity.Level, animId);
        
        // Get the desired clip name and see if it is in the clip
        int outOrientationCount = 1;
        GameData.Instance.animationExtractSpeedMeta.Get(AssetId, srcName, out outOrientationCount);
        string dstName = GetAnimationClipName(srcName, outOrientationCount);

        exSpriteAnimState clip = SpriteAnimation.GetAnimation(dstName);
        if (clip != null)
        {
            return clip.length;
        }

        // A clip that cannot be found reports a length of 0.
        return 0.0f;
    }

    public void SetCurrentAnimationSpeed(float speed)
    {
        exSpriteAnimState clip = SpriteAnimation.GetCurrentAnimation();
        if (clip != null && clip.speed != speed)
        {
            clip.speed = speed;
        }
    }

    /// <summary>
    /// Unlike PlayAnimation, this keeps the current OrientationCount and SpeedCurve, so the
    /// directional suffix is built with the previous clip's orientation count.
    /// </summary>
    public void SetAnimationFrame(eAnimation animId, int frame)
    {
        if (SpriteAnimation != null)
        {
            string animationName = GameData.Instance.gameAnimationMeta.GetAnimationClipName(AssetId, BaseEntity.Level, animId);
            AnimationName = animationName;

            // Get the desired clip name and see if it is in the clip
            string animationClipName = GetAnimationClipName(AnimationName, OrientationCount);
            SpriteAnimation.SetFrame(animationClipName, frame);

            // This is compared with AnimationId before it is updated below, so a change of level
            // or animation id triggers exactly one offset refresh.
            if (BaseEntity.Level != PrevLevel || animId != AnimationId)
            {
                RefreshSpriteOffset();
                PrevLevel = BaseEntity.Level;
            }

            AnimationId = animId;
        }
    }

    public void RefreshSpriteOffset()
    {
        // The metadata offset is scaled by the current sprite scale, so an offset of (10, 20) at
        // scale (0.5, 0.5) becomes (5, 10). A null result leaves the offset untouched.
        Point2f so = GameData.Instance.gameAnimationMeta.GetSpriteOffset(AssetId, AnimationName);
        if (so != null)
        {
            SpriteOffset.Set(so.x * exSprite.scale.x, so.y * exSprite.scale.y);
            exSprite.offset = SpriteOffset;
        }
    }

    /// <summary>
    /// Plays the caller's clip name verbatim and skips the metadata lookup, the direction suffix,
    /// AnimationName and the offset refresh. An empty name only updates AnimationId.
    /// </summary>
    public void PlayAnimationWithSpecifiedName(eAnimation animId, string animClipName)
    {
        if (SpriteAnimation != null)
        {
            AnimationId = animId;
            if (animClipName != string.Empty) {
                SpriteAnimation.Play(animClipName);
            }
        }
    }

    public void PlayAnimation(eAnimation animId, bool randomFrame = false)
    {
        if (SpriteAnimation != null)
        {
			string newAnimationName = GameData.Instance.gameAnimationMeta.GetAnimationClipName(AssetId, BaseEntity.Level, animId);
			// If the component reports that it is playing (queried with an empty name) and the
			// base clip name is unchanged, nothing restarts. Even a different animId that maps to
			// the same name keeps the old AnimationId and frame.
			if (SpriteAnimation.IsPlaying(string.Empty) && AnimationName == newAnimationName)
			{
				return;
			}

            eAnimation prevAnimationId = AnimationId;
            AnimationId = animId;
            AnimationName = newAnimationName;
            // Get returns the speed curve and also writes OrientationCount, which later drives
            // clip names and locator angles.
            SpeedCurve = GameData.Instance.animationExtractSpeedMeta.Get(AssetId, AnimationName, out OrientationCount);

			// Get the desired clip name and see if it is in the clip
            string animationClipName = string.Empty;
            // Damage clips use the bare base name with no angle suffix, a centred anchor and a
            // zero offset. Every other clip gets the directional suffix and a bottom-centre
            // anchor.
            if (animId == eAnimation.Dmg)
            {
                animationClipName = AnimationName;
                exSprite.anchor = exPlane.Anchor.MC;
                exSprite.offset = new Vector2(0,0);
            }
            else
            {
                animationClipName = GetAnimationClipName(AnimationName, OrientationCount);
                exSprite.anchor = exPlane.Anchor.BC;
            }

            try
            {
                SpriteAnimation.Play(animationClipName);
            }
            catch (Exception e)
            {
                // A failed play is only logged; the random frame, offset and effects steps still
                // run.
                UniversalLogger.LogError("SpriteAnimation " + e);
            }

            if (randomFrame)
            {
                // Set to a random frame
                exSpriteAnimState clip = SpriteAnimation.GetCurrentAnimation();
                if (clip != null)
                {
                    int numFrames = clip.frameTimes.Count;
                    // If Next returns 0 to numFrames-1, then with 4 frames and a 1 s clip fR is 1
                    // to 4, giving start times of 1, 0.5, 0.33 or 0.25 s before wrapping.
                    float fR = (World.Instance.SimulationRand.Rand.Next(numFrames) + 1);
                    clip.time = clip.clip.WrapSeconds(clip.length / fR, clip.wrapMode);
                }
            }

            // The offset is refreshed on a level change, when leaving Dmg (whose zero offset has
            // to be replaced), or when switching to a different non-Dmg animation. Entering Dmg
            // keeps the zero offset set above.
            if (BaseEntity.Level != PrevLevel || prevAnimationId == eAnimation.Dmg ||
                (animId != eAnimation.Dmg && animId != prevAnimationId))
            {
                RefreshSpriteOffset();
                PrevLevel = BaseEntity.Level;
            }

            SpawnStateVfx(animId);
        }
    }

    void SpawnStateVfx(eAnimation animId)
    {
        // Damage bypasses every filter. Any other animation clears the effect when it is Idle
        // outside NORMAL mode, on low-performance devices, for assets other than the three listed,
        // or for barriers on devices that are not high-performance.
        if (animId != eAnimation.Dmg)
        {
            // Clear up the vfx as most of the stateVfx is used for constantly playing it.
            if (World.Instance.mode != World.eMode.NORMAL &&
                animId == eAnimation.Idle)
            {
                ClearStateVfx();
                return;
            }

            if (Environment.IsLowPerformance())
            {
                ClearStateVfx();
                return;
            }

            if ((AssetId != eEntityAssetId.BBS_TREE_OF_LIFE) &&
                (AssetId != eEntityAssetId.BBS_BARRIERS) &&
                (AssetId != eEntityAssetId.BBS_HERO_PORTAL)) {
                ClearStateVfx();
                return;
            }

            if (!Environment.IsHighPerformance() && AssetId == eEntityAssetId.BBS_BARRIERS)
            {
                ClearStateVfx();
                return;
            }
        }

        // The template can be null, in which case the call only clears the current effect.
        GameObject vfxTemplate = GameData.Instance.vfxResource.GetStateVfxForAnimation(AssetId, BaseEntity.Level, animId);
        SpawnStateVfx(vfxTemplate);
    }

    public void SpawnStateVfx(GameObject vfxTemplate)
    {
        // Only one state effect is kept; the previous one goes back to the pool before the new one
        // spawns.
        ClearStateVfx();

        if (vfxTemplate != null)
        {
            stateVfx = ObjectPool.Instance.SpawnObject(vfxTemplate, CacheTransform.position, CacheTransform);
        }
    }

    public void ClearStateVfx()
    {
        if (stateVfx != null)
        {
            ObjectPool.Instance.ReleaseObject(stateVfx);
            stateVfx = null;
        }
    }

    void UpdateAnimationOrientation()
    {
        if (SpriteAnimation.IsPlaying(string.Empty))
        {
            exSpriteAnimState clip = SpriteAnimation.GetCurrentAnimation();
            if (clip == null)
            {
                return;
            }

            string animationClipName = GetAnimationClipName(AnimationName, OrientationCount);
            if (animationClipName == clip.name)
            {
                return;
            }

            // Restarting at the current frame index lets a turn swap to the new directional clip
            // without rewinding the animation.
            SpriteAnimation.Play(animationClipName, SpriteAnimation.GetCurFrameIndex());
        }
    }

    private string GetAnimationClipName(string assetName, int orientationCount)
    {
        // The angle is snapped against the PresetAngle row for the orientation count. If the snap
        // yields 75, "Walk" becomes "Walk_075", and 195 gives "Walk_195"; because every preset is
        // at least 15, the number always has three digits.
        int snapAngle = Utils.ClampToNearestInt(Angle, PresetAngle[orientationCount - 1]);
        string zeroPadding = (snapAngle < 100) ? "0" : string.Empty;
        return assetName + "_" + zeroPadding + snapAngle.ToString();
    }

    // Represents the displacement
    public Vector3 GetDirectionBaseSpeedMS()
    {
        // This is zero whenever GetBaseSpeedMS finds no speed curve or no current clip.
        return Direction * GetBaseSpeedMS();
    }

    public float GetBaseSpeedMS()
    {
        if (SpeedCurve == null)
        {
            return 0.0f;
        }

        exSpriteAnimState clip = SpriteAnimation.GetCurrentAnimation();
        if (clip == null)
        {
            return 0.0f;
        }

        //// Unable to get the current time specified by the caller, use playback time.
        float timePos = clip.clip.WrapSeconds(clip.time, clip.wrapMode);
        float baseSpeedMetersPerSecond = SpeedCurve.Evaluate(timePos); // meters per second.
        // The curve value in metres per second is converted to Unity units with
        // Isometric.Max3DMetreToUnityScale.
        return baseSpeedMetersPerSecond * Isometric.Max3DMetreToUnityScale;
    }

    public float GetAnimationEventTime(eAnimationEvent eventId)
    {
        // The event is looked up by AnimationId, so the facing and directional clip name play no
        // part.
        float retValue = GameData.Instance.gameAnimationMeta.GetAnimationEventTime(AssetId, AnimationId, eventId);
        return retValue;
    }

    public float GetAnimationTime()
    {
        exSpriteAnimState clip = SpriteAnimation.GetCurrentAnimation();
        if (clip == null)
        {
            return 0.0f;
        }

        return clip.time;
    }

    public Vector3 GetLocatorPosition(string locatorId)
    {
        // Snaps the angle exactly as the clip names do, takes the interpolated locator offset for
        // the current animation, and adds the entity's world centre.
        int snapAngle = Utils.ClampToNearestInt(Angle, PresetAngle[OrientationCount - 1]);
        Vector3 normalisedPos = AnimationUtils.GetLocatorInterp(SpriteAnimation, GameData.Instance.gameAnimationMeta, AssetId, AnimationName, locatorId, snapAngle);
        return BaseEntity.WorldCentre + normalisedPos; //displace it by the entity's position on the map.
    }

    public void SetVisible(bool isVisible)
	{
		// Only the sprite renderer is toggled; animation and any state effect keep running.
		exSprite.enabled = isVisible;
	}

    public void SpawnVfx(GameObject vfxTemplate, bool attach = false)
    {
        // The spawned object is not tracked, so ClearStateVfx never releases it.
        ObjectPool.Instance.SpawnObject(vfxTemplate, CacheTransform.position, attach ? CacheTransform : null);
    }
}
