#region Using Statements
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using EasyStorage;
using Managers;

#endregion

namespace CyberDeck
{
    /// <summary>
    /// Static holder for the signed-in gamer and the storage calls for settings and character
    /// saves; every method reads the shared static state.
    /// </summary>
    class Player
    {
        /// <summary>
        /// Isolated storage device used for all reads and writes in this class; null until
        /// Initialize has run.
        /// </summary>
        static IsolatedStorageSaveDevice isd;

        /// <summary>
        /// Profile save device; only FileExists reads it, and IsReady and Update check it for null.
        /// </summary>
        static PlayerSaveDevice psd;
        static SignedInGamer signedGamer;


        static List<string> Unlocked = new List<string>(24);
        static List<string> Locked = new List<string>(24);
        /// <summary>
        /// Sized for 24 entries, the same as the Unlocked and Locked lists.
        /// </summary>
        static Dictionary<string, int> UnlockLevel= new Dictionary<string, int>(24);

        static bool waitingForGuide = false;
        static StringBuilder name = new StringBuilder(20);

		/// <summary>
		/// Trial flag as it stood at the last Initialize, so Update can spot a move from trial to
		/// full mode.
		/// </summary>
		static bool isTrial;
        static bool changed=false;
        public static string Name
		{
        	get
        	{
        		return name.ToString();
        	}
		}

        static bool signedIn = false;

        public delegate void Reader(StreamReader reader);
        public delegate void Writer(StreamWriter writer);

        public static bool CanPurchase
        {
            get
            {
                if (!signedIn)
                    return false;
                if( signedGamer==null )
                    return false;
                return signedGamer.Privileges.AllowPurchaseContent;
            }
        }
		/// <summary>
		/// With no signed-in profile this always reports ready, so callers never block on a save
		/// device that is not in use.
		/// </summary>
		public static bool IsReady
		{
			get
			{
				if (!signedIn)
					return true;
				if( psd!=null && (psd.IsBusy || psd.IsReady==false))
					return false;
				return true;
			}
		}

        /// <summary>
        /// Read-once flag: reading it clears it, so only the first caller after Initialize sees
        /// true.
        /// </summary>
        public static bool Changed
        {
            get
            {
                bool Changed=Player.changed;
                Player.changed = false;
                return Changed;
            }
        }
		
		public static bool SignedIn
		{
			get
			{
				return signedIn;
			}
		}

        //---------------------------------------------------------------------------
        // Update
        // -handle sign-in, sign-out
        //---------------------------------------------------------------------------
        public static void Update(GameTime gameTime)
        {
        	// The game left trial mode since the last Initialize, so rebuild the player state and
        	// skip the rest of this frame.
        	if(isTrial && !Guide.IsTrialMode)
        	{
				Player.Initialize();
        		return;
        	}
			// make sure the save device is updated to handle saving
			try
			{
				// Any exception from the save device update is swallowed so the game loop keeps
				// running.
				if(psd!=null)
					psd.Update(gameTime);
			}
			catch
			{}

			// if the gamerservices guide was visible, but is no longer visible,
			// we may need to re-initialize the save device, because we could have
			// signed into or out of the profile in the gamerservices guide.
			if( waitingForGuide && !Guide.IsVisible )
			{
				Player.Initialize();
			}

			// if all profiles are signed out, but you select Player 1 and press
			// A, the game will see a console user profile spring into existance.
			// we want to re-initialize in this case, so the Guide will pop-up and
			// you can sign into the console again.
			if( signedIn )
			{
	            // A gamer was signed in but none now matches the current player index, so
	            // re-initialize unless a Guide wait is already pending.
	            if (Player.GetGamer(ScreenManager.inputManager.CurrentPlayer)==null && !Player.waitingForGuide)
				{
					Player.Initialize();
					return;
				}
			}
			else
			{
	            // A gamer has appeared for the current player index while signed out, so
	            // re-initialize to pick up the profile.
	            if (Player.GetGamer(ScreenManager.inputManager.CurrentPlayer) != null && !Player.waitingForGuide)
				{
					Player.Initialize();
				}
			}
        }

