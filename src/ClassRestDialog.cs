/*
 * A modal rest dialog that lets the character recover physical health at home or in hospital, or
 * just let time pass. The constructor loads the frame and button textures, lays out a fixed
 * 400x620 pane, wires the five actions and shows itself through Display, which deactivates the
 * parent screen. Each Update reads the gamepad to move the selection or fire an action, then calls
 * UpdateControls to recompute the day counts, costs and enabled flags that Draw renders. An action
 * whose PassTime call returns true closes the dialog through GoPrevious.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Managers;

namespace CyberDeck
{
	public class ClassRestDialog : Screen
	{
		public enum Alignment { Left, Center, Right }

		/// <summary>
		/// Frame pieces: four corners, four sides and the middle fill, all tinted with Back in
		/// Draw.
		/// </summary>
		private Texture2D UL;
		private Texture2D UR;
		private Texture2D LL;
		private Texture2D LR;
		private Texture2D LS;
		private Texture2D TS;
		private Texture2D RS;
		private Texture2D BS;
		private Texture2D MID;
		/// <summary>
		/// Gamepad face-button icons; AButton's size also places the bottom button row and its
		/// labels.
		/// </summary>
		private Texture2D AButton;
		private Texture2D BButton;
		private Texture2D XButton;
		private Texture2D YButton;

		private Vector2 ULPos;
		private Vector2 URPos;
		private Vector2 LLPos;
		private Vector2 LRPos;
		/// <summary>
		/// Top-left corners of the five action buttons, in the same order as Actions, set in the
		/// constructor.
		/// </summary>
		private Vector2[] ButtonPos = new Vector2[5];
		private Vector2 AButtonPos;
		private Vector2 BButtonPos;
		private Vector2 XButtonPos;
		private Vector2 YButtonPos;
		private Vector2 AButtonTextPos;
		private Vector2 BButtonTextPos;
		private Vector2 XButtonTextPos;
		private Vector2 YButtonTextPos;

		/// <summary>
		/// A null label hides that face button in Draw and makes Update ignore it.
		/// </summary>
		private String AButtonText;
		private String BButtonText;
		private String XButtonText;
		private String YButtonText;
		private Rectangle UpperRect;
		private Rectangle LowerRect;
		private Rectangle LeftRect;
		private Rectangle RightRect;
		private Rectangle MidRect;

		private Color Back;
		private Color Fore;
		private SpriteFont Font;
		private Callback APressed;
		private Callback BPressed;
		private Callback XPressed;
		private Callback YPressed;
		/// <summary>
		/// Pixel height of one text line in Font, measured from "Ay"; all vertical spacing in the
		/// dialog is a multiple of it.
		/// </summary>
		private int LineHeight;

		/// <summary>
		/// Whether each of the five action buttons can be fired; recomputed by UpdateControls,
		/// where index 4 (Wait) is always true.
		/// </summary>
		private bool[] Enabled = new bool[5];
		private ClassButton.Action[] Actions;
		/// <summary>
		/// Index 0 to 4 into Actions and ButtonPos; starts at 0 and wraps in both directions.
		/// </summary>
		private int SelectedButton;
		/// <summary>
		/// Milliseconds since the thumbstick last moved the selection, used to limit stick moves to
		/// one per 300 ms.
		/// </summary>
		private int LastMoveButton;

		Screen myParent;

		public ClassRestDialog(Screen Parent)
		{
			// The frame pieces are 5 pixels thick and sit just outside this pane, e.g. the
			// upper-left corner is drawn at (435, 45) and the right side starts at x 840.
			Rectangle paneRect = new Rectangle(440, 50, 400, 620);
			myParent = Parent;

			UL = PictureManager.GetPicture("UpperLeft");
			UR = PictureManager.GetPicture("UpperRight");
			LL = PictureManager.GetPicture("LowerLeft");
			LR = PictureManager.GetPicture("LowerRight");
			MID = PictureManager.GetPicture("Fade");
			TS = PictureManager.GetPicture("TopSide");
			LS = PictureManager.GetPicture("LeftSide");
			RS = PictureManager.GetPicture("RightSide");
			BS = PictureManager.GetPicture("BottomSide");
			AButton = PictureManager.GetPicture("A");
			BButton = PictureManager.GetPicture("B");
			XButton = PictureManager.GetPicture("X");
			YButton = PictureManager.GetPicture("Y");

			ULPos = new Vector2(paneRect.X - 5, paneRect.Y - 5);
			URPos = new Vector2(paneRect.X + paneRect.Width, paneRect.Y - 5);
			LLPos = new Vector2(paneRect.X - 5, paneRect.Y + paneRect.Height);
			LRPos = new Vector2(paneRect.X + paneRect.Width, paneRect.Y + paneRect.Height);
			MidRect = paneRect;

			UpperRect = new Rectangle(paneRect.X, paneRect.Y - 5, paneRect.Width, 5);
			LowerRect = new Rectangle(paneRect.X, paneRect.Y + paneRect.Height, paneRect.Width, 5);
			LeftRect = new Rectangle(paneRect.X - 5, paneRect.Y, 5, paneRect.Height);
			RightRect = new Rectangle(paneRect.X + paneRect.Width, paneRect.Y, 5, paneRect.Height);
			Font = GameGlobals.fnt;
			LineHeight = (int)Font.MeasureString("Ay").Y;

			// Face buttons share the pane's bottom edge in the order A, X, Y, B, a quarter of the
			// pane width (100 pixels) apart; each label starts right after its icon.
			Vector2 offset = new Vector2(MidRect.Width / 4, 0);
			AButtonPos = new Vector2(MidRect.X, (MidRect.Bottom - AButton.Height));
			XButtonPos = AButtonPos + offset;
			YButtonPos = XButtonPos + offset;
			BButtonPos = YButtonPos + offset;

			offset = new Vector2(AButton.Width, 0);
			AButtonTextPos = AButtonPos + offset;
			XButtonTextPos = XButtonPos + offset;
			YButtonTextPos = YButtonPos + offset;
			BButtonTextPos = BButtonPos + offset;

			// This order must match ButtonPos, Enabled and the RestDlgButtons frame indices used
			// in Draw.
			Actions = new ClassButton.Action[] { BuyHomeShort, BuyHomeFull, BuyHospShort, BuyHospFull, Wait };

			// Button rows sit half a line below the Days lines that Draw places 5, 7, 10 and 13
			// line heights down, raised 16 pixels; with a 20-pixel line the first is at y = 50 +
			// 110 - 16 = 144, and the Wait button goes three lines below the fourth, at x 586.
			Vector2 bottomRightButton = new Vector2(MidRect.X + MidRect.Width - 120, (int)(MidRect.Y + 5.5 * LineHeight - 16));
			ButtonPos[0] = bottomRightButton;
			bottomRightButton += new Vector2(0, LineHeight * 2);
			ButtonPos[1] = bottomRightButton;
			bottomRightButton += new Vector2(0, LineHeight * 3);
			ButtonPos[2] = bottomRightButton;
			bottomRightButton += new Vector2(0, LineHeight * 3);
			ButtonPos[3] = bottomRightButton;
			bottomRightButton = new Vector2(586, (LineHeight * 3) + bottomRightButton.Y);
			ButtonPos[4] = bottomRightButton;

			// Only A and B are labelled; B has no callback, so pressing it just closes the dialog.
			AddButtons("Press Button", null,
				"Close", null,
				null, null,
				null, null);

			SetColors(Color.LightGray, Color.Black);
			// Fills the strings and Enabled flags so Draw has them even before the first Update.
			UpdateControls();
			PreviousScreen = Parent;
			Display();
		}

		/// <summary>
		/// Passes BaseTime days, one per missing health point, then adds a single health point; if
		/// PassTime returns true the dialog closes instead and health is left as is.
		/// </summary>
		private void BuyHomeShort()
		{
			if (GameGlobals.Character.PassTime(BaseTime, this))
			{
				GoPrevious();
				return;
			}

			GameGlobals.Character.HealthPhysical++;
			UpdateControls();
		}

		/// <summary>
		/// Same flow as BuyHomeShort, but over FullTime and restoring health to MAX_HEALTH.
		/// </summary>
		private void BuyHomeFull()
		{
			if (GameGlobals.Character.PassTime(FullTime, this))
			{
				GoPrevious();
				return;
			}

			GameGlobals.Character.HealthPhysical = GameGlobals.MAX_HEALTH;
			UpdateControls();
		}

		/// <summary>
		/// Hospital stays take half the home time rounded up, e.g. BaseTime 3 gives (3 + 1) / 2 =
		/// 2, and charge the HospPartCost computed by the last UpdateControls.
		/// </summary>
		private void BuyHospShort()
		{
			if (GameGlobals.Character.PassTime((BaseTime + 1) / 2, this))
			{
				GoPrevious();
				return;
			}

			GameGlobals.Character.HealthPhysical++;
			GameGlobals.Character.Credits -= HospPartCost;
			UpdateControls();
		}

		/// <summary>
		/// Full hospital recovery over half of FullTime rounded up, charging HospFullCost.
		/// </summary>
		private void BuyHospFull()
		{
			if (GameGlobals.Character.PassTime((FullTime + 1) / 2, this))
			{
				GoPrevious();
				return;
			}

			GameGlobals.Character.HealthPhysical = GameGlobals.MAX_HEALTH;
			GameGlobals.Character.Credits -= HospFullCost;
			UpdateControls();
		}

		/// <summary>
		/// Passes one unit of time and, in this method, changes neither health nor credits before
		/// refreshing the strings.
		/// </summary>
		private void Wait()
		{
			if (GameGlobals.Character.PassTime(1, this))
			{
				GoPrevious();
				return;
			}
			UpdateControls();
		}

		string DateString, HealthString, MoneyString, HomePartString, HomeFullString;
		string HospPartString;
		int HospPartCost;
		string HospPartCostString;
		string HospFullString;
		int HospFullCost;
		string HospFullCostString;

		int BaseTime;
		int FullTime;
		/// <summary>
		/// Rebuilds every display string and the Enabled flags from the character's current state;
		/// runs in the constructor and at the end of each Update.
		/// </summary>
		private void UpdateControls()
		{
			DateString = String.Format("Date:    {0} {1}, {2}", GameGlobals.MonthNames[GameGlobals.Character.Month], GameGlobals.Character.DayofMonth + 1, GameGlobals.Character.Year);
			HealthString = String.Format("Health: {0}%", GameGlobals.Character.HealthPhysical * GameGlobals.HEALTH_INCREMENT);
			MoneyString = String.Format("Money: {0} Credits", GameGlobals.Character.Credits);

			// Example: with four health points missing, BaseDays = 4 and FullDays = 4 * 6 / 3 = 8,
			// so the hospital costs are 400 and 800 credits and the hospital stays take 2 and 4
			// days. With none missing, every count and cost is 0.
			int BaseDays = GameGlobals.MAX_HEALTH - GameGlobals.Character.HealthPhysical;
			int FullDays = (BaseDays * (BaseDays+2)) / 3;
			HospPartCost = 100 * BaseDays;
			HospFullCost = 100 * FullDays;

			HomePartString = String.Format("Days: {0}", BaseDays);
			HomeFullString = String.Format("Days: {0}", FullDays);
			HospPartString = String.Format("Days: {0}", (BaseDays + 1) / 2);
			HospPartCostString = String.Format("Cost: {0} cr", HospPartCost);
			HospFullString = String.Format("Days: {0}", (FullDays + 1) / 2);
			HospFullCostString = String.Format("Cost: {0} cr", HospFullCost);

			// Only the four recovery buttons are reset here; they stay disabled at full health,
			// and the hospital ones also stay disabled while credits are below their cost.
			for (int i = 0; i < 4; i++)
				Enabled[i] = false;

			if (BaseDays > 0)
			{
				Enabled[0] = true;
				Enabled[1] = true;
				if (GameGlobals.Character.Credits >= HospPartCost)
					Enabled[2] = true;
				if (GameGlobals.Character.Credits >= HospFullCost)
					Enabled[3] = true;
			}
			Enabled[4] = true;

			// Stored for the Buy actions, which run in the next Update before this method is
			// called again.
			BaseTime = BaseDays;
			FullTime = FullDays;
		}


		public void SetColors(Color BackColor, Color ForeColor)
		{
			Back = BackColor;
			Fore = ForeColor;
		}

		/// <summary>
		/// Draws the frame, the stats text, the labelled face buttons and the five action buttons
		/// inside one Begin/End pair.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			ScreenManager.spriteBatch.Begin();
			ScreenManager.spriteBatch.Draw(UL, ULPos, Back);
			ScreenManager.spriteBatch.Draw(UR, URPos, Back);
			ScreenManager.spriteBatch.Draw(LL, LLPos, Back);
			ScreenManager.spriteBatch.Draw(LR, LRPos, Back);
			ScreenManager.spriteBatch.Draw(TS, UpperRect, Back);
			ScreenManager.spriteBatch.Draw(RS, RightRect, Back);
			ScreenManager.spriteBatch.Draw(BS, LowerRect, Back);
			ScreenManager.spriteBatch.Draw(LS, LeftRect, Back);
			ScreenManager.spriteBatch.Draw(MID, MidRect, Back);

			// Text lines step down by LineHeight from the pane's top-left corner, and the
			// per-option lines are indented 10 pixels; these offsets must stay in step with
			// ButtonPos.
			Vector2 LineLoc = new Vector2(MidRect.X, MidRect.Y);
			ScreenManager.spriteBatch.DrawString(Font, DateString, LineLoc, Fore);
			LineLoc.Y += LineHeight;
			ScreenManager.spriteBatch.DrawString(Font, HealthString, LineLoc, Fore);
			LineLoc.Y += LineHeight;
			ScreenManager.spriteBatch.DrawString(Font, MoneyString, LineLoc, Fore);
			LineLoc.Y += LineHeight * 2;
			ScreenManager.spriteBatch.DrawString(Font, "Home:", LineLoc, Fore);
			LineLoc.Y += LineHeight;
			LineLoc.X += 10;
			ScreenManager.spriteBatch.DrawString(Font, HomePartString, LineLoc, Fore);
			LineLoc.Y += LineHeight * 2;
			ScreenManager.spriteBatch.DrawString(Font, HomeFullString, LineLoc, Fore);
			LineLoc.Y += LineHeight * 2;
			LineLoc.X -= 10;
			ScreenManager.spriteBatch.DrawString(Font, "Hospital:", LineLoc, Fore);
			LineLoc.Y += LineHeight;
			LineLoc.X += 10;
			ScreenManager.spriteBatch.DrawString(Font, HospPartString, LineLoc, Fore);
			LineLoc.Y += LineHeight;
			ScreenManager.spriteBatch.DrawString(Font, HospPartCostString, LineLoc, Fore);
			LineLoc.Y += 2*LineHeight;
			ScreenManager.spriteBatch.DrawString(Font, HospFullString, LineLoc, Fore);
			LineLoc.Y += LineHeight;
			ScreenManager.spriteBatch.DrawString(Font, HospFullCostString, LineLoc, Fore);

			if (AButtonText != null)
			{
				ScreenManager.spriteBatch.Draw(AButton, AButtonPos, Color.White);
				ScreenManager.spriteBatch.DrawString(Font, AButtonText, AButtonTextPos, Fore);
			}
			if (BButtonText != null)
			{
				ScreenManager.spriteBatch.Draw(BButton, BButtonPos, Color.White);
				ScreenManager.spriteBatch.DrawString(Font, BButtonText, BButtonTextPos, Fore);
			}
			if (XButtonText != null)
			{
				ScreenManager.spriteBatch.Draw(XButton, XButtonPos, Color.White);
				ScreenManager.spriteBatch.DrawString(Font, XButtonText, XButtonTextPos, Fore);
			}
			if (YButtonText != null)
			{
				ScreenManager.spriteBatch.Draw(YButton, YButtonPos, Color.White);
				ScreenManager.spriteBatch.DrawString(Font, YButtonText, YButtonTextPos, Fore);
			}

			// RestDlgButtons frames 0 to 4 show enabled buttons and frames 6 to 10 disabled ones;
			// frame 5 is then drawn over the selected button.
			for (int i = 0; i < 5; i++)
			{
				if (Enabled[i])
					GameGlobals.RestDlgButtons.DrawImage(ScreenManager.spriteBatch, i, ButtonPos[i]);
				else
					GameGlobals.RestDlgButtons.DrawImage(ScreenManager.spriteBatch, i+6, ButtonPos[i]);
			}

			GameGlobals.RestDlgButtons.DrawImage(ScreenManager.spriteBatch, 5, ButtonPos[SelectedButton]);

			ScreenManager.spriteBatch.End();
		}

		/// <summary>
		/// Input handling runs only while the dialog is active, but the stick timer keeps counting
		/// either way.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			LastMoveButton += gameTime.ElapsedGameTime.Milliseconds;
			bool Remove = false;
			Callback call = null;

			base.Update(gameTime);
			if (!IsActive)
				return;

			InputManager inputManager = ScreenManager.inputManager;
			// Pushing the right stick up past 0.2 moves the selection up, wrapping from 0 to 4;
			// pushing it down past -0.2 moves it down, wrapping from 4 to 0.
			if (LastMoveButton > 300 && inputManager.GPThumbs().Right.Y > 0.2f)
			{
				SelectedButton--;
				if (SelectedButton < 0)
					SelectedButton += 5;
				LastMoveButton = 0;
			}
			else if (LastMoveButton > 300 && inputManager.GPThumbs().Right.Y < -0.2f)
			{
				SelectedButton = (SelectedButton + 1) % 5;
				LastMoveButton = 0;
			}

			// D-pad moves are not limited by LastMoveButton and can follow a stick move in the
			// same frame.
			if (inputManager.GPUp())
			{
				SelectedButton--;
				if (SelectedButton < 0)
					SelectedButton += 5;
			}
			else if (inputManager.GPDown())
			{
				SelectedButton++;
				SelectedButton %= 5;
			}

			// A runs the selected action only if it is enabled; the other labelled face buttons
			// close the dialog.
			if (AButtonText != null && inputManager.GPPressed(Buttons.A) && SelectedButton != -1 && Enabled[SelectedButton])
				Actions[SelectedButton]();
			else if (BButtonText != null && inputManager.GPPressed(Buttons.B))
			{
				Remove = true;
				call = BPressed;
			}
			else if (XButtonText != null && inputManager.GPPressed(Buttons.X))
			{
				Remove = true;
				call = XPressed;
			}
			else if (YButtonText != null && inputManager.GPPressed(Buttons.Y))
			{
				Remove = true;
				call = YPressed;
			}

			// GoPrevious runs before the callback, so the callback fires after the dialog has been
			// left.
			if (Remove)
			{
				GoPrevious();
				if (call != null)
					call();
			}

			// Refreshes the costs and flags every frame, including after an action or after
			// closing.
			UpdateControls();
		}

		/// <summary>
		/// Makes this dialog the active screen and deactivates the parent; the constructor calls
		/// it, so creating the dialog shows it.
		/// </summary>
		public void Display()
		{
			myParent.IsActive = false;
			IsActive = true;
			DrawScreen = true;
			ScreenManager.AddScreen(this);
		}

		public delegate void Callback();

		/// <summary>
		/// Sets the four face-button labels and callbacks, and labels left null hide those buttons.
		/// At least one label is required, otherwise an ArgumentException is thrown.
		/// </summary>
		public void AddButtons(String AText = null, Callback ACall = null, String BText = null, Callback BCall = null, String XText = null, Callback XCall = null, String YText = null, Callback YCall = null)
		{
			if (AText == null && BText == null && XText == null && YText == null)
				throw new ArgumentException("All of the strings cannot be null");

			AButtonText = AText;
			BButtonText = BText;
			XButtonText = XText;
			YButtonText = YText;
			APressed = ACall;
			BPressed = BCall;
			XPressed = XCall;
			YPressed = YCall;
		}
	}
}
