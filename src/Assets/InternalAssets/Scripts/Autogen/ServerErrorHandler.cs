/*
 * Routes the error type held by ServerDataManager to native dialogs. ProcessServerError returns
 * false and shows nothing when a restart is already forced or for user cancel and timeout.
 * Device-unsupported, forced-update and maintenance errors start coroutines that show a blocking
 * dialog. Any other type shows one localised generic dialog at a time and passes the button id to
 * a handler, which by default forces a restart. UpdateConnectivity separately starts a loop that
 * repeats a retry dialog until connectivity is OK, with connectivityErrorOpen keeping a second
 * loop from starting.
 */
using UnityEngine;
using System;
using System.Collections;

public sealed class ServerErrorHandler
{
    /// <summary>
    /// True while HandleConnectivityError runs; set on entry and cleared only once connectivity is
    /// OK.
    /// </summary>
    private static bool	connectivityErrorOpen = false;

    /// <summary>
    /// process server errors, trigger dialogs and decide if they should be processed. Returns true if the error is forwarded to the respose handler
    /// </summary>
    /// <returns>The server error.</returns>
    /// <param name="posHandler">Pos handler.</param> to be called post user response to error dialog
    private static bool 	errorDialogActive = false;

    /// <summary>
    /// Every public entry point calls this before looking up message keys.
    /// </summary>
    private static void Initialise()
    {
        TextManager.ValidateGameText("HeistMinimalTextJSON");
    }

    /// <summary>
    /// Default path: whatever button is pressed, the game force-restarts.
    /// </summary>
    public static bool ProcessServerError()
    {
        return ProcessServerError(
            (string id) => {
                ForceRestart();
            });
    }
    public static bool ProcessServerError(Action<string> posHandler)
    {
        Initialise();

        // Once a restart is pending, later errors are dropped so dialogs do not stack.
        if (GameFlowController.ForceRestart)
            return false;

        // User cancel and timeout show no dialog; false tells the caller the error was not
        // forwarded to a handler.
        if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.UserCancel)
            return false;