        /// <summary>
        /// Prepare for a game exit
        /// </summary>
        public static void Uninitialize()
        {
            // clean up the save device
            if (psd != null && ScreenManager.game.Components.Contains(psd))
            {
                ScreenManager.game.Components.Remove(psd);
                psd.DeviceSelectorCanceled -= delegate(object s, SaveDeviceEventArgs e)
                {
                    e.Response = SaveDeviceEventResponse.Force;
                };
                psd.DeviceDisconnected -= delegate(object s, SaveDeviceEventArgs e)
                {
                    e.Response = SaveDeviceEventResponse.Force;
                };
            }
            psd = null;
            // Clears the gamer name so Name reads as empty until the next Initialize.
            Player.name.Length = 0;
        }

        //-----------------------------------------------------------------------
        // Initialize
        // -creates the player's save device
        //-----------------------------------------------------------------------
        public static void Initialize()
        {
            Initialize(true);
        }

        //-----------------------------------------------------------------------
        // Initialize
        // -creates the player's save device
        //-----------------------------------------------------------------------
        public static void Initialize(bool showSelector)
        {
			// Recorded before the Guide check, so Update compares against the mode from the latest
			// call even when setup is deferred.
			isTrial = Guide.IsTrialMode;
            // if the guide is visible, delay initialization until it's not
            if (Guide.IsVisible)
            {
                // Update calls Initialize again once the Guide closes.
                waitingForGuide = true;
                return;
            }
            waitingForGuide = false;

            // create the save device.  for saving we just use regular isolated storage.
            isd = new IsolatedStorageSaveDevice();

            // get the current gamer that is signed in 
			name.Length = 0;
            SignedInGamer Gamer = Player.GetGamer( ScreenManager.inputManager.CurrentPlayer);

			// Raised on every completed initialize so screens reading Changed can refresh the
			// profile display.
			changed = true;

			// if a player doesn't select a gamer profile, we will be null and save under a generic name.
			if (Gamer == null)
			{
	            signedGamer = null;
                signedIn = false;
                name.Append("Player");
	            // With no gamer, saves go under Saves/Player.
	            isd.CreateDirectory("", string.Format("Saves/{0}", Name));
				return;
			}

			// found the gamer profile, so let's save
            signedIn = true;
            signedGamer = Gamer;
            name.Append(Gamer.Gamertag);

            // Every character file is kept under Saves/<gamertag>, so each profile has its own
            // folder.
            isd.CreateDirectory("", string.Format("Saves/{0}", Name));
        }

		//-----------------------------------------------------------------------
		// GetGamer
		// -return the SignedInGamer for the specified player index
		//-----------------------------------------------------------------------
        public static SignedInGamer GetGamer(PlayerIndex CurrPlayer)
        {
            // look for a signed in gamer who is playing as the given player
			foreach (SignedInGamer gamer in Gamer.SignedInGamers)
			{
				if (gamer.PlayerIndex == CurrPlayer)
				{
					return gamer;
				}
			}
			// none found, so return null
			return null;
        }

        /// <summary>
        /// Quietly does nothing when there is no device, no file, the device is not ready, or the
        /// load throws.
        /// </summary>
        public static void ReadIsolated(string file, Reader FileReader)
        {
			if(isd==null)
				return;
			if( !IsolatedFileExists(file))
				return;
		    if (isd.IsReady)
		    {
				try
				{
		            isd.Load(GameData.IsolatedContainerName, file, delegate(Stream stream)
		            {
		                using (StreamReader reader = new StreamReader(stream))
		                {
		                    FileReader(reader);
		                }
		            });
				}
				catch
				{}
            }
        }

        public static void ReadAdjust()
        {
			if(isd==null)
				return;
			if( !IsolatedFileExists("Adjust") )
				return;
		    if (isd.IsReady)
		    {
				try
				{
		            isd.Load(GameData.IsolatedContainerName, "Adjust", delegate(Stream stream)
		            {
		                using (StreamReader reader = new StreamReader(stream))
		                {
		                    CyberDeckGame.ReadAdjust(reader);
		                }
		            });
				}
				catch
				{}
		    }
        }
		
