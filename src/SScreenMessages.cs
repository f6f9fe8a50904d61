/*
 * Draws timed on-screen messages plus two overlays: a black cinematic fade and a countdown for the
 * upcoming or current environment event. AddMessage queues a CGuiMessage stamped with the current
 * time. Each OnUpdate first drops messages whose duration has passed, then draws the remaining
 * ones as immediate-mode text at the parent's centre plus their offset. Each message is faded in
 * and out by its own timings. Clean and ClearMessages both empty the queue.
 */
using System.Collections.Generic;
using UnityEngine;

// SScreenMessages
public class SScreenMessages : SSingletonScreen<SScreenMessages>
{
    public CGuiBitmap m_bmpCinematicsBlack;
    public CGuiBasic m_guiMessagesParent;
    public CGuiText m_guiEnvironment;

    // Messages
    public enum MessageType { Red, Normal }
    public class CGuiMessage
    {
        public float m_startTime;
        public string m_text;
        public MessageType m_type;
        public Vector2 m_guiPosOffset;
        public float m_duration;
        public float m_fadein;
        public float m_fadeout;

        /// Ctor
        public CGuiMessage(string text, MessageType type, Vector2 guiPos, float duration, float fadein, float fadeout)
        {
            m_text = text;
            m_guiPosOffset = guiPos;
            // The start time comes from GetTimeRealF, while OnUpdate measures each message's age
            // against SMain.TimeFrame.
            m_startTime = SSingletonMono<SMain>.Inst.GetTimeRealF();
            m_type = type;
            m_duration = duration;
            m_fadein = fadein;
            m_fadeout = fadeout;
        }
    }
    private List<CGuiMessage> m_guiMessages = new List<CGuiMessage>();

    // AddMessage
    public void AddMessage(string text, MessageType type = MessageType.Normal, Vector2 centerOffset = default(Vector2), float duration = 1.5f, float fadein = 0.1f, float fadeout = 0.3f)
    {
        // By default a message is centred, lasts 1.5, fades in over 0.1 and fades out over 0.3.
        // The fade-out is counted back from the end, so the total lifetime is just the duration.
        m_guiMessages.Add(new CGuiMessage(text, type, centerOffset, duration, fadein, fadeout));
    }

    // Clean
    public void Clean()
    {
        m_guiMessages.Clear();
    }

    // ClearMessages
    public void ClearMessages()
    {
        m_guiMessages.Clear();
    }

    // GetNbMessages
    public int GetNbMessages()
    {
        return m_guiMessages.Count;
    }

    // OnInit
    protected override void OnInit()
    {
    }

    // OnUpdate
    protected override void OnUpdate()
    {
        // Update cinematic black.
        m_bmpCinematicsBlack.SetVisible(SGame.CinematicBlackAlpha != 0);
        m_bmpCinematicsBlack.SetColor(new Color(0, 0, 0, SGame.CinematicBlackAlpha));

        // Update environment.
        CEnvironment envEvent = SEnvironment.GetEvent();
        // The environment label appears from 30 before the event start and stays hidden when there
        // is no event.
        if (GVars.SimuTime < (SEnvironment.GetEventStartTime() - 30) || envEvent == null)
            m_guiEnvironment.SetVisible(false);
        else if (envEvent != null)
        {
            m_guiEnvironment.SetVisible(true);
            if (GVars.SimuTime < SEnvironment.GetEventStartTime())
                m_guiEnvironment.SetText(SLoc.GetText("ENV_EXPECTED", false, SLoc.GetText("ENV_" + envEvent.m_id), SResources.GetCachedText("{1}", (int)(SEnvironment.GetEventStartTime() - GVars.SimuTime + 1))));
            else
                m_guiEnvironment.SetText(SLoc.GetText("ENV_ONGOING", false, SLoc.GetText("ENV_" + envEvent.m_id), SResources.GetCachedText("{1}", (int)(SEnvironment.GetEventEndTime() - GVars.SimuTime + 1))));
        }

        // Clean dead ones.
        m_guiMessages.RemoveAll((CGuiMessage x) => { return SMain.TimeFrame > x.m_startTime + x.m_duration; });

        // Update GUI messages.
        for (int i = 0; i < m_guiMessages.Count; ++i)
        {
            CGuiMessage msg = m_guiMessages[i];
            // Fade.
            float alpha = Mathf.Clamp01((SMain.TimeFrame - msg.m_startTime) / msg.m_fadein) *
                          Mathf.Clamp01(((msg.m_startTime + msg.m_duration - SMain.TimeFrame) / msg.m_fadeout));
            // Position and color.
            Vector2 center = m_guiMessagesParent.GetCenter() + msg.m_guiPosOffset;
            Color col;
            switch (msg.m_type)
            {
                case MessageType.Normal: col = GColors.m_textBlue.Color; break;
                case MessageType.Red: col = GColors.m_textRed.Color; break;
                // Any other type value falls back to white.
                default: col = GColors.m_textWhite.Color; break;
            }
            // The text is drawn at size 30 with the outline font on every frame, so a message is
            // visible only while it remains in the list.
            CMesh<CMeshText>.Get(this).DrawGui(msg.m_text, center, 30, EAnchor.Center, GetColorAlphaModified(col, alpha), CMeshText.FontFamily.Outline, TextAlignment.Center);
        }
    }

    // OnPostUpdate
    protected override void OnPostUpdate()
    {
    }
}
