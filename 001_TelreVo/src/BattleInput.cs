/*
 * Turns one finger's touch events into deploy orders. OnBegin, OnMove and OnEnd are called with
 * queued touch phases, and then FixedUpdate advances the hold timers on the fixed step. A short
 * tap deploys at the release point. Holding still for long enough starts auto deploy, which
 * deploys repeatedly at the last known position and speeds up until it reaches a floor. Each
 * deploy is checked against the selection and the remaining stock in InputGame_Battle's static
 * fields. It is then projected onto the ground and clamped near the map edges, and finally written
 * into the shared action buffer rather than spawned directly.
 */
using UnityEngine;
using System;
using System.Linq;
using TelreVo;
using TelreVo.Ninja.Game;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Net;
using Math = TelreVo.Math;

[Serializable]
public class BattleTouch
{
    public int fingerId;
    public TouchPhase phase;
    public Vector2 position;
}

[Serializable]
public class BattleInput
{
    // constants
    static float MinHoldTimeToDeploy = 0.02f;           // min time to hold to trigger deploy
    static float MinHoldTimeToAutoDeploy = 0.3f;        // min time to hold to before auto deploy 
    static float AutoDeployMinInterval = 0.25f;         // the min interval for auto deploying (top speed)
    /// <summary>
    /// Auto deploy gaps start at this value and shrink by the step after each deploy, down to the
    /// minimum. Traced, the gaps are 0.35 s, then 0.27 s, then 0.25 s from then on, because 0.19 is
    /// clamped up.
    /// </summary>
    static float AutoDeployMaxInterval = 0.35f;         // the max interval for auto deploying
    static float AutoDeployIntervalStepDecrease = 0.08f;//per pin roll how much to adjust the intervals by to simulate a slow down

    // serialized
    public bool isHolding;
    /// <summary>
    /// Set once the finger has left the 8 px dead zone; after that, every later move is accepted
    /// without the dead-zone check.
    /// </summary>
    public bool isMoving;
    /// <summary>
    /// Seconds the finger has been held, zeroed by FixedUpdate on any step where isHolding is
    /// false.
    /// </summary>
    public float holdTimer;

    // keep in sync
    public bool isAutoDeployEnabled;
    /// <summary>
    /// Current gap between auto deploys; it is reset to the maximum whenever auto deploy stops or
    /// the finger lifts.
    /// </summary>
    public float autoDeployInterval;
    
    /// <summary>
    /// Countdown to the next auto deploy. Because it sits at zero when auto deploy starts, the
    /// first deploy fires on the very step the hold reaches 0.3 s.
    /// </summary>
    public float autoDeployTimer;
    
    // internal
    private Vector2 lastPos;

    public BattleInput()
    {
        autoDeployTimer = 0f;
        autoDeployInterval = AutoDeployMaxInterval;
    }

    /// <summary>
    /// Runs after the touch events queued for this step. The hold time it accumulates is what OnEnd
    /// uses to tell a tap from a tap-and-hold.
    /// </summary>
    public void FixedUpdate(float dt)
    {
        if( isHolding )
        {
            holdTimer += dt;
        }
        else
        {
            holdTimer = 0f;
        }
        
        // Recomputed every step, so InputGame_Battle can read it right after this call to decide
        // whether camera gestures are allowed.
        isAutoDeployEnabled = (holdTimer >= MinHoldTimeToAutoDeploy);
        if( isAutoDeployEnabled )
        {
            autoDeployTimer -= dt;
            if( autoDeployTimer <= 0f )
            {
                TryDeploy( lastPos );
                // Adding to the timer rather than assigning it carries any overshoot of the step
                // into the next wait, so the average rate follows the interval.
                autoDeployTimer += autoDeployInterval;
                
                autoDeployInterval -= AutoDeployIntervalStepDecrease;
                if(autoDeployInterval < AutoDeployMinInterval)
                {
                    autoDeployInterval = AutoDeployMinInterval;
                }
            }
        }
        else
        {
            autoDeployTimer = 0f;
            autoDeployInterval = AutoDeployMaxInterval;
        }
    }