		public static void WriteIsolated(string file, Writer FileWriter)
        {
			if(isd==null)
				return;
			// do player profile saving
		    if (isd.IsReady)
		    {
				try
				{
		            // Save errors are swallowed, so a failed write leaves the caller with no
		            // signal.
		            isd.Save(GameData.IsolatedContainerName, file, delegate(Stream stream)
		            {
						using (StreamWriter writer = new StreamWriter(stream))
		                {
		                    FileWriter(writer);
		                }
		            });
				}
				catch
				{}
            }
        }

		public static void WriteAdjust()
        {
			if(isd==null)
				return;
			// do player profile saving
		    if (isd.IsReady)
		    {
				try
				{
		            isd.Save(GameData.IsolatedContainerName, "Adjust" , delegate(Stream stream)
		            {
						using (StreamWriter writer = new StreamWriter(stream))
		                {
		                    CyberDeckGame.WriteAdjust(writer);
		                }
		            });
				}
				catch
				{}
            }
        }

		public static void Save()
		{
			if(GameGlobals.Character==null)
				return;
			if(isd==null)
				return;

			// One file per character, named after the character, with the .Char extension that
			// GetSaveList searches for.
			string file=string.Format("Saves/{0}/{1}.Char", Name, GameGlobals.Character.Name);

			// do player profile saving
			if (isd.IsReady)
			{
				try
				{
					isd.Save(GameData.IsolatedContainerName, file, delegate(Stream stream)
					         {
						using (StreamWriter writer = new StreamWriter(stream))
						{
							GameGlobals.Character.SaveGame(writer);
						}
					});
				}
				catch
				{}
			}
		}
		
		public static void Load(string file)
		{
			// Characters are never loaded in trial mode.
			if(Guide.IsTrialMode)
				return;
			if(isd==null)
				return;

		    if (isd.IsReady)
		    {
		    	// create the character if we need to
		    	if(GameGlobals.Character==null)
		    		GameGlobals.Character=new ClassCharacter();
					
				// The caller passes a bare file name; it is resolved inside the current player's
				// folder.
				file=string.Format("Saves/{0}/{1}", Name, file);
				if(!IsolatedFileExists(file))
					return;
				// Unlike the other readers, this load is not wrapped in try/catch, so a read or
				// parse error reaches the caller.
				isd.Load(GameData.IsolatedContainerName, file, delegate(Stream stream)
	                 	 {
		                    using (StreamReader reader = new StreamReader(stream))
		                    {
		                		GameGlobals.Character.LoadGame(reader);
		                    }
		                });
			}
		}

        public static bool IsolatedFileExists(string File)
        {
			if(isd==null)
				return false;
			try
			{
				return isd.FileExists(GameData.IsolatedContainerName, File);
			}
			catch
			{
				return false;
			}
        }

        public static bool FileExists(string File)
        {
        	// This checks the profile save device rather than isolated storage, and answers false
        	// when not signed in or not ready.
        	if(!signedIn)
        		return false;
        	if(!IsReady)
        		return false;
			try
			{
				return psd.FileExists("Cyberdeck Save Data", File);
			}
			catch
			{
				return false;
			}
        }
		
		/// <summary>
		/// Returns null, not an empty array, when there is no device or the search throws.
		/// </summary>
		public static string[] GetSaveList()
		{
			if(isd==null)
				return null;

			try
			{
				return isd.GetFiles(GameData.IsolatedContainerName, string.Format("Saves/{0}/*.Char", Name));
			}
			catch
			{
				return null;
			}
		}
        

        /// <summary>
        /// Returns true only when the delete call completes without an exception.
        /// </summary>
        public static bool Delete(string File)
        {
			if(isd==null)
				return false;

			try
			{
				isd.Delete(GameData.IsolatedContainerName, string.Format("Saves/{0}/{1}", Name, File));
			}
			catch
			{
				return false;
			}

            return true;
        }
    }
}
