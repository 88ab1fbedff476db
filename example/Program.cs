using System;

/// <summary>
/// The host: builds the scene, runs frames and takes commands on standard input, one a line.
/// `dotnet run --project example library` runs the Welderix library's example instead.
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
		Backend.Start();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				continue;
			if (words[0] == "quit")
				break;
			if (words[0] == "send" && words.Length == 3)
				Backend.Send(words[1], words[2]);
			else
				Console.WriteLine("unknown command: " + line);
		}
	}
}
