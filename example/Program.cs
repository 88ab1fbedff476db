using System;

/// <summary>
/// The host: builds the scene, starts the game (the first 2 s: the splash fades in), then takes
/// commands on standard input, one a line: wait SECONDS, tap NAME, show, popup N, back,
/// nav STATE, send KIND JSON, quit. `dotnet run --project example library` runs the Welderix library's
/// example instead.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		if (args.Length > 0 && args[0] == "library")
		{
			LibraryExample.Run();
			return;
		}
		Scene.Build(Console.Out);
		Scene.Wait(2f);
		string line;
		while ((line = Console.ReadLine()) != null)
			if (!Scene.Command(line))
				break;
	}
}
