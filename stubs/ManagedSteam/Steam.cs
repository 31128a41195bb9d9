// Stand-in for ManagedSteam, the Steamworks wrapper the Steam build used for its achievements. There is
// no Steam client here: Initialize succeeds, the stats keep the achievements in memory, the
// callbacks are raised on the next Update as Steam raises them, and the overlay never opens.
using System;
using System.Collections.Generic;
using ManagedSteam.CallbackStructures;
using ManagedSteam.Enums;
using ManagedSteam.SteamTypes;

namespace ManagedSteam {
	public delegate void CallbackEvent<T>(T value);

	public sealed class Steam {
		public delegate void ExceptionDelegate(Exception e);

		internal List<Action> _callbacks = new List<Action>();

		public event ExceptionDelegate ExceptionThrown;
		public AppID AppID { get; } = new AppID(0);
		public Interfaces.IStats Stats { get; }
		public Interfaces.IFriends Friends { get; } = new Interfaces.IFriends();

		Steam() { Stats = new Interfaces.IStats(this); }

		public static Steam Initialize() { return new Steam(); }

		// Runs the callbacks that came in since the last Update.
		public void Update() {
			var callbacks = _callbacks.ToArray();
			_callbacks.Clear();
			foreach (var callback in callbacks) {
				try { callback(); }
				catch (Exception exception) { if (ExceptionThrown != null) ExceptionThrown(exception); }
			}
		}

		public void Shutdown() { _callbacks.Clear(); }
		public void ReleaseManagedResources() { _callbacks.Clear(); }
	}
}

namespace ManagedSteam.Interfaces {
	public sealed class IStats {
		Steam _steam;
		Dictionary<string, bool> _achievements = new Dictionary<string, bool>();

		internal IStats(Steam steam) { _steam = steam; }

		public event CallbackEvent<UserStatsReceived> UserStatsReceived;
		public event CallbackEvent<UserStatsStored> UserStatsStored;

		public void RequestCurrentStats() {
			_steam._callbacks.Add(() => { if (UserStatsReceived != null) UserStatsReceived(new UserStatsReceived(_steam.AppID, Result.OK)); });
		}

		/// <summary>
		/// Always returns true, and a name never set reads as not achieved, even before
		/// RequestCurrentStats is answered; Steamworks returns false for an unknown achievement
		/// name or before the current stats have been received.
		/// </summary>
		public bool GetAchievement(string name, out bool achieved) {
			_achievements.TryGetValue(name, out achieved);
			return true;
		}

		public bool SetAchievement(string name) {
			_achievements[name] = true;
			return true;
		}

		public bool ResetAllStats(bool achievementsToo) {
			if (achievementsToo) _achievements.Clear();
			return true;
		}

		public bool StoreStats() {
			_steam._callbacks.Add(() => { if (UserStatsStored != null) UserStatsStored(new UserStatsStored(_steam.AppID, Result.OK)); });
			return true;
		}
	}

	public sealed class IFriends {
		public event CallbackEvent<GameOverlayActivated> GameOverlayActivated;
	}
}

namespace ManagedSteam.SteamTypes {
	public struct AppID {
		internal uint _value;

		public AppID(uint value) { _value = value; }
	}

	public struct GameID {
		internal uint _appID;

		public GameID(AppID appID) { _appID = appID._value; }

		public static bool operator ==(GameID gameID, AppID appID) { return gameID._appID == appID._value; }
		public static bool operator !=(GameID gameID, AppID appID) { return !(gameID == appID); }
		public override bool Equals(object other) { return other is GameID && ((GameID)other)._appID == _appID; }
		public override int GetHashCode() { return (int)_appID; }
	}
}

namespace ManagedSteam.CallbackStructures {
	public struct UserStatsReceived {
		public UserStatsReceived(AppID appID, Result result) { GameID = new GameID(appID); Result = result; }
		public GameID GameID { get; }
		public Result Result { get; }
	}

	public struct UserStatsStored {
		public UserStatsStored(AppID appID, Result result) { GameID = new GameID(appID); Result = result; }
		public GameID GameID { get; }
		public Result Result { get; }
	}

	public struct GameOverlayActivated {
		public bool Active { get; }
	}
}

namespace ManagedSteam.Enums {
	public enum Result { OK = 1, Fail = 2 }
}

namespace ManagedSteam.Exceptions {
	public class AlreadyLoadedException : Exception { }
	public class SteamInitializeFailedException : Exception { }
	public class SteamInterfaceInitializeFailedException : Exception { }
}
