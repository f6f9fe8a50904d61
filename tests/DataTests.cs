using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using MoonSharp.Interpreter;
using UnityEngine;
using Xunit;

/// <summary>
/// The shipped data: the five Lua mods as SDataLua loads them and the English texts as SLoc loads
/// them, checked against what the code asks for.
/// </summary>
public class DataTests
{
	static readonly string[] SoundsAskedById = { "jetpack", "rocketHit", "fireImpact", "ceilingTurret", "potions", "teleport", "bossBird", "jump", "alarm", "fireForest", "waterfall", "rain", "lava", "miniaturizor" };
	static bool s_init;

	public DataTests()
	{
		if (!s_init)
		{
			SSingleton<SLoc>.Inst.InitBase();
			SSingleton<SItems>.Inst.InitBase();
			s_init = true;
		}
	}

	/// <summary>Loads the mods and returns what was logged meanwhile.</summary>
	static string LoadMods()
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try { SSingleton<SDataLua>.Inst.InitBase(); }
		finally { Console.SetOut(console); }
		return log.ToString();
	}

	static string ParamsFile(string mod, string file) => Path.Combine(Application.streamingAssetsPath, "Params", mod, file + ".lua");

	/// <summary>The sound name of every attack of every item and unit descriptor.</summary>
	static IEnumerable<string> AttackSoundNames()
	{
		IEnumerable<object> descs = GItems.Items.Where(x => x != null).Cast<object>()
			.Concat(typeof(GUnits).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => f.GetValue(null)).OfType<CUnit.CDesc>());
		foreach (object desc in descs)
			for (Type t = desc.GetType(); t != null; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (f.FieldType == typeof(CAttackDesc) && f.GetValue(desc) is CAttackDesc attack && attack.m_soundName != null)
						yield return attack.m_soundName;
	}

	[Fact]
	public void ModsLoadAndEachModeResolvesItsData()
	{
		string log = LoadMods();
		Assert.DoesNotContain("Error:", log);
		Assert.DoesNotContain("Lua error", log);
		// A Lua list of numbers reads as a list of floats.
		Assert.Equal(new[] { 1.5f, -2f }, new Script().DoString("return { 1.5, -2 }").ToObject<IList<float>>());

		string[] sounds = SoundsAskedById.Concat(AttackSoundNames()).Distinct().ToArray();
		Assert.Contains("fireball", sounds);
		foreach (string name in SOutgame.ModNames)
		{
			SOutgame.SetModeIFN(name);
			CMode mode = SOutgame.Mode;
			Assert.Equal("CMode" + name, mode.GetType().Name);
			Assert.Equal(name != "Solo", mode.m_isMulti);
			Assert.Equal(name == "Defense", mode.m_noPeacefulMode);
			Assert.NotNull(SDataLua.GetDescParamsCopy());
			Assert.NotNull(SDataLua.GetDescParamsCopy(true));

			foreach (string id in sounds)
				Assert.True(SAudio.Get(id)?.m_soundFiles?.Length > 0, name + " lacks sound " + id);
			Assert.Contains(SDataLua.GetDescList<CMusic>("list_musics"), m => m.Clip != null);
			Assert.NotEmpty(SDataLua.GetDescList<CBackground>("list_backgrounds"));
			Assert.NotEmpty(SDataLua.GetDescList<string>("aiMessagesSkipped"));

			List<CEnvironment> envs = SDataLua.GetDescList<CEnvironment>("list_environments");
			Assert.Contains(envs, e => e.m_isDayEnv);
			Assert.Contains(envs, e => e.m_isNightEnv);
			foreach (CEnvironment env in envs)
				Assert.Same(env, SDataLua.GetDesc<CEnvironment>(env.m_idNum));

			List<CRecipe> recipes = GItems.autoBuilderMK1.GetRecipes();
			Assert.NotEmpty(recipes);
			Assert.All(recipes, r => Assert.True(r.m_out.m_item != null && r.m_in1.m_item != null && r.m_groupId != null));
		}
		SOutgame.SetModeIFN("Solo");
	}

	[Fact]
	public void EveryCraftableItemHasARecipe()
	{
		LoadMods();
		HashSet<CItem> made = new HashSet<CItem>(GItems.autoBuilderMK1.GetRecipes().Select(r => r.m_out.m_item));
		HashSet<CItem> given = new HashSet<CItem>(typeof(GItems).GetFields().Where(f => f.Name.StartsWith("ultimate") || f.Name.Contains("Ultimate")).Select(f => f.GetValue(null) as CItem));
		given.Add(GItems.miniaturizorMK1);
		foreach (CItem item in GItems.Items)
			if (item != null && !(item is IItem_MineralMaterial) && !given.Contains(item))
				Assert.True(made.Contains(item), "no recipe makes " + item.m_codeName);
	}

	[Fact]
	public void DefaultParamsFilesReadBackAsTheModDefaults()
	{
		LoadMods();
		UserData.RegisterType<CParams>();
		foreach (string name in SOutgame.ModNames)
		{
			SOutgame.SetModeIFN(name);
			CParams expected = SDataLua.GetDescParamsCopy(true), read = new CParams();
			Script script = new Script();
			script.Globals["params"] = read;
			script.DoString(File.ReadAllText(ParamsFile(name, "defaults_params")));
			foreach (FieldInfo f in typeof(CParams).GetFields().Where(f => !f.IsDefined(typeof(NonUserParam))))
				Assert.Equal(f.GetValue(expected), f.GetValue(read));
		}
		SOutgame.SetModeIFN("Solo");
	}

	[Fact]
	public void UserParamsOverrideTheModButNotItsDefaults()
	{
		string file = ParamsFile("Multi", "params");
		File.WriteAllText(file, "params.m_respawnDelay = 42\n");
		try
		{
			Assert.DoesNotContain("Error:", LoadMods());
			SOutgame.SetModeIFN("Multi");
			Assert.Equal(42f, SDataLua.GetDescParamsCopy().m_respawnDelay);
			Assert.NotEqual(42f, SDataLua.GetDescParamsCopy(true).m_respawnDelay);
			Assert.True(SSingleton<SDataLua>.Inst.ParamsSoloMultiModified);
		}
		finally { File.Delete(file); }
		LoadMods();
		Assert.False(SSingleton<SDataLua>.Inst.ParamsSoloMultiModified);
	}

	[Fact]
	public void EveryTextIdTheCodeAsksIsPresent()
	{
		LoadMods();
		string src = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(src, "src", "SLoc.cs")))
			src = Path.GetDirectoryName(src.TrimEnd('/', '\\'));
		List<string> ids = new List<string> { "LOADING", "GAMEMODE_Multi" };
		foreach (string file in Directory.GetFiles(Path.Combine(src, "src"), "*.cs"))
		{
			string code = File.ReadAllText(file);
			ids.AddRange(Regex.Matches(code, "\"([A-Z][A-Z0-9]*(_[A-Za-z0-9.]+)+)\"").Select(m => m.Groups[1].Value));
			ids.AddRange(Regex.Matches(code, "/system ([A-Z][A-Z0-9_]+)").Select(m => m.Groups[1].Value));
		}
		ids.AddRange(typeof(SInputs).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => f.GetValue(null)).OfType<SInputs.KeyBinding>().Select(b => "INPUT_" + b.m_name));
		ids.AddRange(SOutgame.ModNamesCustom.SelectMany(m => new[] { "GAMEMODE_" + m, "GAMEMODEDESC_" + m }));
		ids.AddRange(((Type[])typeof(SScreenCrafting).GetField("FiltersTypes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Where(t => t != null).Select(t => t.Name.ToUpper()));
		ids.AddRange(GItems.Items.Where(x => x != null).SelectMany(x => new[] { x.m_locTextId, x.m_categoryId }));
		ids.AddRange(typeof(GUnits).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => typeof(CUnit.CDesc).IsAssignableFrom(f.FieldType)).Select(f => "U_" + f.Name));
		ids.AddRange(SDataLua.GetDescList<CEnvironment>("list_environments").Select(e => "ENV_" + e.m_id));

		string[] missing = ids.Distinct().Where(id => SLoc.GetText(id) == "-").ToArray();
		Assert.True(missing.Length == 0, "missing texts: " + string.Join(", ", missing));
		SLoc.ReprocessTexts();
		Assert.All(GItems.Items.Where(x => x != null), x => Assert.False(string.IsNullOrEmpty(x.Name) || string.IsNullOrEmpty(x.Desc), x.m_codeName));
	}
}
