/*
 * Runs a building whose visible activity comes from a separate dragon representation on top of its
 * base sprite. Animation requests play a clip named after the building level on the base sprite,
 * and the matching dragon animation on the dragon. The building's Level is swapped for the
 * dragon's level for the length of each dragon call and then restored. Speed, timing, stop and
 * clip checks are forwarded to the dragon. Each update moves the dragon along with the building.
 */
using TelreVo.Ninja;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Game;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;
using TelreVo.Math;

public class DrakeOutpost : BuildingEntity
{
    public EntityRepresentation dragon;
    private Vector3 offset;
    private string currentAnimId;
    /// <summary>
    /// Maps building level to dragon level at index Level - 1, so building levels 1 to 7 are
    /// covered; level 4, for example, gives dragon level 2.
    /// </summary>
    public static int[] LvlDragonWithBase = {1, 1, 2, 2, 2, 3, 3};

    public override void Initialize(WorldEntityDto serverData)
    {
        base.Initialize(serverData);
        // Saves the dragon parent's local offset, which GetProjectilePoint adds to the dragon's
        // locator.
        offset = dragon.transform.parent.localPosition;
    }

    public override void PlayerAnimationRandomFrame(eAnimation animId)
    {
        PlayAnimation(animId);
    }

    public override void PlayAnimation(eAnimation animId)
    {
        // N.B : For level 0, the building needs to be upgraded before playing the animation
        if (Level == 0)
            return;

        //! Activity of the drake base : damage animation
        if (animId == eAnimation.Dmg)
        {
            Representation.PlayAnimation(animId, false);
            dragon.gameObject.SetActive(false);
            // Clearing the cached key makes the next request replay both parts in full, which
            // brings the hidden dragon back.
            currentAnimId = string.Empty;
            return;
        }
        //! Building Animation
        string buildingAnimationName = "Idle_Lv" + Level;
        string dragonAnimationName = buildingAnimationName + "_045";

        // The cache key joins the clip name and the animation, e.g. "Idle_Lv3_045Idle" for level 3
        // Idle. When it matches, the base clip is not restarted, and for Idle only the dragon's
        // looping walk is started again.
        if (currentAnimId == dragonAnimationName + animId)
        {
            //! if the animation is the same as the playing, just switch the animation to idle if nessesary
            if (animId == eAnimation.Idle)
            {
                int oldLvl = Level;
                // Level is temporarily the dragon's level during the dragon call and is restored
                // afterwards.
                Level = LvlDragonWithBase[Level - 1];
                if (!dragon.gameObject.activeSelf)
                    dragon.gameObject.SetActive(true);

                dragon.PlayAnimation(eAnimation.Walk, true);
                Level = oldLvl;
            }

            return;
        }

        // Plays Anim
        Representation.PlayAnimationWithSpecifiedName(animId, dragonAnimationName);
        // The key is recorded so a repeated request with the same animation takes the short path
        // above.
        currentAnimId = dragonAnimationName + animId;

        //! Offset
        Point2f offset = GameData.Instance.gameAnimationMeta.GetSpriteOffset(assetId, buildingAnimationName);
        if (offset != null)
        {
            // The sprite offset for this building level is scaled by the sprite scale and anchored
            // at the bottom centre.
            Representation.exSprite.offset = new Vector2((float) offset.x*Representation.exSprite.scale.x, 
                                                            (float) offset.y*Representation.exSprite.scale.y);
            Representation.exSprite.anchor = exSprite.Anchor.BotCenter;
        }

        //! Seting up the dragon
        bool shouldLoop = false;

        // On the dragon, Idle becomes a looping Walk and Busy becomes a single Att; other
        // animations pass through unchanged.
        if (animId == eAnimation.Idle)
        {
            animId = eAnimation.Walk;
            shouldLoop = true;
        }
        else if (animId == eAnimation.Busy)
        {
            animId = eAnimation.Att;
        }

        int currentLvl = Level;
        Level = LvlDragonWithBase[Level - 1];
        if (!dragon.gameObject.activeSelf)
            dragon.gameObject.SetActive(true);

        dragon.PlayAnimation(animId, shouldLoop);
        Level = currentLvl;
    }

    public override Vector3 GetProjectilePoint()
    {
        return dragon.GetLocatorPosition(ProjLocId) + offset;
    }

    public override void SimulationUpdate(float dt)
    {
        base.SimulationUpdate(dt);
    }

    /// <summary>
    /// Each animation step advances the dragon and turns it to match the building's angle.
    /// </summary>
    public override void SimulationAnimate(float dt)
    {
        base.SimulationAnimate(dt);
        dragon.SimulationUpdate(dt);
        dragon.SetOrientation(Representation.Angle);
    }

    protected override void OnObjectDestroyed()
    {
        base.OnObjectDestroyed();
        dragon.gameObject.SetActive(false);
    }

    #region Bypass to dragon
    public override void SetCurrentAnimationSpeed(float speed)
    {
        dragon.SetCurrentAnimationSpeed(speed);
    }

    public override float GetAnimationTime()
    {
        return dragon.GetAnimationTime();
    }

    public override void StopAnimation()
    {
        // Clears the cache key so the next PlayAnimation starts over even with the same animation.
        currentAnimId = string.Empty;
        dragon.SpriteAnimation.Stop();
    }

    public override bool IsAnimationClipAvailable(eAnimation animId)
    {
        // Busy is checked as Att, with the dragon's level in place, the same mapping PlayAnimation
        // uses.
        if (animId == eAnimation.Busy) animId = eAnimation.Att;
        int oldLvl = Level;
        Level = LvlDragonWithBase[Level - 1];
        bool ready = dragon.IsAnimationClipAvailable(animId);
        Level = oldLvl;
        return ready;
    }

    public override float GetAnimationEventTime(eAnimationEvent key)
    {
        return dragon.GetAnimationEventTime(key);
    }

    public override void OnDeselected()
    {
        base.OnDeselected();
        dragon.ResetSpriteColor();
    }
    #endregion

    public override void TickUpdate(float dt)
    {
        base.TickUpdate(dt);
        // Level 0 buildings skip the dragon update.
        if (Level == 0)
        {
            return;
        }
        dragon.SimulationUpdate(dt);

        // While selected, the dragon copies the base sprite's colour; OnDeselected resets it.
        if (IsSelected)
        {
            dragon.exSprite.color = Representation.exSprite.color;
        }
    }
}
