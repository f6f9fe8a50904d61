// Stand-in for Steam: callbacks (to every registered handler of a type) and call results (only to
// the CallResult bound to the call's handle), all run from SteamAPI.RunCallbacks.
using System.Collections.Generic;

namespace Steamworks
{
	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;
	}

	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);
		static readonly List<Callback<T>> s_all = new List<Callback<T>>();
		DispatchDelegate m_func;

		public static Callback<T> Create(DispatchDelegate func)
		{
			Callback<T> callback = new Callback<T> { m_func = func };
			s_all.Add(callback);
			return callback;
		}

		internal static void Post(T param) => SteamAPI.Post(() => { foreach (Callback<T> c in s_all.ToArray()) c.m_func(param); });
	}

	public sealed class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);
		static readonly List<CallResult<T>> s_all = new List<CallResult<T>>();
		APIDispatchDelegate m_func;
		ulong m_call;

		public static CallResult<T> Create(APIDispatchDelegate func)
		{
			CallResult<T> result = new CallResult<T> { m_func = func };
			s_all.Add(result);
			return result;
		}

		/// <summary>Binds this object to the call, in place of any call it was waiting for.</summary>
		public void Set(SteamAPICall_t handle) => m_call = handle.m_SteamAPICall;

		/// <summary>A new call whose result comes from the next RunCallbacks.</summary>
		internal static SteamAPICall_t Post(T param)
		{
			SteamAPICall_t handle = SteamAPI.NewCall();
			SteamAPI.Post(() =>
			{
				foreach (CallResult<T> r in s_all.ToArray())
				{
					if (r.m_call != handle.m_SteamAPICall) continue;
					r.m_call = 0;
					r.m_func(param, false);
				}
			});
			return handle;
		}
	}
}
