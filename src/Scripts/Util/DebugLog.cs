/*
 * Static logging wrapper that sends each message to ZALVATIALogManager at the matching level and
 * also to the Unity console. Every method is removed at compile time unless DEBUG_LOGGING_ENABLED
 * is defined. At run time, output also depends on whether the player is a debug build. The string
 * overloads call string.Format only when arguments are given.
 */
using UnityEngine;
using System.Diagnostics;


public sealed class DebugLog
{	
	/// <summary>
	/// Read once when the type is first used; Unity reports true in the editor and in development
	/// builds.
	/// </summary>
	static bool isActive = UnityEngine.Debug.isDebugBuild;
	/// <summary>
	/// While this stays true, the isActive || !finalBuild tests in Debug and Error reduce to
	/// isActive alone, the same gate that Info and Warning use.
	/// </summary>
	static bool finalBuild = true;
	
	[Conditional("DEBUG_LOGGING_ENABLED")]
	public static void Debug(object obj)
	{
		if(isActive || !finalBuild)
		{
			ZALVATIALogManager.Debug(obj);
			UnityEngine.Debug.Log(obj);
		}
	}
	[Conditional("DEBUG_LOGGING_ENABLED")]
	public static void Debug(string str, params object[] args)
	{	
		if(isActive || !finalBuild)
		{
			// With no arguments the text is logged as is, so braces in it never reach
			// string.Format.
			string message = (args != null && args.Length > 0)? string.Format(str, args) : str;
			ZALVATIALogManager.Debug(message);
			UnityEngine.Debug.Log(message);
		}
	}
	[Conditional("DEBUG_LOGGING_ENABLED")]
	public static void Info(object obj)
	{
		if(isActive)
		{
			ZALVATIALogManager.Info(obj);
			UnityEngine.Debug.Log(obj);
		}
	}
	[Conditional("DEBUG_LOGGING_ENABLED")]
	public static void Info(string str, params object[] args)
	{
		if(isActive)
		{
			string message = (args != null && args.Length > 0)? string.Format(str, args) : str;
			ZALVATIALogManager.Info(message);
			UnityEngine.Debug.Log(message);
		}
	}
	[Conditional("DEBUG_LOGGING_ENABLED")]
	public static void Warning(object obj)
	{
		if(isActive)
		{
			ZALVATIALogManager.Warning(obj);
			UnityEngine.Debug.LogWarning(obj);
		}
	}
	[Conditional("DEBUG_LOGGING_ENABLED")]
	public static void Warning(string str, params object[] args)
	{
		if(isActive)
		{
			string message = (args != null && args.Length > 0)? string.Format(str, args) : str;
			ZALVATIALogManager.Warning(message);
			UnityEngine.Debug.LogWarning(message);
		}
	}
	[Conditional("DEBUG_LOGGING_ENABLED")]
	public static void Error(object obj)
	{
		if(isActive  || !finalBuild)
		{
			ZALVATIALogManager.Error(obj);
			UnityEngine.Debug.LogError(obj);
		}
	}
	[Conditional("DEBUG_LOGGING_ENABLED")]
	public static void Error(string str, params object[] args)
	{
		if(isActive  || !finalBuild)
		{
			string message = (args != null && args.Length > 0)? string.Format(str, args) : str;
			ZALVATIALogManager.Error(message);
			UnityEngine.Debug.LogError(message);
		}
	}

}
