/*
 * Shows a framed panel with a randomly chosen tip, word-wrapped to the panel width, and swaps in a
 * new tip once the current one has been shown long enough. The constructor builds a five-pixel
 * frame around the inner rectangle, picks the first tip and sets its display time. Update counts
 * elapsed milliseconds and replaces the text when that time runs out. Draw paints the frame, then
 * plain images, then indexed images, then the text on top. Images added through AddImage and
 * AddIndexedImage survive tip changes, because only the text lists are cleared.
 */
using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CyberDeck
{
    class ClassTipBox : Screen
    {

        private Texture2D UL;
        private Texture2D UR;
        private Texture2D LL;
        private Texture2D LR;
        private Texture2D LS, TS, RS, BS, MID;

        private Vector2 ULPos;
        private Vector2 URPos;
        private Vector2 LLPos;
        private Vector2 LRPos;

        private Rectangle UpperRect;
        private Rectangle LowerRect;
        private Rectangle LeftRect;
        private Rectangle RightRect;
        private Rectangle MidRect;
        private Color Clr;

        private Color Fore;
        private SpriteFont Font;

        private int LineWidth;
        private int LineHeight;

        private List<string> Message = new List<string>();
        private List<Vector2> MsgPos = new List<Vector2>();
        private List<Color> MsgColor = new List<Color>();

        /// <summary>
        /// Images, ImagePos and the three indexed-image lists stay aligned because they are always
        /// added to together. Positions are stored with the panel origin already added.
        /// </summary>
        private List<Texture2D> Images = new List<Texture2D>();
        private List<Vector2> ImagePos = new List<Vector2>();
        private List<int> ImageIndices = new List<int>();
        private List<ClassImageList> ImageLists = new List<ClassImageList>();
        private List<Vector2> IndexImagePos = new List<Vector2>();

        public ClassTipBox(Rectangle Pos, Color ForeColor, Color BackColor)
        {

            UL = PictureManager.GetPicture("UpperLeft");
            UR = PictureManager.GetPicture("UpperRight");
            LL = PictureManager.GetPicture("LowerLeft");
            LR = PictureManager.GetPicture("LowerRight");
            MID = PictureManager.GetPicture("Fade");
            TS = PictureManager.GetPicture("TopSide");
            LS = PictureManager.GetPicture("LeftSide");
            RS = PictureManager.GetPicture("RightSide");
            BS = PictureManager.GetPicture("BottomSide");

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
            LineHeight = (int)Font.MeasureString("Ay").Y;
            Clr = BackColor;
            Fore = ForeColor;

            int Index = GameGlobals.Random(GameGlobals.Tips.Length);
            AddMessage(GameGlobals.Tips[Index], Vector2.Zero, Fore);
            // Each wrapped line buys seven seconds, so a tip that wraps to three lines stays for
            // 21000 ms. This replaces the 20000 set on the field before that value is ever read.
            DisplayTime = Message.Count * 7000;
            DisplayedTime = 0;
        }

        private Vector2 LocalPos;
        private int DisplayTime = 20000;
        private int DisplayedTime;

        /// <summary>
        /// Lines are filled greedily. With LineWidth 200, a 6-pixel space and words of 80, 50 and
        /// 70 pixels, the first line takes 80 + 6 + 50 = 136. Then 136 + 6 + 70 = 212 is not below
        /// 200, so the third word starts a new line whose running width is 70. A first word wider
        /// than the panel is still placed, alone on its line.
        /// </summary>
        private void AddSplitMessage(string Msg, Vector2 Pos, Color Clr)
        {
            LocalPos = Pos;
            // Newline pieces recurse with the shared LocalPos, so each piece starts below the
            // point where the previous one ended.
            if (Msg.Contains('\n'))
            {
                foreach (string s in Msg.Split('\n'))
                {
                    AddSplitMessage(s, LocalPos, Clr);
                }
            }
            else
            {
                StringBuilder Line = new StringBuilder(50);

                string[] MsgOut = Msg.Split(' ');
                int LineLen = (int)GameGlobals.fnt.MeasureString(MsgOut[0]).X;
                int x = 0;
                int WordLen = 0;
                int Spc = (int)GameGlobals.fnt.MeasureString(" ").X;
                while (x < MsgOut.Length)
                {
                    Line.Append(MsgOut[x++]);

                    WordLen = x < MsgOut.Length ? (int)GameGlobals.fnt.MeasureString(MsgOut[x]).X : 0;

                    while (x < MsgOut.Length && LineLen + Spc + WordLen < LineWidth)
                    {
                        Line.Append(" ");
                        Line.Append(MsgOut[x++]);
                        LineLen += Spc + WordLen;
                        if (x < MsgOut.Length) WordLen = (int)GameGlobals.fnt.MeasureString(MsgOut[x]).X;
                    }
                    AddString(Line.ToString(), LocalPos, Clr);
                    LocalPos.Y += LineHeight;
                    Line.Length = 0;
                    // WordLen still holds the word that failed to fit, and that word becomes the
                    // first word of the next line. At the end of the text WordLen is 0.
                    LineLen = WordLen;
                }
            }
        }
        private void AddString(string ToAdd, Vector2 Pos, Color Clr)
        {
            Message.Add(ToAdd);
            MsgPos.Add(Pos + new Vector2(MidRect.X, MidRect.Y));
            MsgColor.Add(Clr);
        }
        /// <summary>
        /// Gives the panel-relative Y just under the lowest text line, for placing content after
        /// the tip. It takes the largest stored absolute Y, adds one LineHeight and subtracts the
        /// panel top.
        /// </summary>
        public int GetNextY()
        {
            int Max = 0;
            foreach (Vector2 V in MsgPos)
            {
                if (V.Y > Max) Max = (int)V.Y;
            }
            return (Max + LineHeight) - MidRect.Y;
        }
        public void AddImage(Texture2D Pic, Vector2 Loc)
        {
            Images.Add(Pic);
            ImagePos.Add(Loc + new Vector2(MidRect.X, MidRect.Y));
        }
        public void AddIndexedImage(ClassImageList IList, Int32 IIndex, Vector2 Pos)
        {
            ImageLists.Add(IList);
            ImageIndices.Add(IIndex);
            IndexImagePos.Add(Pos + new Vector2(MidRect.X, MidRect.Y));
        }
        /// <summary>
        /// Pos is relative to the panel. Text longer than the inner width wraps onto further lines,
        /// spaced LineHeight apart.
        /// </summary>
        public void AddMessage(String Add, Vector2 Pos, Color Clr)
        {
            AddSplitMessage(Add, Pos, Clr);
        }
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch Sprite = ScreenManager.spriteBatch;
            Sprite.Begin();
            Sprite.Draw(UL, ULPos, Clr);
            Sprite.Draw(UR, URPos, Clr);
            Sprite.Draw(LL, LLPos, Clr);
            Sprite.Draw(LR, LRPos, Clr);
            Sprite.Draw(TS, UpperRect, Clr);
            Sprite.Draw(RS, RightRect, Clr);
            Sprite.Draw(BS, LowerRect, Clr);
            Sprite.Draw(LS, LeftRect, Clr);
            Sprite.Draw(MID, MidRect, Clr);

            for (int x = 0; x < Images.Count; x++)
            {
                Sprite.Draw(Images[x], ImagePos[x], Color.White);
            }

            for (int x = 0; x < ImageLists.Count; x++)
            {

                // Each indexed image is drawn by its own list, using the index chosen when it was
                // added.
                ImageLists[x].DrawImage(Sprite, ImageIndices[x], IndexImagePos[x]);
            }

            for (int x = 0; x < Message.Count; x++)
            {
                Sprite.DrawString(Font, Message[x], MsgPos[x], MsgColor[x]);
            }
            Sprite.End();

        }
        public override void Update(GameTime gameTime)
        {
            DisplayedTime += gameTime.ElapsedGameTime.Milliseconds;
            // The swap happens only once the count strictly passes DisplayTime. DisplayTime is
            // then recomputed from the new tip's own line count.
            if (DisplayedTime > DisplayTime)
            {
                Message.Clear();
                MsgColor.Clear();
                MsgPos.Clear();
                int Index = GameGlobals.Random(GameGlobals.Tips.Length);
                AddMessage(GameGlobals.Tips[Index], Vector2.Zero, Fore);
                DisplayedTime = 0;
                DisplayTime = Message.Count * 7000;
            }
        }
    }
}
