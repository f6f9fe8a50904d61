/*
 * Shows a reusable modal popup with a message, either one OK button or a yes/no pair, and an
 * optional text field. Show sets the texts, the layout and a callback, then activates the screen;
 * OnUpdate waits for a click, Enter or Escape and calls Answered, which closes the popup, records
 * the answer and runs the callback only on a yes. Callers read the typed text through GetInput and
 * the answer through GetAnswer.
 */
using System;

// -------------------------------------------------------------------------------
// -------------------------------------------------------------------------------
public class SScreenPopup : SSingletonScreen<SScreenPopup>
{
    public CGuiBitmap m_bmpBack;
    public CGuiPanel m_btPanel;
    public CGuiText m_textPopin;
    public CGuiButton m_btPopinOk, m_btPopinYes, m_btPopinNo;
    public CGuiInput m_inputText;

    /// <summary>
    /// Result of the last answer, kept after the popup closes so callers can read it with
    /// GetAnswer.
    /// </summary>
    private bool m_answer;

    #region -------------------------------------------------------------------------------- Code
    // -------------------------------------------------------------------------------- 
    public bool GetAnswer()
    {
        return m_answer;
    }

    // -------------------------------------------------------------------------------- 
    public string GetInput()
    {
        // Reads the field directly; Show clears it, so it holds only text typed for the current
        // popup.
        return m_inputText.m_text;
    }

    // -------------------------------------------------------------------------------- 
    public void Show(Callback callback, string messageId, string yesId = "COMMON_YES", string noId = null,
        bool input = false, string messageArg = null, string messageArg2 = null)
    {
        // Replaces any earlier callback, so only the latest Show is answered.
        m_callback = callback;

        string message = SLoc.GetText(messageId, false, messageArg, messageArg2);
        m_textPopin.SetText(message);
        // The message moves up when the input field is shown, leaving room below it.
        m_textPopin.m_y = input ? 100 : 50;
        // Messages over 100 characters drop to size 30.
        m_textPopin.m_textSize = message.Length > 100 ? 30 : 40;
        m_inputText.m_text = String.Empty;

        // Both buttons get the yes text; only one of them is made visible below.
        m_btPopinYes.SetText(SLoc.GetText(yesId), true);
        m_btPopinOk.SetText(SLoc.GetText(yesId), true);
        if (noId != null) m_btPopinNo.SetText(SLoc.GetText(noId), true);

        // With a no key the popup shows Yes and No; without one it shows only OK.
        m_btPopinYes.SetVisible(noId != null);
        m_btPopinOk.SetVisible(noId == null);
        m_btPopinNo.SetVisible(noId != null);
        m_inputText.SetVisible(input);

        Activate(false);
    }

    // -------------------------------------------------------------------------------- 
    protected override void OnUpdate()
    {
        if (IsActive(true))
        {
            // Btn
            if (m_btPopinYes.IsClicked() || m_btPopinOk.IsClicked() || (SInputs.enter.IsKeyDown() && (!m_inputText.IsVisible() || m_inputText.m_text != String.Empty)))
            {
                Answered(true);
            }
            else if (m_btPopinNo.IsClicked() || SInputs.IsEscapePressedInScreen(this))
            {
                Answered(false);
            }
            // The field's own Enter confirms under the same non-empty rule.
            if (m_inputText.IsVisible() && m_inputText.IsInputEnter() && m_inputText.m_text != String.Empty)
            {
                Answered(true);
            }
        }

        // Outside the active check, so the Yes button stays locked whenever a visible field is
        // empty.
        m_btPopinYes.SetLocked(m_inputText.IsVisible() && m_inputText.m_text == String.Empty);
    }

    // -------------------------------------------------------------------------------- 
    private void Answered(bool ok)
    {
        // The popup closes before the callback runs, so a callback that calls Show again (as the
        // new-save name check does) leaves the new popup open.
        Deactivate(true);
        m_answer = ok;
        // No and Escape never run the callback; they only record false.
        if (ok && m_callback != null) m_callback();
    }

    // -------------------------------------------------------------------------------- 
    public delegate void Callback();
    /// <summary>
    /// Null means the popup only informs and no action follows a yes.
    /// </summary>
    private Callback m_callback;
    #endregion
}
