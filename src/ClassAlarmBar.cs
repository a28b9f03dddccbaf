/*
 * Draws the alarm bar as a rectangle using the "Fade" picture. The picture is tinted by the
 * character's current system alert level: green, yellow, or dark red.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Managers;

namespace CyberDeck
{
    public class ClassAlarmBar
    {
        public void Draw(SpriteBatch spriteBatch, Vector2 Pos, Vector2 Size)
        {
            Color drawColor;
            // Any alert value other than ALERT_GREEN or ALERT_YELLOW falls through to dark red.
            if (GameGlobals.Character.System.Alert == ClassSystem.ALERT_GREEN)
                drawColor = Color.LimeGreen;
            else if (GameGlobals.Character.System.Alert == ClassSystem.ALERT_YELLOW)
                drawColor = Color.Yellow;
            else
                drawColor = Color.DarkRed;

            Rectangle drawSize = new Rectangle((int)Pos.X, (int)Pos.Y, (int)Size.X, (int)Size.Y);
            spriteBatch.Draw(PictureManager.GetPicture("Fade"), drawSize, drawColor);
        }
    }
}
