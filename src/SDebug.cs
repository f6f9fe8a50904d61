/*
 * A singleton that holds debug helpers: an indent string for nested log output, named timers,
 * per-message network counters and dev-mode controls. BeginFPS/EndFPS and UpdateNetworkStats fill
 * dictionaries that UpdateFPS reads. When more than ten seconds of real time have passed since its
 * last report, UpdateFPS logs averages and then clears the counters. OnUpdate lets dev mode shift
 * the clock and move the player, and sets a move lock that any movement input, or leaving dev
 * mode, releases.
 */
using UnityEngine;
using System.Collections.Generic;

public class SDebug : SSingleton<SDebug>
{
    #region Debug
    string m_logTabs = string.Empty;
    static public string Tabs  { get { return Inst.m_logTabs    ; } }
    /// <summary>
    /// Returns the indent as it was, then adds a tab, so the caller's line stays at the outer level
    /// and later lines go one level deeper. Pair each call with TabsEnd.
    /// </summary>
    static public string TabsBegin { get { string res=Inst.m_logTabs; Inst.m_logTabs+="\t"; return res; } }
    /// <summary>
    /// Removes one tab and returns the shorter string. When the indent is already empty it warns
    /// and returns empty, so Remove is never called with index -1.
    /// </summary>
    static public string TabsEnd { get { if (Inst.m_logTabs==string.Empty) { Debug.LogWarning("- Calls TabsEnd with empty tabs"); return string.Empty; } return Inst.m_logTabs=Inst.m_logTabs.Remove(Inst.m_logTabs.Length-1); } }
    #endregion

    #region Stats
    private int m_statsFramesNb = 0;
    private StringFast m_statsString = new StringFast(1024);
    /// <summary>
    /// Starting at -1 makes the first report fire once real time passes 9 seconds, with frames
    /// counted since startup.
    /// </summary>
    private float m_statsTimeStart = -1;
    private Dictionary<string, float> m_fpsTimesStart = new Dictionary<string, float>();
    private Dictionary<string, float> m_fpsTimesCumulated = new Dictionary<string, float>();
    private Dictionary<SMessageBase, int> m_messagesNb = new Dictionary<SMessageBase, int>();
    private Dictionary<SMessageBase, int> m_messagesSize = new Dictionary<SMessageBase, int>();

    static public void BeginFPS(string name) { Inst.m_fpsTimesStart[name] = Time.realtimeSinceStartup; }

    static public void EndFPS(string name, float duration=float.MinValue)
    {
        // The float.MinValue default means measure from BeginFPS, so that name must have been
        // started or the dictionary lookup throws.
        if (duration==float.MinValue) duration = Time.realtimeSinceStartup - Inst.m_fpsTimesStart[name];
        // Durations add up across calls until UpdateFPS clears them at the end of each report
        // window.
        if (!Inst.m_fpsTimesCumulated.ContainsKey(name)) Inst.m_fpsTimesCumulated[name] = 0; 
        Inst.m_fpsTimesCumulated[name] += duration;
    }

    static public bool IsDevMode()
    {
        return G.m_debug||(SOutgame.Params!=null&&SOutgame.Params.m_devMode);
    }

    #endregion

    #region DevMode
    bool m_isDevModeMoveLock = false;

    static public bool IsDevMoveLocked() { return Inst.m_isDevModeMoveLock; }

    // Dev
    internal void UpdateNetworkStats(SMessageBase message, int size)
    {
        int nb=0;
        // The first time a message key is seen, its count starts at 1 and its total at this size.
        if (!m_messagesNb.TryGetValue(message, out nb))
        {
            m_messagesNb[message]=1;
            m_messagesSize[message]=size;
        }
        else
        {
            m_messagesNb[message]++;
            m_messagesSize[message]+=size;
        }
    }

