/*
 * Keeps a scrolling log of at most 20 coloured text lines and draws the newest ones that fit in
 * the message area, one font line apart. AddMessage word-wraps text wider than
 * ClassMatrixView.MSG_SIZE_X into several lines. Adding a line when 20 are stored drops the oldest
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;


namespace CyberDeck {
	public class ClassMessageView {
		/// <summary>
		/// The initial 100 is replaced in the constructor by the measured font line height.
		/// </summary>
		int LineSpacing = 100;
		int DisplayLines;

        struct MessageLine {
            public string Text;
            public Color TextColor;
            public MessageLine (string Str, Color Clr) {
                Text = Str;
                TextColor = Clr;
            }
        }
        List<MessageLine> Lines = new List<MessageLine>(20);

        public ClassMessageView() {
            LineSpacing = (int) GameGlobals.fnt.MeasureString("Ay").Y;
            // The number of lines the message area holds, by integer division; a 120-pixel area
            // with 20-pixel lines gives 6.
            DisplayLines = ClassMatrixView.MSG_SIZE_Y / LineSpacing;
        }
        public void Draw(SpriteBatch spriteBatch, Vector2 Pos) {
            // Starts at the oldest line that still fits on screen, or at 0 when there are fewer
            // lines than DisplayLines.
            int i = Lines.Count - DisplayLines;
            if (i < 0)
                i = 0;
            while (i < Lines.Count) {
                spriteBatch.DrawString(GameGlobals.fnt, Lines[i].Text, Pos, Lines[i].TextColor);
                Pos.Y += LineSpacing;
                i++;
            }
        }
		public void AddMessage(string Message, Color txtColor) {
			// If this message is longer than there is room for, splitting is needed
			if (GameGlobals.fnt.MeasureString(Message).X > ClassMatrixView.MSG_SIZE_X)
			{
				AddSplitMessage(Message, txtColor);
				return;
			}

            // Enforces the 20-line cap by removing the oldest line before the new one is added.
            if (Lines.Count == 20)
                Lines.RemoveAt(0);
            Lines.Add(new MessageLine(Message, txtColor));
		}
		/// <summary>
		/// Applies the same greedy wrapping as the message box, with MSG_SIZE_X as the width. Each
		/// wrapped line passes through the 20-line cap separately, so a message that wraps to more
		/// than 20 lines keeps only its last 20.
		/// </summary>
		void AddSplitMessage(string Message, Color txtColor) {
			StringBuilder LineText;
			string[] MsgWords;
			int LineLen, I;
			int WordLen, SpaceLen;

            LineText = new StringBuilder(50);
			MsgWords = Message.Split(new char[] {' '});
			LineLen = (int)GameGlobals.fnt.MeasureString(MsgWords[0]).X;
            SpaceLen = (int)GameGlobals.fnt.MeasureString(" ").X;
			I = 0;
			WordLen = 0;
			while(I < MsgWords.Length)
			{
				LineText.Append(MsgWords[I++]);
				if (I < MsgWords.Length)
					WordLen = (int)GameGlobals.fnt.MeasureString(MsgWords[I]).X;
				// 893 pixels is the same limit AddMessage uses to decide on splitting; each
				// wrapped line is added as it is, even a single word wider than that.
				while ((I < MsgWords.Length) && ((LineLen + SpaceLen + WordLen) < ClassMatrixView.MSG_SIZE_X)) {
					LineText.Append(" ");
					LineText.Append(MsgWords[I++]);
					LineLen += SpaceLen + WordLen;
					if (I < MsgWords.Length)
						WordLen = (int)GameGlobals.fnt.MeasureString(MsgWords[I]).X;
				}
				if (Lines.Count == 20)
					Lines.RemoveAt(0);
				Lines.Add(new MessageLine(LineText.ToString(), txtColor));
				LineText.Length = 0;
				// The word that did not fit starts the next line, so its measured width becomes
				// the line length.
				LineLen = WordLen;
			}
		}
        /// <summary>
        /// Clears the caller's builder after logging it, so the builder can be reused for the next
        /// message.
        /// </summary>
        public void AddMessage(StringBuilder Txt, Color txtColor) {
            AddMessage(Txt.ToString(), txtColor);
            Txt.Length = 0;
        }
	}
}
