/*
 * Shows a floating name and level label for a building entity, attached to a given transform. Show
 * reparents the label, plays the fade-in clip if one is set and fills in the localized building
 * name. It then either hides the level line for decorative kinds or fills it with a level or a
 * broken notice. Hide plays the fade-out clip if there is one, and deactivates the object at once
 * if there is none.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.GameData;
using TelreVo.Math;

[RequireComponent(typeof(Animation))]
public class UIBuildingName : MonoBehaviour
{
    public UITextMeshShadow buildingName;
    public UITextMeshShadow level;
    public AnimationClip fadeInClip;
    public AnimationClip fadeOutClip;

    /////////////////////////////////////////////////////////////////////////////
    // DO NOT USE! THIS IS ON PURPOSE. THIS IS ONLY USE FOR PRELOADING

    public void Preload(eEntityAssetId building)
    {
        GameData.Data gameData = GameData.Instance.data;

        eLocalizationId id = gameData.BuildingData.GetProperties(building).Name;

        buildingName.SetText(gameData.Localization.Get(id));
    }

    /////////////////////////////////////////////////////////////////////////////

    public void Show(Entity parent, Transform attachment)
    {
        SetParent(parent, attachment);

        gameObject.SetActive(true);

        if (fadeInClip != null)
        {
            animation.clip = fadeInClip;
            animation.Play();
        }

        BuildingEntity building = parent as BuildingEntity;

        // The label is already active and fading in at this point, so a non-building parent leaves
        // it visible with its previous text.
        if (building == null)
        {
            UniversalLogger.LogError("Not a building! " + parent.name);
            return;
        }

        GameData.Data gameData = GameData.Instance.data;

        eLocalizationId id = gameData.BuildingData.GetProperties(building.assetId).Name;

        buildingName.SetText(gameData.Localization.Get(id));

        if (building.type == eEntityTypeId.BTY_RES_FAIRY ||
            building.type == eEntityTypeId.BTY_OBS_DECO ||
            building.type == eEntityTypeId.BTY_OBS_OBS ||
            building.assetId == eEntityAssetId.BBS_GUILD_FORT)
        {
            // SetParent zeroed the local position just before, so these kinds always end up one
            // GridX below the attachment instead of drifting further on repeated calls.
            transform.localPosition = transform.localPosition - (Vector3.up * Isometric.GridX);
            level.SetActive(false);
        }
        else
        {
            level.SetActive(true);

            int l = building.Level;

            if (l == 0)
            {
                // Show level 1 if building has no level yet.
                l = 1;
            }

            // Hero thrones show the level of the matching hero from the player's inventory, and
            // fall back to the building level when no hero is found.
            if (building.type == eEntityTypeId.BTY_ARM_HERO)
            {
                eEntityAssetId heroId = HeroHelper.GetHeroIdByThrone(building.assetId.ToString(), GameData.Instance.data);
                HeroDto heroDto = HeroHelper.GetHero(Player.Instance.MapState.Dto.Inventory, heroId);

                if (heroDto != null)
                {
                    l = heroDto.Level;
                }
            }

            string lvlStr = string.Empty;

            // A broken building shows the broken template filled with its name instead of a level
            // number.
            if (building.Dto.State == WorldEntityState.BROKEN)
            {
                lvlStr = string.Format(gameData.Localization.Get(eLocalizationId.MSG_GEN_ITEM_BROKEN), gameData.Localization.Get(id));
            }
            else
            {
                lvlStr = string.Format(gameData.Localization.Get(eLocalizationId.MSG_GEN_LEVEL_NUM), l.ToString());
            }

            level.SetText(lvlStr);
        }
    }

    /////////////////////////////////////////////////////////////////////////////

    public void Hide()
    {
        // With a fade-out clip the object stays active while the clip plays; without one it is
        // deactivated immediately.
        if (fadeOutClip != null)
        {
            animation.clip = fadeOutClip;
            animation.Play();
        }
        else
        {
            gameObject.SetActive(false);
        }

        StopAllCoroutines();
    }

    /////////////////////////////////////////////////////////////////////////////

    private void OnAnimationEnd()
    {
        gameObject.SetActive(false);
    }

    /////////////////////////////////////////////////////////////////////////////

    public void SetParent(Entity parent, Transform attachment)
    {
        transform.parent = attachment;
        transform.localPosition = Vector3.zero;
    }
}
