/*
 * Drives a two-page invite menu: a Send page that builds invite messages carrying the player's
 * invite code for social, mail and SMS sharing, and a Redeem page where a player types a friend's
 * code to claim a reward from the server. Awake binds both pages to objects in the mode's scene.
 * Begin populates them and decides from the profile's invite state and the player's level whether
 * the Redeem tab is offered. Each Update works out the visible page from the horizontal scroll
 * viewer position, moves focus between pages, highlights the matching tab, and dismisses the share
 * spinner once the static timeout fields show it has waited too long.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using Facebook.MiniJSON;
using Skybox;
using Fabric;


/// <summary>
/// Menu mode whose pages are held in pageTable keyed by ActiveTab; the enum's integer values also
/// serve as tab button IDs and as horizontal page indices in the scroll viewer.
/// </summary>
public sealed class MenuMode_Invite : MenuMode
{
    public static readonly string modeScene = "MenuScene_Invite";

    /// <summary>
    /// Send is 0 and Redeem is 1. Update casts a scroll page index straight to this enum, so the
    /// values must match the left-to-right order of the pages inside the scroll viewer.
    /// </summary>
    private enum ActiveTab
    {
        Send,
        Redeem,
    }

    /// <summary>
    /// Default page behaviour: Bind stores the owning mode and the page's root object, SetActive
    /// shows or hides that root, and the remaining hooks are empty so subclasses override only what
    /// they need. Bind must run before SetActive, because goParent is only set there.
    /// </summary>
    private class PageBase
    {
        protected MenuMode_Invite parentObject;
        protected GameObject goParent;

        public PageBase() { }

        public virtual void Bind( MenuMode_Invite parentObject, GameObject goParent )
        {
            this.parentObject = parentObject;
            this.goParent = goParent;
        }

        public virtual void AddButtonHandlers() { }
        public virtual void RemoveButtonHandlers() { }

        public virtual void Populate() { }
        public virtual void SetActive( bool active ) { goParent.SetActive( active ); }

        public virtual void OnLoseFocus() { }
        public virtual void Update() { }
        public virtual void CleanUp() { }
        public virtual void Shutdown() { }
    }

    /// <summary>
    /// Page for entering a friend's invite code with the on-screen keyboard and claiming the redeem
    /// reward through ProfileManager; it calls back into the owning mode through parentObject once
    /// the reward dialog closes.
    /// </summary>
    private class PageRedeem : PageBase
    {
        private UISystemText uiSystemTextCode;
        private XUICard rewardCard1 = new XUICard();
        private XUICard rewardCard2 = new XUICard();
        private XUICard rewardCard3 = new XUICard();
        private XUIButton buttonEnterCode = new XUIButton();
        private XUIButton buttonClaim = new XUIButton();

        /// <summary>
        /// Grey is used for the prompt text set by Populate; white replaces it once editing starts
        /// in OnClickEnterCode.
        /// </summary>
        protected Color textColourDefault = new Color32( 96, 96, 96, 255 );
        protected Color textColourInMessage = new Color32( 255, 255, 255, 255 );

        public PageRedeem() { }

        public override void Bind( MenuMode_Invite parentObject, GameObject goParent )
        {
            base.Bind( parentObject, goParent );

            GameObject subObject;

            subObject = Helper.FindInChildren( goParent, "Card Root 1" );
            rewardCard1.Bind( subObject, true );
            rewardCard1.EnabledPreviewOnClick();

            subObject = Helper.FindInChildren( goParent, "Card Root 2" );
            rewardCard2.Bind( subObject, true );
            rewardCard2.EnabledPreviewOnClick();

            subObject = Helper.FindInChildren( goParent, "Card Root 3" );
            rewardCard3.Bind( subObject, true );
            rewardCard3.EnabledPreviewOnClick();

            // The redeem reward string is expanded into a list of card entries, and only the first
            // three are shown. Any card slot past the end of the list is hidden, so two entries
            // show cards 1 and 2 and hide card 3.
            List<string> rewards = MetaGachaManager.ExpandRewards( new string[] { MetaConstsManager.metaConsts.rewardForRedeem } );

            PopulateCard( rewardCard1, rewards, 0 );
            PopulateCard( rewardCard2, rewards, 1 );
            PopulateCard( rewardCard3, rewards, 2 );

            // Both buttons are only bound here; their clicks take effect once AddButtonHandlers
            // installs the handlers during Begin.
            buttonEnterCode.Bind( Helper.FindInChildren<UIButton>( goParent, "Button: Enter Code" ), OnClickEnterCode, XUIButton.StateType.AnimateBorderColours );

            uiSystemTextCode = Helper.FindInChildren<UISystemText>( goParent, "SystemText: Enter Code" );

            buttonClaim.Bind( Helper.FindInChildren<UIButton>( goParent, "Button: Claim" ), OnClickClaim, XUIButton.StateType.AnimateBorderColours );
        }

        public override void AddButtonHandlers()
        {
            base.AddButtonHandlers();
            buttonEnterCode.InstallEventHandlers();
            buttonClaim.InstallEventHandlers();
        }

        public override void RemoveButtonHandlers()
        {
            base.RemoveButtonHandlers();
            buttonEnterCode.RemoveEventHandlers();
            buttonClaim.RemoveEventHandlers();
        }

        public override void Populate()
        {
            base.Populate();

            // Resets the label to the localized prompt in grey. ClaimReward reads its code back
            // from this same label, so if nothing was typed, the prompt text is what gets checked.
            uiSystemTextCode.Text = TextManager.Msg( "INVITE_Redeem_Code_Prompt" );
            uiSystemTextCode.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
            uiSystemTextCode.FontColour = textColourDefault;
        }

        /// <summary>
        /// Shows the card for list[index] when the list has that entry and hides it otherwise, so a
        /// short or empty list never indexes out of range.
        /// </summary>
        private void PopulateCard( XUICard card, List<string> list, int index )
        {
            if ( index < list.Count )
            {
                card.Populate( list[ index ] );
                card.SetActive( true );
            }
            else
            {
                card.SetActive( false );
            }
        }

        public override void OnLoseFocus()
        {
            base.OnLoseFocus();

            // Closes any open keyboard session without committing (false) when the view scrolls
            // away from this page.
            OSKHelper.Instance.Finish( false );
        }

        public override void Update()
        {
            base.Update();
        }

        public override void CleanUp()
        {
            base.CleanUp();
            // Same non-committing keyboard close as OnLoseFocus, run when the mode ends.
            OSKHelper.Instance.Finish( false );
        }

        /// <summary>
        /// Restores both buttons and releases the three reward cards bound in Bind.
        /// </summary>
        public override void Shutdown()
        {
            base.Shutdown();
            buttonClaim.RestoreToOriginal();
            buttonEnterCode.RestoreToOriginal();

            rewardCard1.CleanUp();
            rewardCard2.CleanUp();
            rewardCard3.CleanUp();
        }

        private void OnClickEnterCode( UIControl uiControl )
        {
            // Bail if we're already waiting
            if ( OSKHelper.Instance.GetIsActive() )
            {
                return;
            }

            // Clear our text
            uiSystemTextCode.Text = string.Empty;
            // Editing starts with an empty, left-aligned white label, which OnOSKDisplayText then
            // updates as the player types.
            uiSystemTextCode.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
            uiSystemTextCode.FontColour = textColourInMessage;

            // Four delegates route keyboard events into this page. Display updates the label and
            // finalise triggers ClaimReward. Rejection and cancellation both go to OnOSKReject,
            // which leaves the label as it was last shown.
            OSKHelper.OSKDelegate displayHandler = ( displayText ) =>
                {
                    OnOSKDisplayText( displayText );
                };

            OSKHelper.OSKDelegate finaliseHandler = ( finalText ) =>
                {
                    OnOSKFinalise( finalText );
                };

            OSKHelper.OSKDelegate rejectedHandler = ( finalText ) =>
                {
                    OnOSKReject( finalText );
                };

            OSKHelper.OSKDelegate cancelledHandler = ( finalText ) =>
                {
                    OnOSKReject( finalText );
                };

            // The minimum and maximum length are both inviteCodeLength, so the keyboard is asked
            // for exactly one code length; ClaimReward checks that same length before sending.
            OSKHelper.Instance.BeginEdit
            (
                string.Empty, // defaultText
                false, // multiLine
                false, // password
                MetaConstsManager.metaConsts.inviteCodeLength, // minLength
                MetaConstsManager.metaConsts.inviteCodeLength, // maxLength
                displayHandler, // displayTextDelegate
                finaliseHandler, // finalTextDelegate
                rejectedHandler, // rejectedTextDelegate
                cancelledHandler // cancelledTextDelegate
            );
        }

        private void OnOSKDisplayText( string displayText )
        {
            // Mirrors the keyboard's current text into the label on every change.
            uiSystemTextCode.Text = displayText;


            // When the rendered text is wider than the parent's rectangle, it is right-aligned so
            // the end of the text, where new characters appear, stays visible. Narrower text goes
            // back to left alignment.
            if ( uiSystemTextCode.RenderSize.width > uiSystemTextCode.Parent.FinalRect.width )
            {
                uiSystemTextCode.HorizontalAlignment = UIElement.HorizontalAlignmentType.Right;
            }
            else
            {
                uiSystemTextCode.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
            }
        }

        /// <summary>
        /// finalText is not used here; ClaimReward reads the code from the label instead.
        /// </summary>
        private void OnOSKFinalise( string finalText )
        {
            // Attempt to redeem automatically
            ClaimReward();
        }

        private void OnOSKReject( string finalText )
        {
            // Nothing
        }

        /// <summary>
        /// While the keyboard is open, the claim goes through Finish(true), the committing form of
        /// the call that focus loss and cleanup make with false. With the keyboard closed, the
        /// claim runs at once.
        /// </summary>
        private void OnClickClaim( UIControl uiControl )
        {
            if ( OSKHelper.Instance.GetIsActive() )
            {
                OSKHelper.Instance.Finish( true );
            }
            else
            {
                ClaimReward();
            }
        }

        /// <summary>
        /// Validates the code locally, then asks the server to redeem it. Two local checks show the
        /// same "not accepted" dialog and return without contacting the server. The first rejects a
        /// length other than inviteCodeLength, for example 7 characters against a length of 8. The
        /// second rejects a code that, once upper-cased, equals the player's own invite ID. Only
        /// that comparison uses the upper-cased text; the request sends the label text as it
        /// stands.
        /// </summary>
        private void ClaimReward()
        {
            // Sanitize client-side
            string inviteID = uiSystemTextCode.Text;

            if ( ( inviteID.Length != MetaConstsManager.metaConsts.inviteCodeLength ) )
            {
                ModalDialog modalDialog = ModalDialog.FindDialogObject( "UIRoot:Dialog" );
                // The dialog appears only if it is found and its camera can be set to the current
                // primary menu scene; otherwise the check still returns, with no message shown.
                if ( modalDialog != null && modalDialog.SetDialogCamera( MenuController.CurrentPrimaryMenuScene() ) )
                {
                    // Action and close handlers are cleared so that a handler set earlier by
                    // another use of this dialog object does not fire here.
                    modalDialog.SetActionHandler( null );
                    modalDialog.SetCloseHandler( null );
                    modalDialog.InvokeDialogForText
                    (
                        TextManager.Msg( "INVITE_Redeem_NotAccepted_Title" ),
                        TextManager.Msg( "INVITE_Redeem_NotAccepted_Message" ),
                        TextManager.Msg( "INVITE_Redeem_NotAccepted_ButtonText" )
                    );
                }

                return;
            }

            // Make sure it isn't the player's own code
            if ( inviteID.ToUpper() == ProfileManager.Instance.InviteID() )
            {
                ModalDialog modalDialog = ModalDialog.FindDialogObject( "UIRoot:Dialog" );
                if ( modalDialog != null && modalDialog.SetDialogCamera( MenuController.CurrentPrimaryMenuScene() ) )
                {
                    modalDialog.SetActionHandler( null );
                    modalDialog.SetCloseHandler( null );
                    modalDialog.InvokeDialogForText
                    (
                        TextManager.Msg( "INVITE_Redeem_NotAccepted_Title" ),
                        TextManager.Msg( "INVITE_Redeem_NotAccepted_Message" ),
                        TextManager.Msg( "INVITE_Redeem_NotAccepted_ButtonText" )
                    );
                }

                return;
            }

            // The spinner is shown for the request, and every branch of the callback below
            // dismisses it.
            UIHelper.ShowServerWaitDialog( -1 );

            // The card snapshot and the RewardCardHelper are both set up before the request is
            // sent. GatherRewards is only called after the server reports success and the profile
            // shows the invite as used, and its list feeds both the analytics and the reward
            // dialog.
            ProfileManager.Instance.SnapshotCards();

            RewardCardHelper rewardCardHelper = new RewardCardHelper();

            ProfileManager.Instance.RequestRedeemInvite
            (
                inviteID,

                delegate( bool errorOccurred )
                {
                    // There are three outcomes. A request error dismisses the spinner and hands
                    // off to ServerErrorHandler. Success with InviteUsed true opens the reward
                    // dialog. Success with InviteUsed still false shows the same "not accepted"
                    // dialog as the local checks.
                    if ( !errorOccurred )
                    {
                        if ( ProfileManager.Instance.InviteUsed() )
                        {
                            List<MetaCard> metaCardList = rewardCardHelper.GatherRewards();

                            AnalyticsDataManager.Instance.InvitesAccepted( string.Empty, inviteID, string.Empty );
                            MenuMode_Helpers.RecordAnalyticsForCardReward( metaCardList, "inbox_redeemgift", string.Empty );

                            // The spinner is dismissed after analytics are recorded and before the
                            // reward dialog opens.
                            UIHelper.DismissServerWaitDialog();

                            ModalCardRewardDialog modalCardRewardDialog = ModalCardRewardDialog.FindDialogObject( "UIRoot:CardRewardDialog" );
                            if ( modalCardRewardDialog != null && modalCardRewardDialog.SetDialogCamera( MenuController.CurrentPrimaryMenuScene() ) )
                            {
                                modalCardRewardDialog.InvokeDialog_Generic
                                (
                                    metaCardList,

                                    delegate()
                                    {
                                        // After the player closes the reward dialog, the owning
                                        // mode hides the Redeem page and returns to Send.
                                        parentObject.OnRewardClaimed();
                                    }
                                );
                            }
                        }
                        else
                        {
                            UIHelper.DismissServerWaitDialog();

                            ModalDialog modalDialog = ModalDialog.FindDialogObject( "UIRoot:Dialog" );
                            if ( modalDialog != null && modalDialog.SetDialogCamera( MenuController.CurrentPrimaryMenuScene() ) )
                            {
                                modalDialog.SetActionHandler( null );
                                modalDialog.SetCloseHandler( null );
                                modalDialog.InvokeDialogForText
                                (
                                    TextManager.Msg( "INVITE_Redeem_NotAccepted_Title" ),
                                    TextManager.Msg( "INVITE_Redeem_NotAccepted_Message" ),
                                    TextManager.Msg( "INVITE_Redeem_NotAccepted_ButtonText" )
                                );
                            }
                        }
                    }
                    else
                    {
                        UIHelper.DismissServerWaitDialog();
                        ServerErrorHandler.ProcessServerError();
                    }
                }
            );
        }
    }

    /// <summary>
    /// Page offering four ways to send an invite message that contains the player's name and invite
    /// code; which buttons are enabled comes from a bitmask in the meta constants.
    /// </summary>
    private class PageSend : PageBase
    {
        private UIGrid uiGridRewardsSection;
        private UIGrid uiGridRewardsSectionParent;
        private UITextBlock uiTextBlockPrompt;

        private XUICard rewardCard1 = new XUICard();
        private XUICard rewardCard2 = new XUICard();
        private XUICard rewardCard3 = new XUICard();
        private XUIButton buttonFacebook = new XUIButton();
        private XUIButton buttonMail = new XUIButton();
        private XUIButton buttonSMS = new XUIButton();
        private XUIButton buttonTwitter = new XUIButton();

        public PageSend() { }

        public override void Bind( MenuMode_Invite parentObject, GameObject goParent )
        {
            base.Bind( parentObject, goParent );

            GameObject subObject;

            uiGridRewardsSection = Helper.FindInChildren<UIGrid>( goParent, "Grid: Rewards Section" );
            uiGridRewardsSectionParent = Helper.FindInChildren<UIGrid>( goParent, "Grid: Rewards Section Parent" );
            uiTextBlockPrompt = Helper.FindInChildren<UITextBlock>( goParent, "TextBlock: Prompt" );       

            subObject = Helper.FindInChildren( goParent, "Card Root 1" );
            rewardCard1.Bind( subObject, true );
            rewardCard1.EnabledPreviewOnClick();

            subObject = Helper.FindInChildren( goParent, "Card Root 2" );
            rewardCard2.Bind( subObject, true );
            rewardCard2.EnabledPreviewOnClick();

            subObject = Helper.FindInChildren( goParent, "Card Root 3" );
            rewardCard3.Bind( subObject, true );
            rewardCard3.EnabledPreviewOnClick();

            // As on the Redeem page, the invite reward list fills up to three cards and hides any
            // slot beyond the list's length.
            List<string> rewards = MetaGachaManager.ExpandRewards( new string[] { MetaConstsManager.metaConsts.rewardForInvite } );

            PopulateCard( rewardCard1, rewards, 0 );
            PopulateCard( rewardCard2, rewards, 1 );
            PopulateCard( rewardCard3, rewards, 2 );

            buttonFacebook.Bind( Helper.FindInChildren<UIButton>( goParent, "Button: Facebook" ), OnClickFacebook, XUIButton.StateType.AnimateImageBrightness );
            buttonMail.Bind( Helper.FindInChildren<UIButton>( goParent, "Button: Mail" ), OnClickMail, XUIButton.StateType.AnimateImageBrightness );
            buttonSMS.Bind( Helper.FindInChildren<UIButton>( goParent, "Button: SMS" ), OnClickSMS, XUIButton.StateType.AnimateImageBrightness );
            buttonTwitter.Bind( Helper.FindInChildren<UIButton>( goParent, "Button: Twitter" ), OnClickTwitter, XUIButton.StateType.AnimateImageBrightness );

            // Each button maps to one bit of inviteEnabledSocialPlatformsMask: bit 0 is Facebook,
            // bit 1 Mail, bit 2 SMS and bit 3 Twitter. For example, a mask of 5 (binary 0101)
            // enables Facebook and SMS and disables Mail and Twitter.
            buttonFacebook.EnableButton( ( MetaConstsManager.metaConsts.inviteEnabledSocialPlatformsMask & ( 0x1 << 0 ) ) != 0 );
            buttonMail.EnableButton( ( MetaConstsManager.metaConsts.inviteEnabledSocialPlatformsMask & ( 0x1 << 1 ) ) != 0 );
            buttonSMS.EnableButton( ( MetaConstsManager.metaConsts.inviteEnabledSocialPlatformsMask & ( 0x1 << 2 ) ) != 0 );
            buttonTwitter.EnableButton( ( MetaConstsManager.metaConsts.inviteEnabledSocialPlatformsMask & ( 0x1 << 3 ) ) != 0 );
        }

        /// <summary>
        /// Installs click handlers for all four share buttons; End removes them again through
        /// RemoveButtonHandlers.
        /// </summary>
        public override void AddButtonHandlers()
        {
            base.AddButtonHandlers();
            buttonFacebook.InstallEventHandlers();
            buttonMail.InstallEventHandlers();
            buttonSMS.InstallEventHandlers();
            buttonTwitter.InstallEventHandlers();
        }

        public override void RemoveButtonHandlers()
        {
            base.RemoveButtonHandlers();
            buttonFacebook.RemoveEventHandlers();
            buttonMail.RemoveEventHandlers();
            buttonSMS.RemoveEventHandlers();
            buttonTwitter.RemoveEventHandlers();
        }

        public override void Populate()
        {
            base.Populate();

            // Every <LEVEL> token in the prompt is replaced with inviteRewardAtLevel as text, so a
            // value of 10 is inserted as "10".
            uiTextBlockPrompt.Text = TextManager.Msg( "INVITE_Send_Desc_Android" ).Replace( "<LEVEL>", MetaConstsManager.metaConsts.inviteRewardAtLevel.ToString() );
        }

        private void PopulateCard( XUICard card, List<string> list, int index )
        {
            if ( index < list.Count )
            {
                card.Populate( list[ index ] );
                card.SetActive( true );
            }
            else
            {
                card.SetActive( false );
            }
        }

        public override void Update()
        {
            base.Update();
        }

        public override void CleanUp()
        {
            base.CleanUp();
        }

        /// <summary>
        /// Restores the four share buttons and releases the three reward cards; CleanUp has nothing
        /// page-specific to do on this page.
        /// </summary>
        public override void Shutdown()
        {
            base.Shutdown();

            buttonFacebook.RestoreToOriginal();
            buttonMail.RestoreToOriginal();
            buttonSMS.RestoreToOriginal();
            buttonTwitter.RestoreToOriginal();

            rewardCard1.CleanUp();
            rewardCard2.CleanUp();
            rewardCard3.CleanUp();
        }

        /// <summary>
        /// Replaces every &lt;USERNAME&gt; token with the profile name and every &lt;CODE&gt; token
        /// with the player's invite ID, rewriting the caller's string through the ref parameter.
        /// </summary>
        private void FormatMessageText( ref string messageText )
        {
            // Playername
            messageText = messageText.Replace( "<USERNAME>", ProfileManager.Instance.GetName() );
            // Code
            messageText = messageText.Replace( "<CODE>", ProfileManager.Instance.InviteID() );
        }

        /// <summary>
        /// Facebook share: checks that the app is installed, builds the message and link, then
        /// starts the spinner and the static timeout before posting. The callback stops the
        /// timeout, dismisses the spinner and reports the outcome in a dialog.
        /// </summary>
        private void OnClickFacebook( UIControl uiControl )
        {
            // Check if available
            if ( !ZALVATIAFacebookManager.IsFacebookAppInstalled() )
            {
                string title = TextManager.Msg( "INVITE_Send_Facebook_NotAvailable_Title" );
                string message = TextManager.Msg( "INVITE_Send_Facebook_NotAvailable_Desc" );

                // The native box's callback is empty, so closing it simply leaves the player on
                // the page.
                NativeDialog.MessageBox1( "noFacebookApp", title, message, NativeDialog.IconType.Alert, "OK", ( id ) => { } );
                return;
            }

            // Get Text
            string messageText = TextManager.Msg( "INVITE_Send_Facebook_Message_Android" );

            // Get link
            string linkText = MetaConstsManager.metaConsts.inviteAppLink_Android;

            // Format
            FormatMessageText( ref messageText );

            // Show spinner
            UIHelper.ShowServerWaitDialog( -1 );

            // The invite is logged to analytics when the post starts, before any result is known.
            AnalyticsDataManager.Instance.PlayerInvitesFriend( "facebook", ProfileManager.Instance.InviteID() );

            // With these set, Update dismisses the spinner once realtimeSinceStartup is more than
            // inviteMediaWaitTimeout past the start time, even if the post callback has not
            // arrived.
            MenuMode_Invite.dismissInviteSpinnerOnTimeout = true;
            MenuMode_Invite.dismissInviteSpinnerStartTime = Time.realtimeSinceStartup;

            ZALVATIAFacebookManager.PostMessage( messageText, linkText,
                ( FBResult result ) =>
                {
                    // Cancel timeout
                    MenuMode_Invite.dismissInviteSpinnerOnTimeout = false;

                    UIHelper.DismissServerWaitDialog();

                    ModalDialog modalDialog = ModalDialog.FindDialogObject( "UIRoot:Dialog" );
                    if ( modalDialog != null && modalDialog.SetDialogCamera( MenuController.CurrentPrimaryMenuScene() ) )
                    {
                        // Clear the handlers (incase they were set)
                        modalDialog.SetActionHandler( null );
                        modalDialog.SetCloseHandler( null );

                        // The outcome depends only on result.Error: null selects the success
                        // dialog, and anything else selects the failure dialog.
                        bool postSucceeded = false;

                        // Parse the result text
                        if ( result.Error == null )
                        {
                            // Not cancelled, so success?
                            postSucceeded = true;

                            var jsonData = Json.Deserialize( result.Text ) as Dictionary<string, object>;
                            object resultData = 0;
                            if ( jsonData.TryGetValue( "cancelled", out resultData ) )
                            {
                            }
                        }
                        else
                        {
                            postSucceeded = false;
                        }

                        if ( postSucceeded )
                        {
                            modalDialog.InvokeDialogForText
                            (
                                TextManager.Msg( "INVITE_Send_Facebook_PostSuccess_Title" ),
                                TextManager.Msg( "INVITE_Send_Facebook_PostSuccess_Desc" ),
                                TextManager.Msg( "INVITE_Send_Facebook_PostSuccess_ButtonText" )
                            );
                        }
                        else
                        {
                            modalDialog.InvokeDialogForText
                            (
                                TextManager.Msg( "INVITE_Send_Facebook_PostFailure_Title" ),
                                TextManager.Msg( "INVITE_Send_Facebook_PostFailure_Desc" ),
                                TextManager.Msg( "INVITE_Send_Facebook_PostFailure_ButtonText" )
                            );
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Mail share: if mail is unavailable, a native notice is shown; otherwise the formatted
        /// message opens in the system composer. Unlike Facebook and Twitter, this path sets no
        /// spinner or timeout.
        /// </summary>
        private void OnClickMail( UIControl uiControl )
        {
            // Check if available
            if ( !ZALVATIAEmailManager.IsEmailAvailable() )
            {
                string title = TextManager.Msg( "INVITE_Send_Mail_NotAvailable_Title" );
                string notAvailableMessage = TextManager.Msg( "INVITE_Send_Mail_NotAvailable_Desc" );

                NativeDialog.MessageBox1( "noEmail", title, notAvailableMessage, NativeDialog.IconType.Alert, "OK", ( id ) => { } );
                return;
            }

            // Get Text
            string subject = TextManager.Msg( "INVITE_Send_Mail_Title" );
            string message = TextManager.Msg( "INVITE_Send_Mail_Message_Android" );

            // Format
            FormatMessageText( ref message );

            // Analytics is recorded before the composer opens; nothing here learns whether a mail
            // is actually sent.
            AnalyticsDataManager.Instance.PlayerInvitesFriend( "email", ProfileManager.Instance.InviteID() );

            // Show Email
            ZALVATIAEmailManager.ShowComposer( subject, message );
        }

        /// <summary>
        /// SMS share follows the Mail path: an availability check, then the formatted message,
        /// analytics and the composer, with no spinner.
        /// </summary>
        private void OnClickSMS( UIControl uiControl )
        {
            // Check if available
            if ( !EPSSMSManager.IsSMSAvailable() )
            {
                string title = TextManager.Msg( "INVITE_Send_SMS_NotAvailable_Title" );
                string notAvailableMessage = TextManager.Msg( "INVITE_Send_SMS_NotAvailable_Desc" );

                NativeDialog.MessageBox1( "noSMS", title, notAvailableMessage, NativeDialog.IconType.Alert, "OK", ( id ) => { } );
                return;
            }

            // Get Text
            string message = TextManager.Msg( "INVITE_Send_SMS_Message_Android" );

            // Format
            FormatMessageText( ref message );

            AnalyticsDataManager.Instance.PlayerInvitesFriend( "sms", ProfileManager.Instance.InviteID() );

            // Show SMS
            EPSSMSManager.ShowComposer( message );
        }

        /// <summary>
        /// Twitter share: with no network, it raises a NetworkError through the server error
        /// handler and stops. Otherwise it formats the message, shows the spinner, logs analytics
        /// and posts.
        /// </summary>
        private void OnClickTwitter( UIControl uiControl )
        {
            if ( Application.internetReachability == NetworkReachability.NotReachable )
            {
                MonoSingletonAuto<ServerDataManager>.Instance.SetServerError( ServerDataManager.ServerErrorType.NetworkError, "Network Error" );
                ServerErrorHandler.ProcessServerError( ( id ) => { } );

                return;
            }

            // Get Text
            string messageText = TextManager.Msg( "INVITE_Send_Twitter_Message_Android" );

            // Format
            FormatMessageText( ref messageText );

            // Show spinner
            UIHelper.ShowServerWaitDialog( -1 );

            AnalyticsDataManager.Instance.PlayerInvitesFriend( "twitter", ProfileManager.Instance.InviteID() );

            MenuMode_Invite.dismissInviteSpinnerOnTimeout = true;
            MenuMode_Invite.dismissInviteSpinnerStartTime = Time.realtimeSinceStartup;

            // No callback is passed here; the timeout fields set just above let Update dismiss the
            // spinner after inviteMediaWaitTimeout seconds.
            ZALVATIATwitterManager.PostMessage( messageText, null );
        }
    }

    private UIGrid uiGridTabBar;
    private UIScrollViewer uiScrollViewer;
    /// <summary>
    /// Tab bar whose button IDs are the ActiveTab values; OnClickTab turns a clicked ID into a
    /// scroll target.
    /// </summary>
    private XUITabBar uiTabBar = new XUITabBar();

    /// <summary>
    /// activeTab and activePage track the page currently in view. Populate and OnRewardClaimed
    /// reset activePage to null so that the next Update assigns it again.
    /// </summary>
    private ActiveTab activeTab;
    private PageBase activePage;
    private PageRedeem pageRedeem = new PageRedeem();
    private PageSend pageSend = new PageSend();

    /// <summary>
    /// Filled in Awake with both pages; its Count of 2 bounds the page indices that Update derives
    /// from scroll positions.
    /// </summary>
    private Dictionary<ActiveTab, PageBase> pageTable = new Dictionary<ActiveTab, PageBase>();

    /// <summary>
    /// The mode uses a single scene, modeScene.
    /// </summary>
    protected override string[] DoEnumerateScenes()
    {
        return new string[]
        {
            modeScene,
        };
    }

    //Indicates that the invite spinner should be dismissed if the timeout expires (FB or Twitter)
    public static bool dismissInviteSpinnerOnTimeout = false;
    /// <summary>
    /// These fields are static, so the pages' share handlers and the mode's Update see the same
    /// flag and start time. Begin resets them to false and zero on each entry.
    /// </summary>
    public static float dismissInviteSpinnerStartTime = 0.0f;

    /// <summary>
    /// Finds scene objects once, registers the two tab buttons with IDs equal to their ActiveTab
    /// values, then binds each page to its grid and records it in pageTable. A new page needs all
    /// three steps here, because Update finds pages only through pageTable.
    /// </summary>
    public override void Awake( MenuController menuController )
    {
        base.Awake( menuController );

        GameObject goScene = MenuController.GetSceneRootNode( modeScene );

        uiScrollViewer = Helper.FindInChildren<UIScrollViewer>( goScene, "ScrollViewer: Tab Content" );
        uiGridTabBar = Helper.FindInChildren<UIGrid>( goScene, "Grid: Tabs" );
        uiTabBar.SetEventHandler( OnClickTab );
        uiTabBar.AddTabButton( Helper.FindInChildren<UIButton>( goScene, "Button: Send" ), ( int )ActiveTab.Send );
        uiTabBar.AddTabButton( Helper.FindInChildren<UIButton>( goScene, "Button: Redeem" ), ( int )ActiveTab.Redeem );

        pageRedeem.Bind( this, Helper.FindInChildren( goScene, "Grid: Redeem" ) );
        pageSend.Bind( this, Helper.FindInChildren( goScene, "Grid: Send" ) );

        pageTable.Add( ActiveTab.Redeem, pageRedeem );
        pageTable.Add( ActiveTab.Send, pageSend );
    }

    /// <summary>
    /// On entry, listeners are registered first, then the scene is set up (cameras, then Populate),
    /// then button handlers are added. The static spinner timeout is then cleared so a flag left
    /// set from an earlier visit does not carry over.
    /// </summary>
    public override void Begin( MenuController menuController, int prevMode )
    {
        base.Begin( menuController, prevMode );

        RegisterEventListeners();
        InitMenuScene( menuController );
        AddButtonHandlers();

        MenuMode_Invite.dismissInviteSpinnerOnTimeout = false;
        MenuMode_Invite.dismissInviteSpinnerStartTime = 0.0f;

        ModalTopStripDialog.ShowBackButton();

        MenuController.EnableSkyboxCamera( true );

        MenuController.ForceUIRootUpdate( modeScene );
        uiScrollViewer.InvalidateRecursive( UIElement.InvalidateFlags.Layout, false );
        // Update the layout after the invalidate our tabs will not be in the right place
        MenuController.ForceUIRootUpdate( modeScene );
    }

    /// <summary>
    /// Each frame, this highlights the tab for the scroll target, switches the active page to the
    /// one under the current scroll position, then applies the spinner timeout.
    /// </summary>
    public override void Update( MenuController menuController )
    {
        base.Update( menuController );

        // update tab
        if ( uiScrollViewer != null )
        {
            // The target x divided by the viewer width, rounded and clamped to 0..Count-1, gives
            // the tab to highlight. For example, a target x of 700 with a width of 500 gives 1.4,
            // which rounds to 1 (Redeem); an x of 1200 gives 2.4, which rounds to 2 and clamps to
            // 1.
            int viewTargetPage = Mathf.RoundToInt( uiScrollViewer.GetTargetPosition().x / uiScrollViewer.RenderSize.width );
            viewTargetPage = Mathf.Clamp( viewTargetPage, 0, pageTable.Count - 1 );
            uiTabBar.HighlightTab( viewTargetPage );

            // The same mapping applied to the actual scroll position picks the page in focus, so
            // the highlight can move ahead of the page while the view is still scrolling.
            int viewCurrentPage = Mathf.RoundToInt( uiScrollViewer.ScrollPosition.x / uiScrollViewer.RenderSize.width );
            viewCurrentPage = Mathf.Clamp( viewCurrentPage, 0, pageTable.Count - 1 );

            // page
            PageBase checkPage;
            if ( pageTable.TryGetValue( ( ActiveTab )viewCurrentPage, out checkPage ) )
            {
                // On a page change, the previous page gets OnLoseFocus (the Redeem page closes its
                // keyboard there), and the swipe sound plays only if the tab value changes. After
                // Populate sets activePage to null with activeTab already Send, landing on Send
                // assigns the page without the sound.
                if ( checkPage != activePage )
                {
                    if ( activePage != null )
                    {
                        activePage.OnLoseFocus();
                    }

                    if ( activeTab != ( ActiveTab )viewCurrentPage )
                    {
                        Fabric.EventManager.Instance.PostEvent("Hud/Swipe");
                    }

                    activePage = checkPage;
                    activeTab = ( ActiveTab )viewCurrentPage;
                }

                activePage.Update();
            }
        }

        // Dismiss the spinner if the timeout has expired
        if ( MenuMode_Invite.dismissInviteSpinnerOnTimeout &&
             ( Time.realtimeSinceStartup - MenuMode_Invite.dismissInviteSpinnerStartTime ) > MetaConstsManager.metaConsts.inviteMediaWaitTimeout )
        {
            // Elapsed time uses realtimeSinceStartup, matching the start time stored by the share
            // handlers; clearing the flag afterwards makes the dismissal happen once per share.
            UIHelper.DismissServerWaitDialog();
            MenuMode_Invite.dismissInviteSpinnerOnTimeout = false;
        }
    }

    /// <summary>
    /// Closes any keyboard session without committing and cleans up both pages. It then hides the
    /// back button shown in Begin and removes the handlers and listeners added there.
    /// </summary>
    public override void End( MenuController menuController, int nextMode )
    {
        OSKHelper.Instance.Finish( false );
        pageRedeem.CleanUp();
        pageSend.CleanUp();
        ModalTopStripDialog.HideBackButton();

        RemoveButtonHandlers();
        RemoveEventListeners();
    }

    /// <summary>
    /// Both pages are shut down before the base mode, restoring their buttons and releasing their
    /// cards.
    /// </summary>
    public override void Shutdown( MenuController menuController )
    {
        pageRedeem.Shutdown();
        pageSend.Shutdown();

        base.Shutdown( menuController );
    }

    private void AddButtonHandlers()
    {
        pageRedeem.AddButtonHandlers();
        pageSend.AddButtonHandlers();
    }

    private void RemoveButtonHandlers()
    {
        pageRedeem.RemoveButtonHandlers();
        pageSend.RemoveButtonHandlers();
    }

    /// <summary>
    /// Scrolls to page tabID by setting the target x to tabID times the viewer width; for example,
    /// Redeem (1) with a width of 500 targets x 500. Update then highlights and focuses that page
    /// as the view moves. The Vector3 becomes a Vector2 on assignment, dropping z.
    /// </summary>
    void OnClickTab( int tabID )
    {
        Vector2 position = new Vector3( tabID * uiScrollViewer.RenderSize.width, 0.0f );
        uiScrollViewer.SetTargetPosition( position );
    }

    /// <summary>
    /// Draws the test debug menu with mainMenu as its mode argument.
    /// </summary>
    public void PerformOnGUI()
    {
        MenuController.OnGUI_TestDebugMenu( MenuController.MenuModes.mainMenu );
    }

    /// <summary>
    /// Disables every camera, enables only this scene's camera, makes it the UI root camera, then
    /// populates the pages.
    /// </summary>
    private void InitMenuScene( MenuController menuController )
    {
        MenuController.DisableAllCameras();   
        Camera camera = MenuController.GetSceneCamera( modeScene );
        camera.GetComponent<Camera>().enabled = true;
        MenuController.SetUIRootCamera( modeScene );

        Populate();
        Update();
    }

    /// <summary>
    /// Starts on Send and offers Redeem only when the invite is unused and the player's level is
    /// below inviteRedeemByLevel. With a limit of 5, level 4 shows the tab bar and the Redeem page,
    /// while level 5 hides them. Without Redeem, the tab bar is collapsed and horizontal scrolling
    /// is disabled. In both cases Send is populated.
    /// </summary>
    private void Populate()
    {
        activeTab = ActiveTab.Send;
        activePage = null;

        bool redeemInvite = !ProfileManager.Instance.InviteUsed() && PlayerPromotionData.GetLevel() < MetaConstsManager.metaConsts.inviteRedeemByLevel;
        if ( redeemInvite )
        {
            pageRedeem.SetActive( true );
            pageRedeem.Populate();
            pageRedeem.Update();

            uiGridTabBar.Visibility = UIElement.VisibilityType.Visible;

            uiScrollViewer.HorizontalScrollBarVisibility = UIScrollViewer.ScrollBarVisibilityType.Hidden;
        }
        else
        {
            pageRedeem.SetActive( false );

            uiGridTabBar.Visibility = UIElement.VisibilityType.Collapsed;

            uiScrollViewer.HorizontalScrollBarVisibility = UIScrollViewer.ScrollBarVisibilityType.Disabled;
        }

        pageSend.SetActive( true );
        pageSend.Populate();
        pageSend.Update();

        // The focus, target and current positions are all zeroed, so both the highlight and the
        // focused page resolve to Send (page 0) on the next Update.
        uiScrollViewer.SetFocusPosition( Vector3.zero );
        uiScrollViewer.SetTargetPosition( Vector3.zero );
        uiScrollViewer.ScrollPosition = Vector2.zero;
        uiTabBar.HighlightTab( ( int )activeTab );
    }

    /// <summary>
    /// Both listener hooks are empty; Begin and End still call them as a pair.
    /// </summary>
    private void RegisterEventListeners()
    {
    }

    private void RemoveEventListeners()
    {
    }

    /// <summary>
    /// Called by the Redeem page after its reward dialog closes. It applies the same layout as
    /// Populate's no-Redeem branch (Redeem hidden, tab bar collapsed, horizontal scrolling
    /// disabled) and snaps the viewer back to Send.
    /// </summary>
    public void OnRewardClaimed()
    {
        // Switch tabs automatically
        activeTab = ActiveTab.Send;
        activePage = null;

        pageRedeem.SetActive( false );

        uiGridTabBar.Visibility = UIElement.VisibilityType.Collapsed;

        uiScrollViewer.HorizontalScrollBarVisibility = UIScrollViewer.ScrollBarVisibilityType.Disabled;

        uiScrollViewer.SetFocusPosition( Vector3.zero );
        uiScrollViewer.SetTargetPosition( Vector3.zero );
        uiScrollViewer.ScrollPosition = Vector2.zero;
        uiTabBar.HighlightTab( ( int )activeTab );
    }
}
