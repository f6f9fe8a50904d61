/*
 * Runs the save/load screen: Open sets save or load mode, and OnActivate positions the buttons,
 * shows a game-mode drop-down when custom modes exist, and lists save files. OnUpdate handles
 * quick save/load, named saves confirmed through SScreenPopup, loads, deletes and row selection;
 * m_selection indexes m_files and is -1 when nothing is chosen. OnRefresh rebuilds the file list
 * and row buttons after a mode change or a delete, adding a final "[New Save]" row in save mode.
 */
using System;
using System.IO;
using UnityEngine;

// -------------------------------------------------------------------------------
// -------------------------------------------------------------------------------
public class SScreenSave : SSingletonScreen<SScreenSave>
{
    public CGuiBitmap m_bmpBack;
    public CGuiPanel m_btPanel;
    public CGuiButton m_btQuickSave, m_btSave, m_btDelete, m_btBack;
    /// <summary>
    /// Built in OnInit and shown only when custom modes exist.
    /// </summary>
    private CGuiOptionDropDown m_guiMode;

    public CGuiScroll m_scrollFiles;
    private CGuiButton[] m_btFiles;
    /// <summary>
    /// Index into m_files, -1 for none; Save/Load and Delete are locked while it is -1.
    /// </summary>
    private int m_selection = -1;
    /// <summary>
    /// Reloaded by OnRefresh; row buttons at indices below its length match these files.
    /// </summary>
    private FileInfo[] m_files;
    /// <summary>
    /// Chooses between save and load behaviour and whether the extra new-save row is built.
    /// </summary>
    private bool m_isSaveMode;

    #region -------------------------------------------------------------------------------- Code
    // -------------------------------------------------------------------------------- 
    public void Open(bool isSaveMode = false)
    {
        // UI
        m_isSaveMode = isSaveMode;
        // The same buttons are reused for both modes; only their labels change.
        m_btPanel.SetTitle(SLoc.GetText(isSaveMode ? "SAVE_TITLE_SAVE" : "SAVE_TITLE_LOAD"));
        m_btSave.SetText(SLoc.GetText(isSaveMode ? "SAVE_SAVE" : "SAVE_LOAD"), true);
        m_btQuickSave.SetText(SLoc.GetText(isSaveMode ? "SAVE_QSAVE" : "SAVE_QLOAD"), true);
        m_selection = -1;

        // Open
        Activate(false);
    }

    // -------------------------------------------------------------------------------- 
    protected override void OnInit()
    {
        SDataSave.Inst.CheckOldSaveFolder();

        // Mode
        m_guiMode = new CGuiOptionDropDown(this, m_guiRoot, EAnchor.Center, -480, 370, "MULTI_OPTIONS_MODE", 380, 380);
        m_guiMode.GetLabel().m_x = 0; m_guiMode.GetLabel().m_coordsOrigin = EAnchor.Center;
        m_guiMode.DropDown.m_x = -190; m_guiMode.DropDown.m_y = -70;
        for (int i = 0; i < SOutgame.ModNamesCustom.Count; i++) m_guiMode.DropDown.m_texts.Add(SLoc.GetText("GAMEMODE_" + SOutgame.ModNamesCustom[i]));
        // Defaults to the first mode until OnActivate restores the last one used.
        m_guiMode.DropDown.SetSelection(0);
    }

    // -------------------------------------------------------------------------------- 
    protected override void OnActivate()
    {
        bool modesCustom = SOutgame.IsModeCustom();

        // Position
        m_btQuickSave.m_y = 370 - (modesCustom ? 250 : 0);
        m_btSave.m_y = 260 - (modesCustom ? 250 : 0);
        m_btDelete.m_y = 150 - (modesCustom ? 250 : 0);

        m_guiMode.SetVisible(modesCustom);
        // Restores the last custom mode only if it still exists.
        if (modesCustom && SOutgame.ModNamesCustom.Contains(SDataOptions.LastCustomMode))
            m_guiMode.DropDown.SetSelection(SOutgame.ModNamesCustom.IndexOf(SDataOptions.LastCustomMode));

        // Builds the list before the screen is used, so m_files and m_btFiles exist for OnUpdate.
        OnRefresh();

        // Closes the crafting screen and opens the inventory in its closed state as part of
        // showing this screen.
        SScreenCrafting.Close();
        SScreenInventory.Inst.Open(false);
    }

