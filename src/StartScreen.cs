/*
 * Runs the title screen. The opening text is revealed one letter at a time with a typing sound, a
 * "Press Start" prompt pulses between red and yellow, and pressing A on any of the four gamepads
 * starts a fade to black. Initialize must run first, because it loads the prompt font, wraps
 * GameGlobals.Opening into Message and counts MaxLetters for the reveal. When the fade is complete
 * and Player reports ready, Update deactivates this screen and pushes the main menu, with an
 * adjust screen over it if no stored "Adjust" file exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Managers;

namespace CyberDeck
{
    class StartScreen : Screen
    {
        private int TimeBetweenLetters = 75;
        private float OpacityPercent = 100f;
        /// <summary>
        /// TextDirection is 0 while the prompt's green channel TextColor falls toward 0 (red), and
        /// 1 while it climbs back to 255 (yellow). TextTiming is the number of milliseconds for
        /// each half of that swing.
        /// </summary>
        private int TextDirection = 0;
        private float TextColor = 255f;
        private float TextTiming = 1000f;
        private bool Fading = false;
        private float showmilliseconds = 3000f;

        /// <summary>
        /// Restores the fade and the letter reveal to their starting state. The prompt pulse, the
        /// letter interval and the wrapped text are left as they are.
        /// </summary>
        public void Reset()
        {
            OpacityPercent = 100f;
            Fading = false;
            TimePassed = 0;

            LettersToDraw = 0;
        }
        /// <summary>
        /// The getter scales the base duration by the remaining opacity, so it gives 3000 at 100
        /// percent and only 300 at 10 percent. Update divides by it, so each frame removes more
        /// opacity as the fade goes on: a 16 ms frame takes off about 0.53 at the start but about
        /// 5.3 near the end. Setting this property also starts the fade.
        /// </summary>
        public float ShowMilliseconds
        {
            get { return showmilliseconds / 100f * OpacityPercent; }
            set
            {
                showmilliseconds = value;
                Fading = true;
            }
        }
        private Texture2D Start;
        private SpriteFont fnt;

        private Vector2 LocalPos = Vector2.Zero;

        private int LineHeight = (int)GameGlobals.largerFnt.MeasureString("Ay").Y;
        private int LineWidth = 800;

        private List<string> Message = new List<string>();
        private List<Vector2> MsgPos = new List<Vector2>();
        private List<Color> MsgColor = new List<Color>();

        public void Initialize()
        {
            ContentManager cont = ScreenManager.game.Content;
            Start = cont.Load<Texture2D>("ScreenImages/PressStart");
            fnt = cont.Load<SpriteFont>("Fonts/Augustus24");
            AddSplitMessage(GameGlobals.Opening, Vector2.Zero, Color.White);

            // MaxLetters is the sum of the wrapped line lengths, so neither the spaces dropped at
            // wrap points nor the newline characters are counted. Update uses it to cap
            // LettersToDraw.
            MaxLetters = 0;
            foreach (string m in Message)
            {

                MaxLetters += m.Length;
            }

            Rectangle Safe = ScreenManager.graphicsDevice.Viewport.TitleSafeArea;
            MusicManager.NotifyPosition = new Vector2(640f, Safe.Top + 40);
        }

        private int LettersToDraw;

        private int TimePassed;
        private int MaxLetters;

        public override void Update(GameTime gameTime)
        {

            //Timing out the characters
            if (IsActive)
            {
                TimePassed += gameTime.ElapsedGameTime.Milliseconds;
                // At most one letter is revealed per frame, however much time has built up. The
                // typing sound plays only while letters are still being added, and once the cap is
                // reached it stays silent.
                if (TimePassed >= TimeBetweenLetters)
                {
                    LettersToDraw++;
                    if (LettersToDraw > MaxLetters) LettersToDraw = MaxLetters;
                    else SoundManager.PlaySound("Type");
                    TimeBetweenLetters = 50 + GameGlobals.Random(50);
                    TimePassed = 0;
                }

                if (TextDirection == 0)
                {
                    // The green channel moves 255 / 1000 per millisecond, about 4 per 16 ms frame,
                    // so a full red-yellow-red pulse takes two seconds.
                    TextColor -= (255f / TextTiming) * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (TextColor <= 0)
                    {
                        TextColor = 0;
                        TextDirection = 1;
                    }
                }
                else
                {
                    TextColor += (255f / TextTiming) * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (TextColor >= 255)
                    {
                        TextColor = 255;
                        TextDirection = 0;
                    }
                }
                if (!Fading)
                {
                    // The !Fading test in the loop condition stops at the first gamepad found
                    // pressing A, so that pad becomes CurrentPlayer.
                    for (PlayerIndex x = PlayerIndex.One; x <= PlayerIndex.Four && !Fading; x++)
                    {
                        if (ScreenManager.inputManager.GPPressed(x, Buttons.A))
                        {
                            ScreenManager.inputManager.CurrentPlayer = x;
                            Player.Initialize();
                            Fading = true;
                        }
                    }
                }
                else
                {
                    OpacityPercent -= (100f / ShowMilliseconds) * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (OpacityPercent < 0) OpacityPercent = 0;
                    if (OpacityPercent <= 0 && Player.IsReady)
                    {
                        ClassMainMenu MainMenu = new ClassMainMenu();
                        MainMenu.IsActive = true;
                        MainMenu.DrawScreen = true;
                        IsActive = false;
                        DrawScreen = false;

                        MainMenu.PreviousScreen = this;

                        ScreenManager.AddScreen(MainMenu);

                        // Without a stored "Adjust" file, an adjust screen is pushed above the
                        // menu and the menu is set inactive. adjust.PreviousScreen points back to
                        // the menu, and Player.WriteAdjust is handed to the adjust screen.
                        if (!Player.IsolatedFileExists("Adjust"))
                        {

                            AdjustScreen adjust = new AdjustScreen(PictureManager.GetPicture("Adjust"), Player.WriteAdjust);
                            adjust.DrawScreen = true;
                            adjust.IsActive = true;
                            MainMenu.IsActive = false;
                            adjust.PreviousScreen = MainMenu;
                            ScreenManager.AddScreen(adjust);
                        }
                        else
                        {
                            Player.ReadAdjust();
                        }

                        SoundManager.StopAll();

                        if (Guide.IsTrialMode)
                        {
                            bool CanPurchase = Player.CanPurchase;
                        }
                        IsActive = false;
                        DrawScreen = false;

                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Game game = ((CyberDeckGame)ScreenManager.game);
            SpriteBatch Sprite = ScreenManager.spriteBatch;

            int Width = 0;
            int Height = 0;

            Vector2 MidPos;
            Vector2 TextSize;

            game.GraphicsDevice.Clear(Color.Black);

            Sprite.Begin();


            Width = game.GraphicsDevice.Viewport.Width;
            Height = game.GraphicsDevice.Viewport.Height;

            TextSize = fnt.MeasureString("Press Start");
            MidPos = new Vector2(game.GraphicsDevice.Viewport.Width / 2, 600);
            TextSize /= 2;
            // Centres the prompt horizontally around y 600. For example, a 200 by 40 text on a
            // 1280-wide viewport starts at (540, 580).
            MidPos -= TextSize;
            Sprite.DrawString(fnt, "Press Start", MidPos, new Color(255, (int)TextColor, 0));
            MidPos.X -= (PictureManager.GetPicture("Start").Width + 3);
            // TextSize is already halved, so this centres the icon on the text line. Text from 580
            // to 620 and a 32-pixel icon give y = 580 + 20 - 16 = 584, so the icon spans 584 to
            // 616. The icon ends 3 pixels left of the text.
            MidPos.Y += (TextSize.Y - PictureManager.GetPicture("Start").Height / 2);

            Sprite.Draw(PictureManager.GetPicture("Start"), MidPos, Color.White);

            int drawn = 0;
            int line = 0;

            // Whole lines are drawn until the letter budget runs out, then part of the next line.
            // LettersToDraw never exceeds MaxLetters, so line stays in range.
            while (drawn < LettersToDraw)
            {
                // With lines of 10 and 8 letters and LettersToDraw at 13, the first line is drawn
                // whole and the second as its first 3 letters.
                if (LettersToDraw - drawn >= Message[line].Length)
                {
                    drawn += Message[line].Length;
                    Sprite.DrawString(GameGlobals.largerFnt, Message[line], MsgPos[line], MsgColor[line]);
                }
                else
                {
                    Sprite.DrawString(GameGlobals.largerFnt, Message[line].Substring(0, LettersToDraw - drawn), MsgPos[line], MsgColor[line]);
                    drawn = LettersToDraw;
                }
                line++;
            }

            if (Fading == true)
            {
                Color FadeColor = new Color();
                float Percent = 100f - OpacityPercent;
                // Overlay alpha rises as OpacityPercent falls: at 25 percent it is 75 * 255 / 100
                // = 191. The default Color is zero in every channel and only alpha is set, so the
                // overlay darkens toward black.
                float Opacity = (Percent * 255) / 100;
                if (Opacity < 0) Opacity = 0;
                if (Opacity > 255) Opacity = 255;
                FadeColor.A = (byte)Opacity;
                Width = ScreenManager.graphicsDevice.Viewport.Width;
                Height = ScreenManager.graphicsDevice.Viewport.Height;

                Sprite.Draw(PictureManager.GetPicture("Fade"), new Rectangle(0, 0, Width, Height), FadeColor);
            }

            Sprite.End();
            base.Draw(gameTime); ;
        }

        private void AddSplitMessage(string Msg, Vector2 Pos, Color Clr)
        {
            LocalPos = Pos;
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
                int LineLen = (int)GameGlobals.largerFnt.MeasureString(MsgOut[0]).X;
                int x = 0;
                int WordLen = 0;
                int Spc = (int)GameGlobals.largerFnt.MeasureString(" ").X;
                while (x < MsgOut.Length)
                {
                    Line.Append(MsgOut[x++]);

                    WordLen = x < MsgOut.Length ? (int)GameGlobals.largerFnt.MeasureString(MsgOut[x]).X : 0;

                    while (x < MsgOut.Length && LineLen + Spc + WordLen < LineWidth)
                    {
                        Line.Append(" ");
                        Line.Append(MsgOut[x++]);
                        LineLen += Spc + WordLen;
                        if (x < MsgOut.Length) WordLen = (int)GameGlobals.largerFnt.MeasureString(MsgOut[x]).X;
                    }
                    AddString(Line.ToString(), LocalPos, Clr);
                    LocalPos.Y += LineHeight;
                    Line.Length = 0;
                    LineLen = WordLen;
                }
            }
        }
        /// <summary>
        /// Start-screen lines use a fixed offset from the top-left of the screen rather than a
        /// panel origin. Line n of the opening therefore sits at x 140 and y 100 + n * LineHeight.
        /// </summary>
        private void AddString(string ToAdd, Vector2 Pos, Color Clr)
        {
            Message.Add(ToAdd);
            MsgPos.Add(Pos + new Vector2(140, 100));
            MsgColor.Add(Clr);
        }

    }
}
