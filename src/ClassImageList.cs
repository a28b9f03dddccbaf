/*
 * Treats one texture as a grid of equally sized frames and draws a single frame chosen by its
 * index, counting left to right and then top to bottom.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CyberDeck
{
    public class ClassImageList
    {
        Texture2D Image;
        int FramesAcross;
        int FramesDown;
        int ImageWidth;
        int ImageHeight;

        public ClassImageList(Texture2D Texture, int ImagesAcross, int ImagesDown)
        {
            Image = Texture;
            FramesAcross = ImagesAcross;
            FramesDown = ImagesDown;

            // Integer division drops any leftover pixels at the right and bottom edges.
            ImageWidth = Texture.Width / FramesAcross;
            ImageHeight = Texture.Height / FramesDown;
        }

        public void DrawImage(SpriteBatch spriteBatch, int ImageNum, Vector2 Pos)
        {
            // Example: with 4 frames across and 64-pixel frames, index 5 gives column 1 and row 1,
            // so the source rectangle starts at (64, 64).
            int x = ImageNum % FramesAcross;
            int y = ImageNum / FramesAcross;

            x *= ImageWidth;
            y *= ImageHeight;

            Rectangle PictureBounds = new Rectangle(x, y, ImageWidth, ImageHeight);
            spriteBatch.Draw(Image, Pos, PictureBounds, Color.White);
        }
    }
}
