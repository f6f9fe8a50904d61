/// <summary>
/// Writes the whole game state to a single LZF-compressed binary file and reads it back in the same
/// section order, ending each section with a marker string that the load checks. Loading runs as a
/// coroutine that moves the loading screen forward and yields between steps; any failed check ends
/// it early and leaves a message in LoadingError. OnInit records the defaults of the public GVars
/// fields by reflection so that ClearVars can put them back. Quick and auto saves rotate through
/// lettered file names, reusing the oldest file once the slots are full, and after a load
/// CheckMinerals may add ore until each mineral reaches a minimum count in the camera area.
/// </summary>
public class SDataSave : SSingleton<SDataSave>
{
    /// <summary>
    /// Default value of each GVars field, keyed by field name; OnInit fills it and ClearVars reads
    /// it, so ClearVars sets nothing if OnInit has not run.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, object> dicoVarsDefaultValues = new System.Collections.Generic.Dictionary<string, object>();
    /// <summary>
    /// Sorts by last write time, oldest first; GetAutosaveName relies on index 0 being the oldest
    /// file.
    /// </summary>
    private System.Comparison<System.IO.FileInfo> fileComparer = new System.Comparison<System.IO.FileInfo>((x, y) => System.DateTime.Compare(x.LastWriteTime, y.LastWriteTime));
    /// <summary>
    /// Stays -1 until the first Save, which stores Time.frameCount here even if writing the file
    /// then fails.
    /// </summary>
    private int m_lastSaveFrame = -1;

    public enum SaveType
    {
        Named = 0,
        QuickSave = 1,
        AutoSave = 2,
    }

    /// <summary>
    /// One entry of the CheckMinerals table: the mineral to count, the material it may replace, the
    /// minimum count, and whether it must sit next to tunnel or sky.
    /// </summary>
    private struct MineralToCheck
    {
        public CItemCell m_mineral;
        public CItemCell m_mineralPrevious;
        public int m_nbMin;
        public bool m_bestInTunnel;
        public bool m_bestInSurface;
        public int m_nb;

        public MineralToCheck(CItemCell mineral, CItemCell mineralPrevious, int nbMin, bool bestInTunnel = false, bool bestInSurface = false)
        {
            m_mineral = mineral;
            m_mineralPrevious = mineralPrevious;
            m_nbMin = nbMin;
            m_bestInTunnel = bestInTunnel;
            m_bestInSurface = bestInSurface;
            m_nb = 0;
        }
    }

    /// <summary>
    /// LoadData sets this to null at its start and Check sets it when a step fails, so the caller
    /// reads it after the coroutine ends to learn whether the load failed.
    /// </summary>
    internal string LoadingError
    {
        get; private set;
    }

    internal int LastSaveFrame
    {
        get
        {
            return m_lastSaveFrame;
        }
    }

    /// <summary>
    /// GetField looks each recorded name up on GVars, and SetValue with a null target means the
    /// fields are static; every field captured by OnInit is reset.
    /// </summary>
    internal void ClearVars()
    {
        var it = dicoVarsDefaultValues.GetEnumerator();
        while (it.MoveNext())
        {
            System.Reflection.FieldInfo field = typeof(GVars).GetField(it.Current.Key);
            field.SetValue(null, it.Current.Value);
        }
    }

    /// <summary>
    /// Creates the save folder if it is missing, then returns the matching files in the order given
    /// by fileComparer.
    /// </summary>
    internal System.IO.FileInfo[] GetFilesByDate(string filter = "*.save")
    {
        System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(SOutgame.GetSaveFolder());
        if (!dir.Exists)
        {
            dir.Create();
        }
        System.IO.FileInfo[] fileInfos = dir.GetFiles(filter);
        System.Array.Sort(fileInfos, fileComparer);
        return fileInfos;
    }

    internal void DeleteSave(System.IO.FileInfo file)
    {
        file.Delete();
    }

