using UnityEngine;

/// <summary>
/// Static snapshot of Android display metrics and android.os.Build fields. They are read once, so
/// later rotation or display changes are not reflected.
/// </summary>
public class AndroidSystemInfo
{
	/// <summary>
	/// Runs once, before the first static member access or instance creation. Off Android it
	/// returns at once, so numeric properties stay 0 and string properties stay null; callers must
	/// allow for both.
	/// </summary>
	static AndroidSystemInfo ()
	{
		if (Application.platform != RuntimePlatform.Android)
			return;	

		// Each Java proxy sits in a using block so its JNI reference is released when the block
		// ends. The activity, window manager and display are chained from one another.
		using( AndroidJavaClass ajc_UnityPlayer = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" ) )
		using( AndroidJavaClass ajc_DisplayMetrics = new AndroidJavaClass( "android.util.DisplayMetrics" ) )
		using( AndroidJavaClass ajc_Build = new AndroidJavaClass( "android.os.Build" ) )
		{
			using( AndroidJavaObject ajo_DisplayMetrics = new AndroidJavaObject( "android.util.DisplayMetrics" ) )
			using( AndroidJavaObject ajo_activity = ajc_UnityPlayer.GetStatic<AndroidJavaObject>( "currentActivity" ) )
			using( AndroidJavaObject ajo_windowManager = ajo_activity.Call<AndroidJavaObject>( "getWindowManager" ) )
			using( AndroidJavaObject ajo_display = ajo_windowManager.Call<AndroidJavaObject>( "getDefaultDisplay" ) )
			{
				// get values from Android DisplayMetrics
				ajo_display.Call("getMetrics", new object[] {ajo_DisplayMetrics});
				// getMetrics on the line above fills the passed-in object, so these reads must
				// come after it. Density is densityDpi / 160: densityDpi 320 gives Density 2.0.
				Density = ajo_DisplayMetrics.Get<float>("density");
				DensityDPI = ajo_DisplayMetrics.Get<int>("densityDpi");
				// Width and height are for the orientation at the moment of this read and swap in
				// the other orientation.
				HeightPixels = ajo_DisplayMetrics.Get<int>("heightPixels");
				WidthPixels = ajo_DisplayMetrics.Get<int>("widthPixels");
				ScaledDensity = ajo_DisplayMetrics.Get<float>("scaledDensity");
				XDPI = ajo_DisplayMetrics.Get<float>("xdpi");
				YDPI = ajo_DisplayMetrics.Get<float>("ydpi");
			}
			
			// get values from Android Build
			using(AndroidJavaObject ajo_Build = new AndroidJavaObject("android.os.Build", new object[0]))
			{
				// These Build fields are static, so the instance only serves as a handle for
				// GetStatic.
				Board = ajo_Build.GetStatic<string>("BOARD");
				BootLoader = ajo_Build.GetStatic<string>("BOOTLOADER");
				Brand = ajo_Build.GetStatic<string>("BRAND");
				CPU_ABI = ajo_Build.GetStatic<string>("CPU_ABI");
				CPU_ABI2 = ajo_Build.GetStatic<string>("CPU_ABI2");
				Device = ajo_Build.GetStatic<string>("DEVICE");
				Display = ajo_Build.GetStatic<string>("DISPLAY");
				FingerPrint = ajo_Build.GetStatic<string>("FINGERPRINT");
				Hardware = ajo_Build.GetStatic<string>("HARDWARE");
				Host = ajo_Build.GetStatic<string>("HOST");
				ID = ajo_Build.GetStatic<string>("ID");
				Manufacturer = ajo_Build.GetStatic<string>("MANUFACTURER");
				Model = ajo_Build.GetStatic<string>("MODEL");
				Product = ajo_Build.GetStatic<string>("PRODUCT");
				Serial = ajo_Build.GetStatic<string>("SERIAL");
				Tags = ajo_Build.GetStatic<string>("TAGS");
				Type = ajo_Build.GetStatic<string>("TYPE");
				User = ajo_Build.GetStatic<string>("USER");
			}
		}
	}
	
	/// <summary>
	/// Display density, logical density. 1.0 = 160dpi (mdpi), 2.0 = 320dpi (xhdpi).
	/// </summary>
	/// <value>
	/// The density.
	/// </value>
	public static float Density { get; protected set; }
	
	/// <summary>
	/// Display density expressed as dots-per-inch. 1.0 = 160dpi, 2.0 = 320dpi.
	/// </summary>
	/// <value>
	/// The density DDP.
	/// </value>
	public static int DensityDPI { get; protected set; }
	
	/// <summary>
	/// The absolute Y height of the display, in pixels.
	/// </summary>
	/// <value>
	/// The height pixels.
	/// </value>
	public static int HeightPixels { get; protected set; }
	
	/// <summary>
	/// The absolute X width of the display in pixels.
	/// </summary>
	/// <value>
	/// The width pixels.
	/// </value>
	public static int WidthPixels { get; protected set; }
	
	/// <summary>
	/// A scaling factor for fonts displayed on the display. This will be the same as Density, unless a user-specified font size adjustment is in effect (which is not likely).
	/// </summary>
	/// <value>
	/// The scaled density.
	/// </value>
	public static float ScaledDensity { get; protected set; }
	
	/// <summary>
	/// The exact physical pixels per inch of the screen in the X dimension.
	/// </summary>
	/// <value>
	/// The xdpi.
	/// </value>
	public static float XDPI { get; protected set; }
	
	/// <summary>
	/// The exact physical pixels per inch of the screen in the Y dimension.
	/// </summary>
	/// <value>
	/// The ydpi.
	/// </value>
	public static float YDPI { get; protected set; }
	
	/// <summary>
	/// The name of the underlying board, like "goldfish".
	/// </summary>
	/// <value>
	/// The board.
	/// </value>
	public static string Board { get; protected set; }
	
	/// <summary>
	/// The system bootloader version number.
	/// </summary>
	/// <value>
	/// The boot loader.
	/// </value>
	public static string BootLoader { get; protected set; }
	
	/// <summary>
	/// The consumer-visible brand with which the product/hardware will be associated, if any.
	/// </summary>
	/// <value>
	/// The brand.
	/// </value>
	public static string Brand { get; protected set; }
	
	/// <summary>
	/// The name of the instruction set (CPU type + ABI convention) of native code.
	/// </summary>
	/// <value>
	/// CP u_AB.
	/// </value>
	public static string CPU_ABI { get; protected set; }
	
	/// <summary>
	/// The name of the second instruction set (CPU type + ABI convention) of native code.
	/// </summary>
	/// <value>
	/// CP u_AB I2.
	/// </value>
	public static string CPU_ABI2 { get; protected set; }
	
	/// <summary>
	/// The name of the industrial design.
	/// </summary>
	/// <value>
	/// The device.
	/// </value>
	public static string Device { get; protected set; }
	
	/// <summary>
	/// A build ID string meant for displaying to the user.
	/// </summary>
	/// <value>
	/// The display.
	/// </value>
	public static string Display { get; protected set; }
	
	/// <summary>
	/// A string that uniquely identifies this build. Do not attempt to parse this value.
	/// </summary>
	/// <value>
	/// The finger print.
	/// </value>
	public static string FingerPrint { get; protected set; }
	
	/// <summary>
	/// The name of the hardware (from the kernel command line or /proc).
	/// </summary>
	/// <value>
	/// The hardware.
	/// </value>
	public static string Hardware { get; protected set; }
	
	/// <value>
	/// The host.
	/// </value>
	public static string Host { get; protected set; }
	
	/// <summary>
	/// Either a changelist number, or a label like "M4-rc20".
	/// </summary>
	/// <value>
	/// The I.
	/// </value>
	public static string ID { get; protected set; }
	
	/// <summary>
	/// The manufacturer of the product/hardware.
	/// </summary>
	/// <value>
	/// The manufacturer.
	/// </value>
	public static string Manufacturer { get; protected set; }
	
	/// <summary>
	/// The end-user-visible name for the end product.
	/// </summary>
	/// <value>
	/// The model.
	/// </value>
	public static string Model { get; protected set; }
	
	/// <summary>
	/// The name of the overall product.
	/// </summary>
	/// <value>
	/// The product.
	/// </value>
	public static string Product { get; protected set; }
	
	/// <summary>
	/// A hardware serial number, if available.
	/// </summary>
	/// <value>
	/// The serial.
	/// </value>
	public static string Serial { get; protected set; }
	
	/// <summary>
	/// Comma-separated tags describing the build.
	/// </summary>
	/// <value>
	/// The tags.
	/// </value>
	public static string Tags { get; protected set; }
	
	/// <summary>
	/// The type of build.
	/// </summary>
	/// <value>
	/// The type.
	/// </value>
	public static string Type { get; protected set; }
	
	/// <value>
	/// The user.
	/// </value>
	public static string User { get; protected set; }
}
