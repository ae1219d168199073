using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Net;
using TelreVo.Ninja.Game.Shared;

/// <summary>
/// Disables input as soon as the state is constructed and dims the screen. Ending the state
/// re-enables input and fades back.
/// </summary>
public class BlockInputGameState : GameState
{
    public BlockInputGameState()
    {
        InputManager.Instance.SetEnable(false);
    }

    public override void OnBegin()
    {
        base.OnBegin();

        GameStateManager.Instance.fader.FadeToDarken(null);
    }

    public override void OnEnd()
    {
        base.OnEnd();

        GameStateManager.Instance.fader.FadeIn(null);
        // You do not want to place something to disable player input here because the next state is already chosen.
        InputManager.Instance.SetEnable(true);
    }

    public override void OnApplicationDidBecomeActive(string param, out bool cancelReboot)
    {
        // Resuming the app while this state is active always cancels the reboot.
        cancelReboot = true;
    }
}
