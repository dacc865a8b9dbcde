// Stand-in for Unity's UnityEngine.SystemInfo: describes the machine the stand-in runs on.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public sealed class SystemInfo
	{
		public static string deviceModel
		{
			get { return "UnityEngine stand-in (" + RuntimeInformation.OSArchitecture + ")"; }
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static string operatingSystem
		{
			get { return RuntimeInformation.OSDescription; }
		}
	}
}
