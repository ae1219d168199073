/*
 * Holds the storage caps for gold dust, essence and rainbow essence, which Add builds up from
 * building storage data and IsOverMax checks against.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;


namespace TelreVo.Ninja.Game.Shared 
{
	public class InventoryMax
	{
		public int GoldDustMax;
		public int EssenceMax;
		public int RainbowEssenceMax;

		public InventoryMax ()
		{
		}public bool IsOverMax(eItemTypeId type, int amount)
		{
			// Only amounts above a cap count as over, so with a 1000 cap, 1000 passes and 1001
			// fails; crystal is never capped, and any other type is always over.
			switch(type) 
			{
				case eItemTypeId.ITY_GOLD_DUST:
					return (amount > GoldDustMax);
				case eItemTypeId.ITY_ESSENCE:
					return (amount > EssenceMax);
				case eItemTypeId.ITY_RAINBOWESSENCE:
					return (amount > RainbowEssenceMax);
				case eItemTypeId.ITY_CRYSTAL:
					return false;
				default:
					return true;
			}
		}public void Add(BuildingFunctionData.Data.Storage data)
		{
			// Storage entries of other types are ignored, so callers can pass every storage slot
			// without filtering.
			switch(data.type)
			{
				case eItemTypeId.ITY_GOLD_DUST:
					GoldDustMax += data.cap;
					break;
				case eItemTypeId.ITY_ESSENCE:
					EssenceMax += data.cap;
					break;
				case eItemTypeId.ITY_RAINBOWESSENCE:
					RainbowEssenceMax += data.cap;
					break;
			}
		}
	}
}
