using UnityEngine;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using ManagedSteam.CallbackStructures;
using System;
using ManagedSteam.Exceptions;
using ManagedSteam.Enums;

/// <summary>
/// Bridges the Steamworks API to the game. The static setters do nothing until the stats-received
/// callback reports success for this app, so calls made before then are dropped, not queued.
/// </summary>
public class Achievements : MonoBehaviour
{
	private string status;

	public static Steam SteamInterface { get; private set; }
	
	static bool _inited = false;
	
    public static void ResetAchievements ()
    {
		// Skipped until stats have been received, and again after Cleanup.
		if (!_inited)
		{
			return;
		}
		
		var stats = SteamInterface.Stats;
		stats.ResetAllStats (true);
       	stats.StoreStats ();
    }
	
	public static void SetAchievement (string name)
    {
		if (!_inited)
		{
			return;
		}
		
        var stats = SteamInterface.Stats;
		bool achievement;
		// The return value only gates the call and the unlock state in the out value is ignored,
		// so an achievement that is already unlocked is set and stored again.
		if (stats.GetAchievement(name, out achievement))
		{		
			stats.SetAchievement (name);
       		stats.StoreStats ();
		}
    }

    void Start()
    {
        var exceptionOccurred = false;

        // Initialize may throw exceptions; catching them here handles
        // Steam initialization failures without leaving a half-initialized API.
        try
        {
            SteamInterface = Steam.Initialize();
        }
        catch (AlreadyLoadedException ex)
        {
            status = "The native dll is already loaded, this should not happen if ReleaseManagedResources is used and Steam.Initialize() is only called once.";
			World._console.AddLog (status, false);
            World._console.AddLog(ex.Message, false);

            exceptionOccurred = true;
        }
        catch (SteamInitializeFailedException ex)
        {
            status = "Could not initialize the native Steamworks API. This is usually caused by a missing steam_appid.txt file or if the Steam client is not running.";
			World._console.AddLog (status, false);
            World._console.AddLog(ex.Message, false);

            exceptionOccurred = true;
        }
        catch (SteamInterfaceInitializeFailedException ex)
        {
            status = "Could not initialize the wanted versions of the Steamworks API. Make sure that you have the correct Steamworks SDK version. See the documentation for more info.";
			World._console.AddLog (status, false);
            World._console.AddLog(ex.Message, false);

            exceptionOccurred = true;
        }
        catch(DllNotFoundException ex)
        {
            status = "Could not load a dll file. Make sure that the steam_api.dll/libsteam_api.dylib file is placed at the correct location. See the documentation for more info.";
			World._console.AddLog (status, false);
            World._console.AddLog(ex.Message, false);

            exceptionOccurred = true;
        }

        // Set to null to make it clear that it should not be used
        if (exceptionOccurred)
        {
            SteamInterface = null;
        }
        else
        {
            status = "Steamworks initialized and ready to use.";
			// Keeps the object, and with it the callback pump and the Steam handlers, alive across
			// scene loads, so OnDestroy does not shut Steam down on a scene change.
			DontDestroyOnLoad (this);
            SteamInterface.ExceptionThrown += new Steam.ExceptionDelegate(ExceptionThrown);

            // The game overlay occurs when the player press shift + tab to display the 
            // Steam overlay
            SteamInterface.Friends.GameOverlayActivated += new CallbackEvent<GameOverlayActivated>(OverlayToggle);

            // Stats and achievements can only be read and updated after the
            // current stats were received.
            var stats = SteamInterface.Stats;
            stats.UserStatsReceived += new CallbackEvent<UserStatsReceived>(UserStatsReceived);
            stats.UserStatsStored += new CallbackEvent<UserStatsStored>(UserStatsStored);

            stats.RequestCurrentStats();
        }
    }

    // The callback that is sent after RequestCurrentStats is called
    void UserStatsReceived(UserStatsReceived value)
    {
        // Callbacks for any other app ID are ignored.
        if (value.GameID == Achievements.SteamInterface.AppID)
        {
            if (value.Result != Result.OK)
            {
				World._console.AddLog ("Failed to download stats.", false);
            }
            else
            {
                // Only a successful download enables the static setters. After a failure they stay
                // no-ops until Cleanup and a new Start.
                _inited = true;
            }
        }
    }

    // The callback that is sent after StoreStats is called
    void UserStatsStored(UserStatsStored value)
    {
        if (value.GameID == Achievements.SteamInterface.AppID)
        {
            if (value.Result == Result.OK)
            {
				World._console.AddLog ("Stats saved to the server successfully.", false);
            }
            else
            {
				World._console.AddLog ("Failed to save stats to the server.", false);
            }
        }
    }
	
	public static bool _overlayEnabled = false;

	bool _wasPaused = false;

    void OverlayToggle(GameOverlayActivated value)
    {
        if (value.Active)
        {
			World._console.AddLog ("Overlay shown", false);
			// Records whether the overlay itself caused the pause, so closing it only resumes a
			// game it paused. A game already paused when the overlay opened stays paused.
			_wasPaused = !World._gamePaused;
			if (!World._gamePaused) 
			{
				World.PauseGame (true);
			}
			_overlayEnabled = true;
        }
        else
        {
			World._console.AddLog ("Overlay closed", false);
			if (_wasPaused)
			{
				World.ResumeGame (-1);
			}
			_overlayEnabled = false;
        }
    }
	
	void ExceptionThrown (Exception e)
	{
		World._console.AddLog (e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace, false);
	}

    void Update()
    {
        if (SteamInterface != null)
        {
            // Update is used for running the steam callbacks
            SteamInterface.Update();
        }
    }

    void OnGUI()
    {
    }

    void OnDestroy()
    {
        // Both OnDestroy and OnApplicationQuit may run. The null check in Cleanup makes the second
        // call do nothing.
        Cleanup();
    }

    void OnApplicationQuit()
    {
        Cleanup();
    }

    void Cleanup()
    {
        if (SteamInterface != null)
        {
            if (UnityEngine.Application.isEditor)
            {
                // Needed before Steam can be initialized again in the editor
                SteamInterface.ReleaseManagedResources();
            }
            else
            {
                // No callbacks are sent once the API is shut down
                SteamInterface.Shutdown();
            }

            // Invalidate the interface so that nothing uses it after shutdown
            SteamInterface = null;
            // Clearing the flag makes the static setters return early once the interface is gone.
            _inited = false;
        }
    }
}