        if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.TimeOut)
            return false;

        // These three cases return true and hand the dialog to a coroutine on the SceneManager
        // singleton, since a static class cannot start coroutines.
        if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.DeviceUnsupported)
            return HandleDeviceUnsupportedError();

        if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.ForcedUpdate)
            return HandleForcedUpdateError();

        if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.ServerMaintenance)
            return HandleServerMaintainanceError();

        return HandleGenericError(posHandler);
    }

    private static bool HandleGenericError(Action<string> posHandler)
    {
        // At most one generic dialog at a time; an error arriving while one is open returns false
        // and its handler is never called.
        if (errorDialogActive)
            return false;

        errorDialogActive = true;

        // Keys are built from the enum name, e.g. type Foo gives "SRVERR_TITLE_Foo"; only the
        // title key is checked, body and button are assumed to exist with it.
        string suffix = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType().ToString();
        string titleKey = "SRVERR_TITLE_" + suffix;
        string bodyKey = "SRVERR_BODY_" + suffix;
        string buttonKey = "SRVERR_BTN_" + suffix;

        string msgTitle = "Network Error";
        string msgBody = "Unable to connect with the server.\nPlease check your connection and try again.";
        string msgButton = "Try Again";

        if (TextManager.GetHasMessage(titleKey))
        {
            msgTitle = TextManager.Msg(titleKey);
            msgBody = TextManager.Msg(bodyKey);
            msgButton = TextManager.Msg(buttonKey);
        }
        // The numeric enum value is appended, e.g. value 7 gives "...try again. [7]".
        int ec = (int)MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType();
        msgBody += " [" + ec + "]";
        // Turns literal backslash-n sequences from the text data into real line breaks.
        msgBody = msgBody.Replace("\\n", "\n");
        NativeDialog.MessageBox1(
            "serverError",
            msgTitle,
            msgBody,
            NativeDialog.IconType.Alert,
            msgButton,
            (string id) => {
                // Cleared before the handler runs, so the handler may itself raise another error
                // dialog.
                errorDialogActive = false;
                posHandler(id);
            }
        );
        return true;
    }

    private static bool HandleDeviceUnsupportedError()
    {
        MonoSingletonAuto<SceneManager>.Instance.StartCoroutine(ShowIncompatibleDeviceError());
        return true;
    }

    private static IEnumerator ShowIncompatibleDeviceError()
    {
        // Captured local flipped by the dialog callback; the loop below polls it every frame.
        bool dialogActive = true;

        string error = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString();
        string[] split = error.Split(':');

        string msgTitle = "Device Not Supported";
        string msgBody = "Sorry, All Guns Blazing is incompatible with this device";
        string msgButton = "Quit";

        msgTitle = TextManager.Msg("SRVERR_TITLE_DeviceUnsupported");
        msgBody = TextManager.Msg("SRVERR_BODY_DeviceUnsupported");
        msgButton = TextManager.Msg("SRVERR_BUTTON_DeviceUnsupported");

        NativeDialog.MessageBox1(
            "deviceUnsupported",
            msgTitle,
            msgBody,
            NativeDialog.IconType.Alert,
            msgButton,
            (string id) => {
                dialogActive = false;
            }
        );

        while ( dialogActive )
        {
            yield return Core.WaitForEndOfFrame;
        }

        // The app quits only after the player dismisses the dialog.
        Application.Quit();
    }

    private static bool HandleForcedUpdateError()
    {
        MonoSingletonAuto<SceneManager>.Instance.StartCoroutine(ShowClientVersionError());
        return true;
    }

    private static IEnumerator ShowClientVersionError()
    {
        string dlgTitle = TextManager.Msg("SRVERR_TITLE_ForcedUpdate");
        string dlgBody = TextManager.Msg("SRVERR_BODY_ForcedUpdate");
        string dlgButton = TextManager.Msg("SRVERR_BTN_ForcedUpdate");

        dlgBody = dlgBody.Replace("\\n", "\n");
        NativeDialog.MessageBox1(
            "appVersionMismatch",
            dlgTitle,
            dlgBody,
            NativeDialog.IconType.Alert,
            dlgButton,
            (string id) => {			
                string error = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString();			
                // Text after the first ':' is opened as the URL, e.g. "key:abc" gives "abc"; with
                // no ':' IndexOf is -1, so the whole string is used.
                string split = error.Substring( error.IndexOf(':')+1 );
                Debug.LogError("Update URL : " + split);
                Application.OpenURL(split);		
            }
            );
        // The coroutine yields every frame indefinitely and never reaches an end.
        while ( true )
        {
            yield return Core.WaitForEndOfFrame;
        }
    }

    private static bool HandleServerMaintainanceError()
    {
        MonoSingletonAuto<SceneManager>.Instance.StartCoroutine(ShowServerMaintainanceError());
        return true;
    }

    private static IEnumerator ShowServerMaintainanceError()
    {
        string dlgTitle = TextManager.Msg("SRVERR_TITLE_ServerMaintainance");
        string dlgBody = TextManager.Msg("SRVERR_BODY_ServerMaintainance");
        string dlgButton = TextManager.Msg("SRVERR_BTN_ServerMaintainance");

        string errorStr = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString();
        string[] split = errorStr.Split( ':' );

        // Expects exactly one ':' in the error string, with the second part being the time to
        // parse; otherwise the body keeps its text unchanged.
        if (split.Length == 2) 
        {
            ServerTime serverTime = new ServerTime( split[1] );
            DateTime upTime       = serverTime.LocalTime();
            DateTime curTime      = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
            // Time until the given moment, measured against the server time kept by
            // ProfileManager.
            TimeSpan span         = upTime - curTime;				
            
            string remaining = string.Empty;
            
            // E.g. a span of 2h15m gives "2h 15m", and 0h40m gives "40m".
            if (span.Hours > 0) 
            {
                remaining = span.Hours + "h " + span.Minutes + "m";
            } 
            else 
            {
                remaining = span.Minutes + "m";
            }
            // Fills the <TIME> placeholder in the localised body.
            dlgBody = dlgBody.Replace( "<TIME>", remaining );
        }

        dlgBody = dlgBody.Replace("\\n", "\n");
        bool dlgActive = true;
        NativeDialog.MessageBox1(
            "serverMaintainance",
            dlgTitle,
            dlgBody,
            NativeDialog.IconType.Alert,
            dlgButton,
            (string id) => {			
                dlgActive = false;
            });

        while( dlgActive )
        {
            yield return Core.WaitForEndOfFrame;
        }

        Application.Quit();
    }

    /// <summary>
    /// Always returns true; dismissing the dialog forces a restart.
    /// </summary>
    public static bool ShowCustomPrompt(string dlgTitleKey, string dlgBodyKey, string dlgButtonKey)
    {
        Initialise();

        string dlgTitle = TextManager.Msg(dlgTitleKey);
        string dlgBody = TextManager.Msg(dlgBodyKey);
        string dlgButton = TextManager.Msg(dlgButtonKey);

        NativeDialog.MessageBox1(
            "serverError",
            dlgTitle,
            dlgBody,
            NativeDialog.IconType.Alert,
            dlgButton,
            (string id) => {
                ForceRestart();
            });

        return true;
    }

    public static bool ShowCustomPrompt(string dlgTitleKey, string dlgBodyKey, string dlgButtonKey, Action del)
    {
        Initialise();

        string dlgTitle = TextManager.Msg(dlgTitleKey);
        string dlgBody = TextManager.Msg(dlgBodyKey);
        string dlgButton = TextManager.Msg(dlgButtonKey);

        NativeDialog.MessageBox1(
            "serverError",
            dlgTitle,
            dlgBody,
            NativeDialog.IconType.Alert,
            dlgButton,
            (string id) => {
                // The optional callback runs before the restart.
                if (del != null)
                {
                    del();
                }
                ForceRestart();
            });

        return true;
    }

    public static void SilentRestart()
    {
        ForceRestart();
    }

    static void ForceRestart()
    {
        // Menu and level are exited, audio is stopped if the Fabric manager exists, then the flag
        // is set that makes ProcessServerError ignore later errors.
        MenuController.PanicExit();
        LevelController.PanicExit();
        if (Fabric.FabricManager.Instance != null)
        {
            Fabric.FabricManager.Instance.Stop(0.2f);
        }
        GameFlowController.ForceRestart = true;
    }

    public static bool UpdateConnectivity()
    {
        // With connectivity processing switched off in meta constants, this always reports OK.
        if (!MetaConstsManager.metaConsts.processConnectivity)
        {
            return true;
        }

        ServerDataManager.MetaConnectivity	currentState = MonoSingletonAuto<ServerDataManager>.Instance.metaConnectivity;

        // While a retry loop is open, callers are told connectivity is not OK and nothing new
        // starts.
        if ( connectivityErrorOpen == true )
        {
            return false;
        }
        
        if ( currentState == ServerDataManager.MetaConnectivity.OK )
        {
            return true;
        }

        // The loop runs on the MissionManager singleton; false means not connected yet.
        MonoSingletonAuto<MissionManager>.Instance.StartCoroutine( HandleConnectivityError( currentState ) );
        
        return false;
    }

    /// <summary>
    /// Returns true if there is currently a connectivity error triggered and pending dialog
    /// </summary>
    /// <returns></returns>
    public static bool	ConnectivityErrorOpen()
    {
        return connectivityErrorOpen;
    }

    private static IEnumerator HandleConnectivityError( ServerDataManager.MetaConnectivity connectivityState )
    {
        // Set before the first yield, so another UpdateConnectivity in the same frame sees it.
        connectivityErrorOpen = true;

        // Wait - make sure there are no conflicting dialogs
        yield return Core.WaitForEndOfFrame;
        // Six end-of-frame waits in total before the first dialog.
        yield return Core.WaitForEndOfFrame;
        yield return Core.WaitForEndOfFrame;
        yield return Core.WaitForEndOfFrame;
        yield return Core.WaitForEndOfFrame;
        yield return Core.WaitForEndOfFrame;

        bool dlgOpen;

        while (connectivityState != ServerDataManager.MetaConnectivity.OK) 
        {
            // The enum name selects the "CNERR_" message keys for this state.
            string suffix = EnumHelper.EnumName(typeof(ServerDataManager.MetaConnectivity), (int)connectivityState);

            string dlgTitle		= TextManager.Msg("CNERR_TITLE_" + suffix);
            string dlgBody		= TextManager.Msg("CNERR_BODY_" + suffix);
            string dlgButton	= TextManager.Msg("CNERR_BTN_" + suffix);

            dlgOpen = true;
            NativeDialog.MessageBox1(
                "serverError",
                dlgTitle, dlgBody, 
                NativeDialog.IconType.Alert, 
                dlgButton, 
                (string id) => {
                    // Pressing the button starts a retry request and releases the wait below.
                    MonoSingletonAuto<ServerDataManager>.Instance.RetryConnectivity();
                    dlgOpen = false;
                }
            );

            // Wait for user response
            while (dlgOpen) 
            {
                yield return null;
            }

            //Do Wait For TimeOut and Request again to check status
            int delay = (int)(MetaConstsManager.metaConsts.retryConnectivityDelay * 60);
            ActivityIndicatorView.StartActivityIndicator( 0.5f, 0.5f );
            for (int i = 0; i < delay; i++) 
            {
                yield return Core.WaitForEndOfFrame;
            }

            // Wait for result
            while (MonoSingletonAuto<ServerDataManager>.Instance.metaConnectivity == ServerDataManager.MetaConnectivity.InProgress) 
            {
                yield return Core.WaitForEndOfFrame;
            }

            ActivityIndicatorView.StopActivityIndicator();

            // Get latest state
            connectivityState = MonoSingletonAuto<ServerDataManager>.Instance.metaConnectivity;
        }
        connectivityErrorOpen = false;
    }
}
