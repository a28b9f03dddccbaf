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
    /// Modal table dialog shown over a parent screen. Call order matters: CreateColumns before
    /// AddRow and Display, and AddButtons before any press can be handled, since Update only reacts
    /// to buttons whose text is non-null.
    /// </summary>
    class ClassSelectionBox : Screen
    {
        public enum Alignment
        {
            Left,
            Center,
            Right
        };
        public delegate void Callback(int Index);

        //textures for the edges of the messagebox
        Texture2D UL, UR, LL, LR, LS, TS, RS, BS, MID;
        Texture2D AButton, BButton;
        Texture2D XButton, YButton;
        Vector2 ULPos, URPos, LLPos, LRPos;
        Vector2 AButtonPos, BButtonPos;
        Vector2 XButtonPos, YButtonPos;
        Vector2 AButtonTextPos, BButtonTextPos;
        Vector2 XButtonTextPos, YButtonTextPos;
        string AButtonText, BButtonText;
        string XButtonText, YButtonText;
        Rectangle UpperRect, LowerRect;
        Rectangle LeftRect, RightRect;
        Rectangle MidRect;
        Rectangle InnerRect;
        Vector2 ULPosInner, URPosInner, LLPosInner, LRPosInner;
        Rectangle UpperRectInner, LowerRectInner;
        Rectangle LeftRectInner, RightRectInner;

        string[] HeaderStrings;
        int[] HeaderX;
        int[] ColumnX;
        Alignment[] ColAlign;

        Color Selection;    //Color to indicate a selected row
        Color ListBack;     //Color for the background and edges of the list box
        Color Back;         //Color for the background and edges of the border box
        Color Fore;         //Color to draw the text in
        SpriteFont Font;    //The font to use
        Callback APressed, BPressed;    //Callback functions, called when A or B is pressed to close the box.
        Callback XPressed, YPressed;

        /// <summary>
        /// Stays -1 until the first AddRow and is reset to -1 only by CreateColumns, so -1 means
        /// the table has no rows.
        /// </summary>
        int SelectedIndex = -1;  //index of the currently selected row 
        int SelectWidth;    //width in pixels for the list selection area
        int LineWidth;      //width at which to start a new line
        int LineHeight;     //height in pixels of a single line in the message body

        //If the length of headerstrings is ten and the font height is 15 pixels, and the innerrect height is 120, this value is 6.
        //This is how many items should be displayed at once for the list so that it will all fit.
        //Max index shown will be SelectedIndex + NumDisplayed
        int NumDisplayed;

        List<string> Prompt = new List<string>();  //prompt is what will be displayed in the top part
        List<List<string>> ColData = new List<List<string>>(); //data for all of the cells in the table.
        List<int> ReturnIndices = new List<int>();  //Indices that the selected items represent

        Screen myParent;

        /// <summary>
        /// Pos is the outer box; the 5-pixel frame pieces are drawn outside it. The prompt is
        /// wrapped here, so the inner table height depends on Msg and must be settled before
        /// CreateColumns reads SelectWidth and InnerRect.
        /// </summary>
        public ClassSelectionBox(Rectangle Pos, string Msg, Screen Parent)
        {
            myParent = Parent;
            //load the textures for the corners, edges, background and buttons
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

            //create positions for the edges and corners
            ULPos = new Vector2(Pos.X - 5, Pos.Y - 5);
            URPos = new Vector2(Pos.X + Pos.Width, Pos.Y - 5);
            LLPos = new Vector2(Pos.X - 5, Pos.Y + Pos.Height);
            LRPos = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height);

            MidRect = Pos;

            UpperRect = new Rectangle(Pos.X, Pos.Y - 5, Pos.Width, 5);
            LowerRect = new Rectangle(Pos.X, Pos.Y + Pos.Height, Pos.Width, 5);
            LeftRect = new Rectangle(Pos.X - 5, Pos.Y, 5, Pos.Height);
            RightRect = new Rectangle(Pos.X + Pos.Width, Pos.Y, 5, Pos.Height);

            Font = GameGlobals.fnt;

            LineWidth = Pos.Width;
            // "Ay" covers an ascender and a descender, so the measured height fits any line of
            // text.
            LineHeight = (int)Font.MeasureString("Ay").Y;

            if (Msg != null)
            {
                AddSplitMessage(Msg);
            }

            //Next I have to recalculate the midrect to the inner rect and the spacer rects
            int top = (Prompt.Count * LineHeight) + Pos.Y;
            int bottom = MidRect.Bottom - AButton.Height;

            top += UL.Height;
            bottom -= LL.Height;

            Pos = new Rectangle(Pos.X + UL.Width, top, Pos.Width - (2 * UL.Width), bottom - top);
            SelectWidth = Pos.Width;

            ULPosInner = new Vector2(Pos.X - 5, Pos.Y - 5);
            URPosInner = new Vector2(Pos.X + Pos.Width, Pos.Y - 5);
            LLPosInner = new Vector2(Pos.X - 5, Pos.Y + Pos.Height);
            LRPosInner = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height);

            InnerRect = Pos;

            UpperRectInner = new Rectangle(Pos.X, Pos.Y - 5, Pos.Width, 5);
            LowerRectInner = new Rectangle(Pos.X, Pos.Y + Pos.Height, Pos.Width, 5);
            LeftRectInner = new Rectangle(Pos.X - 5, Pos.Y, 5, Pos.Height);
            RightRectInner = new Rectangle(Pos.X + Pos.Width, Pos.Y, 5, Pos.Height);

            //index of the last list row that fits below the header line
            NumDisplayed = InnerRect.Height / LineHeight - 2;

            //Now determine the button positions

            Vector2 BtnSpacer = new Vector2(MidRect.Width / 4, 0);

            AButtonPos = new Vector2(MidRect.X, MidRect.Bottom - AButton.Height);
            XButtonPos = AButtonPos + BtnSpacer;
            YButtonPos = XButtonPos + BtnSpacer;
            BButtonPos = YButtonPos + BtnSpacer;

            BtnSpacer = new Vector2(AButton.Width, 0);

            AButtonTextPos = AButtonPos + BtnSpacer;
            XButtonTextPos = XButtonPos + BtnSpacer;
            YButtonTextPos = YButtonPos + BtnSpacer;
            BButtonTextPos = BButtonPos + BtnSpacer;

            PreviousScreen = Parent;
        }

        /// <summary>
        /// Greedy word wrap into Prompt, one call per line of text. A word wider than LineWidth
        /// still gets a line of its own. Consecutive spaces produce empty words, which still cost a
        /// SpaceWidth.
        /// </summary>
        private void AddSplitMessage(string Msg)
        {
            //if the message contains the newline character, split up each part of it before proceding.
            if (Msg.Contains('\n'))
            {
                string[] NewLines = Msg.Split('\n');

                foreach (string ST in NewLines)
                {
                    // Recursing on each piece makes every '\n' force a line break, so an empty
                    // piece adds an empty prompt line.
                    AddSplitMessage(ST);
                }

                return;
            }

            StringBuilder NewLine = new StringBuilder(50);
            string[] words = Msg.Split(' ');
            int CurrentWidth = (int)GameGlobals.fnt.MeasureString(words[0]).X;
            int j = 0, NextWidth = 0;

            int SpaceWidth = (int)GameGlobals.fnt.MeasureString(" ").X;

            //only when there are still words to add, and the Next Word won't make the line too long
            //if the line is empty, add the next word regardless of length
            while (j < words.Length)
            {
                NewLine.Append(words[j++]);
                if (j < words.Length)
                {
                    NextWidth = (int)GameGlobals.fnt.MeasureString(words[j]).X;
                }

                // CurrentWidth is the line's width so far, NextWidth the next word's. The next
                // word fits only if the line plus a space plus that word stays below LineWidth.
                while (j < words.Length && CurrentWidth + SpaceWidth + NextWidth < LineWidth)
                {
                    NewLine.Append(' ');
                    NewLine.Append(words[j++]);

                    CurrentWidth += SpaceWidth + NextWidth;
                    if (j < words.Length)
                    {
                        NextWidth = (int)GameGlobals.fnt.MeasureString(words[j]).X;
                    }
                }

                AddString(NewLine.ToString());
                NewLine.Length = 0;

                // The word that did not fit starts the next line, so its width becomes the
                // starting width.
                CurrentWidth = NextWidth;
            }
        }

        /// <summary>
        /// Adds the string to the lines of the prompt.
        /// </summary>
        private void AddString(string ToAdd)
        {
            Prompt.Add(ToAdd);
        }

        public void SetColors(Color BackColor, Color ForeColor, Color ListBackColor, Color SelectionColor)
        {
            Back = BackColor;
            Fore = ForeColor;
            Selection = SelectionColor;
            ListBack = ListBackColor;
        }

        /// <summary>
        /// Calling this again clears all existing rows, return indices and the selection. Width
        /// percentages are taken from SelectWidth and are not checked to add up to 100.
        /// </summary>
        public void CreateColumns(string[] Headers, int[] WidthPercentages, Alignment[] Alignments)
        {
            //first verify the lengths of all of the arrays are equal.
            if (Headers.Length != WidthPercentages.Length || Headers.Length != Alignments.Length)
            {
                throw new System.ArgumentException("The passed arrays are not the same size.");
            }

            ColData.Clear();
            ReturnIndices.Clear();
            SelectedIndex = -1;

            HeaderStrings = Headers;
            ColAlign = Alignments;

            //next, create the headers x array
            HeaderX = new int[Headers.Length];
            ColumnX = new int[Headers.Length];

            //This block doesn't draw anything, it determins where each column will start and if it will be centered or right aligned
            int i;

            //Calculate the width each column should be
            for (i = 0; i < Headers.Length; i++)
            {
                // This holds the column width in pixels for now and is turned into the header X
                // position in the next loop. For example, 25% of 400 gives 100.
                HeaderX[i] = (int)(((float)WidthPercentages[i] / 100) * SelectWidth);
            }

            int LastX = InnerRect.X;
            int ColWidth;

            for (int x = 0; x < Headers.Length; x++)
            {
                ColWidth = HeaderX[x];

                //this determines the x position to draw the name of the header
                HeaderX[x] = LastX + ColWidth / 2;

                //this determines where to start drawing the data
                //Left = start at column start
                //center = center the data
                //right = start on the right side and work backwards while drawing
                switch (ColAlign[x])
                {
                    case Alignment.Left:
                        ColumnX[x] = LastX;
                        break;
                    case Alignment.Center:
                        ColumnX[x] = HeaderX[x];
                        break;
                    // Right alignment anchors at the column's right edge, and Draw subtracts the
                    // text width from there.
                    default:
                        ColumnX[x] = LastX + ColWidth;
                        break;
                }

                //update the header x to be centered in the column
                HeaderX[x] -= (int)(Font.MeasureString(Headers[x]).X / 2);

                LastX += ColWidth;

                //create the columns list.  each element in the outer list represents a column, such as user id or username
                //each element in the inner contains the individual data for each column.
                ColData.Add(new List<string>());
            }
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch sb = ScreenManager.spriteBatch;

            sb.Begin();

            sb.Draw(UL, ULPos, Back);
            sb.Draw(UR, URPos, Back);
            sb.Draw(LL, LLPos, Back);
            sb.Draw(LR, LRPos, Back);

            sb.Draw(TS, UpperRect, Back);
            sb.Draw(RS, RightRect, Back);
            sb.Draw(BS, LowerRect, Back);
            sb.Draw(LS, LeftRect, Back);

            sb.Draw(MID, MidRect, Back);

            for (int i = 0; i < Prompt.Count; i++)
            {
                sb.DrawString(Font, Prompt[i], new Vector2(MidRect.X, MidRect.Y + (i * LineHeight)), Fore);
            }

            sb.Draw(UL, ULPosInner, Back);
            sb.Draw(UR, URPosInner, Back);
            sb.Draw(LL, LLPosInner, Back);
            sb.Draw(LR, LRPosInner, Back);

            sb.Draw(TS, UpperRectInner, Back);
            sb.Draw(RS, RightRectInner, Back);
            sb.Draw(BS, LowerRectInner, Back);
            sb.Draw(LS, LeftRectInner, Back);

            // The list scrolls only so far as to keep the selected row as the last visible row.
            // For example, with NumDisplayed 7 and SelectedIndex 10, StartIndex is 3.
            int StartIndex = 0;

            //correct for the index being higher than what is displayed
            if (StartIndex + NumDisplayed < SelectedIndex)
            {
                StartIndex += SelectedIndex - (StartIndex + NumDisplayed);
            }

            sb.Draw(MID, InnerRect, ListBack);

            for (int i = 0; i < HeaderStrings.Length; i++)
            {
                sb.DrawString(Font, HeaderStrings[i], new Vector2(HeaderX[i], InnerRect.Y), Fore);
            }

            //Display the currently selected item.
            Rectangle SelectedRect = new Rectangle(InnerRect.X, InnerRect.Y + ((SelectedIndex + 1 - StartIndex) * LineHeight), SelectWidth, LineHeight);

            if (SelectedIndex != -1)
            {
                sb.Draw(MID, SelectedRect, Selection);
            }

            //This part will if there is not enough room to draw all of the data.  If that is the case, all that will
            //be drawn is the portion that is above the selected item.  Draw the selected item, and display the rest
            //of the items until there are no more items to display.
            for (int x = 0; x < ColData.Count; x++)
            {
                //Column x
                List<string> DrawArr = ColData[x];

                //Lines in column X
                for (int i = 0; i <= NumDisplayed; i++)
                {
                    //create the numatdisplayed + 1 so that it will always show the "last" item, even if it is not at
                    //the very bottom of the list. (it is in the middle)
                    if (i + StartIndex < DrawArr.Count)
                    {
                        int DrawX = ColumnX[x];

                        switch (ColAlign[x])
                        {
                            case Alignment.Center:
                                DrawX -= (int)(Font.MeasureString(DrawArr[i + StartIndex]).X / 2);
                                break;
                            case Alignment.Right:
                                DrawX -= (int)Font.MeasureString(DrawArr[i + StartIndex]).X;
                                DrawX -= 3;//add a little buffer
                                break;
                            case Alignment.Left:
                                break;
                        }

                        sb.DrawString(Font, DrawArr[i + StartIndex], new Vector2(DrawX, InnerRect.Y + LineHeight * (i + 1)), Fore);
                    }
                }
            }

            if (AButtonText != null)
            {
                // Button icons are drawn untinted, so they keep their texture colours.
                sb.Draw(AButton, AButtonPos, Color.White);  //Don't change the color, I have already set it to the right color!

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

        public override void Update(GameTime gameTime)
        {
            bool ProcessPress = false;
            Callback CB = null;

            base.Update(gameTime);

            if (!IsActive)
                return;

            InputManager INM = ScreenManager.inputManager;

            // Up and Down are ignored while the table is empty. Both directions wrap through
            // ColData[0].Count, which is the row count, since every column has the same number of
            // rows.
            if (INM.GPUp() && SelectedIndex != -1)
            {
                SelectedIndex--;

                //wrap it around so that the user cannot go past the top of the list
                if (SelectedIndex < 0)
                {
                    SelectedIndex += ColData[0].Count;
                }
            }
            else if (INM.GPDown() && SelectedIndex != -1)
            {
                SelectedIndex++;

                //force the user to wrap around so they cannot access an index over the max size
                SelectedIndex %= ColData[0].Count;
            }

            // Only one button is handled per frame, in the priority order A, B, X, Y.
            if (AButtonText != null && INM.GPPressed(Buttons.A))
            {
                ProcessPress = true;
                CB = APressed;
            }
            else if (BButtonText != null && INM.GPPressed(Buttons.B))
            {
                ProcessPress = true;
                CB = BPressed;
            }
            else if (XButtonText != null && INM.GPPressed(Buttons.X))
            {
                ProcessPress = true;
                CB = XPressed;
            }
            else if (YButtonText != null && INM.GPPressed(Buttons.Y))
            {
                ProcessPress = true;
                CB = YPressed;
            }

            if (ProcessPress)
            {
                // The dialog closes before the callback runs, so a callback that opens a new
                // screen opens it on top of the parent rather than this box. The callback receives
                // the caller's ReturnIndex for the selected row, not the row's position in the
                // table. With no rows it is not called.
                GoPrevious();

                if (CB != null && SelectedIndex != -1)
                {
                    CB(ReturnIndices[SelectedIndex]);
                }
            }
        }

        //displays this selection box on top of its parent screen.
        public void Display()
        {
            // Display needs at least one column, because Draw and Update index the column arrays.
            if (ColData.Count == 0)
            {
                throw new InvalidOperationException("Columns must be created before displaying.");
            }

            // Deactivates the parent so that only this box handles input while it is shown.
            myParent.IsActive = false;
            IsActive = true;

            DrawScreen = true;

            ScreenManager.AddScreen(this);
        }

        /// <summary>
        /// RowData must have one entry per column in column order. ReturnIndex is the value passed
        /// to the button callback when this row is selected.
        /// </summary>
        public void AddRow(string[] RowData, int ReturnIndex)
        {
            if (RowData.Length != ColData.Count)
            {
                throw new InvalidOperationException("The number of items passed " +
                    "is not equal to the number of columns");
            }

            for (int x = 0; x < RowData.Length; x++)
            {
                ColData[x].Add(RowData[x]);
            }

            ReturnIndices.Add(ReturnIndex);

            //wait until ADDING the data to set this, so that if an error occurs the selectedindex won't be set to a negative value.
            //don't ever set this value back to -1, so that it can always be drawn.
            if (SelectedIndex == -1)
            {
                SelectedIndex = 0;
            }
        }

        //if nothing is passed, they all default to null.  Only non-null values are displayed.
        public void AddButtons(string AText = null, Callback ACall = null, string BText = null, Callback BCall = null,
            string XText = null, Callback XCall = null, string YText = null, Callback YCall = null)
        {
            // At least one button must have text, otherwise the box would have no way to close.
            if (AText == null && BText == null && XText == null && YText == null)
            {
                throw new System.ArgumentException("All of the strings cannot be null");
            }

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
