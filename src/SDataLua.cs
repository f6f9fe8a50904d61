/*
 * Loads game descriptors from each mod's Lua scripts through MoonSharp and keeps them in static
 * per-type lists for lookup. OnInit registers the descriptor classes and a few converters and
 * global functions. For each mod it then runs the main module, snapshots params as paramsDefault,
 * lets the params module overlay values on them, and moves the resulting user globals into a table
 * named after the mod. Afterwards it clears all lists, turns every entry of every mod table into a
 * descriptor tagged with its id and mod, and files it under its direct CDesc subclass. Finally it
 * fills the mode list, writes a defaults file for each mod and selects the "Solo" mode.
 */
using MoonSharp.Interpreter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class SDataLua : SSingleton<SDataLua>
{
	/// <summary>
	/// Exact mod match without parent fallback; OnInit uses it before ModesList is filled.
	/// </summary>
	private T GetDesc<T>(string id, string mode) where T : CDesc
	{
		List<T> descs = CDesc_ListOf1Type<T>.m_list;
		return descs.Find(x => x.m_mod == mode && x.m_id == id);
	}

	//--------------------------------
	// Statics
	//--------------------------------
	public static T GetDesc<T>(string id) where T : CDesc
	{
		// Only CEnvironment lookups are logged.
		if (typeof(T) == typeof(CEnvironment))
			UnityEngine.Debug.Log("GetDesc<" + typeof(T) + "> (id=" + id + ") in current mod [" + SOutgame.Mode.m_name + "]...");

		List<T> descs = CDesc_ListOf1Type<T>.m_list;

		// Searches the current mode first and then each parent through ModesList, so the first mod
		// in the chain that defines the id wins; returns null when no mod in the chain has it.
		for(CMode mod= SOutgame.Mode; mod != null; mod = mod.m_modParent != null ? SOutgame.ModesList[mod.m_modParent] : null)
			for (int i = 0; i < descs.Count; i++)
				if (descs[i].m_id == id && descs[i].m_mod == mod.m_name)
					return descs[i];

		return null;
	}

	/// <summary>
	/// idNum counters are per descriptor type, so the same number can exist in several types; this
	/// searches only T's list.
	/// </summary>
	public static T GetDesc<T>(int idNum) where T : CDesc
	{
		List<T> descs = CDesc_ListOf1Type<T>.m_list;
		for (int i = 0; i < descs.Count; i++)
			if (descs[i].m_idNum == idNum)
				return descs[i];

		return null;
	}

	public static List<T> GetDescs_ListOf1Type<T>() where T : CDesc
	{
		// Returns the registry list itself, so changes made by callers affect every later lookup.
		return CDesc_ListOf1Type<T>.m_list;
	}

	public static List<T> GetDescList<T>(string id)
	{
		// The id must name a CDescList descriptor; GetList performs the conversion to T.
		CDescList descList = GetDesc<CDescList>(id);
		return descList.GetList<T>();
	}

	public static CParams GetDescParamsCopy(bool defaultParams = false)
	{
		// Chooses between the untouched paramsDefault snapshot and params with user changes, and
		// returns the result of Clone on it.
		return GetDesc<CParams>(defaultParams ? "paramsDefault" : "params").Clone<CParams>();
	}

	public static List<T> ConvertTable<T>(Table luaTable) where T : class
	{
		List<T> list = new List<T>();
		foreach (var desc in luaTable.Values)
		{
			// Elements that are not T are logged and added as null, so the list keeps the table's
			// length.
			T value = desc.ToObject() as T;
			if (value == null)
				UnityEngine.Debug.LogError("Lua list element " + LuaToString(desc) + " should be of type " + typeof(T));
			list.Add(value);
		}
		return list;
	}

	public static string LuaToString(object luaObj)
	{
		string str = string.Empty;
		if (luaObj is Table)
		{
			Table table = luaObj as Table;
			foreach(TablePair pair in table.Pairs)
				str += "["+pair.Key+ ", " + pair.Value+ "], ";
		}
		else if (luaObj is DynValue)
		{
			DynValue dynValue = luaObj as DynValue;
			// Only strings, numbers and userdata are rendered; any other Lua type gives "?".
			str += dynValue.Type == DataType.String ? dynValue.String : dynValue.Type == DataType.Number ? dynValue.Number.ToString() : dynValue.Type == DataType.UserData ? dynValue.ToObject().ToString() : "?";

		}
		return str;
	}

	private enum PathRoot
	{
		MyDocs,
		Streaming
	}

	private enum Subpath
	{
		Mods,
		Params
	}

	//------------------------------------

	List<Type> m_descMainTypes = new List<Type>();
	/// <summary>
	/// Set for non-custom modes by WriteDefaultParamsValues; the last such mode written decides the
	/// final value.
	/// </summary>
	public bool ParamsSoloMultiModified { get; private set; }

	protected override void OnInit()
	{
		UnityEngine.Debug.Log(SDebug.TabsBegin + "- Lua initialization...");
		
		// Register classes
		Type[] allTypes= Assembly.GetCallingAssembly().GetTypes();
		foreach(Type t in allTypes)
		{
			// Every descendant of CDesc becomes accessible from Lua, but only direct subclasses
			// get their own descriptor list below.
			if (t.IsSubclassOf(typeof(CDesc)))
			{
				UserData.RegisterType(t, InteropAccessMode.Default);
			}

			if (t.BaseType == typeof(CDesc))
				m_descMainTypes.Add(t);
		}

		// Register int2
		UserData.RegisterType<int2>(InteropAccessMode.Default);
		Script.GlobalOptions.CustomConverters.SetScriptToClrCustomConversion(DataType.Table, typeof(int2), dynVal =>
		{
			// A Lua table {x, y} uses 1-based indices; its numbers are truncated to int.
			return new int2((int)(double)dynVal.Table[1], (int)(double)dynVal.Table[2]);
		});

		// Register list of floats
		Script.GlobalOptions.CustomConverters.SetScriptToClrCustomConversion(DataType.Table, typeof(IList<float>), dynVal =>
		{
			// Converts a Lua array of numbers into a List<float> wherever IList<float> is
			// expected.
			return dynVal.Table.Values.Convert<float>(DataType.Number).ToList();
		});

		// Register functions available on lua side
		Script script = new Script();
		// These delegates become plain functions callable from every mod's scripts.
		script.Globals["int2"] = (Func<int, int, int2>)LuaInt2;
		script.Globals["Create"] = (Func<string, object>)LuaCreate;
		script.Globals["Clone"] = (Func<CDesc, CDesc>)LuaClone;
		script.Globals["Debug"] = (Action<object>)LuaDebug;
		
		// Load all descriptors
		script.Options.ScriptLoader = new MoonSharp.Interpreter.REPL.ReplInterpreterScriptLoader();
		List<string> modNames = SOutgame.ModNames;
		for (int iMod = 0; iMod < modNames.Count; ++iMod)
		{
			UnityEngine.Debug.Log(SDebug.Tabs + "- Loading lua descriptors for mod '" + modNames[iMod] + "'...");

			try
			{
				(script.Options.ScriptLoader as MoonSharp.Interpreter.Loaders.ScriptLoaderBase).ModulePaths = new string[] { GetLuaPath(PathRoot.Streaming, Subpath.Mods, modNames[iMod])/* streaming assets can't be used on android*/, GetLuaPath(PathRoot.MyDocs, Subpath.Mods, modNames[iMod]) };
				script.Call(script.RequireModule("main"));
			}
			catch (ScriptRuntimeException ex)
			{
				UnityEngine.Debug.LogError("- Lua error: " + ex.DecoratedMessage + "\n" + ex.StackTrace + "\n" + ex.Message + "\n" + ex.Source);
			}

			// copy "params" as "paramsDefault"
			script.DoString("paramsDefault = Clone(params)");

			// Load params over mod     
			try
			{
				(script.Options.ScriptLoader as MoonSharp.Interpreter.Loaders.ScriptLoaderBase).ModulePaths = new string[] { GetLuaPath(PathRoot.MyDocs, Subpath.Params, modNames[iMod]) /* <= IMPORTANT : my documents before streaming assets = keep user modifications if the file exists, not replaced in update */, GetLuaPath(PathRoot.Streaming, Subpath.Params, modNames[iMod]) };
				// Search order is reversed here so a params file in the documents folder overrides
				// the shipped one; a missing module is not treated as an error.
				DynValue paramsModule = script.RequireModule("params");
				script.Call(paramsModule);
			}
			catch (ScriptRuntimeException ex)
			{
				if (ex.Message != "module 'params' not found")
					UnityEngine.Debug.LogError("- Lua error: [" + ex.DecoratedMessage + "]\n- stack=" + ex.StackTrace + "\n- message=" + ex.Message + "\n- source=" + ex.Source + "\n- exception=" + ex.GetType());
			}


			// Userdata and uniform lists are moved out of the globals into a per-mod table, so the
			// next mod does not see them and registration can tell mods apart; functions and other
			// values stay global.
			Table modTable = new Table(script);
			foreach (TablePair g in script.Globals.Pairs)
				if (g.Value.Type == DataType.UserData || IsUserTable(g.Value))
					modTable[g.Key] = g.Value;
			// <= We can't remove user table from script.Globals while iterating
			foreach (DynValue key in modTable.Keys)
				script.Globals.Remove(key);
			script.Globals[modNames[iMod]] = modTable;
		}

		// Iterate on tables of mods to register each object in descriptor lists
		ClearAllDescs();
		// Lists are cleared first so idNum numbering restarts at 0 on each initialization.
		for (int iMod = 0; iMod < modNames.Count; ++iMod)
		{
			string str = "- Create descriptors for mod " + modNames[iMod] + ":\n";
			Table modTable = script.Globals[modNames[iMod]] as Table;
			foreach (TablePair g in modTable.Pairs)
			{
				CDesc desc = g.Value.ToObject() as CDesc;
				if (desc == null)
					desc = new CDescList(g.Value.Table);
				// The global name becomes the id, so keys must be strings.
				desc.m_id = g.Key.String;
				desc.m_mod = modNames[iMod];
				desc.Init();

				RegisterDesc(desc);

				str += "- desc=" + string.Format("{0,-20}", desc.ToString()) + " idNum=" + string.Format("{0, -10}", desc.m_idNum.ToString()) + "id=" + desc.m_id + "\n";
			}
			UnityEngine.Debug.Log(SDebug.Tabs + str);
		}

		// Write default parameters because default parameters can be changed by mods
		SOutgame.ModesList.Clear();
		for (int i= 0; i < modNames.Count; i++)
		{
			// Each mod must define a CMode under the id "mod"; it is stored under its m_name.
			CMode mode = this.GetDesc<CMode>("mod", modNames[i]);
			SOutgame.ModesList[mode.m_name] = mode;
		}
		for (int iMod = 0; iMod < modNames.Count; ++iMod)
			WriteDefaultParamsValues(SOutgame.ModesList[modNames[iMod]]);
		
		// WriteDefaultParamsValues switches the mode for every mod, so "Solo" is set last.
		SOutgame.SetModeIFN("Solo");
		
		UnityEngine.Debug.Log(SDebug.TabsEnd + "- Lua initialization complete.");
	}

	private void ClearAllDescs()
	{
		foreach(Type type in m_descMainTypes)
		{
			var listType = typeof(CDesc_ListOf1Type<>).MakeGenericType(type);
			listType.GetMethod("Clear").Invoke(null , null);			
		}
	}

	private void RegisterDesc(CDesc desc)
	{
		Type type= desc.GetType();
		// Walks up to the direct subclass of CDesc, so a class X deriving from Y, which derives
		// from CDesc, is stored in Y's list.
		while (type.BaseType != typeof(CDesc) && type.BaseType != null)
			type = type.BaseType;
		SMisc.Assert(type.BaseType == typeof(CDesc));

		var listType = typeof(CDesc_ListOf1Type<>).MakeGenericType(type);
		listType.GetMethod("Add").Invoke(null, new object[] { desc });
	}

	//--------------------------------
	bool IsUserTable(DynValue value)
	{
		// True only for a non-empty table whose values are all userdata or strings of one single
		// CLR type; an empty or mixed table gives false.
		Type desiredType = null;
		if (value.Type == DataType.Table)
		{
			foreach (DynValue v in value.Table.Values)
			{
				if (desiredType == null)
					desiredType = v.ToObject().GetType();

				if ((v.Type != DataType.UserData && v.Type != DataType.String)
					|| v.ToObject().GetType() != desiredType)
					return false;
			}
		}

		return desiredType != null;
	}

	//----------------------
	// functions available on lua side
	static object LuaCreate(string className)
	{
		// A null assembly name makes Activator search the currently executing assembly for the
		// class name.
		return Activator.CreateInstance(null, className).Unwrap();
	}
	static int2 LuaInt2(int x, int y)
	{
		return new int2(x, y);
	}
	static CDesc LuaClone(CDesc prototype)
	{
		return prototype.Clone<CDesc>();
	}
	static void LuaDebug(object value)
	{
		UnityEngine.Debug.Log(value +" ("+ (value != null ? value.GetType().ToString() : "-")+")");
	}

	static class CDesc_ListOf1Type<T> where T : CDesc
	{
		/// <summary>
		/// One list and one idNum counter exist per closed generic type, so each descriptor type is
		/// numbered from 0 on its own.
		/// </summary>
		public static List<T> m_list = new List<T>();
		public static int m_idNumMax = 0;

		public static void Add(CDesc desc)
		{
			m_list.Add(desc as T);
			// The id is assigned in registration order, which is mod order and then table
			// iteration order.
			desc.m_idNum = m_idNumMax++;
		}

		public static void Clear()
		{
			m_list.Clear();
			m_idNumMax = 0;
		}
	}

	//----------------------
	// Write default lua code dynamically from values specified in C# code

	private void WriteDefaultParamsValues(CMode mod)
	{
		// Builds two texts: Lua lines with every default value, and a list of fields whose current
		// value differs from the default.
		string strCustomParams = string.Empty;
		string strDefaultParams = "\n-- Default parameters values of the mod. \n-- To modify them, create the file C:/Users/<user>/Documents/Dig Or Die/<steam id>/Params/" + mod.m_name + "/params.lua, and copy the lines you wish to modify.\n\n";
		// Switching the mode makes the GetDesc calls below resolve this mod's params.
		SOutgame.SetModeIFN(mod.m_name);
		CParams paramsDefault = GetDesc<CParams>("paramsDefault"); // default parameters with the default parameters of the mod
		CParams paramsCurrent = GetDesc<CParams>("params"); // current parameters with the default parameters of the mod + user modifications
		FieldInfo[] fields = paramsDefault.GetType().GetFields();
		for (int i = 0; i < fields.Length; i++)
		{
			// Fields marked NonUserParam are left out of both texts.
			if (Array.Find(fields[i].GetCustomAttributes(true), x => x is NonUserParam) == null)
			{
				object val = fields[i].GetValue(paramsDefault);
				// Boolean values are lowered to Lua's spelling, so a true field is written as
				// "params.x = true".
				strDefaultParams += "params." + fields[i].Name + " = " + val.ToString().Replace("True", "true").Replace("False", "false") + "\n";

				object valCurrent = fields[i].GetValue(paramsCurrent);

				if (!val.Equals(valCurrent))
					strCustomParams += fields[i] + "=" + valCurrent+"\n";
			}
		}
		if(!SOutgame.IsModeCustom())
			ParamsSoloMultiModified = strCustomParams != string.Empty;

		if (strCustomParams != string.Empty)
			UnityEngine.Debug.Log(SDebug.Tabs + "- Custom params for mod " + mod.m_name + ":\n" + strCustomParams);

		// Written into the streaming assets path, as Params/<mod>/defaults_params.lua.
		System.IO.File.WriteAllText(GetLuaPath(PathRoot.Streaming, Subpath.Params, mod.m_name, "defaults_params"), strDefaultParams);
	}

	private string GetLuaPath(PathRoot pathRoot, Subpath subpath, string modName, string file = "?")
	{
		// Example: MyDocs, Mods and mod "Solo" with the default file give <documents
		// folder>/Mods/Solo/?.lua.
		return (pathRoot == PathRoot.MyDocs ? SOutgame.GetMyDocumentsFolder() : Application.streamingAssetsPath)
			+ (subpath == Subpath.Mods ? "/Mods/" : "/Params/")
			+ modName
			+ "/"
			+ file
			+ ".lua";
	}

	private void Temp_WriteLuaCode()
	{
	}
}
