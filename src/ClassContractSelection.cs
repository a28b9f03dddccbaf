using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Managers;

namespace CyberDeck
{
    /// <summary>
    /// A modal list screen: CreateColumns must run before AddRow and Display, and Display throws if
    /// no columns exist. Rows are stored column by column, so every list in ColData and
    /// ReturnIndices always has the same count.
    /// </summary>
    class ClassContractSelection : Screen
    {
        public enum Alignment
        {
            Left = 0,
            Center = 1,
            Right = 2,
        }

        public delegate void Callback(int Index);

        //Lists and Arrays for display
        List<string> Prompt = new List<string>();
        /// <summary>
        /// One list per column; row r is ColData[c][r] for every column c, and ReturnIndices[r] is
        /// what the button callbacks receive for that row.
        /// </summary>
        List<List<string>> ColData = new List<List<string>>();
        List<int> ReturnIndices = new List<int>();

        string[] HeaderStrings;

        /// <summary>
        /// Holds column widths for a moment in CreateColumns, then the left x of each centered
        /// header string.
        /// </summary>
        int[] HeaderX;
        /// <summary>
        /// Anchor x per column: left edge, center, or right edge depending on ColAlign.
        /// </summary>
        int[] ColumnX;

        Alignment[] ColAlign;

        //Textures
        Texture2D UL, UR, LL, LR, LS, TS, RS, BS, MID;
        Texture2D AButton, BButton, XButton, YButton;

        //Textures' Positions  (all of them)
        Vector2 ULPos, URPos, LLPos, LRPos;
        Vector2 AButtonPos, BButtonPos, XButtonPos, YButtonPos;
        Vector2 AButtonTextPos, BButtonTextPos, XButtonTextPos, YButtonTextPos;
        Vector2 TitlePos;

        //Other string variables
        string AButtonText, BButtonText, XButtonText, YButtonText;

        //Color variables (surprise!)
        Color Selection;
        Color ListBack, Back, Fore;

        //Font variable
        SpriteFont Font;

        //Rectangles for various positions
        Rectangle UpperRect, LowerRect, LeftRect, RightRect, MidRect, InnerRect;

        //The delegates for  the buttons
        Callback APressed, BPressed, XPressed, YPressed;

        //These are the positions for the inner selection panel
        Vector2 ULPosInner, URPosInner, LLPosInner, LRPosInner;
        Rectangle UpperRectInner, LowerRectInner, LeftRectInner, RightRectInner;

        //The select boxes, etc.
        int SelectWidth;
        /// <summary>
        /// Width that AddSplitMessage wraps against; Update narrows it for the description and then
        /// restores it.
        /// </summary>
        int LineWidth;
        //The currently selected index in the combined structure
        int SelectedIndex = -1;
        //The spacing of the lines
        int LineHeight;
        //Number displayed in the scroll pane (based on inner rectangle size)
        int NumDisplayed;

        //The screen this one came from
        Screen myParent;


        /// <summary>
        /// Constructor for the ClassContractSelection box.
        /// </summary>
        /// <param name="Pos">A rectangle of size and position.</param>
        /// <param name="Parent">The ParentScreen</param>
        public ClassContractSelection(Rectangle Pos, Screen Parent)
        {
            // Kept so Display can deactivate the parent while this screen is on top.
            myParent = Parent;

            //First up!  Let's grab all the pictures we'll need.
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

            //Next, let's find some positions based on the size of the rectangle passed
            ULPos = new Vector2(Pos.X - 5, Pos.Y - 5);
            URPos = new Vector2(Pos.X + Pos.Width, Pos.Y - 5);
            LLPos = new Vector2(Pos.X - 5, Pos.Y + Pos.Height);
            LRPos = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height);
            MidRect = Pos;

            //Now for the straight lines (so we can draw them back-to-back instead of doing the measuring all the time
            UpperRect = new Rectangle(Pos.X, Pos.Y - 5, Pos.Width, 5);
            LowerRect = new Rectangle(Pos.X, Pos.Y + Pos.Height, Pos.Width, 5);
            LeftRect = new Rectangle(Pos.X - 5, Pos.Y, 5, Pos.Height);
            RightRect = new Rectangle(Pos.X + Pos.Width, Pos.Y, 5, Pos.Height);

