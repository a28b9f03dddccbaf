/*
 * Shows a menu of six tutorial entries over a background image, driven entirely by gamepad input.
 * Update moves the selection with up and down, wrapping at both ends, and A runs the action of the
 * selected entry. B leaves the menu, and Y starts the matrix view tutorial directly. Draw places
 * each entry image at a fixed position and marks the selected one. A tip box is drawn and updated
 * each frame along with the menu.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Managers;

namespace CyberDeck
{
    class ClassTutorialMenu : Screen
    {
        /// <summary>
        /// Buttons and SelectPos share indices: entry i is drawn at SelectPos[i], and pressing A
        /// while it is selected runs Buttons[i]'s action. Their rectangles are all empty, so here
        /// they serve only to hold the actions.
        /// </summary>
        ClassButton[] Buttons;
        Vector2[] SelectPos;
        int SelectedIndex;
        StringBuilder txt = new StringBuilder(100);

        ClassTipBox TipBox = new ClassTipBox(new Rectangle(100, 550, 1080, 150), Color.Black, Color.LightGray);

        public ClassTutorialMenu()
        {
            // Entries are 40 pixels apart in one column, top to bottom in the same order as
            // Buttons.
            SelectPos = new Vector2[6]
            {
                new Vector2(550f, 87f),
                new Vector2(550f, 127f),
                new Vector2(550f, 167f),
                new Vector2(550f, 207f),
                new Vector2(550f, 247f),
                new Vector2(550f, 287f)
            };

            Buttons = new ClassButton[6]
            {
                new ClassButton(new Rectangle(0, 0, 0, 0), new ClassButton.Action(this.OnReset), false),
                new ClassButton(new Rectangle(0, 0, 0, 0), new ClassButton.Action(this.OnMatrix), false),
                new ClassButton(new Rectangle(0, 0, 0, 0), new ClassButton.Action(this.OnICE), false),
                new ClassButton(new Rectangle(0, 0, 0, 0), new ClassButton.Action(this.OnHomeView), false),
                new ClassButton(new Rectangle(0, 0, 0, 0), new ClassButton.Action(this.OnPrograms), false),
                new ClassButton(new Rectangle(0, 0, 0, 0), new ClassButton.Action(this.OnMenu), false)
            };

            foreach (ClassButton b in Buttons)
            {
                b.Enable(true);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            ScreenManager.spriteBatch.Begin();

            ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("HomeBack"), Vector2.Zero, Color.White);

            ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("MainMenu"), new Vector2(397f, 20f), Color.White);

            for (int i = 0; i < SelectPos.Length; i++)
            {
                GameGlobals.TutorialMenuButtons.DrawImage(ScreenManager.spriteBatch, i, SelectPos[i]);
            }

            // Image 7 is drawn after the six entry images, at the selected entry's position, so it
            // overlays the highlighted entry.
            GameGlobals.TutorialMenuButtons.DrawImage(ScreenManager.spriteBatch, 7, SelectPos[SelectedIndex]);

            ScreenManager.spriteBatch.End();

            // The tip box is drawn after this batch ends, so it lands above the menu.
            TipBox.Draw(gameTime);
        }

        public override void Update(GameTime gameTime)
        {
            InputManager input = ScreenManager.inputManager;

            // Selection wraps both ways: down from 5 gives 6 % 6 = 0, and up from 0 gives -1 + 6 =
            // 5. Down wins if both report true in the same frame.
            if (input.GPDown())
            {
                SelectedIndex = (SelectedIndex + 1) % Buttons.Length;
            }
            else if (input.GPUp())
            {
                SelectedIndex--;

                if (SelectedIndex < 0)
                {
                    SelectedIndex += Buttons.Length;
                }
            }

            // Only one face button is handled per frame, checked in the order A, B, Y. Y starts
            // the same tutorial as the second entry.
            if (input.GPPressed(Microsoft.Xna.Framework.Input.Buttons.A))
            {
                Buttons[SelectedIndex].DoAction();
            }
            else if (input.GPPressed(Microsoft.Xna.Framework.Input.Buttons.B))
            {
                GoPrevious();
            }
            else if (input.GPPressed(Microsoft.Xna.Framework.Input.Buttons.Y))
            {
                ClassTutorial.StartTutorial(ClassTutorial.MatrixView, this);
            }

            TipBox.Update(gameTime);
        }

        private void OnReset()
        {
            // Only the first five TutorialSteps entries are reset; the count is fixed here rather
            // than taken from the array length.
            for (int i = 0; i < 5; i++)
            {
                GameData.TutorialSteps[i] = 0;
            }

            // The reset is written before the confirmation box opens on top of this screen.
            Player.WriteAdjust();
            GameGlobals.DeckerMessageBox("The tutorials have all been reset to the first step.", this);
        }

        private void OnMatrix()
        {
            ClassTutorial.StartTutorial(ClassTutorial.MatrixView, this);
        }

        private void OnICE()
        {
            ClassTutorial.StartTutorial(ClassTutorial.ICE, this);
        }

        private void OnMatrixButtons()
        {
            GameGlobals.DeckerMessageBox("This tutorial has not been completed yet.", this);

            ClassTutorial.StartTutorial(ClassTutorial.MatrixButtons, this);
        }

        private void OnHomeView()
        {
            ClassTutorial.StartTutorial(ClassTutorial.HomeView, this);
        }

        private void OnPrograms()
        {
            ClassTutorial.StartTutorial(ClassTutorial.Programs, this);
        }

        private void OnMenu()
        {
            GoPrevious();
        }
    }
}
