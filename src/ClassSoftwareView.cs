/*
 * A scrolling list of the character's programs with a selection, drawn under a header as an icon,
 * a name and a centred rating per row. A static constructor derives the column positions and the
 * visible row count from the font once, and the instance constructor fills the list with the
 * programs marked LoadByDefault. Next and Prev move the selection with wraparound, and Draw
 * scrolls so the selected row stays on screen, marking active programs with a different icon.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Managers;

namespace CyberDeck
{
	public class ClassSoftwareView
	{
		static int Rating_X;
		static int NumDisplay;
		static int LineSize;
		static int Width;
		static Vector2 HeaderNamePos;
		static Vector2 HeaderRatingPos;

		static ClassSoftwareView()
		{
			Vector2 RatingSize = GameGlobals.fnt.MeasureString("Rating ");

			LineSize = (int)RatingSize.Y;
			Width = ClassMatrixView.SOFTWARE_CX;
			// Index of the last row that fits under the header in a 597-pixel-high area. With a
			// 20-pixel line: (597 - 20) / 20 - 1 = 27.
			NumDisplay = ((ClassMatrixView.SOFTWARE_CY - LineSize) / LineSize) - 1;
			// Rating_X is the centre of the rating column, half the width of "Rating " in from the
			// right edge; the Program header is centred on x = RatingSize.X / 2 and then nudged 10
			// pixels right.
			Rating_X = (int)(Width - (RatingSize.X / 2));
			int NameColumnWidth = (int)(Width - RatingSize.X);
			HeaderNamePos = new Vector2((Width - NameColumnWidth)/2, 0);
			HeaderNamePos.X -= (int)(GameGlobals.fnt.MeasureString("Program").X / 2);
			HeaderNamePos.X += 10;
			HeaderRatingPos = new Vector2(Rating_X, 0);
			HeaderRatingPos.X -= (int)(RatingSize.X / 2);
		}

		public ClassSoftwareView()
		{
			foreach (ClassProgram P in GameGlobals.Character.Software)
			{
				if (P.LoadByDefault)
					InsertItem(P);
			}
		}

		/// <summary>
		/// -1 means nothing is selected.
		/// </summary>
		int SelectedIndex = -1;
		List<ClassProgram> Programs = new List<ClassProgram>(20);
		public ClassProgram SelectedItem {
			get { if (SelectedIndex == -1 || SelectedIndex > Programs.Count) return null; else return Programs[SelectedIndex]; }
		}

		public void Draw(SpriteBatch spriteBatch, Vector2 Pos)
		{
			SpriteFont Font = GameGlobals.fnt;

			spriteBatch.DrawString(Font, "Program", HeaderNamePos+Pos, Color.Black);
			spriteBatch.DrawString(Font, "Rating", HeaderRatingPos+Pos, Color.Black);

			// Scrolls once the selection passes NumDisplay: with NumDisplay 27 and SelectedIndex
			// 30, StartIndex is 3 and the highlight falls on row 30 + 1 - 3 = 28, the last one,
			// because row 0 is the header.
			int StartIndex = SelectedIndex > NumDisplay ? SelectedIndex - NumDisplay : 0;

			if (SelectedIndex != -1)
			{
				Rectangle ItemRect = new Rectangle((int)Pos.X, (int)(Pos.Y + LineSize * (SelectedIndex+1-StartIndex)), Width, LineSize);
				spriteBatch.Draw(PictureManager.GetPicture("Fade"), ItemRect, Color.LightBlue);
			}

			// Uses <= so NumDisplay + 1 rows are drawn (28 with a 20-pixel line).
			for (int i = 0; i <= NumDisplay; i++, StartIndex++)
			{
				if (StartIndex >= Programs.Count)
					break;

				Vector2 ImagePos = new Vector2(0, LineSize * (i + 1)) + Pos;
				// Active programs use the icon 26 frames after their Class icon.
				if (IsActive(Programs[StartIndex]))
					GameGlobals.SoftwareImages.DrawImage(spriteBatch, Programs[StartIndex].Class+26, ImagePos);
				else
					GameGlobals.SoftwareImages.DrawImage(spriteBatch, Programs[StartIndex].Class, ImagePos);
				ImagePos.X += 32;
				spriteBatch.DrawString(Font, Programs[StartIndex].Name, ImagePos, Color.Black);
				ImagePos.X = Rating_X;
				string RatingString = Programs[StartIndex].LoadedRating.ToString();
				ImagePos.X -= (int)(Font.MeasureString(RatingString).X / 2);
				spriteBatch.DrawString(Font, RatingString, ImagePos, Color.Black);
			}
		}

		/// <summary>
		/// Each listed class number is compared with == against the character's matching active
		/// slot; class 25 counts as active while ClientProgramStatus is above zero.
		/// </summary>
		private bool IsActive(ClassProgram Program)
		{
			switch (Program.Class)
			{
				case 12:
					return ( ( Program == GameGlobals.Character.ActiveArmor ) == true ? true : false );
				case 21:
				case 22:
				case 23:
				case 24:
					return ( ( Program == GameGlobals.Character.ActiveBoost ) == true ? true : false );
				case 13:
					return ( ( Program == GameGlobals.Character.ActiveHide ) == true ? true : false );
				case 20:
					return ( ( Program == GameGlobals.Character.ActiveReflect ) == true ? true : false );
				case 17:
					return ( ( Program == GameGlobals.Character.ActiveScan ) == true ? true : false );
				case 8:
					return ( ( Program == GameGlobals.Character.ActiveShield ) == true ? true : false );
				case 25:
					return ( ( GameGlobals.Character.ClientProgramStatus > 0) ? true : false );
				default:
					return false;
			}
		}

		/// <summary>
		/// Duplicates are ignored, so each program appears once.
		/// </summary>
		public void InsertItem(ClassProgram P)
		{
			if (!Programs.Contains(P))
				Programs.Add(P);
		}

		public void DeleteItem(ClassProgram P)
		{
			// The selection moves up only when the removed program was at or above it.
			int Index = Programs.IndexOf(P);
			if (Programs.Contains(P))
				Programs.Remove(P);
			if (SelectedIndex != -1 && Index != -1 && Index <= SelectedIndex)
				--SelectedIndex;
		}

		public void Clear()
		{
			Programs.Clear();
			SelectedIndex = -1;
		}

		/// <summary>
		/// From -1 the selection goes to 0, and from the last entry it wraps to 0.
		/// </summary>
		public void Next()
		{
			if (Programs.Count == 0)
			{
				SelectedIndex = -1;
				return;
			}

			++SelectedIndex;
			SelectedIndex %= Programs.Count;
		}

		/// <summary>
		/// From -1 or 0 the selection goes to the last entry.
		/// </summary>
		public void Prev()
		{
			if (Programs.Count == 0)
			{
				SelectedIndex = -1;
				return;
			}

			if (SelectedIndex == -1)
			{
				SelectedIndex = Programs.Count - 1;
				return;
			}

			--SelectedIndex;
			if (SelectedIndex < 0)
				SelectedIndex += Programs.Count;

		}
	}
}
