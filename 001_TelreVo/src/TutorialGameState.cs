
/// <summary>
/// Game state that enables input when it begins. Each Update passes the frame time to the input
/// manager, if there is one, then advances the world simulation. It also tells the application not
/// to restart while this state is active.
/// </summary>
public class TutorialGameState : GameState
{
    public TutorialGameState()
    {
    }

    public override void OnBegin()
    {
        base.OnBegin();

        InputManager inputManager = InputManager.Instance;
        if (inputManager != null)
        {
            inputManager.SetEnable(true);
        }
    }

    public override void Update(float deltaT)
    {
        InputManager inputManager = InputManager.Instance;
        if (inputManager != null)
        {
            inputManager.GameStateUpdate(deltaT);
        }
        
        World.Instance.SimulationUpdate(deltaT);
    }

    public override void OnApplicationDidBecomeActive(string param, out bool cancelReboot)
    {
        cancelReboot = true;    // tell the application state manager not to restart during this state
    }
}
