/*
 * Chooses and runs timed environment events on top of a default environment. The state is shared
 * through GVars (the current event id number and its start time) plus a history of recently
 * triggered ids kept here. GetEnvironmentCurrent derives the active environment from that state.
 * OnUpdateSimu calls OnStart whenever the active environment changes. When the current event has
 * ended or none exists, the server or a solo game picks and schedules the next one, and the
 * running event is updated each step.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Environment manager
/// </summary>
public class SEnvironment : SSingleton<SEnvironment>
{
    #region internal
    /// <summary>
    /// Sets the shared static timers on CEnvironment to float.MinValue, far before any simulation
    /// time.
    /// </summary>
    internal void OnLoad()
    {
        CEnvironment.m_lastTimeFired = float.MinValue;
        CEnvironment.m_lastTimeShake = float.MinValue;
    }
    internal void Clean()
    {
        m_lastEvents.Clear();
    }

    protected override void OnInit()
    {

    }
    #endregion

    #region public
    public static CEnvironment GetEnvironmentCurrent()
    {
        // An event counts as current only after SimuTime passes its start time; before that, or
        // when there is no event, the default NORMAL environment is returned.
        CEnvironment evt = GetEvent();
        if (evt != null && GVars.SimuTime > GVars.m_eventStartTime)
            return evt;
        return Inst.m_envDefault;
    }
    /// <summary>
    /// Returns the current event
    /// </summary>
    public static CEnvironment GetEvent()
    {
        return SDataLua.GetDesc<CEnvironment>(GVars.m_eventIdNum);
    }
    public static float GetEventStartTime()
    {
        return GVars.m_eventStartTime;
    }
    public static float GetEventEndTime()
    {
        // With no event, the end time equals the start time.
        return GVars.m_eventStartTime + (GetEvent() != null ? GetEvent().m_duration : 0);
    }
    public static List<string> GetLastEvents()
    {
        return Inst.m_lastEvents;
    }
    #endregion

    #region SSingleton
    protected override void OnUpdateSimu()
    {
        // This is a reference comparison, so OnStart runs once per switch, including on the first
        // step while m_envCurrent is still null.
        if (m_envCurrent != GetEnvironmentCurrent())
        {
            Debug.Log("- Environment change at t=" + SMisc.Round(GVars.SimuTime,1) + " " + (m_envCurrent != null ? m_envCurrent.m_id : "-") + " => " + GetEnvironmentCurrent().m_id);
            m_envCurrent = GetEnvironmentCurrent();

            m_envCurrent.OnStart();
        }

        CEnvironment evt = GetEvent();

        // Start an event (all clients)
        if (G.m_debug && SInputs.GetKeyDown(KeyCode.M))
        {
            // With debug on, pressing M either clears the event id when the scheduled start is
            // under 30 s away or already past, so a new event is chosen on a later step, or else
            // moves the start to 20 s from now.
            var possibleEnvs = SDataLua.GetDescList<CEnvironment>("list_environments");

            // Start new event after a few seconds
            if(GVars.SimuTime > GVars.m_eventStartTime - 30)
            {
                // Next evt will be chosen... => reset event
                GVars.m_eventIdNum = -1;
            }
            else
            {
                GVars.m_eventStartTime = GVars.SimuTime + 20;
            }
        }

        // End event / Restart a new one (server)
        else if (evt == null || GVars.SimuTime > GVars.m_eventStartTime + evt.m_duration)
        {
            // Clients only read the GVars values that the server sets. The id is cleared even when
            // events are disabled, so no finished event stays selected.
            if (!SNetwork.IsClient()) // Client shouldn't generate new events (this must be done by server)
            {
                GVars.m_eventIdNum = -1;

                // Start new event?
                if (SOutgame.Params.m_eventsActive)
                {
                    var possibleEnvs = SDataLua.GetDescList<CEnvironment>("list_environments");
                    // m_lastEvents is ordered oldest first, because each chosen id is moved to its
                    // end below.
                    string debug = "- Last triggered events: "; m_lastEvents.ForEach(x => debug += (x + ", "));

                    // Convert last events ID to desc
                    List<CEnvironment> eventsToKick = new List<CEnvironment>();
                    // Builds a list ordered by age. History ids are mapped to descriptors first,
                    // with Find giving null for ids no longer listed. Events never triggered are
                    // then inserted at the front, so they rank as the oldest.
                    for (int i = 0; i < m_lastEvents.Count; i++)
                        eventsToKick.Add(possibleEnvs.Find(x => x.m_id == m_lastEvents[i]));

                    // Add remaining events (not yet triggered)
                    for (int i = 0; i < possibleEnvs.Count; i++)
                        if (!eventsToKick.Contains(possibleEnvs[i]))
                            eventsToKick.Insert(0, possibleEnvs[i]);

                    // Remove non-chosable events
                    eventsToKick.RemoveAll(x => x == null || x.m_minDay > GVars.m_nbNightsSurvived);
                    debug += "\n- Events to choose - filtered: "; eventsToKick.ForEach(x => debug += (x.m_id + ", "));
                    // When nothing qualifies, the id stays at -1, so evt is null on later steps
                    // and the choice is retried every step.
                    if (eventsToKick.Count == 0)
                        return;

                    // Getting the N oldest events
                    eventsToKick = eventsToKick.GetRange(0, Mathf.Min(eventsToKick.Count, Mathf.Max(2, (int)(0.3f * possibleEnvs.Count))));
                    debug += "\n- Events to choose - oldests: "; eventsToKick.ForEach(x => debug += (x.m_id + ", "));

                    // Random choice from oldests
                    CEnvironment newEnv = eventsToKick[UnityEngine.Random.Range(0, eventsToKick.Count)];
                    GVars.m_eventIdNum = newEnv.m_idNum;
                    // Moving the chosen id to the end keeps the history free of duplicates and
                    // ordered oldest first.
                    m_lastEvents.RemoveAll(x => x == newEnv.m_id);
                    m_lastEvents.Add(newEnv.m_id);

                    // A night event targets clock 1 when the clock is below 0.5 and clock 2
                    // otherwise, minus half a night. For example, clock 0.3 gives 0.7 day lengths
                    // ahead and clock 0.7 gives 1.3. A day event starts 0.5 to 0.6 of a day after
                    // the next wrap, and other events start after a random delay between the
                    // configured min and max.
                    if (newEnv.m_isNightEnv)
                        GVars.m_eventStartTime = GVars.SimuTime + SOutgame.Params.m_dayDurationTotal * ((GVars.m_clock < 0.5f ? 1 : 2) - GVars.m_clock) - 0.5f * SOutgame.Params.m_nightDuration;
                    else if (newEnv.m_isDayEnv)
                        GVars.m_eventStartTime = GVars.SimuTime + SOutgame.Params.m_dayDurationTotal * (1 - GVars.m_clock + UnityEngine.Random.Range(0.5f, 0.6f));
                    else
                        GVars.m_eventStartTime = GVars.SimuTime + UnityEngine.Random.Range(SOutgame.Params.m_eventsDelayMin, SOutgame.Params.m_eventsDelayMax);

                    // Reset is called on the descriptor from SDataLua before it becomes current.
                    newEnv.Reset();
                    debug += "\n- New Event chosen at t=" + SMisc.Round(GVars.SimuTime, 1) + ": " + newEnv.m_id + " occuring at t=" + GVars.m_eventStartTime;
                    Debug.Log(debug);
                }
            }
        }

        // Update event propagation
        if (evt != null && GVars.SimuTime > GVars.m_eventStartTime)
            evt.Update();
    }
    #endregion

    #region private and internal
    /// <summary>
    /// The last environment that OnStart was called on; it is compared each step to detect a
    /// switch.
    /// </summary>
    CEnvironment m_envCurrent;
    /// <summary>
    /// The fallback returned whenever no event is active.
    /// </summary>
    CEnvironment m_envDefault = new CEnvironment() { m_id = "NORMAL" };

    /// <summary>
    /// Ids of triggered events, oldest first, with no duplicates.
    /// </summary>
    List<string> m_lastEvents = new List<string>();
    #endregion
}
