// Stand-in for Unity's player loop: the object registry, the MonoBehaviour messages and the frame order.
// The player (stubs/Player) and the tests drive it through this internal class.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Player")]
[assembly: InternalsVisibleTo("Tests")]

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<GameObject> s_roots = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		/// <summary>While a scene loads, Awake waits for EndLoad.</summary>
		internal static bool s_loading;
		internal static bool s_quitRequested;
		static bool s_focusSent;

		sealed class Messages { public MethodInfo Awake, Start, Update, LateUpdate, OnGUI, OnApplicationFocus, OnApplicationQuit; }
		static readonly Dictionary<Type, Messages> s_messages = new Dictionary<Type, Messages>();

		/// <summary>The most derived method of that name, whatever its access, as Unity finds messages.</summary>
		static Messages GetMessages(Type type)
		{
			if (s_messages.TryGetValue(type, out Messages m)) return m;
			m = new Messages();
			foreach (FieldInfo f in typeof(Messages).GetFields())
				for (Type t = type; t != typeof(MonoBehaviour) && f.GetValue(m) == null; t = t.BaseType)
					foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (mi.Name == f.Name && !mi.IsAbstract && mi.GetParameters().Length == (f.Name == "OnApplicationFocus" ? 1 : 0)) { f.SetValue(m, mi); break; }
			return s_messages[type] = m;
		}

		static void Send(MonoBehaviour mb, MethodInfo method, params object[] args)
		{
			if (method == null) return;
			try { method.Invoke(mb, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		internal static void Register(MonoBehaviour mb)
		{
			mb.m_awoken = mb.m_started = false;
			s_behaviours.Add(mb);
			if (!s_loading) Awake(mb);
		}

		static void Awake(MonoBehaviour mb)
		{
			if (mb.m_awoken || mb == null || !mb.gameObject.activeInHierarchy) return;
			mb.m_awoken = true;
			Send(mb, GetMessages(mb.GetType()).Awake);
		}

		internal static void BeginLoad() => s_loading = true;

		/// <summary>Awake for every active behaviour created since BeginLoad, in creation order.</summary>
		internal static void EndLoad()
		{
			s_loading = false;
			foreach (MonoBehaviour mb in s_behaviours.ToArray()) Awake(mb);
		}

		/// <summary>Forgets every object (tests start each scene from nothing).</summary>
		internal static void Reset()
		{
			s_roots.Clear(); s_behaviours.Clear(); s_coroutines.Clear();
			s_quitRequested = s_focusSent = false;
			Time.Reset();
			Input.Reset();
		}

		/// <summary>One frame: time and input, Start, OnGUI per input event, Update, coroutines, LateUpdate, OnGUI repaint, audio.</summary>
		internal static void Frame()
		{
			Time.NextFrame();
			Input.NextFrame();
			s_behaviours.RemoveAll(mb => mb == null);
			MonoBehaviour[] all = s_behaviours.ToArray();
			foreach (MonoBehaviour mb in all) Awake(mb);
			if (!s_focusSent)
			{
				s_focusSent = true;
				foreach (MonoBehaviour mb in all) if (mb.isActiveAndEnabled) Send(mb, GetMessages(mb.GetType()).OnApplicationFocus, true);
			}
			foreach (MonoBehaviour mb in all)
				if (!mb.m_started && mb.m_awoken && mb.isActiveAndEnabled) { mb.m_started = true; Send(mb, GetMessages(mb.GetType()).Start); }
			// As Unity, the queued input events reach OnGUI before Update, the repaint after LateUpdate.
			foreach (Event e in Input.GuiEvents())
			{
				Event.current = e;
				if (e.type == EventType.Repaint) break;
				Call(all, m => m.OnGUI);
			}
			Event repaint = Event.current;
			Event.current = null;
			Call(all, m => m.Update);
			int frame = Time.frameCount;
			foreach (Coroutine co in s_coroutines.ToArray()) if (!co.m_done && co.m_lastFrame != frame) co.Step();
			s_coroutines.RemoveAll(co => co.m_done);
			Call(all, m => m.LateUpdate);
			Event.current = repaint;
			Call(all, m => m.OnGUI);
			Event.current = null;
			AudioSource.Advance(Time.unscaledDeltaTime);
			PlayerPrefs.Save();
		}

		static void Call(MonoBehaviour[] all, Func<Messages, MethodInfo> which)
		{
			foreach (MonoBehaviour mb in all)
				if (mb.m_started && mb.isActiveAndEnabled) Send(mb, which(GetMessages(mb.GetType())));
		}

		/// <summary>OnApplicationQuit on every behaviour; the caller stops running frames.</summary>
		internal static void Shutdown()
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray()) if (mb != null) Send(mb, GetMessages(mb.GetType()).OnApplicationQuit);
			PlayerPrefs.Save();
		}
	}
}
