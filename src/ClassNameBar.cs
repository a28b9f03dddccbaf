/*
 * Draws a single line of text in the game font, centred on a fixed screen position and in a
 * configurable colour. Nothing is drawn when Text is null or empty.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Managers;

namespace CyberDeck
{
    public class ClassNameBar
    {
        public String Text;
        public Color txtColor = Color.Black;

        private Vector2 myPos;

        public ClassNameBar(Vector2 Position)
        {
            myPos = Position;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (Text == null || Text.Length == 0)
                return;

            Vector2 bounds = GameGlobals.fnt.MeasureString(Text);
            // For example, text measuring 80 by 20 at position (400, 30) is drawn from (360, 20),
            // so it stays centred.
            Vector2 p = myPos - bounds / 2.0F;

            spriteBatch.DrawString(GameGlobals.fnt, Text, p, txtColor);
        }
    }
}
