/*
 * Draws the six slots' software icons in a row, 16 pixels apart starting at Pos, skipping inactive
 * slots; ImageIndex picks each slot's icon.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CyberDeck
{
	public class ClassActiveBar
	{
		public const int MAX_ACTIVE = 6;
		public bool[] Active = new bool[MAX_ACTIVE];
		public int[] ImageIndex = new int[MAX_ACTIVE];

		public void Draw(SpriteBatch spriteBatch, Vector2 Pos)
		{
			for (int i = 0; i < MAX_ACTIVE; i++)
			{
				if (Active[i])
					GameGlobals.SoftwareImages.DrawImage(spriteBatch, ImageIndex[i], Pos + new Vector2(16, 0)*i);
			}
		}
	}
}
