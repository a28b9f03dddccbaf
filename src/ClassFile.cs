/*
 * Models one data file in a node as a Type (an FT_ code), a Contents index that selects its
 * description, a Value, a Size and a State bit set. Generate fills these in for a file whose Type
 * is already set, using the character's system rating, the current contract and random draws, and
 * names the file after its owning node. GetLoadTime turns Size into turns, IsValidForScanEval
 * reads the State flags, and GetContentString and GetScanString map Type and Contents to text.
 * Save and Load write and read six fields as lines in one fixed order.
 */
using System;
using System.Linq;
using System.IO;


namespace CyberDeck
{
  public class ClassFile
  {
    /// <summary>
    /// The FT_ numbers double as indexes into ScanString, so the two must stay in the same order.
    /// </summary>
    public const int FT_USELESS = 0;      // Eh, no value.  Maybe some.
    public const int FT_VALUABLE = 1;     // Get nuyen for these
    public const int FT_PASSCODE = 2;     // Passcode for high security areas
    public const int FT_CLUE = 3;         // The passcode is hidden in here somewhere
    public const int FT_QUEST = 4;        // The objective of the scenario
    public const int FT_PROGRAM = 5;      // Use or sell
    public const int FT_P_SOURCE = 6;     // Use or sell
    public const int FT_C_SOURCE = 7;     // Use or sell

    public const int FO_VIEW = 0;
    public const int FO_GET = 1;
    public const int FO_EDIT = 2;
    public const int FO_ERASE = 3;

    public const int NUM_VAL_FILES = 14;

    /// <summary>
    /// For valuable files Contents indexes this table; its 14 entries match NUM_VAL_FILES.
    /// </summary>
    public static string[] ValuableFileContents = new string[]
    {
      "Research data",
      "Chemical formulae",
      "Personnel files",
      "Financial data",
      "Grade reports",
      "Security files",
      "Security camera recordings",
      "Blueprints",
      "Employee evaluation records",
      "Product information",
      "Medical records",
      "Records of illegal activity",
      "Test results",
      "Inventory records"
    };

    public static string[] UselessFileContents = new string[]
    {
      "Employee timesheets",
      "Sales brochures",
      "Employee mail",
      "Someone's poetry attempts",
      "A Christmas list",
      "Office party supply list",
      "Public service sign-up list",
      "Recording of the big game",
      "Garbage",
      "To-do list",
      "Outdated files",
      "Wedding guest list",
      "Bridal registry",
      "Grocery list",
      "Pictures of the family",
      "Pictures from office party",
      "Recordings from promotional event",
      "Yesterday's news",
      "Rejected ideas",
      "Someone's budget",
      "Garbled file",
      "Country music recordings",
      "Rock & Roll music recordings",
      "Easy listening music recordings",
      "Jazz music recordings",
      "Recording of Superbowl LXXXII",
      "Editorials",
      "Company history",
      "Educational media",
      "Hardware manual",
      "Software manual",
      "Motivational video",
      "A romance novel",
      "A sci-fi novel",
      "A mystery novel",
      "A thriller novel",
      "A romance holovid",
      "A sci-fi holovid",
      "A thriller holovid",
      "An action holovid",
      "A horror holovid",
      "Pirate copy of Starcraft 7",
      "A love letter",
      "Hate mail",
      "Joke of the day",
      "Top 10 list",
      "Letter to a relative",
      "Phonebook",
      "Travel brochures",
      "Junk mail",
      "Incomprehensible data",
      "Ramblings of a lunatic",
      "Recipe book",
      "A family tree",
    };

    /// <summary>
    /// Static fields initialize in textual order, so this must stay below UselessFileContents or
    /// the array would still be null when its Length is read.
    /// </summary>
    public static int NUM_USELESS_FILES = UselessFileContents.Length;


    /// <summary>
    /// States are single bits combined with OR and tested with AND, so a file in the node (1),
    /// scanned (16) and evaluated (32) has State 49.
    /// </summary>
    public static int STATE_IN_NODE = 1;
    public static int STATE_IN_DECK = 2;
    
    // Set in 'LookForFiles.  Allows us to know that this file's been
    //   changed in this node
    public static int STATE_EDITED_N = 4;
    public static int STATE_EDITED_D = 8;
    public static int STATE_SCAN = 16;
    public static int STATE_EVAL = 32;

