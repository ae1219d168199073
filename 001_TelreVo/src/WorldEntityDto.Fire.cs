/*
 * Keeps per-entity values as strings in a WorldEntityDto's Param dictionary. Alt mode is a key
 * whose presence alone means true, with an empty string as its value. Ammo count is stored as the
 * decimal text of the number.
 */
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public static class AltModeParamData
{
  public static string name = "IsAltMode";
  public static bool IsAltMode(WorldEntityDto dto)
  {
    // Param being null reads as alt mode off.
    if (dto.Param == null) return false;
    return dto.Param.ContainsKey(name);
  }

  public static void SetAltMode(WorldEntityDto dto, bool setAlt)
  {
    if (setAlt)
    {
      if (!dto.Param.ContainsKey(name))
        dto.Param.Add(name, string.Empty);
    }
    else
    {
      if (dto.Param.ContainsKey(name))
        dto.Param.Remove(name);
    }
  }
}

public static class AmmoParamData
{
  public static string AmmoCountKey = "AmmoCount";

  public static void SetAmmoCount(WorldEntityDto dto, int ammoCount)
  {
    // The indexer overwrites an existing count or adds the key.
    dto.Param[AmmoCountKey] = ammoCount.ToString();
  }

  public static int GetAmmoCount(WorldEntityDto dto)
  {
    if (dto.Param == null) return 0;
    string ammoCountStr;
    if (!dto.Param.TryGetValue(AmmoCountKey, out ammoCountStr))
      return 0;

    int ammoCount;
    // A null Param, a missing key or text that does not parse all read as 0, so a stored "abc"
    // gives 0.
    if (!int.TryParse(ammoCountStr, out ammoCount)) return 0;
    return ammoCount;
  }
}
