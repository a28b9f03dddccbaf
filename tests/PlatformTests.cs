/*
 * Drives the game's start screens and save device through the shared GameFixture by pressing keys
 * and stepping frames, then checks which screen is on top of ScreenManager.screens and what was
 * written to isolated storage. The tests share static state: CyberDeckGame.Adjust,
 * KeyboardPad.ReadKeys, GameGlobals and the screen list. The "Game" collection keeps them from
 * running at the same time, and each test that replaces ReadKeys puts an empty keyboard back.
 * StartToMenu is the common entry path: logo, then title, then frames until the main menu exists.
 */
using System;
using System.Linq;
using System.Threading;
using EasyStorage;
using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CyberDeck.Tests
{
    /// <summary>
    /// The start of the program (logo, title, adjust screen, main menu and its boxes), the files it
    /// keeps in the save device, and the screen rules every dialog rests on.
    /// </summary>
    [Collection("Game")]
    public class PlatformTests
    {
        /// <summary>
        /// Shared fixture of the "Game" collection; its Show, Press, Frame and Top drive and
        /// inspect the screen stack.
        /// </summary>
        readonly GameFixture game;

        public PlatformTests(GameFixture fixture)
        {
            game = fixture;
        }

        /// <summary>
        /// Removes a file from the game's isolated storage container so that the next read behaves
        /// as on a first start.
        /// </summary>
        void DeleteSaved(string file)
        {
            IsolatedStorageSaveDevice device = new IsolatedStorageSaveDevice();
            // Delete is called only when the file exists, so a missing file is simply left alone.
            if (device.FileExists(GameData.IsolatedContainerName, file))
                device.Delete(GameData.IsolatedContainerName, file);
        }

        /// <summary>Logo, then title; A on the title fades to the main menu.</summary>
        ClassMainMenu StartToMenu()
        {
            LogoScreen logo = new LogoScreen();
            logo.Initialize();
            game.Show(logo);
            game.Press(Keys.Enter);
            Assert.IsType<StartScreen>(game.Top);
            game.Press(Keys.Enter);
            // The title fades out before the menu is added, so frames are stepped until a
            // ClassMainMenu appears; 300 frames bound the wait, and Single then fails the test if
            // no menu came or more than one exists.
            for (int i = 0; i < 300 && !ScreenManager.screens.OfType<ClassMainMenu>().Any(); i++)
                game.Frame();
            return ScreenManager.screens.OfType<ClassMainMenu>().Single();
        }

        [Fact]
        public void FirstStartAsksForTheBorderAndSavesIt()
        {
            // With no saved Adjust file, the start path must put AdjustScreen over the menu and
            // leave the menu inactive.
            DeleteSaved("Adjust");
            ClassMainMenu menu = StartToMenu();
            Assert.IsType<AdjustScreen>(game.Top);
            Assert.False(menu.IsActive);

            // Adjust is zeroed so that holding E for 30 frames has to move it into the range
            // 1..200.
            CyberDeckGame.Adjust = 0;
            KeyboardPad.ReadKeys = () => new KeyboardState(Keys.E);
            game.Frame(30);
            // Releases the key so that later frames and tests read no key held.
            KeyboardPad.ReadKeys = () => new KeyboardState();
            int chosen = CyberDeckGame.Adjust;
            Assert.InRange(chosen, 1, 200);

            // Enter accepts the border; the top screen is then a dialog whose PreviousScreen is
            // the menu.
            game.Press(Keys.Enter);
            Assert.Same(menu, game.Top.PreviousScreen);   // the menu is back, under its trial notice
            // Zeroing Adjust before Player.ReadAdjust proves the value comes back from the saved
            // file and not from memory.
            CyberDeckGame.Adjust = 0;
            Player.ReadAdjust();
            Assert.Equal(chosen, CyberDeckGame.Adjust);
        }

        [Fact]
        public void TrialNoticeCreditsAndBackToTitle()
        {
            GameGlobals.Updated = false;
            ClassMainMenu menu = StartToMenu();
            // AdjustScreen appears only when no Adjust file is saved, which depends on the tests
            // run before, so it is dismissed if it shows.
            if (game.Top is AdjustScreen)
                game.Press(Keys.Enter);
            // One frame lets the menu put up its first message box.
            game.Frame();
            Assert.IsType<ClassMessageBox>(game.Top);   // the trial notice
            game.Press(Keys.Enter);
            Assert.IsType<ClassMessageBox>(game.Top);   // the quick game offer: No
            game.Press(Keys.Escape);
            Assert.Same(menu, game.Top);
            Assert.True(menu.IsActive);

            // Five Downs move the cursor to the sixth menu entry; its box must deactivate the
            // menu, and Enter must close the box and reactivate the menu.
            for (int i = 0; i < 5; i++)
                game.Press(Keys.Down);
            game.Press(Keys.Enter);
            Assert.IsType<ClassMessageBox>(game.Top);
            Assert.False(menu.IsActive);
            game.Press(Keys.Enter);
            Assert.Same(menu, game.Top);
            Assert.True(menu.IsActive);

            // Escape on the menu returns to the title, which must be both active and drawn again.
            game.Press(Keys.Escape);
            Assert.IsType<StartScreen>(game.Top);
            Assert.True(game.Top.IsActive && game.Top.DrawScreen);
        }

        [Fact]
        public void HighScoresAreSeededUpdatedAndReadBack()
        {
            // With no HighScores file, reading seeds the table with DeckRunner entries, the first
            // worth 110.
            DeleteSaved("HighScores");
            Player.Initialize();
            GameData.ReadScores();
            Assert.All(GameData.GlobalScores, s => Assert.Equal("DeckRunner", s.Tag));
            Assert.Equal(110, GameData.GlobalScores[0].Score);

            ClassCharacter c = new ClassCharacter();
            c.Name = "Case";
            c.Credits = 5000;
            // 5000 credits beat the seeded 110, so the character takes first place under
            // Player.Name and the old first entry moves to second.
            GameData.UpdateScores(c);
            // Replacing the array before reading proves that the entries come back from the saved
            // file.
            GameData.GlobalScores = new HighScore[10];
            GameData.ReadScores();
            Assert.Equal(Player.Name, GameData.GlobalScores[0].Tag);
            Assert.Equal("Case", GameData.GlobalScores[0].Character);
            Assert.Equal(110, GameData.GlobalScores[1].Score);
        }

        /// <summary>
        /// A bare screen that counts its Update calls, used to see which screens the manager
        /// updates.
        /// </summary>
        class CountingScreen : Screen
        {
            public int Updates;

            public override void Update(GameTime gameTime)
            {
                Updates++;
            }
        }

        /// <summary>The active screen in front alone is updated, even with its parent left active under it.</summary>
        [Fact]
        public void OnlyTheActiveScreenInFrontUpdatesAndAScreenIsAddedOnce()
        {
            CountingScreen parent = game.Show(new CountingScreen());
            CountingScreen dialog = new CountingScreen { IsActive = true, DrawScreen = true, PreviousScreen = parent };
            ScreenManager.AddScreen(dialog);
            // The second add of the same screen must leave only two entries, parent and dialog.
            ScreenManager.AddScreen(dialog);
            Assert.Equal(2, ScreenManager.screens.Count);

            // One frame must update the dialog alone, even though the parent was left active.
            game.Frame();
            Assert.Equal(0, parent.Updates);
            Assert.Equal(1, dialog.Updates);

            // GoPrevious removes the dialog and makes its PreviousScreen active and drawn again;
            // the dialog keeps its link.
            dialog.GoPrevious();
            Assert.Same(parent, game.Top);
            Assert.True(parent.IsActive && parent.DrawScreen);
            Assert.Same(parent, dialog.PreviousScreen);
        }

        [Fact]
        public void GoBackToUnwindsToTheNamedScreen()
        {
            ClassMainMenu menu = game.Show(new ClassMainMenu());
            // The menu sits hidden and inactive under two screens, as it would under a chain of
            // dialogs.
            menu.IsActive = menu.DrawScreen = false;
            CountingScreen home = new CountingScreen { PreviousScreen = menu };
            CountingScreen options = new CountingScreen { IsActive = true, DrawScreen = true, PreviousScreen = home };
            ScreenManager.AddScreen(home);
            ScreenManager.AddScreen(options);

            // Unwinding from options passes through home to reach the menu, which must be the only
            // screen left, active and drawn.
            options.GoBackTo(typeof(ClassMainMenu));
            Assert.Single(ScreenManager.screens);
            Assert.True(menu.IsActive && menu.DrawScreen);
        }

        /// <summary>
        /// An exception that escaped the game is shown by CrashDebugGame; Back, from the keyboard
        /// stand-in as from a pad, closes it. It is not disposed: that would also tear down the
        /// sound the test game shares with it.
        /// </summary>
        [Fact]
        public void BackClosesTheCrashScreen()
        {
            CrashDebugGame crash = new CrashDebugGame(new Exception("test"));
            bool timedOut = false;
            // Back is held from the start, so the crash screen should close during its first
            // updates.
            KeyboardPad.ReadKeys = () => new KeyboardState(Keys.Back);
            // If Back had no effect, the timer exits the crash game after ten seconds so that Run
            // returns; timedOut records that the timer fired.
            using (new Timer(_ => { timedOut = true; crash.Exit(); }, null, 10000, Timeout.Infinite))
            {
                try
                {
                    crash.Run();
                }
                finally
                {
                    // The empty keyboard is restored even if Run throws.
                    KeyboardPad.ReadKeys = () => new KeyboardState();
                }
            }
            Assert.False(timedOut);
        }
    }
}
