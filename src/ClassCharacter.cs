/*
 * Holds the full state of one player character and the rules that change it, both between runs and
 * during one. A new game runs the constructor for base values, then CreateNew applies the starting
 * bonus and builds the first programs, contracts, shop stock and hotkeys. PassTime drives the
 * calendar and the economy: rent, expiring contracts, the weekly refresh, chip burning, deliveries
 * and alert decay. GetEffectiveRating and CalcCurrentLoad turn chips, skills, loaded software and
 * damage into play values, and CalcCurrentLoad must run again whenever Software or load state
 * changes. SaveGame and LoadGame write and read one value per line in a single fixed order,
 * storing object references as list indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Managers;
using System.IO;

namespace CyberDeck
{
    public class ClassCharacter
    {
        // item types
        public const int IT_SOFTWARE = 0;
        /// <summary>
        /// IT_ values choose how PassTime applies a delivered order and which table
        /// GetCurrentItemLevel reads. OrderItemType uses -1 instead of any of them to mean no order
        /// is pending.
        /// </summary>
        public const int IT_CHIP = 1;
        public const int IT_HARDWARE = 2;

        // chip types
        public const int CHIP_CPU = 0;
        /// <summary>
        /// CHIP_ values index the Chip array. NUM_CHIPS sets both its size and how many chip lines
        /// SaveGame writes and LoadGame reads.
        /// </summary>
        public const int CHIP_ATTACK = 1;
        public const int CHIP_DEFENSE = 2;
        public const int CHIP_STEALTH = 3;
        public const int CHIP_ANALYSIS = 4;
        public const int CHIP_COPROCESSOR = 5;
        public const int NUM_CHIPS = 6;

        // crf flags
        public static int CRF_ALARMS_SET = 1;

        // hardware types
        public const int HW_CHIP_BURNER = 0;
        public const int HW_SURGE_SUPP = 1;
        public const int HW_NEURAL_DAMPER = 2;
        public const int HW_TRACE_MONITOR = 3;
        public const int HW_BIO_MONITOR = 4;
        public const int HW_HIGH_BW_BUS = 5;
        public const int HW_MAPPER = 6;
        public const int HW_DESIGN_ASSIST = 7;
        public const int HW_PROXY = 8;
        /// <summary>
        /// NUM_HW counts the named HW_ entries and matches the nine HardwareName strings. The
        /// Hardware array is sized by NUM_HW_RESERVED instead, and all 20 slots are saved and
        /// loaded, so the save layout does not change when hardware types are added below 20.
        /// </summary>
        public const int NUM_HW = 9;
        public const int NUM_HW_RESERVED = 20;
      
        // ratings
        public const int RATING_ATTACK = 0;
        /// <summary>
        /// These four values are the only Types the switch in GetEffectiveRating handles. Any other
        /// value skips the switch and gets only the shared modifiers.
        /// </summary>
        public const int RATING_DEFENSE = 1;
        public const int RATING_STEALTH = 2;
        public const int RATING_ANALYSIS = 3;

        // starting bonus
        public static int BONUS_NONE = 0;
        /// <summary>
        /// These values are the argument to CreateNew. BONUS_NONE matches no branch there, so the
        /// character keeps the constructor values and rating 1 programs.
        /// </summary>
        public static int BONUS_SKILLS = 1;
        public static int BONUS_HARDWARE = 2;
        public static int BONUS_SOFTWARE = 3;
        public static int BONUS_MONEY = 4;

        // decoys
        public static int MAX_DECOYS = 5;

        // Lifestyle
        public static int LS_STREET = 0;
        /// <summary>
        /// Lifestyle values index LifestyleString and GameGlobals.LifestyleMonthlyCost.
        /// MAX_LIFESTYLE is the highest valid index, and PassTime lowers Lifestyle one step at a
        /// time but never below LS_STREET.
        /// </summary>
        public static int LS_LOW = 1;
        public static int LS_MED = 2;
        public static int LS_HIGH = 3;
        public static int LS_ELITE = 4;               
        public static int MAX_LIFESTYLE = 4;

        // load
        public static int LS_LIGHT = 0;
        /// <summary>
        /// These are values for LoadStatus, set by CalcCurrentLoad. They are a separate scale from
        /// lifestyle even though they share the LS_ prefix and some numbers.
        /// </summary>
        public static int LS_NORMAL = 1;
        public static int LS_HEAVY = 2;

        // hotkeys
        public static int DPAD_UP = 0;
        /// <summary>
        /// A hotkey slot is a trigger base plus a direction. LEFT_TRIGGER maps directions to slots
        /// 0-3 and RIGHT_TRIGGER to slots 4-7; for example, RIGHT_TRIGGER + DPAD_LEFT is slot 7 of
        /// NUM_HOTKEYS.
        /// </summary>
        public static int DPAD_RIGHT = 1;
        public static int DPAD_DOWN = 2;
        public static int DPAD_LEFT = 3;
        public static int LEFT_TRIGGER = 0;
        public static int RIGHT_TRIGGER = 4;
        public static int NUM_HOTKEYS = 8;

        /// <summary>
        /// Indexed by the HW_ constants in declaration order; GetHardwareName returns the entry
        /// directly.
        /// </summary>
        public static string[] HardwareName = new string[]
        {"Chip Burner", 
        "Surge Suppressor",
        "Neural Damper",
        "Trace Monitor",
        "Bio Monitor",
        "High Bandwidth Bus",
        "Proximity Mapper",
        "Design Assistant",
        "AntiTrace Proxy"};
        /// <summary>
        /// One flag per program class, 0 to 25. CreateNew creates a starting program for each true
        /// entry, using the entry's index as the program class.
        /// </summary>
        public static bool[] InitialProgramFlag = new bool[]{true, false, false, false, false, true, false, false, false, true, false, true, true, true, true, false, true, true, true, true, false, false, false, false, false, false};
        public bool GameOver;
        /// <summary>
        /// Set only while on a run. LoadGame builds it only when the saved OnRun is true, and
        /// SaveGame writes it only then.
        /// </summary>
        public ClassSystem System;
        /// <summary>
        /// The accepted contract, which is also kept in Contracts. PassTime and
        /// ClearCurrentContract compare contracts by reference, so this must point at the same
        /// object that sits in the list.
        /// </summary>
        public ClassContract Contract;

        public bool IronMan;
        public string Name;
        public int Credits;
        public int Lifestyle;
        /// <summary>
        /// Indexed by Lifestyle, so it needs one string for each value from LS_STREET to
        /// MAX_LIFESTYLE.
        /// </summary>
        private String[] LifestyleString = {"Poverty",
        "Lower Class",
        "Middle Class",
        "Upper Class",
        "Elite"};

        public int RepLevel;
        /// <summary>
        /// PassTime lowers RepPoints when a deadline is missed. It drops RepLevel by one when the
        /// points fall below GameGlobals.CalcRepPointsForNextLevel(RepLevel - 1).
        /// </summary>
        public int RepPoints;

        // skills
        public int Attack;
        public int Defense;
        public int Stealth;
        public int Analysis;
        public int Programming;
        public int ChipDesign;
        public int SkillPoints;

        public int Image;

        // current loaded programs
        public int CurrentLoad;
        /// <summary>
        /// Not saved; LoadGame sets it again through CalcCurrentLoad.
        /// </summary>
        public int LoadStatus;

        /// <summary>
        /// One counter per corporation. PassTime lowers each nonzero entry by one at every month
        /// rollover, so a value counts the months left.
        /// </summary>
        public byte[] Backdoor = new byte[GameGlobals.NUM_CORP];

        // Time and System Alerts
        public byte[] SystemAlerts = new byte[GameGlobals.NUM_CORP];

        // chips
        public int[] Chip = new int[NUM_CHIPS];
        // hardware
        public int[] Hardware = new int[NUM_HW_RESERVED];

        /// <summary>
        /// Default, hotkey, active and transfer references all point into this list and are saved
        /// as indexes into it. The order of Software at save time therefore decides how those
        /// references are restored.
        /// </summary>
        public List<ClassProgram> Software = new List<ClassProgram>();
        public List<ClassContract> Contracts = new List<ClassContract>();

        // default programs
        public ClassProgram defAttack;
        public ClassProgram defArmor;
        public ClassProgram defShield;
        public ClassProgram defHide;
        public ClassProgram defReflect;

        public int ProjectType; // -1 if non
        public int ProjectClass;
        public int ProjectRating;
        public int ProjectInitialTime;
        public int ProjectTimeLeft;

        /// <summary>
        /// ChipBurning is an entry of SourceCode and is saved as its index there. ChipBurnt holds a
        /// finished chip until InstallChip copies it into Chip, and it is not written to the save.
        /// </summary>
        public ClassSource ChipBurning;
        public ClassSource ChipBurnt;
        public int ChipBurnTimeLeft;

        /// <summary>
        /// These fields mean something only while OrderItemType is not -1. PassTime counts
        /// OrderTimeLeft down by days and applies the item when it reaches zero or less.
        /// </summary>
        public int OrderItemType;
        public int OrderItemClass;
        public int OrderItemRating;
        public int OrderTimeLeft;

        /// <summary>
        /// Month runs 0 to 11 and wraps to 0 while Year goes up. DayofMonth is compared with
        /// GameGlobals.GetDays(Month, Year). DayofWeek counts days toward the weekly refresh and is
        /// back in 0 to 6 after PassTime.
        /// </summary>
        public int DayofMonth;
        public int Month;
        public int Year;
        public int DayofWeek;

        public List<ClassSource> SourceCode = new List<ClassSource>();
        public List<ClassShopItem> ShopList = new List<ClassShopItem>();
        /// <summary>
        /// Each slot holds a reference into Software or null. ClearCurrentContract clears any slot
        /// pointing at a program it removes.
        /// </summary>
        public ClassProgram[] Hotkeys = new ClassProgram[NUM_HOTKEYS];

        /// <summary>
        /// Run state from here on is saved only when OnRun is true. While OnRun, CalcCurrentLoad
        /// keeps the programs' LoadedRating values instead of resetting them.
        /// </summary>
        public bool OnRun;
        public int RunFlags;
        public int RunTime;
        public int HealthPhysical;
        public int HealthMental;
        public int HealthDeck;
        public int DamageMental;
        public int DamageDeck;

        public ClassNode CurrentNode;
        public Point NodeLoc;
        public Point ScreenLoc;
        /// <summary>
        /// Holds the ICE at CurrentNode. LoadGame rebuilds it by scanning System.IceList for ICE
        /// whose CurrentNode matches.
        /// </summary>
        public List<ClassICE> CurrentICEList = new List<ClassICE>(5);
        public ClassICE TargettedICE;
        public int HighestDeceivedICE;

        public ClassProgram ActiveArmor;
        public ClassProgram ActiveShield;
        public ClassProgram ActiveHide;
        public ClassProgram ActiveScan;
        public ClassProgram ActiveReflect;
        public ClassProgram ActiveBoost;

        /// <summary>
        /// Only the first DecoyCount entries are in use, and only those are saved and loaded.
        /// </summary>
        public Point[] DecoyLocation = new Point[MAX_DECOYS];
        public int DecoyCount;

        public int ClientProgramStatus; // software package modifier, if mult clients have same type

        public ClassICE TraceICE;
        public int TraceInitialTime; // 0 if no trace in progress
        public int TraceTurnsLeft;
        public int TraceType;
        public bool Traced;

        public ClassProgram TransferProgram;
        public ClassFile TransferFile;
        public int TransferInitialTime; // 0 if no transfer in progress
        public int TransferTurnsLeft;
        // 0 = putting a file, 1 = stealing
        public int FileTransferType;

        public int CurrentScanMP;
        public int ScanPos = -1;
        public ClassFile ScanFile;

        /// <summary>
        /// Sets the base values that CreateNew builds on. With Software still empty, the
        /// CalcCurrentLoad call gives CurrentLoad 0. With every chip at 1, the light threshold is
        /// (1 + 1) * 10 = 20, so LoadStatus starts as LS_LIGHT.
        /// </summary>
        public ClassCharacter()
        {
            IronMan = false;
            Credits = 100;
            // start level zero
            RepLevel = 0;
            RepPoints = 0;
            Lifestyle = LS_STREET;

            // skills start at 1
            Attack = 1;
            Defense = 1;
            Stealth = 1;
            Analysis = 1;
            Programming = 1;
            ChipDesign = 1;

            SkillPoints = 0;

            Image = 0;

            for (int i = 0; i < GameGlobals.NUM_CORP; i++)
            {
                Backdoor[i] = 0;
                SystemAlerts[i] = 0;
            }

            // chips
            Chip[CHIP_CPU] = 1;
            Chip[CHIP_ATTACK] = 1;
            Chip[CHIP_DEFENSE] = 1;
            Chip[CHIP_STEALTH] = 1;
            Chip[CHIP_ANALYSIS] = 1;
            Chip[CHIP_COPROCESSOR] = 1;

            for (int i = 0; i < NUM_HW_RESERVED; i++)
            {
                Hardware[i] = 0;
            }

            DayofMonth = 0;
            Month = 0;
            Year = 2132;
            DayofWeek = 0;

            OnRun = false;
            HealthPhysical = GameGlobals.MAX_HEALTH;
            Contract = null;
            System = null;

            ProjectType = -1;
            ProjectClass = 0;
            ProjectRating = 0;
            ProjectInitialTime = 0;
            ProjectTimeLeft = 0;

            ChipBurning = null;
            ChipBurnTimeLeft = 0;

            defAttack = defArmor = defShield = defHide = defReflect = null;
            DecoyCount = 0;
            ClientProgramStatus = 0;

            // A value of -1 means no order is pending, so PassTime skips the delivery check.
            OrderItemType = -1;

            DamageMental = 0;
            DamageDeck = 0;

            CalcCurrentLoad();

            for (int i = 0; i < NUM_HOTKEYS; i++)
            {
                Hotkeys[i] = null;
            }
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the object. It empties the collections and
        /// drops the contract, system and hotkey references.
        /// </summary>
        ~ClassCharacter()
        {
            Software.Clear();
            Contracts.Clear();
            Contract = null;
            ShopList.Clear();
            System = null;
            CurrentICEList.Clear();
            SourceCode.Clear();
            for (int i = 0; i < NUM_HOTKEYS; i++)
            {
                Hotkeys[i] = null;
            }
        }

        /// <summary>
        /// Expects the constructor values: the skill and hardware bonuses raise the 1s to 2, and
        /// the money bonus replaces the starting 100 credits with 2000. It then creates the
        /// starting software, contracts, shop stock and hotkeys, in that order, because the hotkeys
        /// refer to programs created in the first step.
        /// </summary>
        public void CreateNew(int Bonus)
        {
            if (Bonus == BONUS_SKILLS)
            {
                Attack = Defense = Stealth = Analysis = Programming = ChipDesign = 2;
            }
            else if (Bonus == BONUS_HARDWARE)
            {
                Chip[CHIP_CPU] = Chip[CHIP_ATTACK] = Chip[CHIP_DEFENSE] = Chip[CHIP_STEALTH] = Chip[CHIP_ANALYSIS] = Chip[CHIP_COPROCESSOR] = 2;
            }
            else if (Bonus == BONUS_MONEY)
            {
                Credits = 2000;
            }
        
            // create attack, armor, defense, hide, and reflect programs
            for (int i = 0; i < 26; i++)
            {
                // The loop index is the program class. Only classes flagged true in
                // InitialProgramFlag get a program.
                if (InitialProgramFlag[i])
                {
                    ClassProgram newProgram = new ClassProgram();
                    // The software bonus gives every starting program rating 2 instead of 1.
                    if (Bonus == BONUS_SOFTWARE)
                    {
                        newProgram.GetInitValues(i, 2);
                    }
                    else
                    {
                        newProgram.GetInitValues(i, 1);
                    }
                    // Marks the program so that CalcCurrentLoad loads it at full Rating whenever
                    // the character is not on a run.
                    newProgram.LoadByDefault = true;
                    Software.Add(newProgram);

                    // Remembers the default programs by class; an index not listed here leaves the
                    // default slots untouched.
                    switch (i)
                    {
                        case 0:
                            defAttack = newProgram;
                            break;
                        case 8:
                            defShield = newProgram;
                            break;
                        case 12:
                            defArmor = newProgram;
                            break;
                        case 13:
                            defHide = newProgram;
                            break;
                        case 20:
                            defReflect = newProgram;
                            break;
                    }
                }
            }

            // A new character has RepLevel 0, so GenerateContracts works with a cap of 3
            // contracts.
            GenerateContracts();
            GenerateShopItems();

            // Fills the left trigger slots 0 to 3 from the default program references; a slot gets
            // null if its reference is null.
            Hotkeys[LEFT_TRIGGER + DPAD_UP] = defAttack;
            Hotkeys[LEFT_TRIGGER + DPAD_DOWN] = defHide;
            Hotkeys[LEFT_TRIGGER + DPAD_LEFT] = defShield;
            Hotkeys[LEFT_TRIGGER + DPAD_RIGHT] = defArmor;

            // Fills the right trigger slots 4 to 7 by program class. If two programs share a
            // class, the one later in Software wins the slot.
            foreach (ClassProgram p in Software)
            {
                switch (p.Class)
                {
                    case 5:
                        Hotkeys[RIGHT_TRIGGER + DPAD_UP] = p;
                        break;
                    case 17:
                        Hotkeys[RIGHT_TRIGGER + DPAD_LEFT] = p;
                        break;
                    case 14:
                        Hotkeys[RIGHT_TRIGGER + DPAD_DOWN] = p;
                        break;
                    case 18:
                        Hotkeys[RIGHT_TRIGGER + DPAD_RIGHT] = p;
                        break;
                }
            }

        }

        public string GetLifestyleString()
        {
            // Lifestyle must be 0 to 4; any other value makes the array access throw
            // IndexOutOfRangeException.
            return LifestyleString[Lifestyle];
        }

        /// <summary>
        /// Sums GetSize over every program with a nonzero LoadedRating, then classifies the total
        /// against the chip thresholds. Off a run, LoadedRating is first reset: default programs
        /// take their full Rating and every other program takes 0. Call it again after changing
        /// Software, chips or OnRun so that LoadStatus stays current.
        /// </summary>
        public void CalcCurrentLoad()
        {
            // add load from all loaded programs
            CurrentLoad = 0;
            foreach (ClassProgram p in Software)
            {
                // On a run, LoadedRating is left as the run code set it, so programs loaded
                // mid-run still count.
                if (!OnRun)
                {
                    // make sure default programs always have rating
                    if (p.LoadByDefault)
                    {
                        p.LoadedRating = p.Rating;
                    }
                    else
                    {
                        // not running, set loadedrating to zero
                        p.LoadedRating = 0;
                    }
                }

                if (p.LoadedRating != 0)
                {
                    CurrentLoad += p.GetSize();
                }
            }

            // Only Light and Heavy are used here; Max is filled but not read.
            int Light = 0, Heavy = 0, Max = 0;
            GetLoadRatings(ref Light, ref Heavy, ref Max);
            
            // The bounds are strict: with Light 20 and Heavy 40, a load of 19 is light, 20 through
            // 40 are normal, and 41 is heavy.
            if (CurrentLoad < Light)
            {
                LoadStatus = LS_LIGHT;
            }
            else if (CurrentLoad > Heavy)
            {
                LoadStatus = LS_HEAVY;
            }
            else
            {
                LoadStatus = LS_NORMAL;
            }
        }

        public void GenerateContracts()
        {
            // add a contract or contracts
            int MaxContracts = 3 + (RepLevel / 5);

            // MaxContracts is 3 plus one per 5 rep levels; RepLevel 7 gives 4. At or over the cap,
            // addCount becomes zero or negative and the loop below adds nothing.
            int addCount = 1 + GameGlobals.Random(MaxContracts);
            // don't go over the maximum number of contracts
            if (addCount + Contracts.Count > MaxContracts)
            {
                addCount = MaxContracts - Contracts.Count;
            }

            // Each added contract is filled in by ClassContract.Generate and appended; existing
            // contracts are kept.
            while (addCount-- > 0)
            {
                ClassContract cont = new ClassContract();
                cont.Generate();
                Contracts.Add(cont);
            }
        }

        /// <summary>
        /// Drops the accepted contract from Contracts and sets Contract to null. For a run-program
        /// contract it also removes the contract's program from Software and from every hotkey.
        /// Does nothing when no contract is accepted.
        /// </summary>
        public void ClearCurrentContract()
        {
            ClassProgram proggy = null;
            if (Contract != null)
            {

                // clear out temp contract prgoram
                // remove this contract's program if any
                if (Contract.Type == ClassContract.CONTRACT_TYPE.CONT_RUN_PROGRAM)
                {
                    foreach (ClassProgram p in Software)
                    {
                        // Only the first program of class 25 found in Software is removed.
                        if (p.Class == 25)
                        {
                            proggy = p;
                            break;
                        }
                    }

                    if (proggy != null)
                    {
                        Software.Remove(proggy);

                        for (int i = 0; i < NUM_HOTKEYS; i++)
                        {
                            // Hotkeys are cleared through GameGlobals.Character rather than this
                            // instance, so that a slot does not keep pointing at the removed
                            // program.
                            if (GameGlobals.Character.Hotkeys[i] == proggy)
                            {
                                GameGlobals.Character.Hotkeys[i] = null;
                            }
                        }

                        proggy = null;
                    }

                    // Runs for every run-program contract, whether or not a program was removed,
                    // so that CurrentLoad and LoadStatus match the current Software.
                    CalcCurrentLoad();
                }

                // Removal is by reference; if the contract is not in the list, List.Remove returns
                // false and nothing changes.
                Contracts.Remove(Contract);
                Contract = null;
            }
        }

        /// <summary>
        /// Replaces the whole stock. It fills three batches in turn, calling ClassShopItem.Generate
        /// with argument 0, then 2, then 1. Every added item differs from all earlier ones in Type,
        /// SubType or Rating.
        /// </summary>
        public void GenerateShopItems()
        {
            ShopList.Clear();

            // 3 to 12 common program spots
            int itemCount = 3 + GameGlobals.Random(4) + GameGlobals.Random(4) + GameGlobals.Random(4);

            for (int i = 0; i < itemCount; i++)
            {
                ClassShopItem item = new ClassShopItem();

                // MUST not find item in list
                do
                {
                    // The same item object is generated again until FindShopItem reports no match.
                    // The loop ends only once Generate produces a Type, SubType and Rating triple
                    // that is not already listed.
                    item.Generate(0);
                } while (FindShopItem(item));
                ShopList.Add(item);
            }

            // 1 to 4 programs that can only be purchased in small numbers
            itemCount = 1 + GameGlobals.Random(4);

            for (int i = 0; i < itemCount; i++)
            {
                ClassShopItem item = new ClassShopItem();

                // MUST not find item in list
                do
                {
                    item.Generate(2);
                } while (FindShopItem(item));
                ShopList.Add(item);
            }

            // finally 2 to 8 random spots
            itemCount = 2 + GameGlobals.Random(4) + GameGlobals.Random(4);

            for (int i = 0; i < itemCount; i++)
            {
                ClassShopItem item = new ClassShopItem();

                // MUST not find item in list
                do
                {
                    item.Generate(1);
                } while (FindShopItem(item));
                ShopList.Add(item);
            }
        }

        // find if this program is in shop list
        public bool FindShopItem(ClassShopItem item)
        {
            foreach (ClassShopItem sh in ShopList)
            {
                // Items count as equal when Type, SubType and Rating all match, so the same
                // program at another rating is a different item.
                if (item.Type == sh.Type &&
                    item.SubType == sh.SubType &&
                    item.Rating == sh.Rating)
                {
                    return true;
                }
            }
            return false;
        }

        // find highest rating program of given type
        public ClassProgram FindProgram(int Type, bool Loaded = true)
        {
            // With Loaded true, only programs with LoadedRating above 0 count, and the one with
            // the highest LoadedRating wins. With Loaded false, the highest Rating wins whether or
            // not the program is loaded. Ties keep the earlier program in Software, and the method
            // returns null when no program of the class qualifies.
            ClassProgram ret = null;
            foreach (ClassProgram p in Software)
            {
                if (p.Class == Type)
                {
                    if (Loaded)
                    {
                        // ignore non loaded programs!!!
                        if (p.LoadedRating > 0 && (ret == null || p.LoadedRating > ret.LoadedRating))
                        {
                            ret = p;
                        }
                    }
                    else
                    {
                        // ignore loaded ratings here too!!!!
                        if (ret == null || p.Rating > ret.Rating)
                        {
                            ret = p;
                        }
                    }
                }
            }

            return ret;
        }

        // only pass in attack, defense, stealth, analysis
        public int GetEffectiveRating(int Type)
        {
            // Starts from the chip rating capped by the CPU chip, adds the matching skill, then
            // applies situational modifiers. For example, an attack chip of 3, CPU 2 and Attack 2
            // with no smoke give min(3,2)+2+3 = 7. A light load makes that 8, before the damage
            // modifiers. The method reads CurrentNode.ActiveSmokeLevel, so CurrentNode must be set
            // when Type is one of the four ratings.
            int ret = 0;

            // both chip and skill
            switch (Type)
            {
                case RATING_ATTACK:
                    // Taking the minimum with the CPU means a chip rated above the CPU adds only
                    // the CPU's rating.
                    ret = GameGlobals.Min(Chip[CHIP_ATTACK], Chip[CHIP_CPU]) + Attack;
                    // Smoke works both ways: attack and analysis lose 4, while defense and stealth
                    // gain 4. Without smoke, only attack and defense get +3.
                    if (CurrentNode.ActiveSmokeLevel > 0)
                    {
                        ret -= 4;
                    }
                    else
                    {
                        ret += 3;
                    }
                    break;
                
                case RATING_DEFENSE:
                    ret = GameGlobals.Min(Chip[CHIP_DEFENSE], Chip[CHIP_CPU]) + Defense;
                    if (CurrentNode.ActiveSmokeLevel > 0)
                    {
                        ret += 4;
                    }
                    else
                    {
                        ret += 3;
                    }
                    break;

                case RATING_STEALTH:
                    ret = GameGlobals.Min(Chip[CHIP_STEALTH], Chip[CHIP_CPU]) + Stealth;
                    if (CurrentNode.ActiveSmokeLevel > 0)
                    {
                        ret += 4;
                    }
                    
                    // Being traced costs 4 stealth; an active boost program of class 23 gives 3
                    // back.
                    if (Traced)
                    {
                        ret -= 4;
                    }

                    if (ActiveBoost != null && ActiveBoost.Class == 23)
                    {
                        ret += 3;
                    }
                    break;
                
                case RATING_ANALYSIS:
                    ret = GameGlobals.Min(Chip[CHIP_ANALYSIS], Chip[CHIP_CPU]) + Analysis;
                    if (CurrentNode.ActiveSmokeLevel > 0)
                    {
                        ret -= 4;
                    }

                    // Only a boost of class 24 helps analysis; the class 23 boost applies only to
                    // stealth.
                    if (ActiveBoost != null && ActiveBoost.Class == 24)
                    {
                        ret += 3;
                    }
                    break;
            }

            // load
            if (LoadStatus == LS_LIGHT)
            {
                // A light load gives +1 and a heavy load gives -2; a normal load has no effect.
                ret += 1;
            }
            else if (LoadStatus == LS_HEAVY)
            {
                ret -= 2;
            }

            // client malus
            if (ClientProgramStatus != 0)
            {
                // Any nonzero ClientProgramStatus costs exactly 3, whatever its value.
                ret -= 3;
            }

            // deck damage
            ret += GameGlobals.GetConditionModifier(HealthDeck) / 2;

            // the worse of mental and physical damage applies to all skills
            ret += GameGlobals.GetConditionModifier(GameGlobals.Min(HealthMental, HealthPhysical));

            // The deck modifier is halved with integer division, which truncates toward zero, so
            // -3 becomes -1. The mental and physical modifier is taken from whichever health value
            // is lower.
            return ret;
        }

        /// <summary>
        /// Triangular number 0+1+...+(Skill-1): a skill of 1 gives 0, 2 gives 1, 3 gives 3 and 4
        /// gives 6.
        /// </summary>
        public int TotalPoints(int Skill)
        {
            return (Skill * (Skill - 1)) / 2;
        }

        /// <summary>
        /// Averages unspent points plus the triangular total of the six skills, with integer
        /// division by 6. It then takes away 1, 2, 3 and so on while enough points remain, and
        /// returns the next step number. All skills at 1 give 0 points and level 1; all at 3 give
        /// 18/6 = 3, which becomes 2 after the first step and 0 after the second, so the result is
        /// 3.
        /// </summary>
        public int GetEffectiveLevel()
        {
            int points = SkillPoints;
            points += TotalPoints(Attack);
            points += TotalPoints(Defense);
            points += TotalPoints(Stealth);
            points += TotalPoints(Analysis);
            points += TotalPoints(Programming);
            points += TotalPoints(ChipDesign);
            points /= 6;

            int i = 1;
            while (points >= i)
            {
                points -= i;
                i++;
            }

            return i;
        }

        /// <summary>
        /// Passed as the callback of the chip-done message box in PassTime. It overwrites Chip at
        /// the burnt chip's class with its rating, then clears ChipBurnt so that the same chip
        /// cannot be installed twice.
        /// </summary>
        private void InstallChip()
        {
            // just in case the user didn't install it before leaving others station
            if (ChipBurnt == null)
            {
                return;
            }

            Chip[ChipBurnt.Class] = ChipBurnt.Rating;
            ChipBurnt = null;
        }

        // returns true for game over
        public bool PassTime(int Days, Screen Parent)
        {
            // Returns true only when rent cannot be paid even at the street lifestyle; that return
            // skips every later step of this call. Otherwise it runs all the daily and weekly
            // updates for the Days passed and returns false.
            DayofMonth += Days;
            // Loops so that a large Days value can cross several months, charging rent once for
            // each. For example, day 28 plus 5 in a 30-day month leaves day 3 of the next month.
            while (DayofMonth >= GameGlobals.GetDays(Month, Year))
            {
                DayofMonth -= GameGlobals.GetDays(Month, Year);
                Month++;

                if (Month == 12)
                {
                    Month = 0;
                    Year++;
                }

                // Rent is charged at the current lifestyle and reported in a message box.
                if (Credits >= GameGlobals.LifestyleMonthlyCost[Lifestyle])
                {
                    Credits -= GameGlobals.LifestyleMonthlyCost[Lifestyle];
                    GameGlobals.DeckerMessageBox(String.Format("Your monthly rent of {0}cr has been collected.", GameGlobals.LifestyleMonthlyCost[Lifestyle]), Parent);
                }
                else
                {
                    // Steps the lifestyle down one level at a time until the rent fits. For
                    // example, with 150cr and monthly costs of 200 at level 2 and 100 at level 1,
                    // the loop stops at level 1, charges 100 and leaves 50.
                    while (Credits < GameGlobals.LifestyleMonthlyCost[Lifestyle])
                    {
                        if (Lifestyle == LS_STREET)
                        {
                            // game over!
                            GameGlobals.DeckerMessageBox("You are broke.  Some thugs come to repossess all of your possessions, including your cyberdeck.\nGame over.", Parent);
                            return true;
                        }
                        else
                        {
                            Lifestyle--;
                        }
                    }

                    Credits -= GameGlobals.LifestyleMonthlyCost[Lifestyle];
                    GameGlobals.DeckerMessageBox(String.Format("You do not have enough money for rent.  Your lifestyle has been downgraded to {0}.", GetLifestyleString()), Parent);
                }

                // reduce backdoor codes by one month
                for (int i = 0; i < GameGlobals.NUM_CORP; i++)
                {
                    // Backdoor codes age once per month rollover, not per day, and stop at 0.
                    if (Backdoor[i] > 0)
                    {
                        Backdoor[i]--;
                    }
                }


            }

            // remove all failed contracts

            List<ClassContract> remCont = new List<ClassContract>();
            // Expired and new contracts are collected first and applied after the loop, because
            // changing Contracts inside a foreach over it would throw InvalidOperationException.
            List<ClassContract> newCont = new List<ClassContract>();
            foreach (ClassContract c in Contracts)
            {
                // The accepted contract stays listed, but is aged in the Contract block below.
                if (c == Contract)
                    continue;
                // A contract expires when its days left do not outlast the time passed; for
                // example, 3 days left with 3 days passing removes it.
                if (c.DaysLeft <= Days)
                {
                    remCont.Add(c);

                    // also generate new contract?
                    if (GameGlobals.Random(2) == 0)
                    {
                        // Only expiring contracts can trigger a replacement here, and at most one
                        // replacement is made per expired contract.
                        ClassContract nc = new ClassContract();
                        nc.Generate();
                        newCont.Add(nc);
                    }
                }
                else
                {
                    c.DaysLeft -= Days;
                    // pay goes up a little every day
                    // Pay grows by a tenth per day passed, in integer arithmetic and compounding
                    // across calls. For example, 1000cr over 3 days becomes 1300, while 5cr over 1
                    // day gains nothing.
                    c.Pay += (c.Pay * Days) / 10;
                }
            }

            // remove outstanding contracts
            foreach (ClassContract c in remCont)
            {
                // Removal is by reference, so duplicates of a contract that did not expire stay in
                // the list.
                Contracts.Remove(c);
            }

            // add new ones
            Contracts.AddRange(newCont);

            // remove current contract if out of time
            if (Contract != null)
            {
                // The accepted contract uses the same expiry test as the listed ones, but it costs
                // reputation instead of being silently dropped.
                if (Contract.DaysLeft <= Days)
                {
                    GameGlobals.DeckerMessageBox("The deadline for your contract has passed.  Your reputation has suffered as a result.", Parent);
                    // still some slight penalty for not finishing in time
                    RepPoints -= Contract.Difficulty;
                    // Points are floored at 0: 5 points with difficulty 8 gives -3, which becomes
                    // 0.
                    if (RepPoints < 0)
                    {
                        RepPoints = 0;
                    }

                    // check for rep level drop
                    if (RepLevel > 0 && RepPoints < GameGlobals.CalcRepPointsForNextLevel(RepLevel - 1))
                    {
                        // At most one level is lost per call, however far the points fall.
                        RepLevel--;
                    }
                    // Removes the expired contract from Contracts and clears Contract, including
                    // any temporary program it added.
                    ClearCurrentContract();
                }
                else
                {
                    Contract.DaysLeft -= Days;
                }
            }

            // every week, refresh shop items
            DayofWeek += Days;
            // At most one refresh happens per call, however many weeks pass: 5 plus 10 days gives
            // 15, which becomes 1 after a single refresh.
            if (DayofWeek >= 7)
            {
                DayofWeek %= 7;
                GenerateShopItems();
                GenerateContracts();
                GameGlobals.DeckerMessageBox("New contracts and shop items are available.", Parent);
            }

            
            // check to see if we've finished chip making
            if (ChipBurning != null)
            {
                // burn a certain amount of chip each day, one piece at a time doesn't matter
                // do not round up
                ChipBurnTimeLeft -= Days * Hardware[HW_CHIP_BURNER];
                // Progress is days times the chip burner rating, so with a burner rating of 0 the
                // time never goes down. For example, 10 left at rating 2 over 3 days leaves 4, and
                // 2 more days finish the chip.
                if (ChipBurnTimeLeft <= 0)
                {
                    string str = String.Format("Your new Rating {0} {1} chip is done.\nDo you wish to install it? (Old chip is rating {2})", ChipBurning.Rating,
                        ClassShopItem.GetChipName(ChipBurning.Class), Chip[ChipBurning.Class]);
                    // The box is given InstallChip as its callback. ChipBurnt is set right after,
                    // so InstallChip finds the chip to install.
                    new ClassMessageBox(new Rectangle(640, 260, 400, 200), str,
                        Color.Black, Color.LightGray, ClassMessageBox.MB_YESNO, Parent,
                        new ClassMessageBox.Callback(InstallChip),
                        null);

                    // store this chip
                    ChipBurnt = ChipBurning;
                    ChipBurning = null;
                }
            }

            // check new hardware/software delivery
            if (OrderItemType != -1)
            {
                // Applied only once the countdown reaches zero or less; OrderItemType -1 then
                // marks the order as done.
                OrderTimeLeft -= Days;
                if (OrderTimeLeft <= 0)
                {
                    GameGlobals.DeckerMessageBox("Your order has arrived.", Parent);

                    if (OrderItemType == IT_SOFTWARE)
                    {
                        ClassProgram p = new ClassProgram();
                        // Software orders always add a new program, even if one of that class
                        // exists. Chip and hardware orders overwrite the current rating of their
                        // slot.
                        p.GetInitValues(OrderItemClass, OrderItemRating);
                        Software.Add(p);
                    }
                    else if (OrderItemType == IT_CHIP)
                    {
                        Chip[OrderItemClass] = OrderItemRating;
                    }
                    else if (OrderItemType == IT_HARDWARE)
                    {
                        Hardware[OrderItemClass] = OrderItemRating;
                    }

                    OrderItemType = -1;
                }
            }

            // reduce alert levels from sites
            for (int i = 0; i < GameGlobals.NUM_CORP; i++)
            {
                // The comparison keeps Days below the stored byte, so the cast keeps its value and
                // the result stays positive. Otherwise the alert is floored at 0.
                if (SystemAlerts[i] > Days)
                {
                    SystemAlerts[i] -= (byte)Days;
                }
                else
                {
                    SystemAlerts[i] = 0;
                }
            }

            // Reached only when the rent loop did not end the game.
            return false;
        }

        /// <summary>
        /// The multiplier is the CPU rating plus the coprocessor capped at the CPU. For example,
        /// CPU 2 with coprocessor 3 gives 4, so the thresholds are Light 40, Heavy 80 and Max 120.
        /// </summary>
        public void GetLoadRatings(ref int Light, ref int Heavy, ref int Max)
        {
            int multi = Chip[CHIP_CPU] + GameGlobals.Min(Chip[CHIP_COPROCESSOR], Chip[CHIP_CPU]);
            Light = multi * 10;
            Heavy = multi * 20;
            Max = multi * 30;
        }

        /// <summary>
        /// Writes one value per line in exactly the order LoadGame reads them, so any field added
        /// here must be read at the same spot there. References are written as indexes into
        /// Software, SourceCode, System.NodeList, System.IceList or CurrentNode.FileList. An index
        /// of -1, which FindIndex returns when nothing matches, is read back as null.
        /// </summary>
        public void SaveGame(StreamWriter sw)
        {
            // save version
            int MajorVer = GameGlobals.MAJORVERSION;
            int MinorVer = GameGlobals.MINORVERSION;
            // Version numbers come first; LoadGame parses them as short and passes them to each
            // item's Load.
            sw.WriteLine(MajorVer);
            sw.WriteLine(MinorVer);

            sw.WriteLine(Name);
            sw.WriteLine(IronMan);

            sw.WriteLine(Credits);
            sw.WriteLine(Lifestyle);
            sw.WriteLine(RepLevel);
            sw.WriteLine(RepPoints);

            // skills
            sw.WriteLine(Attack);
            sw.WriteLine(Defense);
            sw.WriteLine(Stealth);
            sw.WriteLine(Analysis);
            sw.WriteLine(Programming);
            sw.WriteLine(ChipDesign);
            sw.WriteLine(SkillPoints);
            sw.WriteLine(Image);

            for (int i = 0; i < GameGlobals.NUM_CORP; i++)
            {
                sw.WriteLine(Backdoor[i]);
            }
            for (int i = 0; i < GameGlobals.NUM_CORP; i++)
            {
                sw.WriteLine(SystemAlerts[i]);
            }

            for (int i = 0; i < NUM_CHIPS; i++)
            {
                sw.WriteLine(Chip[i]);
            }

            for (int i = 0; i < NUM_HW_RESERVED; i++)
            {
                sw.WriteLine(Hardware[i]);
            }

            // Each list is written as a count followed by its items, which is how LoadGame knows
            // how many to read.
            sw.WriteLine(Software.Count);
            foreach (ClassProgram p in Software)
            {
                p.Save(sw);
            }

            // find program indexes so we can reload
            sw.WriteLine(Software.FindIndex(p => p == defAttack));
            // Default programs are written as their position in Software, as written just above.
            sw.WriteLine(Software.FindIndex(p => p == defArmor));
            sw.WriteLine(Software.FindIndex(p => p == defShield));
            sw.WriteLine(Software.FindIndex(p => p == defHide));
            sw.WriteLine(Software.FindIndex(p => p == defReflect));

            for (int i = 0; i < NUM_HOTKEYS; i++)
            {
                // All eight slots are written, empty ones as -1.
                sw.WriteLine(Software.FindIndex(p => p == Hotkeys[i]));
            }

            sw.WriteLine(Contracts.Count);
            foreach (ClassContract con in Contracts)
            {
                con.Save(sw);
            }

            // A 0 or 1 flag tells LoadGame whether a full contract record follows. That record is
            // written even though the contract is also in Contracts, because LoadGame uses it to
            // find the matching list entry.
            if (Contract == null)
            {
                sw.WriteLine("0");
            }
            else
            {
                sw.WriteLine("1");
                Contract.Save(sw);
            }

            sw.WriteLine(SourceCode.Count);
            foreach (ClassSource src in SourceCode)
            {
                src.Save(sw);
            }

            sw.WriteLine(ProjectType);
            sw.WriteLine(ProjectClass);
            sw.WriteLine(ProjectRating);
            sw.WriteLine(ProjectInitialTime);
            sw.WriteLine(ProjectTimeLeft);
            // ChipBurning is written as an index into SourceCode, which was written just above.
            sw.WriteLine(SourceCode.FindIndex(p => p == ChipBurning));
            sw.WriteLine(ChipBurnTimeLeft);

            sw.WriteLine(ShopList.Count);
            foreach (ClassShopItem item in ShopList)
            {
                item.Save(sw);
            }

            sw.WriteLine(OrderItemType);
            sw.WriteLine(OrderItemClass);
            sw.WriteLine(OrderItemRating);
            sw.WriteLine(OrderTimeLeft);

            sw.WriteLine(DayofMonth);
            sw.WriteLine(Month);
            sw.WriteLine(Year);
            sw.WriteLine(DayofWeek);

            sw.WriteLine(OnRun);
            sw.WriteLine(RunTime);
            sw.WriteLine(HealthPhysical);
            sw.WriteLine(HealthMental);
            sw.WriteLine(HealthDeck);

            // This block exists only in saves made during a run, and LoadGame reads it only when
            // OnRun was true.
            if (OnRun)
            {
                System.Save(sw);
                sw.WriteLine(RunFlags);
                // CurrentNode is written by index and is not checked for -1 on load, so it must be
                // a member of System.NodeList.
                sw.WriteLine(System.NodeList.FindIndex(p => p == CurrentNode));
                sw.WriteLine(NodeLoc.X);
                sw.WriteLine(NodeLoc.Y);
                sw.WriteLine(System.IceList.FindIndex(p => p == TargettedICE));
                sw.WriteLine(HighestDeceivedICE);
                sw.WriteLine(Software.FindIndex(p => p == ActiveArmor));
                sw.WriteLine(Software.FindIndex(p => p == ActiveShield));
                sw.WriteLine(Software.FindIndex(p => p == ActiveHide));
                sw.WriteLine(Software.FindIndex(p => p == ActiveScan));
                sw.WriteLine(Software.FindIndex(p => p == ActiveReflect));
                sw.WriteLine(Software.FindIndex(p => p == ActiveBoost));

                sw.WriteLine(DecoyCount);
                // Only the decoys in use are written, as X then Y pairs.
                for (int i = 0; i < DecoyCount; i++)
                {
                    sw.WriteLine(DecoyLocation[i].X);
                    sw.WriteLine(DecoyLocation[i].Y);
                }

                sw.WriteLine(ClientProgramStatus);
                sw.WriteLine(System.IceList.FindIndex(p => p == TraceICE));
                sw.WriteLine(TraceInitialTime);
                sw.WriteLine(TraceTurnsLeft);
                sw.WriteLine(TraceType);
                sw.WriteLine(Traced);
                sw.WriteLine(Software.FindIndex(p => p == TransferProgram));
                // The transfer file index is relative to CurrentNode.FileList, so it resolves
                // correctly only against the node the character is saved at.
                sw.WriteLine(CurrentNode.FileList.FindIndex(p => p == TransferFile));
                sw.WriteLine(TransferInitialTime);
                sw.WriteLine(TransferTurnsLeft);
                sw.WriteLine(FileTransferType);

                sw.WriteLine(CurrentScanMP);
                // The scanned file is written only while a scan program is active and a file is
                // set; otherwise it is written as -1.
                if (ActiveScan == null || ScanFile == null)
                {
                    sw.WriteLine(-1);
                }
                else
                {
                    sw.WriteLine(CurrentNode.FileList.FindIndex(p => p == ScanFile));
                }
            }

        }

        public void LoadGame(StreamReader sr)
        {
            // Reads the values in the order SaveGame writes them; any malformed line makes the
            // Parse call throw. Collections are emptied first so that loaded items replace the
            // existing ones rather than being added to them.
            short MajorVer = short.Parse(sr.ReadLine());
            short MinorVer = short.Parse(sr.ReadLine());

            Software.Clear();
            Contracts.Clear();
            SourceCode.Clear();
            ShopList.Clear();
            CurrentICEList.Clear();
            
            Name = sr.ReadLine();
            IronMan = Boolean.Parse(sr.ReadLine());
            
            Credits = int.Parse(sr.ReadLine());
            Lifestyle = int.Parse(sr.ReadLine());
            RepLevel = int.Parse(sr.ReadLine());
            RepPoints = int.Parse(sr.ReadLine());

            Attack = int.Parse(sr.ReadLine());
            Defense = int.Parse(sr.ReadLine());
            Stealth = int.Parse(sr.ReadLine());
            Analysis = int.Parse(sr.ReadLine());
            Programming = int.Parse(sr.ReadLine());
            ChipDesign = int.Parse(sr.ReadLine());
            SkillPoints = int.Parse(sr.ReadLine());
            Image = int.Parse(sr.ReadLine());
            // Image values above GameGlobals.NumCharImages fall back to portrait 0.
            if (Image > GameGlobals.NumCharImages)
            {
                Image = 0;
            }

            for (int i = 0; i < GameGlobals.NUM_CORP; i++)
            {
                Backdoor[i] = byte.Parse(sr.ReadLine());
            }
            for (int i = 0; i < GameGlobals.NUM_CORP; i++)
            {
                SystemAlerts[i] = byte.Parse(sr.ReadLine());
            }

            for (int i = 0; i < NUM_CHIPS; i++)
            {
                Chip[i] = int.Parse(sr.ReadLine());
            }

            for (int i = 0; i < NUM_HW_RESERVED; i++)
            {
                Hardware[i] = int.Parse(sr.ReadLine());
            }

            int count = int.Parse(sr.ReadLine());
            for (int i = 0; i < count; i++)
            {
                ClassProgram p = new ClassProgram();
                p.Load(sr, MajorVer, MinorVer);
                Software.Add(p);
            }

            int savedIndex = int.Parse(sr.ReadLine());
            // Indexes read here refer to the Software list loaded just above, so the programs must
            // be read before any references to them.
            defAttack = savedIndex == -1 ? null : Software[savedIndex];
            savedIndex = int.Parse(sr.ReadLine());
            defArmor = savedIndex == -1 ? null : Software[savedIndex];
            savedIndex = int.Parse(sr.ReadLine());
            defShield = savedIndex == -1 ? null : Software[savedIndex];
            savedIndex = int.Parse(sr.ReadLine());
            defHide = savedIndex == -1 ? null : Software[savedIndex];
            savedIndex = int.Parse(sr.ReadLine());
            defReflect = savedIndex == -1 ? null : Software[savedIndex];

            // hotkeys
            // version 2 added hotkeys
            if (MajorVer > 1 || (MajorVer == 1 && MinorVer >= 1))
            {
                // Read only for saves made at version 1.1 or later; older files carry no hotkey
                // lines, and Hotkeys keeps whatever it held before.
                for (int i = 0; i < NUM_HOTKEYS; i++)
                {
                    savedIndex = int.Parse(sr.ReadLine());
                    Hotkeys[i] = savedIndex == -1 ? null : Software[savedIndex];
                }
            }

            count = int.Parse(sr.ReadLine());
            for (int i = 0; i < count; i++)
            {
                ClassContract con = new ClassContract();
                con.Load(sr, MajorVer, MinorVer);
                Contracts.Add(con);
            }

            count = int.Parse(sr.ReadLine());
            if (count == 0)
            {
                Contract = null;
            }
            else
            {
                // The saved current contract is loaded as a separate object, then swapped for the
                // entry in GameGlobals.Character.Contracts with the same corporation, difficulty,
                // target and type. That keeps reference comparisons working; if several match, the
                // last one wins.
                Contract = new ClassContract();
                Contract.Load(sr, MajorVer, MinorVer);
                foreach (ClassContract c in GameGlobals.Character.Contracts)
                {
                    if (c.Corporation == Contract.Corporation &&
                        c.Difficulty == Contract.Difficulty &&
                        c.TargetObject == Contract.TargetObject &&
                        c.Type == Contract.Type)
                    {
                        Contract = c;
                    }
                }
            }

            count = int.Parse(sr.ReadLine());
            for (int i = 0; i < count; i++)
            {
                ClassSource src = new ClassSource();
                src.Load(sr, MajorVer, MinorVer);
                SourceCode.Add(src);
            }

            ProjectType = int.Parse(sr.ReadLine());
            ProjectClass = int.Parse(sr.ReadLine());
            ProjectRating = int.Parse(sr.ReadLine());
            ProjectInitialTime = int.Parse(sr.ReadLine());
            ProjectTimeLeft = int.Parse(sr.ReadLine());
            savedIndex = int.Parse(sr.ReadLine());
            // ChipBurning is looked up in SourceCode, so the source list must be read first.
            ChipBurning = savedIndex == -1 ? null : SourceCode[savedIndex];
            ChipBurnTimeLeft = int.Parse(sr.ReadLine());

            count = int.Parse(sr.ReadLine());
            for (int i = 0; i < count; i++)
            {
                ClassShopItem item = new ClassShopItem();
                item.Load(sr, MajorVer, MinorVer);
                ShopList.Add(item);
            }

            OrderItemType = int.Parse(sr.ReadLine());
            OrderItemClass = int.Parse(sr.ReadLine());
            OrderItemRating = int.Parse(sr.ReadLine());
            OrderTimeLeft = int.Parse(sr.ReadLine());

            DayofMonth = int.Parse(sr.ReadLine());
            Month = int.Parse(sr.ReadLine());
            Year = int.Parse(sr.ReadLine());
            DayofWeek = int.Parse(sr.ReadLine());

            OnRun = Boolean.Parse(sr.ReadLine());
            RunTime = int.Parse(sr.ReadLine());
            HealthPhysical = int.Parse(sr.ReadLine());
            HealthMental = int.Parse(sr.ReadLine());
            HealthDeck = int.Parse(sr.ReadLine());

            // Off a run, System is null and none of the run fields below are read.
            System = null;
            if (OnRun)
            {
                System = new ClassSystem();
                System.Load(sr, MajorVer, MinorVer);
                RunFlags = int.Parse(sr.ReadLine());
                // Node and ICE indexes refer to the System just loaded.
                CurrentNode = System.NodeList[int.Parse(sr.ReadLine())];
                NodeLoc.X = int.Parse(sr.ReadLine());
                NodeLoc.Y = int.Parse(sr.ReadLine());
                savedIndex = int.Parse(sr.ReadLine());
                TargettedICE = savedIndex == -1 ? null : System.IceList[savedIndex];

                // The ICE list at the current node is not saved; it is rebuilt from each ICE's
                // CurrentNode.
                foreach (ClassICE ice in System.IceList)
                {
                    if (ice.CurrentNode == CurrentNode)
                    {
                        CurrentICEList.Add(ice);
                    }
                }

                HighestDeceivedICE = int.Parse(sr.ReadLine());
                savedIndex = int.Parse(sr.ReadLine());
                ActiveArmor = savedIndex == -1 ? null : Software[savedIndex];
                savedIndex = int.Parse(sr.ReadLine());
                ActiveShield = savedIndex == -1 ? null : Software[savedIndex];
                savedIndex = int.Parse(sr.ReadLine());
                ActiveHide = savedIndex == -1 ? null : Software[savedIndex];
                savedIndex = int.Parse(sr.ReadLine());
                ActiveScan = savedIndex == -1 ? null : Software[savedIndex];
                savedIndex = int.Parse(sr.ReadLine());
                ActiveReflect = savedIndex == -1 ? null : Software[savedIndex];
                savedIndex = int.Parse(sr.ReadLine());
                ActiveBoost = savedIndex == -1 ? null : Software[savedIndex];
                DecoyCount = int.Parse(sr.ReadLine());

                for (int i = 0; i < DecoyCount; i++)
                {
                    // C# evaluates arguments left to right, so X is read before Y, matching the
                    // order SaveGame writes them.
                    DecoyLocation[i] = new Point(int.Parse(sr.ReadLine()), int.Parse(sr.ReadLine()));
                }

                ClientProgramStatus = int.Parse(sr.ReadLine());
                savedIndex = int.Parse(sr.ReadLine());
                TraceICE = savedIndex == -1 ? null : System.IceList[savedIndex];
                TraceInitialTime = int.Parse(sr.ReadLine());
                TraceTurnsLeft = int.Parse(sr.ReadLine());
                TraceType = int.Parse(sr.ReadLine());
                Traced = Boolean.Parse(sr.ReadLine());
                savedIndex = int.Parse(sr.ReadLine());
                TransferProgram = savedIndex == -1 ? null : Software[savedIndex];
                savedIndex = int.Parse(sr.ReadLine());
                // Both file indexes are taken from CurrentNode.FileList, the same list SaveGame
                // searched.
                TransferFile = savedIndex == -1 ? null : CurrentNode.FileList[savedIndex];
                TransferInitialTime = int.Parse(sr.ReadLine());
                TransferTurnsLeft = int.Parse(sr.ReadLine());
                FileTransferType = int.Parse(sr.ReadLine());
                CurrentScanMP = int.Parse(sr.ReadLine());
                savedIndex = int.Parse(sr.ReadLine());
                ScanFile = savedIndex == -1 ? null : CurrentNode.FileList[savedIndex];

            }

            // Recomputes CurrentLoad and LoadStatus, which are not saved. On a run it keeps each
            // program's loaded LoadedRating; off a run it resets the values from LoadByDefault.
            CalcCurrentLoad();
        }

        /// <summary>
        /// For software, returns the highest Rating among programs of that class, or 0 if none is
        /// owned. For hardware, returns the Hardware slot. Any other Type, including IT_CHIP, reads
        /// Chip.
        /// </summary>
        public int GetCurrentItemLevel(int Type, int SubType)
        {
            // software
            if (Type == IT_SOFTWARE)
            {
                int max = 0;
                foreach (ClassProgram p in Software)
                {
                    if (p.Class == SubType)
                    {
                        if (p.Rating > max)
                        {
                            max = p.Rating;
                        }
                    }
                }

                return max;
            }

            // hardware
            if (Type == IT_HARDWARE)
            {
                return Hardware[SubType];
            }

            // chip
            return Chip[SubType];
        }
        
        public static string GetHardwareString(int HardwareNum, int Rating)
        {
            // Builds a display name from the type and rating. A chip burner at rating 1 or above 4
            // and a bio monitor at any rating other than 2 get the bare name. An unknown hardware
            // number gives an empty string.
            StringBuilder ret = new StringBuilder();
            switch (HardwareNum)
            {
                case HW_CHIP_BURNER:
                    ret.Append("Chip Burner");
                    if (Rating == 2)
                    {
                        ret.Append(" (Double Speed)");
                    }
                    else if (Rating == 3)
                    {
                        ret.Append(" (Triple Speed)");
                    }
                    else if (Rating == 4)
                    {
                        ret.Append(" (Quad Speed)");
                    }
                    break;

                case HW_SURGE_SUPP:
                    ret.AppendFormat("Surge Suppressor Level {0}", Rating);
                    break;

                case HW_NEURAL_DAMPER:
                    ret.AppendFormat("Neural Damper Level {0}", Rating);
                    break;

                case HW_TRACE_MONITOR:
                    ret.AppendFormat("Trace Monitor Level {0}", Rating);
                    break;

                case HW_BIO_MONITOR:
                    ret.Append("Bio Monitor");
                    if (Rating == 2)
                    {
                        ret.Append(" w/ AutoDump");
                    }
                    break;

                case HW_HIGH_BW_BUS:
                    ret.AppendFormat("High Bandwidth Bus Level {0}", Rating);
                    break;

                case HW_MAPPER:
                    ret.Append("Proximity Mapper");
                    break;

                case HW_DESIGN_ASSIST:
                    ret.AppendFormat("Design Assistant Level {0}", Rating);
                    break;

                case HW_PROXY:
                    ret.Append("AntiTrace Proxy");
                    break;
            }
            return ret.ToString();
        
        }

        /// <summary>
        /// Indexes HardwareName directly; a Type outside 0 to 8 throws IndexOutOfRangeException.
        /// </summary>
        public static string GetHardwareName(int Type)
        { 
        return HardwareName[Type];
        }
    
        // only applicable to chips
        public static int GetChipComplexity(int Class)
        { 
            // The CPU and coprocessor rate 5, the four skill chips rate 4, and any other class
            // returns 0.
            switch (Class)
            {
                case CHIP_CPU:
                case CHIP_COPROCESSOR:
                    return 5;

                case CHIP_ATTACK:
                case CHIP_DEFENSE:
                case CHIP_STEALTH:
                case CHIP_ANALYSIS:
                    return 4;                
            }
            return 0;
        }
    }
}
