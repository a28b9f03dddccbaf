/*
 * Draws one ICE image at Pos over a rectangle of the given size, filled with the "Fade" picture
 * tinted by Background.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CyberDeck
{
	public class ClassImageView
	{
		public Color Background;
		public int Image;

		public void Draw(SpriteBatch spriteBatch, Vector2 Pos, Vector2 Size)
		{
			Rectangle Rect = new Rectangle((int)Pos.X, (int)Pos.Y, (int)Size.X, (int)Size.Y);

			spriteBatch.Draw(Managers.PictureManager.GetPicture("Fade"), Rect, Background);
			GameGlobals.ICEImages.DrawImage(spriteBatch, Image, Pos);
		}
	}
}
