/*
 * Shows a modal list box: a framed panel with a word-wrapped prompt, an inner framed list with
 * column headers and rows, and up to four labelled gamepad buttons that close it and report the
 * selected row. Callers construct it over a parent screen, call CreateColumns, then call AddRow
 * per row along with AddButtons and SetColors, and finally call Display. Rows are stored column by
 * column, with a parallel list of caller values. Update moves the selection and fires a button
 * callback, and Draw scrolls so the selection stays visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Managers;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CyberDeck
{
    class ClassSpecialOrder : Screen
    {
        /// <summary>
        /// Holds the prompt lines after word wrapping. They are drawn one per LineHeight at the top
        /// of the outer panel.
        /// </summary>
        List<string> Prompt = new List<string>();
        /// <summary>
        /// Holds one list per column. Row r is the r-th entry of every column list, and AddRow
        /// keeps all columns the same length.
        /// </summary>
        List<List<string>> ColData = new List<List<string>>();
        /// <summary>
        /// Holds the caller-supplied value for each row, parallel to the column lists. Button
        /// callbacks receive this value, not the row position.
        /// </summary>
        List<int> ReturnIndices = new List<int>();

        Texture2D UL;
        Texture2D UR;
        Texture2D LL;
        Texture2D LR;
        Texture2D LS;
        Texture2D TS;
        Texture2D RS;
        Texture2D BS;
        Texture2D MID;
        Texture2D AButton;
        Texture2D BButton;
        Texture2D XButton;
        Texture2D YButton;
        Vector2 ULPos;
        Vector2 URPos;
        Vector2 LLPos;
        Vector2 LRPos;
        Vector2 AButtonPos;
        Vector2 BButtonPos;
        Vector2 XButtonPos;
        Vector2 YButtonPos;
        Vector2 AButtonTextPos;
        Vector2 BButtonTextPos;
        Vector2 XButtonTextPos;
        Vector2 YButtonTextPos;
        string AButtonText;
        string BButtonText;
        string XButtonText;
        string YButtonText;

        Rectangle UpperRect;
        Rectangle LowerRect;
        Rectangle LeftRect;
        Rectangle RightRect;
        Rectangle MidRect;
        Rectangle InnerRect;

        Vector2 ULPosInner;
        Vector2 URPosInner;
        Vector2 LLPosInner;
        Vector2 LRPosInner;
        Rectangle UpperRectInner;
        Rectangle LowerRectInner;
        Rectangle LeftRectInner;
        Rectangle RightRectInner;

        /// <summary>
        /// Header text, its left x (centered over each column), each column's cell anchor x, and
        /// each column's alignment, all set by CreateColumns.
        /// </summary>
        string[] HeaderStrings;
        int[] HeaderX;
        int[] ColumnX;
        Alignment[] ColAlign;

        Color Selection;
        Color ListBack;
        Color Back;
        Color Fore;
        SpriteFont Font;

        Callback APressed;
        Callback BPressed;
        Callback XPressed;
        Callback YPressed;

        /// <summary>
        /// Width of the inner list. Column widths are percentages of it, and the selection bar
        /// spans it.
        /// </summary>
        int SelectWidth;
        int LineWidth;
        int LineHeight;

        /// <summary>
        /// -1 means nothing is selected, which lasts until the first AddRow. Navigation and
        /// callbacks are skipped while it is -1.
        /// </summary>
        int SelectedIndex = -1;
        int NumDisplayed;

        Screen myParent;

        public enum Alignment
        {
            Left,
            Center,
            Right
        }

        public delegate void Callback(int Index);

        public ClassSpecialOrder(Rectangle Pos, string Msg, Screen Parent)
        {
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

            // The outer frame pieces are 5 pixels thick and sit just outside Pos, so the corners
            // start 5 pixels above and to the left of it.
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
            // Measures a sample with a tall and a descending letter to get one height for every
            // prompt and list line.
            LineHeight = (int)Font.MeasureString("Ay").Y;

            if (Msg != null)
                AddSplitMessage(Msg);

            // The inner list starts below the prompt lines plus a corner's height and ends above
            // the button row plus a corner's height. It is inset by a corner's width on each side.
            // Example: Pos.Y 100, two prompt lines of 20 and a corner height of 5 give a top of
            // 145.
            int newMinY = Prompt.Count * LineHeight + Pos.Y;
            int newMaxHeight = MidRect.Bottom - AButton.Height;

            newMinY += UL.Height;
            newMaxHeight -= LL.Height;

            Pos = new Rectangle(Pos.X + UL.Width, newMinY, Pos.Width - 2 * UL.Width, newMaxHeight - newMinY);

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

            // The draw loop is inclusive and shows NumDisplayed + 1 rows under the header line,
            // hence the -2. Example: an inner height of 200 and a line height of 20 give 8, which
            // draws the header plus 9 rows filling the 200 pixels.
            NumDisplayed = InnerRect.Height / LineHeight - 2;

            // Button icons are spread along the bottom of the outer panel, a quarter of its width
            // apart, in the order A, X, Y, B. Each label starts just right of its icon.
            Vector2 offset = new Vector2(MidRect.Width / 4, 0);
            AButtonPos = new Vector2(MidRect.X, MidRect.Bottom - AButton.Height);
            XButtonPos = AButtonPos + offset;
            YButtonPos = XButtonPos + offset;
            BButtonPos = YButtonPos + offset;

            offset = new Vector2(AButton.Width, 0);
            AButtonTextPos = AButtonPos + offset;
            XButtonTextPos = XButtonPos + offset;
            YButtonTextPos = YButtonPos + offset;
            BButtonTextPos = BButtonPos + offset;

            PreviousScreen = Parent;
        }

        /// <summary>
        /// First splits on newlines and handles each piece recursively. Each piece is then wrapped
        /// greedily by pixel width: a word joins the line only if the line width plus a space plus
        /// the word stays under LineWidth. A single word wider than LineWidth still gets its own
        /// unbroken line.
        /// </summary>
        private void AddSplitMessage(string Msg)
        {
            if (Msg.Contains("\n"))
            {
                string[] Split = Msg.Split('\n');

                foreach (string s in Split)
                    AddSplitMessage(s);

                return;
            }

            StringBuilder StrBuild = new StringBuilder(50); //50 can be changed to how big you expect the string to be
            string[] MessageSplit = Msg.Split(' ');

            // Length is the pixel width of the line being built. WordLength is the width of the
            // next unread word.
            int Length = (int)GameGlobals.fnt.MeasureString(MessageSplit[0]).X;
            int WordLength = 0;
            int i = 0;
            int SpaceLength = (int)GameGlobals.fnt.MeasureString(" ").X;

            while (i < MessageSplit.Length)
            {
                StrBuild.Append(MessageSplit[i++]);

                if (i < MessageSplit.Length)
                    WordLength = (int)GameGlobals.fnt.MeasureString(MessageSplit[i]).X;

                while (i < MessageSplit.Length && Length + SpaceLength + WordLength < LineWidth)
                {
                    StrBuild.Append(" ");
                    StrBuild.Append(MessageSplit[i++]);

                    // Example: with LineWidth 100, a space of 5 and words of 40, 30 and 50, 40 + 5
                    // + 30 = 75 fits but 75 + 5 + 50 = 130 does not. The result is a line with the
                    // first two words and a line with the third.
                    Length += SpaceLength + WordLength;
                    
                    if (i < MessageSplit.Length)
                        WordLength = (int)GameGlobals.fnt.MeasureString(MessageSplit[i]).X;
                }

                AddString(StrBuild.ToString());
                StrBuild.Length = 0; //Start the new one
                // The word that failed to fit starts the next line, so its width seeds that line.
                Length = WordLength;
            }
        }

        private void AddString(string ToAdd)
        {
            Prompt.Add(ToAdd);
        }

        /// <summary>
        /// Until this is called, all four colours are the zeroed default Color. Panels, text and
        /// the selection bar are then tinted transparent black.
        /// </summary>
        public void SetColors(Color BackColor, Color ForeColor, Color ListBackColor, Color SelectionColor)
        {
            Back = BackColor;
            Fore = ForeColor;
            Selection = SelectionColor;
            ListBack = ListBackColor;
        }

        /// <summary>
        /// Throws ArgumentException unless all three arrays have the same length. Calling it again
        /// discards every row and the selection. Widths are percentages of SelectWidth, and columns
        /// are laid out left to right from the list's left edge.
        /// </summary>
        public void CreateColumns(string[] Headers, int[] WidthPercentages, Alignment[] Alignments)
        {
            if (Headers.Length != WidthPercentages.Length || Headers.Length != Alignments.Length)
                throw new ArgumentException("The passed arrays are not the same size.");

            ColData.Clear();
            ReturnIndices.Clear();
            SelectedIndex = -1;
            HeaderStrings = Headers;
            ColAlign = Alignments;
            HeaderX = new int[Headers.Length];
            ColumnX = new int[Headers.Length];

            for (int a = 0; a < Headers.Length; a++)
            {
                HeaderX[a] = (int)((WidthPercentages[a] / 100.0f) * SelectWidth);
            }

            int LastX = InnerRect.X;
            for (int a = 0; a < Headers.Length; a++)
            {
                int XThatWasAdded = HeaderX[a];

                // Example: SelectWidth 400, percentages 25 and 75, and the list's left edge at 50.
                // Column 0 spans 50 to 150 with its header centered on 100. Column 1 spans 150 to
                // 450 and is centered on 300, and if right-aligned it anchors at 450.
                HeaderX[a] = LastX + XThatWasAdded / 2;

                switch (ColAlign[a])
                {
                    case Alignment.Left:
                        ColumnX[a] = LastX;
                        break;
                    case Alignment.Center:
                        ColumnX[a] = HeaderX[a];
                        break;
                    default:
                        ColumnX[a] = LastX + XThatWasAdded;
                        break;
                }

                // Moves the header left by half its text width so the text, not its start, sits on
                // the column center.
                HeaderX[a] -= (int)Font.MeasureString(Headers[a]).X / 2;

                LastX += XThatWasAdded;
                ColData.Add(new List<string>());
            }
        }

        /// <summary>
        /// Draws in this order: outer frame, prompt, inner frame and list background, headers,
        /// selection bar, visible cells, and labelled buttons. It reads the header arrays
        /// unconditionally, so it depends on CreateColumns, which Display enforces.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.spriteBatch;
            spriteBatch.Begin();

            spriteBatch.Draw(UL, ULPos, Back);
            spriteBatch.Draw(UR, URPos, Back);
            spriteBatch.Draw(LL, LLPos, Back);
            spriteBatch.Draw(LR, LRPos, Back);

            spriteBatch.Draw(TS, UpperRect, Back);
            spriteBatch.Draw(RS, RightRect, Back);
            spriteBatch.Draw(BS, LowerRect, Back);
            spriteBatch.Draw(LS, LeftRect, Back);

            spriteBatch.Draw(MID, MidRect, Back);

            for (int a = 0; a < Prompt.Count; a++)
            {
                spriteBatch.DrawString(Font, Prompt[a], new Vector2(MidRect.X, MidRect.Y + a * LineHeight), Fore);
            }

            //List box
            spriteBatch.Draw(UL, ULPosInner, Back);
            spriteBatch.Draw(UR, URPosInner, Back);
            spriteBatch.Draw(LL, LLPosInner, Back);
            spriteBatch.Draw(LR, LRPosInner, Back);

            spriteBatch.Draw(TS, UpperRectInner, Back);
            spriteBatch.Draw(RS, RightRectInner, Back);
            spriteBatch.Draw(BS, LowerRectInner, Back);
            spriteBatch.Draw(LS, LeftRectInner, Back);

            spriteBatch.Draw(MID, InnerRect, ListBack);

            //Draw the text and highlight the selected item

            int FirstToDisplay = 0;

            // Scrolls only as far as needed to keep the selection on the last visible row.
            // Example: NumDisplayed 8 and SelectedIndex 12 give FirstToDisplay 4, so rows 4 to 12
            // show and the bar sits 9 lines below the list top.
            if (FirstToDisplay + NumDisplayed < SelectedIndex)
                FirstToDisplay += SelectedIndex - (FirstToDisplay + NumDisplayed);

            for (int a = 0; a < HeaderStrings.Length; a++)
            {
                spriteBatch.DrawString(Font, HeaderStrings[a], new Vector2(HeaderX[a] , InnerRect.Y), Fore);
            }


            // Rows are offset one line for the header. Begin with no arguments draws in call
            // order, so the bar, drawn first, lies under the cell text.
            Rectangle r = new Rectangle(InnerRect.X, InnerRect.Y + (SelectedIndex + 1 - FirstToDisplay) * LineHeight, SelectWidth, LineHeight);
            if (SelectedIndex != -1)
                spriteBatch.Draw(MID, r, Selection);

            for (int b = 0; b < ColData.Count; b++)
            {
                List<string> CurCol = ColData[b];
                for (int a = 0; a <= NumDisplayed; a++)
                {
                    if (a + FirstToDisplay < CurCol.Count)
                    {
                        int Pos = ColumnX[b];

                        switch (ColAlign[b])
                        {
                            case Alignment.Center:
                                Pos -= (int)Font.MeasureString(CurCol[a + FirstToDisplay]).X / 2;
                                break;
                            // Right-aligned cells end 3 pixels short of the column's right edge.
                            case Alignment.Right:
                                Pos -= (int)Font.MeasureString(CurCol[a + FirstToDisplay]).X;
                                Pos -= 3;
                                break;
                            case Alignment.Left:
                                break;
                        }

                        spriteBatch.DrawString(Font, CurCol[a + FirstToDisplay], new Vector2(Pos, InnerRect.Y + (LineHeight) * (a + 1)), Fore);
                    }
                }
            }

            // A button and its label are drawn only when its label is set; a callback alone shows
            // nothing.
            if (AButtonText != null)
            {
                spriteBatch.Draw(AButton, AButtonPos, Color.White);
                spriteBatch.DrawString(Font, AButtonText, AButtonTextPos, Fore);
            }

            if (BButtonText != null)
            {
                spriteBatch.Draw(BButton, BButtonPos, Color.White);
                spriteBatch.DrawString(Font, BButtonText, BButtonTextPos, Fore);
            }

            if (XButtonText != null)
            {
                spriteBatch.Draw(XButton, XButtonPos, Color.White);
                spriteBatch.DrawString(Font, XButtonText, XButtonTextPos, Fore);
            }

            if (YButtonText != null)
            {
                spriteBatch.Draw(YButton, YButtonPos, Color.White);
                spriteBatch.DrawString(Font, YButtonText, YButtonTextPos, Fore);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Does nothing while the screen is inactive. Up and Down wrap around the list, and the
        /// shoulder buttons jump a page of NumDisplayed rows, stopping at the ends. All movement is
        /// skipped while nothing is selected, so ColData[0] is never read when there are no rows.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            bool bPressed = false;
            Callback toInvoke = null;

            base.Update(gameTime);

            if (!IsActive)
                return;

            InputManager im = ScreenManager.inputManager;

            if (im.GPUp() && SelectedIndex != -1)
            {
                // Example: in a list of 5, Up from row 0 gives -1 + 5 = 4.
                SelectedIndex--;

                //Wrap around to the last
                if (SelectedIndex < 0)
                    SelectedIndex += ColData[0].Count;
            }
            else if (im.GPDown() && SelectedIndex != -1)
            {
                SelectedIndex++;
                // In a list of 5, Down from row 4 gives 5 % 5 = 0.
                SelectedIndex %= ColData[0].Count;
            }
            else if (im.GPPressed(Buttons.LeftShoulder) && SelectedIndex != -1)
            {
                //Go up by a page
                //Decrements index by a screenful or go to the first index.
                SelectedIndex -= NumDisplayed;
                if (SelectedIndex < 0)
                    SelectedIndex = 0;
            }
            else if (im.GPPressed(Buttons.RightShoulder) && SelectedIndex != -1)
            {
                //Go down by a page
                //Increments index by a screenful or goes to the last index.
                SelectedIndex += NumDisplayed;
                if (SelectedIndex >= ColData[0].Count)
                    SelectedIndex = ColData[0].Count - 1;
            }

            // Only one button is handled per frame, checked in the order A, B, X, Y, and a button
            // counts only when its label is set.
            if (AButtonText != null && im.GPPressed(Buttons.A))
            {
                bPressed = true;
                toInvoke = APressed;
            }
            else if (BButtonText != null && im.GPPressed(Buttons.B))
            {
                bPressed = true;
                toInvoke = BPressed;
            }
            else if (XButtonText != null && im.GPPressed(Buttons.X))
            {
                bPressed = true;
                toInvoke = XPressed;
            }
            else if (YButtonText != null && im.GPPressed(Buttons.Y))
            {
                bPressed = true;
                toInvoke = YPressed;
            }

            if (bPressed)
            {
                // The screen closes before the callback runs. Any labelled button closes it, even
                // with no callback or no selection, and the callback receives the row's return
                // value.
                GoPrevious();
                if (toInvoke != null && SelectedIndex != -1)
                    toInvoke(ReturnIndices[SelectedIndex]);
            }
        }

        /// <summary>
        /// Throws unless CreateColumns has run. Otherwise it makes this the active screen in place
        /// of the parent and hands it to ScreenManager.
        /// </summary>
        public void Display()
        {
            if (ColData.Count == 0)
                throw new InvalidOperationException("Columns must be created before displaying.");

            myParent.IsActive = false;
            this.IsActive = true;
            DrawScreen = true;
            ScreenManager.AddScreen(this);
        }

        /// <summary>
        /// Needs exactly one value per column, otherwise it throws InvalidOperationException. The
        /// first row added becomes the selection.
        /// </summary>
        public void AddRow(string[] RowData, int ReturnIndex)
        {
            if (RowData.Length != ColData.Count)
                throw new InvalidOperationException("The number of items passed is not equal to the number of columns");

            for (int a = 0; a < RowData.Length; a++)
            {
                List<string> CurCol = ColData[a];
                CurCol.Add(RowData[a]);
            }
            ReturnIndices.Add(ReturnIndex);

            if (SelectedIndex == -1)
                SelectedIndex = 0;
        }

        /// <summary>
        /// Replaces all four labels and callbacks at once, so any button left out is hidden. At
        /// least one label is required, and named arguments let a caller pass only AText and ACall.
        /// </summary>
        public void AddButtons(string AText = null, Callback ACall = null, string BText = null, Callback BCall = null, string XText = null, Callback XCall = null, string YText = null, Callback YCall = null)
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
