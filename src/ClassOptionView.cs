/*
 * Shows the in-game options panel with three choices: load, save and quit. Up and down on the
 * gamepad move a selection marker that wraps around, A runs the selected button's callback and B
 * returns to the parent screen. During the tutorial, load and save are refused and a message box
 * opens over the parent instead. Quit asks for confirmation in a Yes/No box and, on Yes, clears
 * the tutorial step and returns to the main menu.
 */
using System;
using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace CyberDeck {
    class ClassOptionView : Screen {
        ClassButton[] Buttons;
        /// <summary>
        /// Marker offsets relative to the panel's top-left at (397,244), one per option in the
        /// order load, save, quit.
        /// </summary>
        Vector2[] SelectPos;
        int SelectedIndex;


        public ClassOptionView(Screen Parent) {
            PreviousScreen = Parent;
            Parent.IsActive = false;
            IsActive = true;
            DrawScreen = true;
            ScreenManager.AddScreen(this);
            SelectPos = new Vector2[3] {
                        new Vector2(96,66),
                        new Vector2(96,107),
                        new Vector2(96,147)
            };
            // These buttons have empty rectangles and are not drawn here; they only carry the
            // callbacks that DoAction runs.
            Buttons = new ClassButton[3] {
                        new ClassButton(new Rectangle(0,0,0,0),OnLoad),
                        new ClassButton(new Rectangle(0,0,0,0),OnSave),
                        new ClassButton(new Rectangle(0,0,0,0),OnQuit)
            };
            foreach (ClassButton Btn in Buttons) {
                Btn.Enable(true);
            }
        }
        public override void Draw(GameTime gameTime) {
            base.Draw(gameTime);
            Vector2 Pos = new Vector2(397, 244);
            ScreenManager.spriteBatch.Begin();
            ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("OptionsView"), Pos, Color.White);
            GameGlobals.ButtonImages.DrawImage(ScreenManager.spriteBatch, 82, Pos + SelectPos[SelectedIndex]);
            ScreenManager.spriteBatch.End();
        }
        public override void Update(GameTime gameTime) {
            Managers.InputManager inMang = ScreenManager.inputManager;
            if (inMang.GPDown()) {
                // Down wraps from 2 to 0; up wraps from 0 to 2 by adding 3 after the decrement.
                SelectedIndex = (SelectedIndex + 1) % 3;
            }
            else if (inMang.GPUp()) {
                SelectedIndex--;
                if (SelectedIndex < 0)
                    SelectedIndex += 3;
            }
            // A is handled before B and each branch returns, so at most one action runs per
            // update.
            if (inMang.GPPressed(Microsoft.Xna.Framework.Input.Buttons.A)) {
                Buttons[SelectedIndex].DoAction();
                return;
            }
            if (inMang.GPPressed(Microsoft.Xna.Framework.Input.Buttons.B)) {
                GoPrevious();
                return;
            }
        }

        public void OnLoad() {
            // A non-null CheckStep is treated as a running tutorial.
            if (ClassTutorial.CheckStep != null)
            {
                // Leaves the options screen, deactivates the parent again and opens the notice
                // with the parent as its owner, so dismissing the notice goes back to the parent
                // and not to this screen.
                GoPrevious();
                PreviousScreen.IsActive = false;
                new ClassMessageBox(new Rectangle(440, 260, 400, 200), "Loading is not allowed during the tutorial.",
                    Color.Black, Color.LightGray, ClassMessageBox.MB_OK, PreviousScreen);
                return;
            }
            // Loads the save file named after the current character. After leaving, if
            // GameGlobals.Character is marked OnRun and the parent is the home view, a matrix view
            // is pushed on top.
            Player.Load(GameGlobals.Character.Name + ".Char");
            GoPrevious();
            if ((GameGlobals.Character.OnRun) && (PreviousScreen.GetType() == typeof(ClassHomeView)))
            {
                ScreenManager.AddScreen(new ClassMatrixView(PreviousScreen));
            }
        }
        public void OnSave() {
            if (ClassTutorial.CheckStep != null) {
                GoPrevious();
                PreviousScreen.IsActive = false;
                new ClassMessageBox(new Rectangle(440, 260, 400, 200), "Saving is not allowed during the tutorial.",
                    Color.Black, Color.LightGray, ClassMessageBox.MB_OK, PreviousScreen);
                return;
            }
            Player.Save();
            GoPrevious();
        }
        public void OnQuit() {
            // This screen owns the Yes/No box. Yes calls OnVerifyQuit; No closes the box with no
            // callback.
            new ClassMessageBox(new Rectangle(440, 260, 400, 200), "Exiting will lose any saved data.\nContinue?",
                Color.Black, Color.LightGray, ClassMessageBox.MB_YESNO, this, OnVerifyQuit);
        }

        public void OnVerifyQuit()
        {
            // Clears the tutorial state before returning to the main menu, so the load and save
            // checks no longer see a tutorial running.
            ClassTutorial.CheckStep = null;
            GoBackTo(typeof(ClassMainMenu));
        }
    }
}