    /// <summary>
    /// Builds the file in memory in a fixed order of sections, each followed by a marker string,
    /// and LoadData reads the same order, so adding or moving a section means changing both
    /// methods. For quick and auto saves the given name is replaced, and the name actually used is
    /// returned.
    /// </summary>
    internal string Save(SaveType saveType, string name)
    {
        UnityEngine.Debug.Log(SDebug.TabsBegin + "- Save game... ");
        GVars.m_lastSaveDate = System.DateTime.Now.ToString();
        m_lastSaveFrame = UnityEngine.Time.frameCount;
        float realtimeStart = UnityEngine.Time.realtimeSinceStartup;

        if (saveType == SaveType.QuickSave || saveType == SaveType.AutoSave)
        {
            name = GetAutosaveName(saveType);
        }

        string filename = SOutgame.GetSaveFolder() + "/" + name + ".save";
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
        System.IO.BinaryWriter w = new System.IO.BinaryWriter(memoryStream);

        // Saving the save version
        w.Write("SAVE FILE");
        w.Write(G.m_version);
        w.Write(G.m_versionBuild);
        w.Write(SOutgame.Mode.m_name);

        w.Write("Header");

        // save params
        SMisc.Serialize_Dynamic<CParams>(w, SOutgame.Params, SDataLua.GetDescParamsCopy(true));
        w.Write("Game Params Data");

        // save items
        SSingleton<SItems>.Inst.Save(w);
        SSingleton<SPickups>.Inst.Save(w);
        w.Write("Items Data");

        // save players info
        w.Write(SNetwork.Players.Count);
        for (int p = 0; p < SNetwork.Players.Count; p++)
        {
            SNetwork.Players[p].Save(w);
        }
        w.Write("Players");

        // save environments
        w.Write(SEnvironment.GetLastEvents().Count);
        for (int i = 0; i < SEnvironment.GetLastEvents().Count; i++)
        {
            w.Write(SEnvironment.GetLastEvents()[i]);
        }
        w.Write("Environments");

        // save world
        for (int x = 0; x < SWorld.Gs.x; x++)
        {
            // Before each column the stream skips an offset that SWorldDll gives for this build;
            // LoadData skips the offset for the saved build, so the two must match for a file to
            // round-trip.
            w.Seek(SSingleton<SWorldDll>.Inst.GetSaveOffset(G.m_versionBuild, x), System.IO.SeekOrigin.Current);
            for (int y = 0; y < SWorld.Gs.y; y++)
            {
                SWorld.Grid[x, y].Save(w);
            }
        }
        w.Write("World Data");

        // save units
        SSingleton<SUnits>.Inst.Save(w);
        w.Write("Units Data");

        // save vars
        SMisc.Serialize_Dynamic<GVars>(w, SSingleton<GVars>.Inst, null);
        w.Write("Vars Data");

        // write file, compressed
        byte[] compressedData = CLZF2.Compress(memoryStream.ToArray());
        memoryStream.Close();
        try
        {
            System.IO.File.WriteAllBytes(filename, compressedData);
            UnityEngine.Debug.Log(SDebug.TabsEnd + "- Game saved to " + filename + " in " + (UnityEngine.Time.realtimeSinceStartup - realtimeStart) + "s. *\n");
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogError("Cannot write save file " + ex.Message + "|" + ex.Source);
            // The popup's callback is OnErrorSave, which quits the application.
            SSingletonScreen<SScreenPopup>.Inst.Show(OnErrorSave, "MESSAGE_ERROR_SAVE", "HOME_QUIT", "LAUNCHER_PLAY", false, ex.Message, null);
        }

        return name;
    }

    private void OnErrorSave()
    {
        UnityEngine.Application.Quit();
    }

