/*
 * Shows a modal character sheet over a parent screen and lets the player spend skill points or
 * credits from it. The constructor loads a framed panel, lays out four gamepad button prompts
 * along its bottom edge, works out which actions are offered, then deactivates the parent and
 * registers itself with ScreenManager. Each frame, Update moves a selection cursor over six skills
 * arranged as two columns of three and refreshes the A and X flags through UpdateVisible before
 * acting on button presses. Draw reads the shared GameGlobals.Character state, so any change made
 * in Update shows on the next frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MIM = Microsoft.Xna.Framework.Input.Mouse;
using IM = Managers.InputManager;
using Microsoft.Xna.Framework.GamerServices;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Media;
using Managers;

namespace CyberDeck
{
    class ClassCharacterDialog : Screen
    {
        public delegate void Callback();

        /// <summary>
        /// Corner, side and fill pieces of a frame drawn around MidRect; the corner and side
        /// textures sit in a 5 pixel band outside the panel.
        /// </summary>
        Texture2D UL;
        Texture2D UR;
        Texture2D LL;
        Texture2D LR;
        Texture2D LS;
        Texture2D TS;
        Texture2D RS;
        Texture2D BS;
        Texture2D MID;

        Texture2D AButton, BButton, XButton, YButton;

        Vector2 ULPos, URPos, LLPos, LRPos;
        Vector2 AButtonPos, BButtonPos, XButtonPos, YButtonPos;
        Vector2 AButtonTextPos, BButtonTextPos, XButtonTextPos, YButtonTextPos;

        Rectangle UpperRect;
        Rectangle LowerRect;
        Rectangle LeftRect;
        Rectangle RightRect;
        Rectangle MidRect;

        SpriteFont Font;

        /// <summary>
        /// Stored view-deck callback, invoked by Update after the dialog has stepped back to its
        /// previous screen.
        /// </summary>
        Callback YPressed;
        string[] SkillNames = { "Attack", "Defense", "Stealth", "Analysis", "Chip Design", "Programming" };

        int LineWidth;
        int LineHeight;

        /// <summary>
        /// Index into SkillNames, 0 to 5; entries 0 to 2 are drawn in the left column and 3 to 5 in
        /// the right, and the navigation in Update depends on that split.
        /// </summary>
        int SelectedSkill;
        /// <summary>
        /// AVisible and XVisible gate both the button prompts in Draw and the A and X actions in
        /// Update, so an action can only run when its prompt is on screen.
        /// </summary>
        bool AVisible=true, XVisible;

        public ClassCharacterDialog(Screen Parent, Callback ViewDeckCallback)
        {
            // The panel is 600 by 450 at (340, 135); this local is used for the layout maths and
            // then copied into the field.
            Rectangle MidRect = new Rectangle(340, 135, 600, 450);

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



            // Corners are offset by the 5 pixel border, e.g. UL at (335, 130) and LR at (940,
            // 585).
            ULPos = new Vector2(MidRect.X - 5, MidRect.Y - 5);
            URPos = new Vector2(MidRect.X + MidRect.Width, MidRect.Y - 5);
            LLPos = new Vector2(MidRect.X - 5, MidRect.Y + MidRect.Height);
            LRPos = new Vector2(MidRect.X + MidRect.Width, MidRect.Y + MidRect.Height);
            

            this.MidRect = MidRect;
            UpperRect = new Rectangle(MidRect.X, MidRect.Y - 5, MidRect.Width, 5);
            LowerRect = new Rectangle(MidRect.X, MidRect.Y + MidRect.Height, MidRect.Width, 5);
            LeftRect = new Rectangle(MidRect.X - 5, MidRect.Y, 5, MidRect.Height);
            RightRect = new Rectangle(MidRect.X + MidRect.Width, MidRect.Y, 5, MidRect.Height);

            Font = GameGlobals.fnt;
            LineWidth = MidRect.Width;
            // Measuring "Ay" gives a row height that takes in both the tall and the descending
            // letters.
            LineHeight = (int)Font.MeasureString("Ay").Y;

            this.YPressed = ViewDeckCallback;

            // Prompts share one row 32 pixels above the panel bottom (y = 553) and step by a
            // quarter width (150), giving X positions of A 340, X 460, Y 660 and B 790 after the
            // small nudges below.
            Vector2 ButtonPortionPos = new Vector2(MidRect.X, MidRect.Y + MidRect.Height - 32);
            Vector2 Increment = new Vector2(MidRect.Width / 4, 0);

            AButtonPos = ButtonPortionPos;
            AButtonTextPos = AButtonPos + new Vector2(32, 0);
            ButtonPortionPos += Increment;

            XButtonPos = ButtonPortionPos;
            XButtonPos.X -= 30;
            XButtonTextPos = XButtonPos + new Vector2(32, 0);
            ButtonPortionPos += Increment;

            YButtonPos = ButtonPortionPos;
            YButtonPos.X += 20;
            YButtonTextPos = YButtonPos + new Vector2(32, 0);
            ButtonPortionPos += Increment;

            BButtonPos = ButtonPortionPos;
            BButtonTextPos = BButtonPos + new Vector2(32, 0);

            // SelectedSkill starts at 0, so this is the Attack case of UpdateVisible. Raising a
            // skill costs its current level in points.
            if (!GameGlobals.Character.OnRun & GameGlobals.Character.SkillPoints >= GameGlobals.Character.Attack)
            {
                AVisible = true;
            }
            else
            {
                AVisible = false;
            }


            // The Lifestyle < MAX_LIFESTYLE check keeps the Lifestyle + 1 index inside
            // LifestyleMonthlyCost. An upgrade needs three months of the next level's cost in credits.
            XVisible = (!GameGlobals.Character.OnRun && GameGlobals.Character.Lifestyle < ClassCharacter.MAX_LIFESTYLE && !(GameGlobals.Character.Credits< GameGlobals.LifestyleMonthlyCost[GameGlobals.Character.Lifestyle + 1] * GameGlobals.LIFESTYLE_UPGRADE_FACTOR));

            IsActive = true;
            DrawScreen = true;

            // The parent stops updating while the dialog is open and is kept as PreviousScreen so
            // the dialog can step back to it.
            Parent.IsActive = false;
            this.PreviousScreen = Parent;
            ScreenManager.AddScreen(this);
        }
        /// <summary>
        /// Recomputes the action flags from the current character and selection; it is called every
        /// frame and again after each purchase.
        /// </summary>
        void UpdateVisible()
        {
            //Skill Points
            if (!GameGlobals.Character.OnRun)
            {
                switch (SelectedSkill)
                {
                    case 0:
                        AVisible = GameGlobals.Character.SkillPoints >= GameGlobals.Character.Attack;
                        break;
                    case 1:
                        AVisible = GameGlobals.Character.SkillPoints >= GameGlobals.Character.Defense;
                        break;
                    case 2:
                        AVisible = GameGlobals.Character.SkillPoints >= GameGlobals.Character.Stealth;
                        break;
                    case 3:
                        AVisible = GameGlobals.Character.SkillPoints >= GameGlobals.Character.Analysis;
                        break;
                    case 4:
                        AVisible = GameGlobals.Character.SkillPoints >= GameGlobals.Character.ChipDesign;
                        break;
                    case 5:
                        AVisible = GameGlobals.Character.SkillPoints >= GameGlobals.Character.Programming;
                        break;
                }
            }

            //Lifestyle
            XVisible = !GameGlobals.Character.OnRun && GameGlobals.Character.Lifestyle<ClassCharacter.MAX_LIFESTYLE && !(GameGlobals.Character.Credits < GameGlobals.LifestyleMonthlyCost[GameGlobals.Character.Lifestyle + 1] * GameGlobals.LIFESTYLE_UPGRADE_FACTOR);


            
        }

        public override void Draw(GameTime gameTime)
        {
            Color tColor = Color.LightGray;

            SpriteBatch sb = ScreenManager.spriteBatch;
            sb.Begin();

            sb.Draw(UL, ULPos, tColor);
            sb.Draw(UR, URPos, tColor);
            sb.Draw(LL, LLPos, tColor);
            sb.Draw(LR, LRPos, tColor);

            sb.Draw(TS, UpperRect, tColor);
            sb.Draw(RS, RightRect, tColor);
            sb.Draw(BS, LowerRect, tColor);
            sb.Draw(LS, LeftRect, tColor);

            sb.Draw(MID, MidRect, tColor);

            tColor = Color.Black;

            if (AVisible)
            {
                sb.Draw(AButton, AButtonPos, Color.White);
                sb.DrawString(Font, "Add Points", AButtonTextPos, tColor);
            }
            if (XVisible)
            {
                sb.Draw(XButton, XButtonPos, Color.White);
                sb.DrawString(Font, "Upgrade Lifestyle", XButtonTextPos, tColor);
            }

            sb.Draw(BButton, BButtonPos, Color.White);
            sb.DrawString(Font, "Close", BButtonTextPos, tColor);

            sb.Draw(YButton, YButtonPos, Color.White);
            sb.DrawString(Font, "View Deck", YButtonTextPos, tColor);

            // The layout has two columns. LeftX is the left margin and MidX is the start of the
            // right-hand column.
            int MidX = MidRect.X + MidRect.Width / 2;
            int LeftX = MidRect.Left + 5;

            Vector2 DrawPos = new Vector2(MidX, MidRect.Y);
            
            // Shifting left by half the text width centres the name on MidX.
            DrawPos.X -= (int)(Font.MeasureString(GameGlobals.Character.Name).X / 2);

            sb.DrawString(Font, GameGlobals.Character.Name, DrawPos, tColor);

            DrawPos.Y += 50;
            DrawPos.X = LeftX;
            sb.DrawString(Font, String.Format("Credits: {0}", GameGlobals.Character.Credits), DrawPos, tColor);
            DrawPos.X = MidX;
            // "(Max)" appears when RepLevel equals (Lifestyle + 1) * 4, e.g. level 8 at Lifestyle
            // 1.
            sb.DrawString(Font, String.Format("Reputation: {0}{1}", GameGlobals.RepLevelString[GameGlobals.Character.RepLevel], (GameGlobals.Character.RepLevel == (GameGlobals.Character.Lifestyle+1)*4 ? " (Max)" : "")), DrawPos, tColor);

            DrawPos.X = LeftX;
            DrawPos.Y += LineHeight;
            // DayofMonth is stored zero-based, so 1 is added for display.
            sb.DrawString(Font, String.Format("Date: {0} {1}, {2}", GameGlobals.MonthNames[GameGlobals.Character.Month], GameGlobals.Character.DayofMonth + 1, GameGlobals.Character.Year), DrawPos, tColor);
            DrawPos.X = MidX;
            sb.DrawString(Font, String.Format("Lifestyle: {0}", GameGlobals.Character.GetLifestyleString()), DrawPos, tColor);

            DrawPos.X = LeftX;
            DrawPos.Y += LineHeight;
            // Days left is GetDays for the current month and year minus the zero-based day, e.g.
            // 30 - 9 = 21.
            sb.DrawString(Font, String.Format("Rent due in {0} days.", GameGlobals.GetDays(GameGlobals.Character.Month, GameGlobals.Character.Year) - GameGlobals.Character.DayofMonth), DrawPos, tColor);
            DrawPos.X = MidX;
            sb.DrawString(Font, String.Format("Monthly Cost: {0}", GameGlobals.LifestyleMonthlyCost[GameGlobals.Character.Lifestyle]), DrawPos, tColor);
            DrawPos.Y += LineHeight;
            // At MAX_LIFESTYLE there is no Lifestyle + 1 entry to price, so a notice is drawn in
            // its place.
            if (GameGlobals.Character.Lifestyle != ClassCharacter.MAX_LIFESTYLE)
            {
                sb.DrawString(Font, String.Format("Upgrade Cost: {0}", GameGlobals.LifestyleMonthlyCost[GameGlobals.Character.Lifestyle + 1] * GameGlobals.LIFESTYLE_UPGRADE_FACTOR), DrawPos, tColor);
            }
            else
            {
                sb.DrawString(Font, "Maximum Lifestyle", DrawPos,Color.Red);
            }



            DrawPos.X = LeftX;
            DrawPos.Y += LineHeight * 2;


            // Row holds the Y of the first skill line so the right column can restart at the same
            // height.
            int i = 0;
            int Row = (int)DrawPos.Y;

            Color SelectedColor = Color.Yellow;

            // The skill at SelectedSkill is drawn in yellow; all others use the text colour.
            sb.DrawString(Font, String.Format("{0}: {1}", SkillNames[i], GameGlobals.Character.Attack), DrawPos, (i == SelectedSkill ? SelectedColor : tColor));
            DrawPos.Y += LineHeight;
            i++;
            sb.DrawString(Font, String.Format("{0}: {1}", SkillNames[i], GameGlobals.Character.Defense), DrawPos, (i == SelectedSkill ? SelectedColor : tColor));
            DrawPos.Y += LineHeight;
            i++;
            sb.DrawString(Font, String.Format("{0}: {1}", SkillNames[i], GameGlobals.Character.Stealth), DrawPos, (i == SelectedSkill ? SelectedColor : tColor));
            // After the third skill the pen returns to Row and moves to MidX for skills 3 to 5.
            DrawPos.Y = Row;
            DrawPos.X = MidX;
            i++;
            sb.DrawString(Font, String.Format("{0}: {1}", SkillNames[i], GameGlobals.Character.Analysis), DrawPos, (i == SelectedSkill ? SelectedColor : tColor));
            DrawPos.Y += LineHeight;
            i++;
            sb.DrawString(Font, String.Format("{0}: {1}", SkillNames[i], GameGlobals.Character.ChipDesign), DrawPos, (i == SelectedSkill ? SelectedColor : tColor));
            DrawPos.Y += LineHeight;
            i++;
            sb.DrawString(Font, String.Format("{0}: {1}", SkillNames[i], GameGlobals.Character.Programming), DrawPos, (i == SelectedSkill ? SelectedColor : tColor));

            // Both columns end at the same Y, so the line below the skills clears either of them.
            DrawPos.Y += LineHeight * 2;
            DrawPos.X = LeftX;
            // The physical health value is multiplied by HEALTH_INCREMENT for display.
            sb.DrawString(Font, String.Format("Health: {0}",GameGlobals.Character.HealthPhysical*GameGlobals.HEALTH_INCREMENT), DrawPos, tColor);
            DrawPos.X = MidX;
            sb.DrawString(Font, String.Format("Skill Points: {0}", GameGlobals.Character.SkillPoints), DrawPos, tColor);

            sb.End();

        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            InputManager im = ScreenManager.inputManager;

            // Up and down wrap inside the current column: down takes 2 to 0 and 5 to 3.
            if (im.GPDown())
            {
                SelectedSkill++;
                if (SelectedSkill == 3) SelectedSkill = 0;
                if (SelectedSkill == 6) SelectedSkill = 3;
            }
            else if (im.GPUp())
            {
                // Going up from 0 gives -1 and wraps to 2, and going up from 3 gives 2 and wraps
                // to 5, so the cursor never leaves its column.
                SelectedSkill--;
                if (SelectedSkill == 2) SelectedSkill = 5;
                if (SelectedSkill == -1) SelectedSkill = 2;
            }
            else if (im.GPRight())
            {
                // Right and left both jump three places with wrap-around, which switches to the
                // same row of the other column, e.g. 1 to 4 and 4 to 1.
                SelectedSkill += 3;
                SelectedSkill %= 6;
            }
            else if (im.GPLeft())
            {
                SelectedSkill -= 3;
                if (SelectedSkill < 0) SelectedSkill += 6;
            }

            // Refreshing here, after navigation and before the buttons are read, makes the A and X
            // gates match the skill that is now selected.
            UpdateVisible();

            if (im.GPPressed(Buttons.Y))
            {
                // The dialog steps back before the callback runs, so any screen the callback opens
                // follows the return to the parent.
                base.GoPrevious();
                YPressed.Invoke();
                return;
            }
            else if (im.GPPressed(Buttons.B))
            {
                base.GoPrevious();
                return;
            }
            else if (im.GPPressed(Buttons.A))
            {
                // This return also skips the X handling below for this frame.
                if (!AVisible) return;
                switch (SelectedSkill)
                {
                    case 0:
                        // Points are paid at the current level before it rises, e.g. Attack 3 with
                        // 5 points leaves 2 points and Attack 4.
                        GameGlobals.Character.SkillPoints -= GameGlobals.Character.Attack;
                        GameGlobals.Character.Attack++;
                        break;
                    case 1:
                        GameGlobals.Character.SkillPoints -= GameGlobals.Character.Defense;
                        GameGlobals.Character.Defense++;
                        break;
                    case 2:
                        GameGlobals.Character.SkillPoints -= GameGlobals.Character.Stealth;
                        GameGlobals.Character.Stealth++;
                        break;
                    case 3:
                        GameGlobals.Character.SkillPoints -= GameGlobals.Character.Analysis;
                        GameGlobals.Character.Analysis++;
                        break;
                    case 4:
                        GameGlobals.Character.SkillPoints -= GameGlobals.Character.ChipDesign;
                        GameGlobals.Character.ChipDesign++;
                        break;
                    case 5:
                        GameGlobals.Character.SkillPoints -= GameGlobals.Character.Programming;
                        GameGlobals.Character.Programming++;
                        break;
                }
                UpdateVisible();
            }
            // X is checked separately from the A/B/Y chain, so A and X pressed together can both
            // take effect in one frame.
            if (im.GPPressed(Buttons.X))
            {
                if (!XVisible) return;
                // Lifestyle is raised first, so the next line charges the new level's cost times
                // the factor. That is the same amount XVisible checked against Lifestyle + 1.
                GameGlobals.Character.Lifestyle++;
                
                GameGlobals.Character.Credits -= GameGlobals.LifestyleMonthlyCost[GameGlobals.Character.Lifestyle]*GameGlobals.LIFESTYLE_UPGRADE_FACTOR;
                UpdateVisible();
            }
        }
    }
}