    // async touch events - appended to FixedUpdate
    public void OnBegin(Vector2 pos)
    {
        isHolding = true;
        isMoving = false;
        lastPos = pos;
    }
    public void OnMove(Vector2 pos)
    {
        if( !isMoving )
        {
            // Add dead zone of 8 px
            Vector2 offset = pos - lastPos;
            // 64 is 8 squared, which avoids a square root. A move of 5 px right and 5 px down
            // gives 50, so it is ignored and lastPos keeps the touch-down point.
            if(offset.sqrMagnitude < 64.0f)
            {
                return;
            }
        }

        // A drag that leaves the dead zone before auto deploy has started sets isHolding to false.
        // The next FixedUpdate then zeroes holdTimer, so releasing after that deploys nothing.
        // During auto deploy, holding stays on and deploys follow lastPos as the finger moves.
        isHolding = isAutoDeployEnabled; // if auto deploy is enabled, moving will not cease the auto deploy
        isMoving = true;
        lastPos = pos;
    }
    public void OnEnd(Vector2 pos)
    {
        // A release deploys only if the hold lasted at least 0.02 s and auto deploy was not
        // running. Without the second check, ending an auto deploy run would add one extra unit at
        // the release point.
        if( holdTimer >= MinHoldTimeToDeploy && !isAutoDeployEnabled ) // we don't deploy if returning from an auto deploy
        {
            TryDeploy(pos);
        }  
        
        isHolding = false;
        lastPos = pos;
        // All timers return to their starting values, so the next touch on this finger begins with
        // the maximum auto deploy interval.
        holdTimer = 0f;
        autoDeployTimer = 0f;
        autoDeployInterval = AutoDeployMaxInterval;
    }

    /// <summary>
    /// On refusal, the error text depends on whether any deployable stock remains. "Out of units"
    /// is shown when nothing is left; otherwise the player is told to choose another unit.
    /// </summary>
    private void TryDeploy(Vector2 pos)
    {
        if(!CanDeploy())
        {
            if(!InventoryHelper.AnythingLeftToDeploy(Player.Instance.UserState))
            {
                UIStatic.Instance.logger.LogError(InputGame_Battle.errorOutOfUnits);
            }
            else
            {
                UIStatic.Instance.logger.LogError(InputGame_Battle.errorChooseOtherUnit);
            }
            return;
        }
        WriteDeploy(pos);
    }

    private bool CanDeploy()
    {
        PlayerState ps = Player.Instance.UserState;
        
        // The building branch only covers the guild fort. Any other building id falls through to
        // the final return false.
        if (InputGame_Battle.selectedType == eItemTypeId.ITY_BUILD)
        {
            eEntityAssetId id = (eEntityAssetId)InputGame_Battle.selectedEnumIndex;
            if( id == eEntityAssetId.BBS_GUILD_FORT )
            {
                PlayerDto mapDto = ps.Dto;
                // A fort already present for this player's id blocks a second one.
                GuildFort buildGuildFort = World.Instance.GetGuildFort( mapDto.Id );
                if( buildGuildFort != null )
                {
                    // can't deploy guild fort if it already exists
                    return false;
                }
                return true;
            }
        }
        else if (InputGame_Battle.selectedType == eItemTypeId.ITY_CHAR)
        {
            eEntityAssetId id = (eEntityAssetId)InputGame_Battle.selectedEnumIndex;
            bool canDeploy = ps.GetTroopCount(id) > 0;

            if (eEntityAssetIdEnums.IsHeroes(id))
            {    
                HeroDto heroDto = HeroHelper.GetHero(ps.Dto.Inventory, id);
                // A hero needs stock, an inventory entry and the state string "Ready". Any one of
                // these missing makes canDeploy false.
                canDeploy &= heroDto != null && heroDto.State == HeroState.Ready.ToString(); //only can deploy when the hero is in ready mode
            }
            return canDeploy;
        }
        else if (InputGame_Battle.selectedType == eItemTypeId.ITY_SPELL)
        {
            return Player.Instance.UserState.GetSpellCount((eSpellId)InputGame_Battle.selectedEnumIndex) > 0;
        }

        return false;
    }

