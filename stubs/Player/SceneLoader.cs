// Stand-in for Unity's scene loading: builds the game objects of a plain JSON scene file.
//
// Scene format (System.Text.Json; comments and trailing commas allowed):
//   { "objects": [ <object>, ... ] }                      root objects, in order
//   <object>    = { "name": "_Screens", "active": true,    "active" defaults to true
//                   "components": [ <component>, ... ],
//                   "children": [ <object>, ... ] }        child order = Transform order
//   <component> = { "type": "SScreenHome", "m_isModal": true, "m_btNew": { "m_x": 10 }, ... }
//     "type" is a class name looked up in the loaded assemblies (UnityEngine, Steamworks,
//     Assembly-CSharp, ...), bare or under UnityEngine. Every other key names a field (any access,
//     own or inherited) or else a writable property of the component, set by reflection:
//     number, bool, string, enum (name or number); an object fills a nested [Serializable] object or
//     struct field by field; an array fills an array or List<T>; an array for a struct fills its fields
//     in order (Vector2 [x, y], Color [r, g, b, a], Rect [x, y, width, height]); a string for an asset
//     field is a Resources path ("Textures/UI/gui:name" is the sub-sprite "name" of the sheet).
//   As Unity's serializer does, after loading no public field of a [Serializable] class type, array
//   type or List type is null, down to 7 levels of nesting.
// Awake runs on the active behaviours once the whole scene is built.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnityEngine;
using Object = UnityEngine.Object;

internal static class SceneLoader
{
	const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
	static bool s_assembliesLoaded;

