/// <summary>The backend server stand-in and `send` (placeholder, filled by issue 3).</summary>
public static class Backend
{
	public static void Start() { }
	public static void Send(string kind, string json) { }
}