    public static string ClueString = "<Clue>";
    public static string PasscodeString = "<Passcode File>";
    public static string ProgramString = "<Program>";
    public static string SourceString = "<Source Code>";

    public string Name;
    public int Type;
    public int Value;
    public int Contents;
    public int State;
    public ClassICE Tapeworm;
    public int Size;

    /// <summary>
    /// A new file starts worthless and in the node, with Contents and Size left at 0 until Generate
    /// sets them.
    /// </summary>
    public ClassFile()
    {
      Name = null;
      Type = FT_USELESS;
      Value = 0;
      Tapeworm = null;
      State = STATE_IN_NODE;
    }



    // GetContentString
    //    Return the contents string for an object of this file
    public string GetContentString()
    {
      // Contents must be a valid index into the table the Type selects, or an
      // IndexOutOfRangeException is thrown; types without their own case, FT_QUEST included, fall
      // to the valuable table.
      switch (Type)
      {
        case FT_USELESS:
          return(UselessFileContents[Contents]);

        case FT_CLUE:
          return (ClueString);

        case FT_PASSCODE:
          return (PasscodeString);

        case FT_PROGRAM:
          return (ProgramString);

        case FT_P_SOURCE:
        case FT_C_SOURCE:
          return (SourceString);

        case FT_VALUABLE:
        default:
          return(ValuableFileContents[Contents]);
      }
    }



    // Generate
    //    Generate the contents of a file
    public void Generate(ClassNode owningNode)
    {
      // Type must be set before this call, because each case keys off it and the useless case may
      // change it.
      switch (Type)
      {
        case FT_USELESS:
          // About 15 draws in 100 turn a useless file into a valuable one, with Contents taken
          // from ClassContract.GetFileTypePerCorp.
          if (GameGlobals.Random(100) < 15)  // Set up a CHECK: file
          {
            Type = FT_VALUABLE;
            Contents = ClassContract.GetFileTypePerCorp();
          }
          else
          {
            Contents = GameGlobals.Random(NUM_USELESS_FILES);
          }
          break;

        case FT_VALUABLE:
          Contents = ClassContract.GetFileTypePerCorp();
          // Base worth grows by 10 per point of system rating, and the next line shifts it by
          // (Random(31) - 15) percent; base 60 with a draw of 0 gives 60 + (60 * -15) / 100 = 51.
          Value = 5 + GameGlobals.DieRoll(5, 9) + 10 * GameGlobals.Character.System.Rating;
          Value = Value + ((Value * (GameGlobals.Random(31) - 15)) / 100);
          break;

        case FT_QUEST:
          // This has been set up in ClassContract
          Contents = (int)GameGlobals.Character.Contract.TargetObject;
          break;


        case FT_PROGRAM:
        case FT_P_SOURCE:
        case FT_C_SOURCE:
          // Chip source picks a chip index, and the other two types draw from Random(26), drawing
          // again whenever 25 comes up.
          if (Type == FT_C_SOURCE)
          {
            Contents = GameGlobals.Random(ClassCharacter.NUM_CHIPS);
          }
          else
          {
            do
            {
              Contents = GameGlobals.Random(26);
            } while (Contents == 25);
          }
          // Here Value is a rating near the system rating: draws below 15 give rating-2, 15 to 44
          // give rating-1, 45 to 84 give the rating itself, 85 to 94 give rating+1, and the rest
          // give rating+2.
          int r = GameGlobals.Random(100);
          if (r < 15)
          {
            Value = GameGlobals.Character.System.Rating - 2;
          }
          else if (r < 45)
          {
            Value = GameGlobals.Character.System.Rating - 1;
          }
          else if (r < 85)
          {
            Value = GameGlobals.Character.System.Rating;
          }
          else if (r < 95)
          {
            Value = GameGlobals.Character.System.Rating + 1;
          }
          else
          {
            Value = GameGlobals.Character.System.Rating + 2;
          }

          // A low rating can push Value to zero or below, so it is held at 1; rating 2 with r = 10
          // gives 0, which is raised to 1.
          if (Value < 1)
          {
            Value = 1;
          }
          break;
      }

      // Size depends on the rating in Value, so it has to be computed after the switch; program
      // source takes twice the size of the program it matches.
      if (Type == FT_PROGRAM)
      {
        Size = ClassProgram.GetProgramSize(Contents, Value);
      }
      else if (Type == FT_P_SOURCE)
      {
        Size = 2 * ClassProgram.GetProgramSize(Contents, Value);
      }
      else if (Type == FT_C_SOURCE)
      {
        Size = 2 * ClassCharacter.GetChipComplexity(Contents) * Value;
      }
      else
      {
        // Data files are sized from the system rating alone, as twice the rating plus DieRoll(min,
        // 4).
        int min = 2 * GameGlobals.Character.System.Rating;
        Size = min + GameGlobals.DieRoll(min, 4);
      }

      // The name is the node's name, a dash and four uppercase hex digits, so a draw of 163 gives
      // the suffix 00A3.
      Name = string.Format("{0}-{1:X4}", owningNode.Name, GameGlobals.Random(0x10000));
    }



