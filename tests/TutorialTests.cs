/*
 * Drives the tutorial menu and the trial quick game through a shared GameFixture that sends key
 * presses and runs frames. After each action the tests check the tutorial step counters in
 * GameData.TutorialSteps and which screen is on top. The tests share static state
 * (GameGlobals.Character, GameGlobals.rnd, TutorialSteps and ScreenManager's screens), so each one
 * builds its own menu through ShowMenu and sets or seeds what it relies on. Continue and Until
 * move the Matrix tutorial on, either by closing one box or by repeating an in-game action until
 * the next box opens.
 */
using System;
using System.Collections.Generic;
using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CyberDeck.Tests
{
    /// <summary>
    /// The tutorials from the tutorial menu, and the trial quick game from the main menu, on the
    /// character files shipped in Content/Tutorials.
    /// </summary>
    [Collection("Game")]
    public class TutorialTests
    {
        /// <summary>
        /// The fixture comes from the xUnit "Game" collection, so tests in this class run one after
        /// another and never in parallel on the shared game state.
        /// </summary>
        readonly GameFixture game;

        public TutorialTests(GameFixture fixture)
        {
            game = fixture;
        }

        /// <summary>
        /// The main menu is left on the stack, inactive, as the tutorial menu's PreviousScreen, so
        /// closing the tutorial menu has a screen to fall back to.
        /// </summary>
        ClassTutorialMenu ShowMenu()
        {
            ClassMainMenu main = game.Show(new ClassMainMenu());
            ClassTutorialMenu menu = new ClassTutorialMenu { IsActive = true, DrawScreen = true, PreviousScreen = main };
            main.IsActive = false;
            ScreenManager.AddScreen(menu);
            return menu;
        }

        /// <summary>Presses A until a box of the given step is on top (each A closes one box).</summary>
        void Continue(int step)
        {
            // Enter is pressed exactly once, so the caller must already have a box on top, and
            // closing that box must move the Matrix step to the given number.
            Assert.IsType<ClassMessageBox>(game.Top);
            game.Press(Keys.Enter);
            Assert.Equal(step, GameData.TutorialSteps[ClassTutorial.MatrixView]);
        }

        /// <summary>Does the action (a bounded number of times, as long as it has a roll) until the step's box opens.</summary>
        void Until(int step, Action action)
        {
            // Capped at 30 rounds because some actions depend on a roll and may need retries; the
            // cap makes a stuck step fail the asserts below instead of looping forever.
            for (int i = 0; i < 30 && GameData.TutorialSteps[ClassTutorial.MatrixView] < step; i++)
            {
                action();
                game.Frame();
            }
            Assert.Equal(step, GameData.TutorialSteps[ClassTutorial.MatrixView]);
            Assert.IsType<ClassMessageBox>(game.Top);
        }

        [Fact]
        public void MatrixTutorialRunsThroughEveryStepAndIsSaved()
        {
            ClassTutorialMenu menu = ShowMenu();
            // The first Enter picks the menu's first entry, which clears every tutorial's step to
            // 0; the following Enter, Down, Enter then opens the Matrix tutorial one entry below
            // it.
            game.Press(Keys.Enter);                                     // Reset
            Assert.All(GameData.TutorialSteps, s => Assert.Equal(0, s));
            game.Press(Keys.Enter);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);                                     // Matrix
            // The tutorial's message box sits on top, with the Matrix view directly beneath it.
            ClassMatrixView view = Assert.IsType<ClassMatrixView>(game.Top.PreviousScreen);
            ClassCharacter c = GameGlobals.Character;
            Assert.Equal("PO-00006", c.CurrentNode.Name);
            // A fixed seed makes the Hide and PassGen rolls later in this test repeat the same way
            // on every run.
            GameGlobals.rnd = new Random(11);                            // no natural 1 spoils the hide and deceive rolls
            Assert.Equal(1, GameData.TutorialSteps[ClassTutorial.MatrixView]);

            Continue(2);
            game.Press(Keys.Enter);
            game.Press(Keys.Left);
            game.Press(Keys.Left);                                      // IO-00002
            Assert.Equal("IO-00002", c.CurrentNode.Name);
            Assert.Equal(3, GameData.TutorialSteps[ClassTutorial.MatrixView]);
            // The step is zeroed in memory and then read back through Player.ReadAdjust; getting 3
            // again shows the step was stored when it was reached.
            GameData.TutorialSteps[ClassTutorial.MatrixView] = 0;
            Player.ReadAdjust();
            Assert.Equal(3, GameData.TutorialSteps[ClassTutorial.MatrixView]);

            Continue(4);                                                // programs added
            game.Press(Keys.Enter);
            view.OnLoadProgram();                                       // the Smoke program
            game.Frame();
            game.Press(Keys.Enter);
            Assert.Equal(5, GameData.TutorialSteps[ClassTutorial.MatrixView]);
            game.Press(Keys.Enter);
            Until(6, view.OnWait);
            Continue(7);                                                // back to the start node
            // NodeList[6] is the node the tutorial started on, "PO-00006".
            Assert.Same(c.System.NodeList[6], c.CurrentNode);
            Continue(8);
            Continue(9);
            Continue(10);                                               // the gateway blocks the way west
            // The Left presses in step 10 leave the character on the same node.
            Assert.Same(c.System.NodeList[6], c.CurrentNode);
            game.Press(Keys.Enter);
            Until(11, () => view.DoRunProgram(c.Software[2]));          // Hide
            game.Press(Keys.Enter);
            // With Hide running, the move west is retried until the step-12 box opens.
            Until(12, () => game.Press(Keys.Left));
            Continue(13);                                               // the probe queries
            game.Press(Keys.Enter);
            game.Press(Keys.E);
            Until(14, () => view.DoRunProgram(c.Software[0]));          // PassGen
            game.Press(Keys.Enter);
            game.Press(Keys.Down);                                      // the datastore below
            Assert.Equal(15, GameData.TutorialSteps[ClassTutorial.MatrixView]);
            game.Press(Keys.Enter);
            // A single run here is enough; Until then waits for the step-17 box.
            view.DoRunProgram(c.Software[0]);                           // Scan
            Until(17, view.OnWait);
            game.Press(Keys.Enter);
            // Closing the last box returns to the tutorial menu and leaves it active.
            Assert.Same(menu, game.Top);
            Assert.True(menu.IsActive);
        }

        /// <summary>
        /// Resumed at the step, the hide run past the gateway (step 10) and the deceive of the
        /// probe (step 13) pass on the tutorial's own data on nearly every try: their target is 2,
        /// which only a natural 1 misses.
        /// </summary>
        [Fact]
        public void MatrixTutorialHideAndDeceiveStepsPassOnTheTutorialsData()
        {
            // Seeded so the hide and deceive counts are the same on every run.
            GameGlobals.rnd = new Random(3);
            int hidden = 0, deceived = 0;
            for (int i = 0; i < 20; i++)
            {
                ShowMenu();
                GameData.TutorialSteps[ClassTutorial.MatrixView] = 10;
                // Y resumes the Matrix tutorial at the step stored just above.
                game.Press(Keys.Y);                                     // the gateway noticed the move west
                ClassMatrixView view = Assert.IsType<ClassMatrixView>(game.Top.PreviousScreen);
                game.Press(Keys.Enter);
                view.DoRunProgram(GameGlobals.Character.Software[2]);   // Hide
                game.Frame();
                game.Press(Keys.Enter);
                game.Press(Keys.Left);
                // Reaching step 12 means the hide got the character past the gateway on this try.
                if (GameData.TutorialSteps[ClassTutorial.MatrixView] == 12)
                    hidden++;

                ShowMenu();
                GameData.TutorialSteps[ClassTutorial.MatrixView] = 13;
                game.Press(Keys.Y);
                view = Assert.IsType<ClassMatrixView>(game.Top.PreviousScreen);
                game.Press(Keys.Enter);
                game.Press(Keys.E);
                view.DoRunProgram(GameGlobals.Character.Software[0]);   // PassGen
                game.Frame();
                if (GameData.TutorialSteps[ClassTutorial.MatrixView] == 14)
                    deceived++;
            }
            // Up to two misses out of 20 are allowed for each action, since a natural 1 still
            // fails the roll.
            Assert.InRange(hidden, 18, 20);
            Assert.InRange(deceived, 18, 20);
        }

        [Fact]
        public void MatrixTutorialResumesAtTheSavedStep()
        {
            ShowMenu();
            GameData.TutorialSteps[ClassTutorial.MatrixView] = 8;
            game.Press(Keys.Y);
            // Resuming at step 8 rebuilds the map and the ICE as the earlier steps left them,
            // rather than starting at step 1.
            Assert.True(GameGlobals.Character.System.NodeList[6].Mapped);      // entered, as step 7 left it
            Assert.Equal(2, GameGlobals.Character.CurrentICEList.Count);

            ShowMenu();
            GameData.TutorialSteps[ClassTutorial.MatrixView] = 14;
            game.Press(Keys.Y);
            // Resuming at 14 puts the character on NodeList[5], keeps the step at 14, and shows
            // that step's box at once.
            Assert.Same(GameGlobals.Character.System.NodeList[5], GameGlobals.Character.CurrentNode);
            Assert.Equal(14, GameData.TutorialSteps[ClassTutorial.MatrixView]);
            Assert.IsType<ClassMessageBox>(game.Top);
        }

        [Fact]
        public void TextTutorialsStepOnWithAAndStopWithB()
        {
            ClassTutorialMenu menu = ShowMenu();
            int[] tutorials = { ClassTutorial.ICE, ClassTutorial.HomeView, ClassTutorial.Programs };
            // Skips the Reset entry. Each Down inside the loop then moves one entry further, so
            // the three tutorials must follow Matrix in this order.
            game.Press(Keys.Down);
            foreach (int tutorial in tutorials)
            {
                GameData.TutorialSteps[tutorial] = 0;
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
                Assert.IsType<ClassMessageBox>(game.Top);
                // The first box may already have moved the step past 0, so the check below
                // compares against this value rather than against 1.
                int first = GameData.TutorialSteps[tutorial];
                game.Press(Keys.Enter);
                Assert.IsType<ClassMessageBox>(game.Top);
                Assert.Equal(first + 1, GameData.TutorialSteps[tutorial]);
                // Escape closes the tutorial at once and returns to the menu.
                game.Press(Keys.Escape);
                Assert.Same(menu, game.Top);
            }
            // One more Down reaches the Back entry, right after Programs.
            game.Press(Keys.Down);
            game.Press(Keys.Enter);                                     // Back
            Assert.DoesNotContain(menu, ScreenManager.screens);
            // Going back makes the main menu drawn again.
            Assert.True(menu.PreviousScreen.DrawScreen);
        }

        /// <summary>Every line of the ICE and Programs tutorial boxes ends above the box's OK row.</summary>
        [Fact]
        public void TutorialTextFitsInsideItsBoxes()
        {
            ClassTutorialMenu menu = ShowMenu();
            foreach (int tutorial in new[] { ClassTutorial.ICE, ClassTutorial.Programs })
            {
                GameData.TutorialSteps[tutorial] = 0;
                // The tutorial is started directly instead of through the menu keys, so each box's
                // layout can be read.
                ClassTutorial.StartTutorial(tutorial, menu);
                for (int box = 0; game.Top is ClassMessageBox; box++)
                {
                    // MidRect, LineHeight and MsgPos are private fields of the box, read through
                    // the fixture's Field helper.
                    Rectangle area = GameFixture.Field<Rectangle>(game.Top, "MidRect");
                    int lineHeight = GameFixture.Field<int>(game.Top, "LineHeight");
                    foreach (Vector2 line in GameFixture.Field<List<Vector2>>(game.Top, "MsgPos"))
                        Assert.True(line.Y + lineHeight <= area.Bottom - 32, string.Format("tutorial {0}, box {1}", tutorial, box));
                    // Each Enter moves to the next box; the loop ends when the tutorial closes and
                    // the menu is back on top.
                    game.Press(Keys.Enter);
                }
            }
        }

        [Fact]
        public void TrialQuickGameRunsItsContractAndEndsOnTheMainMenu()
        {
            // Updated is cleared before the menu is shown, and the first Enter is expected to
            // close the trial notice.
            GameGlobals.Updated = false;
            ClassMainMenu menu = game.Show(new ClassMainMenu());
            game.Frame();
            game.Press(Keys.Enter);                                     // the trial notice
            game.Press(Keys.Enter);                                     // Yes to the quick game
            ClassCharacter c = GameGlobals.Character;
            Assert.Equal("Quick", c.Name);
            Assert.True(c.OnRun);
            // The quick game starts the run on the system's PortalOut node, against the
            // corporation named in the contract.
            Assert.Same(c.System.PortalOut, c.CurrentNode);
            Assert.Equal(c.Contract.Corporation, c.System.nCorporation);
            ClassMatrixView view = Assert.IsType<ClassMatrixView>(game.Top.PreviousScreen);

            game.Press(Keys.Enter);                                     // the contract
            view.OnDisconnect();
            // The number of boxes between disconnecting and the main menu is not fixed, so Enter
            // is pressed up to 10 times until the menu is back on top.
            for (int i = 0; i < 10 && game.Top != menu; i++)
                game.Press(Keys.Enter);
            Assert.Same(menu, game.Top);
            Assert.True(menu.IsActive && menu.DrawScreen);
        }
    }
}
