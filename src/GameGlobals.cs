/*
 * Holds game-wide static state and helpers. It defines constant tables (months, lifestyles and
 * their costs, reputation titles, tips), the global image lists and fonts, one shared random
 * generator and the single ClassCharacter instance. It also provides dice and success rolls,
 * reputation thresholds, calendar and version helpers, a comparer for ordering ICE, and a builder
 * that fills a deck dialog from the character's software. Several helpers read the shared rnd or
 * Character fields directly, so they depend on that global state.
 */
using Managers;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace CyberDeck
{
    public class GameGlobals
    {
        /// <summary>
        /// Scales both reputation curves, CalcRepPointsForNextLevel and CalcRepPointsAfterLoss.
        /// </summary>
        public const int REP_LEVEL_FACTOR = 5;

        public const int LIFESTYLE_UPGRADE_FACTOR = 3;

        public static readonly string[] MonthNames = new string[] 
        {
            "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November",
            "December"
        };

        /// <summary>
        /// Parallel by index with LifestyleMonthlyCost: five entries each, so for example index 2,
        /// "Middle Class", costs 2000 per month.
        /// </summary>
        public static readonly string[] LifestyleString = new string[] 
        {
            "Poverty", "Lower Class", "Middle Class", "Upper Class", "Elite"
        };

        public static readonly int[] LifestyleMonthlyCost = new int[] 
        {
            500, 1000, 2000, 4000, 10000
        };

        /// <summary>
        /// Indexed 0 to 11 starting at January. February is listed with 28 days and GetDays adds
        /// the leap day.
        /// </summary>
        public static readonly int[] DaysPerMonth = new int[] 
        {
            31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31
        };

        public static string Opening = "   In 2078, the global economy was on the verge of collapse like never seen before. Mega corporations had become extremely wealthy, but were hoarding their riches away from the public. Governments, who had often given in to the lobbyists hired by these corporations, were powerless to stop them and experiencing as much financial difficulty as everyone else.\n   Just before the collapse, the corporations stepped in and bailed out government, but at a price. From this point forward, they would control the world without the intervention of goverment. The face of the world changed and corporations began a long and distasteful practice of corporate espionage, carried out by a new class of employee, often freelance, called Deckers. When a corporation needs information, they contact a Decker, and the Decker uses their CyberDeck to hack into the competitor's system.\n\nThis is what you do...";

        /// <summary>
        /// Twenty-one titles, indexed 0 ("Nobody") to 20 ("Matrix God").
        /// </summary>
        public static readonly string[] RepLevelString = new string[] 
        {
            "Nobody", "Wannabe", "Cyber Surfer", "Matrix Runner", "Newbie Hacker", "Journeyman Hacker", "Competent Hacker",
            "Experienced Hacker", "Hacker Extraordinaire", "Cyber Thief", "Cyber Sleuth", "Cyber Warrior", "Cyber Wizard",
            "Ice Crusher", "Node Master", "System Master", "Ghost in the Machine", "Digital Dream",
            "Digital Nightmare", "Master of the Matrix", "Matrix God"
        };

        public static readonly string[] Tips = new string[] 
        {
            "Never pass up an opportunity to grab some extra cash by downloading valuable files from datastores.", 
            "Always have Armor and Hide programs running. Hide will allow you to bypass many ICE automatically, and the Armor will help reduce the damage you suffer in combat. Also, have a Shield program running, if possible.", 
            "Silence is golden. If you are going to attempt to bypass an ICE when the system is already in yellow alert, silence the node. This will keep the ICE from calling in reinforcements if you fail to bypass it.", 
            "Stealth is probably the most important skill. With a high enough stealth, you can raid a system without ever being detected.", 
            "Make sure what you kill stays dead. Do this by locating the ICE entry port and deactivating it. Until you shut this node down, all crashed ICE will continue to return to the system.", 
            "Make locating the CPU/SPU a high priority. From this node you can get a system map which reveals all of the important nodes in the area.", 
            "When being chased by hostile ICE, create a Smoke screen in a node with multiple exits and then leave. The ICE will lose track of you, and may not choose the correct exit.", 
            "Upgrade your CPU before any of your other chips, because the CPU limits the effective level of all other chips.", 
            "No good contracts available? Spend some time creating a new program or chip in the Projects screen.", 
            "Surge suppressors, Neural Dampers, and Bio Monitors are only useful once you meet some heavy-duty ICE at higher difficulties, so hold off on buying them.  Go for trace monitors, high bandwidth buses, and chip burners first.", 
            "Upgrade your CPU and coprocessor before using higher rated programs because your system may become overloaded.", 
            "Don't upgrade your lifestyle as soon as you get the money. Wait until your reputation has reached its limit for the current lifestyle. You need a high reputation to get the contracts to pay for an upgraded lifestyle.", 
            "If probes are giving you headaches, lure one alone into an empty node, run a silence program, and kill it. Probe ICE can't fight back, and all ICE are too stupid to run from battle.", 
            "Boost programs temporarily increase a certain skill.  They can be run once, and then need to be reloaded into the deck.",
            "Attempt to create a backdoor into a system when you find the CPU.  This will make future runs against that corporation easier as you can start in the CPU and immediately get an area map.", "Your character's reputation represents how well (s)he is known, and whether or not (s)he is viewed as a dependable decker who can complete the contracts assigned to him/her. Your reputation determines what contracts are available to you. A higher reputation leads to more difficult, but better paying contracts. Your reputation will increase from completing contracts, but will decrease if you fail to complete a contract.", 
            "Your reputation is limited by your lifestyle. At some point your reputation will stop rising until you upgrade to the next lifestyle. This is because a higher lifestyle gives access to better communications channels which lets your character be better known in the hacking business, and also gives you access to better contacts. If your reputation display in the character information screen says (max), then you have reached the maximum reputation possible for your current lifestyle.", 
            "The project management screen is where you can create your own programs and chips. If you can't find what you are looking for at the shop, or you can't afford it, use this screen to build it yourself.",
            "The shop screen is where you can purchase upgrades for your cyberdeck. Listed are the items for sale, their cost, and the level of item that you currently own. Your current credits are displayed at the bottom of the screen. The quality of items available is determined by your current lifestyle. Note that you are not allowed to purchase an item which you already own, or any hardware which is of a lesser rating than that which you already own. New items become available at the end of each week.",
            "If the Shop does not currently contain the item you want, you can special order it.  Keep in mind, though, that this will be at a significantly higher cost.  If it is a chip or a program, consider using the Projects screen to create it yourself.", 
            "The Rest & Recuperate screen is where you can heal any physical wounds the character has, or simply waste some time. At the top of the screen you will see the current game date, your health, and your money. ",
            "In a Steal Files contract, you must find the datastore in the system that contains the file and download it. This is a common mission, as corporate espionage often involves information theft.",
            "In a Steal & Erase Files contract, you must erase the file after downloading it. Some corporations want to be the only person to possess certain information.", 
            "In an Erase Files contract, you only have to erase the file. This is often to erase evidence, or simply to create problems for the target corporation.",
            "In an Alter Files contract, you must find a file and then edit the file. Because of its nature, this type of mission often requires you to complete it without being detected by system security.",
            "In an Activate I/O contract, you must find the I/O node in the system that controls this I/O, and activate it. Often this type of mission is used to create confusion at the target corporation site.",
            "In a Deactivate I/O contract, you must find the I/O node in the system that controls this I/O, and deactivate it. This often includes shutting down security systems so a team of infiltrators can enter the corporate site.",
            "In a Sabotage I/O contract, you must find the I/O node in the system that controls this I/O, and sabotage it. Cry havoc and let loose the cyberdogs of war.",
            "In a Crash System contract, you must find the CPU and crash the system.  To do this, you will have to remove all of the ICE in the CPU.",
            "In a Create Backdoor contract, you must locate the CPU and create a backdoor into the system. This is usually so that a decker from a rival corporation can enter the system at a later date.",
            "In a Run Program contract, the client will supply a program which you must run in a specific node in the target system. When you run the program, it will point out which node you must run the program in. You must go to the specified node and run the program, then wait for it to complete before leaving the node. While the program is running, you will take a penalty to all skills rolls. You will need to load this program after entering the matrix.",
            "If you are currently on a run, the Contract View will show the current status of your contract.  Make it a habit to always check this before disconnecting to ensure that you have finished all of the goals.",
            "In the matrix, the Left Stick will move the selectors in the program area.  The Right Stick will move the selector on the Matrix buttons.  The D-Pad is a quick way to move between nodes.",
            "If you do not like the names of the programs as they are, you can rename them in the View Deck screen.  You are limited to fifteen characters, though.",
            "It is a lot cheaper to write your own programs instead of buying them. This does, however, take valuable time that you could spend in the matrix and requires a good programming skill."
        };

        public static int SOUND_DEFAULTCLIENT = 0;

        public static ClassMatrixView MatrixView = null;
        /// <summary>
        /// The running version as major and minor numbers, in the form VersionCompare takes.
        /// </summary>
        public static short MAJORVERSION = 1;
        public static short MINORVERSION = 1;

        public static bool Updated = false;
        public static string UpdatedInfo = "Welcome to Version 1.1 of CyberDeck.\n\nThis version adds HotKeys which can be assigned through the View Deck screen. The HotKeys are usable by pressing RT or LT in the matrix.\n\nYou will also now find more files available in the databases and confirmation is required before unloading a program in the matrix.\n\nAs always, enjoy!\n\nTorveLio Studios";

        public static bool W_SHOW = true;
        public static bool W_HIDE = false;

        #region ManageImageLists

        /// <summary>
        /// Full health. GetConditionModifier measures a condition against this value.
        /// </summary>
        public static int MAX_HEALTH = 20;
        public static int HEALTH_INCREMENT = 5;
        public static int NUM_CORP = 100;

        public static ClassImageList ICEImages;
        public static int NumCharImages = 16;
        public static ClassImageList CharImages;
        public static ClassImageList NodeBackgrounds;
        public static ClassImageList MiscNodeImages;
        public static ClassImageList ClockImages;
        public static ClassImageList NodeImages;

        public static ClassImageList SpecialNodeImages;

        public static ClassImageList SoftwareImages;
        public static ClassImageList ButtonImages;
        public static ClassImageList DeckDlgButtons;
        public static ClassImageList ProjDlgButtons;
        public static ClassImageList RestDlgButtons;
        public static ClassImageList MainMenuButtons;
        public static ClassImageList TutorialMenuButtons;
        public static Point TargetLoc = new Point(4, 4);
        public static SpriteFont fnt = null;
        public static SpriteFont largerFnt = null;
        /// <summary>
        /// One generator shared by DieRoll, Random, ChooseRot and DoDieRoll, so all rolls draw from
        /// the same sequence.
        /// </summary>
        public static Random rnd = new Random();

        /// <summary>
        /// The single global character. ShowDeckBox and IsDefaultProgram read it, and
        /// ClassCharacterSelect writes its Image.
        /// </summary>
        public static ClassCharacter Character = new ClassCharacter();

        #endregion

        /// <summary>
        /// Sums Die rolls, each from 1 to Sides, because Next(Sides) yields 0 to Sides-1 plus one.
        /// For example, DieRoll(3, 6) lies between 3 and 18. A Die of zero or less returns 0, and a
        /// negative Sides makes Next throw.
        /// </summary>
        public static int DieRoll(int Die, int Sides)
        {
            int Roll = 0;

            for (int I = 0; I < Die; ++I)
            {
                Roll = Roll + GameGlobals.rnd.Next(Sides) + 1;
            }

            return Roll;
        }

        /// <summary>
        /// Returns 0 to Max-1 from the shared generator.
        /// </summary>
        public static int Random(int Max)
        {
            return rnd.Next(Max);
        }

        /// <summary>
        /// Picks -1 or 1 with even odds by testing the lowest bit of a random non-negative int.
        /// </summary>
        public static int ChooseRot()
        {
            int Rot;
            if ((GameGlobals.rnd.Next() & 0x1) != 0)
                Rot = -1;
            else
                Rot = 1;

            return Rot;
        }

        public static int Min(int a, int b)
        {
            return (a < b) ? a : b;
        }

        /// <summary>
        /// Rolls a d20 against a target and grades the result from -1 to 5. A natural 1 gives -1
        /// whatever the target. A roll below the target gives 0. Otherwise the result is (margin +
        /// 4) / 4, capped at 5. For example, with target 10, a roll of 10 gives 1, 14 gives 2 and
        /// 20 gives 3, while target 4 with a roll of 20 gives margin 16 and so 5.
        /// </summary>
        public static int DoDieRoll(int TargetNumber)
        {
            // Capping the target at 20 keeps a roll of 20 a success even against larger targets.
            if (TargetNumber > 20) TargetNumber = 20;

            int DieRoll = 1 + Random(20);

            int Success;
            if (DieRoll == 1)
                Success = -1;
            else
            {
                int Margin = DieRoll - TargetNumber;
                if (Margin < 0) Success = 0;
                else
                {
                    Success = (Margin + 4) / 4;
                    if (Success > 5) Success = 5;
                }
            }

            return Success;
        }

        /// <summary>
        /// Gives 0 at full health and a negative modifier below it. Integer division truncates
        /// toward zero, so with MAX_HEALTH 20: condition 17 gives -3/4 = 0, condition 15 gives -1
        /// and condition 0 gives -5.
        /// </summary>
        public static int GetConditionModifier(int Condition)
        {
            return (Condition - MAX_HEALTH) / 4;
        }

        /// <summary>
        /// Reputation points a character is set to after dropping to NewLevel: ((NewLevel+1)^2 * 5)
        /// / 2, integer division. For example, level 2 gives 9*5/2 = 22.
        /// </summary>
        public static int CalcRepPointsAfterLoss(int NewLevel)
        {
            int NLEV = NewLevel + 1;
            return ((NLEV * NLEV) * REP_LEVEL_FACTOR) / 2;
        }

        /// <summary>
        /// Points needed to leave CurrentLevel: 5 times the (CurrentLevel+1)th triangular number.
        /// Level 0 needs 5*1*2/2 = 5, and level 2 needs 5*3*4/2 = 30.
        /// </summary>
        public static int CalcRepPointsForNextLevel(int CurrentLevel)
        {
            int CLEV = CurrentLevel + 1;
            return (REP_LEVEL_FACTOR * CLEV * (CLEV + 1)) / 2;
        }

        /// <summary>
        /// Month is zero-based, so 1 is February, and values outside 0 to 11 throw on the array
        /// index. Any year divisible by 4, tested with the low two bits, gives February 29 days,
        /// with no century exception. For example, GetDays(1, 2080) returns 29.
        /// </summary>
        public static int GetDays(int Month, int Year)
        {
            int Days = DaysPerMonth[Month];

            if (Month == 1)
            {
                if ((Year & 3) == 0)
                    Days++;
            }

            return Days;
        }

        /// <summary>
        /// Squares the success level: 3 deals 9, 5 deals 25, and -1 deals 1.
        /// </summary>
        public static int ComputeDamage(int Success)
        {
            return Success * Success;
        }

        /// <summary>
        /// Only the sign is meaningful: negative means the first version is older, zero means equal
        /// and positive means newer. Minor numbers are compared only when the majors match, so 1.0
        /// against 1.1 gives -1, and 2.0 against 1.9 gives 1.
        /// </summary>
        public static int VersionCompare(short FileMajorVersion, short FileMinorVersion, short NeededMajorVersion, short NeededMinorVersion)
        {
            if (FileMajorVersion == NeededMajorVersion)
                return FileMinorVersion - NeededMinorVersion;

            return FileMajorVersion - NeededMajorVersion;
        }

        /// <summary>
        /// Opens a fixed 300x300 box at (200, 200) with a single OK button over Parent, with no
        /// callbacks, and registers it with ScreenManager so it is shown.
        /// </summary>
        public static void DeckerMessageBox(string Message, Screen Parent)
        {
            ClassMessageBox MessageScreen = new ClassMessageBox(new Rectangle(200, 200, 300, 300), Message,
                Color.Yellow, Color.Brown, ClassMessageBox.MB_OK, Parent, null, null);

            ScreenManager.AddScreen(MessageScreen);
        }

        /// <summary>
        /// Orders ICE by effective rating in the chosen attribute, ascending or, if reversed,
        /// descending. With weightQueried, 100 is added in a way that puts queried ICE ahead in
        /// both directions. Ascending pushes unqueried ICE up by 100 so they sort last, and
        /// descending pushes queried ICE up so they sort first. This holds only while ratings
        /// differ by less than 100.
        /// </summary>
        public class ICESorter : IComparer<ClassICE>
        {
            /// <summary>
            /// Attribute selector passed through to GetEffectiveRating as the sort key.
            /// </summary>
            private int sorter;

            private bool reverse;

            private bool weightQueried;

            public ICESorter(int SortValue, bool WeightQueried, bool Reverse)
            {
                this.sorter = SortValue;
                this.weightQueried = WeightQueried;
                this.reverse = Reverse;
            }

            #region IComparer<ClassICE> Members

            public int Compare(ClassICE x, ClassICE y)
            {
                int value1 = x.GetEffectiveRating(sorter, false);
                int value2 = y.GetEffectiveRating(sorter, false);

                if (weightQueried)
                {
                    if (!x.HasQueried() && !reverse)
                        value1 += 100;
                    else if (x.HasQueried() && reverse)
                        value1 += 100;
                    if (!y.HasQueried() && !reverse)
                        value2 += 100;
                    else if (y.HasQueried() && reverse)
                        value2 += 100;
                }

                // Reversing swaps the operands rather than negating, which gives the same
                // ordering.
                if (reverse)
                    return value2 - value1;
                else
                    return value1 - value2;
            }

            #endregion
        }


        /// <summary>
        /// Builds and shows the deck dialog listing every program in Character.Software in list
        /// order. Off a run it shows six columns, ending in Load (load by default) and Default. On
        /// a run it shows five, ending in Loaded (currently loaded). The values in each row must
        /// match the column set chosen here.
        /// </summary>
        public static void ShowDeckBox(Screen Parent, ClassDeckDialog.Callback Call)
        {
            ClassDeckDialog Dialog = new ClassDeckDialog(new Rectangle(100, 50, 1080, 620), Parent);
            // Only the View Character button is given the caller's callback; the other three are
            // passed null.
            Dialog.AddButtons("Press Button", null, "Close", null, "Set Hotkey", null, "View Character", Call);

            if (!Character.OnRun)
                Dialog.CreateColumns(new string[] { "Name", "Class", "Rating", "Size", "Load", "Default" }, new int[] { 26, 26, 14, 14, 10, 12 },
                    new ClassDeckDialog.Alignment[] { ClassDeckDialog.Alignment.Left, ClassDeckDialog.Alignment.Center, ClassDeckDialog.Alignment.Center,
                        ClassDeckDialog.Alignment.Center, ClassDeckDialog.Alignment.Center, ClassDeckDialog.Alignment.Center});
            else
                Dialog.CreateColumns(new string[] { "Name", "Class", "Rating", "Size", "Loaded" }, new int[] { 28, 28, 14, 14, 16 },
                    new ClassDeckDialog.Alignment[] { ClassDeckDialog.Alignment.Left, ClassDeckDialog.Alignment.Center, ClassDeckDialog.Alignment.Center,
                        ClassDeckDialog.Alignment.Center, ClassDeckDialog.Alignment.Center});

            Dialog.SetColors(Color.LightBlue, Color.Black, Color.White, Color.LightGray);

            for (int Count = 0; Count < Character.Software.Count; ++Count)
            {
                ClassProgram P = Character.Software[Count];

                string Name = P.Name;
                string CLS = ClassProgram.GetProgramClassName(P.Class);
                string Rat = P.Rating.ToString();
                string Siz = String.Format("{0} MP", P.GetSize());
                // Computed on every row but only added to the off-run rows, which have the Default
                // column.
                string DEF = IsDefaultProgram(P) ? "Yes" : "No";
                string LOD;
                // Off a run, Load reports the program's load-by-default flag. On a run, it reports
                // whether the program has a loaded rating above zero.
                if (!Character.OnRun)
                    LOD = P.LoadByDefault ? "Yes" : "No";
                else
                    LOD = P.LoadedRating > 0 ? "Yes" : "No";

                // Each row is tagged with its index in Character.Software.
                if (Character.OnRun)
                    Dialog.AddRow(new string[] { Name, CLS, Rat, Siz, LOD }, Count);
                else
                    Dialog.AddRow(new string[] { Name, CLS, Rat, Siz, LOD, DEF }, Count);
            }

            Dialog.Display();
        }

        /// <summary>
        /// True only for program class codes 0, 8, 12, 13 and 20.
        /// </summary>
        public static bool IsDefaultable(ClassProgram P)
        {
            return P.Class == 12 || P.Class == 0 || P.Class == 13 || P.Class == 8 || P.Class == 20;
        }
        
        /// <summary>
        /// Compares by reference against the character's five default slots, so a copy with equal
        /// fields does not match.
        /// </summary>
        public static bool IsDefaultProgram(ClassProgram P)
        {
            return P == GameGlobals.Character.defArmor || P == GameGlobals.Character.defAttack || P == GameGlobals.Character.defHide || P == GameGlobals.Character.defReflect || P == GameGlobals.Character.defShield;
        }
    }
}
