/// <summary>
/// Pushed state that fades the screen to black, then pops itself when done.
/// </summary>
public class FadeOutGameState : GameState {

	public FadeOutGameState()
	{
	}
	
	public override void OnBegin()
    {
        base.OnBegin();

		GameStateManager.Instance.fader.FadeToBlack(OnFadeOut);
	}
	
	void OnFadeOut()
	{
		GameStateManager.Instance.Pop();
	}
}
