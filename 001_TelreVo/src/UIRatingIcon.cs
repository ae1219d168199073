/*
 * Shows a battle rating emblem. Set finds the rating group for a numeric rating, and SetFromId
 * maps its class to an atlas sprite name through a static table built once. currIdx remembers the
 * last index, so repeating the same rating skips SetSprite. It starts at -9999 so the first lookup
 * normally differs.
 */
using TelreVo.Ninja;
using TelreVo.Ninja.Game.Shared;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIRatingIcon : MonoBehaviour
{
    public exSprite sprite;
    public exAtlas iconAtlas;
    private static Dictionary<PlayerBattleRatingId, String> idMap;
    private int currIdx = -9999;

    static UIRatingIcon()
    {
        idMap = new Dictionary<PlayerBattleRatingId,String>();

        idMap.Add(PlayerBattleRatingId.RTG_GRUNT_00, "Grunt");
        idMap.Add(PlayerBattleRatingId.RTG_GUARD_00, "Guard");
        idMap.Add(PlayerBattleRatingId.RTG_KNIGHT_00, "Knight");
        idMap.Add(PlayerBattleRatingId.RTG_LEGIONNAIRE_00, "Legionnaire");
        idMap.Add(PlayerBattleRatingId.RTG_CENTURION_00, "Centurion");
        idMap.Add(PlayerBattleRatingId.RTG_CHAMPION_00, "Champion");
        idMap.Add(PlayerBattleRatingId.RTG_WARLORD_00, "Warlord");
        idMap.Add(PlayerBattleRatingId.RTG_HIGH_WARLORD_00, "HighWarlord");
    }

    public void Set(int rating)
    {
        var grp = GameData.Instance.data.PlayerData.FindRatingGroup(rating);
        SetFromId(grp.ratingClass);
    }

    public void SetFromId(PlayerBattleRatingId id)
    {
        String name;
        // Ids missing from the table are logged and leave the sprite as it was.
        if (!idMap.TryGetValue(id, out name))
        {
            UniversalLogger.LogError("[UIRatingIcon] Missing rating enum " + id.ToString());
            return;
        }

        int idx = iconAtlas.GetIndexByName(name);
        if (idx == currIdx)
            return;

        // A name missing from the atlas (negative index) leaves the sprite unchanged, but the
        // index is still stored in currIdx.
        if (idx >= 0)
        {
            sprite.SetSprite(iconAtlas, idx, true);
        }

        currIdx = idx;
    }
}
