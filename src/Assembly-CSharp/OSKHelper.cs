/*
 * Runs one on-screen keyboard edit session at a time and passes the filtered text to caller
 * callbacks. BeginEdit ends any open session with save, stores the options and callbacks, and
 * opens the keyboard on the starting text. Update polls the keyboard: when its text changes it
 * inserts a space into over-long words, truncates, keeps digits only and upper-cases as
 * configured, caches the result and sends it to the display callback. Finish when done or
 * cancelled, or Hide when the keyboard closes by itself, fires the closing callbacks once and then
 * clears the text and all callbacks so no later call fires them again.
 */
using UnityEngine;
using System;
using System.Text;
using System.Globalization;
using System.Linq;

public sealed class OSKHelper : MonoSingletonAuto<OSKHelper>
{
    public delegate void OSKDelegate(string text);

    /// <summary>
    /// Filtering options and callbacks are replaced on each BeginEdit; the initial values only
    /// matter before the first session.
    /// </summary>
    private bool digitsOnly = false;
    private bool isActive = false;
    private bool forceUpperCase = true;

    private int maxLength = 144;
    private int maxWordLength = 20;
    private string text = string.Empty;
    
    private OSKHelper.OSKDelegate delDisplayText;
    private OSKHelper.OSKDelegate delFinalise;
    private OSKHelper.OSKDelegate delReject;
    private OSKHelper.OSKDelegate delHide;

    private TouchScreenKeyboard onScreenKeyboard = null;

    public bool GetIsActive() { return isActive; }

    public void BeginEdit(string initialText, bool forceUpperCase, bool digitsOnly, int maxLength, int maxWordLength, OSKHelper.OSKDelegate delDisplayText, OSKHelper.OSKDelegate delFinalise, OSKHelper.OSKDelegate delReject, OSKHelper.OSKDelegate delHide)
    {
        // Starting a new session while one is open saves the old one through its finalise callback
        // first.
        if (isActive)
        {
            Finish(true);
        }

        this.forceUpperCase = forceUpperCase;
        this.digitsOnly = digitsOnly;
        this.maxLength = maxLength;
        this.maxWordLength = maxWordLength;
        this.delDisplayText = delDisplayText;
        this.delFinalise = delFinalise;
        this.delReject = delReject;
        this.delHide = delHide;
        this.isActive = true;
        // A null starting text becomes empty, so later comparisons and StringInfo never see null.
        this.text = initialText ?? string.Empty;

        // Opens with default keyboard type, no autocorrection, single line, not secure, not alert
        // and no placeholder.
        onScreenKeyboard = TouchScreenKeyboard.Open(text, TouchScreenKeyboardType.Default, false, false, false, false, string.Empty);
    }

	public void Update()
    {
        if (!isActive)
        {
            return;
        }

        if (onScreenKeyboard != null)
        {
            // Filtering runs only when the keyboard text differs from the cached, already filtered
            // text.
            if (onScreenKeyboard.active && text != onScreenKeyboard.text)
            {
                string str = onScreenKeyboard.text;

                // handle out-of-screen-bounds characters!
                StringInfo strInfo = new StringInfo(str);
                StringInfo txtInfo = new StringInfo(text);
                int newCharCount = strInfo.LengthInTextElements;
                int oldCharCount = txtInfo.LengthInTextElements;

                // autowrap - this isn't really performant but it's genuinely OK given that we've a low max-char count
                if (newCharCount > oldCharCount)
                {
                    int wordMaxLength = MetaConstsManager.metaConsts.languageTextEntryMaxWordLength;
                    // Ends as the index of the last space; a space at index 0 is treated the same
                    // as no space.
                    int lastSpaceIndex = 0;
                    for (int i = 0; i < newCharCount; i++)
                    {
                        string cc = strInfo.SubstringByTextElements(i, 1);
                        if (cc == " ")
                        {
                            lastSpaceIndex = i;
                        }
                    }
                    if (lastSpaceIndex > 0)
                    {
                        // Example: 9 elements with the last space at 3 gives length 6 including
                        // the space; with a word limit of 4 that exceeds it, so maxWordIndex is 3
                        // + 4 + 1 = 8 and a space is appended after element 8.
                        int length = newCharCount - lastSpaceIndex;
                        if (length > wordMaxLength)
                        {
                            StringBuilder sb = new StringBuilder();
                            int maxWordIndex = lastSpaceIndex + wordMaxLength + 1;
                            for (int i = 0; i < newCharCount; i++)
                            {
                                string cc = strInfo.SubstringByTextElements(i, 1);
                                sb.Append(cc);
                                if (i == maxWordIndex)
                                {
                                    sb.Append(' ');
                                }
                            }
                            str = sb.ToString();
                            strInfo = new StringInfo(str);

                            // Recounted so the length cap below sees the inserted space.
                            newCharCount = strInfo.LengthInTextElements;
                        }
                    }
                }

                // truncate if the user's attempted to enter more chars than permitted
                if (newCharCount > maxLength)
                {
                    // Keeps the first maxLength text elements of the possibly wrapped string.
                    str = strInfo.SubstringByTextElements(0, maxLength);
                }

                if (digitsOnly)
                {
                    // Runs after truncation, so the result can be shorter than maxLength;
                    // char.IsDigit keeps any Unicode decimal digit, not only 0 to 9.
                    PurgeNonDigits(ref str);
                }

                if (forceUpperCase)
                {
                    // ToUpper uses the current culture's casing rules.
                    str = str.ToUpper();
                }

                text = str;
            }

            if (onScreenKeyboard.done || onScreenKeyboard.wasCanceled)
            {
                // Done saves; a cancel goes to the reject callback.
                Finish(!onScreenKeyboard.wasCanceled);
            }
            else if (!onScreenKeyboard.active)
            {
                // The keyboard closed without done or cancel, so the session ends through Hide,
                // which fires neither finalise nor reject.
                Hide();
            }
        }

        // Finish or Hide above clears isActive, so a session ended in this call sends no further
        // display update.
        if (isActive)
        {
            string str = text;

            if (delDisplayText != null)
            {
                delDisplayText(str);
            }
        }
    }

