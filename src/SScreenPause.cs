/*
 * Runs the in-game pause menu: it pauses the game in single-player, locks save and load for
 * network clients, and opens the save, load, help, options or confirmation-popup screens from its
 * buttons. Back, Escape or a confirmed quit goes through ClosePause, which unpauses before
 * closing, and quitting then returns to the home screen.
 */
using UnityEngine;

// -------------------------------------------------------------------------------
// -------------------------------------------------------------------------------
public class SScreenPause : SSingletonScreen<SScreenPause>
{
    public CGuiBitmap m_bmpBack;
    public CGuiPanel m_btPanel;
    public CGuiButton m_btBack;
    public CGuiButton m_btSave, m_btLoad, m_btHelp, m_btOptions, m_btQuit;

    // -------------------------------------------------------------------------------- 
    protected override void OnActivate()
    {
        // Pauses only when not in a multiplayer session; in multiplayer the game keeps running
        // behind the menu.
        SMain.IsPaused = !SNetwork.IsMulti(true);
    }

    // -------------------------------------------------------------------------------- 
    protected override void OnUpdate()
    {
        // The backdrop is opaque while time is stopped and half-transparent otherwise, which
        // matches whether the game actually paused.
        m_bmpBack.SetColor(new Color(1, 1, 1, Time.timeScale == 0 ? 1 : 0.5f));

        // Lock
        m_btSave.SetLocked(SNetwork.IsClient());
        m_btLoad.SetLocked(SNetwork.IsClient());

        // Btn
        if (m_btBack.IsClicked() || SInputs.IsEscapePressedInScreen(this))
        {
            ClosePause();
        }
        if (m_btSave.IsClicked())
        {
            // Opens the save screen in save mode when the game allows saving; otherwise the pause
            // closes instead.
            if (SSingleton<SGame>.Inst.CheckSave(true)) SSingletonScreen<SScreenSave>.Inst.Open(true);
            else ClosePause();
        }
        if (m_btLoad.IsClicked())
        {
            SSingletonScreen<SScreenSave>.Inst.Open(false);
        }
        // The help key also works, but not while input is locked.
        if (m_btHelp.IsClicked() || (SInputs.help.IsKeyDown() && !IsInputLocked()))
        {
            SSingletonScreen<SScreenHelp>.Inst.Activate(false);
        }
        if (m_btOptions.IsClicked())
        {
            SSingletonScreen<SScreenOptions>.Inst.Activate(false);
        }
        if (m_btQuit.IsClicked())
        {
            // Quit goes through a confirmation popup; OnQuitConfirmed runs only when the player
            // accepts.
            SSingletonScreen<SScreenPopup>.Inst.Show(OnQuitConfirmed, "QUIT_CONFIRM", "COMMON_OK", "COMMON_CANCEL");
        }
    }

    // -------------------------------------------------------------------------------- 
    private void ClosePause()
    {
        // Clears the pause before closing, so every exit path leaves the game running.
        SMain.IsPaused = false;
        Deactivate(true);
    }

    // -------------------------------------------------------------------------------- 
    private void OnQuitConfirmed()
    {
        // Unpauses and closes first, then quits the game and shows the home screen.
        ClosePause();
        SGameStartEnd.QuitGame(true);
        SSingletonScreen<SScreenHome>.Inst.Activate(false);
    }
}
