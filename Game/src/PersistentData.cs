/// <summary>
/// Data kept between screens.
/// </summary>
public static class PersistentData
{
    /// <summary>
    /// The opponent of the match being played; null in a free run.
    /// </summary>
    public static PB_User Opponent;
}
