/*
 * Multi-headed tower: its base sprite is driven through Representation, and a set of head
 * representations animate, turn and tint alongside it. The number of live heads is
 * LvlHeadCount[Level - 1], so heads must hold at least that many entries. ActiveHead chooses the
 * head that plays Busy and also supplies the projectile point, animation time, event times and
 * stop. PlayAnimation, OnDeselected and TickUpdate return early at level 0. The other per-head
 * loops index LvlHeadCount directly and so need Level to be at least 1.
 */
using UnityEngine;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Math;

public class VenomSpitter : BuildingEntity
{
    public EntityRepresentation[] heads;
    private int ActiveHead = 0;
    /// <summary>
    /// Levels 1 to 3 have one head, 4 to 6 have two, and 7 to 11 have three.
    /// </summary>
    public static int[] LvlHeadCount = { 1, 1, 1, 2, 2, 2, 3, 3, 3, 3, 3 };

    /// <summary>
    /// One base clip per level, played verbatim, so the base has no directional suffix.
    /// </summary>
    static string[] AnimName = { "Base_Lv1_000", "Base_Lv2_000", "Base_Lv3_000", "Base_Lv4_000", "Base_Lv5_000", "Base_Lv6_000", "Base_Lv7_000", "Base_Lv8_000", "Base_Lv9_000", "Base_Lv10_000", "Base_Lv11_000" };
    private Vector2 baseStartOffset;

    protected override void Awake()
    {
        base.Awake();

        // The base offset is captured after base.Awake; RefreshSpriteOffset restores it instead of
        // taking a metadata offset.
        baseStartOffset = Representation.exSprite.offset;
    }

    public override void Initialize(WorldEntityDto serverData)
    {
        base.Initialize(serverData);
        ActiveHead = 0;
    }

    /// <summary>
    /// The random-frame request is dropped here; heads randomise their own Idle frames in
    /// PlayAnimation.
    /// </summary>
    public override void PlayerAnimationRandomFrame(eAnimation animId)
    {
        PlayAnimation(animId);
    }

    public override void OnDeselected()
    {
        base.OnDeselected();
        if (Level == 0)
        {
            return;
        }

        int headCount = LvlHeadCount[Level - 1];
        for (int i = 0; i < headCount; ++i)
        {
            heads[i].ResetSpriteColor();
        }
    }

    public override void RefreshSpriteOffset()
    {
        Representation.exSprite.offset = baseStartOffset;
        Representation.exSprite.anchor = exPlane.Anchor.BC;

        int headCount = LvlHeadCount[Level - 1];
        for (int i = 0; i < headCount; ++i)
        {
            heads[i].RefreshSpriteOffset();
        }
    }

    public override void PlayAnimation(eAnimation animId)
    {
        if (Level == 0)
        {
            return;
        }

        // Damage plays only on the base and hides every head, including unused ones; the next Idle
        // reactivates the heads in use.
        if (animId == eAnimation.Dmg)
        {
            Representation.PlayAnimation(animId);
            for (int i = 0; i < heads.Length; ++i)
            {
                heads[i].gameObject.SetActive(false);
            }
            return;
        }

        string animName = AnimName[Level - 1];
        Representation.PlayAnimationWithSpecifiedName(animId, animName);

        int headCount = LvlHeadCount[Level - 1];
        if (animId == eAnimation.Idle)
        {
            for (int i = 0; i < headCount; ++i)
            {
                if (!heads[i].gameObject.activeSelf)
                {
                    heads[i].gameObject.SetActive(true);
                }
                // Random start frames keep the idle heads from moving in lockstep.
                heads[i].PlayAnimation(animId, true);
            }
        }
        else if (animId == eAnimation.Busy)
        {
            // At level 8 there are three heads, so ActiveHead is chosen from 0 to 2. It stays set
            // for projectile, timing and stop calls until the next Busy.
            ActiveHead = World.Instance.SimulationRand.Rand.Next(headCount);
            for (int i = 0; i < headCount; ++i)
            {
                if (i == ActiveHead)
                {
                    heads[ActiveHead].PlayAnimation(animId);
                }
                else
                {
                    heads[i].PlayAnimation(eAnimation.Idle, true);
                }
            }
        }
    }

    public override Vector3 GetProjectilePoint()
    {
        return heads[ActiveHead].GetLocatorPosition(ProjLocId);
    }

    public override void SimulationUpdate(float dt)
    {
        base.SimulationUpdate(dt);
    }

    public override void SimulationAnimate(float dt)
    {
        base.SimulationAnimate(dt);

        int headCount = LvlHeadCount[Level - 1];
        for (int i = 0; i < headCount; ++i)
        {
            heads[i].SimulationUpdate(dt);
            // Heads take the base's angle each step, so their directional clips follow the base as
            // it turns.
            heads[i].SetOrientation(this.Representation.Angle);
        }
    }

    protected override void OnObjectDestroyed()
    {
        base.OnObjectDestroyed();

        for (int i = 0; i < heads.Length; ++i)
        {
            heads[i].gameObject.SetActive(false);
        }
    }

    public override void SetCurrentAnimationSpeed(float speed)
    {
        int headCount = LvlHeadCount[Level - 1];
        for (int i = 0; i < headCount; ++i)
        {
            heads[i].SetCurrentAnimationSpeed(speed);
        }
    }

    public override float GetAnimationTime()
    {
        return heads[ActiveHead].GetAnimationTime();
    }

    public override void StopAnimation()
    {
        // Only the active head is stopped; the others keep playing.
        heads[ActiveHead].SpriteAnimation.Stop();
    }

    public override bool IsAnimationClipAvailable(eAnimation animId)
    {
        // Availability is judged from head 0's clips alone.
        return heads[0].IsAnimationClipAvailable(animId);
    }

    public override float GetAnimationEventTime(eAnimationEvent key)
    {
        return heads[ActiveHead].GetAnimationEventTime(key);
    }

    public override void TickUpdate(float dt)
    {
        base.TickUpdate(dt);

        if (Level == 0)
        {
            return;
        }

        int headCount = LvlHeadCount[Level - 1];
        for (int i = 0; i < headCount; ++i)
        {
            // Heads are advanced here as well as in SimulationAnimate.
            heads[i].SimulationUpdate(dt);

            if (IsSelected)
            {
                // While the building is selected, each head copies the base sprite's colour every
                // tick; OnDeselected resets the heads to white.
                heads[i].exSprite.color = Representation.exSprite.color;
            }
        }
    }
}