    public void Finish(bool save)
    {
        if (!isActive)
        {
            return;
        }

        if (save)
        {
            // On save the display callback gets the final text before finalise does.
            if (delDisplayText != null)
            {
                delDisplayText(text);
            }
            if (delFinalise != null)
            {
                delFinalise(text);
            }
        }
        else
        {
            if (delReject != null)
            {
                delReject(text);
            }
        }

        // Callbacks are cleared after being called so they cannot fire twice for one session.
        isActive = false;
        text = string.Empty;

        delDisplayText = null;
        delFinalise = null;
        delHide = null;
        delReject = null;

        if (onScreenKeyboard != null && onScreenKeyboard.active)
        {
            onScreenKeyboard.active = false;
        }
    }

    /// <summary>
    /// Like Finish but reports through the display and hide callbacks instead of finalise or
    /// reject.
    /// </summary>
    private void Hide()
    {
        if (!isActive)
        {
            return;
        }

        if (delDisplayText != null)
        {
            delDisplayText(text);
        }

        if (delHide != null)
        {
            delHide(text);
        }

        isActive = false;
        text = string.Empty;

        delDisplayText = null;
        delFinalise = null;
        delHide = null;
        delReject = null;

        if (onScreenKeyboard != null && onScreenKeyboard.active)
        {
            onScreenKeyboard.active = false;
        }

    }

    /// <summary>
    /// Converts UTF-16 text to ASCII, where Encoding.ASCII replaces characters outside ASCII with
    /// '?'; any exception gives empty text and false.
    /// </summary>
    private bool PurgeUnicodeCharacters(string unicodeText, out string asciiText)
    {
        try
        {
            System.Text.Encoding ascii = System.Text.Encoding.ASCII;
            System.Text.Encoding unicode = System.Text.Encoding.Unicode;
            byte[] unicodeBytes = unicode.GetBytes(unicodeText);
            byte[] asciiBytes = System.Text.Encoding.Convert(unicode, ascii, unicodeBytes);

            char[] asciiChars = new char[ascii.GetCharCount(asciiBytes, 0, asciiBytes.Length)];
            ascii.GetChars(asciiBytes, 0, asciiBytes.Length, asciiChars, 0);

            asciiText = new string(asciiChars);

            return true;
        }
        catch (System.Exception)
        {
            asciiText = string.Empty;
            return false;
        }
    }

    /// <summary>
    /// Replaces the text in place with only its digit characters, in order; text with no digits
    /// becomes empty.
    /// </summary>
    private void PurgeNonDigits(ref string asciiText)
    {
        string digits = string.Empty;
        char c;
        int i;
        int length = asciiText.Length;

        for (i = 0; i < length; ++i)
        {
            c = asciiText[i];
            if (char.IsDigit(c))
            {
                digits += c;
            }
        }

        asciiText = digits;
    }
}
