/// <summary>
/// Adds each Update's frame time to an elapsed counter and compares it with the duration given at
/// construction.
/// </summary>
public class SplashLogoGameState : GameState
{
    float mDuration;
    float mElapsed;

    public SplashLogoGameState(float duration)
    {
        mDuration = duration;
        mElapsed = 0;
    }

    public override void Update(float deltaT)
    {
        base.Update(deltaT);
        mElapsed += deltaT;
        if( mElapsed > mDuration )
        {
        }
    }
}
