/*
 * Shows native Android alerts through EtceteraAndroid and routes the answer back to one-shot
 * callbacks. A MessageBox call clears earlier handlers, stores the new ones in three private
 * events, records the captions, then shows an alert with one or two buttons. When
 * EtceteraEventListener reports a click, the pressed button is found by comparing its text with
 * the stored captions. A cancel maps to the first non-empty caption among neutral, negative and
 * positive, and any answer clears all three handlers.
 */
using UnityEngine;

public static class NativeDialog 
{
	public enum IconType
	{
		Alert,
		Info,
		Email,
		Dialer,
		Map,
		Star,
	}

    /// <summary>
    /// Captions of the last dialog shown, kept so a reply can be matched to a button; they all
    /// start null and are only overwritten by the next dialog.
    /// </summary>
    private static string m_ntlCaption;
    private static string m_negCaption;
    private static string m_posCaption = null;

	#region MessageBox
	/// <summary>
	/// Message box with no negative caption
	/// </summary>
	/// <param name="title">Title</param>
	/// <param name="msg">Msg.</param>
	/// <param name="icon">Icon.</param>
	/// <param name="posCaption">Positive button title</param>
	/// <param name="posHandler">Positive button Callback</param>
	public static void MessageBox1(string id, string title, string msg, IconType icon, string posCaption, System.Action<string> posHandler)
	{
		// Empty neutral and negative captions select the one-button alert, and a cancel then falls
		// through to the positive handler.
		MessageBox3(id, title, msg, icon, posCaption,string.Empty ,string.Empty,  posHandler, null, null);
	}
    
    /// <summary>
    /// Message box with no neutral caption
    /// </summary>
    /// <param name="title">Title</param>
    /// <param name="msg">Msg.</param>
    /// <param name="icon">Icon.</param>
    /// <param name="posCaption">Positive button title</param>
    /// <param name="negCaption">Negative button title</param>
    /// <param name="posHandler">Positive button Callback</param>
    /// <param name="negHandler">Negative button Callback</param>
    public static void MessageBox2(string id, string title, string msg, IconType icon, string posCaption, string negCaption, 
        System.Action<string>  posHandler, System.Action<string> negHandler)
    {
        // An empty neutral caption cannot match a non-empty button text and is skipped by
        // OnMessageBoxCancel, so a cancel reaches the negative handler.
        MessageBox3(id, title, msg, icon, posCaption, string.Empty, negCaption, posHandler, null, negHandler);
    }

    public static void MessageBox3(string id, string title, string msg, IconType icon, string posCaption, string ntlCaption, string negCaption, 
        System.Action<string>  posHandler, System.Action<string> ntlHandler,System.Action<string> negHandler)
    {
        // The events are combined with +=, so without this reset an earlier dialog's handler would
        // fire too; afterwards each event holds just the handler passed in, or stays null.
        ResetMessageBoxButtonHandlers();

        msgBox_positiveButtonHandler += posHandler;
        msgBox_neutralButtonHandler += ntlHandler;
        msgBox_negativeButtonHandler += negHandler;

        CreateMessageBox(id, title, msg, icon, posCaption, ntlCaption, negCaption);
    }

    private static void ResetMessageBoxButtonHandlers()
    {
        msgBox_positiveButtonHandler = null;
        msgBox_neutralButtonHandler = null;
        msgBox_negativeButtonHandler = null;
    }
    #endregion

    /// <summary>
    /// The reset runs after the handler returns, so a handler that opens another message box from
    /// inside its callback has that new box's handlers cleared as well.
    /// </summary>
    public static void OnMessageBoxButtonPositive(string id)
    {
        if (msgBox_positiveButtonHandler != null)
            msgBox_positiveButtonHandler(id);
        ResetMessageBoxButtonHandlers();
    }

    public static void OnMessageBoxButtonNeutral(string id)
    {
        if (msgBox_neutralButtonHandler != null)
            msgBox_neutralButtonHandler(id);
        ResetMessageBoxButtonHandlers();
    }

    public static void OnMessageBoxButtonNegative(string id)
    {
        if (msgBox_negativeButtonHandler != null)
            msgBox_negativeButtonHandler(id);
        ResetMessageBoxButtonHandlers();
    }


    /// <summary>
    /// Common entry point MessageBox
    /// </summary>
    /// <param name="title">dialog title.</param>
    /// <param name="msg">dialog message.</param>
    /// <param name="posCaption">positive caption.</param>
    /// <param name="negCaption">negative caption.</param>
    private static void CreateMessageBox(string id, string title, string msg, IconType icon, string posCaption, string ntlCaption, string negCaption)
    {
        Prime31_CreateMessageBox(id, title, msg, icon, posCaption, ntlCaption, negCaption);
    }

    /// <summary>
    /// Call etceteraAndroid alert dialog
    /// </summary>
    private static void Prime31_CreateMessageBox(string id, string title, string msg, IconType icon, string posCaption, string ntlCaption, string negCaption)
    {
        // Only the title, message and captions reach showAlert; id and icon go no further, and
        // handlers later receive the caption text as their argument.
        m_posCaption = posCaption;
        m_ntlCaption = ntlCaption;
        m_negCaption = negCaption;

        // The neutral caption is stored but given to neither showAlert call.
        if(!string.IsNullOrEmpty(negCaption))
            EtceteraAndroid.showAlert (title, msg, posCaption, negCaption);
        else
            EtceteraAndroid.showAlert(title, msg, posCaption);
    }

    /// <summary>
    /// All three comparisons run, but the first handler to fire resets the rest to null. Example:
    /// after MessageBox2 with "OK" and "Cancel", a click reporting "Cancel" misses "OK" and the
    /// empty neutral caption and calls the negative handler with "Cancel".
    /// </summary>
    public static void OnMessageBoxButton(string id)
    {
        if (id == m_posCaption)
            OnMessageBoxButtonPositive(id);
        if (id == m_ntlCaption)
            OnMessageBoxButtonNeutral(id);
        if(id == m_negCaption)
            OnMessageBoxButtonNegative(id);
    }

    /// <summary>
    /// After MessageBox1 only the positive caption is non-empty, so cancelling calls the positive
    /// handler with it; before any dialog, all captions are null and only the log line runs.
    /// </summary>
    public static void OnMessageBoxCancel()
    {
        Debug.Log("OnMessageBoxCancel");

        if (!string.IsNullOrEmpty(m_ntlCaption))
        {
            OnMessageBoxButtonNeutral(m_ntlCaption);
            Debug.Log("OnMessageBoxCancel: m_ntlCaption");
        }
        else if (!string.IsNullOrEmpty(m_negCaption))
        {
            OnMessageBoxButtonNegative(m_negCaption);
            Debug.Log("OnMessageBoxCancel: m_negCaption");
        }
        else if (!string.IsNullOrEmpty(m_posCaption))
        {
            OnMessageBoxButtonPositive(m_posCaption);
            Debug.Log("OnMessageBoxCancel: m_posCaption");
        }
        else
            Debug.Log("OnMessageBoxCancel: no path");

    }

	#region Callback Handlers
	/// <summary>
	/// Null while no handler is registered, which the three OnMessageBoxButton methods check before
	/// invoking.
	/// </summary>
	private static event System.Action<string> msgBox_positiveButtonHandler;
    private static event System.Action<string> msgBox_neutralButtonHandler;
    private static event System.Action<string> msgBox_negativeButtonHandler;

	#endregion
}
