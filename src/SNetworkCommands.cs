/*
 * Parses chat input that begins with a slash into a command word and an optional argument, then
 * acts on world, unit, param or lobby state, mostly reporting results in the chat HUD.
 * ProcessCommand also runs on peers that receive the chat message, so its branches check whether
 * the sender is the local player or the host to decide who acts and who sees output. TabCommand
 * completes player names, param field names or environment ids through TabOnList. MoveInHistory
 * steps through commands the local player has typed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class SNetworkCommands : SSingleton<SNetworkCommands>
{
    /// <summary>
    /// Commands typed locally, oldest first. After each new entry m_historyIndex is set one past
    /// the end, so the first step back lands on the newest command.
    /// </summary>
    private List<string> m_historyCommands = new List<string>();
    private int m_historyIndex;

    /// <summary>
    /// Returns the input unchanged when the history is empty; otherwise moves the index and returns
    /// that entry, replacing whatever was typed.
    /// </summary>
    internal string MoveInHistory(string input, bool back)
    {
        if (m_historyCommands.Count == 0)
            return input;

        // Example: three entries and index 3 after typing. Going back gives clamp(2, 0, 2) = 2,
        // the newest entry. Further steps back stop at 0 and steps forward stop at 2, so this
        // never returns to an empty line.
        m_historyIndex = Mathf.Clamp(m_historyIndex + (back ? -1 : 1), 0, m_historyCommands.Count - 1);
        return m_historyCommands[m_historyIndex];
    }

    internal string TabCommand(string input)
    {
        // Splits on the first space only: "/kick Big Bob" gives command "/kick" and arg "Big Bob".
        string[] args = input.Split(new char[] { ' ' }, 2);
        string command = args[0];
        string arg = (args.Length == 2) ? args[1].Trim() : string.Empty;
        UnityEngine.Debug.Log("- Process Tab on command=[" + command + "] arg=[" + arg + "]");

        // /kick and /ban build the same list of player names, sorted so that Tab cycles through
        // them alphabetically.
        if (command == "/kick")
        {
            List<string> argList = new List<string>();
            for (int i = 0; i < SNetwork.Players.Count; i++)
                argList.Add(SNetwork.Players[i].m_name);
            argList.Sort();
            return TabOnList(input, command, arg, argList);
        }
        else if (command == "/ban")
        {
            List<string> argList = new List<string>();
            for (int i = 0; i < SNetwork.Players.Count; i++)
                argList.Add(SNetwork.Players[i].m_name);
            argList.Sort();
            return TabOnList(input, command, arg, argList);
        }
        else if (command == "/param")
        {
            // Param names are the public fields of the current params object, read through
            // reflection and left in the order GetFields returns them, without sorting.
            FieldInfo[] fieldInfos = SOutgame.Params.GetType().GetFields();
            List<string> argList = new List<string>();
            for (int i = 0; i < fieldInfos.Length; i++)
                argList.Add(fieldInfos[i].Name);
            return TabOnList(input, command, arg, argList);
        }
        else if (command == "/event")
        {
            List<CEnvironment> environments = SDataLua.GetDescList<CEnvironment>("list_environments");
            List<string> argList = environments.ConvertAll<string>(x => x.m_id);
            return TabOnList(input, command, arg, argList);
        }

        // Commands with no completion return the input unchanged.
        return input;
    }

    /// <summary>
    /// playerSender is the peer that sent the text. Branches use its IsMe and IsHost checks to
    /// decide whether to act, echo, or show help.
    /// </summary>
    internal void ProcessCommand(string input, CPlayer playerSender = null)
    {
        string[] args = input.Split(new char[] { ' ' }, 2);
        string command = args[0];
        string arg = (args.Length == 2) ? args[1].Trim() : string.Empty;
        // Inputs whose argument contains CHAT_PICKED are not logged; every other command logs its
        // command and argument.
        if (!arg.Contains("CHAT_PICKED"))
            UnityEngine.Debug.Log("- Process command=[" + command + "] arg=[" + arg + "]");

        // This branch does not check the sender. It leaves the lobby, quits the game, then calls
        // Activate(false) on the home and lobbies screens.
        if (command == "/allquitlobby" && SNetworkLobbies.CurrentLobby != null)
        {
            UnityEngine.Debug.Log("- Network: Quit lobby via received command from " + SNetworkLobbies.CurrentLobby.HostId);
            SSingleton<SNetworkLobbies>.Inst.QuitLobby_Local();
            SGameStartEnd.QuitGame(false);
            SSingletonScreen<SScreenHome>.Inst.Activate(false);
            SSingletonScreen<SScreenLobbies>.Inst.Activate(false);
        }
        else if (command == "/system")
        {
            // System arguments are separated by "|": a localization key followed by up to four
            // values. For CHAT_PICKED, systemArgs[1] is an index into GItems.Items and is replaced
            // by that item's name. For CHAT_DEATH_KILLED, systemArgs[2] is localized with a "U_"
            // prefix. Example: "CHAT_PICKED|12" formats the key with the name of item 12.
            string[] systemArgs = arg.Split(new char[] { '|' });
            int systemArgsLength = systemArgs.Length;
            if (systemArgs[0] == "CHAT_PICKED")
                systemArgs[1] = GItems.Items[Int32.Parse(systemArgs[1])].Name;
            if (systemArgs[0] == "CHAT_DEATH_KILLED")
                systemArgs[2] = SLoc.GetText("U_" + systemArgs[2]);

            // Missing slots are passed as null; elements after the fifth are ignored.
            string text = SLoc.GetText(systemArgs[0], false, (systemArgsLength > 1) ? systemArgs[1] : null, (systemArgsLength > 2) ? systemArgs[2] : null, (systemArgsLength > 3) ? systemArgs[3] : null, (systemArgsLength > 4) ? systemArgs[4] : null);
            SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, text, false);
        }
        else
        {
            // Only commands the local player typed enter the history and are echoed to the local
            // chat.
            if (playerSender.IsMe()) // add to my command history
            {
                m_historyCommands.Add(input);
                m_historyIndex = m_historyCommands.Count;
                SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, input, true);
            }

            // Host-only. When a non-host sends it, this condition fails, no later branch matches
            // "/ban", and the final else shows the full command list to the local sender.
            if (command == "/ban" && playerSender.IsHost())
            {
                // The name must exactly match a known player's name, using case-sensitive Equals.
                if (arg != string.Empty && SNetwork.Players.Find(x => x.m_name.Equals(arg)) != null)
                {
                    SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, arg + " has been banned by host (inventory given to host)", false);
                    // Only the host's own peer records the ban. Every peer shows the notice, and
                    // the peer whose local player has that name shows the popup that quits.
                    if (playerSender.IsMe())
                        SSingleton<SNetworkLobbies>.Inst.AddBannedPlayer(arg);
                    if (SNetwork.GetMyPlayer().m_name.Equals(arg))
                        SSingletonScreen<SScreenPopup>.Inst.Show(OnKicked_QuitGame, "MESSAGE_BANNED", "COMMON_OK");
                }
                else
                    DrawHelp_IfSenderIsMe(command, playerSender);
            }
            else if (command == "/cleardaycounter")
            {
                GVars.m_nbNightsSurvived = 0;
            }
            else if (command == "/clearminimap")
            {
                // Clears the mapped flag on every cell, then rebuilds the minimap from those
                // flags. /clearminimapfog does the same with the flag set instead.
                for (int i = 0; i < SWorld.Gs.x; i++)
                    for (int j = 0; j < SWorld.Gs.y; j++)
                        SWorld.Grid[i, j].SetFlag(CCell.Flag_IsMapped, false);
                SSingleton<SMinimap>.Inst.ReloadMinimapWorld();
            }
            else if (command == "/clearminimapfog")
            {
                for (int i = 0; i < SWorld.Gs.x; i++)
                    for (int j = 0; j < SWorld.Gs.y; j++)
                        SWorld.Grid[i, j].SetFlag(CCell.Flag_IsMapped, true);
                SSingleton<SMinimap>.Inst.ReloadMinimapWorld();
            }
            else if (command == "/clearbosses")
            {
                // Rebuilds m_bossAreas with one "codename:-100:-100" entry per boss descriptor,
                // joined by "|"; the Substring removes the trailing separator. Example: bosses A
                // and B give "A:-100:-100|B:-100:-100".
                GVars.m_bossAreas = string.Empty;
                foreach (CUnit.CDesc uDesc in GUnits.UDescs)
                    if (uDesc is CUnitBoss.CDesc)
                        GVars.m_bossAreas += uDesc.m_codeName + ":-100:-100|";
                GVars.m_bossAreas = GVars.m_bossAreas.Substring(0, GVars.m_bossAreas.Length - 1);

                // The areas are reloaded from the string just built before the live bosses are
                // damaged.
                SSingleton<SDataSave>.Inst.LoadCustomBossesAreas();

                for (int i = 0; i < SUnits.Units.Count; i++)
                    if (SUnits.Units[i] is CUnitBoss)
                        SUnits.Units[i].Damage(SUnits.Units[i].GetHpMax() * 2.0f, null, false, string.Empty);

                SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "All bosses have been killed and their lair area deleted.", false);
            }
            else if (command == "/clearkills")
            {
                // Keeps only the kill records for the firefly and hound species and removes all
                // others.
                SSingleton<SUnits>.Inst.SpeciesKilled.RemoveAll(x => x.m_uDesc != GUnits.firefly && x.m_uDesc != GUnits.hound);
            }
            else if (command == "/event")
            {
                // The environment must match by exact id; an empty or unknown id shows the usage
                // help to the local sender.
                CEnvironment env = SDataLua.GetDescList<CEnvironment>("list_environments").Find(x => x.m_id.Equals(arg));
                if (arg != string.Empty && env != null)
                {
                    SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, SLoc.GetText("ENV_" + env.m_id) + " event has been triggered", false);
                    GVars.m_eventIdNum = env.m_idNum;
                    // Schedules the event 30 units of GVars.SimuTime from now, the 30s promised in
                    // the help text.
                    GVars.m_eventStartTime = GVars.SimuTime + 30.0f;
                    // Achievements are locked the first time such a command runs, and the notice
                    // appears only on that transition.
                    if (!GVars.m_achievementsLocked)
                    {
                        GVars.m_achievementsLocked = true;
                        SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "Achievements have been deactivated in this game", false);
                    }
                }
                else
                    DrawHelp_IfSenderIsMe(command, playerSender);
            }
            else if (command == "/find")
            {
                // Matches item code names case-insensitively as substrings, first across every
                // grid cell and then across active pickups. Every match is counted but only the
                // first 10 are printed. Example: 13 matches print 10 lines, then "3 more
                // objects...".
                int nbFound = 0;
                for (int i = 0; i < SWorld.Gs.x; i++)
                {
                    for (int j = 0; j < SWorld.Gs.y; j++)
                    {
                        CItemCell itemCell = SSingleton<SWorld>.Inst.GetCellContent(new int2(i, j));
                        if (itemCell != null && itemCell.m_codeName.ToLower().Contains(arg.ToLower()))
                        {
                            // The post-increment compares the count as it was before this match,
                            // so matches number 0 through 9 are printed.
                            if (nbFound++ < 10)
                                SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "- " + itemCell.m_codeName + " found at " + i + ":" + j, false);
                        }
                    }
                }
                for (int i = 0; i < SPickups.Pickups.Count; i++)
                {
                    if (SPickups.Pickups[i] != null && SPickups.Pickups[i].m_active && SPickups.Pickups[i].m_item.m_codeName.ToLower().Contains(arg.ToLower()))
                    {
                        if (nbFound++ < 10)
                            SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "- " + SPickups.Pickups[i].m_item.m_codeName + " pickup found at " + SPickups.Pickups[i].m_pos);
                    }
                }
                if (nbFound > 10)
                    SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, (nbFound - 10) + " more objects containing '" + arg + "' in their name have been found");
            }
            else if (command == "/help" && SNetworkLobbies.CurrentLobby != null)
            {
                // With no current lobby, /help fails this condition and still reaches the final
                // else, which prints the same list.
                DrawHelp_IfSenderIsMe(string.Empty, playerSender, true);
            }
            else if (command == "/kick" && playerSender.IsHost())
            {
                // Unlike /ban, a kick records nothing. Only the peer whose local player has that
                // name shows the popup that quits.
                if (arg != string.Empty && SNetwork.Players.Find(x => x.m_name.Equals(arg)) != null)
                {
                    SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, arg + " has been kicked by host", false);
                    if (SNetwork.GetMyPlayer().m_name.Equals(arg))
                        SSingletonScreen<SScreenPopup>.Inst.Show(OnKicked_QuitGame, "MESSAGE_KICKED", "COMMON_OK");
                }
                else
                    DrawHelp_IfSenderIsMe(command, playerSender);
            }
            else if (command == "/killme" && playerSender.IsMe())
            {
                // Only the sender's own peer applies the damage, so peers that receive the same
                // chat do nothing. The damage exceeds max HP by 1000.
                G.m_player.Damage(G.m_player.GetHpMax() + 1000.0f, null, false, string.Empty);
            }
            else if (command == "/music")
            {
                // Reads the music source only on the peer running this and prints its clip name if
                // it is playing.
                AudioSource aus = SAudio.GetMusicAudioSource();
                if (aus != null && aus.isPlaying)
                    SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "Music played: " + aus.clip.name, false);
                else
                    SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "No music currently played", false);
            }
            else if (command == "/param")
            {
                // Syntax is "name" to read a value or "name = value" to set it. The argument is
                // split into at most three parts, so the value can contain spaces.
                FieldInfo[] fieldInfos = SOutgame.Params.GetType().GetFields();
                if (arg != string.Empty)
                {
                    string[] varEqualValue = arg.Split(new char[] { ' ' }, 3);
                    string var = varEqualValue[0];
                    string newStringValue = null;
                    FieldInfo fieldInfo = Array.Find(fieldInfos, x => x.Name == var);
                    if (varEqualValue.Length >= 2 && varEqualValue[1] == "=")
                    {
                        if (varEqualValue.Length == 3)
                            newStringValue = varEqualValue[2];
                        else if (varEqualValue.Length == 2 && fieldInfo != null && fieldInfo.FieldType == typeof(string))
                            newStringValue = string.Empty; // value was bool but has been reset
                    }
                    if (fieldInfo != null)
                    {
                        // With no new value the command is a read, and the value is printed only
                        // on the local sender's peer.
                        if (newStringValue == null)
                        {
                            if (playerSender.IsMe())
                                SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, var + " = " + fieldInfo.GetValue(SOutgame.Params), false);
                        }
                        else if (playerSender.IsHost() || !SNetwork.IsMulti(true))
                        {
                            object newObject = null;
                            // Convert.ChangeType turns the text into the field's type: "5" becomes
                            // 5 for an int field. Any exception, such as "abc" for an int, leaves
                            // null and leads to the usage help.
                            try { newObject = Convert.ChangeType(newStringValue, fieldInfo.FieldType); } catch { newObject = null; };
                            if (newObject != null)
                            {
                                object oldObject = fieldInfo.GetValue(SOutgame.Params);
                                fieldInfo.SetValue(SOutgame.Params, newObject);
                                // Reads the field back after setting it so the message shows the
                                // value actually stored.
                                SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, var + " value has been modified from [" + oldObject + "] to [" + fieldInfo.GetValue(SOutgame.Params) + "]", false);
                                if (!GVars.m_achievementsLocked)
                                {
                                    GVars.m_achievementsLocked = true;
                                    SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "Achievements have been deactivated in this game", false);
                                }
                            }
                            else
                            {
                                if (playerSender.IsMe())
                                    SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "Value [" + newStringValue + "] not valid for param [" + var + "]", false);
                                DrawHelp_IfSenderIsMe(command, playerSender);
                            }
                        }
                        else
                        {
                            if (playerSender.IsMe())
                                SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "Only the host can change the params", false);
                        }
                    }
                    else
                        DrawHelp_IfSenderIsMe(command, playerSender);
                }
                else
                    DrawHelp_IfSenderIsMe(command, playerSender);
            }
            else // not supported
            {
                DrawHelp_IfSenderIsMe(string.Empty, playerSender, true);
            }
        }
    }

    /// <summary>
    /// Prints nothing unless the sender is the local player, so remote peers processing the same
    /// command stay quiet. With all set it lists every command; otherwise only the lines for the
    /// given command.
    /// </summary>
    private void DrawHelp_IfSenderIsMe(string command, CPlayer playerSender, bool all = false)
    {
        if (!playerSender.IsMe())
            return;
        SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, all ? "Commands list:" : "Command usage:");
        if (command == "/ban" || all)
            SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "<color='#afe8f5'>/ban player-name</color>: Ban a player (reset at game restart). Host only. Loop through names with (shift+) Tab key.");
        if (command == "/clearbosses" || all)
            SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "<color='#afe8f5'>/clearbosses</color>: Kill all bosses, and delete their lair/respawn area (use the Monster Gun in Dev Mode to recreate them).");
        if (command == "/cleardaycounter" || all)
            SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "<color='#afe8f5'>/cleardaycounter</color>: Reset the day counter to 1.");
        if (command == "/clearkills" || all)
            SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "<color='#afe8f5'>/clearkills</color>: Kill all bosses, and delete their lair/respawn area (use the Monster Gun in Dev Mode to recreate them).");
        if (command == "/clearminimap" || all)
            SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "<color='#afe8f5'>/clearminimap</color>: Reset the minimap, everything go back to black (useful for map creation).");
        if (command == "/clearminimapfog" || all)
            SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "<color='#afe8f5'>/clearminimapfog</color>: Remove all the fog from the minimap (useful for map creation).");
        if (command == "/event" || all)
            SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "<color='#afe8f5'>/event event-name</color>: Activate a specfic event in 30s, even if the Hazardous Environment option is disabled.");
        if (command == "/find" || all)
            SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "<color='#afe8f5'>/find item-name</color>: Find the positions of an item in the world. Item name is a part of the item code name (try 'autobuilder')");
        if (command == "/help" || all)
            SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "<color='#afe8f5'>/help</color>: Display the list of chat commands.");
        if (command == "/kick" || all)
            SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "<color='#afe8f5'>/kick player-name</color>: Kick a player. Host only. Loop through names with (shift+) Tab key.");
        if (command == "/killme" || all)
            SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "<color='#afe8f5'>/killme</color>: Kill yourself. Could be useful if you manage to get stuck in multiplayer.");
        if (command == "/music" || all)
            SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "<color='#afe8f5'>/music</color>: Write the name of the currently played music.");
        if (command == "/param" || all)
        {
            SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "<color='#afe8f5'>/param param-name</color>: Draw a param value. Loop through params with (shift+) Tab key.");
            SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "<color='#afe8f5'>/param param-name = new-value</color>: Change a param value. Host only. Use with extreme caution, please read https://digordie.gamepedia.com/Custom_Params");
        }
    }

    private string TabOnList(string input, string command, string arg, List<string> argList)
    {
        // On an exact match, moves to the next entry (or the previous one with Shift), taking
        // index ±1 modulo the count through SMisc.Modulo. Otherwise it picks the first entry that
        // starts with the argument, then the first that contains it, both case-insensitive. An
        // empty argument picks the first entry, and no match returns the input unchanged. Example:
        // [Ann, Bob, Cy] with "Cy" and no Shift gives (2 + 1) mod 3 = 0, "/kick Ann".
        int index = -1;
        if (arg != string.Empty)
        {
            index = argList.IndexOf(arg);
            if (index >= 0) // perfect match
            {
                index = SMisc.Modulo(index + ((SInputs.GetKeyShift()) ? -1 : 1), argList.Count);
                return command + " " + argList[index];
            }
            else if (index < 0) // intersection match
            {
                index = argList.FindIndex(x => x.ToLower().StartsWith(arg.ToLower()));
                if (index < 0)
                    index = argList.FindIndex(x => x.ToLower().Contains(arg.ToLower()));
                if (index >= 0)
                    return command + " " + argList[index];
            }
        }
        else // first param
        {
            index = 0;
            return command + " " + argList[0];
        }

        return input;
    }

    /// <summary>
    /// Popup callback for a kicked or banned local player. It quits the game, calls Activate(false)
    /// on the home and lobbies screens, and leaves the lobby last; /allquitlobby runs the same
    /// steps but leaves the lobby first.
    /// </summary>
    private void OnKicked_QuitGame()
    {
        SGameStartEnd.QuitGame(false);
        SSingletonScreen<SScreenHome>.Inst.Activate(false);
        SSingletonScreen<SScreenLobbies>.Inst.Activate(false);
        SSingleton<SNetworkLobbies>.Inst.QuitLobby_Local();
    }
}
