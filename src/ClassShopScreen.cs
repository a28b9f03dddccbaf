/*
 * Runs a shop screen that shows the character's shop list as a table with columns for item, type,
 * cost and current level, inside a framed prompt box, and offers Purchase, Cancel and Special
 * Order buttons. The constructor works out the frame and list geometry, builds the columns, fills
 * one row per shop entry and picks the button set. Update moves the selection with the gamepad and
 * dispatches the pressed button's callback. Special Order builds a second list of affordable items
 * in a ClassSpecialOrder screen, and OnOrder records the chosen item on the character and deducts
 * its price.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Managers;
using System.Text;

namespace CyberDeck
{
    class ClassShopScreen : Screen
    {
        /// <summary>
        /// Sets how a column's cells are placed against the column's anchor x in ColumnX: Left
        /// starts there, Center centers on it, and Right ends there with a small extra margin.
        /// </summary>
        public enum Alignment { Left, Center, Right };
        // Callback methods take an int that is the index of the selected row
        // The int is NOT the selected index, but is the index passed to AddRow
        public delegate void Callback(int Index);

        /// <summary>
        /// Nine-slice frame pieces: four corners, four sides and a fill texture. Each is drawn
        /// twice, once around the prompt area and once around the list area.
        /// </summary>
        private Texture2D UL, UR, LL, LR, LS, TS, RS, BS, MID;
        private Texture2D AButton, BButton, XButton, YButton;
        private Vector2 ULPos, URPos, LLPos, LRPos;
        private Vector2 AButtonPos, BButtonPos, XButtonPos, YButtonPos;
        private Vector2 AButtonTextPos, BButtonTextPos, XButtonTextPos, YButtonTextPos;
        /// <summary>
        /// A null label hides that button in Draw and also makes Update ignore presses of it.
        /// </summary>
        private string AButtonText, BButtonText, XButtonText, YButtonText;
        private Rectangle UpperRect, LowerRect, LeftRect, RightRect, MidRect, InnerRect;
        private Vector2 ULPosInner, URPosInner, LLPosInner, LRPosInner;
        private Rectangle UpperRectInner, LowerRectInner, LeftRectInner, RightRectInner;

        /// <summary>
        /// Prompt lines drawn top to bottom inside MidRect, one LineHeight apart.
        /// </summary>
        private List<string> Prompt = new List<string>();
        /// <summary>
        /// One list per column, each holding that column's cell text. Row r is the r-th entry of
        /// every list, so all lists must stay the same length, and ColData[0].Count is the row
        /// count.
        /// </summary>
        private List<List<string>> ColData = new List<List<string>>();
        /// <summary>
        /// Parallel to the rows: entry r is the value handed to callbacks when row r is selected.
        /// </summary>
        private List<int> ReturnIndices = new List<int>();
        private string[] HeaderStrings;
        /// <summary>
        /// After CreateColumns, HeaderX holds the left x of each header's text, and ColumnX holds
        /// each column's alignment anchor.
        /// </summary>
        private int[] HeaderX, ColumnX;
        private Alignment[] ColAlign;
        /// <summary>
        /// Row position of the highlight, or -1 while there are no rows. Up, down and the callbacks
        /// all test for -1 before using it.
        /// </summary>
        private int SelectedIndex = -1;
        /// <summary>
        /// Candidates for the special order list. A position here is also the row's return index in
        /// the ClassSpecialOrder screen, so OnOrder, GetPrice and GetTime all index this list
        /// directly.
        /// </summary>
        private List<ClassShopItem> AvailableItems = new List<ClassShopItem>();

        private Color Selection, ListBack, Back, Fore;
        private SpriteFont Font;
        private Callback APressed, BPressed, XPressed, YPressed;

        /// <summary>
        /// LineWidth is the full outer width used for prompt wrapping. SelectWidth is the inner
        /// list width used for column sizing and the highlight. NumDisplayed is the row count that
        /// fits below the header.
        /// </summary>
        private int SelectWidth, LineWidth, LineHeight, NumDisplayed;
        private Screen myParent;

        /// <summary>
        /// Derives all layout from Pos, which is the outer content area. For example, take Pos
        /// (100,100,400,300), a line height of 20, 5-pixel corners and a 30-pixel A button. The
        /// list then starts at y = 100+20+5 = 125 and ends at 400-30-20-5 = 345, so InnerRect is
        /// (105,125,390,220) and NumDisplayed is 220/20-2 = 9.
        /// </summary>
        public ClassShopScreen(Rectangle Pos, Screen Parent, Callback ACall)
        {
            APressed = ACall;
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

            // Informative dialog positions
            ULPos = new Vector2(Pos.X - 5, Pos.Y - 5);
            URPos = new Vector2(Pos.X + Pos.Width, Pos.Y - 5);
            LLPos = new Vector2(Pos.X - 5, Pos.Y + Pos.Height);
            LRPos = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height);
            MidRect = Pos;
            UpperRect = new Rectangle(Pos.X, Pos.Y - 5, Pos.Width, 5);
            LowerRect = new Rectangle(Pos.X, Pos.Y + Pos.Height, Pos.Width, 5);
            LeftRect = new Rectangle(Pos.X - 5, Pos.Y, 5, Pos.Height);
            RightRect = new Rectangle(Pos.X + Pos.Width, Pos.Y, 5, Pos.Height);

            // Some handy values
            Font = GameGlobals.fnt;
            LineWidth = Pos.Width;
            // "Ay" has an ascender and a descender, so its measured height serves as one text row.
            LineHeight = (int)(Font.MeasureString("Ay").Y);

            // Calculate positions for the display area and adjust passed rect
            int InnerTop = LineHeight + Pos.Y;
            // Leaves room at the bottom for the button row and one line of text, which is where
            // Draw puts the credits line.
            int InnerBottom = MidRect.Bottom - AButton.Height - LineHeight;
            InnerTop += UL.Height;
            InnerBottom -= LL.Height;
            // Pos is reused from here on as the list area, inset by the corner width on the left
            // and right.
            Pos = new Rectangle(Pos.X + UL.Width, InnerTop,
                Pos.Width - 2 * UL.Width, InnerBottom - InnerTop);
            SelectWidth = Pos.Width;

            // Select display positions
            ULPosInner = new Vector2(Pos.X - 5, Pos.Y - 5);
            URPosInner = new Vector2(Pos.X + Pos.Width, Pos.Y - 5);
            LLPosInner = new Vector2(Pos.X - 5, Pos.Y + Pos.Height);
            LRPosInner = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height);
            InnerRect = Pos;
            UpperRectInner = new Rectangle(Pos.X, Pos.Y - 5, Pos.Width, 5);
            LowerRectInner = new Rectangle(Pos.X, Pos.Y + Pos.Height, Pos.Width, 5);
            LeftRectInner = new Rectangle(Pos.X - 5, Pos.Y, 5, Pos.Height);
            RightRectInner = new Rectangle(Pos.X + Pos.Width, Pos.Y, 5, Pos.Height);

            // Calculate the button positions
            NumDisplayed = InnerRect.Height / LineHeight - 2;

            // The four buttons sit a quarter of the outer width apart in the order A, X, Y, B,
            // each label starting just right of its icon.
            Vector2 ButtonDisplacement = new Vector2(MidRect.Width / 4, 0.0f);
            AButtonPos = new Vector2(MidRect.X, MidRect.Bottom - AButton.Height);
            XButtonPos = AButtonPos + ButtonDisplacement;
            YButtonPos = XButtonPos + ButtonDisplacement;
            BButtonPos = YButtonPos + ButtonDisplacement;

            ButtonDisplacement = new Vector2(AButton.Width, 0.0f);
            AButtonTextPos = AButtonPos + ButtonDisplacement;
            XButtonTextPos = XButtonPos + ButtonDisplacement;
            YButtonTextPos = YButtonPos + ButtonDisplacement;
            BButtonTextPos = BButtonPos + ButtonDisplacement;

            // Set so GoPrevious returns to the parent when a button closes this screen.
            PreviousScreen = Parent;

            // Create the columns of the list
            CreateColumns(new string[]{"Item", "Type", "Cost", "Current"},
                          new int[]{48, 24, 14, 14},
                          new Alignment[]{Alignment.Left, Alignment.Center, Alignment.Center, Alignment.Center});

            // Add the available items to the list
            int count = 0;
            // The return index count matches each row's position in ShopList. UpdateControls and
            // the callback receiver can therefore treat the selected value as a ShopList index.
            foreach (ClassShopItem csi in GameGlobals.Character.ShopList)
            {
                string item = csi.Text;
                string type = "", cost = string.Format("{0} cr", csi.Price), cur = "";
                switch (csi.Type)
                {
                    case ClassCharacter.IT_SOFTWARE:
                        type = "Program";
                        break;
                    case ClassCharacter.IT_CHIP:
                        type = "Chip";
                        break;
                    case ClassCharacter.IT_HARDWARE:
                        type = "Hardware";
                        break;
                }

                // A level of 0 is shown as "-", meaning the character has none of that item.
                cur = GameGlobals.Character.GetCurrentItemLevel(csi.Type, csi.SubType).ToString();
                if (cur == "0")
                    cur = "-";
                AddRow(new string[] { item, type, cost, cur }, count++);
            }

            // AddRow has already set SelectedIndex to 0 when any row exists, so with an empty shop
            // list SelectedIndex stays -1.
            if (ColData[0].Count > 0)
                SelectedIndex = 0;

            // The parameter order is back, fore, list back, selection. So the list is white and
            // the highlight light gray here.
            SetColors(Color.LightGray, Color.Black, Color.White, Color.LightGray);

            UpdateControls();
        }

        /// <summary>
        /// Shows the Purchase label only when a row is selected and the character can pay its
        /// price. With a null label, Update ignores the A button, so the A callback cannot fire for
        /// an unaffordable item. Cancel and Special Order are always present, so AddButtons never
        /// sees all labels null.
        /// </summary>
        private void UpdateControls()
        {
            if (SelectedIndex != -1 && GameGlobals.Character.Credits >= GameGlobals.Character.ShopList[SelectedIndex].Price)
                AddButtons("Purchase", APressed, "Cancel", null, null, null, "Special Order", OnSpecialOrder);
            else
                AddButtons(null, APressed, "Cancel", null, null, null, "Special Order", OnSpecialOrder);
        }

        /// <summary>
        /// Wraps Msg into Prompt lines no wider than LineWidth, breaking only at spaces; each
        /// newline starts a new line through recursion. linewidth tracks the width of the current
        /// line. charwidth holds the width of the next word, and that word becomes the start of the
        /// next line when it does not fit. A single word wider than LineWidth still gets its own
        /// line.
        /// </summary>
        void AddSplitMessage(string Msg)
        {
            StringBuilder temp;
            string[] Split;
            int linewidth = 0, charwidth = 0, spacewidth;

            if (Msg.Contains("\n"))
            {
                Split = Msg.Split('\n');
                foreach (string s in Split)
                    AddSplitMessage(s);
                return;
            }

            temp = new StringBuilder(50);

            Split = Msg.Split(' ');
            linewidth = (int)GameGlobals.fnt.MeasureString(Split[0]).X;
            int i = 0;
            charwidth = 0;
            spacewidth = (int)(GameGlobals.fnt.MeasureString(" ").X);
            while (i < Split.Length)
            {
                temp.Append(Split[i++]);
                if (i < Split.Length)
                    charwidth = (int)(GameGlobals.fnt.MeasureString(Split[i]).X);
                // The strict < keeps a line that would exactly reach LineWidth from taking the
                // next word.
                while (i < Split.Length && (linewidth + spacewidth + charwidth) < LineWidth)
                {
                    temp.Append(" ");
                    temp.Append(Split[i++]);
                    linewidth += spacewidth + charwidth;
                    if (i < Split.Length)
                        charwidth = (int)(GameGlobals.fnt.MeasureString(Split[i]).X);
                }
                AddString(temp.ToString());
                temp.Length = 0;
                // The word that did not fit starts the next line, so its width is that line's
                // starting width.
                linewidth = charwidth;
            }
        }

        void AddString(string ToAdd)
        {
            Prompt.Add(ToAdd);
        }

        /// <summary>
        /// Builds the list of items the character could special order and can afford, then shows it
        /// in a ClassSpecialOrder screen whose Order button calls OnOrder. Only one order can be
        /// pending at a time.
        /// </summary>
        void OnSpecialOrder(int index)
        {
            // If we already have an item on order, return.
            if (GameGlobals.Character.OrderItemType != -1)
            {
                new ClassMessageBox(new Rectangle(490, 280, 300, 80),
                    String.Format("You already have an item on order.  It will arrive in {0} day(s).",
                    GameGlobals.Character.OrderTimeLeft), Color.Black, Color.LightBlue, ClassMessageBox.MB_OK, this, null, null);
                return;
            }

            // Cleared on each call so the row positions in the new order screen line up with this
            // list from 0.
            AvailableItems.Clear();

            // Every available program
            for (int i = 0; i < 26; i++)
            {
                // Ratings here are zero-based: j runs from 0 to Lifestyle*2+5. With Lifestyle 1,
                // for example, that covers displayed ratings 1 through 8.
                for (int j = 0; j < (GameGlobals.Character.Lifestyle* 2) + 6; j++)
                {
                    bool skip = false;

                    foreach (ClassProgram cp in GameGlobals.Character.Software)
                    {
                        // A program class and rating is skipped if any owned program of that class
                        // has Rating >= j+1.
                        if (cp.Class == i && cp.Rating > j)
                        {
                            skip = true;
                            break;
                        }
                    }

                    if (!skip)
                    {
                        ClassShopItem item = new ClassShopItem();
                        item.Type = ClassCharacter.IT_SOFTWARE;
                        item.SubType = i;
                        item.Rating = j;
                        AvailableItems.Add(item);

                        // GetPrice reads an item by its position in AvailableItems, so each
                        // candidate is appended first, priced, and then removed again if its price
                        // is more than the character's credits.
                        if (GetPrice(AvailableItems.Count - 1) > GameGlobals.Character.Credits)
                            AvailableItems.RemoveAt(AvailableItems.Count - 1);
                    }
                }
            }

            // Every available chip
            for (int i = 0; i < ClassCharacter.NUM_CHIPS; i++)
            {
                for (int j = 0; j < (GameGlobals.Character.Lifestyle*2)+6; j++)
                {
                    // A chip rating is offered only at or above the character's current chip
                    // value, compared against the zero-based j.
                    if (j >= GameGlobals.Character.Chip[i])
                    {
                        ClassShopItem item = new ClassShopItem();
                        item.Type = ClassCharacter.IT_CHIP;
                        item.SubType = i;
                        item.Rating = j;
                        AvailableItems.Add(item);

                        if (GetPrice(AvailableItems.Count - 1) > GameGlobals.Character.Credits)
                            AvailableItems.RemoveAt(AvailableItems.Count - 1);
                    }
                }
            }

            // Every available hardware
            for (int i = 0; i < ClassCharacter.NUM_HW; i++)
            {
                // Hardware ratings are capped per kind by GetMaxHardwareRating rather than by
                // lifestyle.
                int max = ClassShopItem.GetMaxHardwareRating(i);
                for (int j = 0; j < max; j++)
                {
                    if(j >= GameGlobals.Character.Hardware[i])
                    {
                        ClassShopItem item = new ClassShopItem();
                        item.Type = ClassCharacter.IT_HARDWARE;
                        item.SubType = i;
                        item.Rating = j;
                        AvailableItems.Add(item);

                        if (GetPrice(AvailableItems.Count - 1) > GameGlobals.Character.Credits)
                            AvailableItems.RemoveAt(AvailableItems.Count - 1);
                    }
                }
            }

            // Display the screen
            ClassSpecialOrder od = new ClassSpecialOrder(new Rectangle(340, 50, 600, 620),
                "Select an item to special order.  Only items that are available and you can afford are displayed.\nUse LB and RB to page", this);
            string[] Headers = new string[] { "Type", "Class", "Rating", "Cost", "Time" };
            int[] WidthPcts = new int[] { 30, 30, 10, 15, 15 };
            // Elements not set explicitly default to the enum's first value, so the Type column
            // keeps that default and the other four are centered.
            ClassSpecialOrder.Alignment[] Alignments = new ClassSpecialOrder.Alignment[5];
            Alignments[1] = ClassSpecialOrder.Alignment.Center;
            Alignments[2] = ClassSpecialOrder.Alignment.Center;
            Alignments[3] = ClassSpecialOrder.Alignment.Center;
            Alignments[4] = ClassSpecialOrder.Alignment.Center;

            od.CreateColumns(Headers, WidthPcts, Alignments);
            od.AddButtons("Order", OnOrder, "Cancel", null, null, null, null, null);
            od.SetColors(Color.LightGray, Color.Black, Color.White, Color.LightBlue);

            for (int i = 0; i < AvailableItems.Count; i++)
            {
                string t = "", c = "";
                ClassShopItem csi = AvailableItems[i];

                switch (csi.Type)
                {
                    case ClassCharacter.IT_SOFTWARE:
                        t = "Program";
                        c = ClassProgram.GetProgramClassName(csi.SubType);
                        break;
                    case ClassCharacter.IT_CHIP:
                        t = "Chip";
                        c = ClassShopItem.GetChipName(csi.SubType);
                        break;
                    case ClassCharacter.IT_HARDWARE:
                        t = "Hardware";
                        c = ClassCharacter.GetHardwareName(csi.SubType);
                        break;
                }
                // The displayed rating is the zero-based Rating plus 1. The return index i is the
                // AvailableItems position that OnOrder will receive.
                od.AddRow(new string[] { t, c, (csi.Rating+1).ToString(), string.Format("{0} cr", GetPrice(i)), string.Format("{0} day(s)", GetTime(i)) }, i);
            }

            od.Display();
        }

        /// <summary>
        /// Stores the chosen item as the character's pending order. The rating is stored one-based,
        /// and the price is charged right away. Index comes from the order screen's callback, so it
        /// is a position in AvailableItems as filled by the last OnSpecialOrder call.
        /// </summary>
        void OnOrder(int index)
        {
            ClassShopItem csi = AvailableItems[index];
            GameGlobals.Character.OrderItemType = csi.Type;
            GameGlobals.Character.OrderItemClass = csi.SubType;
            GameGlobals.Character.OrderItemRating = csi.Rating+1;
            GameGlobals.Character.OrderTimeLeft = GetTime(index);
            GameGlobals.Character.Credits -= GetPrice(index);
            GameGlobals.DeckerMessageBox("Your item has been ordered.", this);
        }

        /// <summary>
        /// Maps the doubled price to a delivery time in days, with software one day faster. For
        /// example, a price of 800 falls in the under-1000 band for 3 days, or 2 days for a
        /// program. Prices of 50000 and up take 7 days.
        /// </summary>
        int GetTime(int index)
        {
            int days;
            if (GetPrice(index) < 500)
                days = 2;
            else if (GetPrice(index) < 1000)
                days = 3;
            else if (GetPrice(index) < 5000)
                days = 4;
            else if (GetPrice(index) < 10000)
                days = 5;
            else if (GetPrice(index) < 50000)
                days = 6;
            else
                days = 7;

            if (AvailableItems[index].Type == ClassCharacter.IT_SOFTWARE)
                days--;

            return days;
        }

        /// <summary>
        /// Looks up the base price with the one-based rating and doubles it, so special orders cost
        /// twice the listed base. For example, a base of 300 becomes 600 cr.
        /// </summary>
        int GetPrice(int index)
        {
            ClassShopItem csi = AvailableItems[index];
            int price = 0;
            if (csi.Type == ClassCharacter.IT_SOFTWARE)
                price = ClassProgram.GetSoftwarePrice(csi.SubType, csi.Rating +1);
            else if (csi.Type == ClassCharacter.IT_CHIP)
                price = ClassShopItem.GetChipPrice(csi.SubType, csi.Rating+1);
            else
                price = ClassShopItem.GetHardwarePrice(csi.SubType, csi.Rating+1);

            price *= 2;
            return price;
        }

        /// <summary>
        /// Sets the back, fore, and highlight. The later is the list highlight
        /// </summary>
        public void SetColors(Color BackColor, Color ForeColor, Color ListBackColor, Color SelectionColor)
        {
            Back = BackColor;
            Fore = ForeColor;
            Selection = SelectionColor;
            ListBack = ListBackColor;
        }

        /// <summary>
        /// Creates the columns to be displayed.
        /// </summary>
        /// <param name="Headers">The headers</param>
        /// <param name="WidthPercentages">The width in terms of percent of the total width</param>
        public void CreateColumns(string[] Headers, int[] WidthPercentages, Alignment[] Alignments)
        {
            if (Headers.Length != WidthPercentages.Length ||
                Headers.Length != Alignments.Length)
                throw new ArgumentException("The passed arrays are not the same size.");

            ColData.Clear();
            ReturnIndices.Clear();
            SelectedIndex = -1;
            HeaderStrings = Headers;
            ColAlign = Alignments;
            HeaderX = new int[Headers.Length];
            ColumnX = new int[Headers.Length];

            int i, l, h, x;
            for (i = 0; i < Headers.Length; i++)
                HeaderX[i] = (int)((WidthPercentages[i] / 100.0f) * SelectWidth);

            x = InnerRect.X;
            for (i = 0; i < Headers.Length; i++)
            {
                l = HeaderX[i];               // Width
                // HeaderX is reused here: it first holds the width, then the column's center, and
                // after the header text is measured, the left x that centers that header.
                HeaderX[i] = x + (l / 2);     // Center x coordinate
                switch (ColAlign[i])
                {
                    case Alignment.Left:
                        ColumnX[i] = x;
                        break;
                    case Alignment.Center:
                        ColumnX[i] = HeaderX[i];
                        break;
                    default:
                        // Right alignment anchors at the column's right edge. Draw then subtracts
                        // the text width from it.
                        ColumnX[i] = x + l;
                        break;
                }

                h = (int)(Font.MeasureString(Headers[i]).X);
                HeaderX[i] -= h / 2;

                x += l;

                // Create the list
                ColData.Add(new List<string>());
            }
        }

        /// <summary>
        /// Draws both frames, the prompt, the headers, the highlight, the visible rows, the credits
        /// line and each button that has a label. topitem starts at 0 on each call and moves down
        /// only when the selection is past the last visible row.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            int i;
            int topitem = 0;
            SpriteBatch sb = ScreenManager.spriteBatch;

            sb.Begin();

            sb.Draw(UL, ULPos, Back);      // Draw box around prompt
            sb.Draw(UR, URPos, Back);
            sb.Draw(LL, LLPos, Back);
            sb.Draw(LR, LRPos, Back);
            sb.Draw(TS, UpperRect, Back);
            sb.Draw(RS, RightRect, Back);
            sb.Draw(BS, LowerRect, Back);
            sb.Draw(LS, LeftRect, Back);
            sb.Draw(MID, MidRect, Back);

            for (i = 0; i < Prompt.Count; i++)
                sb.DrawString(Font, Prompt[i], new Vector2(MidRect.X, MidRect.Y + i * LineHeight), Fore);

            sb.Draw(UL, ULPosInner, Back);      // Draw box around list
            sb.Draw(UR, URPosInner, Back);
            sb.Draw(LL, LLPosInner, Back);
            sb.Draw(LR, LRPosInner, Back);
            sb.Draw(TS, UpperRectInner, Back);
            sb.Draw(RS, RightRectInner, Back);
            sb.Draw(BS, LowerRectInner, Back);
            sb.Draw(LS, LeftRectInner, Back);
            sb.Draw(MID, InnerRect, ListBack);

            // Figure out where the first displayed goes
            if (topitem + NumDisplayed < SelectedIndex)
                topitem += SelectedIndex - (topitem + NumDisplayed);

            // Draw the headers
            for (i = 0; i < HeaderStrings.Length; i++)
                sb.DrawString(Font, HeaderStrings[i], new Vector2(HeaderX[i], InnerRect.Y), Fore);
            // Draw the selection highlight
            Rectangle Selected = new Rectangle(InnerRect.X, InnerRect.Y +
                (SelectedIndex + 1 - topitem) * LineHeight,
                SelectWidth, LineHeight);
            if (SelectedIndex != -1)
                sb.Draw(MID, Selected, Selection);

            // Display the rest of the columns/rows
            int j, k, here;
            List<string> column;
            for (j = 0; j < ColData.Count; j++)
            {
                column = ColData[j];
                // Draws NumDisplayed+1 rows, stopping early when a column runs out of entries.
                for (k = 0; k <= NumDisplayed; k++)    // One more for the headers
                {
                    if (k + topitem < column.Count)      // j is column, k is row
                    {
                        here = ColumnX[j];
                        switch (ColAlign[j])
                        {
                            case Alignment.Center:
                                here -= (int)(Font.MeasureString(column[k + topitem]).X / 2);
                                break;
                            case Alignment.Right:
                                here -= (int)(Font.MeasureString(column[k + topitem]).X);
                                here -= 3; // Take out a few for the scroll bar
                                break;
                        }
                        sb.DrawString(Font, column[k + topitem], new Vector2(here, InnerRect.Y + LineHeight * (k + 1)), Fore);
                    }
                }
            }

            // Draw credits
            Vector2 Here = new Vector2(InnerRect.X, InnerRect.Y + InnerRect.Height + LL.Height);
            sb.DrawString(Font, String.Format("Credits: {0}", GameGlobals.Character.Credits), Here, Fore);

            // Draw the buttons
            if (AButtonText != null)
            {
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
        /// Runs only while this screen is active. Up and down wrap around the rows, and only
        /// buttons with a label respond. A, B and X close this screen before their callback runs; Y
        /// runs its callback and leaves the screen open.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            bool popme = false;
            Callback called = null;

            base.Update(gameTime);
            if (!IsActive)
                return;
            InputManager im = ScreenManager.inputManager;

            #region Input

            // Move up and down the menu
            if (im.GPUp())
            {
                if (SelectedIndex != -1)
                {
                    SelectedIndex--;
                    // Moving up from row 0 gives -1, and adding the row count wraps it to the last
                    // row.
                    if (SelectedIndex < 0)
                        SelectedIndex += ColData[0].Count;
                }
            }
            else if (im.GPDown())
            {
                if (SelectedIndex != -1)
                {
                    SelectedIndex++;
                    // SelectedIndex is not -1, so at least one row exists and the modulo never
                    // divides by zero.
                    SelectedIndex %= ColData[0].Count;
                }
            }

            // Check the input for a pressed button
            if (AButtonText != null && im.GPPressed(Buttons.A))
            {
                popme = true;
                called = APressed;
            }
            else if (BButtonText != null && im.GPPressed(Buttons.B))
            {
                popme = true;
                called = BPressed;
            }
            else if (XButtonText != null && im.GPPressed(Buttons.X))
            {
                popme = true;
                called = XPressed;
            }
            else if (YButtonText != null && im.GPPressed(Buttons.Y))
            {
                called = YPressed;
            }

            #endregion

            // The screen is popped before the callback is invoked. A callback that opens a new
            // screen therefore does so after this one has closed.
            if (popme)
                GoPrevious();
            if (called != null)
                called(SelectedIndex != -1 ? ReturnIndices[SelectedIndex] : -1);

            // Rechecked every frame while this screen stays open so the Purchase label follows
            // credit changes made by callbacks.
            if (!popme)
                UpdateControls();
        }

        /// <summary>
        /// Displays the list box for selection. The parent is made inactive.
        /// </summary>
        public void Display()
        {
            // ColData is empty until CreateColumns runs, so this enforces that order of calls.
            if (ColData.Count == 0)
                throw new InvalidOperationException("Columns must be created before displaying.");
            myParent.IsActive = false;
            IsActive = true;
            DrawScreen = true;

            ScreenManager.AddScreen(this);
        }

        /// <summary>
        /// Adds a row of data to the list. Should be called as many times as was passed to CreateList
        /// Note: The rows are added per-column
        /// </summary>
        /// <param name="RowData">The data for the row</param>
        /// <param name="ReturnIndex">The value returned by the callback methods</param>
        public void AddRow(string[] RowData, int ReturnIndex)
        {
            // Each row must supply exactly one cell per column. The first row added also selects
            // row 0.
            if (RowData.Length != ColData.Count)
                throw new InvalidOperationException("The number of items passed is not equal to the number of columns");
            for (int i = 0; i < RowData.Length; i++)
            {
                ColData[i].Add(RowData[i]);
            }
            ReturnIndices.Add(ReturnIndex);

            if (SelectedIndex == -1)
                SelectedIndex = 0;
        }

        /// <summary>
        /// Adds the buttons to the bottom of the list that have callback methods associated with them. Only the added buttons are displayed.
        /// Calls can be null if not needed. 
        /// </summary>
        public void AddButtons(string AText = null, Callback ACall = null, string BText = null, Callback BCall = null,
                                              string XText = null, Callback XCall = null, string YText = null, Callback YCall = null)
        {
            // Each call replaces all four labels and callbacks, so any button left out is hidden
            // and loses its callback. Throws if every label is null.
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
