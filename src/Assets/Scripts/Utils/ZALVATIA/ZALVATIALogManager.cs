using System.Collections.Generic;

// Keeps the game's recent log lines (with their level) for bug reports.
public static class ZALVATIALogManager
{
	public const int MaxLines = 256;

	static Queue<string> lines = new Queue<string>();

	public static IEnumerable<string> Lines
	{
		get { return lines; }
	}

	public static void Debug(object message)
	{
		Add("D", message);
	}

	public static void Info(object message)
	{
		Add("I", message);
	}

	public static void Warning(object message)
	{
		Add("W", message);
	}

	public static void Error(object message)
	{
		Add("E", message);
	}

	static void Add(string level, object message)
	{
		if (lines.Count == MaxLines)
		{
			lines.Dequeue();
		}
		lines.Enqueue(level + ": " + message);
	}
}