    /// <summary>
    /// Deploy only records an action at the current frame and consumes stock locally. The actual
    /// spawn happens later, when InputGame_Battle.ProcessActionBuffer reads the action back.
    /// </summary>
    private bool WriteDeploy(Vector2 pos)
    {
        Ray ray = InputManager.Instance.GetScreenToWorldRay(pos);
        float distance = 0.0f;

        // A ray that misses the ground plane, such as one aimed at the sky, is rejected with the
        // same zone error and boundary flash as a placement in the safe zone.
        if (!World.Instance.mCollisionMap.GroundPlane.Raycast(ray, out distance))
        {
            UIStatic.Instance.logger.LogError(InputGame_Battle.errorZone);
            World.Instance.mBuildingBoundary.Flash();
            return false;
        }

        // Anything that is not a spell counts here, so guild fort placements are clamped and
        // safe-zone checked too.
        bool isCharacter = (eItemTypeId.ITY_SPELL != InputGame_Battle.selectedType);

        Vector3 worldPos = ray.GetPoint(distance);

        if (isCharacter)
        {
            // how far outside a map edge, in grid cells, a point is still pulled back in
            float ScreenPixelBound = 6.0f;
            // Points from 1 to 6 cells beyond an edge snap to just inside it. For example, x at −3
            // grid widths becomes −0.99 grid widths, and x at MapSizeInGrid + 4 cells becomes
            // MapSizeInGrid + 0.99. Points within one cell of an edge, or more than 6 cells out,
            // are left as they are.
            if (worldPos.x <= -Math.Isometric.GridX && worldPos.x >= -Math.Isometric.GridX * ScreenPixelBound)
            {
                worldPos.x = -Math.Isometric.GridX * 0.99f;
            }
            if (worldPos.x <= (Math.Isometric.MapSizeInGrid + ScreenPixelBound) * Math.Isometric.GridX && worldPos.x >= (Math.Isometric.MapSizeInGrid + 1) * Math.Isometric.GridX)
            {
                worldPos.x = (Math.Isometric.MapSizeInGrid + 0.99f) * Math.Isometric.GridX;
            }
            if (worldPos.z <= -Math.Isometric.GridZ && worldPos.z >= -Math.Isometric.GridZ * ScreenPixelBound)
            {
                worldPos.z = -Math.Isometric.GridZ * 0.99f;
            }
            if (worldPos.z <= (Math.Isometric.MapSizeInGrid + ScreenPixelBound) * Math.Isometric.GridZ && worldPos.z >= (Math.Isometric.MapSizeInGrid + 1) * Math.Isometric.GridZ)
            {
                worldPos.z = (Math.Isometric.MapSizeInGrid + 0.99f) * Math.Isometric.GridZ;
            }
        }

        // The point is tested as a 1×1 grid footprint against the safe border around the map's
        // buildings.
        if (isCharacter && World.Instance.mCollisionMap.collision.IsCollidedWithSafeZone(Math.Isometric.WorldToGridX(worldPos.x),
                                                               Math.Isometric.WorldToGridZ(worldPos.z),
                                                               1,
                                                               1,
                                                               WorldPathCollisionMap.WorldGridSafeBorder))
        {
            UIStatic.Instance.logger.LogError(InputGame_Battle.errorZone);
            World.Instance.mBuildingBoundary.Flash();
            return true;
        }

        // Only troops and spells are subtracted here. A guild fort deploy uses up no counted
        // stock.
        InputGame_Battle.ActionBuffer.WriteDeploy(worldPos, InputGame_Battle.FrameCounter);
        // consume troop
        if (InputGame_Battle.selectedType == eItemTypeId.ITY_CHAR)
        {
            Player.Instance.UserState.ConsumeTroop((eEntityAssetId)InputGame_Battle.selectedEnumIndex, 1);
        }
        else if (InputGame_Battle.selectedType == eItemTypeId.ITY_SPELL)
        {
            Player.Instance.UserState.ConsumeSpell((eSpellId)InputGame_Battle.selectedEnumIndex, 1);
        }

        return true;
    }
}
