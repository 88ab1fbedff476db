/// <summary>
/// The run's targets; here only the kinds of arrow the player shoots at them.
/// </summary>
public class TargetManager
{
	public enum ArrowType
	{
		Rue,
		Primrose,
		Katniss
	}
}
