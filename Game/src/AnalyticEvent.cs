/// <summary>
/// One analytics event: category, action, label, value and the coin balance after it, as text.
/// </summary>
public class AnalyticEvent
{
	public readonly string Category;
	public readonly string Action;
	public readonly string Label;
	public readonly string Value;
	public readonly string Balance;

	public AnalyticEvent(string category, string action, string label, string value, string balance)
	{
		Category = category;
		Action = action;
		Label = label;
		Value = value;
		Balance = balance;
	}
}
