using System.IO;

namespace CyberDeck
{
    /// <summary>
    /// A program the decker owns. Class 0..25 is also the image index; 25 is the client's program
    /// of a run-program contract.
    /// </summary>
    public class ClassProgram
    {
        public static readonly string[] ProgramClassName = { "Attack", "Area Attack", "Piercing Attack", "Slow", "Virus",
            "Silence", "Confuse", "Weaken", "Shield", "Smoke", "Decoy", "Medic", "Armor", "Hide", "Deceive", "Relocate",
            "Analyze", "Scan", "Evaluate", "Decrypt", "Reflect", "Attack Boost", "Defense Boost", "Stealth Boost",
            "Analysis Boost", "Client" };
        // MP per rating point. The 11 starting programs sum to 16, so a new deck loads light.
        public static readonly int[] ProgramComplexity = { 2, 3, 3, 2, 3, 1, 2, 2, 3, 1, 2, 2, 2, 2, 2, 2, 1, 1, 1, 1, 3, 3, 3, 3, 3, 1 };

        public string Name;
        public int Class;
        public int Rating;
        // 0 = not loaded. Wears down during a run.
        public int LoadedRating;
        public bool LoadByDefault;
        public int Sound;

        /// <summary>
        /// Leaves LoadedRating 0 and LoadByDefault false; the caller adds the program to a list.
        /// </summary>
        public void GetInitValues(int Class, int Rating)
        {
            this.Class = Class;
            this.Rating = Rating;
            Name = GetSoftwareText(Class, Rating);
            Sound = Class == 25 ? ClassGameSound.SOUND_DEFAULTCLIENT : Class;
        }

        // Size of the full rating, so it can be checked before the program is loaded.
        public int GetSize()
        {
            return GetProgramSize(Class, Rating);
        }

        /// <summary>
        /// Turns to load during a run, at least 1: the size over a bandwidth of 2 MP a turn,
        /// doubled per High Bandwidth Bus level, rounded up.
        /// </summary>
        public int GetLoadTime()
        {
            int Band = 2 << GameGlobals.Character.Hardware[ClassCharacter.HW_HIGH_BW_BUS];
            int Time = (GetSize() + Band - 1) / Band;
            return Time < 1 ? 1 : Time;
        }

        public static string GetProgramClassName(int Class)
        {
            return ProgramClassName[Class];
        }

        public static int GetProgramComplexity(int Class)
        {
            return ProgramComplexity[Class];
        }

        public static int GetProgramSize(int Class, int Rating)
        {
            return ProgramComplexity[Class] * Rating;
        }

        // Like chips, the price grows with the square of the rating.
        public static int GetSoftwarePrice(int Class, int Rating)
        {
            return Rating * Rating * 50 * ProgramComplexity[Class];
        }

        public static string GetSoftwareText(int Class, int Rating)
        {
            return string.Format("{0} {1}", ProgramClassName[Class], Rating);
        }

        public void Save(StreamWriter sw)
        {
            sw.WriteLine(Name);
            sw.WriteLine(Class);
            sw.WriteLine(Rating);
            sw.WriteLine(LoadedRating);
            sw.WriteLine(LoadByDefault);
            sw.WriteLine(Sound);
        }

        public void Load(StreamReader sr, short MajorVersion, short MinorVersion)
        {
            Name = sr.ReadLine();
            Class = int.Parse(sr.ReadLine());
            Rating = int.Parse(sr.ReadLine());
            LoadedRating = int.Parse(sr.ReadLine());
            LoadByDefault = bool.Parse(sr.ReadLine());
            Sound = int.Parse(sr.ReadLine());
        }
    }
}