            //Now let's do the fonts and string measures.  To the GameGlobals class!
            Font = GameGlobals.fnt;
            LineWidth = Pos.Width;
            // "Ay" covers both a capital and a descender, which gives a full line height for every
            // row.
            LineHeight = (int)Font.MeasureString("Ay").Y;

            //Now, find that title's position. (Centered horizontally).
            TitlePos = new Vector2((int)(Pos.X + Pos.Width / 2 - Font.MeasureString("Available Contracts").X / 2), Pos.Y);

            int SelectTop = LineHeight + Pos.Y;
            // Leaves room below the list for the button row and nine text lines of contract
            // details.
            int SelectBottom = MidRect.Bottom - AButton.Height - 9 * LineHeight;
            //The list -- very mathematical, hold on...
            SelectTop += UL.Height;

            SelectBottom -= LL.Height;

            //Bah.  Woot.
            Pos = new Rectangle(Pos.X + UL.Width, SelectTop, Pos.Width - (2 * UL.Width), SelectBottom - SelectTop);
            SelectWidth = Pos.Width;


            //Next rectangle for the inner box.
            ULPosInner = new Vector2(Pos.X - 5, Pos.Y - 5);
            URPosInner = new Vector2(Pos.X + Pos.Width, Pos.Y - 5);
            LLPosInner = new Vector2(Pos.X - 5, Pos.Y + Pos.Height);
            LRPosInner = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height);
            InnerRect = Pos;

            //Now for the straight lines (so we can draw them back-to-back instead of doing the measuring all the time
            UpperRectInner = new Rectangle(Pos.X, Pos.Y - 5, Pos.Width, 5);
            LowerRectInner = new Rectangle(Pos.X, Pos.Y + Pos.Height, Pos.Width, 5);
            LeftRectInner = new Rectangle(Pos.X - 5, Pos.Y, 5, Pos.Height);
            RightRectInner = new Rectangle(Pos.X + Pos.Width, Pos.Y, 5, Pos.Height);

            // One line is taken by the column headers, so a 200 high list with 20 high lines shows
            // 200 / 20 - 1 = 9 rows below them, rows 0 through NumDisplayed = 8.
            NumDisplayed = (InnerRect.Height / LineHeight) - 2;

            //Buttons time, ye filthy animal!  First the textures...
            Vector2 ButtonOffset = new Vector2(MidRect.Width / 4, 0);
            AButtonPos = new Vector2(MidRect.X, MidRect.Bottom - AButton.Height);
            XButtonPos = AButtonPos + ButtonOffset;
            YButtonPos = XButtonPos + ButtonOffset;
            BButtonPos = YButtonPos + ButtonOffset;

            //And the text positions!
            ButtonOffset = new Vector2(AButton.Width, 0);
            AButtonTextPos = AButtonPos + ButtonOffset;
            XButtonTextPos = XButtonPos + ButtonOffset;
            YButtonTextPos = YButtonPos + ButtonOffset;
            BButtonTextPos = BButtonPos + ButtonOffset;