    /// <summary>
    /// Coroutine for the loading screen: each yield return null gives up a frame so the progress
    /// from 1 to 80 can show. Every Check that fails ends it with yield break and leaves the reason
    /// in LoadingError, so finishing the coroutine does not by itself mean the load worked.
    /// </summary>
    internal System.Collections.IEnumerator LoadData(string name)
    {
        SSingletonScreen<SScreenLoading>.Inst.Refresh(1, null);
        yield return null;
        LoadingError = null;

        SSingletonScreen<SScreenLoading>.Inst.Refresh(2, null);
        yield return null;

        string fileName = SOutgame.GetSaveFolder() + "/" + name + ".save";
        SSingletonScreen<SScreenLoading>.Inst.Refresh(15, null);
        yield return null;

        byte[] compressedData = System.IO.File.ReadAllBytes(fileName);
        byte[] rawData = CLZF2.Decompress(compressedData);
        // Decompress returning null is reported with the message key for files from before v0.3.
        if (!Check(rawData != null, "LOADING_ERROR_preV0.3"))
        {
            yield break;
        }
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(rawData);
        System.IO.BinaryReader r = new System.IO.BinaryReader(memoryStream);

        if (!Check(r, "SAVE FILE"))
        {
            yield break;
        }

        float version = r.ReadSingle();
        int build = r.ReadInt32();
        // Files whose build is below G.m_buildSaveMin are rejected before any game state is
        // touched.
        if (!Check(build >= G.m_buildSaveMin, "Saved file version (v" + version + " build " + build + ") not compatible with the game version (v" + G.m_version + " build " + G.m_versionBuild + ")"))
        {
            yield break;
        }

        // Read to keep the stream in step with the header that Save wrote.
        string modeName = r.ReadString();

        if (!Check(r, "Header"))
        {
            yield break;
        }

        SSingletonScreen<SScreenLoading>.Inst.Refresh(20, null);
        yield return null;

        // load params
        SOutgame.Params = SDataLua.GetDescParamsCopy(true);
        bool deserializeOk = SMisc.Deserialize_Dynamic<CParams>(memoryStream, r, SOutgame.Params);
        if (!Check(deserializeOk, "Saved params corrupted"))
        {
            yield break;
        }
        if (!Check(r, "Game Params Data"))
        {
            yield break;
        }

        // The world module and grid are reset to empty here, so the cells exist when they are
        // filled from the file below.
        SSingleton<SWorldDll>.Inst.ResetDll(SWorld.Gs);
        SSingleton<SWorld>.Inst.GenerateEmptyWorld();

        // load items and pickups
        SSingleton<SItems>.Inst.Load(r, build);
        SSingleton<SPickups>.Inst.Load(r, build);

        if (!Check(r, "Items Data"))
        {
            yield break;
        }

        // load players info
        SSingleton<SNetwork>.Inst.LoadPlayers(r, build);

        // In multiplayer the lobby player list is refreshed with the players just loaded.
        if (SNetwork.IsMulti(false))
        {
            SSingleton<SNetworkLobbies>.Inst.UpdatePlayerList();
        }

        if (!Check(r, "Players"))
        {
            yield break;
        }

        // load environments
        if (build >= 815)
        {
            SEnvironment.GetLastEvents().Clear();
            int nbEvents = r.ReadInt32();
            for (int i = 0; i < nbEvents; i++)
            {
                SEnvironment.GetLastEvents().Add(r.ReadString());
            }

            if (!Check(r, "Environments"))
            {
                yield break;
            }
        }

        // world
        int volcanoUpdateNb = 0;
        for (int x = 0; x < SWorld.Gs.x; x++)
        {
            // Skips the same per-column offset Save wrote, looked up for the build of the file.
            memoryStream.Seek(SSingleton<SWorldDll>.Inst.GetSaveOffset(build, x), System.IO.SeekOrigin.Current);
            for (int y = 0; y < SWorld.Gs.y; y++)
            {
                SWorld.Grid[x, y].Load(r, build);
                // Converts saves before build 674 outside custom mode: in columns 766 to 939 and
                // rows 790 to 849, a dirt cell whose next cell in y is empty becomes black dirt
                // with a lava background and no grass.
                if (build < 674 && !SOutgame.IsModeCustom() && x > 765 && x < 940 && y >= 790 && y < 850 && SWorld.Grid[x, y].GetContent() == GItems.dirt && SWorld.Grid[x, y + 1].GetContent() == null)
                {
                    volcanoUpdateNb++;
                    SWorld.Grid[x, y].m_contentId = GItems.dirtBlack.m_id;
                    SWorld.Grid[x, y].SetBgSurface(GSurfaces.bgLava);
                    SWorld.Grid[x, y].SetGrass(false);
                }
                // Each auto-builder machine found in a loaded cell is passed to SItems.
                if (SSingleton<SWorld>.Inst.GetCellContent(new int2(x, y)) is CItem_MachineAutoBuilder)
                {
                    SSingleton<SItems>.Inst.OnMachineAutobuilderFound(new int2(x, y));
                }
            }
            // Moves progress from 20 toward 70 every 100 columns; with 1000 columns, x = 500 gives
            // 20 + 50 * 500 / 1000 = 45.
            if (x % 100 == 0)
            {
                SSingletonScreen<SScreenLoading>.Inst.Refresh(20 + (50 * x / SWorld.Gs.x), null);
                yield return null;
            }
        }
        if (volcanoUpdateNb != 0)
        {
            UnityEngine.Debug.Log(SDebug.Tabs + "- Converted volcano dirt into black dirt (" + volcanoUpdateNb + " blocks). " + build);
        }

        if (!Check(r, "World Data"))
        {
            yield break;
        }

        // units
        SSingletonScreen<SScreenLoading>.Inst.Refresh(70, null);
        yield return null;
        SSingleton<SUnits>.Inst.Load(r, build);
        if (!Check(r, "Units Data"))
        {
            yield break;
        }

        // load vars
        GVars.m_worldTimeD = -1;
        deserializeOk = SMisc.Deserialize_Dynamic<GVars>(memoryStream, r, SSingleton<GVars>.Inst);
        if (!Check(deserializeOk, "Saved params corrupted"))
        {
            yield break;
        }
        if (!Check(r, "Vars Data"))
        {
            yield break;
        }

        UnityEngine.Debug.Log(SDebug.Tabs + "- Game '" + name + "' loaded (v=" + version + " build=" + build + " NbUnits=" + SSingleton<SUnits>.Inst.NbUnitsLoaded + ", NbPickups=" + SSingleton<SItems>.Inst.NbPickupsLoaded + ", AchievNoElectricity=" + GVars.m_achievNoElectricity + ", lavaCycleSkipped=" + GVars.m_lavaCycleSkipped + ")");
        SSingletonScreen<SScreenLoading>.Inst.Refresh(80, null);
        yield return null;

        // Runs in this order once all sections are read: the mode hook, then the optional mineral
        // top-up, then boss areas parsed from the GVars just loaded.
        SOutgame.Mode.OnLoadData(build);
        
        if (SOutgame.Params.m_checkMinerals)
        {
            CheckMinerals();
        }

        LoadCustomBossesAreas();

        yield return null;
    }

