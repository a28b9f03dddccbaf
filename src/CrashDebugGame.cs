/*
 * Shows an exception's message and stack trace as a plain text log in a window of its own. The
 * constructor keeps the exception; LoadContent then loads the font and sprite batch that Draw
 * needs. Each frame Update reads all four pads, exiting on Back or nudging the shared position Pos
 * with the D-pad, and Draw prints four lines offset from Pos.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Managers;

namespace CyberDeck
{
    internal class CrashDebugGame : Game
    {
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        private readonly Exception exception;
        /// <summary>
        /// Top-left of the log text; D-pad steps of one pixel per frame change it so lines running
        /// past the window edge can be brought into view.
        /// </summary>
        private Vector2 Pos = new Vector2(100f, 100f);

        GraphicsDeviceManager graphics;

        public CrashDebugGame(Exception exception)
        {
            this.exception = exception;

            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            // Resolved under the Content root set in the constructor.
            font = Content.Load<SpriteFont>("Fonts/CrashFont");
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        protected override void Update(GameTime gameTime)
        {
            // Closes the game if the Back button is pressed
            for (PlayerIndex player = PlayerIndex.One; player <= PlayerIndex.Four; player++)
            {
                if (KeyboardPad.GetState(player).Buttons.Back == ButtonState.Pressed)
                    this.Exit();

                // The else-if chain applies one direction per player per frame; Left adds to X, so
                // holding it for 60 frames shifts the text 60 pixels right.
                if (KeyboardPad.GetState(player).DPad.Left == ButtonState.Pressed)
                    Pos.X += 1;
                else if (KeyboardPad.GetState(player).DPad.Right == ButtonState.Pressed)
                    Pos.X -= 1;
                else if (KeyboardPad.GetState(player).DPad.Up == ButtonState.Pressed)
                    Pos.Y += 1;
                else if (KeyboardPad.GetState(player).DPad.Down == ButtonState.Pressed)
                    Pos.Y -= 1;
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            spriteBatch.Begin();
            // Lines sit 20 pixels apart from Pos; the stack trace's own newlines continue below
            // y+60.
            spriteBatch.DrawString(font, "**** CRASH LOG ****", Pos, Color.White);
            spriteBatch.DrawString(font, "Press Back to Exit, D-Pad to move the text", Pos + new Vector2(0f, 20f), Color.White);
            spriteBatch.DrawString(font, string.Format("Exception: {0}", exception.Message), Pos + new Vector2(0f, 40f), Color.White);
            spriteBatch.DrawString(font, string.Format("Stack Trace:\n{0}", exception.StackTrace), Pos + new Vector2(0f, 60f), Color.White);
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
