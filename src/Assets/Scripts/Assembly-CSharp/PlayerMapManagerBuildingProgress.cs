using System;
using UnityEngine;

// The missing piece of the partial PlayerMapManager: how far a plot's building upgrade has got and how long it still runs.
public static partial class PlayerMapManager
{
	public static void GetBuildingProgress(MetaPlot plotData, out float progress, out TimeSpan timeLeftToBuild)
	{
		progress = 1f;
		timeLeftToBuild = TimeSpan.Zero;
		if (!plotData.TimeTillUpgrade.IsInTheFuture())
		{
			return;
		}

		timeLeftToBuild = plotData.TimeTillUpgrade.SpanToServer();
		TimeSpan buildDuration = plotData.TimeTillUpgrade.Time() - plotData.TimeStartedUpgrade.Time();
		progress = buildDuration.TotalSeconds > 0 ? Mathf.Clamp01(1f - (float)(timeLeftToBuild.TotalSeconds / buildDuration.TotalSeconds)) : 0f;
	}
}
