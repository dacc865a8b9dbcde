// Stand-in for Unity's UnityEngine.Debug: writes log messages to the console and hands them to Application's log callbacks.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild
		{
			get { return true; }
		}

		public static void Log(object message)
		{
			Write(LogType.Log, ToText(message), null);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, ToText(message), null);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, ToText(message), Environment.StackTrace);
		}

		public static void LogException(Exception exception, Object context)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty);
		}

		public static void Break()
		{
			// Pauses the Editor only; a player carries on.
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		static string ToText(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		static void Write(LogType type, string condition, string stackTrace)
		{
			string prefix = type == LogType.Log ? string.Empty : type + ": ";
			Console.WriteLine(prefix + condition);
			if (type == LogType.Exception)
			{
				Console.WriteLine(stackTrace);
			}
			Application.DispatchLog(condition, stackTrace ?? string.Empty, type);
		}
	}
}
