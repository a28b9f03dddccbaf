/*
 * Drives the game through its real screens with simulated key presses to check the home side end
 * to end. A shared GameFixture in the "Game" collection supplies frames, key presses and the top
 * screen. Each test starts from Menu or NewGame, which leave trial mode off, and Dispose turns it
 * back on. Small helpers type into the keyboard entry, move the home cursor, close message boxes
 * and step the right stick past the repeat delay. Several tests set GameGlobals.Character fields
 * directly to reach a state quickly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyberDeck;
using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CyberDeck.Tests
{
    /// <summary>
    /// The home side: a new game from the main menu, the home view and its dialogs, the passing of
    /// time, saving and loading, and the program, source and contract rules they rest on.
    /// </summary>
    [Collection("Game")]
    public class HomeTests : IDisposable
    {
        /// <summary>
        /// One fixture for the whole "Game" collection, so tests in it run one at a time against
        /// the same game.
        /// </summary>
        readonly GameFixture game;
        /// <summary>
        /// Where the home menu cursor is taken to be. NewGame resets it to 0 and Home moves
        /// relative to it, so screen changes made outside Home are not tracked.
        /// </summary>
        int homeIndex;

        public HomeTests(GameFixture fixture)
        {
            game = fixture;
        }

        public void Dispose()
        {
            // Restores trial mode, which Menu switched off, before the next test.
            game.SetTrialMode(true);
        }

        static ClassCharacter C
        {
            get { return GameGlobals.Character; }
        }

        /// <summary>The main menu, out of trial mode, with the save device ready.</summary>
        ClassMainMenu Menu()
        {
            // One frame is run so the menu is updated once before the first press.
            game.SetTrialMode(false);
            Player.Initialize();
            GameGlobals.Updated = false;
            ClassMainMenu menu = game.Show(new ClassMainMenu());
            game.Frame();
            return menu;
        }

        /// <summary>Types the text in the open keyboard entry and accepts it; one frame follows,
        /// since input is not read while the entry is open.</summary>
        void Type(string text)
        {
            // Fills the entry directly and finishes it as accepted, without key presses.
            Guide.entry.Text = text;
            Guide.Finish(true);
            game.Frame();
        }

        /// <summary>Main menu New: name, bonus row, first portrait, into the home view.</summary>
        ClassHomeView NewGame(string name = "Case", int bonus = 0)
        {
            Menu();
            // Enter on the first menu row opens the name entry. After the name, each Down moves
            // one bonus row, Enter takes it, and the last Enter takes the first portrait.
            game.Press(Keys.Enter);
            Type(name);
            for (int i = 0; i < bonus; i++)
                game.Press(Keys.Down);
            game.Press(Keys.Enter);
            game.Press(Keys.Enter);
            homeIndex = 0;
            return Assert.IsType<ClassHomeView>(game.Top);
        }

        /// <summary>Moves the home cursor to the entry and presses A.</summary>
        void Home(int item)
        {
            // Moves down or up by the difference from the remembered index, then selects; only one
            // of the two loops runs.
            for (; homeIndex < item; homeIndex++)
                game.Press(Keys.Down);
            for (; homeIndex > item; homeIndex--)
                game.Press(Keys.Up);
            game.Press(Keys.Enter);
        }

        /// <summary>Presses A until the screen on top is a T (message boxes closed).</summary>
        void CloseTo<T>()
        {
            // At most ten presses, so a screen that never appears fails the assertion instead of
            // looping forever.
            for (int i = 0; i < 10 && !(game.Top is T); i++)
                game.Press(Keys.Enter);
            Assert.IsType<T>(game.Top);
        }

        /// <summary>The right stick down (or up) once, after the dialogs' 300 ms repeat delay.</summary>
        void Stick(Keys key = Keys.K, int times = 1)
        {
            for (int i = 0; i < times; i++)
            {
                // Waits 25 frames before each press so a repeated stick move is not swallowed by
                // the dialogs' repeat delay.
                game.Frame(25);
                game.Press(key);
            }
        }

        static void DeleteSaves()
        {
            Player.Initialize();
            // A null save list is treated as empty.
            foreach (string f in Player.GetSaveList() ?? new string[0])
                Player.Delete(f);
        }

        static string Saved(ClassCharacter c)
        {
            // Writes the whole character to memory and reads it back as one string, so two saves
            // can be compared exactly. The flush and rewind must come before reading.
            using (StreamWriter sw = new StreamWriter(new MemoryStream()))
            {
                c.SaveGame(sw);
                sw.Flush();
                sw.BaseStream.Position = 0;
                return new StreamReader(sw.BaseStream).ReadToEnd();
            }
        }

        static ClassContract Contract(ClassContract.CONTRACT_TYPE type)
        {
            ClassContract c = new ClassContract();
            // Regenerates until the wanted type comes up. Each try is random, and Generate reads
            // GameGlobals.Character's reputation, so a character must exist.
            do
                c.Generate();
            while (c.Type != type);
            return c;
        }

        [Fact]
        public void NewGameAsksAgainForAStrippedNameAndStartsAFreshCharacter()
        {
            // A character with old values must be replaced, not reused; only its name is offered
            // back.
            GameGlobals.Character = new ClassCharacter { Name = "Old", Credits = 99999, OnRun = true };
            C.CreateNew(ClassCharacter.BONUS_NONE);
            Menu();
            game.Press(Keys.Enter);
            Assert.Equal("Old", Guide.entry.Text);
            // An underscore is stripped, and the entry is offered again with the cleaned name
            // instead of being accepted.
            Type("Neo_1");
            Assert.Equal("Neo1", Guide.entry.Text);
            Type("Neo1");
            // Four Downs reach the Software bonus; one Up from the first portrait gives image 16,
            // as asserted below.
            for (int i = 0; i < 4; i++)
                game.Press(Keys.Down);
            game.Press(Keys.Enter);     // Software bonus
            game.Press(Keys.Up);
            game.Press(Keys.Enter);     // portrait 16

            Assert.IsType<ClassHomeView>(game.Top);
            Assert.Equal("Neo1", C.Name);
            Assert.Equal(16, C.Image);
            // A fresh character has 100 credits, is not on a run and, with the Software bonus, has
            // eleven programs, all at rating 2.
            Assert.Equal(100, C.Credits);
            Assert.False(C.OnRun);
            Assert.Equal(11, C.Software.Count);
            Assert.All(C.Software, p => Assert.Equal(2, p.Rating));
            Assert.Same(C.defAttack, C.Hotkeys[0]);
            Assert.NotEmpty(C.Contracts);
            Assert.NotEmpty(C.ShopList);
        }

        [Fact]
        public void CharacterDialogSpendsSkillPointsAndUpgradesTheLifestyle()
        {
            NewGame();
            // One skill point and exactly the lifestyle's cost, so both purchases leave zero.
            C.SkillPoints = 1;
            C.Credits = 3000;
            Home(0);
            // Enter spends the point, raising Attack to 2. X upgrades the lifestyle to 1 for all
            // 3000 credits, and Y moves on to the deck dialog.
            game.Press(Keys.Enter);
            game.Press(Keys.X);
            Assert.Equal(2, C.Attack);
            Assert.Equal(0, C.SkillPoints);
            Assert.Equal(1, C.Lifestyle);
            Assert.Equal(0, C.Credits);
            game.Press(Keys.Y);
            Assert.IsType<ClassDeckDialog>(game.Top);
        }

        [Fact]
        public void DeckDialogTogglesLoadAndDefaultClearsAllAndTrashes()
        {
            NewGame();
            // The first program of a new character is the default attack, bound to hotkey 0.
            ClassProgram attack = C.Software[0];
            Home(1);
            game.Press(Keys.Enter);     // Load off
            Assert.False(attack.LoadByDefault);
            Assert.Null(C.defAttack);
            Assert.Null(C.Hotkeys[0]);
            game.Press(Keys.Enter);     // Load on
            Assert.True(attack.LoadByDefault);
            // The action rows run Rename, Load, Default, Clear All, Trash; each Stick moves one
            // row down (K) or up (I).
            Stick();
            game.Press(Keys.Enter);     // Default
            Assert.Same(attack, C.defAttack);
            Stick();
            game.Press(Keys.Enter);     // Clear All
            Assert.All(C.Software, p => Assert.False(p.LoadByDefault));
            Assert.Null(C.defAttack);
            Stick(Keys.I, 2);
            game.Press(Keys.Enter);     // Load on
            Stick();
            game.Press(Keys.Enter);     // Default
            Stick(Keys.K, 2);
            game.Press(Keys.Enter);     // Trash it
            // Trashing removes the program and its default role. With nothing else loaded, the
            // load reads 0 MP.
            Assert.Equal(10, C.Software.Count);
            Assert.DoesNotContain(attack, C.Software);
            Assert.Null(C.defAttack);
            Assert.Equal("Current Load: 0 MP (Light)", GameFixture.Field<string>(game.Top, "LoadString"));

            // Ten more presses on Trash empty the remaining ten programs; the dialog must then
            // still switch views with no rows.
            for (int i = 0; i < 10; i++)
                game.Press(Keys.Enter); // Trash the rest
            Assert.Empty(C.Software);
            game.Press(Keys.Y);         // View Character, with no rows
            Assert.IsType<ClassCharacterDialog>(game.Top);
        }

        [Fact]
        public void DeckDialogRenamesThroughTheKeyboardAndSetsAHotkey()
        {
            NewGame();
            ClassProgram attack = C.Software[0];
            Home(1);
            Stick(Keys.I);              // Rename
            game.Press(Keys.Enter);
            Type("A name much too long");
            // A too-long name is cut to fifteen characters, stored and shown again in a reopened
            // entry. Typing "Zap" then replaces it.
            Assert.Equal("A name much too", attack.Name);
            Assert.Equal("A name much too", Guide.entry.Text);
            Type("Zap");
            Assert.Equal("Zap", attack.Name);

            game.Press(Keys.X);
            Assert.IsType<ClassHotKeyScreen>(game.Top);
            // D3 held with Up binds the selected program to the right-trigger, D-pad-up slot, and
            // the hotkey screen closes back to the deck dialog.
            game.Press(Keys.D3, Keys.Up);
            Assert.Same(attack, C.Hotkeys[ClassCharacter.RIGHT_TRIGGER + ClassCharacter.DPAD_UP]);
            Assert.IsType<ClassDeckDialog>(game.Top);
        }

        [Fact]
        public void ListsDrawOnlyTheRowsThatFitTheirBoxes()
        {
            NewGame();
            Home(2);
            // Both the contract list and the main menu's load list must pass the same fit check.
            AssertRowsFit(Assert.IsType<ClassContractSelection>(game.Top));
            Menu();
            game.Press(Keys.Enter);
            Type("Case");
            AssertRowsFit(Assert.IsType<ClassSelectionBox>(game.Top));
        }

        /// <summary>The header line and rows 0 to NumDisplayed, which Draw shows, fill the inner box.</summary>
        static void AssertRowsFit(Screen list)
        {
            int line = GameFixture.Field<int>(list, "LineHeight");
            int height = GameFixture.Field<Rectangle>(list, "InnerRect").Height;
            // NumDisplayed + 2 lines (the header plus rows 0 to NumDisplayed) must fit in the
            // inner height yet leave less than one line spare. With a line of 30 and a height of
            // 400, the only value is 11, since 13 × 30 = 390.
            Assert.InRange((GameFixture.Field<int>(list, "NumDisplayed") + 2) * line, height - line + 1, height);
        }

        [Fact]
        public void AcceptingARunProgramContractAddsTheClientsProgram()
        {
            NewGame();
            // The run-program contract is placed second, behind a steal job, so the Down press is
            // what selects it.
            ClassContract run = Contract(ClassContract.CONTRACT_TYPE.CONT_RUN_PROGRAM);
            C.Contracts.Clear();
            C.Contracts.Add(Contract(ClassContract.CONTRACT_TYPE.CONT_STEAL));
            C.Contracts.Add(run);
            Home(2);
            Assert.IsType<ClassContractSelection>(game.Top);
            game.Press(Keys.Down);
            // The extra frame draws the details of the newly selected row before it is accepted.
            game.Frame();               // details of the selected row drawn
            game.Press(Keys.Enter);

            Assert.Same(run, C.Contract);
            ClassProgram client = C.Software.Last();
            // Accepting adds the client's program: class 25, rated at the contract's system size,
            // with the default client sound.
            Assert.Equal(25, client.Class);
            Assert.Equal(run.SystemSize, client.Rating);
            Assert.Equal(ClassGameSound.SOUND_DEFAULTCLIENT, client.Sound);

            // A second visit to the list is refused while a contract is held.
            Home(2);                    // refused while one is accepted
            Assert.IsType<ClassMessageBox>(game.Top);
            game.Press(Keys.Enter);
            // Clearing the contract takes both the client program and the contract out of their
            // lists.
            C.ClearCurrentContract();
            Assert.DoesNotContain(client, C.Software);
            Assert.DoesNotContain(run, C.Contracts);
        }

        [Fact]
        public void ShopPurchaseTakesTheCreditsAndAddsTheItemOrRefuses()
        {
            NewGame();
            C.Credits = 10000;
            C.ShopList.Clear();
            // Four rows: a program, a bus upgrade from the owned rating 1, a CPU chip and an
            // attack chip. Bought rows leave ShopList.
            C.ShopList.Add(new ClassShopItem { Text = "Item", Type = 0, SubType = 1, Rating = 3, Price = 500 });
            C.ShopList.Add(new ClassShopItem { Text = "Item", Type = 2, SubType = ClassCharacter.HW_HIGH_BW_BUS, Rating = 2, Price = 1000 });
            C.ShopList.Add(new ClassShopItem { Text = "Item", Type = 1, SubType = ClassCharacter.CHIP_CPU, Rating = 3, Price = 900 });
            C.ShopList.Add(new ClassShopItem { Text = "Item", Type = 1, SubType = ClassCharacter.CHIP_ATTACK, Rating = 1, Price = 100 });
            C.Hardware[ClassCharacter.HW_HIGH_BW_BUS] = 1;
            Home(3);
            game.Press(Keys.Enter);
            // Buying the bus shows a message box that replaces the shop screen until it is closed.
            game.Press(Keys.Enter);     // the bus, with a refund for rating 1
            Assert.IsType<ClassMessageBox>(game.Top);
            Assert.DoesNotContain(ScreenManager.screens, s => s is ClassShopScreen);
            game.Press(Keys.Enter);
            Assert.Single(ScreenManager.screens, s => s is ClassShopScreen);
            game.Press(Keys.Enter);
            // 500 + 1000 + 900 = 2400 spent, less the refund for the old rating-1 bus; the program
            // row becomes "Area Attack 3".
            Assert.Equal(10000 - 2400 + ClassShopItem.GetHardwarePrice(ClassCharacter.HW_HIGH_BW_BUS, 1), C.Credits);
            Assert.Contains(C.Software, p => p.Class == 1 && p.Rating == 3 && p.Name == "Area Attack 3");
            Assert.Equal(2, C.Hardware[ClassCharacter.HW_HIGH_BW_BUS]);
            Assert.Equal(3, C.Chip[ClassCharacter.CHIP_CPU]);

            // A chip the character already has at this rating is refused. Credits stay at 7600
            // plus the refund, and the row stays listed.
            game.Press(Keys.Enter);     // attack chip 1: already owned
            Assert.IsType<ClassMessageBox>(game.Top);
            game.Press(Keys.Enter);
            Assert.IsType<ClassShopScreen>(game.Top);
            Assert.Single(C.ShopList);
            Assert.Equal(7600 + ClassShopItem.GetHardwarePrice(ClassCharacter.HW_HIGH_BW_BUS, 1), C.Credits);

            // With the chip removed, the same row sells, leaving an empty list and the shop still
            // open.
            C.Chip[ClassCharacter.CHIP_ATTACK] = 0;
            game.Press(Keys.Enter);     // the last row, and the only one
            Assert.IsType<ClassShopScreen>(game.Top);
            Assert.Empty(C.ShopList);
            Assert.Equal(1, C.Chip[ClassCharacter.CHIP_ATTACK]);
        }

        [Fact]
        public void SpecialOrdersArePaidNowAndDeliveredWithTimeNextRatingsIncluded()
        {
            NewGame();
            // Enough credits that price never limits the order list.
            C.Credits = 1000000;
            Home(3);
            game.Press(Keys.Y);
            game.Press(Keys.Enter);     // first row: Attack 2, the one above the Attack 1 owned
            Assert.Equal(new[] { 0, 0, 2 }, new[] { C.OrderItemType, C.OrderItemClass, C.OrderItemRating });
            // A special order costs twice the list price and is paid at once.
            Assert.Equal(1000000 - 2 * ClassProgram.GetSoftwarePrice(0, 2), C.Credits);
            // Passing the whole OrderTimeLeft delivers the item.
            C.PassTime(C.OrderTimeLeft, game.Top);
            Assert.Contains(C.Software, p => p.Class == 0 && p.Rating == 2);

            CloseTo<ClassShopScreen>();
            game.Press(Keys.Y);
            // Up from the first row wraps to the last, the rating-1 AntiTrace Proxy. After
            // delivery, OrderItemType returns to -1, meaning no order is pending.
            game.Press(Keys.Up);        // last row: AntiTrace Proxy, rating 1
            game.Press(Keys.Enter);
            Assert.Equal(new[] { 2, ClassCharacter.HW_PROXY, 1 }, new[] { C.OrderItemType, C.OrderItemClass, C.OrderItemRating });
            C.PassTime(C.OrderTimeLeft, game.Top);
            Assert.Equal(1, C.Hardware[ClassCharacter.HW_PROXY]);
            Assert.Equal(-1, C.OrderItemType);

            CloseTo<ClassShopScreen>();
            // With no credits nothing is listed, so Enter places no order and the shop screen
            // stays.
            C.Credits = 0;
            game.Press(Keys.Y);
            game.Press(Keys.Enter);     // Order, with nothing listed
            Assert.IsType<ClassShopScreen>(game.Top);
            Assert.Equal(-1, C.OrderItemType);
        }

        [Fact]
        public void AProjectWorkedToItsEndAddsASource()
        {
            NewGame();
            // Programming 3 allows an Attack 3 project, two rows below the first.
            C.Programming = 3;
            C.Credits = 100000;
            Home(4);
            Stick(Keys.K, 3);
            game.Press(Keys.Enter);     // New
            game.Press(Keys.Down);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);     // Program, Attack 3
            Assert.Equal(new[] { 0, 0, 3 }, new[] { C.ProjectType, C.ProjectClass, C.ProjectRating });
            // The project's time is the class's complexity times 9 at rating 3.
            Assert.Equal(ClassProgram.GetProgramComplexity(0) * 9, C.ProjectTimeLeft);
            Stick(Keys.I);
            // Finish is pressed until the project ends, with any message box closed after each
            // try. Design flaws only add time, so 30 tries is the limit.
            for (int i = 0; i < 30 && C.ProjectType != -1; i++)
            {
                game.Press(Keys.Enter);     // Finish; a design flaw only adds time
                CloseTo<ClassProjectDialog>();
            }
            ClassSource s = Assert.Single(C.SourceCode);
            Assert.Equal(new[] { 0, 0, 3 }, new[] { s.Type, s.Class, s.Rating });
        }

        [Fact]
        public void BuildAndTrashActOnTheSelectedSourceAndABurntChipIsInstalled()
        {
            NewGame();
            // A chip source and a program source. With a chip burner owned, building the chip
            // starts a burn instead of adding software.
            ClassSource chip = new ClassSource { Type = 1, Class = ClassCharacter.CHIP_CPU, Rating = 2 };
            ClassSource medic = new ClassSource { Type = 0, Class = 11, Rating = 4 };
            C.SourceCode.Add(chip);
            C.SourceCode.Add(medic);
            C.Hardware[ClassCharacter.HW_CHIP_BURNER] = 1;
            Home(4);
            game.Press(Keys.Down);
            Stick(Keys.I, 2);
            // Building the Medic source adds "Medic 4" at once and starts no burn.
            game.Press(Keys.Enter);     // Build the second row
            Assert.Contains(C.Software, p => p.Class == 11 && p.Rating == 4 && p.Name == "Medic 4");
            Assert.Null(C.ChipBurning);
            CloseTo<ClassProjectDialog>();
            game.Press(Keys.Up);
            game.Press(Keys.Enter);     // Build the first: a chip burn
            Assert.Same(chip, C.ChipBurning);
            CloseTo<ClassProjectDialog>();
            game.Press(Keys.Down);
            Stick(Keys.K);
            // Trash asks for confirmation; the second Enter answers Yes, and only the chip source
            // remains.
            game.Press(Keys.Enter);     // Trash the second, then Yes
            game.Press(Keys.Enter);
            Assert.Equal(new[] { chip }, C.SourceCode);

            // Twice the chip's complexity in days finishes a rating-2 burn, and the confirm box
            // that follows installs the chip.
            C.PassTime(ClassCharacter.GetChipComplexity(ClassCharacter.CHIP_CPU) * 2, game.Top);
            Assert.Null(C.ChipBurning);
            CloseTo<ClassProjectDialog>();     // Yes installs it
            Assert.Equal(2, C.Chip[ClassCharacter.CHIP_CPU]);
        }

        [Fact]
        public void ProjectRowsKeepTheirClassAndTheNewListOffersEveryRatingAtItsOwnSkill()
        {
            NewGame();
            // An active project and a CPU chip source exist before the dialog opens, so Day works
            // on the project and the source list shows the chip's class.
            C.Programming = 2;
            C.ChipDesign = 3;
            C.ProjectType = 0;
            C.ProjectTimeLeft = 100;
            C.SourceCode.Add(new ClassSource { Type = 1, Class = ClassCharacter.CHIP_CPU, Rating = 2 });
            Home(4);
            game.Press(Keys.Enter);     // Day
            // Column 1 of the source rows holds the class name, "CPU" for the chip.
            Assert.Equal("CPU", GameFixture.Field<List<List<string>>>(game.Top, "ColData")[1][0]);

            Stick(Keys.K, 3);
            game.Press(Keys.Enter);     // New
            List<string> times = GameFixture.Field<List<List<string>>>(game.Top, "ColData")[3];
            int coprocessor3 = ClassCharacter.GetChipComplexity(ClassCharacter.CHIP_COPROCESSOR) * 9;
            // The last New row, Coprocessor 3, lasts its time divided by Chip Design 3, rounded
            // up: a time of 45 would show "15 Days" and 46 would show "16 Days".
            Assert.Equal((coprocessor3 + 2) / 3 + " Days", times.Last());     // at Chip Design 3
            game.Press(Keys.Up);        // the last row
            game.Press(Keys.Enter);
            // Starting a new project while one is active asks first. Yes replaces it with chip
            // type 1, Coprocessor, rating 3.
            game.Press(Keys.Enter);     // Yes, replace the active project
            Assert.Equal(new[] { 1, ClassCharacter.CHIP_COPROCESSOR, 3 }, new[] { C.ProjectType, C.ProjectClass, C.ProjectRating });
        }

        [Fact]
        public void AProjectDayThatEndsTheGameClosesTheDialog()
        {
            NewGame();
            C.ProjectType = 0;
            C.ProjectTimeLeft = 100;
            C.Credits = 0;
            // No credits, and DayofMonth one less than the month's day count, so one more day
            // starts a month and its rent falls due.
            C.DayofMonth = GameGlobals.GetDays(C.Month, C.Year) - 1;
            Home(4);
            game.Press(Keys.Enter);     // Day: no rent can be paid
            // The game-ending message replaces the project dialog entirely.
            Assert.DoesNotContain(ScreenManager.screens, s => s is ClassProjectDialog);
            Assert.IsType<ClassMessageBox>(game.Top);
        }

        [Fact]
        public void RestHealsAtHomeAndHospitalAndWaitPassesADay()
        {
            NewGame();
            // Two points of damage, 1000 credits and a contract with ten days, to count the days
            // each action spends.
            C.HealthPhysical = GameGlobals.MAX_HEALTH - 2;
            C.Credits = 1000;
            C.Contract = C.Contracts[0];
            C.Contract.DaysLeft = 10;
            Home(5);
            game.Press(Keys.Enter);     // home, partial: 2 days
            game.Press(Keys.Down);
            game.Press(Keys.Down);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);     // hospital, full: 1 day, 100 cr
            game.Press(Keys.Down);
            game.Press(Keys.Enter);     // wait
            // Home rest (2 days), hospital (1 day, 100 credits) and waiting (1 day) make 4 days:
            // the day reaches 4, and the contract drops from 10 to 6.
            Assert.Equal(GameGlobals.MAX_HEALTH, C.HealthPhysical);
            Assert.Equal(900, C.Credits);
            Assert.Equal(4, C.DayofMonth);
            Assert.Equal(6, C.Contract.DaysLeft);
        }

        [Fact]
        public void PassingTimeChargesRentExpiresContractsAndRefreshesWeekly()
        {
            ClassHomeView home = NewGame();
            ClassContract accepted = C.Contracts[0];
            C.Contract = accepted;
            // A contract on its last day, too few credits for Lifestyle 2, and the last day of
            // both the month and the week, so one day tests every turnover.
            accepted.DaysLeft = 1;
            ClassShopItem oldStock = C.ShopList[0];
            C.Credits = 1500;
            C.Lifestyle = 2;
            C.DayofMonth = GameGlobals.GetDays(C.Month, C.Year) - 1;
            C.DayofWeek = 6;
            Assert.False(C.PassTime(1, home));
            Assert.Equal(1, C.Lifestyle);           // 2000 rent not paid: Lower Class at 1000
            // Of the 1500 credits, the 1000 for Lower Class is paid, leaving 500. The expired
            // contract is dropped, and the weekly refresh brings new contracts and stock.
            Assert.Equal(500, C.Credits);
            Assert.Null(C.Contract);
            Assert.DoesNotContain(accepted, C.Contracts);
            Assert.NotEmpty(C.Contracts);
            Assert.DoesNotContain(oldStock, C.ShopList);
            Assert.Equal(0, C.DayofWeek);

            ClassContract listed = C.Contracts[0];
            int days = listed.DaysLeft, pay = listed.Pay;
            // Each day a listed contract loses a day and gains a tenth of its pay: 1000 becomes
            // 1100.
            C.PassTime(1, home);
            Assert.Equal(days - 1, listed.DaysLeft);
            Assert.Equal(pay + pay / 10, listed.Pay);
        }

        [Fact]
        public void OptionsSaveWritesACharFileAndReloadRestoresIt()
        {
            // Saves are cleared first so the list holds only this character's file.
            DeleteSaves();
            NewGame("Saver");
            // Options is the eighth home entry; its second row saves and its first loads.
            Home(7);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);     // Save
            Assert.Equal(new[] { "Saver.Char" }, Player.GetSaveList());
            int credits = C.Credits;
            // Changes made after saving must be undone by the load.
            C.Credits = 1;
            C.Software.Clear();
            Home(7);
            game.Press(Keys.Enter);     // Load
            Assert.Equal(credits, C.Credits);
            Assert.Equal(11, C.Software.Count);
            Assert.IsType<ClassHomeView>(game.Top);
        }

        [Fact]
        public void LoadFromTheMainMenuGivesBackTheSameCharacter()
        {
            DeleteSaves();
            NewGame("Loader");
            // Sets fields that point into the character's own lists (the accepted contract, the
            // burning chip, a hotkey) to check that loading restores the links, not just the
            // values.
            C.Image = 16;
            C.Contract = C.Contracts.Last();
            C.SourceCode.Add(new ClassSource { Type = 1, Class = 2, Rating = 3 });
            C.SourceCode.Add(new ClassSource { Type = 0, Class = 7, Rating = 5 });
            C.ChipBurning = C.SourceCode[1];
            C.Software[3].Name = "Renamed";
            C.Hotkeys[3] = C.Software[4];
            C.CalcCurrentLoad();
            // Taken before the save so the reloaded character can be compared text for text.
            string before = Saved(C);
            Player.Save();

            // Escape and Enter leave home, which drops the character.
            game.Press(Keys.Escape);
            game.Press(Keys.Enter);     // leave home: the character is dropped
            Assert.Null(GameGlobals.Character);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);     // Load
            game.Press(Keys.Enter);     // the one file
            Assert.IsType<ClassHomeView>(game.Top);
            // Same saved text, and the same object links as before.
            Assert.Equal(before, Saved(C));
            Assert.Equal(16, C.Image);
            Assert.Contains(C.Contract, C.Contracts);
            Assert.Same(C.SourceCode[1], C.ChipBurning);
            Assert.Same(C.Software[4], C.Hotkeys[3]);
        }

        [Fact]
        public void ManageSavesDeletesASave()
        {
            DeleteSaves();
            Menu();
            // A character made directly in the globals and saved without a home view.
            GameGlobals.Character = new ClassCharacter { Name = "Gone" };
            C.CreateNew(ClassCharacter.BONUS_NONE);
            Player.Save();
            // The third menu row manages saves; Enter in its list deletes the only file.
            game.Press(Keys.Down);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            Assert.IsType<ClassSelectionBox>(game.Top);
            game.Press(Keys.Enter);
            Assert.Empty(Player.GetSaveList());
            Assert.IsType<ClassMessageBox>(game.Top);   // no saved files left
        }

        [Fact]
        public void StartingDeckLoadsLightAndProgramsLoadInAtLeastATurn()
        {
            // Both starting decks must load without going heavy, and the plain one is light.
            GameGlobals.Character = new ClassCharacter();
            C.CreateNew(ClassCharacter.BONUS_NONE);
            C.CalcCurrentLoad();
            Assert.Equal(ClassCharacter.LS_LIGHT, C.LoadStatus);
            GameGlobals.Character = new ClassCharacter();
            C.CreateNew(ClassCharacter.BONUS_SOFTWARE);
            C.CalcCurrentLoad();
            Assert.NotEqual(ClassCharacter.LS_HEAVY, C.LoadStatus);

            ClassProgram smoke = new ClassProgram();
            // A program from GetInitValues starts unloaded and is not loaded by default.
            smoke.GetInitValues(9, 3);
            Assert.Equal(0, smoke.LoadedRating);
            Assert.False(smoke.LoadByDefault);
            // Class 9 at rating 3 must take at least two turns to load; class 17 at rating 1 takes
            // one.
            Assert.InRange(smoke.GetLoadTime(), 2, 10);     // the tutorial waits more than once
            smoke.GetInitValues(17, 1);
            Assert.Equal(1, smoke.GetLoadTime());
            // Rating 2 costs more than rating 1 for each of the 26 program classes.
            for (int c = 0; c < 26; c++)
                Assert.True(ClassProgram.GetSoftwarePrice(c, 2) > ClassProgram.GetSoftwarePrice(c, 1));
        }

        [Fact]
        public void GeneratedContractsFitTheirTypesAndNeverNeedTheSystem()
        {
            GameGlobals.Character = new ClassCharacter();
            // RepLevel cycles through 0 to 20, so every system size and the caps are exercised
            // across 400 rolls.
            for (int i = 0; i < 400; i++)
            {
                C.RepLevel = i % 21;
                ClassContract c = new ClassContract();
                c.Generate();
                Assert.InRange(c.SystemSize, 1, 20);
                // The size can be recovered from the corporation number.
                Assert.Equal(c.SystemSize, (c.Corporation + 4) / 5);
                Assert.InRange(c.Difficulty, 1, 20);
                Assert.InRange(c.DaysLeft, 5, 14);
                Assert.True(c.Pay > 0);
                Assert.True(c.NumTargets >= 1);
                if (c.Type <= ClassContract.CONTRACT_TYPE.CONT_EDIT)
                    Assert.InRange((int)c.TargetObject, 0, ClassFile.NUM_VAL_FILES - 1);
                else if (c.Type == ClassContract.CONTRACT_TYPE.CONT_RUN_PROGRAM)
                    Assert.True(c.TargetObject >= ClassContract.CONTRACT_TARGETS.CT_NODE_CPU);
                string text = c.GetTypeText() + c.GetTargetObjectText() + c.GetDescriptiveText() + c.CorporationName;
                // Every character in the text must fall between newline and tilde in code order.
                Assert.All(text, ch => Assert.InRange(ch, '\n', '~'));
            }
        }

        [Fact]
        public void ContractStatusFollowsTheRunsTargets()
        {
            string result = "", task = "";
            GameGlobals.Character = new ClassCharacter();
            // No contract at all is a failure.
            Assert.Equal(-1, ClassContract.GetContractStatus(ref result, ref task, true, false));

            C.Contract = Contract(ClassContract.CONTRACT_TYPE.CONT_STEAL);
            C.System = new ClassSystem();
            // A system generated for the contract's corporation and size supplies the target
            // files.
            C.System.Generate(C.Contract.Corporation, C.Contract.SystemSize, 0);
            List<ClassFile> files = new List<ClassFile>();
            C.System.BuildFileList(files, true);
            // With nothing done, the result is pending mid-run and a failure once the run has
            // ended.
            Assert.Equal(0, ClassContract.GetContractStatus(ref result, ref task, true, false));
            Assert.Equal("In Progress", result);
            Assert.Equal(-1, ClassContract.GetContractStatus(ref result, ref task, false, false));
            // Marking every file as downloaded while it stays in its node completes a steal, and
            // Task holds one line per file.
            files.ForEach(f => f.State |= ClassFile.STATE_IN_DECK);
            Assert.Equal(1, ClassContract.GetContractStatus(ref result, ref task, false, false));
            Assert.Equal(files.Count, task.Split('\n').Length);
            // State 0 means neither in a node nor in the deck, which fails the job even mid-run.
            files[0].State = 0;     // erased before the download
            Assert.Equal(-1, ClassContract.GetContractStatus(ref result, ref task, true, false));

            C.Contract = Contract(ClassContract.CONTRACT_TYPE.CONT_DEACTIVATE_IO);
            C.System = new ClassSystem();
            C.System.Generate(C.Contract.Corporation, C.Contract.SystemSize, 0);
            List<ClassNode> nodes = new List<ClassNode>();
            C.System.BuildNodeList(nodes, ClassNode.NODE_TYPES.NT_IO, true);
            // The generated system has one I/O node per target.
            Assert.Equal(C.Contract.NumTargets, nodes.Count);
            nodes[0].Activated = true;
            // With one node activated, the result is partial (0) if there are other nodes and
            // success (1) if it was the only one.
            int partial = nodes.Count > 1 ? 0 : 1;
            Assert.Equal(partial, ClassContract.GetContractStatus(ref result, ref task, false, false));

            C.Contract = Contract(ClassContract.CONTRACT_TYPE.CONT_CRASH_SYSTEM);
            // A crash job depends only on the SystemCrashed argument.
            Assert.Equal(1, ClassContract.GetContractStatus(ref result, ref task, false, true));
            // Clears the system so it does not carry into other tests.
            C.System = null;
        }
    }
}
