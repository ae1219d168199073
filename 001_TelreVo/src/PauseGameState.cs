/// <summary>
/// Paused state that keeps updating input but not the world, and always cancels the reboot when the
/// app becomes active again.
/// </summary>
public class PauseGameState : GameState
{
    public PauseGameState()
    {
    }

    public override void OnBegin()
    {
        base.OnBegin();
    }

    public override void Update(float deltaT)
    {
        InputManager input = InputManager.Instance;
        if (input != null)
        {
            input.GameStateUpdate(deltaT);
        }
    }

    public override void OnApplicationDidBecomeActive(string param, out bool cancelReboot)
    {
        cancelReboot = true;
    }
}
