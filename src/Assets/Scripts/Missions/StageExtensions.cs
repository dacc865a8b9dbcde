/*
 * Reads a stage index from the second colon-separated part of a result UID, or -1 if unparsable.
 */
using System;
using PT.Protocol.MetaGame;

public static class StageExtensions
{
    public static int StageIndex(this MetaStageResults result)
    {
        var uidParts = result.UID.Split(':');
        int stageIndex;
        if (!Int32.TryParse(uidParts[1], out stageIndex))
        {
            return -1;
        }

        return stageIndex;
    }
}