    /// <summary>
    /// Returns turns, never below 1: exactly 1 when the current area has an activated HighSpeedIO
    /// node, otherwise Size divided by the bus bandwidth, rounded up.
    /// </summary>
    public int GetLoadTime()
    {
      int LoadTime;

      // See if this node has a HighSpeedIO node
      if ((GameGlobals.Character.CurrentNode.ParentArea.
            HighSpeedIONode != null) &&
          (GameGlobals.Character.CurrentNode.ParentArea.
            HighSpeedIONode.Activated))
      {
        LoadTime = 1;
      }
      else
      {
        // Bandwidth doubles with each level of bus hardware, and adding DataBand-1 rounds the
        // division up; Size 20 at level 2 gives a band of 4 and (20+3)/4 = 5 turns.
        int DataBand = 1 << GameGlobals.Character.Hardware[ClassCharacter.HW_HIGH_BW_BUS];
        LoadTime = (Size + (DataBand - 1)) / DataBand;

        // A file takes at least one turn.
        if (LoadTime < 1)
        {
          // A Size of 0 divides to 0, so it is raised to 1 here.
          LoadTime = 1;
        }
      }

      return (LoadTime);
    }



    public bool IsValidForScanEval(int ProgramClass)
    {
      // For class 17 the file must be in the node and not yet flagged STATE_SCAN, and it must
      // either have no tapeworm or have that tapeworm bypassed.
      if (ProgramClass == 17)
      {
        if (((State & STATE_SCAN) == 0) && 
            ((State & STATE_IN_NODE) != 0))
        {
          if ((Tapeworm == null) || 
              (Tapeworm.Bypassed == true))
          {
            return (true);
          }
        }
        return(false);
      }

      // Every other class needs STATE_SCAN set, STATE_EVAL clear and the file in the node, and it
      // rejects useless and quest files and any file with a tapeworm, even a bypassed one.
      if (((State & STATE_SCAN) != 0) && 
          ((State & STATE_EVAL) == 0) && 
          ((State & STATE_IN_NODE) != 0))
      {
        if ((Type != FT_USELESS) && 
            (Type != FT_QUEST) && 
            (Tapeworm == null))
        {
          return (true);
        }
      }

      return (false);
    }


      
    /// <summary>
    /// Load reads these same lines in this same order, so the two methods must change together.
    /// </summary>
    public void Save(StreamWriter sw)
    {
      sw.WriteLine(Name);
      sw.WriteLine(Type);
      sw.WriteLine(Value);
      sw.WriteLine(Contents);
      sw.WriteLine(State);
      sw.WriteLine(Size);
    }



    /// <summary>
    /// int.Parse throws a FormatException on a line that is not a number, and a stream that ends
    /// early yields null, which makes it throw an ArgumentNullException.
    /// </summary>
    public void Load(StreamReader sr, short MajorVersion,
        short MinorVersion)
    {
      Name = sr.ReadLine();
      Type = int.Parse(sr.ReadLine());
      Value = int.Parse(sr.ReadLine());
      Contents = int.Parse(sr.ReadLine());
      State = int.Parse(sr.ReadLine());
      Size = int.Parse(sr.ReadLine());
    }



    /// <summary>
    /// Indexed by Type, with one entry per FT_ code in the same order; both source types share one
    /// label.
    /// </summary>
    public static string[] ScanString = new string[]
    {
      // 0
      "Worthless",

      // 1
      "Valuable",

      // 2
      "*Passcode*",

      // 3
      "*Clue*",

      // 4
      "*Contract*",

      // 5
      "*Program*",

      // 6
      "*Source Code*",

      // 7
      "*Source Code*"
    };



    public string GetScanString()
    {
      // A Type outside 0 to 7 throws an IndexOutOfRangeException.
      return (ScanString[Type]);
    }
  }
}
