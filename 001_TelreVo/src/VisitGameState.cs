/*
 * Game state for viewing a visited map. Preload puts the loot UI in visit mode and preloads the
 * world. OnBegin switches input to visit mode, enables it, and gives any guild fort the visited
 * map's guild icon. Update ticks input and then the world. OnEnd saves the camera zoom.
 */
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game;

public class VisitGameState : GameState
{
    public VisitGameState()
    { 
    }

    public override void Preload()
    {
        GUIController.Instance.BattleLoot.SetVisit();
        
        World.Instance.Preload();
    }

    public override void OnBegin()
    {
        base.OnBegin();

        InputManager inputManager = InputManager.Instance;
        if (inputManager != null)
        {
            inputManager.SetVisitMode();
            inputManager.SetEnable(true);
        }

        GuildFort buildGuildFort = (GuildFort)World.Instance.FindEntityByAssetId(eEntityAssetId.BBS_GUILD_FORT);
        // A map without a guild fort gets no icon.
        if( buildGuildFort != null )
        {
            buildGuildFort.SetGuildIcon(Player.Instance.MapState.Summary);
        }
    }

    public override void Update(float deltaT)
    {
        InputManager inputManager = InputManager.Instance;
        if (inputManager != null)
        {
            inputManager.GameStateUpdate(deltaT);
        }
        World.Instance.TickUpdate(deltaT);
    }

    public override void OnEnd()
    {
        World.Instance.MainCamera.SaveUserZoom();
    }
}
