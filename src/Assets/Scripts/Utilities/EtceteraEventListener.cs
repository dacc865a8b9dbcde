/*
 * Relays EtceteraAndroidManager alert events to NativeDialog while the component is enabled: a
 * clicked button's text goes to OnMessageBoxButton, and a cancel goes to OnMessageBoxCancel.
 */
using UnityEngine;


public class EtceteraEventListener : MonoBehaviour
{
	void OnEnable()
	{
		EtceteraAndroidManager.alertButtonClickedEvent += alertButtonClicked;
		EtceteraAndroidManager.alertCancelledEvent += alertCancelled;
	}


	/// <summary>
	/// Unsubscribing here pairs with OnEnable, so the static events keep no handler of a disabled
	/// listener.
	/// </summary>
	void OnDisable()
	{
		EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClicked;
		EtceteraAndroidManager.alertCancelledEvent -= alertCancelled;
	}


	void alertButtonClicked( string text )
	{
		Debug.Log( "alert button clicked: " + text );
        NativeDialog.OnMessageBoxButton(text);
	}


	void alertCancelled()
	{
		Debug.Log( "alertCancelled" );
        NativeDialog.OnMessageBoxCancel();
	}

}
