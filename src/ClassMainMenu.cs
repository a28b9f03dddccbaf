/*
 * Drives the game's main menu screen, which has seven gamepad-selected entries: start a new
 * character, load or delete saves, adjust the screen, open tutorials, show credits, or exit.
 * Update moves a highlight index with the D-pad and runs the matching button's action on A, while
 * Draw paints the background, the entry images and a highlight at that index. Several actions open
 * a message box or selection box whose callback carries the flow on, for example name entry, then
 * bonus choice, then character creation, then the home view. Other actions push a new screen onto
 * the screen manager and deactivate this one. In trial mode a notice appears first, followed by an
 * offer of a prepared quick game that goes straight into the matrix.
 */
using System;
using System.Linq;
using System.Text;
using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace CyberDeck
{
    class ClassMainMenu : Screen
    {
        /// <summary>
        /// One button per menu entry, in the same order as SelectPos, so SelectedIndex picks both
        /// the action and the highlight position.
        /// </summary>
        private ClassButton[] Buttons;
        /// <summary>
        /// Screen positions of the seven entry images, spaced 40 pixels apart vertically starting
        /// at y=87.
        /// </summary>
        private Vector2[] SelectPos;
        /// <summary>
        /// Index of the highlighted entry, kept within 0..6 by the wrap-around in Update.
        /// </summary>
        private int SelectedIndex;
        private StringBuilder txt = new StringBuilder(100);
        private ClassTipBox TipBox = new ClassTipBox(new Rectangle(100, 550, 1080, 150), Color.Black, Color.LightGray);
        private ClassHiScore HiScore = new ClassHiScore(new Rectangle(600, 20, 580, 400), Color.White, Color.DarkGray);
        /// <summary>
        /// Set on construction and cleared on the first Update, so the trial-mode notice is shown
        /// only once.
        /// </summary>
        private bool FirstLoop = true;
        /// <summary>
        /// Signed-in player name captured when a load or delete list opens, compared again in the
        /// callback.
        /// </summary>
        private string playerName = "";
        /// <summary>
        /// Shown in the top-left corner as major.minor, for example "1.3" when the versions are 1
        /// and 3.
        /// </summary>
        private string VersionString = GameGlobals.MAJORVERSION.ToString() + "." + GameGlobals.MINORVERSION.ToString();

        public ClassMainMenu()
        {
            SelectPos = new Vector2[7] {new Vector2(253, 087), new Vector2(253, 127), new Vector2(253, 167), new Vector2(253, 207), new Vector2(253, 247), new Vector2(253, 287), new Vector2(253, 327)};
            // The rectangles are all empty because the buttons are triggered only through Update's
            // gamepad handling via DoAction, never by position.
            Buttons = new ClassButton[7] { new ClassButton(new Rectangle(0, 0, 0, 0), OnNew, false), new ClassButton(new Rectangle(0, 0, 0, 0), OnLoad, false), new ClassButton(new Rectangle(0, 0, 0, 0), OnManageSaves, false), new ClassButton(new Rectangle(0, 0, 0, 0), OnAdjustScreen, false), new ClassButton(new Rectangle(0, 0, 0, 0), OnTutorial, false), new ClassButton(new Rectangle(0, 0, 0, 0), OnCredits, false), new ClassButton(new Rectangle(0, 0, 0, 0), OnExit, false) };
            foreach (ClassButton cb in Buttons) cb.Enable(true);
            // Loads the stored high scores when the menu is built.
            GameData.ReadScores();
        }

        /// <summary>
        /// Shows the update notes once after an update, then in trial mode offers the quick game.
        /// The offer comes either as the message box's OK callback or directly when there is no
        /// update to show.
        /// </summary>
        private void OnUpdatedVersion()
        {
            ClassMessageBox.Callback Finish;
            if (Guide.IsTrialMode) Finish = new ClassMessageBox.Callback(OnQuickMode);
            else Finish = null;
            if (GameGlobals.Updated)
            {
                new ClassMessageBox(new Rectangle(340, 110, 600, 500), GameGlobals.UpdatedInfo, Color.Black, Color.LightGray, ClassMessageBox.MB_OK, this, Finish, null);
                // Called only after the updated-version notice is shown.
                Player.WriteAdjust();
            }
            else if (Guide.IsTrialMode) OnQuickMode();
            // Cleared here so the update notice is not shown again on later frames.
            GameGlobals.Updated = false;
        }

        private void OnQuickMode()
        {
            new ClassMessageBox(new Rectangle(440, 160, 400, 400), "A QuickStart game has been prepared for Trial Mode.  Would you like to play it?\nIt will take you straight to the matrix with a pre-defined character for a quick experience.", Color.White, Color.DarkBlue, 12, this, new ClassMessageBox.Callback(DoQuickGame), null);
        }

        /// <summary>
        /// Reset of run state: every trace, target, transfer, scan, boost, damage and timer field
        /// is cleared, and mental and deck health are set to the maximum, before the player is
        /// placed at the system's PortalOut node.
        /// </summary>
        private void DoQuickGame()
        {
            // If we're in trial mode, and no game was loaded yet, set up a quick game and dive into the matrix.

            StreamReader tr = new StreamReader("Content/Tutorials/Quick.Char");
            // A fresh character receives the data read from the fixed quick-start file.
            GameGlobals.Character = new ClassCharacter();
            GameGlobals.Character.LoadGame(tr);
            tr.Close();
            // The matrix view is created with this menu as its owner and pushed before the run
            // state is set up. The menu is then deactivated and hidden near the end.
            ClassMatrixView mv = new ClassMatrixView(this);
            ScreenManager.AddScreen(mv);
            ClassGameSound.PlayGameSound(ClassGameSound.SOUND_ENTERMATRIX);
            GameGlobals.Character.System = new ClassSystem();
            // The system is generated from the loaded character's contract corporation and system
            // size, so the matrix matches the prepared contract.
            GameGlobals.Character.System.Generate(GameGlobals.Character.Contract.Corporation, GameGlobals.Character.Contract.SystemSize, 0);
            GameGlobals.Character.RunFlags = 0x00;
            GameGlobals.Character.HealthMental = GameGlobals.MAX_HEALTH;
            GameGlobals.Character.HealthDeck = GameGlobals.MAX_HEALTH;
            GameGlobals.Character.TraceICE = null;
            GameGlobals.Character.TraceInitialTime = 0;
            GameGlobals.Character.TraceTurnsLeft = 0;
            GameGlobals.Character.TargettedICE = null;
            GameGlobals.Character.Traced = false;
            GameGlobals.Character.TransferProgram = null;
            GameGlobals.Character.TransferFile = null;
            GameGlobals.Character.ActiveScan = null;
            GameGlobals.Character.ActiveBoost = null;
            GameGlobals.Character.RunTime = 0;
            GameGlobals.Character.DecoyCount = 0;
            GameGlobals.Character.DamageMental = 0;
            GameGlobals.Character.DamageDeck = 0;
            if (GameGlobals.Character.defAttack != null) GameGlobals.Character.defAttack.LoadByDefault = true;
            GameGlobals.Character.CalcCurrentLoad();
            // Active defenses start as the character's default programs.
            GameGlobals.Character.ActiveArmor = GameGlobals.Character.defArmor;
            GameGlobals.Character.ActiveShield = GameGlobals.Character.defShield;
            GameGlobals.Character.ActiveHide = GameGlobals.Character.defHide;
            GameGlobals.Character.ActiveReflect = GameGlobals.Character.defReflect;
            ClassNode n = GameGlobals.Character.System.PortalOut;
            // CurrentNode is set before DoEnterNode so the view enters the node the character is
            // recorded as standing on.
            GameGlobals.Character.CurrentNode = n;
            GameGlobals.Character.OnRun = true;
            this.IsActive = false;
            this.DrawScreen = false;
            mv.DoEnterNode(n, -1);
            // Opens the contract details right after entering, so the player sees the goal of the
            // prepared run.
            mv.OnViewContract();
        }

        /// <summary>
        /// The base screen draws first, then the background, menu title, seven entry images, the
        /// highlight image (index 7) over the selected entry, and the version string. The tip box
        /// and high-score panel are drawn after the sprite batch ends.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            ScreenManager.spriteBatch.Begin();
            ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("HomeBack"), Vector2.Zero, Color.White);
            ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("MainMenu"), new Vector2(100, 20), Color.White);
            for (int i = 0; i < 7; i++) GameGlobals.MainMenuButtons.DrawImage(ScreenManager.spriteBatch, i, SelectPos[i]);
            // Image 7 of the button set is the highlight, drawn at the selected entry's position
            // on top of that entry.
            GameGlobals.MainMenuButtons.DrawImage(ScreenManager.spriteBatch, 7, SelectPos[SelectedIndex]);
            ScreenManager.spriteBatch.DrawString(GameGlobals.fnt, VersionString, new Vector2(0, 0), Color.White);
            ScreenManager.spriteBatch.End();
            TipBox.Draw(gameTime);
            HiScore.Draw(gameTime);
        }

        public override void Update(GameTime gameTime)
        {
            // On our first loop, show the trial mode notice
            if (FirstLoop)
            {
                FirstLoop = false;
                if (Guide.IsTrialMode)
                {
                    new ClassMessageBox(new Rectangle(440, 160, 400, 400), "You are currently in trial mode. The tutorials that are included save your progress in case you run out of time. If you run out of time, please restart the game and the tutorials in the menus will resume where you left off.\n\nLoading is disabled in trial mode.", Color.Black, Color.LightBlue, 1, this, new ClassMessageBox.Callback(OnUpdatedVersion), null);
                    // Returning here skips input for this frame while the notice is up. Its OK
                    // callback then runs the update and quick-game checks.
                    return;
                }
            }
            else if (GameGlobals.Updated)
            {
                // Reached from the second frame onward when not in trial mode, so an update notice
                // still appears once.
                OnUpdatedVersion();
                GameGlobals.Updated = false;
            }
            InputManager input = ScreenManager.inputManager;
            // Down wraps forward with modulo: from 6, (6+1)%7 gives 0.
            if (input.GPDown()) SelectedIndex = (SelectedIndex + 1) % 7;
            else if (input.GPUp())
            {
                SelectedIndex--;
                // Up wraps backward: from 0 the index becomes -1, then -1+7 = 6.
                if (SelectedIndex < 0) SelectedIndex += 7;
            }
            if (input.GPPressed(Microsoft.Xna.Framework.Input.Buttons.A)) Buttons[SelectedIndex].DoAction();
            else if (input.GPPressed(Microsoft.Xna.Framework.Input.Buttons.B)) { ((StartScreen)this.PreviousScreen).Reset(); GoPrevious(); }
            TipBox.Update(gameTime);
            HiScore.Update(gameTime);
        }

        /// <summary>
        /// Makes sure a character with a name of at most 20 characters exists to use as the default
        /// text, then opens the platform's keyboard input. NameEntered receives the result.
        /// </summary>
        private void OnNew()
        {
            if (GameGlobals.Character != null && GameGlobals.Character.Name == null) GameGlobals.Character.Name = "HackerX";
            // The name is cut to 20 characters so the suggested default meets the limit stated in
            // the prompt.
            if (GameGlobals.Character != null && GameGlobals.Character.Name.Length > 20) GameGlobals.Character.Name = GameGlobals.Character.Name.Substring(0, 20);
            else if (GameGlobals.Character == null)
            {
                GameGlobals.Character = new ClassCharacter();
                GameGlobals.Character.Name = "HackerX";
            }
            // Wait until the...guide is not visible
            do
            {
                // Do nothing
            } while (Guide.IsVisible);
            try
            {
                // ...And now show the guide
                Guide.BeginShowKeyboardInput(ScreenManager.inputManager.CurrentPlayer,
                "Character Name",
                "Please enter your character's name.  Only letters and numbers are allowed, and it must be no more than 20 characters.",
                GameGlobals.Character.Name,
                NameEntered,
                null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps only ASCII letters and digits, for example "Neo_1!" becomes "Neo1".
        /// </summary>
        private string GetLegal(string str)
        {
            string legalChars = "1234567890qwertyuiopasdfghjklzxcvbnmQWERTYUIOPASDFGHJKLZXCVBNM";
            StringBuilder val = new StringBuilder();
            for (int i = 0; i < str.Length; i++) if (legalChars.Contains(str.Substring(i, 1))) val.Append(str.Substring(i, 1));
            return val.ToString();
        }

        /// <summary>
        /// Validates the typed name, then asks for a starting bonus. Choosing Select calls OnCreate
        /// with that row's bonus value.
        /// </summary>
        private void NameEntered(IAsyncResult result)
        {
            string enteredText = Guide.EndShowKeyboardInput(result);
            // Empty or null input ends the flow without changing the character.
            if (enteredText == null || enteredText == "") return;
            GameGlobals.Character.Name = GetLegal(enteredText);
            // A length difference means characters were stripped. The prompt reopens with the
            // stripped name as its default.
            if (GameGlobals.Character.Name.Length > 20 || GameGlobals.Character.Name.Length != enteredText.Length) { OnNew(); return; }
            ClassSelectionBox cs = new ClassSelectionBox(new Rectangle(440, 160, 400, 400), "Please select your desired bonus.", this);
            cs.CreateColumns(new string[] { "" }, new int[] { 100 }, new ClassSelectionBox.Alignment[1] { ClassSelectionBox.Alignment.Center } );
            cs.AddRow(new string[] { "None (Tough Guy)"}, ClassCharacter.BONUS_NONE);
            cs.AddRow(new string[] { "Skills" }, ClassCharacter.BONUS_SKILLS);
            cs.AddRow(new string[] { "Money" }, ClassCharacter.BONUS_MONEY);
            cs.AddRow(new string[] { "Hardware" }, ClassCharacter.BONUS_HARDWARE);
            cs.AddRow(new string[] { "Software" }, ClassCharacter.BONUS_SOFTWARE);
            cs.AddButtons("Select", new ClassSelectionBox.Callback(OnCreate), null, null, null, null, null, null);
            cs.SetColors(Color.LightGray, Color.Black, Color.White, Color.LightBlue);
            cs.Display();
        }

        private void OnCreate(int Bonus)
        {
            // The character is built with the chosen bonus before the character select screen
            // opens. That screen calls OnFinishCreate when it closes.
            // A fresh character under the entered name, so nothing of an earlier game carries over.
            GameGlobals.Character = new ClassCharacter() { Name = GameGlobals.Character.Name };
            GameGlobals.Character.CreateNew(Bonus);
            new ClassCharacterSelect(this, OnFinishCreate);
        }

        /// <summary>
        /// Opens the home view on top of this menu, so leaving it returns here.
        /// </summary>
        private void OnFinishCreate()
        {
            ClassHomeView hv = new ClassHomeView();
            hv.PreviousScreen = this;
            hv.IsActive = true;
            hv.DrawScreen = true;
            this.IsActive = false;
            ScreenManager.AddScreen(hv);
        }

        /// <summary>
        /// Lists saves for the signed-in player and remembers who that player is. The Load button
        /// calls OnLoad(int) with the row's index value.
        /// </summary>
        private void OnLoad()
        {
            if (Guide.IsTrialMode)
            {
                GameGlobals.DeckerMessageBox("You are not allowed to load in trial mode.", this);
                return;
            }
            string[] list = Player.GetSaveList();
            if (list == null || list.Length == 0)
            {
                GameGlobals.DeckerMessageBox("There are no saved files.", this);
                return;
            }
            ClassSelectionBox cs = new ClassSelectionBox(new Rectangle(440, 60, 400, 600), "Select a character to load.", this);
            cs.CreateColumns(new string[] { "Character Name" }, new int[] { 100 }, new ClassSelectionBox.Alignment[1]);
            for (int i = 0; i < list.Length; i++) cs.AddRow(new string[] { list[i] }, i);
            cs.AddButtons("Load", new ClassSelectionBox.Callback(OnLoad), "Cancel", null, null, null, null, null);
            cs.SetColors(Color.LightGray, Color.Black, Color.White, Color.LightBlue);
            cs.Display();
            playerName = Player.Name;
        }

        /// <summary>
        /// An index of -1 ends without loading. A change of signed-in player since the list opened
        /// aborts with a message.
        /// </summary>
        private void OnLoad(int index)
        {
            if (index == -1) return;
            if (playerName != Player.Name)
            {
                new ClassMessageBox(new Rectangle(465, 310, 350, 100), "The signed-in player has changed.\nOperation aborted.", Color.Black, Color.LightBlue, ClassMessageBox.MB_OK, this, null, null);
                return;
            }
            // The list is read again so the index refers to the same ordering used when the rows
            // were added.
            string[] list = Player.GetSaveList();
            if (list == null) return;
            Player.Load(list[index]);
            ClassHomeView hv = new ClassHomeView();
            hv.IsActive = true;
            hv.DrawScreen = true;
            this.IsActive = false;
            this.DrawScreen = false;
            hv.PreviousScreen = this;
            ScreenManager.AddScreen(hv);
            // A save made mid-run opens the matrix view on top of the home view, with the home
            // view as its owner.
            if (GameGlobals.Character.OnRun)
            {
                ClassMatrixView mv = new ClassMatrixView(hv);
                hv.IsActive = false;
                this.IsActive = false;
                ScreenManager.AddScreen(mv);
            }
        }

        /// <summary>
        /// Player.WriteAdjust is passed in as the callback the adjust screen uses for the new
        /// settings.
        /// </summary>
        private void OnAdjustScreen()
        {
            AdjustScreen A = new AdjustScreen(PictureManager.GetPicture("Adjust"), Player.WriteAdjust);
            A.DrawScreen = true;
            A.IsActive = true;
            this.IsActive = false;
            A.PreviousScreen = this;
            ScreenManager.AddScreen(A);
        }

        /// <summary>
        /// Lists saves for deletion. Each Delete choice calls OnDeleteSave with the row index.
        /// </summary>
        private void OnManageSaves()
        {
            string[] list = Player.GetSaveList();
            if (list == null || list.Length == 0)
            {
                GameGlobals.DeckerMessageBox("There are no saved files to manage.", this);
                return;
            }
            ClassSelectionBox cs = new ClassSelectionBox(new Rectangle(440, 60, 400, 600), "Select a file to delete.", this);
            cs.CreateColumns(new string[] { "Character Name" }, new int[] { 100 }, new ClassSelectionBox.Alignment[1]);
            for (int i = 0; i < list.Length; i++) cs.AddRow(new string[] { list[i] }, i);
            cs.AddButtons("Delete", new ClassSelectionBox.Callback(OnDeleteSave), "Cancel", null, null, null, null, null);
            cs.SetColors(Color.LightGray, Color.Black, Color.White, Color.LightBlue);
            cs.Display();
            playerName = Player.Name;
        }

        private void OnDeleteSave(int index)
        {
            if (playerName != Player.Name)
            {
                new ClassMessageBox(new Rectangle(465, 310, 350, 100), "The signed-in player has changed.\nOperation aborted.", Color.Black, Color.LightBlue, ClassMessageBox.MB_OK, this, null, null);
                return;
            }
            string[] list = Player.GetSaveList();
            if (list == null) return;
            Player.Delete(list[index]);
            // Reopens the list so it reflects the deletion. When no saves remain, the "no saved
            // files" message appears instead.
            OnManageSaves();
        }

        /// <summary>
        /// Pushes the tutorial menu and deactivates this one. The tutorial menu returns here
        /// through PreviousScreen.
        /// </summary>
        private void OnTutorial()
        {
            ClassTutorialMenu menu = new ClassTutorialMenu();
            this.IsActive = false;
            menu.IsActive = true;
            menu.DrawScreen = true;
            menu.PreviousScreen = this;
            ScreenManager.AddScreen(menu);
        }

        private void OnCredits()
        {
            // An empty message box is filled line by line. Each line is placed below the previous
            // one using GetNextY, and some lines add 20 pixels of extra spacing.
            ClassMessageBox mb = new ClassMessageBox(new Rectangle(240, 110, 800, 500), "", Color.White, Color.DarkBlue, ClassMessageBox.MB_OK, this, null, null);
            // The x value is 400 minus half the title's width, measured from the box's left edge,
            // and 400 is half of the box's 800-pixel width.
            mb.AddMessage("Credits", new Vector2(400-(int)GameGlobals.fnt.MeasureString("Credits").X / 2, 0), Color.Yellow);
            mb.AddMessage("Programming by Alex Rowan", new Vector2(0, mb.GetNextY() + 20), Color.Yellow);
            mb.AddMessage("Twitter: @TorvelioGames", new Vector2(0, mb.GetNextY() + 20), Color.Yellow);
            mb.AddMessage("Homepage: http://www.torveliostudios.example", new Vector2(0, mb.GetNextY() + 20), Color.Yellow);
            mb.AddMessage("Based on an original design by Morgan Pike", new Vector2(0, mb.GetNextY()), Color.Yellow);
            mb.AddMessage("Graphics and Sound Effects by Morgan Pike", new Vector2(0, mb.GetNextY()), Color.Yellow);
            mb.AddMessage("Some Graphics and Sound were edited by Alex Rowan", new Vector2(0, mb.GetNextY()), Color.Yellow);
            mb.AddMessage("Music by Sam Ellery (http://www.music.example)", new Vector2(0, mb.GetNextY()), Color.Yellow);
            mb.AddMessage("CyberDeck is based on the original game named Decker, created by Morgan Pike and released under the GPL License. CyberDeck was created with the permission of Morgan Pike and TorveLio Studios is extremely grateful to Morgan for allowing this great game to find its way to the XBox 360.", new Vector2(0, mb.GetNextY()), Color.White);
        }

        /// <summary>
        /// Ends the game through the screen manager's game instance.
        /// </summary>
        private void OnExit()
        {
            ScreenManager.game.Exit();
        }
    }
}
