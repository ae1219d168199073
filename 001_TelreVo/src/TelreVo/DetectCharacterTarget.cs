/*
 * Scans characters around an entity and locks onto the first valid one found within a radius.
 * Scans run every 0.5 seconds after a random first delay under one second. On detection it sets
 * the target, reveals the entity if it is a stealthed building, and plays its Trigg clip. The task
 * succeeds once that clip passes its AtkOnFire time.
 */
using UnityEngine;

using TelreVo;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Animation;

using TelreVo.Math;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo {
public class DetectCharacterTarget : Task {
    private enum eState {
        detecting,
        detected,
    }
    
    private Entity              entity;
    private float               radius;
    private eState              state;
    private float               releaseTiming;
    private float               releaseTimer = 0f;

    private float               detectInterval = 0f;
    private float               OptDetectInterval = 0.5f;

    public DetectCharacterTarget(Entity entity, float radius) {
        this.entity                     = entity;
        this.radius                     = radius;
        this.state                      = eState.detecting;
    }
    
    public override void OnInitialize() {
        base.OnInitialize();
        Status = RunStatus.Running;
        
        // A random first delay in [0, 1) seconds spreads scans across frames.
        detectInterval = (float)World.Instance.SimulationRand.Rand.NextDouble();
        
    }
    
    protected override RunStatus Run() { 
        switch (state) {
        case eState.detecting:
            // Always counts down by the fixed step, whatever the world tick mode.
            detectInterval -= Time.fixedDeltaTime;

            if (detectInterval <= 0f) {
                Detecting();
                detectInterval = OptDetectInterval;
            }
            break;
        case eState.detected:
            return Detected();
        }
        return Status;
    }
    
    /// <summary>
    /// Rejects same-owner and stealthed characters. A character whose ground or air attribute is
    /// not covered by this entity's targetFlags is also rejected; for example, flags without air
    /// skip flying characters.
    /// </summary>
    private bool IsValid(CharacterEntity chara) {
        TelreVo.Ninja.Game.Shared.BattleProperties    myProps = entity.BattleProps;
        if (chara.OwnerId == entity.OwnerId) {
            return false;
        }
        
        if (chara.StealthMode) {
            return false;
        }
        if ((myProps.targetFlags & EntityFlag.ground) == 0 && 
            (chara.BattleProps.attributes & EntityFlag.ground) != 0) {
           return false;
        }
        if ((myProps.targetFlags & EntityFlag.air) == 0 && 
            (chara.BattleProps.attributes & EntityFlag.air) != 0) {
            return false;
        }
        return true;
    }
    
    private void Detecting() {
        // Takes the first match in list order, not the nearest.
        foreach (CharacterEntity chara in World.Instance.Characters) {
            if (!IsValid(chara)) {
                continue;
            }
            if (Utils.PointInSphere(entity.WorldCentre, radius, chara.WorldCentre)) {
                entity.Target = chara;
                state = eState.detected;
                BuildingEntity building = entity as BuildingEntity;
                if (building != null
                    && !building.IsDestroyed
                    && building.StealthMode
                ) {
                    building.StealthMode = false;
                    building.SetVisible(true);
                }
                
                entity.PlayAnimation(eAnimation.Trigg);
                // Stored so Detected can compare the normalized clip time against the fire event.
                releaseTiming = entity.Representation.GetAnimationEventTime(eAnimationEvent.AtkOnFire);
                break;
            }
        }
    }
    
    private RunStatus Detected() {
        float normalizedTime = entity.Representation.GetAnimationTime();
        
        // Until then the task keeps running, because the entity's clip has not reached its fire
        // point.
        if (normalizedTime > releaseTiming) {                  
            return RunStatus.Success;
        } else {
            return RunStatus.Running;
        }
    }
}
}
