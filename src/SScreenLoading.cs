/*
 * Sets the single loading label either verbatim or as the localized LOADING string filled with a
 * percentage and an optional localized step name; a null textId gives an empty step.
 */
using UnityEngine;

// Screen loading.
public class SScreenLoading : SSingletonScreen<SScreenLoading>
{
    public CGuiBitmap m_bmpBack;
    public CGuiPanel m_btPanel;
    public CGuiText m_txtLoading;

    // Refresh
    public void Refresh(string text)
    {
        m_txtLoading.m_str.Set(text);
    }

    // Refresh
    public void Refresh(int percent, string textId = null)
    {
        m_txtLoading.m_str.Set(SLoc.GetText("LOADING", false, SResources.GetCachedText("{1}", percent), textId != null ? SLoc.GetText(textId) : string.Empty));
    }
}
