/// <summary>
/// Pushed state that fades the overlay back to clear, then pops itself.
/// </summary>
public class FadeInGameState : GameState {

	public FadeInGameState()
	{
	}

	public override void OnBegin()
    {
        base.OnBegin();

		GameStateManager.Instance.fader.FadeIn(OnFadeIn);
	}

	void OnFadeIn()
	{
		GameStateManager.Instance.Pop();
	}
}
