/*
 * Compares ServerTime values by their string form, so hash sets and dictionaries treat two times
 * with the same text as one key.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ServerTimeEqualityComparer : IEqualityComparer<ServerTime>
{
	public bool Equals(ServerTime x, ServerTime y)
	{
		string x_str = x.ToString();
		string y_str = y.ToString();
		bool retVal = x_str == y_str;
		return retVal;
	}

	public int GetHashCode(ServerTime x)
	{
		return (int)(Animator.StringToHash(x.ToString()));
	}
}