    /// <summary>
    /// Counts each mineral in a rectangle built from the camera grid rect's center and its size
    /// minus 4. For any mineral below its minimum it picks random cells and turns suitable ones
    /// into that mineral; for example, gold with 12 found of 20 gets 8 rock cells turned into gold.
    /// Entries are handled in array order and earlier counts are not recounted, so replacing rock
    /// with iron lowers rock after rock was checked.
    /// </summary>
    private void CheckMinerals()
    {
        MineralToCheck[] mineralsToCheck = new MineralToCheck[]
        {
            new MineralToCheck(GItems.dirtRed, GItems.dirt, 100, false, true),
            new MineralToCheck(GItems.dirtBlack, GItems.dirt, 100, true, false),
            new MineralToCheck(GItems.rock, GItems.dirt, 500),
            new MineralToCheck(GItems.iron, GItems.rock, 100),
            new MineralToCheck(GItems.coal, GItems.rock, 100),
            new MineralToCheck(GItems.copper, GItems.rock, 100),
            new MineralToCheck(GItems.gold, GItems.rock, 20),
            new MineralToCheck(GItems.aluminium, GItems.rock, 100),
            new MineralToCheck(GItems.rockFlying, GItems.rock, 300),
            new MineralToCheck(GItems.rockGaz, GItems.rockFlying, 100),
            new MineralToCheck(GItems.granit, GItems.rock, 500),
            new MineralToCheck(GItems.crystal, GItems.granit, 100),
            new MineralToCheck(GItems.crystalLight, GItems.crystal, 30),
            new MineralToCheck(GItems.crystalBlack, GItems.crystal, 15),
            new MineralToCheck(GItems.uranium, GItems.granit, 20),
            new MineralToCheck(GItems.titanium, GItems.granit, 200),
            new MineralToCheck(GItems.lightonium, GItems.granit, 30),
            new MineralToCheck(GItems.thorium, GItems.granit, 10),
            new MineralToCheck(GItems.sulfur, GItems.granit, 30),
            new MineralToCheck(GItems.sapphire, GItems.granit, 15),
            new MineralToCheck(GItems.diamonds, GItems.lavaOld, 15, true)
        };

        var checkRect = new RectInt(new int2(SWorld.GridRectCam.center), (int)SWorld.GridRectCam.width - 4, (int)SWorld.GridRectCam.height - 4);

        for (int i = 0; i < mineralsToCheck.Length; i++)
        {
            mineralsToCheck[i].m_nb = 0;
        }

        // count minerals
        for (int x = checkRect.x; x < checkRect.xMax; x++)
        {
            for (int y = checkRect.y; y < checkRect.yMax; y++)
            {
                CItemCell content = SSingleton<SWorld>.Inst.GetCellContent(new int2(x, y));
                if (content == null)
                {
                    continue;
                }
                for (int i = 0; i < mineralsToCheck.Length; i++)
                {
                    // Matching is by reference against the content object of each cell.
                    if (content == mineralsToCheck[i].m_mineral)
                    {
                        mineralsToCheck[i].m_nb++;
                    }
                }
            }
        }

        string log = "- Check minerals quantity in world:";
        for (int i = 0; i < mineralsToCheck.Length; i++)
        {
            // The struct is copied, so m_nb grows only in this copy, which the loop and the log
            // line use.
            MineralToCheck mineralToCheck = mineralsToCheck[i];
            int numIter = 0;
            log += "\n" + mineralToCheck.m_mineral.Name + " " + mineralToCheck.m_nb + "/" + mineralToCheck.m_nbMin;
            if (mineralToCheck.m_nb < mineralToCheck.m_nbMin)
            {
                int lastValue = mineralToCheck.m_nb;
                // The loop stops after 10,000,000 tries even if the minimum is not reached; the
                // log then shows how many cells were added.
                while (numIter++ < 10000000 && mineralToCheck.m_nb < mineralToCheck.m_nbMin)
                {
                    int2 pos = new int2(UnityEngine.Random.Range(checkRect.x, checkRect.xMax), UnityEngine.Random.Range(checkRect.y, checkRect.yMax));
                    // After 2,000,000 tries, any cell of another mineral becomes eligible, not only
                    // the previous material.
                    if (SWorld.Grid[pos.x, pos.y].m_contentId == mineralToCheck.m_mineralPrevious.m_id || (numIter > 2000000 && SWorld.Grid[pos.x, pos.y].GetContent() is CItem_Mineral && SWorld.Grid[pos.x, pos.y].m_contentId != mineralToCheck.m_mineral.m_id))
                    {
                        // Surface-only minerals need sky in one of the four neighbouring cells and
                        // tunnel-only minerals need tunnel; both limits are dropped after
                        // 1,000,000 tries.
                        if (mineralToCheck.m_bestInSurface == false || numIter >= 1000000 || SWorld.IsSky(pos + int2.right) || SWorld.IsSky(pos - int2.right) || SWorld.IsSky(pos + int2.up) || SWorld.IsSky(pos - int2.up))
                        {
                            if (mineralToCheck.m_bestInTunnel == false || numIter >= 1000000 || SWorld.IsTunnel(pos + int2.right) || SWorld.IsTunnel(pos - int2.right) || SWorld.IsTunnel(pos + int2.up) || SWorld.IsTunnel(pos - int2.up))
                            {
                                SWorld.Grid[pos.x, pos.y].m_contentId = mineralToCheck.m_mineral.m_id;
                                SWorld.Grid[pos.x, pos.y].SetGrass(false);
                                mineralToCheck.m_nb++;
                            }
                        }
                    }
                }
                log += "... \tadd " + (mineralToCheck.m_nb - lastValue) + " in " + numIter + " iterations";
            }

        }
        UnityEngine.Debug.Log(SDebug.Tabs + log);
    }

