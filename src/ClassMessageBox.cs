/*
 * Builds a modal dialog screen: a bordered background box with word-wrapped text, optional
 * pictures and up to two gamepad prompts, A for Yes/OK and B for No/Cancel. The constructor loads
 * the frame textures and computes every border and button position from the given rectangle. It
 * then wraps the message, deactivates the parent, records it as PreviousScreen and registers
 * itself with ScreenManager. Content added later through AddMessage, AddImage and AddIndexedImage
 * is given relative to the box and turned into screen coordinates when stored. Update waits for A
 * or B, calls GoPrevious and only then runs the matching callback.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;


namespace CyberDeck {
    class ClassMessageBox : Screen {
        public delegate void Callback();


        /// <summary>
        /// These are bit flags combined with |. When both are set, Yes outranks OK for the A slot
        /// and No outranks Cancel for the B slot.
        /// </summary>
        public const int MB_OK = 0x01;
        public const int MB_CANCEL = 0x02;
        public const int MB_YES = 0x04;
        public const int MB_NO = 0x08;
        public const int MB_OKCANCEL = (MB_OK | MB_CANCEL);
        public const int MB_YESNO = (MB_YES | MB_NO);

        Texture2D UL, UR, LL, LR, LS, TS, RS, BS, MID;
        Texture2D AButton, BButton;
        Vector2 ULPos, URPos, LLPos, LRPos, AButtonPos, BButtonPos, AButtonTextPos, BButtonTextPos;
        string AButtonText, BButtonText;
        Rectangle UpperRect, LowerRect, LeftRect, RightRect, MidRect;
        Color Clr, Fore;
        int Flags;
        SpriteFont Font;
        /// <summary>
        /// These are parallel lists. Entry i of Message, MsgPos and MsgColor describes one text
        /// line, and ImageLists, ImageIndices and IndexImagePos line up the same way. Stored
        /// positions are already absolute screen coordinates.
        /// </summary>
        List<string> Message = new List<string>();
        List<Vector2> MsgPos = new List<Vector2>();
        List<Color> MsgColor = new List<Color>();
        List<Texture2D> Images = new List<Texture2D>();
        List<Vector2> ImagePos = new List<Vector2>();
        List<int> ImageIndices = new List<int>();
        List<ClassImageList> ImageLists = new List<ClassImageList>();
        List<Vector2> IndexImagePos = new List<Vector2>();
        Callback APressed = null, BPressed = null;
        /// <summary>
        /// The wrap width in pixels, equal to the box width.
        /// </summary>
        int LineWidth;
        int LineHeight;
        /// <summary>
        /// The running insertion point relative to the box's top-left. It moves down by LineHeight
        /// for each wrapped line, so the recursive call for each newline-separated part continues
        /// below the previous part.
        /// </summary>
        Vector2 LocalPos;

        public ClassMessageBox(Rectangle Pos, string Msg, Color ForeColor, Color BackColor, int DlgFlags, Screen Parent, Callback YesOkCallback=null, Callback NoCancelCallback=null) {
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

            // The frame pieces are 5 pixels thick and sit outside Pos, with the four sides
            // stretched along its edges. For Pos (440,260,400,200), UL is drawn at (435,255) and
            // LR at (840,460).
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
            // The height of a string with a capital and a descender, used as the line advance.
            LineHeight = (int)Font.MeasureString("Ay").Y;
            Clr = BackColor;
            Fore = ForeColor;
            if (Msg != null)
                AddSplitMessage(Msg, new Vector2(0, 0), Fore);
            APressed = YesOkCallback;
            BPressed = NoCancelCallback;

            Flags = DlgFlags;
            if ((Flags & MB_YES) != 0)
            {
                // The A prompt sits inside the box at the left edge, 32 pixels above the bottom,
                // with its label 32 pixels to the right of the icon.
                AButtonPos = new Vector2(Pos.X, Pos.Y + Pos.Height - 32);
                AButtonText = "Yes";
                AButtonTextPos = new Vector2(AButtonPos.X + 32, AButtonPos.Y);
            }
            else if ((Flags & MB_OK) != 0)
            {
                AButtonPos = new Vector2(Pos.X, Pos.Y + Pos.Height - 32);
                AButtonText = "OK";
                AButtonTextPos = new Vector2(AButtonPos.X + 32, AButtonPos.Y);
            }
            else
                AButtonPos = Vector2.Zero;
            if ((Flags & MB_NO) != 0)
            {
                BButtonPos = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height - 32);
                BButtonText = "No";
                // The B prompt is right-aligned. It starts at the right edge minus the label width
                // minus 32 for the icon, so a right edge of 840 and a 50-pixel "No" give X = 758
                // with the label at 790.
                BButtonPos.X -= (Font.MeasureString(BButtonText).X + 32);
                BButtonTextPos = new Vector2(BButtonPos.X + 32, BButtonPos.Y);
            }
            else if ((Flags & MB_CANCEL) != 0)
            {
                BButtonPos = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height - 32);
                BButtonText = "Cancel";
                BButtonPos.X -= (Font.MeasureString(BButtonText).X + 32);
                BButtonTextPos = new Vector2(BButtonPos.X + 32, BButtonPos.Y);
            }
            else
                BButtonPos = Vector2.Zero;

            // The box becomes active and the parent inactive. The parent is stored as
            // PreviousScreen for the GoPrevious call in Update.
            IsActive = true;
            DrawScreen = true;
            Parent.IsActive = false;
            this.PreviousScreen = Parent;
            ScreenManager.AddScreen(this);
        }

        /// <summary>
        /// Greedily word-wraps Msg into lines narrower than LineWidth, starting at the box-relative
        /// Pos. Text containing '\n' is split and each part is wrapped recursively from the current
        /// LocalPos, so the parts stack. Each line gets at least one word, so a word wider than the
        /// box is added unbroken. An empty string still adds one blank line and advances LocalPos.
        /// </summary>
        void AddSplitMessage(string Msg, Vector2 Pos, Color Clr) {
            LocalPos = Pos;
            if (Msg.Contains("\n")) {
                string[] Splits = Msg.Split(new char[] { '\n' });
                foreach (string s in Splits) {
                    AddSplitMessage(s, LocalPos, Clr);
                }
                return;
            }
            StringBuilder LineText = new StringBuilder(50);
            string[] MsgWords = Msg.Split(new char[] { ' ' });
            // LineLen starts as the first word's width because the outer loop appends that word
            // before it measures the next one.
            int LineLen = (int)GameGlobals.fnt.MeasureString(MsgWords[0]).X;
            int I = 0;
            int WordLen = 0;
            int SpaceLen = (int)GameGlobals.fnt.MeasureString(" ").X;
            while (I < MsgWords.Length) {
                LineText.Append(MsgWords[I++]);
                if (I < MsgWords.Length)
                    WordLen = (int)GameGlobals.fnt.MeasureString(MsgWords[I]).X;
                // The comparison is strictly less than, so a line that would exactly fill
                // LineWidth wraps instead.
                while ((I < MsgWords.Length) && ((LineLen + SpaceLen + WordLen) < LineWidth)) {
                    LineText.Append(" ");
                    LineText.Append(MsgWords[I++]);
                    LineLen += SpaceLen + WordLen;
                    if (I < MsgWords.Length)
                        WordLen = (int)GameGlobals.fnt.MeasureString(MsgWords[I]).X;
                }
                AddString(LineText.ToString(), LocalPos, Clr);
                LocalPos.Y += LineHeight;
                LineText.Length = 0;
                // The word that did not fit starts the next line, so its already measured width
                // becomes the new line length.
                LineLen = WordLen;
            }
        }

        void AddString(string ToAdd, Vector2 Pos, Color Clr) {
            Message.Add(ToAdd);
            // Converts the box-relative offset into screen coordinates.
            MsgPos.Add(Pos + new Vector2(MidRect.X, MidRect.Y));
            MsgColor.Add(Clr);
        }

        /// <summary>
        /// Returns the box-relative Y just below the lowest text line, so callers can place further
        /// content underneath. For MidRect.Y 260, a lowest line at 300 and LineHeight 20, the
        /// result is 60.
        /// </summary>
        public int GetNextY() {
            int YPos = 0;
            foreach (Vector2 pt in MsgPos) {
                if (pt.Y > YPos)
                    YPos = (int) pt.Y;
            }
            return YPos + LineHeight - MidRect.Y;
        }

        public void AddImage(Texture2D Pic, Vector2 Loc) {
            Images.Add(Pic);
            ImagePos.Add(Loc + new Vector2(MidRect.X, MidRect.Y));
        }
        public void AddIndexedImage(ClassImageList IList, int IIndex, Vector2 Pos) {
            ImageLists.Add(IList);
            ImageIndices.Add(IIndex);
            IndexImagePos.Add(Pos + new Vector2(MidRect.X, MidRect.Y));
        }
        /// <summary>
        /// AddSplitMessage resets LocalPos to Pos, so each call starts at the given position and
        /// not after earlier text; GetNextY supplies a position below the existing text.
        /// </summary>
        public void AddMessage(string Add, Vector2 Pos, Color Clr) {
            AddSplitMessage(Add, Pos, Clr);
        }

        /// <summary>
        /// The draw order sets the layering: frame and background first, tinted with the back
        /// colour, then plain images, indexed images and text, with the button prompts on top.
        /// </summary>
        public override void Draw(GameTime gameTime) {
            SpriteBatch spriteBatch = ScreenManager.spriteBatch;
            spriteBatch.Begin();
            spriteBatch.Draw(UL, ULPos, Clr);
            spriteBatch.Draw(UR, URPos, Clr);
            spriteBatch.Draw(LL, LLPos, Clr);
            spriteBatch.Draw(LR, LRPos, Clr);
            spriteBatch.Draw(TS, UpperRect, Clr);
            spriteBatch.Draw(RS, RightRect, Clr);
            spriteBatch.Draw(BS, LowerRect, Clr);
            spriteBatch.Draw(LS, LeftRect, Clr);
            spriteBatch.Draw(MID, MidRect, Clr);
            for (int i = 0; i < Images.Count; i++)
            {
                spriteBatch.Draw(Images[i], ImagePos[i], Color.White);
            }
            for (int i = 0; i < ImageLists.Count; i++)
            {
                ImageLists[i].DrawImage(spriteBatch, ImageIndices[i], IndexImagePos[i]);
            }
            for (int i = 0; i < Message.Count; i++) {
                spriteBatch.DrawString(Font, Message[i], MsgPos[i], MsgColor[i]);
            }
            if (AButtonPos != Vector2.Zero) {
                spriteBatch.Draw(AButton, AButtonPos, Color.White);
                spriteBatch.DrawString(Font, AButtonText, AButtonTextPos, Fore);
            }
            if (BButtonPos != Vector2.Zero) {
                spriteBatch.Draw(BButton, BButtonPos, Color.White);
                spriteBatch.DrawString(Font, BButtonText, BButtonTextPos, Fore);
            }
            spriteBatch.End();
        }
        /// <summary>
        /// Runs base.Update first, then ignores input while inactive. A is checked before B, so
        /// when both are pressed in the same frame A wins.
        /// </summary>
        public override void Update(GameTime gameTime) {
            bool Exiting = false;
            Callback Action=null;
            base.Update(gameTime);
            if (!IsActive) return;
            InputManager inMang = ScreenManager.inputManager;
            if ((AButtonPos != Vector2.Zero) && inMang.GPPressed(Buttons.A))
            {
                Exiting = true;
                Action = APressed;
            }
            else if ((BButtonPos != Vector2.Zero) && inMang.GPPressed(Buttons.B))
            {
                Exiting = true;
                Action = BPressed;
            }
            if (Exiting)
            {
                // The callback runs after GoPrevious, so it acts with the box already dismissed.
                GoPrevious();
                if (Action != null)
                    Action();
            }
        }
    }
}
