/*
 * Maps integer sound ids to sound file names and registers them with SoundManager. Files is
 * indexed by id: each SOUND_ constant below is a position in that array, so an entry's place, not
 * its name, decides which id plays it. LoadSounds walks the array once and registers each
 * non-empty name under its index. PlayGameSound forwards an id to SoundManager.PlaySound. Ids are
 * registered only by LoadSounds.
 */
using Managers;

namespace CyberDeck
{
	class ClassGameSound
	{
        #region Game Sounds
        /// <summary>
        /// Order matters here, because index x holds the file for the constant whose value is x.
        /// Inserting or removing an entry shifts every later sound. The 82 entries match ids 0
        /// through 81. Names repeat where several ids share one file; for example, ids 21 to 24 all
        /// use Boost. Entries 66 to 80 are empty, so SOUND_CUSTOM6 through SOUND_CUSTOM20 get no
        /// file.
        /// </summary>
        public static string[] Files =
        {
            "DefaultAttack",
            "DefaultAreaAttack",
            "DefaultPiercingAttack",
            "Misc1",
            "Misc1",
            "Silence",
            "Misc1",
            "Misc1",
            "Misc3",
            "Smoke",
            "Pulse2",
            "Misc2",
            "Spike",
            "Hide",
            "Deceive",
            "Relocate",
            "DefaultAnalyze",
            "Scan",
            "Scan",
            "Decrypt",
            "Reflect",
            "Boost",
            "Boost",
            "Boost",
            "Boost",
            "StartDownload",
            "Edit",
            "Erase",
            "Crash",
            "IO",
            "Map",
            "CreateBackdoor",
            "CancelAlert",
            "Portal",
            "CancelAlert",
            "CancelAlert",
            "Move",
            "Flush",
            "Dialup",
            "EOL",
            "EOL",
            "EOL",
            "EOL",
            "EOL",
            "EOL",
            "EOL",
            "ICEQuery",
            "Pulse1",
            "YellowAlert",
            "RedAlert",
            "RedAlert",
            "Ping",
            "ICECrash",
            "Download-EditComplete",
            "Download-EditComplete",
            "ICEEnter",
            "ICELeave",
            "LoadComplete",
            "ScanDone",
            "ScanDone",
            "Tapeworm",
            "Pulse1",
            "Pulse2",
            "CustomSound3",
            "CustomSound4",
            "CustomSound5",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "Misc4", //Default Client
        };

        /// <summary>
        /// Loads existing sound effects
        /// </summary>
        public static void LoadSounds()
        {
            // The loop index doubles as the sound id. For example, Files[17] "Scan" is registered
            // as id 17, the value of SOUND_DEFAULTSCAN, with the path "Sounds/Scan".
            for (int x = 0; x < Files.Length; x++)
            {
                // Empty slots are skipped entirely, which leaves ids 66 to 80 unregistered.
                // Repeated names are still added once per id, so Boost is added four times, under
                // ids 21, 22, 23 and 24. The same 50f argument is passed for every sound.
                if (Files[x] != "")
                SoundManager.AddSound("Sounds/" + Files[x], x, Files[x], 50f);
            }
        }

        /// <summary>
        /// Sound is handed to SoundManager as is, with no range check here. Pass one of the SOUND_
        /// constants, whose values equal the ids that LoadSounds registered.
        /// </summary>
        public static void PlayGameSound(int Sound)
        {
            SoundManager.PlaySound(Sound);
        }
        #endregion

        #region Sound
        /// <summary>
        /// Each constant equals the Files index that LoadSounds registers. For example,
        /// SOUND_DEFAULTSHIELD (8) plays Misc3, and SOUND_DEFAULTDEFAULTSLOW (3) plays Misc1.
        /// </summary>
        public const int SOUND_DEFAULTATTACK = 0;
        public const int SOUND_DEFAULTAREAATTACK = 1;
        public const int SOUND_DEFAULTPIERCINGATTACK = 2;
        public const int SOUND_DEFAULTDEFAULTSLOW = 3;
        public const int SOUND_DEFAULTVIRUS = 4;
        public const int SOUND_DEFAULTSILENCE = 5;
        public const int SOUND_DEFAULTCONFUSE = 6;
        public const int SOUND_DEFAULTWEAKEN = 7;
        public const int SOUND_DEFAULTSHIELD = 8;
        public const int SOUND_DEFAULTSMOKE = 9;
        public const int SOUND_DEFAULTDECOY = 10;
        public const int SOUND_DEFAULTMEDIC = 11;
        public const int SOUND_DEFAULTARMOR = 12;
        public const int SOUND_DEFAULTHIDE = 13;
        public const int SOUND_DEFAULTDECEIVE = 14;
        public const int SOUND_DEFAULTRELOCATE = 15;
        public const int SOUND_DEFAULTANALYZE = 16;
        public const int SOUND_DEFAULTSCAN = 17;
        public const int SOUND_DEFAULTEVALUATE = 18;
        public const int SOUND_DEFAULTDECRYPT = 19;
        public const int SOUND_DEFAULTREFLECT = 20;
        public const int SOUND_DEFAULTATTACKBOOST = 21;
        public const int SOUND_DEFAULTDEFENSEBOOST = 22;
        public const int SOUND_DEFAULTSTEALTHBOOST = 23;
        public const int SOUND_DEFAULTANALYSISBOOST = 24;

