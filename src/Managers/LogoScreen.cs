/*
 * Shows a single centred line of text until 2.5 seconds of game time have passed or A is pressed,
 * then hands over to a new StartScreen. Update adds each frame's elapsed time to shown. Once
 * either condition holds, it creates, initialises, activates and adds the start screen before
 * deactivating and removing itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CyberDeck;

namespace Managers
{
    /// <summary>
    /// The studio's name on black for a few seconds (A skips), then the title screen.
    /// </summary>
    public class LogoScreen : Screen
    {
        const double SHOW_SECONDS = 2.5;
        const string STUDIO = "TorveLio Studios";

        double shown;

        public void Initialize()
        {
            IsActive = DrawScreen = true;
        }

        public override void Update(GameTime gameTime)
        {
            shown += gameTime.ElapsedGameTime.TotalSeconds;
            if (shown < SHOW_SECONDS && !ScreenManager.inputManager.GPPressed(Buttons.A))
                return;
            StartScreen start = new StartScreen();
            start.Initialize();
            start.IsActive = start.DrawScreen = true;
            ScreenManager.AddScreen(start);
            IsActive = DrawScreen = false;
            ScreenManager.RemoveScreen(this);
        }

        public override void Draw(GameTime gameTime)
        {
            Vector2 size = GameGlobals.largerFnt.MeasureString(STUDIO);
            ScreenManager.spriteBatch.Begin();
            // Subtracting half the measured size centres the text on the point (640, 360).
            ScreenManager.spriteBatch.DrawString(GameGlobals.largerFnt, STUDIO, new Vector2(640f, 360f) - size / 2, Color.White);
            ScreenManager.spriteBatch.End();
        }
    }
}
