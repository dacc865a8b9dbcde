/*
 * Classifies the host operating system, builds a per-OS log directory and draws outlined IMGUI
 * text. GetLogDirectory takes an OSType such as the one GetOperatingSystem returns. It places logs
 * under the home directory, the user's application data folders or the app's data paths.
 */
using UnityEngine;

namespace ZALVATIA {
	public static class OSHelpers
	{
		public enum OSType
		{
			WebPlayer,
			WindowsXP,
			WindowsVista7,
			MacOS,
			Unix,
			IOS,
			Android
		};
		
		public static OSType GetOperatingSystem ()
		{
			// Unity's platform decides the mobile targets first; every other platform falls back
			// to the .NET OS version.
			switch (Application.platform)
			{
			case RuntimePlatform.Android:
				return OSType.Android;
				
			case RuntimePlatform.IPhonePlayer:
				return OSType.IOS;
				
			default:
				System.OperatingSystem os = System.Environment.OSVersion;
				switch (os.Platform)
				{
				case System.PlatformID.MacOSX:
					return OSType.MacOS;
					
				case System.PlatformID.Unix:
					// A Unix platform ID is refined by Unity's OS string, so a Mac reporting Unix
					// still maps to MacOS.
					if (SystemInfo.operatingSystem.StartsWith ("Mac OS"))
						return OSType.MacOS;
					else
						return OSType.Unix;
					
				case System.PlatformID.Win32NT:
				case System.PlatformID.Win32S:
				case System.PlatformID.Win32Windows:
				case System.PlatformID.WinCE:
					// Major version 6 or higher counts as Vista/7: 6.1 gives WindowsVista7, and
					// 5.1 gives WindowsXP.
					return (os.Version.Major >= 6) ? OSType.WindowsVista7 : OSType.WindowsXP;
					
				case System.PlatformID.Xbox:
					return OSType.WebPlayer;
					
				default:
					return OSType.WebPlayer;
				}
			}
		}
		
		public static string GetLogDirectory (OSType type)
		{
			// Home falls back to TMP and then to ".", so with neither set the default case yields
			// ./.Company_Project.
			string home = System.Environment.GetEnvironmentVariable ("HOME");
			if (string.IsNullOrEmpty (home))
			{
				home = System.Environment.GetEnvironmentVariable ("TMP");
				if (string.IsNullOrEmpty (home))
					home = ".";
			}
			
			string appName = ProjectGlobals.CompanyName + "_" + ProjectGlobals.ProjectName;
			switch (type)
			{
			case OSType.MacOS:
				return home + "/Library/Logs/" + appName;
				
			case OSType.WindowsXP:
				return System.Environment.GetFolderPath (System.Environment.SpecialFolder.ApplicationData) +
					"/" + appName + "/Logs";
				
			case OSType.WindowsVista7:
				return System.Environment.GetFolderPath (System.Environment.SpecialFolder.LocalApplicationData) +
					"/" + appName + "/Logs";
				
			case OSType.IOS:
				// Strips the trailing five characters and then the last path segment, so
				// A/B/Game.app/Data becomes A/B and logs go to A/B/Documents/Logs.
				string data = Application.dataPath.Substring (0, Application.dataPath.Length - 5); // remove "/Data"
				data = data.Substring (0, data.LastIndexOf ('/')); // remove last dir (from where app is installed)
				return data + "/Documents/Logs";

			case OSType.Android:
				string extFilesPath = Application.persistentDataPath;
				extFilesPath = extFilesPath.Substring(0, extFilesPath.LastIndexOf('/')); // Get Rid of the /files, since we don't want to be stuck in a /Logs sub dir.
				return extFilesPath + "/Logs";

			default:
				return home + "/." + appName;
			}
		}
	}
	 
	public sealed class GUIHelpers {
		public static void OutlineGUIText(Rect rect, string str, Color fg, Color bg, string style) {
			float[] offsets = {
				 0, -2,  1, -2,  2, -2,  2, -1,  2,  0,  2,  1,  2,  2,
				 1,  2,  0,  2, -1,  2, -2,  2, -2,  1, -2,  0, -2, -1,
			    -2, -2, -1, -1
			};
			
			// Sixteen background copies are drawn at offsets that walk the ring two pixels out.
			// The foreground copy is drawn last so it sits on top, and GUI.color is left at fg
			// afterwards.
			GUI.color = bg;
			for (int i = 0; i < 16; i++)
			{
			    Rect rect2 = rect;
			    float hOffset = offsets[i << 1];
			    float vOffset = offsets[(i << 1) + 1];
			    rect2.x += hOffset;
			    rect2.y += vOffset;
			    GUI.Label(rect2, str, style);
			}
			
			GUI.color = fg;
			GUI.Label(rect, str, style);
		}
	}	
}
