namespace TelreVo
{
    /// <summary>
    /// How Spline.MoveOnPath eases the progress along a path: EaseIn starts slow, EaseInOut starts
    /// and ends slow, Linear does not ease.
    /// </summary>
    public enum EasingType
    {
        Linear,
        EaseIn,
        EaseInOut,
    }
}
