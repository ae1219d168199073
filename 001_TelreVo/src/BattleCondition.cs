using UnityEngine;
using TelreVo.Ninja.Game.Shared;

// this is the base interface for implementing BattleCondition Scripts
public class BattleCondition : MonoBehaviour
{
    /// <summary>
    /// The base conditions are never satisfied and award zero stars. Subclasses override Satisfied
    /// and GetStarCount.
    /// </summary>
    public BattleCondition()
        : base()
    {

    }

    // Initialize called for each BattleCondition after the battle has been initialized and begins
    public virtual void Initialize()
    {
    }

    // Satisfied is called each frame to determine whether the conditions were satisfied.
    // returns true if all conditions were satisfied
    // returns false if conditions were not yet satisfied
    public virtual bool Satisfied()
    {
        return false;
    }

	// GetStarCount checks the conditions that were set to determine the number of stars acheived based on the condition type. 
	// Override this function in the child class and add star count computation based on actual conditions set for specific battles.
	public virtual int GetStarCount()
	{
		return 0;
	}
}