    protected override void OnUpdate()
    {
        if (IsDevMode()&&G.m_player!=null)
        {
            if (Input.GetKeyDown(KeyCode.PageUp)) GVars.m_clock += 0.1f;
            if (Input.GetKeyDown(KeyCode.PageDown)) GVars.m_clock -= 0.1f;

            // Moves the clock onto a point set by the night half-duration: the gap from the
            // current clock to the target is wrapped by SMisc.Modulo with period 1 and then added.
            if (Input.GetKeyDown(KeyCode.Home)) GVars.m_clock  += SMisc.Modulo(-1.05f * SGame.GetNightClockHalfDuration() - GVars.m_clock, 1);
            if (Input.GetKeyDown(KeyCode.End)) GVars.m_clock  += SMisc.Modulo(+0.95f * SGame.GetNightClockHalfDuration() - GVars.m_clock, 1);

            Vector2 pos = G.m_player.Pos;
            if (Input.GetKey(KeyCode.Keypad4)) { G.m_player.Pos -= 100f * Vector2.right * Time.deltaTime; }
            if (Input.GetKey(KeyCode.Keypad6)) { G.m_player.Pos += 100f * Vector2.right * Time.deltaTime; }
            if (Input.GetKey(KeyCode.Keypad2)) { G.m_player.Pos -= 100f * Vector2.up * Time.deltaTime; }
            if (Input.GetKey(KeyCode.Keypad8)) { G.m_player.Pos += 100f * Vector2.up * Time.deltaTime; }
            // The lock is set only when keypad input actually changed the position this frame.
            if (pos != G.m_player.Pos) m_isDevModeMoveLock = true;

        }

        // This runs every update, even outside dev mode, so the lock is always cleared once dev
        // mode is off.
        if (SInputs.left.IsKey()||SInputs.right.IsKey()||SInputs.up.IsKey()||SInputs.down.IsKey()||!IsDevMode()) m_isDevModeMoveLock=false;
    }

    public void UpdateFPS()
    {
        RunTests();
        m_statsFramesNb++;
        if (Time.realtimeSinceStartup > m_statsTimeStart + 10)
        {
            // Milliseconds per frame over the window. For example, 600 frames in 10 s gives
            // 1000*10/600 ≈ 16.7 ms, or about 60 fps.
            float dt = 1000*(Time.realtimeSinceStartup-m_statsTimeStart) / m_statsFramesNb;
            m_statsString.Clear();
            m_statsString.Append("\t\t* DT global: " ).Append(SMisc.Round(dt,1)).Append(" (").Append(SMisc.Round(1000/dt,1)).Append("fps) - ").Append(System.DateTime.Now.ToString()).Append("\n");

            foreach(KeyValuePair<string, float> entry in m_fpsTimesCumulated) 
                m_statsString.Append(entry.Key).Append(": ").Append(SMisc.Round(1000*entry.Value/m_statsFramesNb, 5)).Append("\n");
 
            
            SSingleton<SResources>.Inst.DebugDicos(m_statsString);
                        
            // GetTotalMemory(true) forces a garbage collection before measuring.
            m_statsString.Append("\nTotal Memory=").Append(SMisc.Round(System.GC.GetTotalMemory(true) / (1024f * 1024f), 3)).Append(" MB")
               .Append(" NbUnits=").Append(SUnits.Units.Count)
               .Append(" NbPickups=").Append(SPickups.Pickups.Count)
               .Append(" NbBullets=").Append(SBullets.Bullets.Count)
               ;

            if (SNetwork.IsMulti(false))
            {
                int msgSize = 0;
                int msgNb = 0;
                foreach (KeyValuePair<SMessageBase, int> kvp in m_messagesNb) { msgSize+=m_messagesSize[kvp.Key]; msgNb+=kvp.Value; }

                m_statsString.Append("\nNetwork: ").Append(SMisc.Round(msgSize/1000f, 2)).Append("kb nb=").Append(msgNb).Append(" nbFrames=").Append(m_statsFramesNb).Append("\n");
                // Strips the first eight characters of each message's ToString text before
                // printing its size and count.
                foreach (KeyValuePair<SMessageBase, int> kvp in m_messagesNb) m_statsString.Append(kvp.Key.ToString().Substring(8)).Append("=").Append(SMisc.Round(m_messagesSize[kvp.Key]/1000f, 2)).Append("kb (").Append(kvp.Value).Append("), ");
                m_statsString.Append("\n"+SSingleton<SNetworkLobbies>.Inst.GetPlayersListDebug());

            }
            // The network counters are cleared even when not in multiplayer, so totals never build
            // up across windows.
            m_messagesNb.Clear();
            m_messagesSize.Clear();

            Debug.Log(m_statsString.ToString());

            // Reset stats
            m_fpsTimesCumulated.Clear();
            m_statsFramesNb = 0;
            // The next ten-second window starts now.
            m_statsTimeStart = Time.realtimeSinceStartup;
        }
    }
#endregion

    private delegate string Test(CBuffer buffer);

    void RunTests()
    {
    }

    public void DebugWiki()
    {
    }


}