    // -------------------------------------------------------------------------------- 
    protected override void OnUpdate()
    {
        // Btn
        if (m_btBack.IsClicked() || SInputs.IsEscapePressedInScreen(this))
        {
            Deactivate(true);
        }
        if (m_btDelete.IsClicked())
        {
            SSingletonScreen<SScreenPopup>.Inst.Show(OnDeleteConfirmed, "SAVE_CONFIRM_DELETE", "COMMON_YES", "COMMON_CANCEL");
        }

        // Mode
        string mode = SOutgame.ModNamesCustom[m_guiMode.DropDown.m_selection];
        // When the chosen mode differs from the active one, the mode switches and the list reloads
        // for it.
        if (m_guiMode.IsVisible() && mode != SOutgame.Mode.m_name)
        {
            SOutgame.SetModeIFN(mode);
            OnRefresh();
        }

        if (m_isSaveMode)
        {
            if (m_btQuickSave.IsClicked())
                SGameStartEnd.SaveGame(SDataSave.SaveType.QuickSave);
            // Overwriting an existing file needs a selected row and a confirmation.
            if (m_btSave.IsClicked() && m_selection >= 0)
                SSingletonScreen<SScreenPopup>.Inst.Show(OnSaveConfirmed, "SAVE_CONFIRM_OVERWRITE", "COMMON_YES", "COMMON_CANCEL");
            // The last row is the "[New Save]" entry only in save mode; it asks for a name through
            // the popup's input field.
            if (m_btFiles[m_btFiles.Length - 1].IsClicked())
                SSingletonScreen<SScreenPopup>.Inst.Show(OnNewSaveConfirmed, "SAVE_ENTER_NAME", "COMMON_OK", "COMMON_CANCEL", true);
        }
        else
        {
            // The quick-load key works too, in load mode only.
            if (m_btQuickSave.IsClicked() || SInputs.qload.IsKeyDown())
                SGameStartEnd.LoadGame(SOutgame.Mode.m_name);
            if (m_btSave.IsClicked() && m_selection >= 0)
                SGameStartEnd.LoadGame(SOutgame.Mode.m_name, Path.GetFileNameWithoutExtension(m_files[m_selection].Name));
        }

        // Btn files
        for (int i = 0; i < m_files.Length; i++)
        {
            // Only file rows can be selected; the new-save row is outside this loop.
            if (m_btFiles[i].IsClicked()) m_selection = i;
        }

        // Disable bt not save
        for (int i = 0; i < m_btFiles.Length; i++)
        {
            // The selected row is marked by its background.
            m_btFiles[i].m_hasBackground = m_selection == i;
        }
        m_btSave.SetLocked(m_selection < 0);
        m_btDelete.SetLocked(m_selection < 0);
    }

    // -------------------------------------------------------------------------------- 
    private void OnDeleteConfirmed()
    {
        // Deletes the selected file, clears the selection, then rebuilds the list.
        SDataSave.Inst.DeleteSave(m_files[m_selection]);
        m_selection = -1;
        OnRefresh();
    }

    // -------------------------------------------------------------------------------- 
    private void OnSaveConfirmed()
    {
        // Saves over the selected file under its existing name.
        SGameStartEnd.SaveGame(SDataSave.SaveType.Named, Path.GetFileNameWithoutExtension(m_files[m_selection].Name));
    }

    // -------------------------------------------------------------------------------- 
    private void OnNewSaveConfirmed()
    {
        string name = SSingletonScreen<SScreenPopup>.Inst.GetInput();
        // A name with characters not allowed in file names, or one that is blank after trimming,
        // is refused with an info popup; nothing is saved.
        if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Trim().Length == 0)
        {
            Debug.LogError("- File [" + name + "] is invalid");
            SSingletonScreen<SScreenPopup>.Inst.Show(null, "SAVE_INVALID", "COMMON_OK");
            return;
        }
        SGameStartEnd.SaveGame(SDataSave.SaveType.Named, name);
    }

    // -------------------------------------------------------------------------------- 
    private void OnRefresh()
    {
        Debug.Log("- Refresh game list, for mode = " + SOutgame.Mode.m_name);

        // Clear
        m_scrollFiles.GetScrollChild().ClearChildren();

        // Load games
        m_files = SDataSave.Inst.GetFilesByDate("*.save");
        // A new list (another mode's) has other rows, so no row stays selected.
        m_selection = -1;

        // One button per file, plus one for a new save in save mode.
        m_btFiles = new CGuiButton[m_files.Length + (m_isSaveMode ? 1 : 0)];
        // Each row is 80 high, so for example 5 rows give a scroll zone of 400.
        m_scrollFiles.m_zoneHeight = m_btFiles.Length * 80;

        // Pas de QuickLoad s'il n'y a pas de save
        if (!m_isSaveMode)
        {
            // In load mode, Quick Load is locked when there are no saves.
            m_btQuickSave.SetLocked(m_files.Length == 0);
        }

        // Buttons
        for (int i = 0; i < m_btFiles.Length; i++)
        {
            // Rows are placed from the top down in reverse index order: with 3 rows, index 2 is at
            // 0 and index 0 at -160, so the new-save row, being last, is at the top.
            m_btFiles[i] = new CGuiButton(this, m_scrollFiles.GetScrollChild(), EAnchor.UpperLeft, 0, -(m_btFiles.Length - 1 - i) * 80, EAnchor.UpperLeft);
            m_btFiles[i].m_width = 930; m_btFiles[i].m_isCentered = false; m_btFiles[i].m_hasBackground = false;
            // File rows show the last write time and the name without extension.
            if (i < m_files.Length) m_btFiles[i].SetText(" • " + m_files[i].LastWriteTime + " : " + Path.GetFileNameWithoutExtension(m_files[i].Name), true);
            else m_btFiles[i].SetText(" • [New Save]", true);
        }
    }
    #endregion
}
