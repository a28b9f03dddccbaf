/*
 * Lets the player nudge the global CyberDeckGame.Adjust value with the gamepad shoulder buttons
 * over a full-screen image. Pressing A runs the supplied save delegate and then returns to the
 * previous screen. Update keeps two timers: one allows at most one step every 150 ms, and the
 * other measures how long a shoulder button has been held so that the step grows with hold time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Managers;

namespace CyberDeck
{
    class AdjustScreen : Screen
    {
        public delegate void SaveAction();

        Texture2D image;
        SaveAction Action;

        int LastAction;

        int AdjustSize = 1;
        int HeldTime = 0;
        
        public AdjustScreen(Texture2D Image, SaveAction Function)
        {
            image = Image;
            Action = Function;
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.spriteBatch.Begin();
            ScreenManager.spriteBatch.Draw(image, Vector2.Zero, Color.White);
            ScreenManager.spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            LastAction += gameTime.ElapsedGameTime.Milliseconds;

            HeldTime += gameTime.ElapsedGameTime.Milliseconds;
            if (!ScreenManager.inputManager.GPIsPressed(Buttons.LeftShoulder) && !ScreenManager.inputManager.GPIsPressed(Buttons.RightShoulder))
                HeldTime = 0;

            // The step is the natural log of hold time. On the first held frame of about 16 ms it
            // is (int)ln 17 = 2. After 1 s it is (int)ln 1001 = 6, and after 20 s it is 9.
            AdjustSize = (int)System.Math.Log(HeldTime + 1);

            if (LastAction > 150)
            {
                if (ScreenManager.inputManager.GPIsPressed(Buttons.LeftShoulder))
                {
                    CyberDeckGame.Adjust -= AdjustSize;
                    LastAction = 0;
                }
                else if (ScreenManager.inputManager.GPIsPressed(Buttons.RightShoulder))
                {
                    CyberDeckGame.Adjust += AdjustSize;
                    LastAction = 0;
                }
            }

            // These loops keep Adjust within 0 to 200 inclusive after any step.
            while (CyberDeckGame.Adjust < 0)
                CyberDeckGame.Adjust += 1;

            while (CyberDeckGame.Adjust > 200)
                CyberDeckGame.Adjust -= 1;

            if (ScreenManager.inputManager.GPPressed(Buttons.A))
            {
                Action();
                GoPrevious();
            }
        }
    }
}
