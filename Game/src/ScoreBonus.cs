/// <summary>
/// A bonus of the coming run, rolled by the pre-run spinner. Its type names its icon,
/// "icon_S_" followed by the type in lower case.
/// </summary>
public class ScoreBonus
{
    public enum BonusType
    {
        Sparks,
        Coins,
        Distance,
        Arrows,
        Shield
    }

    public BonusType Type;
    /// <summary>
    /// An upgraded bonus is the better roll of its type; once one shows, no re-spin is offered.
    /// </summary>
    public bool Upgraded;

    public ScoreBonus(BonusType type, bool upgraded)
    {
        Type = type;
        Upgraded = upgraded;
    }
}
