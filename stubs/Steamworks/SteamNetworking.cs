// Stand-in for Steam: P2P packets between the users signed in on this machine, in or out of a
// lobby. A packet is a file in the receiver's inbox named <sender>-<sequence>, so the files of one
// sender sort in the order they were sent; packets to oneself are looped back in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Steamworks
{
	public static class SteamNetworking
	{
		static readonly List<(ulong from, byte[] data)> s_packets = new List<(ulong, byte[])>();
		static readonly HashSet<ulong> s_sessions = new HashSet<ulong>();
		static long s_sequence = DateTime.UtcNow.Ticks;

		static void Receive(ulong from, byte[] data)
		{
			if (s_sessions.Add(from)) Callback<P2PSessionRequest_t>.Post(new P2PSessionRequest_t { m_steamIDRemote = new CSteamID(from) });
			s_packets.Add((from, data));
		}

		/// <summary>The next packet, fetching the inbox when none is left; none while a lobby is being entered.</summary>
		static byte[] Next()
		{
			if (SteamMatchmaking.s_entering) return null;
			if (s_packets.Count == 0)
			{
				foreach (string f in Directory.GetFiles(SteamAPI.Inbox(SteamAPI.s_me)).Where(f => !Path.GetFileName(f).StartsWith('.')).OrderBy(f => f, StringComparer.Ordinal))
				{
					Receive(ulong.Parse(Path.GetFileName(f).Substring(0, 20)), File.ReadAllBytes(f));
					File.Delete(f);
				}
			}
			return s_packets.Count > 0 ? s_packets[0].data : null;
		}

		public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0)
		{
			ulong to = steamIDRemote.m_SteamID;
			byte[] data = pubData[..(int)cubData];
			if (to == SteamAPI.s_me)
			{
				Receive(to, data);
			}
			else if (SteamAPI.GetPresence(to) == null)
			{
				Callback<P2PSessionConnectFail_t>.Post(new P2PSessionConnectFail_t { m_steamIDRemote = steamIDRemote, m_eP2PSessionError = (byte)EP2PSessionError.k_EP2PSessionErrorDestinationNotLoggedIn });
				return false;
			}
			else
			{
				SteamAPI.WriteAtomic(Path.Combine(SteamAPI.Inbox(to), SteamAPI.s_me.ToString("D20") + "-" + (s_sequence++).ToString("D20")), data);
			}
			return true;
		}

		public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0)
		{
			byte[] data = Next();
			pcubMsgSize = (uint)(data?.Length ?? 0);
			return data != null;
		}

		public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0)
		{
			byte[] data = Next();
			pcubMsgSize = 0;
			psteamIDRemote = default;
			if (data == null) return false;
			psteamIDRemote = new CSteamID(s_packets[0].from);
			s_packets.RemoveAt(0);
			pcubMsgSize = Math.Min(cubDest, (uint)data.Length);
			Array.Copy(data, pubDest, pcubMsgSize);
			return true;
		}

		public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote) => true;

		/// <summary>Drops the user's pending packets; a later packet opens a new session.</summary>
		public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote)
		{
			s_sessions.Remove(steamIDRemote.m_SteamID);
			s_packets.RemoveAll(p => p.from == steamIDRemote.m_SteamID);
			return true;
		}
	}
}
