/*
 * Draws a framed panel that lists the top ten high scores. The constructor fetches nine border and
 * fill pictures and lays out a five-pixel frame around the given rectangle. Update then clears the
 * previous text and rebuilds every line from GameData.GlobalScores, and Draw paints the frame and
 * then the text. Text positions are given relative to the panel and turned into screen coordinates
 * as they are stored, so Message, MsgPos and MsgColor grow together and share indices.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Managers;

namespace CyberDeck
{
    class ClassHiScore : Screen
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


        private List<string> Message = new List<string>();
        private List<Vector2> MsgPos = new List<Vector2>();
        private List<Color> MsgColor = new List<Color>();

        private int LineWidth;
        private int LineHeight;

        /// <summary>
        /// Pos is the inner area, and the frame sits outside it. For Pos (100, 50, 200, 150) the
        /// corners land at (95, 45), (300, 45), (95, 200) and (300, 200), and the top strip covers
        /// (100, 45, 200, 5). LineWidth becomes the inner width, which is used both as the wrap
        /// width and for placing columns.
        /// </summary>
        public ClassHiScore(Rectangle Pos, Color ForeColor, Color BackColor)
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
        }

        /// <summary>
        /// Shared write position for AddSplitMessage. Because it is a field, the recursive calls
        /// for newline-separated pieces move it down, and the caller's loop passes the new value on
        /// to the next piece.
        /// </summary>
        private Vector2 LocalPos;

        private void AddSplitMessage(string Msg, Vector2 Pos, Color Clr)
        {
            LocalPos = Pos;
            // Each newline piece is wrapped on its own, below the previous one. An empty piece,
            // such as two newlines in a row produce, still adds an empty line and moves down one
            // LineHeight.
            if (Msg.Contains("\n"))
            {
                foreach (string s in Msg.Split('\n'))
                {
                    AddSplitMessage(s, LocalPos, Clr);
                }
            }
            else
            {
                System.Text.StringBuilder Line = new System.Text.StringBuilder(50);

                string[] MsgOut = Msg.Split(' ');
                // LineLen holds the running pixel width of the current line. It starts with the
                // first word, and that word is always placed even if it is wider than LineWidth.
                int LineLen = (int)GameGlobals.fnt.MeasureString(MsgOut[0]).X;
                int x = 0;
                int WordLen = 0;
                int Spc = (int)GameGlobals.fnt.MeasureString(" ").X;
                while (x < MsgOut.Length)
                {
                    Line.Append(MsgOut[x++]);

                    WordLen = x < MsgOut.Length ? (int)GameGlobals.fnt.MeasureString(MsgOut[x]).X : 0;

                    // A word joins the line only if the width with a space and the word stays
                    // strictly below LineWidth. For example, with LineWidth 300, LineLen 250, Spc 8
                    // and a 42-pixel word, 300 is not below 300, so the word wraps.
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
                    // The next line starts with the width of the word that did not fit. When the
                    // text is used up, WordLen is 0 and the loop exits.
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
        /// Returns the panel-relative Y just below the lowest stored line. With MidRect.Y 50,
        /// LineHeight 20 and lines at relative 0 and 20, the largest absolute Y is 70 and the
        /// result is 90 - 50 = 40. With no lines, Max stays 0 and the result is LineHeight minus
        /// MidRect.Y.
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
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch Sprite = ScreenManager.spriteBatch;
            // The frame and fill go first, so each text line is painted over them. All frame
            // pieces share the BackColor tint.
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

            for (int x = 0; x < Message.Count; x++)
            {
                Sprite.DrawString(Font, Message[x], MsgPos[x], MsgColor[x]);
            }
            Sprite.End();

        }
        public override void Update(GameTime gameTime)
        {
            Message.Clear();
            MsgColor.Clear();
            MsgPos.Clear();
            // The title is centred on the inner width: LineWidth 300 and a 120-pixel title give x
            // = 150 - 60 = 90.
            AddString("High Scores", new Vector2((int)((LineWidth / 2) - (Font.MeasureString("High Scores").X / 2)), 0), Color.DarkGreen);
            for (int x = 0; x < 10; x++)
            {
                Color c = Color.Black;
                // Any row whose Tag equals the current Player.Name is drawn light blue, so every
                // row with a matching tag is highlighted.
                if (Player.Name == GameData.GlobalScores[x].Tag) c = Color.LightBlue;
                // Rows begin at the third line (index plus two), which leaves one blank line under
                // the title. The loop reads entries 0 to 9, so GlobalScores needs at least ten of
                // them. Columns sit at 0, a third and three quarters of the width, which is 0, 100
                // and 225 for a 300-pixel panel.
                AddString(GameData.GlobalScores[x].Tag, new Vector2(0, (x + 2) * LineHeight), c);
                AddString(GameData.GlobalScores[x].Character, new Vector2(LineWidth / 3, (x + 2) * LineHeight), c);
                AddString(GameData.GlobalScores[x].Score.ToString(), new Vector2((3 * LineWidth / 4), (x + 2) * LineHeight), c);
            }
        }

    }
}
