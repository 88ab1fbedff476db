using Welderix.Util;

/// <summary>
/// Carries an analytics event through the MessageRouter to whoever reports them.
/// </summary>
public class AnalyticEventMessage : Message
{
	public readonly AnalyticEvent Event;

	public AnalyticEventMessage(Message.Header header, AnalyticEvent analyticEvent) : base(header)
	{
		Event = analyticEvent;
	}
}
