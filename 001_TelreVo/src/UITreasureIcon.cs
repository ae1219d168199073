/*
 * Sets an icon sprite by looking up a name in the atlas. Map mode picks one of the first three
 * names in texture, and SetDaily and SetPVP use the fourth and fifth.
 */
using UnityEngine;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Net;
using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Game.Shared;

public class UITreasureIcon : MonoBehaviour
{
    //-----------------------------------------------------------------------------
    public exAtlas atlas;
    public exSprite sprite;

    /// <summary>
    /// Order matters, because indices 0 to 2 serve Set, 3 serves SetDaily and 4 serves SetPVP.
    /// </summary>
    static string[] texture = { "Icon_Bronze", "Icon_Silver", "Icon_Gold", "Icon_Crystal", "Icon_Diamond" };

    //-----------------------------------------------------------------------------
    public void Set(eMapModeId mode)
    {
        string name = string.Empty;

        // Any mode other than these three leaves the name empty and still passes it to the atlas
        // lookup.
        switch (mode)
        {
            case eMapModeId.LMT_NORMAL: name = texture[0]; break;
            case eMapModeId.LMT_HEROIC: name = texture[1]; break;
            case eMapModeId.LMT_LEGENDARY: name = texture[2]; break;
        }

        int index = atlas.GetIndexByName(name);
        sprite.SetSprite(atlas, index);
    }

    public void SetDaily()
    {
        int index = atlas.GetIndexByName(texture[3]);
        sprite.SetSprite(atlas, index);
    }

    public void SetPVP()
    {
        int index = atlas.GetIndexByName(texture[4]);
        sprite.SetSprite(atlas, index);
    }
};
