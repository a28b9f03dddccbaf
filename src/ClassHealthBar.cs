/*
 * Fills a bar Size.X wide scaled by CurrentVal over MaxVal, stretching the "Fade" picture tinted
 * with the given color.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Managers;

namespace CyberDeck
{
    public class ClassHealthBar
    {
        public int CurrentVal, MaxVal;
        public bool Visible;
        public void Draw(SpriteBatch spriteBatch, Vector2 Pos, Vector2 Size, Color Clr)
        {
            // Raising MaxVal to CurrentVal caps the bar at full width.
            if (MaxVal < CurrentVal)
            {
                MaxVal = CurrentVal;
            }
            // With Size.X 200, CurrentVal 30 and MaxVal 100, the width is 60 pixels.
            Rectangle Rect = new Rectangle((int)Pos.X, (int)Pos.Y, (int)(Size.X * CurrentVal / MaxVal), (int)Size.Y);
            spriteBatch.Draw(PictureManager.GetPicture("Fade"), Rect, Clr);
        }
    }
}
