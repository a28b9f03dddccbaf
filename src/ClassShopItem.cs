/*
 * Describes one item for sale, generated from the character's Lifestyle, and saves or loads it as
 * five text lines. Static tables indexed by subtype give base costs, chip names and hardware
 * rating caps; Generate picks a subtype and rating, prices the item through these helpers or
 * ClassProgram, then shifts the price by a random percentage.
 */
using System.IO;

namespace CyberDeck
{
	public class ClassShopItem
	{
		public static readonly int[] MaxHWLevel = { 4, 5, 5, 3, 2, 5, 1, 3, 1 };
		public static readonly int[] HWBaseCost = { 1000, 500, 1000, 250, 500, 500, 2000, 2000, 1500 };
		public static readonly int[] ChipBaseCost = { 150, 100, 100, 100, 100, 125 };
		public static readonly string[] ChipNames = { "CPU", "Attack Firmware", "Defense Firmware", "Stealth Firmware", "Analysis Firmware", "Coprocessor" };

		public string Text;
		public int Type;
		public int SubType;
		public int Rating;
		public int Price;

		/// <summary>
		/// The price doubles per rating step: type 0 at rating 3 costs 1000 * 4 = 4000.
		/// </summary>
		public static int GetHardwarePrice(int Type, int Rating)
		{
			return HWBaseCost[Type] * (1 << (Rating-1));
		}

		public static string GetChipName(int Type)
		{
			return ChipNames[Type];
		}

		/// <summary>
		/// The price grows with the square of the rating: type 0 at rating 4 costs 16 * 150 = 2400.
		/// </summary>
		public static int GetChipPrice(int Type, int Rating)
		{
			return (Rating * Rating * ChipBaseCost[Type]);
		}

		public static int GetMaxHardwareRating(int Type)
		{
			return MaxHWLevel[Type];
		}

		public void Generate(int Type)
		{
			this.Type = Type;

			int PercentShift;
			switch(Type)
			{
				case ClassCharacter.IT_SOFTWARE:
					SubType = GameGlobals.Random(26);
					// Rerolls so that subtype 25 is never offered.
					while (SubType == 25)
						SubType = GameGlobals.Random(26);
					Rating = 2*GameGlobals.Character.Lifestyle + GameGlobals.Random(6) + 1;
					Price = ClassProgram.GetSoftwarePrice(SubType, Rating);
					Text = ClassProgram.GetSoftwareText(SubType, Rating);
					break;
				case ClassCharacter.IT_HARDWARE:
					SubType = GameGlobals.Random(ClassCharacter.NUM_HW);
					// Capped at MaxHWLevel, so subtype 8 never exceeds rating 1.
					Rating = 1 + GameGlobals.Random(GameGlobals.Character.Lifestyle+1);
					if (Rating > MaxHWLevel[SubType])
						Rating = MaxHWLevel[SubType];
					Price = GetHardwarePrice(SubType, Rating);
					Text = ClassCharacter.GetHardwareString(SubType, Rating);
					break;
				case ClassCharacter.IT_CHIP:
					SubType = GameGlobals.Random(ClassCharacter.NUM_CHIPS);
					Rating = 2*GameGlobals.Character.Lifestyle + GameGlobals.Random(6) + 2;
					Price = GetChipPrice(SubType, Rating);
					Text = string.Format("{0}  Level {1}", ChipNames[SubType], Rating);
					break;
				// An unknown Type leaves the other fields as they were, though the price shift
				// below still applies.
				default:
					break;
			}

			// Shifts the price by a roll of Random(31) minus 15, read as a percent. Integer math,
			// e.g. 1000 with PercentShift = -15 gives 850.
			PercentShift = GameGlobals.Random(15*2+1) - 15;
			Price += Price * PercentShift/100;
		}

		public void Save(StreamWriter sw)
		{
			sw.WriteLine(Text);
			sw.WriteLine(Type);
			sw.WriteLine(SubType);
			sw.WriteLine(Rating);
			sw.WriteLine(Price);
		}

		/// <summary>
		/// Reads the five lines in the order Save writes them; the version arguments are not used,
		/// and int.Parse throws on a malformed line.
		/// </summary>
		public void Load(StreamReader sr, short MajorVersion, short MinorVersion)
		{
			Text = sr.ReadLine();
			Type = int.Parse(sr.ReadLine());
			SubType = int.Parse(sr.ReadLine());
			Rating = int.Parse(sr.ReadLine());
			Price = int.Parse(sr.ReadLine());
		}

	}
}
