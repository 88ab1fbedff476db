/// <summary>A short example of the Welderix library (placeholder, filled by issue 2).</summary>
public static class LibraryExample
{
	public static void Run() { }
}
