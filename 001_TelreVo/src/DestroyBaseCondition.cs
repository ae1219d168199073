/*
 * Counts the buildings a battle has to destroy and reports the condition as met once that count
 * reaches zero. Initialize counts the buildings that are not excluded and subscribes to the
 * world's destroyed event. Each destroyed building then lowers the count, using the same exclusion
 * rule.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class DestroyBaseCondition : BattleCondition
{
    private int destructableCount;

    public override void Initialize()
    {
        destructableCount = 0;
        foreach (BuildingEntity bd in World.Instance.Buildings)
        {
            if (IsExcluded(bd)) continue;
            
            destructableCount++;
        }

        World.Instance.OnBuildingDestroyed += OnBuildingDestroyed;
    }

    public void OnBuildingDestroyed(BuildingEntity entity, Entity attacker)
    {
        if (IsExcluded(entity)) return;

        destructableCount--;
    }

    /// <summary>
    /// Stealth is read here from the BattleProps attribute flags.
    /// </summary>
    private bool IsExcluded(BuildingEntity entity)
    {
        if ((entity.BattleProps.attributes & EntityFlag.stealth) > 0)
            return true;

        if (BattleDefinition.Instance.IsExcluded(entity.type) || entity.Level == 0)
            return true;

        return false;
    }

    public override bool Satisfied()
    {
        return (destructableCount == 0);
    }

    public override int GetStarCount()
    {
        return 0;
    }
}
