using System.Diagnostics;

namespace ZALVATIA.Utils
{
	// Measures wall-clock time from construction and logs it with a label.
	public sealed class DebugTimeSpan
	{
		readonly string label;
		readonly Stopwatch stopwatch = Stopwatch.StartNew();

		public DebugTimeSpan(string label)
		{
			this.label = label;
		}

		public void Log()
		{
			UnityEngine.Debug.Log(label + " : " + stopwatch.Elapsed.TotalMilliseconds.ToString("0.0") + " ms");
		}
	}
}