    /// <summary>
    /// Puts a readme text file in Application.persistentDataPath once, only if that folder exists
    /// and the file is not there yet.
    /// </summary>
    internal void CheckOldSaveFolder()
    {
        System.IO.DirectoryInfo dirOld = new System.IO.DirectoryInfo(UnityEngine.Application.persistentDataPath);
        string readmeFilename = dirOld.FullName + "/README - Deprecated folder.txt";
        if (dirOld.Exists && !System.IO.File.Exists(readmeFilename))
        {
            System.IO.StreamWriter sw = System.IO.File.CreateText(readmeFilename);
            sw.WriteLine("This folder is not used anymore since the v0.3 update and its save files are not compatible anymore. Please use the steam \"v0.25\" branch to continue playing them.");
            sw.WriteLine("v0.3+ saved games are now located in the [C:/Users/<username>/Documents/Dig or Die/<steamid>/Saves/Solo] folder.");
            sw.WriteLine("For any question, please use the game forum: http://steamcommunity.com/app/315460/discussions/");
            sw.Close();
        }
    }
   
    /// <summary>
    /// Parses GVars.m_bossAreas as entries separated by '|', each in the form codeName:x:y, for
    /// example "Name:12.5:40" giving (12.5, 40). An entry is skipped if it does not have three
    /// parts, if no unit description with that code name is a CUnitBoss.CDesc, or if either float
    /// fails to parse. TryParse uses the current culture.
    /// </summary>
    internal void LoadCustomBossesAreas()
    {
        var areas = GVars.m_bossAreas.Split('|');
        for (int a = 0; a < areas.Length; a++)
        {
            var words = areas[a].Split(':');
            if (words.Length == 3)
            {
                var boss = GUnits.UDescs.Find(x => x != null && x.m_codeName == words[0]) as CUnitBoss.CDesc;
                if (boss != null)
                {
                    UnityEngine.Vector2 pos = UnityEngine.Vector2.zero;
                    if (float.TryParse(words[1], out pos.x) && float.TryParse(words[2], out pos.y))
                    {
                        UnityEngine.Debug.Log("- Found custom boss pos:" + boss.m_codeName + " at " + pos);
                        boss.SetZoneCustom(pos, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads every public field of GVars through reflection and records its current value as the
    /// default that ClearVars later restores.
    /// </summary>
    protected override void OnInit()
    {
        System.Reflection.FieldInfo[] fields = typeof(GVars).GetFields();
        for (int i = 0; i < fields.Length; i++)
        {
            dicoVarsDefaultValues[fields[i].Name] = fields[i].GetValue(SSingleton<GVars>.Inst);
        }
    }

    /// <summary>
    /// Always reads one string, even on a mismatch, and on a mismatch stores "expected (found)" in
    /// LoadingError.
    /// </summary>
    private bool Check(System.IO.BinaryReader r, string checkStr)
    {
        string loadedStr = r.ReadString();
        if (loadedStr != checkStr)
        {
            LoadingError = checkStr + " (" + loadedStr + ")";
            return false;
        }

        return true;
    }
    /// <summary>
    /// Puts checkStr itself in LoadingError when the condition is false.
    /// </summary>
    private bool Check(bool condition, string checkStr)
    {
        if (!condition)
        {
            LoadingError = checkStr;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Quick saves use the letters A to C and auto saves A to E. While fewer files exist than the
    /// maximum, the first missing letter is chosen, except that quick saves take C without checking
    /// for it. Once the maximum is reached the oldest file's name is returned so that file is
    /// overwritten; with AutoSaveA to AutoSaveE all present, the one written longest ago is reused.
    /// </summary>
    private string GetAutosaveName(SaveType saveType)
    {
        bool isQuick = saveType == SaveType.QuickSave;
        string baseName = isQuick ? "QuickSave" : "AutoSave";
        // The ? wildcard matches any single character, so any file named like the base plus one
        // character counts toward the total, not only the lettered ones.
        System.IO.FileInfo[] fileInfos = GetFilesByDate(baseName + "?.save");
        int nbMax = isQuick ? 3 : 5;
        if (fileInfos.Length < nbMax)
        {
            if (System.Array.Find(fileInfos, x => x.Name.Contains(baseName + "A")) == null)
            {
                return baseName + "A";
            }
            if (System.Array.Find(fileInfos, x => x.Name.Contains(baseName + "B")) == null)
            {
                return baseName + "B";
            }
            if (isQuick)
            {
                return baseName + "C";
            }
            if (System.Array.Find(fileInfos, x => x.Name.Contains(baseName + "C")) == null)
            {
                return baseName + "C";
            }
            if (System.Array.Find(fileInfos, x => x.Name.Contains(baseName + "D")) == null)
            {
                return baseName + "D";
            }

            return baseName + "E";
        }

        return System.IO.Path.GetFileNameWithoutExtension(fileInfos[0].Name);
    }
}
