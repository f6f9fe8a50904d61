/*
 * Shows the options screen, where display, language, audio, control and gameplay settings are
 * edited through rows of controls, each row a nested GuiOption subclass bound to a value in
 * SDataOptions. OnInit collects every option field by reflection and builds each row's widgets.
 * OnActivate fills the drop-down lists and calls Refresh, which pushes stored values back into the
 * widgets. Each frame OnUpdate lets every row poll its widget; a row that changes calls the
 * screen's OnControlChanged, which writes derived values and refreshes. Display values are applied
 * to the engine only when OK is pressed and a display row changed, while Back reloads them from
 * the engine's current state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// -------------------------------------------------------------------------------
// -------------------------------------------------------------------------------
public class SScreenOptions : SSingletonScreen<SScreenOptions>
{
    /// <summary>
    /// Layout grid: Y is the top row and DY the row spacing, so row n sits at Y - DY * n (row 3 at
    /// 300 - 240 = 60). X/Xb are the label and control x of the left column, X2/X2b those of the
    /// right column.
    /// </summary>
    public const int Y = 300; public const int DY = 80;
    public const int X = -870; public const int Xb = -470;
    public const int X2 = 10; public const int X2b = 410;

    // UI
    public CGuiBitmap m_bmpBack;
    /// <summary>
    /// Panel and buttons are public and never created here, so they are expected to be assigned
    /// before OnUpdate runs.
    /// </summary>
    public CGuiPanel m_btPanel;
    public CGuiButton m_btOk, m_btBack;

    /// <summary>
    /// Set by OnControlChanged when a row flagged as a display option changes, and cleared on each
    /// activation; OK calls SetDisplayParams only when it is set.
    /// </summary>
    private bool m_isDisplayChanged;

    // Controls
    public GuiOptionDropDown m_guiResolution = new GuiOptionDropDown(Y, "OPTIONS_RES", null, X, Xb, true, 400);
    /// <summary>
    /// The first five left-column rows below Resolution pass true for isDisplayOption, so changing
    /// them makes OK reapply screen settings; Mouse Lock passes false.
    /// </summary>
    public GuiOptionBoolean m_guiFullscreen = new GuiOptionBoolean(Y - DY * 1, "OPTIONS_FULL", null, X, Xb, true, SDataOptions.Fullscreen, 240);
    public GuiOptionBoolean m_guiAA = new GuiOptionBoolean(Y - DY * 2, "OPTIONS_AA", null, X, Xb, true, SDataOptions.AntiAliasing, 240);
    public GuiOptionBoolean m_guiVSync = new GuiOptionBoolean(Y - DY * 3, "OPTIONS_VSYNC", null, X, Xb, true, SDataOptions.VSync, 240);
    public GuiOptionBoolean m_guiLockMouse = new GuiOptionBoolean(Y - DY * 4, "OPTIONS_MOUSE_LOCK", "OPTIONS_MOUSE_LOCK_DETAIL", X, Xb, false, SDataOptions.MouseLock, 240);
    public GuiOptionBoolean m_guiRunBackground = new GuiOptionBoolean(Y - DY * 5, "OPTIONS_RUNINBACK", null, X, Xb, true, SDataOptions.RunInBackground, 240);
    /// <summary>
    /// Entries are filled in OnActivate; the chosen text is parsed into a frame cap in
    /// OnControlChanged.
    /// </summary>
    public GuiOptionDropDown m_guiFramerate = new GuiOptionDropDown(Y - DY * 6, "OPTIONS_FRAMERATE", "OPTIONS_FRAMERATE_DETAIL", X, Xb, true, 240);

    /// <summary>
    /// Right column, at X2/X2b; its list is rebuilt from the supported languages on each
    /// activation.
    /// </summary>
    public GuiOptionDropDown m_guiLanguage = new GuiOptionDropDown(Y, "OPTIONS_LANGUAGE", null, X2, X2b, true, 450);
    /// <summary>
    /// The music toggle is narrowed to 100 and shows ON/OFF rather than YES/NO because of the
    /// trailing true.
    /// </summary>
    public GuiOptionBoolean m_guiMusic = new GuiOptionBoolean(Y - DY * 1, "OPTIONS_MUSIC", null, X2, X2b, false, SDataOptions.Music, 100, true);
    /// <summary>
    /// No label (txtId null), so it shares the music row and sits at X2b + 120 = 530, just right of
    /// the 100-wide toggle at 410.
    /// </summary>
    public GuiOptionFloat m_guiMusicVolume = new GuiOptionFloat(Y - DY * 1, null, null, 0, X2b + 120, false, SDataOptions.MusicVolume, 330);
    public GuiOptionBoolean m_guiSound = new GuiOptionBoolean(Y - DY * 2, "OPTIONS_SOUND", null, X2, X2b, false, SDataOptions.Sound, 100, true);
    public GuiOptionFloat m_guiSoundVolume = new GuiOptionFloat(Y - DY * 2, null, null, 0, X2b + 120, false, SDataOptions.SoundVolume, 330);
    /// <summary>
    /// Shows a button whose text comes from OPTIONS_CONTROLS_EDIT; clicking it opens the controls
    /// screen through OnControlChanged.
    /// </summary>
    public GuiOptionButton m_guiControls = new GuiOptionButton(Y - DY * 3, "OPTIONS_CONTROLS", null, X2, X2b, false, 450, "OPTIONS_CONTROLS_EDIT");
    public GuiOptionBoolean m_guiShortcut = new GuiOptionBoolean(Y - DY * 4, "OPTIONS_DIRECT_SHORTCUT", "OPTIONS_DIRECT_SHORTCUT_DETAIL", X2, X2b, false, SDataOptions.DirectShortcut, 240);
    /// <summary>
    /// Its list index is stored directly as the autosave value, from 0 to 3.
    /// </summary>
    public GuiOptionDropDown m_guiAutoSave = new GuiOptionDropDown(Y - DY * 5, "OPTIONS_AUTOSAVE", "OPTIONS_AUTOSAVE_DETAIL", X2, X2b, false, 240);
    /// <summary>
    /// Index 0, 1 or 2 is stored directly as the screen-shaking setting.
    /// </summary>
    public GuiOptionDropDown m_guiShaking = new GuiOptionDropDown(Y - DY * 6, "OPTIONS_SHAKING", null, X2, X2b, false, 240);

    #region -------------------------------------------------------------------------------- Setup
    // -------------------------------------------------------------------------------- 
    public class GuiOption
    {
        // -------------------------------------------------------------------------------- 
        public CGuiText m_txt;
        /// <summary>
        /// Vertical position of the row, shared by its label and its control.
        /// </summary>
        public int m_y;
        /// <summary>
        /// Localisation key for the row label; when null, no label is created and OnRefresh skips
        /// the text.
        /// </summary>
        public string m_txtId;
        /// <summary>
        /// Localisation key for the hover tooltip; when null, no tooltip is shown.
        /// </summary>
        public string m_tooltipId;
        /// <summary>
        /// X of the label, from the column constants.
        /// </summary>
        public int m_txtX;
        /// <summary>
        /// X of the control's left edge; the label's wrap width is measured from the label x up to
        /// this point.
        /// </summary>
        public int m_controlX;
        /// <summary>
        /// True for rows whose change requires SetDisplayParams when OK is pressed.
        /// </summary>
        public bool m_isDisplayOption;

        // -------------------------------------------------------------------------------- 
        public GuiOption(int y, string txtId, string tooltipId, int txtX, int controlX, bool isDisplayOption)
        {
            // The constructor only stores layout data; widgets cannot be created here because the
            // screen and its root may not exist yet, so they are built in OnInit.
            this.m_y = y;
            this.m_txtId = txtId;
            this.m_tooltipId = tooltipId;
            this.m_txtX = txtX;
            this.m_controlX = controlX;
            this.m_isDisplayOption = isDisplayOption;
        }

        // -------------------------------------------------------------------------------- 
        /// Shortcut pour Scr
        protected SScreenOptions Scr
        {
            // Resolves the screen singleton each call, so rows reach the screen's root and private
            // handler without holding a reference.
            get { return SSingletonScreen<SScreenOptions>.Inst; }
        }

        // -------------------------------------------------------------------------------- 
        // -------------------------------------------------------------------------------- 
        public virtual void OnRefresh()
        {
            // Re-reads the label through SLoc, so a language change shows up on the next refresh.
            if (this.m_txtId != null) m_txt.SetText(SLoc.GetText(this.m_txtId));
        }

        // -------------------------------------------------------------------------------- 
        internal virtual void OnInit()
        {
            // Label wrap width spans to the control plus 30; for the left column that is -470 -
            // (-870) + 30 = 430.
            if (this.m_txtId != null) { this.m_txt = new CGuiText(Scr, Scr.m_guiRoot, EAnchor.Center, this.m_txtX, this.m_y, EAnchor.MiddleLeft, SLoc.GetText(this.m_txtId), 35f, false); this.m_txt.m_wordWrapWidth = this.m_controlX - this.m_txtX + 30; }
        }

        // -------------------------------------------------------------------------------- 
        internal virtual void OnUpdate() { }

        // -------------------------------------------------------------------------------- 
        protected void OnControlChanged()
        {
            // A nested class may call the outer class's private handler; this is the single route
            // from every row back to the screen.
            Scr.OnControlChanged(this);
        }
    }
    #endregion

    #region -------------------------------------------------------------------------------- Gui Options
    // -------------------------------------------------------------------------------- 
    public class GuiOptionButton : GuiOption
    {
        // -------------------------------------------------------------------------------- 
        public CGuiButton m_bt;

        /// <summary>
        /// Button width chosen by the constructor, 240 when not given.
        /// </summary>
        private int m_width;
        /// <summary>
        /// Localisation key for the button's own text, handed to the button as m_textId.
        /// </summary>
        private string m_btTextId;

        // -------------------------------------------------------------------------------- 
        public GuiOptionButton(int y, string txtId, string tooltipId, int txtX, int controlX, bool isDisplayOption, int width = 240, string btTextId = "")
            : base(y, txtId, tooltipId, txtX, controlX, isDisplayOption)
        {
            // Stored until OnInit, when the button is created.
            m_width = width;
            m_btTextId = btTextId;
        }

        // -------------------------------------------------------------------------------- 
        public override void OnRefresh()
        {
            // Only the label is refreshed; the button text is fixed by m_textId.
            base.OnRefresh();
        }

        // -------------------------------------------------------------------------------- 
        internal override void OnInit()
        {
            base.OnInit();
            // Height 60 and text size 40 match the boolean rows, so the two kinds line up.
            m_bt = new CGuiButton(Scr, Scr.m_guiRoot, EAnchor.Center, this.m_controlX, this.m_y, EAnchor.MiddleLeft) { m_height = 60, m_width = m_width, m_textSize = 40, m_textId = m_btTextId };
        }

        // -------------------------------------------------------------------------------- 
        internal override void OnUpdate()
        {
            base.OnUpdate();
            // A button row holds no value, so a click only notifies the screen, which decides what
            // to do with it.
            if (m_bt.IsClicked())
            {
                OnControlChanged();
            }
            // Tooltip uses the row label as title and the tooltip key as body, anchored to the
            // button rectangle.
            if (m_tooltipId != null && m_bt.IsOver())
            {
                SScreenTooltip.Inst.ShowTooltip(m_bt.GetRect(), SLoc.GetText(m_txtId), SLoc.GetText(m_tooltipId));
            }
        }
    }

    // -------------------------------------------------------------------------------- 
    public class GuiOptionBoolean : GuiOption
    {
        // -------------------------------------------------------------------------------- 
        public CGuiButton m_bt;

        /// <summary>
        /// The stored setting this row reads and flips directly.
        /// </summary>
        private SDataOptions.OptionBool m_option;
        /// <summary>
        /// When true the button reads ON/OFF, otherwise YES/NO.
        /// </summary>
        private bool m_isOnOff;
        /// <summary>
        /// Button width, 240 unless given; the audio toggles use 100 to make room for their
        /// sliders.
        /// </summary>
        private int m_width;

        // -------------------------------------------------------------------------------- 
        public GuiOptionBoolean(int y, string txtId, string tooltipId, int txtX, int controlX, bool isDisplayOption, SDataOptions.OptionBool option, int width = 240, bool isOnOff = false)
            : base(y, txtId, tooltipId, txtX, controlX, isDisplayOption)
        {
            // Keeps the option object, not its value, so each read in OnRefresh sees the current
            // setting.
            m_option = option;
            m_width = width;
            m_isOnOff = isOnOff;
        }

        // -------------------------------------------------------------------------------- 
        public override void OnRefresh()
        {
            base.OnRefresh();
            // Picks one of four keys: for example an on/off row whose value is false shows
            // COMMON_OFF, a yes/no row whose value is true shows COMMON_YES.
            m_bt.SetText(SLoc.GetText(m_isOnOff ? (m_option.Value ? "COMMON_ON" : "COMMON_OFF") : (m_option.Value ? "COMMON_YES" : "COMMON_NO")), true);
        }

        // -------------------------------------------------------------------------------- 
        internal override void OnInit()
        {
            base.OnInit();
            // Created after the label so it sits at m_controlX on the same row y.
            m_bt = new CGuiButton(Scr, Scr.m_guiRoot, EAnchor.Center, this.m_controlX, this.m_y, EAnchor.MiddleLeft) { m_height = 60, m_width = m_width, m_textSize = 40 };
        }

        // -------------------------------------------------------------------------------- 
        internal override void OnUpdate()
        {
            base.OnUpdate();
            if (m_bt.IsClicked())
            {
                // The setting is written at once, before OK; Back only restores the display values
                // from the engine, so other toggles keep their new value.
                m_option.Value = !m_option.Value;
                // Notifies the screen, whose Refresh then redraws the button text with the new
                // value.
                OnControlChanged();
            }
            if (m_tooltipId != null && m_bt.IsOver())
            {
                SScreenTooltip.Inst.ShowTooltip(m_bt.GetRect(), SLoc.GetText(m_txtId), SLoc.GetText(m_tooltipId));
            }
        }
    }

    // -------------------------------------------------------------------------------- 
    public class GuiOptionFloat : GuiOption
    {
        // -------------------------------------------------------------------------------- 
        public CGuiSlider m_slider;

        /// <summary>
        /// The stored volume setting this slider edits.
        /// </summary>
        private SDataOptions.OptionFloat m_option;
        /// <summary>
        /// Slider width in pixels; the height is fixed to DY.
        /// </summary>
        private int m_controlWidth;

        // -------------------------------------------------------------------------------- 
        public GuiOptionFloat(int y, string txtId, string tooltipId, int txtX, int controlX, bool isDisplayOption, SDataOptions.OptionFloat option, int width)
            : base(y, txtId, tooltipId, txtX, controlX, isDisplayOption)
        {
            // Kept for OnRefresh and OnUpdate, which read and write it.
            m_option = option;
            m_controlWidth = width;
        }

        // -------------------------------------------------------------------------------- 
        public override void OnRefresh()
        {
            base.OnRefresh();
            // Pulls the stored value into the slider on each refresh, so a value changed elsewhere
            // shows here.
            m_slider.SetValue(m_option.Value);
        }

        // -------------------------------------------------------------------------------- 
        internal override void OnInit()
        {
            base.OnInit();
            // No tooltip handling exists for sliders, unlike the other row kinds.
            this.m_slider = new CGuiSlider(Scr, Scr.m_guiRoot, EAnchor.Center, this.m_controlX, this.m_y, EAnchor.MiddleLeft)
            {
                m_width = m_controlWidth,
                m_height = DY,
            };
        }

        // -------------------------------------------------------------------------------- 
        internal override void OnUpdate()
        {
            base.OnUpdate();
            // While the slider is held, its value is copied into the setting every frame, so the
            // volume follows the drag.
            if (this.m_slider.IsPressed())
            {
                m_option.Value = this.m_slider.GetValue();
                OnControlChanged();
            }
            // Keyboard arrows go through the same path, so both routes also switch the matching
            // audio toggle on in OnControlChanged.
            if (this.m_slider.IsArrowKeysPressed())
            {
                m_option.Value = this.m_slider.GetValue();
                OnControlChanged();
            }
        }
    }

    // -------------------------------------------------------------------------------- 
    public class GuiOptionDropDown : GuiOption
    {
        // -------------------------------------------------------------------------------- 
        public CGuiDropDownList m_dropDown;
        /// <summary>
        /// Public width read when the drop-down is created in OnInit.
        /// </summary>
        public int m_width;

        // -------------------------------------------------------------------------------- 
        public GuiOptionDropDown(int y, string txtId, string tooltipId, int txtX, int controlX, bool isDisplayOption, int width)
            : base(y, txtId, tooltipId, txtX, controlX, isDisplayOption)
        {
            // Entries are not set here; the screen fills each list in OnActivate.
            this.m_width = width;
        }

        // -------------------------------------------------------------------------------- 
        public override void OnRefresh()
        {
            // Only the label is refreshed; the selected text is set by the screen.
            base.OnRefresh();
        }

        // -------------------------------------------------------------------------------- 
        internal override void OnInit()
        {
            base.OnInit();
            // Entry text is 30, smaller than the 40 used on buttons, to fit long lists.
            m_dropDown = new CGuiDropDownList(Scr, Scr.m_guiRoot, EAnchor.Center, this.m_controlX, this.m_y, EAnchor.MiddleLeft) { m_width = this.m_width, m_height = 60, m_textListSize = 30 };
        }

        // -------------------------------------------------------------------------------- 
        internal override void OnUpdate()
        {
            base.OnUpdate();
            // A click is treated as a possible change; the screen reads m_selection or m_text to
            // see what was picked.
            if (m_dropDown.IsClicked())
            {
                OnControlChanged();
            }
            // Same tooltip rule as the buttons: only when a tooltip key exists and the pointer is
            // over the control.
            if (m_tooltipId != null && m_dropDown.IsOver())
            {
                SScreenTooltip.Inst.ShowTooltip(m_dropDown.GetRect(), SLoc.GetText(m_txtId), SLoc.GetText(m_tooltipId));
            }
        }
    }
    #endregion

    #region -------------------------------------------------------------------------------- Code
    // -------------------------------------------------------------------------------- 
    public List<GuiOption> Options { get; set; }

    // -------------------------------------------------------------------------------- 
    internal void SetDisplayParams()
    {
        // Resolution and fullscreen go in one call, so a fullscreen change alone still re-sends
        // the stored size.
        Screen.SetResolution(SDataOptions.ResX.Value, SDataOptions.ResY.Value, SDataOptions.Fullscreen.Value);
        // Boolean to engine values: AA true gives 2 samples, VSync true gives one sync per frame.
        QualitySettings.antiAliasing = SDataOptions.AntiAliasing.Value ? 2 : 0;
        QualitySettings.vSyncCount = SDataOptions.VSync.Value ? 1 : 0;
        Application.runInBackground = SDataOptions.RunInBackground.Value;
        // FrameRate -1 (the ∞ entry) sets Unity's default, uncapped target.
        Application.targetFrameRate = SDataOptions.FrameRate.Value;
        // Logs what the engine reports after the calls, not the requested values.
        Debug.Log("- Set Display Params: res=" + Screen.width + ":" + Screen.height + ", AA=" + QualitySettings.antiAliasing + ", VSync=" + QualitySettings.vSyncCount + ", RunInBackground=" + Application.runInBackground + ", MaxFPS=" + Application.targetFrameRate);
    }

    // -------------------------------------------------------------------------------- 
    protected override void OnInit()
    {
        // The rows already exist from field initialisers; OnInit only gathers them and builds
        // their widgets.
        base.OnInit();

        // Pour chaque guiOption
        Options = new List<GuiOption>();
        // Any public field whose type derives from GuiOption is collected; a field typed exactly
        // GuiOption would be skipped, since IsSubclassOf excludes the type itself.
        FieldInfo[] fields = typeof(SScreenOptions).GetFields();
        for (int i = 0; i < fields.Length; i++)
            if (fields[i].FieldType.IsSubclassOf(typeof(GuiOption)))
                Options.Add(fields[i].GetValue(this) as GuiOption);

        // Widgets are built only after the list is complete, and before OnActivate or Refresh
        // touch Options.
        for (int i = 0; i < Options.Count; i++)
            Options[i].OnInit();
    }

    // -------------------------------------------------------------------------------- 
    protected override void OnActivate()
    {
        // Starts each visit with no pending display change.
        m_isDisplayChanged = false;

        // Languages
        m_guiLanguage.m_dropDown.m_texts.Clear();
        // Overrides the list text size, larger than the 30 set in OnInit.
        m_guiLanguage.m_dropDown.m_textSize = 35;
        // The language table is read in strides of three: entries i and i+1 (i = 1, 4, 7...) form
        // the shown text "A (B)", while the entry at row*3 is the key compared with the selected
        // language.
        for (int i = 1; i < SLoc.m_supportedLanguageNames.Length; i += 3)
            m_guiLanguage.m_dropDown.m_texts.Add(SLoc.m_supportedLanguageNames[i] + " (" + SLoc.m_supportedLanguageNames[i + 1] + ")");
        // Row = index of the selected key / 3; for a key at index 6 that is row 2. A key not in
        // the table gives -1 / 3 = 0 under integer division, so the first row is selected.
        m_guiLanguage.m_dropDown.m_selection = Array.IndexOf(SLoc.m_supportedLanguageNames, SDataOptions.LanguageSelectedInGame) / 3;
        m_guiLanguage.m_dropDown.m_text = m_guiLanguage.m_dropDown.m_texts[m_guiLanguage.m_dropDown.m_selection];

        // Resolutions
        m_guiResolution.m_dropDown.m_texts.Clear();
        // Lists resolutions in reverse, so drop-down row k maps to Screen.resolutions[Length - 1 -
        // k]; OnControlChanged uses the same mapping.
        for (int i = 0; i < Screen.resolutions.Length; i++)
        {
            Resolution res = Screen.resolutions[Screen.resolutions.Length - i - 1];
            m_guiResolution.m_dropDown.m_texts.Add(res.width + "x" + res.height);
        }

        // AutoSave
        m_guiAutoSave.m_dropDown.m_texts = new List<string> { "0", "1", "2", "3" };
        // Clamped to 0..3 so a stored value outside the list cannot index past it.
        m_guiAutoSave.m_dropDown.m_selection = Mathf.Clamp(SDataOptions.AutosaveFrequency.Value, 0, m_guiAutoSave.m_dropDown.m_texts.Count - 1);
        m_guiAutoSave.m_dropDown.m_text = m_guiAutoSave.m_dropDown.m_texts[m_guiAutoSave.m_dropDown.m_selection];

        // Shaking
        m_guiShaking.m_dropDown.m_texts = new List<string> { SLoc.GetText("COMMON_YES"), SLoc.GetText("OPTIONS_SHAKING_REDUCED"), SLoc.GetText("COMMON_NO") };
        // Clamped to 0..2; the list order matches the stored values.
        m_guiShaking.m_dropDown.m_selection = Mathf.Clamp(SDataOptions.ScreenShaking.Value, 0, m_guiShaking.m_dropDown.m_texts.Count - 1);
        m_guiShaking.m_dropDown.m_text = m_guiShaking.m_dropDown.m_texts[m_guiShaking.m_dropDown.m_selection];

        // Framerate
        m_guiFramerate.m_dropDown.m_texts = new List<string> { "∞", "30", "50", "60", "100", "120", "200" };
        // Finds the stored rate as text: 60 matches "60" at index 3; -1 or any unlisted rate gives
        // IndexOf -1, clamped to 0, the ∞ entry.
        m_guiFramerate.m_dropDown.m_selection = Mathf.Clamp(m_guiFramerate.m_dropDown.m_texts.IndexOf(SDataOptions.FrameRate.Value.ToString()), 0, m_guiFramerate.m_dropDown.m_texts.Count - 1);
        m_guiFramerate.m_dropDown.m_text = m_guiFramerate.m_dropDown.m_texts[m_guiFramerate.m_dropDown.m_selection];

        // Pushes every stored value into the widgets after the lists are ready; it also sets the
        // resolution text.
        Refresh();
    }

    // -------------------------------------------------------------------------------- 
    protected override void OnUpdate()
    {
        // Screens
        for (int i = 0; i < Options.Count; i++) Options[i].OnUpdate();

        // Btn
        if (m_btBack.IsClicked() || SInputs.IsEscapePressedInScreen(this))
        {
            // Back undoes display edits by copying the engine's live state into SDataOptions,
            // since those edits were stored but never applied.
            SDataOptions.ResX.Value = Screen.width;
            SDataOptions.ResY.Value = Screen.height;
            SDataOptions.Fullscreen.Value = Screen.fullScreen;
            SDataOptions.AntiAliasing.Value = QualitySettings.antiAliasing != 0;
            SDataOptions.VSync.Value = QualitySettings.vSyncCount != 0;
            SDataOptions.RunInBackground.Value = Application.runInBackground;
            SDataOptions.FrameRate.Value = Application.targetFrameRate;
            // Language, autosave and shaking are not saved here, so their drop-down changes are
            // dropped; autosave was already written in OnControlChanged, though.
            Deactivate(true);
        }
        if (m_btOk.IsClicked())
        {
            // Applies stored display values only if a display row changed during this visit.
            if (m_isDisplayChanged) SetDisplayParams();

            // Language
            string language = SLoc.m_supportedLanguageNames[m_guiLanguage.m_dropDown.m_selection * 3];
            if (language != SDataOptions.LanguageSelectedInGame)
            {
                // Order matters: the new key is stored, the language reloaded, texts reprocessed,
                // then every screen reactivated so rebuilt lists such as Shaking use the new
                // texts.
                SDataOptions.LanguageSelectedInGame = language;
                SLoc.ReloadLanguage();
                SLoc.ReprocessTexts();
                SScreen.ReactivateAll();
            }

            // AutoSave
            SDataOptions.AutosaveFrequency.Value = m_guiAutoSave.m_dropDown.m_selection;

            // Shaking
            SDataOptions.ScreenShaking.Value = m_guiShaking.m_dropDown.m_selection;

            Deactivate(true);
        }
    }

    // -------------------------------------------------------------------------------- 
    /// Options
    private void OnControlChanged(GuiOption option)
    {
        // Moving a volume slider turns its matching audio toggle on; Refresh then shows it as ON.
        if (option == m_guiMusicVolume) SDataOptions.Music.Value = true;
        else if (option == m_guiSoundVolume) SDataOptions.Sound.Value = true;
        else if (option == m_guiResolution)
        {
            // Undoes the reversed listing: with 3 resolutions, row 0 maps to index 2, the last
            // engine entry.
            int res = Screen.resolutions.Length - 1 - m_guiResolution.m_dropDown.m_selection;
            SDataOptions.ResX.Value = Screen.resolutions[res].width;
            SDataOptions.ResY.Value = Screen.resolutions[res].height;
        }
        else if (option == m_guiAutoSave) SDataOptions.AutosaveFrequency.Value = m_guiAutoSave.m_dropDown.m_selection;
        else if (option == m_guiControls) SScreenControls.Inst.Activate(false);
        else if (option == m_guiFramerate)
        {
            // int.TryParse sets val to 0 on failure, so the initial -1 is overwritten; "∞" fails
            // and gives 0, which maps to -1 on the next line, while "60" gives 60.
            int val = -1; int.TryParse(m_guiFramerate.m_dropDown.m_text, out val);
            SDataOptions.FrameRate.Value = val == 0 ? -1 : val;
        }
        // Every row passes through here, so any display row, whatever its kind, marks the pending
        // change.
        if (option.m_isDisplayOption) m_isDisplayChanged = true;
        // Refreshes every row, not only the changed one, because one change can alter another row
        // (a slider turning its toggle on).
        Refresh();
    }

    // -------------------------------------------------------------------------------- 
    private void Refresh()
    {
        // Requires OnInit to have filled Options and built widgets first.
        for (int i = 0; i < Options.Count; i++)
            Options[i].OnRefresh();

        // The shown text comes from the stored size, not the list selection, so after Back or a
        // refresh it shows the current stored size in the same "WxH" format.
        m_guiResolution.m_dropDown.m_text = SDataOptions.ResX.Value + "x" + SDataOptions.ResY.Value;
    }
    #endregion
}
