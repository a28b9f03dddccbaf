/*
 * Lets the player step through character portraits with the gamepad and confirm one. The
 * constructor deactivates the parent screen and registers this screen with ScreenManager. Update
 * moves SelectedIndex, and Draw renders the portrait at that index over the character backdrop.
 * Pressing A writes the index to the global character, returns to the previous screen and then
 * runs the callback.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Managers;

namespace CyberDeck
{
    class ClassCharacterSelect : Screen
    {
        public delegate void Callback();

        /// <summary>
        /// Index of the portrait being shown; Update keeps it within 0 to 16.
        /// </summary>
        private int SelectedIndex;

        private Callback call;

        public ClassCharacterSelect(Screen Parent, Callback callback)
        {
            this.call = callback;

            base.PreviousScreen = Parent;
            Parent.IsActive = false;
            IsActive = true;
            DrawScreen = true;
            ScreenManager.AddScreen(this);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            ScreenManager.spriteBatch.Begin();

            ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("CharacterScreen"), new Vector2(397, 140), Color.White);

            GameGlobals.CharImages.DrawImage(ScreenManager.spriteBatch, SelectedIndex, new Vector2(625, 296));

            ScreenManager.spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            InputManager Input = ScreenManager.inputManager;

            if (Input.GPDown() || Input.GPRight())
            {
                // Wraps forward modulo 17, so moving on from 16 gives 0.
                SelectedIndex = (SelectedIndex + 1) % 17;
            }
            else if (Input.GPUp() || Input.GPLeft())
            {
                --SelectedIndex;

                // Stepping back from 0 gives -1, which this turns into 16, the same wrap in
                // reverse.
                if (SelectedIndex < 0)
                    SelectedIndex += 17;
            }

            if (Input.GPPressed(Buttons.A))
            {   
                // The choice is stored before GoPrevious and the callback run, so the callback can
                // read the new image index.
                GameGlobals.Character.Image = SelectedIndex;
                GoPrevious();
                call();
            }
        }
    }
}