            //Finally, the previous screen
            PreviousScreen = Parent;
        }



        /// <summary>
        /// What to do when we are told to display.
        /// This CREATES a new screen.
        /// </summary>
        public void Display()
        {
            // Update and Draw index ColData[0] and HeaderStrings, which exist only after
            // CreateColumns.
            if (ColData.Count == 0)
            {
                throw new InvalidOperationException("Columns must be created before displaying.");
            }

            // The parent stops taking input while this screen is shown; GoPrevious returns to it
            // through PreviousScreen.
            myParent.IsActive = false;
            IsActive = true;
            DrawScreen = true;

            ScreenManager.AddScreen(this);
        }



        /// <summary>
        /// Method for splitting messages up into lines based on the length of a line
        /// </summary>
        /// <param name="Msg"></param>
        void AddSplitMessage(string Msg)
        {
            //Okay, first off:  Is there a newline in this?
            if (Msg.Contains("\n"))
            {
                //Uh-Oh.  Do it all again...recursively!
                string[] Lines = Msg.Split('\n');
                // Each piece is wrapped on its own, so an explicit newline always starts a new
                // line.
                foreach (string Str in Lines)
                {
                    AddSplitMessage(Str);
                }
                return;
            }

            //Set up the string builder and array stuff
            StringBuilder sb = new StringBuilder(50);
            // Splits on single spaces only; repeated spaces give empty words that still take up a
            // space width.
            string[] Words = Msg.Split(' ');

            //We like to know how the line is doing
            int CurrentWidth = (int)(GameGlobals.fnt.MeasureString(Words[0]).X);

            //Iterator first, next word width second
            int i = 0, NextWidth = 0;

            //Space Width
            int SpaceWidth = (int)(GameGlobals.fnt.MeasureString(" ").X);

            //Okay, for each word in the original string...
            while (i < Words.Length)
            {
                //Add it...increment...and get the width to avoid double-recalcing
                sb.Append(Words[i++]);

                //Get the next width unless we are at the end...
                if (i < Words.Length)
                    NextWidth = (int)(GameGlobals.fnt.MeasureString(Words[i]).X);

                //While we can fit the next one...
                while (i < Words.Length && CurrentWidth + SpaceWidth + NextWidth < LineWidth)
                {
                    //Add the space and the word...add the width...and get the next one.
                    sb.Append(" ");
                    // A word wider than LineWidth is still put on a line of its own and never
                    // broken.
                    sb.Append(Words[i++]);
                    CurrentWidth += SpaceWidth + NextWidth;

                    //Get the next width unless we are at the end...
                    if (i < Words.Length)
                        NextWidth = (int)(GameGlobals.fnt.MeasureString(Words[i]).X);
                }

                //Add the string (endline)
                AddString(sb.ToString());
                //Empty the buffer
                sb.Length = 0;
                //Reset the current width
                CurrentWidth = NextWidth;
            }
        }



        /// <summary>
        /// A callback from AddSplitMessage.  Adds one line to the prompt.
        /// </summary>
        /// <param name="ToAdd"></param>
        void AddString(string ToAdd)
        {
            Prompt.Add(ToAdd);
        }



        /// <summary>
        /// Allows for colors of everything to be set.
        /// </summary>
        /// <param name="BackColor">The background  color</param>
        /// <param name="ForeColor">The foreground color</param>
        /// <param name="ListBackColor">The background of the select list</param>
        /// <param name="SelectionColor">The color of a selected item on the list</param>
        public void SetColors(Color BackColor, Color ForeColor,
            Color ListBackColor, Color SelectionColor)
        {
            Back = BackColor;
            Fore = ForeColor;
            Selection = SelectionColor;
            ListBack = ListBackColor;
        }




        /// <summary>
        /// Allows to set up multiple columns at a time.
        /// </summary>
        /// <param name="Headers">Header Strings</param>
        /// <param name="WidthPercentages">Percentages in the form of whole numbers from the field</param>
        /// <param name="Alignments">Alignment for the left, right or justify (center)</param>
        public void CreateColumns(string[] Headers,
            int[] WidthPercentages, Alignment[] Alignments)
        {
            //Gotta check, ya know...
            if (Headers.Length != WidthPercentages.Length
                || Headers.Length != Alignments.Length)
            {
                // Each header needs a width and an alignment of its own.
                throw new ArgumentException("The passed arrays are not the same size.");
            }

            //To start off, let's wipe everything already in there
            ColData.Clear();
            ReturnIndices.Clear();
            SelectedIndex = -1;
            HeaderStrings = Headers;
            ColAlign = Alignments;

            //Start up the headers and such
            HeaderX = new int[Headers.Length];
            ColumnX = new int[Headers.Length];
            
            //Iterator...
            int i;
            //First, let's figure out how much space these need...
            for (i = 0; i < Headers.Length; i++)
            {
                //WidthPercentage is in percentage...and SelectWidth is in pixels...lOOK IT A MATH
                HeaderX[i] = (int)((float)WidthPercentages[i] / 100 * SelectWidth);
            }


            //Now, figure out how much space is used by everyone.
            int CurrentX = InnerRect.X;
            int Width;
            for (i = 0; i < Headers.Length; i++)
            {
                //First, the width...because we don't need to do the array lookup TWICE without reason
                Width = HeaderX[i];
                //HeaderX here is a WIDTH...we need to find the MIDDLE of that space and then subtract the
                // size of the string (middle of string, middle of width
                HeaderX[i] = CurrentX + Width / 2;

                //Let's get the column's x right now.
                //First, a switch for Left/Center/Right
                switch (ColAlign[i])
                {
                    case Alignment.Left:
                        ColumnX[i] = CurrentX;
                        break;
                    case Alignment.Center:
                        ColumnX[i] = HeaderX[i];
                        break;
                    // Right alignment anchors on the column's right edge.
                    default:
                        ColumnX[i] = CurrentX + Width;
                        break;
                }

                //Do the center of string thing...
                HeaderX[i] -= (int)Font.MeasureString(Headers[i]).X / 2;
                //Move to next column
                CurrentX += Width;
                //Create the data list
                ColData.Add(new List<string>());
            }
        }



        /// <summary>
        /// Draw to a live screen
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            //Life has a nice spritebatch...
            SpriteBatch sb = ScreenManager.spriteBatch;
            sb.Begin();

            //DRAW ALL THE PICTURES
            sb.Draw(UL, ULPos, Back);
            sb.Draw(UR, URPos, Back);
            sb.Draw(LL, LLPos, Back);
            sb.Draw(LR, LRPos, Back);
            sb.Draw(TS, UpperRect, Back);
            sb.Draw(RS, RightRect, Back);
            sb.Draw(BS, LowerRect, Back);
            sb.Draw(LS, LeftRect, Back);
            sb.Draw(MID, MidRect, Back);

            //Headers...
            sb.DrawString(Font, "Available Contracts", TitlePos, Fore);

            //Inner Stuff (and NO, not the Dr. Pepper)
            sb.Draw(UL, ULPosInner, Back);
            sb.Draw(UR, URPosInner, Back);
            sb.Draw(LL, LLPosInner, Back);
            sb.Draw(LR, LRPosInner, Back);
            sb.Draw(TS, UpperRectInner, Back);
            sb.Draw(RS, RightRectInner, Back);
            sb.Draw(BS, LowerRectInner, Back);
            sb.Draw(LS, LeftRectInner, Back);
            //This one is the different color background...
            sb.Draw(MID, InnerRect, ListBack);

            //Let's do our column headers now
            int StartIndex = 0;
            // Scrolls only as far as keeps the selection on the last visible row, e.g. with 9
            // shown (NumDisplayed 8) and index 12 it starts at 4. NumDisplayed + 1 rows are drawn,
            // 0 through NumDisplayed.
            if (StartIndex + NumDisplayed < SelectedIndex)
            {
                StartIndex += (SelectedIndex - (StartIndex + NumDisplayed));
            }
            int i;
            for (i = 0; i < HeaderStrings.Length; i++)
            {
                sb.DrawString(Font, HeaderStrings[i], new Vector2(HeaderX[i], InnerRect.Y), Fore);
            }
            
            //Indicate the current line is selected, UNLESS it's -1...
            Rectangle Sel = new Rectangle(InnerRect.X, InnerRect.Y + ((SelectedIndex + 1) - StartIndex) * LineHeight, SelectWidth, LineHeight);
            if (SelectedIndex != -1)
            {
                sb.Draw(MID, Sel, Selection);
            }
            List<string> Col;
            for (i = 0; i < ColData.Count; i++)
            {
                //Get the column
                Col = ColData[i];
                
                //The +1's are because the Headers take up the first row...thus, the 12th one
                //is actually in the 11th spot, and we need to start at spot #1 for the indexing.
                for (int j = 0; j <= NumDisplayed; j++)
                {
                    //Alright.  Display now.
                    if ((j + StartIndex) < Col.Count)
                    {
                        //This is the X position of everything before we adjust for alignment instructions
                        int X = ColumnX[i];

                        //Switch this now...
                        switch (ColAlign[i])
                        {
                            //This is just a half-centered one...
                            case Alignment.Center:
                                X -= (int)Font.MeasureString(Col[j + StartIndex]).X / 2;
                                break;

                            //This is a right aligned...
                            case Alignment.Right:
                                X -= (int)Font.MeasureString(Col[j + StartIndex]).X;
                                // Keeps right aligned text a few pixels clear of the column edge.
                                X -= 3;
                                break;

                            //This is left aligned...which is what it is at now.
                            case Alignment.Left:
                                break;
                        }
                        //Draw it.
                        sb.DrawString(Font, Col[j + StartIndex], new Vector2(X, InnerRect.Y + LineHeight * (j + 1)), Fore);
                    }
                }
            }

            //Right.  Now to draw the money, deadline, payoff and info strings.  Theyso big, yo.
            if (SelectedIndex != -1)
            {
                // ReturnIndices maps the list row to an index in the character's contracts, so
                // each return index must be a valid one there.
                ClassContract cc = GameGlobals.Character.Contracts[ReturnIndices[SelectedIndex]];
                Vector2 Pos = new Vector2(MidRect.X, InnerRect.Y + InnerRect.Height + LL.Height);
                sb.DrawString(Font, String.Format("Type: {0}", cc.GetTypeText()), Pos, Fore);
                Pos.Y += LineHeight;

                // Difficulty is shown multiplied by five.
                sb.DrawString(Font, String.Format("Difficulty: {0}", cc.Difficulty * 5), Pos, Fore);
                Pos.Y += LineHeight;

                sb.DrawString(Font, String.Format("Deadline: {0} day(s)", cc.DaysLeft), Pos, Fore);
                Pos.Y += LineHeight;

                sb.DrawString(Font, "Description:", Pos, Fore);
                Pos.Y += LineHeight;
                Pos.X += 10;
                // Prompt is rebuilt every Update from the selected contract's description.
                foreach (string Str in Prompt)
                {
                    sb.DrawString(Font, Str, Pos, Fore);
                    Pos.Y += LineHeight;
                }

                // The second column of details starts at the horizontal middle of the box.
                Pos = new Vector2(MidRect.X, InnerRect.Y + InnerRect.Height + LL.Height);
                Pos.X += (MidRect.Width / 2);
                sb.DrawString(Font, String.Format("Target: {0}", cc.CorporationName), Pos, Fore);
                Pos.Y += LineHeight;

                sb.DrawString(Font, String.Format("Pay: {0} Credits", cc.Pay), Pos, Fore);
            }

            //Next up, the buttons!
            if (AButtonText != null)
            {
                // The button art is drawn untinted; only its label uses Fore.
                sb.Draw(AButton, AButtonPos, Color.White);
                sb.DrawString(Font, AButtonText, AButtonTextPos, Fore);
            }
            if (BButtonText != null)
            {
                sb.Draw(BButton, BButtonPos, Color.White);
                sb.DrawString(Font, BButtonText, BButtonTextPos, Fore);
            }
            if (XButtonText != null)
            {
                sb.Draw(XButton, XButtonPos, Color.White);
                sb.DrawString(Font, XButtonText, XButtonTextPos, Fore);
            }
            if (YButtonText != null)
            {
                sb.Draw(YButton, YButtonPos, Color.White);
                sb.DrawString(Font, YButtonText, YButtonTextPos, Fore);
            }

            sb.End();
        }



        /// <summary>
        /// Update the screen, yes.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            //Set up our little arrangement.
            bool ProcessPress = false;
            Callback Cb = null;
            // Runs before the IsActive check so base behavior still happens while another screen
            // is on top.
            base.Update(gameTime);

            //If we aren't the top screen, go away, pest!
            if (!IsActive)
                return;

            InputManager input = ScreenManager.inputManager;

            //the DPad...we like the DPad.
            //It's a goof platform...but it's also a good multi-directional DPad.  YAY!
            //Note that we must make sure we aren't negative selected.  That'd be bad.
            if (input.GPUp() && SelectedIndex != -1)
            {
                SelectedIndex--;
                if (SelectedIndex < 0)
                {
                    // Moving up from row 0 wraps to the last row.
                    SelectedIndex += ColData[0].Count;
                }
            }
            else if (input.GPDown() && SelectedIndex != -1)
            {
                // Moving down from the last row wraps to row 0.
                SelectedIndex = ++SelectedIndex % ColData[0].Count;
            }


            //Let's now see if any of the buttons were pressed...set the boolean to true if so...
            if (AButtonText != null && input.GPPressed(Buttons.A))
            {
                ProcessPress = true;
                Cb = APressed;
            }
            else if (BButtonText != null && input.GPPressed(Buttons.B))
            {
                ProcessPress = true;
                Cb = BPressed;
            }
            else if (XButtonText != null && input.GPPressed(Buttons.X))
            {
                ProcessPress = true;
                Cb = XPressed;
            }
            else if (YButtonText != null && input.GPPressed(Buttons.Y))
            {
                ProcessPress = true;
                Cb = YPressed;
            }

            //If the booleen's set (i.e. the input was parsed as a good input...)
            if (ProcessPress)
            {
                //GTFO!
                this.GoPrevious();
                //And make sure that the current call has something in it...
                //Yes, it calls with the proper delegate.
                if (Cb != null && SelectedIndex != -1)
                {
                    // The callback gets the caller's return index, not the list row.
                    Cb.Invoke(ReturnIndices[SelectedIndex]);
                }
            }


            //Finally, update the prompts.
            if (SelectedIndex != -1)
            {
                ClassContract cc = GameGlobals.Character.Contracts[ReturnIndices[SelectedIndex]];
                Prompt.Clear();

                //Change the LineWidth
                int OldWidth = LineWidth;
                // The description wraps to the whole box less 20 pixels, wider than the list rows.
                LineWidth = MidRect.Width - 20;

                //Get the strings
                this.AddSplitMessage(cc.GetDescriptiveText());

                //Set back the old value
                LineWidth = OldWidth;
            }
        }




        /// <summary>
        /// Adds an element to the Select box.  Throws if the row doesn't match the number of columns.
        /// </summary>
        /// <param name="RowData">Array of data</param>
        /// <param name="ReturnIndex">The Data parameter to pass back to the callback</param>
        public void AddRow(string[] RowData, int ReturnIndex)
        {
            //Gotta check!
            if (RowData.Length != ColData.Count)
            {
                // Every row must fill each column or the per-column lists would drift out of step.
                throw new InvalidOperationException("The number of items passed is " +
                    "not equal to the number of columns");
            }

            for (int i = 0; i < RowData.Length; i++)
            {
                ColData[i].Add(RowData[i]);
            }

            ReturnIndices.Add(ReturnIndex);

            //Start us up
            if (SelectedIndex == -1)
                SelectedIndex = 0;
        }



        /// <summary>
        /// Adds buttons to the nifty little bottom of the screen (where A, B, X, Y are)
        /// </summary>
        /// <param name="AText">The A button text</param>
        /// <param name="ACall">Callback for A</param>
        /// <param name="BText">The B butt-- oh, you know.</param>
        /// <param name="BCall">Callback for--  AG, SHUT IT DOWN!</param>
        /// <param name="XText">Buttons get blasted. : (</param>
        /// <param name="XCall">Of course we didn't forget this</param>
        /// <param name="YText">And this.  :)</param>
        /// <param name="YCall">And this.  ;D</param>
        public void AddButtons(string AText = null, Callback ACall = null, string BText = null,
            Callback BCall = null, string XText = null, Callback XCall = null,
            string YText = null, Callback YCall = null)
        {
            //We want something, right?  No buttons is just a waste.
            if (AText == null && BText == null && XText == null && YText == null)
            {
                // At least one label is needed; a button with a label but no callback still closes
                // the screen.
                throw new ArgumentException("All of the strings cannot be null");
            }

            //Next, we just set them all.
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
