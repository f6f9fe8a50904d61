/*
 * Shows a launcher screen where the player picks a screen resolution and fullscreen mode before
 * reaching the home screen. OnInit logs the display's reported resolutions and, when either stored
 * value is negative, seeds the stored resolution from the current display. OnActivate fills the
 * drop-down in reverse order of Screen.resolutions, and OnUpdate maps the chosen entry back with
 * the inverse index. Each change is written to SDataOptions and redrawn by Refresh. The settings
 * reach the display only when Play is pressed, through SScreenOptions.SetDisplayParams.
 */
using UnityEngine;

// Screen launcher.
public class SScreenLauncher : SSingletonScreen<SScreenLauncher>
{
    public CGuiBitmap m_bmpBack;
    public CGuiBitmap m_bmpLogo;
    public CGuiButton m_btPlay;
    public CGuiText m_txtResolution;
    public CGuiDropDownList m_btResolution;
    public CGuiText m_txtFullscreen;
    public CGuiButton m_btFullscreen;

    // OnInit
    protected override void OnInit()
    {
        // Debug log the possible res.
        string str = "- Supported screen resolutions:";
        str += "Screen.currentResolution: " + Screen.currentResolution.width + ":" + Screen.currentResolution.height + "\n";
        str += "Screen.width:height: " + Screen.width + ":" + Screen.height + "\n";
        str += "SDataLocal.ResX:Y: " + SDataOptions.ResX.Value + ":" + SDataOptions.ResY.Value + "\n";
        for (int i = 0; i < Screen.resolutions.Length; ++i)
            str += "- Supported res " + i + " : " + Screen.resolutions[i].width + ":" + Screen.resolutions[i].height + "\n";
        Debug.Log(SDebug.Tabs + str);

        // Init settings.
        if (SDataOptions.ResX.Value < 0 || SDataOptions.ResY.Value < 0)
        {
            // A negative stored value marks the resolution as unset, so the display's current mode
            // is used. Both axes are replaced together even if only one of them was negative.
            SDataOptions.ResX.Value = Screen.currentResolution.width;
            SDataOptions.ResY.Value = Screen.currentResolution.height;
        }
    }

    // OnActivate
    protected override void OnActivate()
    {
        // Refresh resolution list.
        m_btResolution.m_texts.Clear();
        for (int i = 0; i < Screen.resolutions.Length; ++i)
        {
            // The list is reversed, so entry 0 shows the last element of Screen.resolutions. With
            // 3 resolutions, i = 0 reads index 2 and i = 2 reads index 0.
            Resolution item = Screen.resolutions[Screen.resolutions.Length - i - 1];
            m_btResolution.m_texts.Add(item.width + "x" + item.height);
        }
        Refresh();
    }

    // OnUpdate
    protected override void OnUpdate()
    {
        // Play.
        if (m_btPlay.IsClicked())
        {
            // The launcher is deactivated first, then the stored display options are applied, and
            // only then does the home screen open.
            Deactivate(false);
            SSingletonScreen<SScreenOptions>.Inst.SetDisplayParams();
            SSingletonScreen<SScreenHome>.Inst.Activate(true);
        }

        // Fullscreen.
        if (m_btFullscreen.IsClicked())
        {
            SDataOptions.Fullscreen.Value = !SDataOptions.Fullscreen.Value;
            Refresh();
        }

        // Resolution.
        if (m_btResolution.IsClicked())
        {
            // This undoes the reversal done in OnActivate. With 5 resolutions, selection 0 maps to
            // index 4 and selection 4 maps to index 0.
            int index = Screen.resolutions.Length - 1 - m_btResolution.m_selection;
            SDataOptions.ResX.Value = Screen.resolutions[index].width;
            SDataOptions.ResY.Value = Screen.resolutions[index].height;
            Refresh();
        }
    }

    // Refresh
    private void Refresh()
    {
        // The label shows the stored values, not the live screen size, so it reflects the pending
        // choice until Play applies it.
        m_btResolution.m_text = SDataOptions.ResX.Value + "x" + SDataOptions.ResY.Value;
        m_btFullscreen.SetText(SLoc.GetText(SDataOptions.Fullscreen.Value ? "COMMON_YES" : "COMMON_NO"), true);
    }
}
