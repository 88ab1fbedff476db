/// <summary>
/// Tuning values of the game; prices are in coins.
/// </summary>
public static class LiveTuning
{
    /// <summary>
    /// Price of a re-spin before a free run.
    /// </summary>
    public static int LT_COST_SPIN_RESPIN = 250;
    /// <summary>
    /// Price of a re-spin before a match.
    /// </summary>
    public static int LT_COST_SPIN_RESPIN_MP = 150;
}