        /// <summary>
        /// SOUND_CANCELALERT (32), SOUND_CANCELTRACE (34) and SOUND_CANCELSHUTDOWN (35) all use
        /// CancelAlert. SOUND_ENTERPORTAL (33) sits between them with Portal.
        /// </summary>
        public const int SOUND_DOWNLOADFILE = 25;
        public const int SOUND_EDITFILE = 26;
        public const int SOUND_ERASEFILE = 27;
        public const int SOUND_CRASHSYSTEM = 28;
        public const int SOUND_USEIO = 29;
        public const int SOUND_GETMAP = 30;
        public const int SOUND_CREATEBACKDOOR = 31;
        public const int SOUND_CANCELALERT = 32;
        public const int SOUND_ENTERPORTAL = 33;
        public const int SOUND_CANCELTRACE = 34;
        public const int SOUND_CANCELSHUTDOWN = 35;
        public const int SOUND_MOVE = 36;
        public const int SOUND_UNLOADPROGRAM = 37;
        public const int SOUND_ENTERMATRIX = 38;

        /// <summary>
        /// Ids 39 to 45 all map to the same file, EOL.
        /// </summary>
        public const int SOUND_DUMPDISCONNECT = 39;
        public const int SOUND_DUMPDECKDAMAGE = 40;
        public const int SOUND_DUMPUNCONSCIOUS = 41;
        public const int SOUND_DUMPDEATH = 42;
        public const int SOUND_DUMPTRACE = 43;
        public const int SOUND_DUMPSYSCRASH = 44;
        public const int SOUND_DUMPSYSOFFLINE = 45;

        /// <summary>
        /// SOUND_ATTACKED (47) and SOUND_CUSTOM1 (61) both use Pulse1. SOUND_SHUTDOWN_COMMENCE (50)
        /// shares RedAlert with SOUND_REDALERT (49).
        /// </summary>
        public const int SOUND_QUERIED = 46;
        public const int SOUND_ATTACKED = 47;
        public const int SOUND_YELLOWALERT = 48;
        public const int SOUND_REDALERT = 49;
        public const int SOUND_SHUTDOWN_COMMENCE = 50;
        public const int SOUND_TRACESTART = 51;
        public const int SOUND_ICECRASH = 52;

        /// <summary>
        /// Ids 53 and 54 share Download-EditComplete, and ids 58 and 59 share ScanDone.
        /// </summary>
        public const int SOUND_DOWNLOADCOMPLETE = 53;
        public const int SOUND_EDITCOMPLETE = 54;
        public const int SOUND_ICEENTERNODE = 55;
        public const int SOUND_ICELEAVENODE = 56;
        public const int SOUND_PROGRAMLOADED = 57;
        public const int SOUND_SCANCOMPLETE = 58;
        public const int SOUND_EVALCOMPLETE = 59;
        public const int SOUND_FILEDESTROYED = 60;

        /// <summary>
        /// Only the first five custom ids have file names. Ids 66 to 80 are empty slots that
        /// LoadSounds never registers.
        /// </summary>
        public const int SOUND_CUSTOM1 = 61;
        public const int SOUND_CUSTOM2 = 62;
        public const int SOUND_CUSTOM3 = 63;
        public const int SOUND_CUSTOM4 = 64;
        public const int SOUND_CUSTOM5 = 65;
        public const int SOUND_CUSTOM6 = 66;
        public const int SOUND_CUSTOM7 = 67;
        public const int SOUND_CUSTOM8 = 68;
        public const int SOUND_CUSTOM9 = 69;
        public const int SOUND_CUSTOM10 = 70;
        public const int SOUND_CUSTOM11 = 71;
        public const int SOUND_CUSTOM12 = 72;
        public const int SOUND_CUSTOM13 = 73;
        public const int SOUND_CUSTOM14 = 74;
        public const int SOUND_CUSTOM15 = 75;
        public const int SOUND_CUSTOM16 = 76;
        public const int SOUND_CUSTOM17 = 77;
        public const int SOUND_CUSTOM18 = 78;
        public const int SOUND_CUSTOM19 = 79;
        public const int SOUND_CUSTOM20 = 80;

        /// <summary>
        /// Id 81 is the last Files entry, Misc4. A sound added after it needs a new array entry at
        /// the matching index.
        /// </summary>
        public const int SOUND_DEFAULTCLIENT = 81;
        #endregion

    }
}