	internal static void Load(string path)
	{
		var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
		using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path), options);
		Engine.BeginLoad();
		try
		{
			foreach (JsonElement o in doc.RootElement.GetProperty("objects").EnumerateArray()) Build(o, null);
		}
		finally { Engine.EndLoad(); }
	}

	static void Build(JsonElement json, Transform parent)
	{
		var go = new GameObject(json.GetProperty("name").GetString());
		go.transform.parent = parent;
		if (json.TryGetProperty("active", out JsonElement active)) go.SetActive(active.GetBoolean());
		if (json.TryGetProperty("components", out JsonElement comps))
			foreach (JsonElement c in comps.EnumerateArray())
			{
				string typeName = c.GetProperty("type").GetString();
				Type type = FindType(typeName);
				if (type == null) { Debug.LogError("Scene: unknown component type " + typeName + " on " + go.name); continue; }
				Component component = go.GetComponent(type) is Transform t ? t : go.AddComponent(type);
				Populate(component, c);
				FillNulls(component, 0);
			}
		if (json.TryGetProperty("children", out JsonElement children))
			foreach (JsonElement child in children.EnumerateArray()) Build(child, go.transform);
	}

	/// <summary>Searches every loaded assembly, loading Assembly-CSharp (and Steamworks) first if needed.</summary>
	internal static Type FindType(string name)
	{
		if (!s_assembliesLoaded)
		{
			s_assembliesLoaded = true;
			foreach (string asm in new[] { "Steamworks", "Assembly-CSharp" })
				try { Assembly.Load(asm); }
				catch (Exception)
				{
					string file = Path.Combine(AppContext.BaseDirectory, asm + ".dll");
					if (File.Exists(file)) Assembly.LoadFrom(file);
				}
		}
		foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
		{
			Type t = a.GetType(name) ?? a.GetType("UnityEngine." + name);
			if (t != null && typeof(Component).IsAssignableFrom(t)) return t;
		}
		return null;
	}

	/// <summary>Sets the members named in json (all keys but "type") on target.</summary>
	static void Populate(object target, JsonElement json)
	{
		Type type = target.GetType();
		foreach (JsonProperty p in json.EnumerateObject())
		{
			if (p.Name == "type" && target is Component) continue;
			FieldInfo f = FindField(type, p.Name);
			if (f != null) { f.SetValue(target, Convert(p.Value, f.FieldType, f.GetValue(target))); continue; }
			PropertyInfo prop = type.GetProperty(p.Name, Inst);
			if (prop != null && prop.CanWrite) prop.SetValue(target, Convert(p.Value, prop.PropertyType, prop.CanRead ? prop.GetValue(target) : null));
			else Debug.LogWarning("Scene: " + type.Name + " has no field " + p.Name);
		}
	}

	static FieldInfo FindField(Type type, string name)
	{
		for (; type != null; type = type.BaseType)
		{
			FieldInfo f = type.GetField(name, Inst | BindingFlags.DeclaredOnly);
			if (f != null) return f;
		}
		return null;
	}

	static object Convert(JsonElement json, Type type, object existing)
	{
		if (json.ValueKind == JsonValueKind.Null) return null;
		if (typeof(Object).IsAssignableFrom(type)) return LoadAsset(json.GetString(), type);
		if (type.IsEnum) return json.ValueKind == JsonValueKind.String ? Enum.Parse(type, json.GetString(), true) : Enum.ToObject(type, json.GetInt64());
		if (type == typeof(string)) return json.GetString();
		if (type.IsPrimitive) return json.ValueKind == JsonValueKind.String ? System.Convert.ChangeType(json.GetString()[0], type)
			: json.ValueKind == JsonValueKind.Number ? System.Convert.ChangeType(json.GetDouble(), type) : json.GetBoolean();
		if (json.ValueKind == JsonValueKind.Array)
		{
			var items = new List<JsonElement>(json.EnumerateArray());
			if (type.IsArray || IsList(type))
			{
				Type elem = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				IList list = type.IsArray ? Array.CreateInstance(elem, items.Count) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < items.Count; i++)
				{
					object v = Convert(items[i], elem, null);
					if (type.IsArray) list[i] = v; else list.Add(v);
				}
				return list;
			}
			// A struct written as a list of its fields in order.
			object s = existing ?? Create(type);
			FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
			for (int i = 0; i < items.Count && i < fields.Length; i++) fields[i].SetValue(s, Convert(items[i], fields[i].FieldType, null));
			return s;
		}
		object obj = existing ?? Create(type);
		Populate(obj, json);
		return obj;
	}

	/// <summary>"path:name" is the sub-sprite name of the sheet at path; otherwise the asset at path.</summary>
	static Object LoadAsset(string path, Type type)
	{
		int colon = path.IndexOf(':');
		if (colon >= 0 && type == typeof(Sprite)) return Resources.SheetSprite(path.Substring(0, colon), path.Substring(colon + 1));
		Object asset = Resources.Load(path, type);
		if (asset == null) Debug.LogWarning("Scene: no " + type.Name + " at " + path);
		return asset;
	}

	static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

	static object Create(Type type) => type.IsValueType || type.GetConstructor(Inst, Type.EmptyTypes) != null
		? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);

	static bool IsSerializableClass(Type t) => t.IsClass && !t.IsArray && t.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(t)
		&& !typeof(Delegate).IsAssignableFrom(t) && (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract;

	/// <summary>Unity's rule: public serialized fields of [Serializable] class, array or List type are never null.</summary>
	static void FillNulls(object target, int depth)
	{
		if (depth > 7) return;
		foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			if (f.IsInitOnly || f.IsNotSerialized) continue;
			Type t = f.FieldType;
			object v = f.GetValue(target);
			if (v == null)
			{
				if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
				else if (IsList(t)) v = Activator.CreateInstance(t);
				else if (IsSerializableClass(t)) v = Create(t);
				else continue;
				f.SetValue(target, v);
			}
			if (IsSerializableClass(t)) FillNulls(v, depth + 1);
			else if (v is IList list && (t.IsArray || IsList(t)))
			{
				Type elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				if (!IsSerializableClass(elem)) continue;
				for (int i = 0; i < list.Count; i++)
				{
					list[i] ??= Create(elem);
					FillNulls(list[i], depth + 1);
				}
			}
		}
	}
}
