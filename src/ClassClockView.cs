using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CyberDeck
{
    /// <summary>
    /// The run clock of the matrix view: Time turns, one second each, shown as HH MM SS in the
    /// clock digits. The colons are gaps; hours wrap at 100.
    /// </summary>
    public class ClassClockView
    {
        public int Time;

        // Drawn inside the caller's Begin/End.
        public void Draw(SpriteBatch spriteBatch, Vector2 Pos)
        {
            int Width = PictureManager.GetPicture("Numbers").Width / 10;
            int[] Parts = { Time / 3600 % 100, Time / 60 % 60, Time % 60 };
            for (int i = 0; i < 3; i++)
            {
                GameGlobals.ClockImages.DrawImage(spriteBatch, Parts[i] / 10, Pos + new Vector2(3 * i * Width, 0));
                GameGlobals.ClockImages.DrawImage(spriteBatch, Parts[i] % 10, Pos + new Vector2((3 * i + 1) * Width, 0));
            }
        }
    }
}
