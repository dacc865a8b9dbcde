// Stand-in for the game's meta server: a refused request; its message is the text of the ResponseError card ("Kind:detail", the kind as ServerDataManager's error map names it).
using System;

namespace GameServer
{
	public class MetaError : Exception
	{
		public MetaError(string message) : base(message)
		{
		}
	}
}
