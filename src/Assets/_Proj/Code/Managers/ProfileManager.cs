/*
 * Keeps the signed-in player's client-side state (cards, commodity totals, post messages, cartel
 * and chat data, stages, plots, chests, PvP and leaderboard data) and queues the server requests
 * that read and change it. WaitForInit runs the boot order: reset state, connect, load local data
 * in two batches around file downloads, log in through a platform-chosen LoginHandler, then fetch
 * the profile. Each step waits on a response callback and stops with ReportFailed if
 * ServerDataManager reports an error. Replies flow back through HandleMessages, which dispatches
 * on the response ID and merges cards, plots, chests and messages into the lists here; some
 * requests also pass their own parse callback. Update advances logInStatus, and SafeToRequest
 * allows traffic only once it is Ended with no server error.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

/// <summary>
/// Auto-created singleton MonoBehaviour, so coroutines such as WaitForInit and the login handlers'
/// Login are started on this component and stop with it.
/// </summary>
public class ProfileManager : MonoSingletonAuto<ProfileManager>
{
	#region Nested Types

	/// <summary>
	/// Indexes the five player attributes; GetAttributeIncrement maps each value to its per-point
	/// increment from the meta constants, and any other value gives 0.
	/// </summary>
	public enum Attribute
	{
		Attack = 0,
		Armour,
		Health,
		Recovery,
		Business,
	};

	/// <summary>
	/// Lets UI code present login dialogs instead of the native message boxes; when set through
	/// SetDialogHandler, the LoginHandler dialog helpers call it and it must call the given
	/// delegate with the dialog ID and the pressed button index (0 or 1).
	/// </summary>
	public interface ILoginDialogHandler {
	    void PresentMessageBox1(string dialogId, string title, string body, string btn1, ProfileManager.LoginHandler.DialogButtonClicked del);
	    void PresentMessageBox2(string dialogId, string title, string body, string btn1, string btn2, ProfileManager.LoginHandler.DialogButtonClicked del);
	}

	/// <summary>
	/// Boot and login state driven by WaitForInit and Update: Stopped becomes InProgress, Complete
	/// becomes Ended and ReportFailed becomes Failed on the next frame; the other values hold until
	/// code sets a new one.
	/// </summary>
	public enum LogInStatus
	{
		Stopped = 0,
		InProgress,
		Complete,
		Ended,
		Failed,
		ForceUpdate,
		UserCancel,
		ReportFailed,
	};

   	/// <summary>
   	/// Base for the per-platform login flows. Login runs the overridden Execute as a coroutine; the
   	/// dialog helpers and the shared gotResponse and lastDialogButtonClicked fields let Execute
   	/// wait for asynchronous server replies or user choices by polling once per frame.
   	/// </summary>
   	public abstract class LoginHandler {
        /// <summary>
        /// Passed to the LoginDelegate; WaitForInit ignores it and checks the server error type
        /// instead.
        /// </summary>
        public enum LoginResult {
            Success,
            Cancel,
            Error,
        }
        public delegate void LoginDelegate(LoginResult result);
        /// <summary>
        /// btnIndex is 0 for the first button and 1 for the second, both for the custom handler and
        /// for the native dialog mapping below.
        /// </summary>
        public delegate void DialogButtonClicked(string dialogId, int btnIndex);

        /// <summary>
        /// Nested types can read and write the enclosing class's private members, which is how the
        /// handlers fill profileID and profileSecret and call the private RequestLogIn2 and
        /// RequestCreateProfile2.
        /// </summary>
        protected ProfileManager prof;
        /// <summary>
        /// Set false before each asynchronous step and true by its callback; Execute loops on it
        /// with one yield per frame, so a step whose callback never fires leaves the login
        /// coroutine waiting indefinitely.
        /// </summary>
        protected bool gotResponse;
        /// <summary>
        /// Index of the button chosen in the last dialog that used the default handler, reset to 0
        /// each time a dialog is shown.
        /// </summary>
        protected int lastDialogButtonClicked;
        /// <summary>
        /// Sent with login, profile creation and permutation queries as the provider string; the
        /// subclasses set it in their constructors.
        /// </summary>
        protected string authProvider = string.Empty;

        public LoginHandler(ProfileManager prof) {
            this.prof = prof;
            this.gotResponse = false;
            this.lastDialogButtonClicked = 0;
        }
        public string AuthProvider { get { return authProvider; } }
        /// <summary>
        /// Pumps Execute by hand and forwards each yielded value, so a StartCoroutine on Login
        /// advances Execute frame by frame while keeping Execute overridable and protected.
        /// </summary>
        public IEnumerator Login(LoginDelegate del) {
            IEnumerator e = Execute(del);
            while (e.MoveNext()) { yield return e.Current; }
        }
        /// <summary>
        /// Default flow does no work and reports Success at once; subclasses replace it.
        /// </summary>
        protected virtual IEnumerator Execute(LoginDelegate del) {
            if (del != null) {
                del(LoginResult.Success);
            }
            yield break;
        }
        /// <summary>
        /// Shows a one-button dialog and, unless a callback is given, records the click into
        /// gotResponse and lastDialogButtonClicked so Execute can poll for it.
        /// </summary>
        protected void ShowDialog1(string dialogId, string title, string body, string btn1, DialogButtonClicked del = null) {
            // Only the title key is checked: when it has a localized message, the body and button
            // keys are translated too, so all of them must exist; otherwise all strings are shown
            // as passed.
            if (TextManager.GetHasMessage(title)) {
                title = TextManager.Msg(title);
                body = TextManager.Msg(body);
                btn1 = TextManager.Msg(btn1);
            }
            // The default callback is OnDialogButtonClicked, which is what lets callers wait on
            // gotResponse after showing the dialog.
            if (del == null) { del = new DialogButtonClicked(OnDialogButtonClicked); }
            // Cleared before presenting so a response left from an earlier step cannot end the
            // wait early.
            this.gotResponse = false;
            this.lastDialogButtonClicked = 0;
            // A registered ILoginDialogHandler takes priority; the native dialog is only the
            // fallback.
            if (prof.dialogHandler != null) {
                prof.dialogHandler.PresentMessageBox1(dialogId, title, body, btn1, del);
            } else {
                ShowNativeDialog1(dialogId, title, body, btn1, del);
            }
        }
        /// <summary>
        /// Two-button form of ShowDialog1 with the same localization rule, default callback and
        /// reset of the response fields.
        /// </summary>
        protected void ShowDialog2(string dialogId, string title, string body, string btn1, string btn2, DialogButtonClicked del = null) {
            if (TextManager.GetHasMessage(title)) {
                title = TextManager.Msg(title);
                body = TextManager.Msg(body);
                btn1  = TextManager.Msg(btn1);
                btn2  = TextManager.Msg(btn2);
            }
            if (del == null) { del = new DialogButtonClicked(OnDialogButtonClicked); }
            this.gotResponse = false;
            this.lastDialogButtonClicked = 0;
            if (prof.dialogHandler != null) {
                prof.dialogHandler.PresentMessageBox2(dialogId, title, body, btn1, btn2, del);
            } else {
                ShowNativeDialog2(dialogId, title, body, btn1, btn2, del);
            }
        }
        /// <summary>
        /// Default dialog callback: stores the button index before raising gotResponse, so a poller
        /// that sees the flag also sees the choice.
        /// </summary>
        protected void OnDialogButtonClicked(string dialogId, int btnIndex) {
            this.lastDialogButtonClicked = btnIndex;
            this.gotResponse = true;
        }
        /// <summary>
        /// Adapts the native single-button callback, which only passes the dialog ID, to
        /// DialogButtonClicked with index 0.
        /// </summary>
        private void ShowNativeDialog1(string dialogId, string title, string body, string btn1, DialogButtonClicked del) {
            NativeDialog.MessageBox1(dialogId, title, body, 
                NativeDialog.IconType.Alert, 
                btn1, 
                delegate(string id) { if (del != null) { del(id, 0); } } );
        }
        /// <summary>
        /// The native dialog has a separate callback per button; they are mapped to index 0 and 1
        /// so callers see the same indexes as from a custom dialog handler.
        /// </summary>
        private void ShowNativeDialog2(string dialogId, string title, string body, string btn1, string btn2, DialogButtonClicked del) {
            NativeDialog.MessageBox2(dialogId, title, body, NativeDialog.IconType.Alert, 
                btn1, 
                btn2, 
                delegate(string id) { if (del != null) { del(id, 0); } }, 
                delegate(string id) { if (del != null) { del(id, 1); } } );
        }
    };
    /// <summary>
    /// Login flow without any platform account: it logs in with the stored profile credentials, or
    /// creates a profile when none are stored, and passes an empty ID.
    /// </summary>
    public sealed class LoginHandlerBasic : LoginHandler {
        public LoginHandlerBasic(ProfileManager prof) : base(prof) {
            authProvider = "A";
        }
        /// <summary>
        /// Waits for the single server reply, then treats any server error type other than None as
        /// failure: it sets ReportFailed and reports Error; otherwise Success.
        /// </summary>
        protected override IEnumerator Execute(LoginDelegate del) {
			// The permutation is set to 0 here, while ClearCards leaves it at -1; this flow does
			// not query the server for it.
			prof.profilePermutation = 0;
            // Fills profileID and profileSecret from storage; RequestCreateProfile2 saves them
            // with SaveUID, so after the first successful creation later starts take the login
            // branch.
            MonoSingletonAuto<ServerDataManager>.Instance.LoadUID(out prof.profileID, out prof.profileSecret);
            this.gotResponse = false;
            if (prof.profileID.Valid()) {
                prof.RequestLogIn2(string.Empty, authProvider, delegate(bool err) { 
                    this.gotResponse = true;
                 } );
            } else {
                prof.RequestCreateProfile2(string.Empty, authProvider, delegate(bool err) { 
                    this.gotResponse = true;
                 } );
            }
            // The callback ignores its error flag; errors are read afterwards from
            // ServerDataManager.
            while (!gotResponse) { yield return null; }
            if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() != ServerDataManager.ServerErrorType.None) {
                prof.logInStatus = LogInStatus.ReportFailed;
                if (del != null) { del(LoginResult.Error); }
                yield break;
            }
            if (del != null) { del(LoginResult.Success); }
            yield break;
        }
    }
    /// <summary>
    /// Android login flow: signs in to Google Play first, then logs in or creates a profile with
    /// the returned ID, and resolves three server profile errors with dialogs and follow-up
    /// requests before querying the profile permutation.
    /// </summary>
    public sealed class LoginHandlerGooglePlay : LoginHandler {
        
        /// <summary>
        /// Google Play ID from the last sign-in, or empty when the sign-in was not authenticated;
        /// it is then sent as the GameCentreID field.
        /// </summary>
        private string authID;

        public LoginHandlerGooglePlay(ProfileManager prof) : base(prof) {
            authID = string.Empty;
            authProvider = "G";
        }
        
        /// <summary>
        /// Each request helper clears gotResponse and its callback sets it, so each "while
        /// (!gotResponse)" loop waits for exactly the step just started. The error type is checked
        /// after the branch handling, after the permutation query, and failure sets ReportFailed
        /// and reports Error.
        /// </summary>
        protected override IEnumerator Execute(LoginDelegate del) {
            prof.profilePermutation = 0;

            this.gotResponse = false;
            this.authID = string.Empty;
            // Sign-in reports back through OnGoogleLoginResult, which sets gotResponse even when
            // authentication failed, leaving authID empty.
            RequestGoogleLogin();
            while (!gotResponse) { yield return null; }

            // Stored credentials decide the path: a valid stored profile ID logs in with the
            // Google ID, otherwise a new profile is created with it.
            MonoSingletonAuto<ServerDataManager>.Instance.LoadUID(out prof.profileID, out prof.profileSecret);
            if (prof.profileID.Valid()) { RequestLogIn(authID); }
            else { RequestCreateProfile(authID); }
            while (!gotResponse) { yield return null; }
            
            // ProfileError4: the one-button warning is shown only if ProfileError4Notified is
            // false, then a new profile is created for the Google ID.
            if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.ProfileError4) {
                Debug.Log("[LOGIN HANDLER] ProfileError4 - Create new profile for non-linked Google account.");
                // Nothing in this class sets the flag true; it is reset to false after a
                // successful login and in SetLoginHandler.
                if (!prof.ProfileError4Notified) {
                    PromptUserAboutToCreateAndLinkNewGoogleProfile();
                    while (!gotResponse) { yield return null; }
                }
                // RequestCreateProfile clears the stored server error first, so the check below
                // sees only the result of this retry.
                RequestCreateProfile(authID);
                while (!gotResponse) { yield return null; }
            }
            else if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.ProfileError5) {
                Debug.Log("[LOGIN HANDLER] ProfileError5 - Prompt to replace non-secured profile with linked Google account.");
                // Starts a separate coroutine; because StartCoroutine runs it up to its first
                // yield straight away, ShowDialog2 inside has already cleared gotResponse before
                // the wait below starts.
                AskUserToReplaceUnsecuredProfileWithGoogleProfile();
                while (!gotResponse) { yield return null; }
                // Button 0 at the end of the dialog chain means recover with the Google ID; button
                // 1 logs in again with an empty ID, which keeps the current profile unlinked.
                if (lastDialogButtonClicked == 0) { RequestRecoverProfile(authID); } else { RequestLogIn(string.Empty); }
                while (!gotResponse) { yield return null; }
            }
            else if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.ProfileError7) {
                Debug.Log("[LOGIN HANDLER] ProfileError7 - Automatically recover other Google linked profile.");
                if (!prof.ProfileError7Notified) {
                    PromptUserAboutToRecoverOtherGoogleProfile();
                    while (!gotResponse) { yield return null; }
                }
                RequestRecoverProfile(authID);
                while (!gotResponse) { yield return null; }
            }
            
            // Any error left after the branch handling, including one from the retry requests,
            // ends the flow here.
            if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() != ServerDataManager.ServerErrorType.None) {
                prof.logInStatus = LogInStatus.ReportFailed;
                if (del != null) { del(LoginResult.Error); }
                yield break;
            }
            
            // Sets profilePermutation from the server reply through RequestQueryGameCentre2's
            // parse callback, using the same ID and provider.
            RequestQueryProfilePermutation(authID);
            while (!gotResponse) { yield return null; }
            
            if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() != ServerDataManager.ServerErrorType.None) {
                prof.logInStatus = LogInStatus.ReportFailed;
                if (del != null) { del(LoginResult.Error); }
                yield break;
            }

            // Both notice flags are cleared only after full success, so a failed login keeps a
            // pending notice suppressed if it was already shown.
            prof.ProfileError4Notified = false;
            prof.ProfileError7Notified = false;

            if (del != null) { del(LoginResult.Success); }
            yield break;
        }
        /// <summary>
        /// InitCallbackStage.AfterUserAuthenticate is passed through to the sign-in call; the
        /// result comes back in OnGoogleLoginResult.
        /// </summary>
        private void RequestGoogleLogin() {
            this.authID = string.Empty;
            this.gotResponse = false;
            MonoSingletonAuto<GooglePlaySingleton>.Instance.SignIn(OnGoogleLoginResult, 
                GooglePlaySingleton.InitCallbackStage.AfterUserAuthenticate);
        }
        /// <summary>
        /// Keeps authID empty when not authenticated, so the login continues with an empty ID
        /// rather than failing here.
        /// </summary>
        private void OnGoogleLoginResult(bool isAuthenticated, string id) {
            if (isAuthenticated) { this.authID = id; }
            Debug.Log("[LOGIN HANDLER] authID = " + this.authID);
            this.gotResponse = true;
        }
        /// <summary>
        /// Does not clear the server error first; Execute has already returned on any error before
        /// calling it.
        /// </summary>
        private void RequestQueryProfilePermutation(string authID) {
            gotResponse = false;
            prof.RequestQueryGameCentre2(authID, this.authProvider, delegate(bool err) { 
                gotResponse = true;
            } );
        }
        /// <summary>
        /// Clearing the last server error before sending is needed because Execute branches on
        /// GetErrorType after the reply; a stale error would otherwise take the wrong branch or
        /// fail the login.
        /// </summary>
        private void RequestCreateProfile(string authID) {
            ClearLastReportedServerError();
            gotResponse = false;
            prof.RequestCreateProfile2(authID, this.authProvider, delegate(bool err) { 
                gotResponse = true;
            } );
        }
        /// <summary>
        /// Sends the same CreateProfile message as RequestCreateProfile; the server reply decides
        /// what happens for this ID.
        /// </summary>
        private void RequestRecoverProfile(string authID) {
            ClearLastReportedServerError();
            gotResponse = false;
            prof.RequestCreateProfile2(authID, this.authProvider, delegate(bool err) { 
                gotResponse = true;
            } );
        }
        /// <summary>
        /// Same error clearing as the other requests; an empty authID sends the login without an
        /// ID.
        /// </summary>
        private void RequestLogIn(string authID) {
            ClearLastReportedServerError();
            gotResponse = false;
            prof.RequestLogIn2(authID, this.authProvider, delegate(bool err) { 
                gotResponse = true;
            } );
        }
        /// <summary>
        /// SetServerError(None, null) resets the value later read by GetErrorType.
        /// </summary>
        private void ClearLastReportedServerError() {
            MonoSingletonAuto<ServerDataManager>.Instance.SetServerError(ServerDataManager.ServerErrorType.None, null);
        }
        /// <summary>
        /// One-button notice using the default callback, so Execute waits on gotResponse until it
        /// is dismissed.
        /// </summary>
        private void PromptUserAboutToCreateAndLinkNewGoogleProfile() {
            string dialogId = "ProfileError4Warn";
            string title = "SRVERR_TITLE_LoginProfileError4_Android";
            string body =  "SRVERR_BODY_LoginProfileError4_Android";
            string btn1 =  "SRVERR_BTN_LoginProfileError4_Android";
            ShowDialog1(dialogId, title, body, btn1); 
        }
        /// <summary>
        /// Wraps the dialog chain in its own coroutine on the ProfileManager; Execute only waits
        /// for the final OnDialogButtonClicked call.
        /// </summary>
        private void AskUserToReplaceUnsecuredProfileWithGoogleProfile() {
            prof.StartCoroutine(AskUserToReplaceUnsecuredProfileWithGoogleProfileAsync());
        }
        /// <summary>
        /// Chain of up to three dialogs with local response flags, ending with one
        /// OnDialogButtonClicked call carrying the final choice. Trace: button 0, then 0 again
        /// gives 0 (recover); button 0 then 1, or button 1 at once, shows the advice dialog and
        /// gives 1 (keep current profile).
        /// </summary>
        private IEnumerator AskUserToReplaceUnsecuredProfileWithGoogleProfileAsync() {
            string dialogId = "ProfileError5Ask";
            string title = "SRVERR_TITLE_LoginProfileError5_Android";
            string body =  "SRVERR_BODY_LoginProfileError5_Android";
            string btn1 =  "SRVERR_BTN1_LoginProfileError5_Android";
            string btn2 =  "SRVERR_BTN2_LoginProfileError5_Android";

            // Local flags are used instead of the shared ones so the intermediate dialogs do not
            // release Execute's wait early.
            bool gotDialogResponse = false;
            int dialogButtonClicked = 0;
            // Passing a custom callback keeps OnDialogButtonClicked from firing, although
            // ShowDialog2 still clears gotResponse and lastDialogButtonClicked.
            ShowDialog2(dialogId, title, body, btn1, btn2, 
                delegate(string id, int btnIndex) { 
                    dialogButtonClicked = btnIndex;
                    gotDialogResponse = true; } );
            while (!gotDialogResponse) { yield return null; }

            // Choosing button 0 asks for confirmation; the second answer overwrites
            // dialogButtonClicked.
            if (dialogButtonClicked == 0) {
                dialogId = "ProfileError5AskAgain";
                title = "SRVERR_TITLE_LoginProfileError5Again_Android";
                body =  "SRVERR_BODY_LoginProfileError5Again_Android";
                btn1 =  "SRVERR_BTN1_LoginProfileError5Again_Android";
                btn2 =  "SRVERR_BTN2_LoginProfileError5Again_Android";

                gotDialogResponse = false;
                ShowDialog2(dialogId, title, body, btn1, btn2, 
                    delegate(string id, int btnIndex) { 
                        dialogButtonClicked = btnIndex; 
                        gotDialogResponse = true; } );
                while (!gotDialogResponse) { yield return null; }
            } 
            // Reached directly by button 1 on the first dialog or on the confirmation; the
            // single-button advice dialog forces the result to 1.
            if (dialogButtonClicked == 1) {
                dialogId = "ProfileError5Advise";
                title = "SRVERR_TITLE_LoginProfileError5Advise_Android";
                body =  "SRVERR_BODY_LoginProfileError5Advise_Android";
                btn1 =  "SRVERR_BTN1_LoginProfileError5Advise_Android";

                gotDialogResponse = false;
                ShowDialog1(dialogId, title, body, btn1, 
                    delegate(string id, int btnIndex) {
                        // The advice dialog has one button, so its index is ignored and the choice
                        // stays 1.
                        dialogButtonClicked = 1;
                        gotDialogResponse = true; } );
                while (!gotDialogResponse) { yield return null; }
            }
            // Sets lastDialogButtonClicked and then gotResponse, which releases the wait in
            // Execute.
            OnDialogButtonClicked(dialogId, dialogButtonClicked);
        }
        /// <summary>
        /// One-button notice before recovering the linked profile; the default callback releases
        /// Execute's wait on dismissal.
        /// </summary>
        private void PromptUserAboutToRecoverOtherGoogleProfile() {
            string dialogId = "ProfileError7Warn";
            string title = "SRVERR_TITLE_LoginProfileError7_Android";
            string body =  "SRVERR_BODY_LoginProfileError7_Android";
            string btn1 =  "SRVERR_BTN_LoginProfileError7_Android";
            ShowDialog1(dialogId, title, body, btn1);
        }
    };
    
    #endregion

	/// <summary>
	/// Read by Update, SafeToRequest and outside code; WaitForInit and the login handlers write it.
	/// </summary>
	public LogInStatus logInStatus;

	public ProfileManager() {
	}
	
    /// <summary>
    /// Picks a fixed server from ServerDataManager.MetaServers; ClearCards calls this after
    /// reinitialising ServerDataManager.
    /// </summary>
    private void SetServer()
    {
        ServerDataManager.MetaServers server = ServerDataManager.MetaServers.GAEExternalProduction;
        MonoSingletonAuto<ServerDataManager>.Instance.SetServer(server);
    }

    /// <summary>
    /// The login handler is chosen in Awake so it exists before Start or any WaitForInit call.
    /// </summary>
    private void Awake() {
        SetLoginHandler();
    }
    /// <summary>
    /// logInStatus is set to Stopped here, and Update moves it to InProgress on the next frame.
    /// </summary>
    public void Start()
	{
        DEPRECATEDCreateStartingCharCard();
		logInStatus = LogInStatus.Stopped;
        // Keeps the application running while in the background.
        Application.runInBackground = true;
	}
	
	/// <summary>
	/// Per-frame state step; it starts no work itself, only moves Stopped, Complete and
	/// ReportFailed on to their follow-up states.
	/// </summary>
	public void Update()
	{
		// Complete is moved to Ended one frame after WaitForInit sets it, and SafeToRequest only
		// returns true from then on.
		switch(logInStatus)
		{
			case LogInStatus.Stopped:
				logInStatus = LogInStatus.InProgress;
			break;
			case LogInStatus.InProgress:
			break;
			case LogInStatus.Complete:
				logInStatus = LogInStatus.Ended;
			break;
			case LogInStatus.Ended:
			break;
			case LogInStatus.ForceUpdate:
			break;
			// ReportFailed is the value the boot and login steps set; Failed is the resting state.
			case LogInStatus.ReportFailed:
                logInStatus = LogInStatus.Failed;
			break;
			case LogInStatus.Failed:
			break;
		}
	}
	
	/// <summary>
	/// Amount of a definition the player holds: the commodity total for commodity IDs, the summed
	/// values of all matching cards for access cards, or else the number of matching cards. Throws
	/// ArgumentNullException when the friendly ID has no definition.
	/// </summary>
	public int GetQuantityHeld(string friendlyID)
	{
		CardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(friendlyID);
		
		if(def == null)
		{
			throw new System.ArgumentNullException();
		}
		
		// Commodity IDs are checked first, so a commodity definition is never counted as
		// individual cards.
		if (commodity.ValidExtID(def.externalID))
		{
			return commodity.Get(def.externalID);
		}
		
		// Exact type comparison, so subclasses of AccessCardDefinition fall through to CountCards.
		if (def.GetType() == typeof(AccessCardDefinition)) {
			int val = 0;
			foreach (MetaCard card in cards) {
				if (card.ExternalID == def.externalID) { val += card.GetValue(); }
			}
			return val;
		}
		
		// Non-commodity cards count as one each; three cards with the same external ID give 3.
		return CountCards(def.externalID);
	}
	
	/// <summary>
	/// Quantity a criterion string asks for: for a commodity it is the number after the colon, e.g.
	/// "x:25" gives 25; any other card counts as 1.
	/// </summary>
	public int GetQuantity(string friendlyID)
	{
		CardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(friendlyID);
		
		if(def == null)
		{
			throw new System.ArgumentNullException();
		}
		
		// A commodity criterion without exactly one colon throws ArgumentNullException, and a
		// non-numeric amount makes int.Parse throw.
		if (commodity.ValidExtID(def.externalID))
		{
			string[] criteria = friendlyID.Split(':');
			if(criteria.Length != 2)
			{
				throw new System.ArgumentNullException();
			}
			int quantity = int.Parse(criteria[1]);
			return quantity;
		}
		return 1;
	}
	
	/// <summary>
	/// Returns the criteria the player does not yet meet, in input order. Commodity shortfalls come
	/// back as "name:missing amount", and unmet ability and card criteria come back unchanged; an
	/// undefined friendly ID throws ArgumentNullException.
	/// </summary>
	public List<string> CheckCriteria(string[] criterias)
	{
		List<string> retval = new List<string>();
		foreach (string crit in criterias)
		{
			CardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(crit);
			
			if(def == null)
			{
				throw new System.ArgumentNullException();
			}
			
			// Commodity criteria use the "name:amount" form; the wrong number of parts throws.
			if (commodity.ValidExtID(def.externalID))
			{
				string[] Split = crit.Split(':');
				if(Split.Length != 2)
				{
					throw new System.ArgumentNullException();
				}
				
				int quantity = int.Parse(Split[1]);
				
				// Commodity 18012 (read by VIPToken) with amount 5 is checked against the VIP
				// token rules instead of the plain balance, and a failing check always reports 5
				// as missing.
				if (def.externalID == 18012 && quantity == 5)
				{
					// Fails if the player's own tokens are below the platinum-mission constant, if
					// there is no cartel data, or if the higher of the cartel's MaxVIPToken and
					// the player's tokens is below 5.
					if (VIPToken() < MetaConstsManager.metaConsts.playerVIPTokensForPlatinumMissions ||
						CartelData == null || 
						Math.Max(CartelData.MaxVIPToken, VIPToken()) < quantity)
					{
						int diff = 5;
						retval.Add(string.Format("{0}:{1}", Split[0], diff));
					}
				}
				else
				{
					// Plain shortfall: needing 100 while holding 30 adds "name:70"; holding enough
					// adds nothing.
					int diff = quantity - commodity.Get(def.externalID);
					if (diff > 0)
					{
						retval.Add(string.Format("{0}:{1}", Split[0], diff));	
					}
				}
			}
			else if(IsAbilityCard(def))
			{
				// Required level is the optional number after the colon plus the definition's own
				// level, e.g. "abil:2" with definition level 1 needs 3; a missing or non-numeric
				// number counts as 0.
				int Level = 0;
				string[] Criteria = crit.Split(':');
				if(Criteria.Length == 2)
				{
					int.TryParse(Criteria[1],out Level);
				}
				
				AbilityCardDefinition abilityDef = def as AbilityCardDefinition;
				if(abilityDef != null)
				{
					Level += abilityDef.level;
				}

				int playerLevel = 0;
				int BaseAbility = BaseAbilityCard(def);
				// Ability cards are matched by base ID, the external ID rounded down to a multiple
				// of 5, so any level of the same ability counts.
				MetaCard metacard = FindBaseAbilityCard(BaseAbility);
				if (metacard != null)
				{
					playerLevel = metacard.GetValue();
					
					// Player level is the card's value plus the level of the card's own
					// definition; without a matching card it stays 0 and any positive requirement
					// fails.
					AbilityCardDefinition playerDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(metacard.ExternalID) as AbilityCardDefinition;
					if (playerDef != null)
					{
						playerLevel += playerDef.level;
					}
				}

				if(playerLevel < Level)
				{
					retval.Add(crit);
				}
			}
			else
			{
				// Other cards only need to exist; this calls the FindCard overload taking an int
				// external ID, not the MetaID one.
				if(FindCard(def.externalID) == null)
				{
					retval.Add(crit);
				}
			}
		}
		return retval;
	}

	/// <summary>
	/// Maps the weapon type from MetaWeaponManager to its crafting database ID.
	/// </summary>
	public int PlayerWeaponID()
	{
		string weaponType = MonoSingletonAuto<MetaWeaponManager>.Instance.PlayerMetaWeaponType();
		return MonoSingletonAuto<MetaWeaponManager>.Instance.CraftWeaponDBidFromType(weaponType);
	}

    /// <summary>
    /// Loads the game specific boot files.
    /// </summary>
    public void LoadGameSpecificBootFiles()
    {
		// First boot batch, run after a successful connect and before the first file download; the
		// order of these calls is the order the managers load.
		MetaMissionsGlobalManager.LoadData();
		MonoSingletonAuto<CardDefinitionManager>.Instance.LoadData();
        MonoSingletonAuto<MetaVIPManager>.Instance.LoadData();
        
        MonoSingletonAuto<ItemManager>.Instance.LoadData();
        
        MonoSingletonAuto<MetaAbilityManager>.Instance.LoadData();
        
		MetaConstsManager.LoadData();
        
        MonoSingletonAuto<ObjectiveManager>.Instance.LoadData();
		MonoSingletonAuto<MetaWeaponManager>.Instance.LoadData();
		MonoSingletonAuto<CharacterManager>.Instance.LoadData();
		MonoSingletonAuto<MetaPurchaseManager>.Instance.LoadData();
        MonoSingletonAuto<ActionStageManager>.Instance.LoadData1();
        MonoSingletonAuto<LanguageManager>.Instance.LoadData1();
        MonoSingletonAuto<DailyLoginManager>.Instance.LoadData();
    }
    /// <summary>
    /// Second boot batch, run by WaitForInit only after the first download succeeded and before the
    /// second download.
    /// </summary>
    public void LoadGameSpecificBootFiles2() {
		MonoSingletonAuto<LanguageManager>.Instance.LoadData2();
		MonoSingletonAuto<TutorialEventManager>.Instance.LoadData();
		WeaponDatabase.LoadData();
		MapPlotData.LoadData();
		MapPlotBuildings.LoadData();
        PlayerPromotionData.LoadData();
        PlayerMoneyMilestoneData.LoadData();
        MonoSingletonAuto<EnemyManager>.Instance.LoadData();
        MetaGachaManager.LoadData();
        MonoSingletonAuto<ActionStageManager>.Instance.LoadData2();
        MonoSingletonAuto<PVPManager>.Instance.LoadData();
        MonoSingletonAuto<CardEventManager>.Instance.LoadData();
        MonoSingletonAuto<OfferContentManager>.Instance.LoadData2();
        MonoSingletonAuto<LeaderboardUIManager>.Instance.LoadData();
    }
    public Profile GetProfile()
    {
        return profile;
    }
	/// <summary>
	/// Live card list; AddCard and RemoveCard keep it and the commodity totals in step.
	/// </summary>
	public List<MetaCard> cards = new List<MetaCard>();
	/// <summary>
	/// Copies of all cards taken by SnapshotCards; DeltaCards compares modified cards against it.
	/// </summary>
	private List<MetaCard> oldCards = new List<MetaCard>();
	public List<MetaCard> OldCards {
	    get { return oldCards; }
	    internal set { oldCards = value; }
	}
	/// <summary>
	/// Copies of cards added since the last snapshot; cards that replace an existing internal ID go
	/// to modifiedCards instead.
	/// </summary>
	private List<MetaCard> newCards = new List<MetaCard>();
	public List<MetaCard> NewCards {
	    get { return newCards; }
	    internal set { newCards = value; }
	}
	/// <summary>
	/// Copies of removed cards since the last snapshot.
	/// </summary>
	private List<MetaCard> deletedCards = new List<MetaCard>();
	public List<MetaCard> DeletedCards {
	    get { return deletedCards; }
	    internal set { deletedCards = value; }
	}
	/// <summary>
	/// Copies of each replacement of an existing card since the last snapshot; the same card can
	/// appear more than once.
	/// </summary>
	private List<MetaCard> modifiedCards = new List<MetaCard>();
	public List<MetaCard> ModifiedCards {
	    get { return modifiedCards; }
	    internal set { modifiedCards = value; }
	}
	/// <summary>
	/// Rebuilt from scratch by each DeltaCards call.
	/// </summary>
	private List<MetaCard> deltaCards = new List<MetaCard>();
	/// <summary>
	/// Totals derived from the cards: AddCard adds a card's contribution and subtracts the one it
	/// replaces, RemoveCard subtracts it. Gold, Cash, VIPToken and the attribute getters read from
	/// it.
	/// </summary>
	private CommodityManager commodity = new CommodityManager();
	/// <summary>
	/// Plot buffs; the ResponsePlots handler resets them before re-adding every plot so buffs are
	/// not counted twice.
	/// </summary>
	private BuffManager buff = new BuffManager();

	private List<MetaMessage> messages = new List<MetaMessage>();
	
	/// <summary>
	/// -1 means no post box count has been received yet; RequestPostBoxNum sets it and ClearCards
	/// returns it to -1.
	/// </summary>
	private int numPostBox = -1;
	public int NumPostBox {
	    get { return numPostBox; }
	    internal set { numPostBox = value; }
	}
	
	private List<MetaCartel> cartelOverviews = new List<MetaCartel>();
	private MetaCartel cartelData;
	public MetaCartel CartelData {
	    get { return cartelData; }
	    internal set { cartelData = value; }
	}
	private List<MetaCartelMember> cartelMembers;
	public List<MetaCartelMember> CartelMembers {
	    get { return cartelMembers; }
	    internal set { cartelMembers = value; }
	}
	private MetaCartelMember cartelMember;
	public MetaCartelMember CartelMember {
	    get { return cartelMember; }
	    internal set { cartelMember = value; }
	}
	private List<MetaChatMessage> chatMessages;
	public List<MetaChatMessage> ChatMessages {
	    get { return chatMessages; }
	    internal set { chatMessages = value; }
	}
	
	public MetaChatCache globalChat = new MetaChatCache(false);
	public MetaChatCache cartelChat = new MetaChatCache(false);
	
	/// <summary>
	/// Random number below 10000 as text, made per ClearCards and sent with each message by
	/// FillCardMessageRequest.
	/// </summary>
	private string sessionRandom;
	
	/// <summary>
	/// Send time of the last Connect or Time request; the ResponseTime handler subtracts the
	/// elapsed time since then from the server's time.
	/// </summary>
	private DateTime requestTimeStart;
	
	public List<MetaNewMission> missions;
	public List<MetaNewMission> Missions {
	    get { return missions; }
	    internal set { missions = value; }
	}
	
	private List<MetaStage> stages;
	public List<MetaStage> Stages {
	    get { return stages; }
	    internal set { stages = value; }
	}
	
	private MetaStage lastStageStats;
	public MetaStage LastStageStats {
	    get { return lastStageStats; }
	    internal set { lastStageStats = value; }
	}
	
	private MetaProceedPlayStage proceedPlayStage;
	public MetaProceedPlayStage ProceedPlayStage {
	    get { return proceedPlayStage; }
	    internal set { proceedPlayStage = value; }
	}
	
	private string boxContent;
	public string BoxContent {
	    get { return boxContent; }
	    internal set { boxContent = value; }
	}
	
	private List<MetaBoxStatus> boxStatuses;
	public List<MetaBoxStatus> BoxStatuses {
	    get { return boxStatuses; }
	    internal set { boxStatuses = value; }
	}
	
	private int totalDamage;
	public int TotalDamage {
	    get { return totalDamage; }
	    internal set { totalDamage = value; }
	}
	
	private List<MetaStageResults> stageResults;
	public List<MetaStageResults> StageResults {
	    get { return stageResults; }
	    internal set { stageResults = value; }
	}
	
	private List<MetaPlot> plots;
	public List<MetaPlot> Plots {
	    get { return plots; }
	    internal set { plots = value; }
	}
	
	private List<MetaChest> chests;
	public List<MetaChest> Chests {
	    get { return chests; }
	    internal set { chests = value; }
	}
	
	private List<MetaID> randomAbilities;
	public List<MetaID> RandomAbilities {
	    get { return randomAbilities; }
	    internal set { randomAbilities = value; }
	}
	
	private MetaConnectData serverConnectData;
	public MetaConnectData ServerConnectData {
	    get { return serverConnectData; }
	    internal set { serverConnectData = value; }
	}
	
	private List<MetaExperiment> experiments;
	public List<MetaExperiment> Experiments {
	    get { return experiments; }
	    internal set { experiments = value; }
	}
	
	/// <summary>
	/// -1 until a login flow sets 0 or a QueryGameCentre reply sets the server value; ClearCards
	/// sets it back to -1.
	/// </summary>
	private int profilePermutation = -1;
	public int ProfilePermutation {
	    get { return profilePermutation; }
	    internal set { profilePermutation = value; }
	}
	
	private string[] analyticData;
	public string[] AnalyticData {
	    get { return analyticData; }
	    internal set { analyticData = value; }
	}
	
	private string[] clientData;
	public string[] ClientData {
	    get { return clientData; }
	    internal set { clientData = value; }
	}
	
	private MetaID chatRoomID;
	public MetaID ChatRoomID {
	    get { return chatRoomID; }
	    internal set { chatRoomID = value; }
	}
	
	private MetaProfilePeek profilePeek;
	public MetaProfilePeek ProfilePeek {
	    get { return profilePeek; }
	    internal set { profilePeek = value; }
	}
	
	private MetaID requestCardsMsgID;
	public MetaID RequestCardsMsgID {
	    get { return requestCardsMsgID; }
	    internal set { requestCardsMsgID = value; }
	}
	
	private List<string> rawRewards;
	public List<string> RawRewards {
	    get { return rawRewards; }
	    internal set { rawRewards = value; }
	}
	
	private List<MetaPvPBase> pvpBases;
	public List<MetaPvPBase> PvpBases {
	    get { return pvpBases; }
	    internal set { pvpBases = value; }
	}
	
	private MetaPvPData pvpData;
	public MetaPvPData PvpData {
	    get { return pvpData; }
	    internal set { pvpData = value; }
	}
	
	private List<MetaPvPBattleLog> pvpBattleLog;
	public List<MetaPvPBattleLog> PvpBattleLog {
	    get { return pvpBattleLog; }
	    internal set { pvpBattleLog = value; }
	}
	
	private MetaPersonalLB lbPersonal;
	public MetaPersonalLB LBPersonal {
	    get { return lbPersonal; }
	    internal set { lbPersonal = value; }
	}
	
	private MetaPersonalLeague leaguePersonal;
	public MetaPersonalLeague LeaguePersonal {
	    get { return leaguePersonal; }
	    internal set { leaguePersonal = value; }
	}
	
	private MetaCartelLB lbCartel;
	public MetaCartelLB LBCartel {
	    get { return lbCartel; }
	    internal set { lbCartel = value; }
	}
	
	private MetaCartelLeague leagueCartel;
	public MetaCartelLeague LeagueCartel {
	    get { return leagueCartel; }
	    internal set { leagueCartel = value; }
	}
	
	private MetaPersonalLB lbRank;
	public MetaPersonalLB LBRank {
	    get { return lbRank; }
	    internal set { lbRank = value; }
	}
	
    /// <summary>
    /// serverTime is the server clock at the moment localTime was taken; GetServerTime projects it
    /// forward with the local clock.
    /// </summary>
    private DateTime serverTime;
    private DateTime localTime;

    /// <summary>
    /// Cash-gain tallies: analMissionCash grows by cash gained through EndStage and CloseResults,
    /// analTotalCash by any positive cash change in AddCard; both are zeroed when the boot profile
    /// reply arrives.
    /// </summary>
    public int analMissionCash;
    public int analTotalCash;
    
	/// <summary>
	/// Resets all per-player state and the IDs to a fresh, logged-out state, then recreates and
	/// reinitialises ServerDataManager and selects the server. WaitForInit calls it first, so
	/// everything received earlier is discarded.
	/// </summary>
	public void ClearCards()
	{
		profileID = (MetaID)string.Empty;
        sessionID = (MetaID)string.Empty;
        profileSecret = (MetaID)string.Empty;
        profile = new Profile();
		cards = new List<MetaCard>();
		oldCards = new List<MetaCard>();
		newCards = new List<MetaCard>();
		deletedCards = new List<MetaCard>();
		modifiedCards = new List<MetaCard>();
		deltaCards = new List<MetaCard>();
	    // The commodity and buff managers are reset in place rather than replaced, unlike the
	    // lists above.
	    commodity.Reset();
	    buff.Reset();
	    
	    messages = new List<MetaMessage>();
	    
	    cartelOverviews = new List<MetaCartel>();
	    cartelMembers = null;
	    cartelMember = null;
	    chatMessages = null;
	    cartelChat = new MetaChatCache(false);
	    globalChat = new MetaChatCache(false);
	    
	    numPostBox = -1;
	    
	    cartelData = null;
	    missions = null;
	    
	    stages = null;
	    lastStageStats = null;
	    stageResults = null;
	    proceedPlayStage = null;
	    
	    plots = new List<MetaPlot>();
	    chests = new List<MetaChest>();
	    
	    analyticData = null;
	    clientData = null;
	    chatRoomID = null;
	    profilePeek = null;
	    
	    requestCardsMsgID = null;
	    
	    boxContent = null;
	    boxStatuses = null;
	    totalDamage = 0;
	    
	    randomAbilities = null;
	    experiments = null;
	    profilePermutation = -1;
	    rawRewards = new List<string>();
	    
	    pvpBases = new List<MetaPvPBase>();
	    pvpData = null;
	    pvpBattleLog = new List<MetaPvPBattleLog>();
	    
	    lbPersonal = null;
	    leaguePersonal = null;
	    lbCartel = null;
	    leagueCartel = null;
	    lbRank = null;
	    
	    // Random.value is in [0,1], so this is a whole number from 0 to 10000 as text, e.g. 0.4567
	    // gives "4567".
	    sessionRandom = ((int)(UnityEngine.Random.value*10000.0f)).ToString();
	    
        // ServerDataManager is created and initialised here, so any request must follow a
        // ClearCards call.
        MonoSingletonAuto<ServerDataManager>.Create();
		  MonoSingletonAuto<ServerDataManager>.Instance.Initialise();
        SetServer();
	}
	
	/// <summary>
	/// Boot coroutine; on failure it sets ReportFailed and stops, on success it sets Complete,
	/// which Update turns into Ended.
	/// </summary>
	public IEnumerator WaitForInit()
	{
		ClearCards();
		logInStatus = LogInStatus.InProgress;
		
		// Request server type & address, and various other things
		bool gotResponse = false;
		// Connect is sent before any boot file loads; its parse callback stores the connect data
		// in serverConnectData.
		RequestServerStatus( delegate(bool err) { gotResponse = true; } );
		while( !gotResponse ) { yield return 0; }
		
		// If no error, load all the games specific boot files
		if( MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() != ServerDataManager.ServerErrorType.None ) 
		{ 
			logInStatus = LogInStatus.ReportFailed;
			yield break;
		}
		
		// File counters are cleared before the first batch of loaders runs and the download
		// starts.
		MonoSingletonAuto<ServerDataManager>.Instance.ClearFileCounters();
		LoadGameSpecificBootFiles();
		
		// Download the few required files
		gotResponse = false;
		// Both downloads use the same call; each is checked for a server error before moving on.
		MonoSingletonAuto<ServerDataManager>.Instance.RequestAllDataFiles( delegate(bool err) { gotResponse = true; } );
		while( !gotResponse ) { yield return 0; }
		
		if( MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() != ServerDataManager.ServerErrorType.None ) 
		{ 
			logInStatus = LogInStatus.ReportFailed;
			yield break; 
		}
		
		// The second loader batch runs between the two downloads.
		LoadGameSpecificBootFiles2();
		
		// Download the rest of the files
		gotResponse = false;
		MonoSingletonAuto<ServerDataManager>.Instance.RequestAllDataFiles( delegate(bool err) { gotResponse = true; } );
		while( !gotResponse ) { yield return 0; }
		

		if( MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() != ServerDataManager.ServerErrorType.None ) 
		{ 
			logInStatus = LogInStatus.ReportFailed;
			yield break; 
		}
		
        // The login result value is ignored; success is judged only from the server error type, so
        // an Error result without a server error still continues to the profile request.
        gotResponse = false;
        LoginAsync(delegate(LoginHandler.LoginResult result) {
            gotResponse = true;
        });
		while( !gotResponse ) { yield return 0; }

		if( MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() != ServerDataManager.ServerErrorType.None ) 
		{ 
			logInStatus = LogInStatus.ReportFailed;
			yield break; 
		}
		
		// Request the player profile
		gotResponse = false;
		// The cash tallies are zeroed in the profile reply callback, after cards from the reply
		// have been added, so cash counted during login is dropped.
		RequestProfile( delegate(bool err) { gotResponse = true; analTotalCash = analMissionCash = 0; } );
		while( !gotResponse ) { yield return 0; }

 		if( MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() != ServerDataManager.ServerErrorType.None ) 
		{ 
			logInStatus = LogInStatus.ReportFailed;
			yield break; 
		}

        // VIP tokens are set only after the profile reply, so the cards are already loaded.
        MonoSingletonAuto<MetaVIPManager>.Instance.SetVIPToken();

		// Complete is only reached when every step above had no server error.
		logInStatus = LogInStatus.Complete;

		yield break;
	}
	
	/// <summary>
	/// Identifies the sender: the session ID once logged in, otherwise the profile ID, and
	/// "NewUser" when neither is valid; the session random is always copied.
	/// </summary>
	public void FillCardMessageRequest(CardMessageRequest cardMessageRequest)
	{
		if (sessionID.Valid())
		{
			cardMessageRequest.sessionID = (string)sessionID;
		}
		else if (profileID.Valid())
		{
			cardMessageRequest.sessionID = (string)profileID;
		}
		else
		{
			cardMessageRequest.sessionID = "NewUser";
		}
		cardMessageRequest.sessionRandom = sessionRandom;
	}
	
	/// <summary>
	/// Handles the messages from the next Server response.
	/// </summary>
	/// <param name='dataLine'>
	/// Data line.
	/// </param>
	public void HandleMessages( JsonData dataLine )
	{
		// "CID" selects the response type; most cases read "DataObject", a JSON string holding the
		// payload, while some parse the whole line with dataLine.ToJson(). Unlisted IDs are
		// ignored.
		CardMessageResponseID respID = (CardMessageResponseID)((int)dataLine["CID"]);
		
		// Handlers replace whole lists for batch responses and upsert by ID for single items
		// through AddCard, AddMessage, UpdatePlot and UpdateChest.
		switch( respID )
		{
			case CardMessageResponseID.ResponseBattleLog:
			{
				pvpBattleLog = JsonMapper.ToObject<List<MetaPvPBattleLog>>((string)dataLine["DataObject"]);
			}
			break;
			case CardMessageResponseID.ResponsePvPShield:
			{
				pvpData = JsonMapper.ToObject<MetaPvPData>((string)dataLine["DataObject"]);
			}
			break;
			case CardMessageResponseID.ResponseRawRewards:
			{
				rawRewards = JsonMapper.ToObject<List<string>>((string)dataLine["DataObject"]);
			}
			break;
			case CardMessageResponseID.ResponseBases:
			{
				pvpBases = JsonMapper.ToObject<List<MetaPvPBase>>((string)dataLine["DataObject"]);
			}
			break;
			// Single card: AddCard either replaces the card with the same internal ID or adds it
			// as new.
			case CardMessageResponseID.ResponseCard:
			{
				MetaCard card = JsonMapper.ToObject<MetaCard>((string)dataLine["DataObject"]);
				AddCard(card);
			}
			break;
			case CardMessageResponseID.ResponseCards:
			{
				// This local list shadows the cards field; each entry is merged into the field
				// through AddCard.
				List<MetaCard> cards = JsonMapper.ToObject<List<MetaCard>>((string)dataLine["DataObject"]);
				foreach(MetaCard card in cards)
				{
					AddCard(card);
				}
			}
			break;
		    case CardMessageResponseID.ResponseMessages: {
		        string json = (string)dataLine["DataObject"];
		        List<MetaMessage> msgs = JsonMapper.ToObject<List<MetaMessage>>(json);
		        foreach (MetaMessage msg in msgs) { 
		            AddMessage(msg); 
		        }
		    } break;
			case CardMessageResponseID.ResponseRemoveCard:
			{
				// Removal by internal ID; an unknown ID changes nothing.
				CardMessageInternalID respMsg = JsonMapper.ToObject<CardMessageInternalID>((string)dataLine["DataObject"]);
				RemoveCard((MetaID)respMsg.InternalID);
			}
			break;
			case CardMessageResponseID.ResponseCartelOverview: {
			    // These cartel responses carry their data in the top-level fields, so the whole
			    // line is parsed.
			    CardMessageResponseCartelOverview response = JsonMapper.ToObject <CardMessageResponseCartelOverview>(dataLine.ToJson());
			    // A reply without cartels sets the overview list to null, not empty, so callers of
			    // GetCartelOverviews must allow null.
			    if (response.Cartels == null) {
			        cartelOverviews = null;
			    } else {
			        cartelOverviews = response.Cartels.ToList();
			    }
			} break;
			case CardMessageResponseID.ResponseCartel: {
			    CardMessageResponseCartel response = JsonMapper.ToObject <CardMessageResponseCartel>(dataLine.ToJson());
			    cartelData = response.CartelData;
			} break;
			case CardMessageResponseID.ResponseCartelMembers: {
			    CardMessageResponseCartelMembers response = JsonMapper.ToObject <CardMessageResponseCartelMembers>(dataLine.ToJson());
			    cartelMembers = response.Members.ToList();
			} break;
			case CardMessageResponseID.ResponseChatMessage: {
			    chatMessages = JsonMapper.ToObject <List<MetaChatMessage>>((string)dataLine["DataObject"]);
			} break;
			case CardMessageResponseID.ResponseProfile:
			{
				profile = JsonMapper.ToObject<Profile>((string)dataLine["DataObject"]);
			}
			break;
			case CardMessageResponseID.ResponsePlot:
			{
				UpdatePlot(JsonMapper.ToObject<MetaPlot>((string)dataLine["DataObject"]));
			}
			break;
			// Full plot list: it replaces the plots and rebuilds the plot buffs from scratch.
			case CardMessageResponseID.ResponsePlots:
			{
				// Resetting plots and buffs first is needed because UpdatePlot adds each plot's
				// buff; without it, every full refresh would stack buffs again.
				plots = new List<MetaPlot>();
				buff.ResetPlots();
				List<MetaPlot> allplots = JsonMapper.ToObject<List<MetaPlot>>((string)dataLine["DataObject"]);
				
				foreach (MetaPlot plot in allplots)
				{
					UpdatePlot(plot);
				}
			}
			break;
			case CardMessageResponseID.ResponseChest:
			{
				UpdateChest(JsonMapper.ToObject<MetaChest>((string)dataLine["DataObject"]));
			}
			break;
			case CardMessageResponseID.ResponseRemoveChest:
			{
				RemoveChest(JsonMapper.ToObject<CardMessageID>((string)dataLine["DataObject"]).ID);
			}
			break;
			case CardMessageResponseID.ResponseRandomAbilities:
			{
				string dataString = (string)dataLine["DataObject"];
				randomAbilities = JsonMapper.ToObject<List<MetaID>>(dataString);
			}
			break;
			// Estimates the server clock from a Time reply.
			case CardMessageResponseID.ResponseTime:
			{
				// Elapsed time since RequestServerStatus or RequestServerTime set
				// requestTimeStart.
				TimeSpan span = DateTime.UtcNow - requestTimeStart;
				CardMessageResponseServerTime timeResponse = JsonMapper.ToObject<CardMessageResponseServerTime>(dataLine.ToJson());
				// The server clock is stored against the local receive time, so GetServerTime can
				// add elapsed local time later.
				serverTime = new ServerTime(timeResponse.Time).Time();
				localTime = DateTime.UtcNow;
				// The whole round trip is subtracted: a server time of 12:00:05 received 2 seconds
				// after sending is stored as 12:00:03.
				serverTime -= span;
			}
			break;
			case CardMessageResponseID.ResponseExperiment:
			{
				string dataString = (string)dataLine["DataObject"];
				experiments = JsonMapper.ToObject<List<MetaExperiment>>(dataString);
			}
			break;
			// Once a session exists, every open response must carry a nonce that ServerDataManager
			// accepts, otherwise an exception is thrown out of HandleMessages.
			case CardMessageResponseID.ResponseOpen:
			{
				CardMessageResponseOpen msgResponse = JsonMapper.ToObject<CardMessageResponseOpen>(dataLine.ToJson());
				// Before login the session ID is empty and the nonce is not checked.
				if (sessionID != (MetaID)string.Empty) {
					if (!MonoSingletonAuto<ServerDataManager>.Instance.CheckRecMsgNonce(msgResponse.nonce)) {
						throw new Exception();
					}
				}
			}
			break;
		}
	}
	
	/// <summary>
	/// First request of the boot; sends the client version, device model and country, and stores
	/// the connect data from the reply.
	/// </summary>
	private void RequestServerStatus( ServerDataManager.ServerResponseDel del )
	{
		requestTimeStart = DateTime.UtcNow;
		// Order of the strings is the message format: client version, device model, country.
		string[] stringData = new string[] {
			ClientVersion,
			ZALVATIAAnalyticsManager.GetDeviceModel(),
			ZALVATIAAnalyticsManager.GetCountry(),
		};
		
		// The parse callback returns true after storing the data.
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("Connect", new CardMessageMulti(stringData), del, delegate(JsonData dataLine){
			string dataString = (string)dataLine["DataObject"];
			serverConnectData = JsonMapper.ToObject<MetaConnectData>(dataString);
			return true;
		});
	}
	
	/// <summary>
	/// Login without a provider string; RequestLogIn2 is the form the login handlers use.
	/// </summary>
	private void RequestLogIn(string GameCentreID, ServerDataManager.ServerResponseDel del)
	{
		string[] stringData = new string[] {
			ClientVersion,
			String.Empty,
			ZALVATIAAnalyticsManager.GetDeviceModel(),
			ZALVATIAAnalyticsManager.GetCountry(),
		    GameCentreID,
		};
		int[] intData = new int[]{
		    MetaConstsManager.metaConsts.tweakVersion,
		};
		// The stored profile secret is sent as the only ID field.
		MetaID[] idData = new MetaID[] {
		    profileSecret,
		};
		
		// The reply gives the session ID in Strs[0], the analytics ID in Strs[1] and the message
		// nonce in Ints[0].
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("LogIn", 
		    new CardMessageMulti(stringData, intData, idData), del, delegate(JsonData dataLine) {
			CardMessageResponseGeneric genResponse = JsonMapper.ToObject<CardMessageResponseGeneric>(dataLine.ToJson());
			// Setting the session ID here also turns on the nonce check for ResponseOpen and
			// switches FillCardMessageRequest to the session ID.
			sessionID = (MetaID)genResponse.Strs[0];
			analID = (MetaID)genResponse.Strs[1];
			MonoSingletonAuto<ServerDataManager>.Instance.SetMsgNonce(genResponse.Ints[0]);
			return true;
		});
	}	
	/// <summary>
	/// Same as RequestLogIn with the auth provider appended as the sixth string; the second string
	/// is the empty name slot.
	/// </summary>
	private void RequestLogIn2(string GameCentreID, string provider, ServerDataManager.ServerResponseDel del)
	{
		string[] stringData = new string[] {
			ClientVersion,
			String.Empty,
			ZALVATIAAnalyticsManager.GetDeviceModel(),
			ZALVATIAAnalyticsManager.GetCountry(),
		    GameCentreID,
		    provider,
		};
		int[] intData = new int[]{
		    MetaConstsManager.metaConsts.tweakVersion,
		};
		MetaID[] idData = new MetaID[] {
		    profileSecret,
		};
		
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("LogIn", 
		    new CardMessageMulti(stringData, intData, idData), del, delegate(JsonData dataLine) {
			CardMessageResponseGeneric genResponse = JsonMapper.ToObject<CardMessageResponseGeneric>(dataLine.ToJson());
			sessionID = (MetaID)genResponse.Strs[0];
			analID = (MetaID)genResponse.Strs[1];
			MonoSingletonAuto<ServerDataManager>.Instance.SetMsgNonce(genResponse.Ints[0]);
			return true;
		});
	}	

	/// <summary>
	/// Profile creation without a provider; the device name is sent as the profile name.
	/// </summary>
	private void RequestCreateProfile(string GameCentreID, ServerDataManager.ServerResponseDel del)
	{
		// MetaUTF8String.SendString encodes the device name for sending.
		MetaUTF8String nameString = new MetaUTF8String(SystemInfo.deviceName);
		string[] stringData = new string[]{
			ClientVersion,
			nameString.SendString(),
			ZALVATIAAnalyticsManager.GetDeviceModel(),
			ZALVATIAAnalyticsManager.GetCountry(),
		    GameCentreID,
		};
		int[] intData = new int[]{
		    MetaConstsManager.metaConsts.tweakVersion,
		};
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CreateProfile", 
			                                                     new CardMessageMulti(stringData, intData), del, delegate(JsonData dataLine) {
			// The reply carries profile ID, session ID, secret and analytics ID in Strs[0] to
			// Strs[3] and the nonce in Ints[0].
			CardMessageResponseGeneric genResponse = JsonMapper.ToObject<CardMessageResponseGeneric>(dataLine.ToJson());
			profileID = (MetaID)genResponse.Strs[0];
			sessionID = (MetaID)genResponse.Strs[1];
			profileSecret = (MetaID)genResponse.Strs[2];
			analID = (MetaID)genResponse.Strs[3];
			MonoSingletonAuto<ServerDataManager>.Instance.SetMsgNonce(genResponse.Ints[0]);
            // Saving the new credentials means the next boot finds a valid profile ID and logs in
            // instead of creating another profile.
            MonoSingletonAuto<ServerDataManager>.Instance.SaveUID(profileID, profileSecret);
			return true;
		});	
	}
	

	
	/// <summary>
	/// Provider-aware profile creation used by both login handlers; it parses and saves the reply
	/// like RequestCreateProfile.
	/// </summary>
	private void RequestCreateProfile2(string GameCentreID, string provider, ServerDataManager.ServerResponseDel del)
	{
		MetaUTF8String nameString = new MetaUTF8String(SystemInfo.deviceName);
		string[] stringData = new string[]{
			ClientVersion,
			nameString.SendString(),
			ZALVATIAAnalyticsManager.GetDeviceModel(),
			ZALVATIAAnalyticsManager.GetCountry(),
		    GameCentreID,
		    provider,
		};
		int[] intData = new int[]{
		    MetaConstsManager.metaConsts.tweakVersion,
		};
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CreateProfile", 
        	new CardMessageMulti(stringData, intData), del, delegate(JsonData dataLine) {
			CardMessageResponseGeneric genResponse = JsonMapper.ToObject<CardMessageResponseGeneric>(dataLine.ToJson());
			profileID = (MetaID)genResponse.Strs[0];
			sessionID = (MetaID)genResponse.Strs[1];
			profileSecret = (MetaID)genResponse.Strs[2];
			analID = (MetaID)genResponse.Strs[3];
			MonoSingletonAuto<ServerDataManager>.Instance.SetMsgNonce(genResponse.Ints[0]);
            MonoSingletonAuto<ServerDataManager>.Instance.SaveUID(profileID, profileSecret);
			return true;
		});	
	}	
	
	/// <summary>
	/// Asks the server for the profile permutation of an ID; the reply's Ints[0] replaces
	/// profilePermutation.
	/// </summary>
	public void RequestQueryGameCentre(string GameCentreID, ServerDataManager.ServerResponseDel del)
	{
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("QueryGameCentre", new CardMessageMulti(GameCentreID), del, delegate(JsonData dataLine) {
			CardMessageResponseGeneric genResponse = JsonMapper.ToObject<CardMessageResponseGeneric>(dataLine.ToJson());
			profilePermutation = genResponse.Ints[0];
			return true;
		});
	}
	
	/// <summary>
	/// Same query with the provider string sent after the ID.
	/// </summary>
	public void RequestQueryGameCentre2(string GameCentreID, string provider, ServerDataManager.ServerResponseDel del)
	{
		string[] stringData = new string[]{GameCentreID, provider};
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("QueryGameCentre", new CardMessageMulti(stringData), del, delegate(JsonData dataLine) {
			CardMessageResponseGeneric genResponse = JsonMapper.ToObject<CardMessageResponseGeneric>(dataLine.ToJson());
			profilePermutation = genResponse.Ints[0];
			return true;
		});
	}
	
	/// <summary>
	/// The send time is recorded so the ResponseTime handler can subtract the round trip.
	/// </summary>
	public void RequestServerTime(ServerDataManager.ServerResponseDel del)
	{
		requestTimeStart = DateTime.UtcNow;
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("Time", new CardMessageEmpty(), del, null);
	}
	
	public void RequestProfile(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("Profile", new CardMessageEmpty(), del, null);
	}

	public void RequestProfileRename(string name, ServerDataManager.ServerResponseDel del)
	{
		MetaUTF8String nameString = new MetaUTF8String(name);
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ProfileRename", new CardMessageMulti(nameString.SendString()), del, null);
	}

	public void RequestProfileRegisterFB(string FBID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("RegisterFB", new CardMessageMulti(FBID), del, null);
	}
	
	public void RequestCheckXPReward(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CheckXPReward", new CardMessageEmpty(), del, null);
	}
	
	public void RequestSpendAttribute(int amount, int externalID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("SpendAttribute", new CardMessageMulti(new int[]{amount, externalID}), del, null);
	}
	
	public void RequestGetCards(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("GetCards", new CardMessageEmpty(), del, null);
	}


	/// <summary>
	/// The local profile's weapon is updated at once, before and regardless of the server reply.
	/// </summary>
	public void RequestUseWeapon(MetaID internalID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("UseWeapon", new CardMessageMulti(internalID), del, null);
		profile.WeaponInternalID = internalID;
	}
	/// <summary>
	/// The body ID goes first, followed by the part IDs, in one ID array.
	/// </summary>
	public void RequestUseBodyPart(MetaID internalID, MetaID[] bodyParts, ServerDataManager.ServerResponseDel del) {
	    List<MetaID> ids = new List<MetaID>();
	    ids.Add(internalID);
	    ids.AddRange(bodyParts);
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("UseBodyPart", new CardMessageMulti(ids.ToArray()), del, null);
	}
	public void RequestUseBody(MetaID internalID, ServerDataManager.ServerResponseDel del) {
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("UseBody", new CardMessageMulti(internalID), del, null);
	}
	public void RequestUseCraft(MetaID internalID, MetaID[] craftParts, ServerDataManager.ServerResponseDel del) {
	    List<MetaID> ids = new List<MetaID>();
	    ids.Add(internalID);
	    ids.AddRange(craftParts);
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("UseCraft", new CardMessageMulti(ids.ToArray()), del, null);
	}
	
	public void RequestPeekProfile(MetaID profileID, ServerDataManager.ServerResponseDel del) {
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ProfilePeek", new CardMessageMulti(profileID), del, delegate(JsonData dataLine) {
			profilePeek = JsonMapper.ToObject<MetaProfilePeek>(
		    		(string)dataLine["DataObject"]);
			return true;
		} );
	}
	
	public void RequestGetClientData(ServerDataManager.ServerResponseDel del)
	{
		// Quick-queued request; the reply's string array replaces clientData as a whole.
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("GetClientData2Q", new CardMessageEmpty(), del, delegate(JsonData dataLine) {
			CardMessageResponseGeneric genResponse = JsonMapper.ToObject<CardMessageResponseGeneric>(dataLine.ToJson());
			clientData = genResponse.Strs;
			return true;
		});
	}
	
	public void RequestSetClientData(string[] data, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("SetClientData2Q", new CardMessageMulti(data), del, null);
	}
	
	public void RequestRedeemInvite(string inviteCode, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("RedeemInvite", new CardMessageMulti(inviteCode), del, null); 
	}
	
	public void RequestPurchaseHealth(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PurchaseHealth", new CardMessageEmpty(), del, null);
	}
	public void RequestPurchaseHealthSegment(int tokens, ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PurchaseHealthSegment", new CardMessageMulti(tokens), del, null);
    }
	public void RequestCashForGold(int cash, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CashForGold", new CardMessageMulti(cash), del, null);
	}
	
	/// <summary>
	/// rawRewards is emptied before sending so a ResponseRawRewards in the reply is the only
	/// content afterwards.
	/// </summary>
	public void RequestPurchaseItem(string itemID, ServerDataManager.ServerResponseDel del)
	{
		rawRewards = new List<string>();
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PurchaseItem", new CardMessageMulti(itemID), del, null);
	}
	
	public void RequestPurchasePreValidate(string productId, string currency, string formattedPrice, int quantity, ServerDataManager.ServerResponseDel del)
	{
		string[] strings = new string[] {productId, currency, formattedPrice};
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PurchasePreValidate", new CardMessageMulti(strings, quantity), del, null);
	}
	
	/// <summary>
	/// Sends the receipt in chunks of applePurchaseChunkSize, one request per chunk with a rising
	/// index, each sent only after the previous one succeeds; once nothing is left, the final
	/// validate message goes out with the caller's delegate. A 2500-character receipt with chunk
	/// size 1000 sends 1000, 1000 and 500 characters at indexes 0, 1 and 2, then the final message.
	/// </summary>
	public void RequestPurchaseValidateAppleSegment(string segment, int index, ServerDataManager.ServerResponseDel del)
	{
		int chunkSize = MetaConstsManager.metaConsts.applePurchaseChunkSize;
		
		if (segment.Length > 0)
		{
			// The last chunk is shorter when fewer characters than the chunk size remain.
			int sendSize = Math.Min(chunkSize, segment.Length);
		
			MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PurchaseValidateAppleSegment", new CardMessageMulti(segment.Substring(0, sendSize), index), delegate(bool error)
			{
				// An error on any chunk is passed straight to the caller and stops the chain, so
				// the final message is not sent.
				if (error)
					del(error);
				else
					RequestPurchaseValidateAppleSegment(segment.Substring(sendSize), index+1, del);
			}, null);
		}
		else
		{
			// An empty receipt, or the end of the chunks, sends only the final validate message.
			MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PurchaseValidateApple", new CardMessageEmpty(), del, null);
		}
	}
	
	/// <summary>
	/// Starts the chunked upload at index 0.
	/// </summary>
	public void RequestPurchaseValidateApple(string receipt, ServerDataManager.ServerResponseDel del)
	{
		RequestPurchaseValidateAppleSegment(receipt, 0, del);
	}
	
	public void RequestRetryPurchaseValidateApple(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PurchaseValidateApple", new CardMessageEmpty(), del, null);
	}
	
	public void RequestPurchaseValidateGoogle(string sig, string msg, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PurchaseValidateGoogle", new CardMessageMulti(new string[] {sig, msg}), del, null);
	}


	public void RequestPostBox(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PostBox", new CardMessageEmpty(), del, null);
	}
	
	public void RequestGlobalPost(ServerDataManager.ServerResponseDel del) {
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("GlobalPostBoxQ", new CardMessageEmpty(), del, null);
	}
	
	public void RequestPostBoxNum(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("PostBoxNumQ", new CardMessageEmpty(), del, delegate(JsonData dataLine) {
			CardMessageResponseGeneric genResponse = JsonMapper.ToObject<CardMessageResponseGeneric>(dataLine.ToJson());
			NumPostBox = genResponse.Ints[0];
			return true;
		});
	}
	
	/// <summary>
	/// Local messages are removed only after a successful reply, and before the caller's delegate
	/// runs, because idel is invoked ahead of the appended del.
	/// </summary>
	public void RequestActionPost(MetaID[] internalIDs, ServerDataManager.ServerResponseDel del)
	{
		// The handler captures internalIDs, so each ID in the array is removed; IDs not held
		// locally are skipped.
		ServerDataManager.ServerResponseDel idel = delegate(bool err) {
			if (!err) {
				foreach( MetaID id in internalIDs ) { RemoveMessage(id); }
			}
		};
		idel += del;
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ActionPost", new CardMessageMulti(internalIDs), idel, null);
	}
	
	public void RequestDismissPost(MetaID[] internalIDs, ServerDataManager.ServerResponseDel del)
	{
        ServerDataManager.ServerResponseDel idel = delegate(bool err) {
            if (!err) {
                foreach( MetaID id in internalIDs ) { RemoveMessage(id); }
            }
        };
        idel += del;
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DismissPost", new CardMessageMulti(internalIDs), idel, null);
	}
	
	/// <summary>
	/// On success each read message gets the current estimated server time as its opened date; the
	/// update comes before the caller's delegate.
	/// </summary>
	public void RequestReadPost(MetaID[] internalIDs, ServerDataManager.ServerResponseDel del)
	{
	    ServerDataManager.ServerResponseDel idel = delegate(bool err) {
	        if (!err) {
	            foreach( MetaID id in internalIDs ) { FindMessage(id).OpenedDate = new ServerTime(GetServerTime()); }
	        }
	        };
		idel += del;
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ReadPost", new CardMessageMulti(internalIDs), idel, null);
	}

	public void RequestCartelChatPut(string message, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelChatPut", new CardMessageMulti(new MetaUTF8String(message).SendString()), del, null);
	}
	
	public void RequestCartelChatPutNew(string[] strs, ServerDataManager.ServerResponseDel del)
	{
		List<string> str16s = new List<string>();
		foreach (string str in strs) {
			str16s.Add(new MetaUTF8String(str).SendString());
		}
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelChatPut2", new CardMessageMulti(str16s.ToArray()), del, null);
	}

	public void RequestCartelChatGetN(int numMessages, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelChatGet", new CardMessageMulti(numMessages), del, null);
	}

	public void RequestCartelChatGetAll(int numMessages, ServerDataManager.ServerResponseDel del)
	{
		// Sends the cartel chat cache's hash with the count, and merges the returned changes into
		// cartelChat.
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("CartelChatGetAllQ", new CardMessageMulti(cartelChat.chatHash, numMessages), del, delegate(JsonData dataLine) {
			MetaChatMessageAll msgAll = JsonMapper.ToObject<MetaChatMessageAll>((string)dataLine["DataObject"]);
			cartelChat.DeltaChatMessages(msgAll);
			return true;
		} );
	}

	public void RequestCartelChatGetSince(ServerTime fromTime, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelChatGetFrom", new CardMessageMulti(fromTime.SendString()), del, null);
	}
	
	public void RequestCartelUpdateChat(MetaID[] messageInternalIDs, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelChatGetItems", new CardMessageMulti(messageInternalIDs), del, null);
	}
	
	public void RequestCreateCartel(string name, string motto, int icon, MetaCartel.Accessibility access, int minLevel, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CreateCartel", new CardMessageMulti(new string[] {MetaUTF8String.Encode(name), MetaUTF8String.Encode(motto)}, new int[] {icon, (int)access, minLevel}), del, null);
	}
	public void RequestCreateCartel2(string name, string motto, int icon, MetaCartel.Accessibility access, int minTrophies, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CreateCartel2", new CardMessageMulti(new string[] {MetaUTF8String.Encode(name), MetaUTF8String.Encode(motto)}, new int[] {icon, (int)access, minTrophies}), del, null);
	}

	public void RequestChangeCartelDetails(string motto, int icon, MetaCartel.Accessibility access, int minLevel, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ChangeCartelDetails", new CardMessageMulti(MetaUTF8String.Encode(motto), new int[] {icon, (int)access, minLevel}), del, null);
	}
	
	public void RequestChangeCartelDetails2(string motto, int icon, MetaCartel.Accessibility access, int minTrophies, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ChangeCartelDetails2", new CardMessageMulti(MetaUTF8String.Encode(motto), new int[] {icon, (int)access, minTrophies}), del, null);
	}

	public void RequestFindRandomCartels(int numToReturn, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("RandomCartels", new CardMessageMulti(numToReturn), del, null);
	}
	
	public void RequestSearchCartel(string name, int numToReturn, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelSearch2", new CardMessageMulti(MetaUTF8String.Encode(name), numToReturn), del, null);
	}
	
	public void RequestLeaveCartel(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("LeaveCartel", new CardMessageEmpty(), del, null);
	}

	public void RequestJoinCartel(MetaID internalID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("JoinCartel", new CardMessageMulti(internalID), del, null);
	}

	public void RequestRequestJoinCartel(MetaID internalID, string requestMessage, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelChatRequestJoin", new CardMessageMulti(internalID, MetaUTF8String.Encode(requestMessage)), del, null);
	}
	
	public void RequestCartelData(MetaID internalID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("CartelDataQ", new CardMessageMulti(internalID), del, null);
	}

	public void RequestCartelMembers(MetaID internalID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelMembers", new CardMessageMulti(internalID), del, null);
	}
	
	public void RequestCartelMember(ServerDataManager.ServerResponseDel del) {
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("CartelMemberQ", new CardMessageEmpty(), del, delegate(JsonData dataLine) {
			cartelMember = JsonMapper.ToObject<MetaCartelMember>((string)dataLine["DataObject"]);
			return true;
		});
	}
	public void RequestCartelMemberUpdate(ServerDataManager.ServerResponseDel del) {
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelMemberUpdate", new CardMessageEmpty(), del, delegate(JsonData dataLine) {
			cartelMember = JsonMapper.ToObject<MetaCartelMember>((string)dataLine["DataObject"]);
			return true;
		});
	}
	
	public void RequestChangeCartelMemberRank(MetaID internalID, MetaCartelRank rank, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ChangeCartelMemberRank", new CardMessageMulti(internalID, (int)rank), del, null);
	}
	
	public void RequestCartelInviteMember(MetaID profileID, string inviteMessage, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelInviteMember", new CardMessageMulti(profileID, MetaUTF8String.Encode(inviteMessage)), del, null);
	}
	
	public void RequestActionJoinCartelRequest(MetaID internalID, bool accept, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelActionRequest", new CardMessageMulti(internalID, accept ? 1 : 0), del, null);
	}
	
	/// <summary>
	/// requestCardsMsgID is cleared first so it is non-null only after a successful reply sets it
	/// from Strs[0].
	/// </summary>
	public void RequestCartelCards(string[] requestCards, ServerDataManager.ServerResponseDel del)
	{
		requestCardsMsgID = null;
		
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelRequestCards", new CardMessageMulti(requestCards), del, delegate(JsonData dataLine) {
			CardMessageResponseGeneric genResponse = JsonMapper.ToObject<CardMessageResponseGeneric>(dataLine.ToJson());
			requestCardsMsgID = (MetaID)genResponse.Strs[0];
			return true;
		});
	}
	
	public void RequestFillCardRequest(MetaID internalID, int requestIndex, ServerDataManager.ServerResponseDel del)
	{
		ServerDataManager.ServerResponseDel delegatesToUse = (err) => { if (err) { return; } };
		delegatesToUse += del;
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CartelFillCardRequest", new CardMessageMulti(internalID, requestIndex), delegatesToUse, null);
	}

	/// <summary>
	/// Builds the mission list locally and calls the delegate with no error at once, without any
	/// server traffic.
	/// </summary>
	public void RequestGetAvailableMissions(ServerDataManager.ServerResponseDel del)
	{
		MetaMissionsGlobalManager.BuildData();
		del( false );
	}
	
	/// <summary>
	/// Replaces stageResults with the pending results from the reply.
	/// </summary>
	public void RequestPendingStageResults(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PendingStageResults", new CardMessageEmpty(), del, delegate(JsonData dataLine) {
			string dataString = (string)dataLine["DataObject"];
			stageResults = JsonMapper.ToObject<List<MetaStageResults>>(dataString);
			return true;
		});
	}
	
	/// <summary>
	/// Replaces every entry with a matching UID by the received result; stageResults must already
	/// be set by RequestPendingStageResults, since the loop reads its Count.
	/// </summary>
	public void RequestStageResults (string UID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("StageResults", new CardMessageMulti(UID), del, delegate(JsonData dataLine) {
			string dataString = (string)dataLine["DataObject"];
			MetaStageResults receivedResult = JsonMapper.ToObject<MetaStageResults>(dataString);
			for( int i = 0; i < stageResults.Count; i++ ) { 
				if( stageResults[i].UID == receivedResult.UID ) { stageResults[i] = receivedResult; }
			}
			return true;
		});
	}
	
	/// <summary>
	/// Closes one stage result and adds the cash gained to analMissionCash: cash 500 before and 650
	/// after a successful reply adds 150.
	/// </summary>
	public void RequestCloseStageResults (string UID, ServerDataManager.ServerResponseDel del)
	{
		// Cash is read when the request is queued, so the difference covers everything that
		// changed cash up to the reply.
		int analOldCash = Cash();
		ServerDataManager.ServerResponseDel delegatesToUse = (err) => { if (!err) { analMissionCash += Cash() - analOldCash; } };
		delegatesToUse += del;
		// Only the first result with the UID is removed.
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CloseResults", new CardMessageMulti(UID), delegatesToUse, delegate(JsonData dataLine) {
			for( int i = 0; i < stageResults.Count; i++ ) { 
				if( stageResults[i].UID == UID ) { stageResults.RemoveAt(i); break; }
			}
			return true;
		});
	}
	
	public void RequestStagesData (string UID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("StagesDataQ", new CardMessageMulti(UID), del, delegate(JsonData dataLine) {
			string dataString = (string)dataLine["DataObject"];
			stages = JsonMapper.ToObject<List<MetaStage>>(dataString);
			return true;
		});
	}
	
	/// <summary>
	/// proceedPlayStage is cleared first, so a null value afterwards means the reply set nothing.
	/// </summary>
	public void RequestPlayStage (string UID, int stageIndex, ServerDataManager.ServerResponseDel del)
	{
		proceedPlayStage = null;
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PlayStage", new CardMessageMulti(UID, stageIndex), del, delegate(JsonData dataLine) {
			string dataString = (string)dataLine["DataObject"];
			proceedPlayStage = JsonMapper.ToObject<MetaProceedPlayStage>(dataString);

			return true;
		});
	}
	
	/// <summary>
	/// Snapshots cards before the stage starts so DeltaCards can later report what the stage
	/// changed.
	/// </summary>
	public void RequestPlayStageStart(ServerDataManager.ServerResponseDel del)
	{
		SnapshotCards();
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("PlayStageStartQ", new CardMessageEmpty(), del, null);
	}
	
	public void RequestBoxStatuses (string UID, int stageIndex, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("BoxStatuses", new CardMessageMulti(UID, stageIndex), del, delegate(JsonData dataLine) {
			string dataString = (string)dataLine["DataObject"];
			boxStatuses = JsonMapper.ToObject<List<MetaBoxStatus>>(dataString);
			return true;
		});
	}
	
	/// <summary>
	/// Sends the validation strings and the five outcome ints, and keeps a reduced copy of the
	/// returned stage.
	/// </summary>
	public void RequestEndStage(bool won, int score, int cash, int healthLost, int finishReason, string[] dataValidation, ServerDataManager.ServerResponseDel del)
	{
		int analOldCash = Cash();
		// Cleared first so callers can tell whether the reply arrived.
		lastStageStats = null;
		ServerDataManager.ServerResponseDel delegatesToUse = (err) => { if (!err) { analMissionCash += Cash() - analOldCash; } };
		delegatesToUse += del;
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("EndStage", new CardMessageMulti(dataValidation, new int[] {won ? 1 : 0, score, cash, healthLost, finishReason}), delegatesToUse, delegate(JsonData dataLine) {
			string dataString = (string)dataLine["DataObject"];
			MetaStage completed = JsonMapper.ToObject<MetaStage>(dataString);
			// Only Completed, Played, Score and Won are copied from the reply into a new
			// MetaStage.
			lastStageStats = new MetaStage();
			lastStageStats.Completed = completed.Completed;
			lastStageStats.Played = completed.Played;
			lastStageStats.Score = completed.Score;
			lastStageStats.Won = completed.Won;
			return true;
		});
	}
	
	public void RequestAbilityRandomShuffle(MetaID[] changeIDs, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("AbilityRandomShuffle", new CardMessageMulti(changeIDs), del, null);
	}
	
	/// <summary>
	/// boxContent is cleared first and set to the reply's Strs[0].
	/// </summary>
	public void RequestRequestTakeBox(int boxID, ServerDataManager.ServerResponseDel del)
	{
		boxContent = null;
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("RequestTakeBox", new CardMessageMulti(boxID), del, delegate(JsonData dataLine) {
			CardMessageResponseGeneric genResponse = JsonMapper.ToObject<CardMessageResponseGeneric>(dataLine.ToJson());
			boxContent = genResponse.Strs[0];
			return true;
		});
	}

	public void RequestRegisterDamage(int damageAmount, ServerDataManager.ServerResponseDel del)
	{
	  	MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("RegisterDamage", new CardMessageMulti(damageAmount), del, null);
	}
	public void RequestTotalDamage (string UID, int stageIndex, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("TotalDamageQ", new CardMessageMulti(UID, stageIndex), del, delegate(JsonData dataLine) {
			CardMessageResponseGeneric genResponse = JsonMapper.ToObject<CardMessageResponseGeneric>(dataLine.ToJson());
			totalDamage = genResponse.Ints[0];
			return true;
		});
	}

	public void RequestPlotGetAll(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PlotGetAll", new CardMessageEmpty(), del, null);
	}
	
	public void RequestChestGetAll(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ChestGetAll", new CardMessageEmpty(), del, null);
	}
	
	public void RequestCheckIncomeReward(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("CheckIncomeReward", new CardMessageEmpty(), del, null);
	}
	
	public void RequestChestCollect(int plotID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ChestCollect", new CardMessageMulti((int)plotID), del, null);
	}
	
	public void RequestChestDismiss(int plotID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ChestDismiss", new CardMessageMulti((int)plotID), del, null);
	}
	
	public void RequestPlotUnlockFirst(int plotID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PlotUnlockFirst", new CardMessageMulti((int)plotID), del, null);
	}
	public void RequestPlotUnlockMexico(ServerDataManager.ServerResponseDel del) {
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PlotUnlockMexico", new CardMessageEmpty(), del, null);
	}
	
	public void RequestPlotUnlock(int plotID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PlotUnlock", new CardMessageMulti((int)plotID), del, null);
	}
	
	public void RequestPlotBuild(int plotID, int externalID, bool immediate, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PlotBuild", new CardMessageMulti(new int[]{plotID, externalID, immediate ? 1 : 0}), del, null);
	}
	
	public void RequestPlotUpgrade(int plotID, bool immediate, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PlotUpgrade", new CardMessageMulti(new int[]{plotID, immediate ? 1 : 0}), del, null);
	}
	
	public void RequestPlotCancelBuild(int plotID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PlotCancelBuild", new CardMessageMulti((int)plotID), del, null);
	}
	
	public void RequestPlotSell(int plotID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PlotSell", new CardMessageMulti((int)plotID), del, null);
	}
	
	public void RequestPlotCollect(int plotID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PlotCollect", new CardMessageMulti((int)plotID), del, null);
	}
	public void RequestPlotCollectReward(int plotID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PlotCollectReward", new CardMessageMulti((int)plotID), del, null);
	}
	
	public void RequestPlotFinishBuild(int plotID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PlotFinishBuild", new CardMessageMulti((int)plotID), del, null);
	}
	
	public void RequestPlotSkipBuild(int plotID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PlotSkipBuild", new CardMessageMulti((int)plotID), del, null);
	}

	public void RequestPvPHeartBeat(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPHeartBeat", new CardMessageEmpty(), del, null);
	}
	
	public void RequestPvPUpgrade(MetaID internalID, bool immediate, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPUpgrade", new CardMessageMulti(internalID, immediate ? 1 : 0), del, null);
	}

	public void RequestPvPFinishUpgrade(MetaID internalID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPFinishUpgrade", new CardMessageMulti(internalID), del, null);
	}
	
	public void RequestPvPCancelUpgrade(MetaID internalID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPCancelUpgrade", new CardMessageMulti(internalID), del, null);
	}
	
	public void RequestPvPPlaceDefenders(MetaID internalID, MetaID[] defenders, int[] counts, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPPlaceDefenders", new CardMessageMulti(internalID, defenders, counts), del, null);
	}
	public void RequestPvPPlaceDefenders2(MetaID internalID, MetaID[] defenders, int[] counts, string defenderOrder, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPPlaceDefenders2", new CardMessageMulti(internalID, defenders, counts, defenderOrder), del, null);
	}
	
	public void RequestPvPPurchaseDefender(MetaID internalID, MetaID defInternalID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPPurchaseDefender", new CardMessageMulti(internalID, defInternalID), del, null);
	}
	
	public void RequestPvPDismissBase(int internalID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPDismissBase", new CardMessageMulti(internalID), del, null);
	}
	
	/// <summary>
	/// Uses the same proceedPlayStage field as RequestPlayStage, so the two overwrite each other.
	/// </summary>
	public void RequestPvPAttack(int internalID, ServerDataManager.ServerResponseDel del)
	{
		proceedPlayStage = null;
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPAttack", new CardMessageMulti(internalID), del, delegate(JsonData dataLine) {
			string dataString = (string)dataLine["DataObject"];
			proceedPlayStage = JsonMapper.ToObject<MetaProceedPlayStage>(dataString);
			return true;
		});
	}
	
	/// <summary>
	/// Snapshots cards like RequestPlayStageStart, but sends through AddMessage rather than the
	/// quick queue.
	/// </summary>
	public void RequestPvPAttackStart(ServerDataManager.ServerResponseDel del)
	{
		SnapshotCards();
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPAttackStart", new CardMessageEmpty(), del, null);
	}
	
	public void RequestPvPAttackEnd(bool won, int stageReached, int healthLost, int finishReason, string[] dataValidation, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPAttackEnd", new CardMessageMulti(dataValidation, new int[] {won ? 1 : 0, stageReached, healthLost, finishReason}), del, null);
	}
	
	public void RequestPvPBuyShield(int days, ServerDataManager.ServerResponseDel del) {
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("PvPBuyShield", new CardMessageMulti(days), del, null);
	}
	
	public void RequestGetAnalyticData(ServerDataManager.ServerResponseDel del) {
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("GetAnalyticDataQ", new CardMessageEmpty(), del, delegate(JsonData dataLine) {
			CardMessageResponseGeneric genResponse = JsonMapper.ToObject<CardMessageResponseGeneric>(dataLine.ToJson());
			analyticData = genResponse.Strs;
			return true;
		});
	}
	
	public void RequestSetAnalyticData(string[] data, ServerDataManager.ServerResponseDel del) {
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("SetAnalyticDataQ", new CardMessageMulti(data), del, null);
	}
	
	public void RequestFindChatRoom(ServerDataManager.ServerResponseDel del) {
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ChatFindChatRoom", new CardMessageEmpty(), del, delegate(JsonData dataLine) {
			CardMessageResponseGeneric genResponse = JsonMapper.ToObject<CardMessageResponseGeneric>(dataLine.ToJson());
			chatRoomID = (MetaID)genResponse.Strs[0];
			return true;
		});
	}
	
	public void RequestChatPut(MetaID chatRoom, string message, ServerDataManager.ServerResponseDel del) {
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ChatPut", new CardMessageMulti(chatRoom, new MetaUTF8String(message).SendString()), del, null);
	}
	public void RequestGlobalChatPutNew(MetaID chatRoom, string[] strs, ServerDataManager.ServerResponseDel del)
	{
		List<string> str16s = new List<string>();
		foreach (string str in strs) {
			str16s.Add(new MetaUTF8String(str).SendString());
		}
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ChatPut2", new CardMessageMulti(chatRoom, str16s.ToArray()), del, null);
	}
	
	public void RequestChatGetN(MetaID chatRoom, int numMessages, ServerDataManager.ServerResponseDel del) {
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ChatGetN", new CardMessageMulti(chatRoom, numMessages), del, null);
	}

	public void RequestChatGetSince(MetaID chatRoom, ServerTime fromTime, ServerDataManager.ServerResponseDel del) {
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("ChatGetFrom", new CardMessageMulti(chatRoom, fromTime.SendString()), del, null);
	}

	public void RequestChatGetAll(MetaID chatRoom, int numMessages, ServerDataManager.ServerResponseDel del) {
		// Sends the global chat cache's hash with the count and room ID, and merges the returned
		// changes into globalChat.
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("ChatGetAllQ", new CardMessageMulti(new string[] {globalChat.chatHash}, 
		                                                                                                  new int[] {numMessages}, 
		                                                                                                  new MetaID[] {chatRoom}), del, delegate(JsonData dataLine) {
			MetaChatMessageAll msgAll = JsonMapper.ToObject<MetaChatMessageAll>((string)dataLine["DataObject"]);
			globalChat.DeltaChatMessages(msgAll);
			return true;
		} );
	}
	
	/// <summary>
	/// Each leaderboard request clears its field first, so null means no reply has been parsed yet.
	/// </summary>
	public void RequestPersonalLB(ServerDataManager.ServerResponseDel del) {
		lbPersonal = null;
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("PersonalLBQ", new CardMessageEmpty(), del, delegate(JsonData dataLine) {
			lbPersonal = JsonMapper.ToObject<MetaPersonalLB>((string)dataLine["DataObject"]);
			return true;
		});
	}
	public void RequestPersonalLeague(ServerDataManager.ServerResponseDel del) {
		leaguePersonal = null;
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("PersonalLQ", new CardMessageEmpty(), del, delegate(JsonData dataLine) {
			leaguePersonal = JsonMapper.ToObject<MetaPersonalLeague>((string)dataLine["DataObject"]);
			// The league data is sorted as soon as it is parsed, before the caller's delegate sees
			// it.
			leaguePersonal.Sort();
			return true;
		});
	}
	public void RequestCartelLB(ServerDataManager.ServerResponseDel del) {
		lbCartel = null;
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("PersonalCTQ", new CardMessageEmpty(), del, delegate(JsonData dataLine) {
			lbCartel = JsonMapper.ToObject<MetaCartelLB>((string)dataLine["DataObject"]);
			return true;
		});
	}
	public void RequestCartelLeague(ServerDataManager.ServerResponseDel del) {
		leagueCartel = null;
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("CartelLQ", new CardMessageEmpty(), del, delegate(JsonData dataLine) {
			leagueCartel = JsonMapper.ToObject<MetaCartelLeague>((string)dataLine["DataObject"]);
			leagueCartel.Sort();
			return true;
		});
	}
	public void RequestRankLB(ServerDataManager.ServerResponseDel del) {
		lbRank = null;
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessageQuick("RankLBQ", new CardMessageEmpty(), del, delegate(JsonData dataLine) {
			lbRank = JsonMapper.ToObject<MetaPersonalLB>((string)dataLine["DataObject"]);
			return true;
		});
	}
	
	public void RequestRainReward(int cashTotal, int specialTotal, ServerDataManager.ServerResponseDel del) {
		int[] data = new int[]{cashTotal, specialTotal};
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DailyReward", new CardMessageMulti(data), del, null);
	}


	/// <summary>
	/// Arguments go in this order: title, body, URL or friendly ID, then the extras; the two flags
	/// are sent as ints 1 or 0.
	/// </summary>
	public void DebugRequestAddPost(bool card, string title, string body, string urlOrFriendly, string[] extras, bool autoAction, ServerDataManager.ServerResponseDel del)
	{
		List<string> arguments = new List<string>();
		arguments.Add(title);
		arguments.Add(body);
		arguments.Add(urlOrFriendly);
		arguments.AddRange(extras);
		
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugAddPost", new CardMessageMulti(arguments.ToArray(),new int[] {card ? 1 : 0, autoAction ? 1 : 0}), del, null);
	}
	
	/// <summary>
	/// The single-string form snapshots cards first so DeltaCards can show the granted reward; the
	/// array form does not.
	/// </summary>
	public void DebugRequestAddReward(string rewardString, ServerDataManager.ServerResponseDel del)
	{
		SnapshotCards();
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugAddReward", new CardMessageMulti(rewardString), del, null);
	}
	
	public void DebugRequestTestFunction(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugTestFunction", new CardMessageEmpty(), del, null);
	}
	
	public void DebugRequestAddReward(string[] rewardStrings, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugAddReward", new CardMessageMulti(rewardStrings), del, null);
	}
	
	public void DebugRequestSpendCommodity(int amount, int externalID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugSpendCommodity", new CardMessageMulti(new int[]{amount, externalID}), del, null);
	}
	
	public void DebugRequestDeleteCard(MetaID internalID, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugRemoveCard", new CardMessageMulti(internalID), del, null);
	}
	
	public void DebugRequestRemoveAllCards(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugRemoveAllCards", new CardMessageEmpty(), del, null);
	}
	
	public void DebugRequestRemoveAllMissionStats(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugRemoveAllMissionStats", new CardMessageEmpty(), del, null);
	}
	
	public void DebugRequestTestAbilityRandomInitial(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugTestAbilityRandomInitial", new CardMessageEmpty(), del, null);
	}
	
	public void DebugRequestResetPlots(ServerDataManager.ServerResponseDel del)
	{
		// Local plots are emptied immediately, without waiting for the reply.
		plots = new List<MetaPlot>();
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugNukeItFromOrbit", new CardMessageEmpty(), del, null);
	}
	
	public void DebugRequestMissionCheat(bool cheatOn, ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugMissionCheat", new CardMessageMulti(cheatOn ? 1 : 0), del, null);
	}
	
	public void DebugRequestResetGameCentre(ServerDataManager.ServerResponseDel del)
	{
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugResetGameCentre", new CardMessageEmpty(), del, null);
	}
	
	public void DebugRequestAddBase(ServerDataManager.ServerResponseDel del)
	{	
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugAddBase", new CardMessageEmpty(), del, null);
	}
	
	public void DebugRequestPutAllLBAndLeague(ServerDataManager.ServerResponseDel del) {
		MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("DebugPutAllLBAndLeague", new CardMessageEmpty(), del, null);
	}
	
	#region Access Functions
	
	/// <summary>
	/// Estimated server clock: the last synced server time plus the local time elapsed since the
	/// sync. Before any Time reply both fields are default DateTimes, so the result is just the
	/// elapsed local time from that default.
	/// </summary>
	public DateTime GetServerTime()
	{
        TimeSpan span = DateTime.UtcNow - localTime;
        return serverTime + span;
	}
	
	public string GetName()
	{
		return profile.Name.ToString();
	}

	public MetaID GetUID()
	{
		return profileID;
	}
	public MetaID GetAnalID() {
		return analID;
	}
    
    public string GetFacebookID()
    {
        return profile.FaceBookID;
    }

	public string InviteID()
	{
		return profile.InviteID;
	}
	
	public string AdminID()
	{
		return profile.AdminID;
	}
	
	public bool InviteUsed()
	{
		return profile.InviteUsed;
	}
	
	public bool HasBeatenTheBank()
	{
	    return profile.BeatenTheBank;
	}

	public int IconLeaguePersonal()
	{
		return profile.IconLeaguePersonal;
	}
	
	public ServerTime HaloPersonal()
	{
		return profile.HaloPersonal;
	}
	
	public int RainDay()
	{
		return profile.RainDay;
	}
	
	public ServerTime RainLastTime()
	{
		return profile.RainLastTime;
	}

	/// <summary>
	/// Health regained per hour: (base rate + plot buff) times the recovery remap value / 100 times
	/// the VIP level's health restore / 100.
	/// </summary>
	public float HealthPerHour()
	{
	    float healthFromAttributesPercentage = AttributeRecoveryRemapValue() / 100.0f;
        float healthFromVIPPercentage = MonoSingletonAuto<MetaVIPManager>.Instance.GetVIPLevel(VIPToken()).healthRestore / 100.0f;
		// Example: base 10, plot buff 2, recovery remap 150 and VIP restore 100 give 12 × 1.5 ×
		// 1.0 = 18 per hour.
		return (MetaConstsManager.metaConsts.playerHealthPerHour + PlotBuffHealthRestoreRate()) * healthFromAttributesPercentage * healthFromVIPPercentage;
	}

	/// <summary>
	/// Current health: stored health plus what has regenerated since the last server update, capped
	/// at the remapped health pool.
	/// </summary>
	public float Health()
	{
        float healthPool = AttributeHealthRemapValue();
		// Regeneration is computed on each call from the time since LastHealthUpdate, not stored.
		TimeSpan span = profile.LastHealthUpdate.SpanFromServer();
		float additional = (float)span.TotalHours*HealthPerHour();
		float health = profile.Health + additional;
		// Example: stored 40, 1.5 hours at 18 per hour gives 67, capped to 60 if the pool is 60.
		return Math.Min(health, healthPool);
	}
	
	public MetaID GetWeapon()
	{
		return profile.WeaponInternalID;
	}
	
	public MetaID GetBody()
	{
		return profile.BodyInternalID;
	}
	
	/// <summary>
	/// True only when the server reports no error and the boot has reached Ended, which Update sets
	/// one frame after Complete.
	/// </summary>
	public bool SafeToRequest()
	{
        if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() != ServerDataManager.ServerErrorType.None)
        {
			return false;
		}
        
        if(logInStatus != LogInStatus.Ended)
        {
			return false;
		}
		
		return true;
	}
	
    public List<MetaMessage> GetMessages() { return messages; }
    /// <summary>
    /// Upsert by internal ID: a message with a known ID replaces the stored one in place, otherwise
    /// it is appended.
    /// </summary>
    private void AddMessage(MetaMessage msg)
    {
        for (int i = 0; i < messages.Count; ++i) {
            if (messages[i].InternalID == msg.InternalID) {
                messages[i] = msg;
                return;
            }
        }
        messages.Add(msg);
    }
    /// <summary>
    /// Removes the first message with the ID; an unknown ID changes nothing.
    /// </summary>
    private void RemoveMessage(MetaID uid)
    {
        for (int i = 0; i < messages.Count; ++i) {
            if (messages[i].InternalID == uid) {
                messages.RemoveAt(i);
                return;
            }
        }
    }
    /// <summary>
    /// Linear search; returns null when the ID is not held.
    /// </summary>
    private MetaMessage FindMessage(MetaID uid)
    {
        foreach (MetaMessage msg in messages) {
            if (msg.InternalID == uid) { return msg; }
        }
        return null;
    }
    private MetaChatMessage FindChatMessage(List<MetaChatMessage> msgs, MetaID uid)
    {
        if (msgs == null) { return null; }
        foreach (MetaChatMessage msg in msgs) {
            if (msg.InternalID == uid) { return msg; }
        }
        return null;
    }

	public List<MetaCard> GetCards()
	{
		return cards;
	}
	
	/// <summary>
	/// Merges a card from the server: it replaces the card with the same internal ID or appends it,
	/// keeps the commodity totals in step, records a copy in modifiedCards or newCards, and adds
	/// any cash gain to analTotalCash.
	/// </summary>
	private void AddCard(MetaCard card)
	{
	    // Cash is read before the change so a positive difference afterwards can be counted.
	    int prevCash = Cash();
		for( int i = 0; i < cards.Count; i++ )
		{
			if( cards[i].InternalID == card.InternalID ) 
			{ 
				// The old card's contribution is subtracted before the new one is added, so a
				// commodity card going from 100 to 150 changes the total by 50.
				commodity.Sub(cards[i]);
				cards[i] = card;
				commodity.Add(card);
				// A copy is stored, so later changes to the live card do not change the recorded
				// state.
				modifiedCards.Add(new MetaCard(card));
				
	            // Only gains are counted; a cash loss leaves analTotalCash unchanged.
	            if (Cash() - prevCash > 0) { analTotalCash += (Cash() - prevCash); }
				return;
			}
		}
		
		// if not found then it is new
		cards.Add(card);
		// New cards are recorded in newCards, not modifiedCards, so DeltaCards does not report
		// them.
		newCards.Add(new MetaCard(card));
		commodity.Add(card);
	    if (Cash() - prevCash > 0) { analTotalCash += (Cash() - prevCash); }
	}
	
	/// <summary>
	/// Keeps a copy in deletedCards and subtracts the card's contribution from the commodity totals
	/// before removing it.
	/// </summary>
	private void RemoveCard(MetaID internalID)
	{
		for( int i = 0; i < cards.Count; i++ )
		{
			if( cards[i].InternalID == internalID ) 
			{ 
				deletedCards.Add(new MetaCard(cards[i]));
				commodity.Sub(cards[i]);
				cards.RemoveAt(i);
				return;
			}
		}
	}
	
	/// <summary>
	/// Starts a new change-tracking window: copies every current card into oldCards and empties the
	/// new, deleted, modified and delta lists.
	/// </summary>
	public void SnapshotCards()
	{
		oldCards = new List<MetaCard>();
		foreach( MetaCard card in cards ) { oldCards.Add( new MetaCard(card) ); }
		
		newCards = new List<MetaCard>();
		deletedCards = new List<MetaCard>();
		modifiedCards = new List<MetaCard>();
		deltaCards = new List<MetaCard>();
	}
	
	/// <summary>
	/// Builds value differences for replaced cards of commodity, ability, jigsaw and access kinds,
	/// matched by external ID against the snapshot. A cash card at 100 at snapshot time and 250 now
	/// gives a copy with value 150.
	/// </summary>
	public List<MetaCard> DeltaCards()
	{
		deltaCards = new List<MetaCard>();
		foreach(MetaCard card in modifiedCards)
		{
			// Other card kinds are skipped, as are cards whose external ID was not in the
			// snapshot.
			if( !card.IsCommodityCard() && !card.IsAbilityCard() && !card.IsJigsawCard() && !card.IsAccessCard() ) continue;
			
			// The first snapshot card with the same external ID is used.
			MetaCard find = FindExtIDInList(oldCards, card.ExternalID);
			if( find == null ) continue;
			
			MetaCard copy = new MetaCard(card);
			// A card modified twice since the snapshot appears twice, each time with its own
			// difference from the snapshot value.
			copy.SetValue(card.GetValue() - find.GetValue());
			deltaCards.Add(copy);
		}
		
		return deltaCards;
	}
	
	public MetaCard FindCard(MetaID internalID)
	{
		for( int i = 0; i < cards.Count; i++ )
		{
			if( cards[i].InternalID == internalID ) 
			{ 
				return cards[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Counts cards by external ID; 0 when none match.
	/// </summary>
	public int CountCards(int externalID)
	{
		int count = 0;
		foreach( MetaCard card in cards )
		{	
			if( card.ExternalID == externalID ) 
			{
				count++;
			}	
		}
		return count;
	}

	/// <summary>
	/// First card with the external ID, or null; this int overload is separate from the MetaID
	/// lookup above.
	/// </summary>
	public MetaCard FindCard(int externalID)
	{
		for( int i = 0; i < cards.Count; i++ )
		{
			if( cards[i].ExternalID == externalID ) 
			{ 
				return cards[i];
			}
		}
		
		return null;
	}
	
	public bool GetIsCommodity(string friendlyID)
	{
		CardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(friendlyID);
		
		if(def == null)
		{
			throw new System.ArgumentNullException();
		}
		
		return commodity.ValidExtID(def.externalID);
	}
	
	/// <summary>
	/// Finds the first ability card whose external ID rounds down to the given base, e.g. a card
	/// 10007 matches base 10005.
	/// </summary>
	public MetaCard FindBaseAbilityCard(int externalID)
	{
		for( int i = 0; i < cards.Count; i++ )
		{
			if( !cards[i].IsAbilityCard() ) continue;
			
			// Subtracting the remainder modulo 5 rounds the ID down to a multiple of 5.
			int ba = cards[i].ExternalID - cards[i].ExternalID%5;
			if( ba == externalID ) 
			{ 
				return cards[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Same rounding for a definition: 10003 gives 10000.
	/// </summary>
	private int BaseAbilityCard(CardDefinition def)
	{
		return def.externalID - def.externalID%5;
	}
	
	/// <summary>
	/// Ability definitions are those with external IDs from 10000 to 11999 inclusive.
	/// </summary>
	private bool IsAbilityCard(CardDefinition def)
	{
		if (def.externalID < 10000) { return false; }
		if (def.externalID > 11999) { return false; }
		return true;
	}
	
	/// <summary>
	/// First card in the given list with the external ID, or null.
	/// </summary>
	private MetaCard FindExtIDInList(List<MetaCard> cards, int externalID)
	{
		foreach( MetaCard card in cards )
		{
			if( card.ExternalID == externalID ) 
			{ 
				return card;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Rounds the card's external ID down to a multiple of 100, e.g. 12345 to 12300, and returns
	/// that definition's friendly ID.
	/// </summary>
	private string PvPGetBaseFriendly(MetaCard card)
	{
		return MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(card.ExternalID - card.ExternalID%100);
	}
	
	/// <summary>
	/// True when the meta constants list the defender's base type as free for the stage's base
	/// type.
	/// </summary>
	public bool PvPPossibleFreeSlot(MetaCard stage, MetaCard defender)
	{
	    string stageFriendly = PvPGetBaseFriendly(stage);
	    string defenderFriendly = PvPGetBaseFriendly(defender);
	    
	    // Each entry has the form "stage:defender1,defender2"; for "S:A,B", base stage S allows
	    // defenders A and B.
	    foreach( string vfs in MetaConstsManager.metaConsts.pvpVIPFreeConsumables )
	    {
	        string[] split = vfs.Split(':');
	        if (split[0] == stageFriendly)
	        {
	            string[] defenders = split[1].Split(',');
	            foreach (string t in defenders)
	            {
	                if (t == defenderFriendly)
	                {
	                    return true;
	                }
	            }
	        }
	    }
		
		return false;
	}
	
	/// <summary>
	/// Total free slots used, summed from the F field parsed from the first Data string of each PvP
	/// stage card; cards with no data or an empty first string are skipped.
	/// </summary>
	public int PvPUsedFreeSlots()
	{
	    List<MetaCard> cards = ProfileManager.Instance.GetCards();
	    if (cards == null) { return 0; }
	    
		// This local counter shadows the pvpData field, as the local cards list shadows the cards
		// field.
		int pvpData = 0;

		foreach( MetaCard mc in cards )
		{
			if(!mc.IsPVPStageCard()) continue;
			
			if(mc.Data == null) continue;
			if(mc.Data.Length == 0) continue;

			if(mc.Data[0].Length == 0) continue;
	        
			MetaPvPDataStruct props = JsonMapper.ToObject<MetaPvPDataStruct>(mc.Data[0]);
			
			pvpData += props.F;
		}
		
		return pvpData;
	}
	
	/// <summary>
	/// A defender is free only when the VIP level grants a non-zero limit, the pair is listed, and
	/// fewer slots are used than the limit: limit 3 with 3 used gives false.
	/// </summary>
	public bool PvPDefenderIsFree(MetaCard stage, MetaCard defender)
	{
	    int slotLimit = MonoSingletonAuto<MetaVIPManager>.Instance.GetVIPLevel(VIPToken()).freePvPConsume;
	    if (slotLimit == 0) { return false; }
	    if (!PvPPossibleFreeSlot(stage, defender)) { return false; }
	    int usedSlots = PvPUsedFreeSlots();
	    if (usedSlots >= slotLimit) { return false; }
	    return true;
	}
	
	/// <summary>
	/// Commodity getters: each reads the total for a fixed commodity external ID from the commodity
	/// manager.
	/// </summary>
	public int Gold() { return commodity.Get(18000); }
	public int Cash() { return commodity.Get(18001); }
	public int XP() { return commodity.Get(18002); }
	public int Progression() { return commodity.Get(18009); }
	public int Token() { return commodity.Get(18011); }
	public int VIPToken() { return commodity.Get(18012); }
	public int Trophies() { return commodity.Get(18013); }

	/// <summary>
	/// Attribute point totals, read from commodities 18003 to 18008.
	/// </summary>
	public int AttributeAny() { return commodity.Get(18003); }
	public int AttributeAttack(){ return commodity.Get(18004); }
	public int AttributeArmour() { return commodity.Get(18005); }
	public int AttributeHealth() { return commodity.Get(18006); }
	public int AttributeRecovery() { return commodity.Get(18007); }
	public int AttributeBusiness() { return commodity.Get(18008); }
	
	/// <summary>
	/// Attribute values are base plus points times increment, e.g. base 10, 3 points, increment 2
	/// gives 16.
	/// </summary>
	public int AttributeAttackValue()
	{
		return MetaConstsManager.metaConsts.playerBaseAttack + AttributeAttack() * MetaConstsManager.metaConsts.playerAttackIncrement;
	}
	
	public int AttributeArmourValue()
	{
		return MetaConstsManager.metaConsts.playerBaseArmour + AttributeArmour() * MetaConstsManager.metaConsts.playerArmourIncrement;
	}
	
	public int AttributeHealthValue()
	{
		return MetaConstsManager.metaConsts.playerBaseHealth + AttributeHealth() * MetaConstsManager.metaConsts.playerHealthIncrement;
	}
	
	public int AttributeRecoveryValue()
	{
		return MetaConstsManager.metaConsts.playerBaseRecovery + AttributeRecovery() * MetaConstsManager.metaConsts.playerRecoveryIncrement;
	}
	
	public int AttributeBusinessValue()
	{
		return MetaConstsManager.metaConsts.playerBaseBusiness + AttributeBusiness() * MetaConstsManager.metaConsts.playerBusinessIncrement;
	}
	
	/// <summary>
	/// Per-point increment for an attribute from the meta constants; unmatched values return 0.
	/// </summary>
	public int GetAttributeIncrement(Attribute att)
	{
		switch(att)
		{
			case Attribute.Attack:
				return MetaConstsManager.metaConsts.playerAttackIncrement;
			
			case Attribute.Armour:
				return MetaConstsManager.metaConsts.playerArmourIncrement;
			
			case Attribute.Health:
				return MetaConstsManager.metaConsts.playerHealthIncrement;
			
			case Attribute.Recovery:
				return MetaConstsManager.metaConsts.playerRecoveryIncrement;
			
			case Attribute.Business:
				return MetaConstsManager.metaConsts.playerBusinessIncrement;
		}
		return 0;
	}
	
	/// <summary>
	/// Piecewise-linear remap: finds the segment from[i-1] &lt;= raw &lt; from[i] and interpolates
	/// between to[i-1] and to[i] with integer division. With from {0,10,20}, to {0,50,60}, raw 15
	/// gives 50 + 5×10/10 = 55.
	/// </summary>
	public int AttributeRemapValue(int raw, int[] from, int[] to)
	{
		int result = raw;
		// Only the pairs present in both arrays are used.
		int validCount = Mathf.Min(from.Length, to.Length);
		
		// With fewer than two pairs, or raw outside every segment (including raw equal to the last
		// from value), raw is returned unchanged.
		if (validCount >= 2)
		{
			for (int i = 1; i < validCount; i++)
			{
				if (raw >= from[i-1] && raw < from[i])
				{
					// Integer arithmetic truncates: raw 13 in the segment above gives 50 + 3×10/10
					// = 53, while to values 0 and 5 over from 0 and 10 turn raw 3 into 1.
					result = to[i-1] + (raw - from[i-1]) * (to[i] - to[i-1]) / (from[i] - from[i-1]);
					break;
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// Attack and armour use AttributeRemapValue with their remap tables; health, recovery and
	/// business use MetaConstsManager's own remap functions.
	/// </summary>
	public int AttributeAttackRemapValue()
	{
		return AttributeRemapValue(AttributeAttackValue(),
			MetaConstsManager.metaConsts.playerAttackRemapFrom, 
			MetaConstsManager.metaConsts.playerAttackRemapTo);
	}
	
	public int AttributeArmourRemapValue()
	{
		return AttributeRemapValue(AttributeArmourValue(),
			MetaConstsManager.metaConsts.playerArmourRemapFrom, 
			MetaConstsManager.metaConsts.playerArmourRemapTo);
	}
	
	public int AttributeHealthRemapValue() { return MetaConstsManager.HealthRemap(AttributeHealthValue()); }
	public int AttributeRecoveryRemapValue() { return MetaConstsManager.RecoveryRemap(AttributeRecoveryValue()); }
	public int AttributeBusinessRemapValue() { return MetaConstsManager.BusinessRemap(AttributeBusinessValue()); }

	#region JigsawPieces
	
	/// <summary>
	/// Matches the weapon type exactly; any other string returns 0.
	/// </summary>
	public int GetJigsawPiecesForType(string wepType)
	{
		switch(wepType)
		{
			case "Automatic":
				return AutomaticJigsawPieces();
			case "Pistol":
				return PistolJigsawPieces();
			case "Shotgun":
				return ShotgunJigsawPieces();
			case "Rifle":
				return RifleJigsawPieces();
		}
		return 0;
	}
	public int PistolJigsawPieces() { return commodity.Get(4000); }
	public int ShotgunJigsawPieces() { return commodity.Get(4001); }
	public int RifleJigsawPieces() { return commodity.Get(4002); }
	public int AutomaticJigsawPieces() { return commodity.Get(4003); }
	#endregion JigsawPieces
	
	
	/// <summary>
	/// Friendly-ID lookup into the commodity manager; buff getters read the plot-derived buffs.
	/// </summary>
	public int Commodity(string friendlyID) { return commodity.Get(friendlyID); }
	public float GetBuff(BuffManager.Buffs buffIndex) { return buff.GetBuff(buffIndex); }
	public float PlotBuffHealthRestoreRate() { return buff.GetBuff(BuffManager.Buffs.PlotHealthRestoreRate); }
	public float PlotBuffDiscountWeaponPrice() { return buff.GetBuff(BuffManager.Buffs.PlotDiscountWeaponPrice); }

	#endregion Access Functions

	public List<MetaCartel> GetCartelOverviews() {
	    return cartelOverviews;
	}
	
	/// <summary>
	/// Adds or replaces a plot by ID and applies its building's buff; the buff is added, not
	/// replaced, which is why the full-list handler resets the buffs first.
	/// </summary>
	private void UpdatePlot(MetaPlot plot)
	{
		if( plots == null ) { plots = new List<MetaPlot>(); }
		
		// ExternalID 0 means no building, so no buff.
		if (plot.ExternalID != 0)
		{
			MapPlotBuildings.Info buildingInfo = null;
			// While an upgrade is pending, the buff comes from the entry one ID below, e.g.
			// ExternalID 305 with an upgrade still running uses 304.
			if (plot.TimeTillUpgrade.IsInThePast())
			{
				buildingInfo = MapPlotBuildings.GetFromExternalID(plot.ExternalID);
			}
			else
			{
				// If no info exists for the chosen ID, no buff is applied but the plot is still
				// stored.
				buildingInfo = MapPlotBuildings.GetFromExternalID(plot.ExternalID - 1);	
			}
			if (buildingInfo != null) 
			{
				buff.UpdatePlotBuff(buildingInfo.buffType, buildingInfo.buffValue); 
			}
		}	
		
		// Upsert by plot ID: a known ID is replaced in place, otherwise appended.
		for( int i = 0; i < plots.Count; i++ )
		{
			if( plots[i].ID == plot.ID )
			{
				plots[i] = plot;
				return;
			}	
		}

		plots.Add(plot);
	}
	
	/// <summary>
	/// Total cash storage over all plots with a building, summing each building's storedCash; plots
	/// without info are skipped.
	/// </summary>
	public int CalulateCashCap()
	{
		int retCap = 0;
		foreach( MetaPlot iter in plots )
		{
			if( iter.ExternalID == 0 ) { continue; }
			
			int extID = iter.ExternalID;
			// A plot still building, or whose reward is not taken, counts with the entry one ID
			// below, e.g. 305 counts as 304.
			if (iter.IsBuilding() || !iter.RewardTaken) { extID -= 1; }
			
			MapPlotBuildings.Info info =  MapPlotBuildings.GetFromExternalID(extID);
			if( info == null ) { continue; }
			
			retCap += info.storedCash;
		}	
		
		return retCap;
	}
	
	/// <summary>
	/// Upsert by chest ID; creates the list if it is null.
	/// </summary>
	private void UpdateChest(MetaChest chest)
	{
		if( chests == null ) { chests = new List<MetaChest>(); }
		
		for( int i = 0; i < chests.Count; i++ )
		{
			if( chests[i].ID == chest.ID )
			{
				chests[i] = chest;
				return;
			}	
		}

		chests.Add(chest);
	}
	
	/// <summary>
	/// Removes the first chest with the ID; an unknown ID changes nothing.
	/// </summary>
	private void RemoveChest(int ID)
	{
		for( int i = 0; i < chests.Count; i++ )
		{
			if( chests[i].ID == ID )
			{
				chests.RemoveAt(i);
				return;
			}	
		}
	}

    
	/// <summary>
	/// Empty until login or profile creation sets it; a non-empty value enables the nonce check in
	/// HandleMessages.
	/// </summary>
	private MetaID sessionID = (MetaID)string.Empty;
	private MetaID profileID = (MetaID)string.Empty, profileSecret = (MetaID)string.Empty, analID = (MetaID)string.Empty;
	private Profile profile = new Profile();

    /// <summary>
    /// Created in Start and returned by the DEPRECATED crew accessors.
    /// </summary>
    private CharacterCard DEPRECATEDtempCharCard;
    /// <summary>
    /// Sent as the first string of Connect, LogIn and CreateProfile.
    /// </summary>
    private string ClientVersion = "G_WW10";
    /// <summary>
    /// When true, the Google login flow skips the matching notice dialog; both are reset after a
    /// successful login.
    /// </summary>
    public bool ProfileError4Notified { get; set; }
    public bool ProfileError7Notified { get; set; }

    /// <summary>
    /// Chosen once in Awake by SetLoginHandler; LoginAsync reports Error if it is missing.
    /// </summary>
    private LoginHandler loginHandler;
    /// <summary>
    /// Optional UI replacement for native login dialogs, set by SetDialogHandler.
    /// </summary>
    private ILoginDialogHandler dialogHandler;
    /// <summary>
    /// Only assigns a handler when none exists, so repeated calls keep the first choice and the
    /// notice flags.
    /// </summary>
    private void SetLoginHandler() {
        if (this.loginHandler == null) {
            // Android uses the Google Play flow; every other platform uses the basic
            // stored-credential flow.
            if (Application.platform == RuntimePlatform.Android) {
                this.loginHandler = new LoginHandlerGooglePlay(this);
            } else {
                this.loginHandler = new LoginHandlerBasic(this);
            }
            ProfileError4Notified = false;
            ProfileError7Notified = false;
        }
    }
    /// <summary>
    /// Returns "A" without a handler, the same provider the basic handler uses.
    /// </summary>
    public string GetLoginHandlerAuthProvider() {
        if (this.loginHandler != null) { return this.loginHandler.AuthProvider; }
        return "A";
    }
    /// <summary>
    /// Passing null returns the login handlers to native dialogs.
    /// </summary>
    public void SetDialogHandler(ILoginDialogHandler handler) {
        this.dialogHandler = handler;
    }
    /// <summary>
    /// Runs the login coroutine on this component; the delegate receives the result when Execute
    /// reports it.
    /// </summary>
    private void LoginAsync(LoginHandler.LoginDelegate del) {
        if (this.loginHandler != null) {
            StartCoroutine(this.loginHandler.Login(del));
        } else if (del != null) {
            // With no handler the delegate is called at once with Error; WaitForInit still
            // continues or fails on the server error type, not this result.
            del(LoginHandler.LoginResult.Error);
        }
    }
    
  	/// <summary>
  	/// Returns the single placeholder card created in Start, whatever the slot number.
  	/// </summary>
  	public CharacterCard DEPRECATEDCrewMemberCard(int crewSlot)
    {
        return DEPRECATEDtempCharCard; 
    }
    
    public string DEPRECATEDCrewCharacterAsset(CharacterCard card) {
        return string.Empty;
    }
    public string DEPRECATEDCrewCharacterAsset(int crewSlot)
    {
        return string.Empty; 
    }
    
    public CharacterCard[] DEPRECATEDCharacterCards(){
        return new CharacterCard[1]{this.DEPRECATEDtempCharCard}; 
    }
    
    public string DEPRECATEDClientData()
    {
        return string.Empty; 
    }

	/// <summary>
	/// Sets Stopped, which Update turns into InProgress on the next frame.
	/// </summary>
	public void ForceRestart()
    {
		logInStatus = LogInStatus.Stopped;
	}

    internal void DEPRECATEDRemoveTemporaryWeapon()
    {}

    /// <summary>
    /// Replaces the placeholder character card with a new one; Start calls it.
    /// </summary>
    public void DEPRECATEDCreateStartingCharCard()
    {
        DEPRECATEDtempCharCard = new CharacterCard();
    }
}
