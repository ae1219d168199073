/*
 * Loads entity prefabs by asset id from bundle paths, instantiates them and initialises the entity
 * component with server data and the owner's battle id. One instance registers in Awake and is
 * exposed through Instance. Buildings are always instantiated fresh and may use a per-asset
 * component class. Characters can come from the object pool and are hidden after initialising.
 */
using UnityEngine;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

public class EntityFactory : MonoBehaviour
{
    private static EntityFactory msInstance = null;

    public static EntityFactory Instance
    {
        get { return msInstance; }
    }

    void Awake()
    {
        // The first instance wins; later ones only log, and Instance keeps pointing at the first.
        if (msInstance == null)
        {
            msInstance = this;
        }
        else
        {
            UniversalLogger.LogError("More than 1 instance of EntityFactory found!");
        }
    }

    public void Preload(eEntityAssetId id)
    {
        GameObject prefab = null;
        if (eEntityAssetIdEnums.IsBuildings(id))
        {
            prefab = GetBuildingResource(id);

        }
        else
        {
            prefab = GetCharacterResource(id);
        }

        // Creates a copy and destroys it at once, running loading and instantiation before the
        // entity is needed.
        GameObject instance = Instantiate(prefab) as GameObject;

        Destroy(instance);
    }

    public BuildingEntity CreateBuildingEntity(WorldEntityDto entityData, string playerId)
    {
        // Enum.Parse throws when the DTO's asset id is not an enum name.
        eEntityAssetId assetId = (eEntityAssetId)System.Enum.Parse(typeof(eEntityAssetId), entityData.AssetId);
        GameObject prefab = GetBuildingResource(assetId);
        if (prefab == null)
        {
            UniversalLogger.LogError("Unable to load resource for entity asset id " + assetId);
            return null;
        }
        string className = AssetIdToClassName.Find(assetId);
        // Assets with no mapped class fall back to the base component name, looked up by string.
        if (string.IsNullOrEmpty(className)) className = "BuildingEntity";

        GameObject instance = Instantiate(prefab) as GameObject;
        BuildingEntity entity = instance.GetComponent(className) as BuildingEntity;
        if(entity == null)
        {
            UniversalLogger.LogError("Unable to GetComponent for entity className " + className);
        } else
        {
            // The owner is set before Initialize so that setup already sees the correct side.
            entity.OwnerId = Player.Instance.GetPlayerBattleId(playerId);
            entity.Initialize(entityData);
        }
        return entity;
    }

    public CharacterEntity CreateCharacterEntity(WorldEntityDto entityData, string playerId, bool usingObjectPool)
    {
        eEntityAssetId assetId = (eEntityAssetId)System.Enum.Parse(typeof(eEntityAssetId), entityData.AssetId);
        GameObject prefab = GetCharacterResource(assetId);
        if (null == prefab)
        {
            UniversalLogger.LogError("Unable to load resource for entity asset id " + assetId);
            return null;
        }

        string className = "CharacterEntity";

        GameObject instance = null;
        if (usingObjectPool)
        {
            instance = ObjectPool.Instance.SpawnObject(prefab, Vector3.zero, null);
        }
        else
        {
            instance = Instantiate(prefab) as GameObject;
        }
        // Characters are always looked up under one class name.
        CharacterEntity entity = instance.GetComponent(className) as CharacterEntity;
        
        entity.OwnerId = Player.Instance.GetPlayerBattleId(playerId);
        entity.Initialize(entityData);
        // don't remove these lines, if not may cause trapped in stealth
        entity.SetVisible(false);

        return entity;
    }


    public GameObject GetBuildingResource(eEntityAssetId assetId)
    {
        // The resource path is the folder plus the enum name; characters use a parallel folder.
        return BundleManager.Instance.LoadResource("Prefabs/Build/" + assetId.ToString()) as GameObject;
    }

    public GameObject GetCharacterResource(eEntityAssetId assetId)
    {
        return BundleManager.Instance.LoadResource("Prefabs/Char/" + assetId.ToString()) as GameObject;
    }
}
