/*
 * Keeps the first BattleDefinition to wake as the static Instance, logging an error for any later
 * one, and reports whether an entity type is listed in TargetExclusion.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class BattleDefinition : MonoBehaviour
{
	public eEntityTypeId[] TargetExclusion;
    public static BattleDefinition Instance {get;private set;}

	public BattleDefinition() {}

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            UniversalLogger.LogError("More than 1 instance of " + gameObject.name);
        }
    }

	/// <summary>
	/// An empty TargetExclusion array returns false.
	/// </summary>
	public bool IsExcluded(eEntityTypeId typeId)
	{
		var count = this.TargetExclusion.Length;
		for (var i = 0; i < count; ++i)
		{
			if (this.TargetExclusion[i] == typeId)
			{
				return true;
			}
		}
		return false;
	}
}
