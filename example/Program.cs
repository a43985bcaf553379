using System;
using System.IO;

/// <summary>
/// Starts the game in the engine stand-in and reads commands from standard input, one a line,
/// until input ends. The data folder is the first argument, else GAME_DATA, else ./data.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string data = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_DATA") ?? "data";
		Directory.CreateDirectory(data);
		var host = new Host(Path.GetFullPath(data), Console.WriteLine);
		host.frame();
		host.flush();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line.Trim());
			if (!host.run(line))
				Console.WriteLine("? wait S | click X Y | swipe X1 Y1 X2 Y2 | tap NAME | drag hue|saturation|value X | key K | touch JOINT handhold|bonus|reach N | touch JOINT win | background | show");
		}
		host.flush();
		return 0;
	}
}
