using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Managers;

namespace CyberDeck
{
    /// <summary>
    /// A fixed 126 square overlay that shows the quick-slot programs for the held trigger and
    /// returns the chosen slot through the callback.
    /// </summary>
    class ClassHotKeyScreen : Managers.Screen
    {
        public delegate void Callback(int Selected);

        //Flags
        public const int HK_BCANCELS = 1;
        /// <summary>
        /// Flags are compared for equality in Update, so exactly one of these takes effect;
        /// combining them with OR matches neither.
        /// </summary>
        public const int HK_RELEASECANCELS = 2;

        //Textures
        Texture2D UL, UR, LL, LR, LS, TS, RS, BS, MID;
        Texture2D LTrigger, RTrigger;
        Texture2D DPad;

        //Textures' Positions  (all of them)
        Vector2 ULPos, URPos, LLPos, LRPos;
        Vector2[] HotKeyPos = new Vector2[ClassCharacter.NUM_HOTKEYS];
        Vector2 LTTriggerPos, RTTriggerPos;
        Vector2 DPadPos;

        //Rectangles for various positions
        Rectangle UpperRect, LowerRect, LeftRect, RightRect, MidRect;

        //Other variable
        Color Clr;
        int Flags;
        bool RTPressed, LTPressed;
        Callback ItemSelected;

        /// <summary>
        /// ClassHotKeyScreen Constructor
        /// </summary>
        /// <param name="BoxPos">Box Position</param>
        /// <param name="Parent">The Previous Screen</param>
        /// <param name="HK_Flags">Flags (HK_)</param>
        /// <param name="BackColor">The Background Color</param>
        /// <param name="ItemSelectedCallback">The delegate to handle selection</param>
        public ClassHotKeyScreen(Vector2 BoxPos, Managers.Screen Parent,
            int HK_Flags, Color BackColor, Callback ItemSelectedCallback)
        {
            // The size is fixed because every picture offset below is hard-coded for a 126 box.
            Rectangle Pos = new Rectangle((int)BoxPos.X, (int)BoxPos.Y, 126, 126);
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
            RTrigger = PictureManager.GetPicture("RightTrigger");
            LTrigger = PictureManager.GetPicture("LeftTrigger");
            DPad = PictureManager.GetPicture("D-Pad");

            //Find that trigger and D-Pad position really quick (hard-coded, sadly,
            // to avoid messing things up)
            LTTriggerPos = new Vector2(3, 3) + BoxPos;
            RTTriggerPos = new Vector2(93, 3) + BoxPos;
            DPadPos = new Vector2(48, 48) + BoxPos;

            // Slots 0 to 3 and 4 to 7 share the same four spots around the D-Pad; only the set for
            // the held trigger is drawn.
            HotKeyPos[0] = new Vector2(51, 3) + BoxPos;
            HotKeyPos[1] = new Vector2(93, 51) + BoxPos;
            HotKeyPos[2] = new Vector2(51, 93) + BoxPos;
            HotKeyPos[3] = new Vector2(3, 51) + BoxPos;

            HotKeyPos[4] = new Vector2(51, 3) + BoxPos;
            HotKeyPos[5] = new Vector2(93, 51) + BoxPos;
            HotKeyPos[6] = new Vector2(51, 93) + BoxPos;
            HotKeyPos[7] = new Vector2(3, 51) + BoxPos;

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

            //Set Fields
            Clr = BackColor;
            Flags = HK_Flags;

            //Show us.
            IsActive = true;
            DrawScreen = true;
            // The constructor shows the screen itself and adds it to the ScreenManager.
            Parent.IsActive = false;

            PreviousScreen = Parent;

            //Set the callback
            ItemSelected = ItemSelectedCallback;

            //We're outta here! (soon)
            ScreenManager.AddScreen(this);

        }


        /// <summary>
        /// Draw the Screen, you sexy thing.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            //Grab the SpriteBatch lives
            SpriteBatch sb = ScreenManager.spriteBatch;
            sb.Begin();

            //Just loads of picture drawing nowait(text)
            sb.Draw(UL, ULPos, Clr);
            sb.Draw(UR, URPos, Clr);
            sb.Draw(LL, LLPos, Clr);
            sb.Draw(LR, LRPos, Clr);
            sb.Draw(TS, UpperRect, Clr);
            sb.Draw(RS, RightRect, Clr);
            sb.Draw(BS, LowerRect, Clr);
            sb.Draw(LS, LeftRect, Clr);
            sb.Draw(MID, MidRect, Clr);
            sb.Draw(DPad, DPadPos, Color.White);
            if (RTPressed)
            {
                sb.Draw(RTrigger, RTTriggerPos, Color.White);
            }
            if (LTPressed)
            {
                sb.Draw(LTrigger, LTTriggerPos, Color.White);
            }

            //Some temp ints
            int i, limit;

            if (LTPressed)
            {
                //Draw four today, not "for" ("for" grammar teacher does not approve....)
                i = ClassCharacter.LEFT_TRIGGER;
                limit = ClassCharacter.RIGHT_TRIGGER;
            }
            else if (RTPressed)
            {
                i = ClassCharacter.RIGHT_TRIGGER;
                limit = ClassCharacter.NUM_HOTKEYS;
            }
            else
            {
                // With no trigger held i starts at or past limit, so no slots are drawn.
                i = ClassCharacter.NUM_HOTKEYS;
                limit = 0;
            }


            for (; i < limit; i++)
            {
                ClassProgram cp = GameGlobals.Character.Hotkeys[i];
                if(cp != null)
                    GameGlobals.SoftwareImages.DrawImage(sb, cp.Class, HotKeyPos[i]);
            }

            sb.End();
        }


        /// <summary>
        /// Update the screen for the port or starboard event.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            //If we aren't the top screen, go away, pest!
            if (!IsActive)
                return;

            InputManager input = ScreenManager.inputManager;

            //Update the Left, Trigger stats
            //For shiggles and giggles
            //First up, Left Trigger.
            if (input.GPTriggers().Left >= 0.5
                && input.GPTriggers().Right < 0.5)
            {
                LTPressed = true;
                RTPressed = false;
            }

            //Right Trigger
            else if (input.GPTriggers().Right >= 0.5
                && input.GPTriggers().Left < 0.5)
            {
                RTPressed = true;
                LTPressed = false;
            }

            //Neither one?
            else
                RTPressed = LTPressed = false;


            //In this variable, we handle cases where the flags require beeps to survive
            // and none have been pressed.
            if (Flags == HK_RELEASECANCELS && !RTPressed && !LTPressed)
            {
                this.GoPrevious();
            }
            //We can also handle if the flag requires B to have been hit.
            else if (Flags == HK_BCANCELS && input.GPPressed(Buttons.B))
            {
                this.GoPrevious();
            }

            //Now we can do the actual important stuff.  HA HA HA HA HA HA HA HA HA HA.
            else if (this.LTPressed || this.RTPressed)
            {
                if (input.GPPressed(Buttons.DPadUp))
                {
                    // The slot is the direction's offset plus the base for the held trigger;
                    // GoPrevious runs first, so a box the callback opens stays in front.
                    this.GoPrevious();
                    ItemSelected.Invoke(ClassCharacter.DPAD_UP + (RTPressed ? ClassCharacter.RIGHT_TRIGGER 
                        : ClassCharacter.LEFT_TRIGGER));
                }
                else if (input.GPPressed(Buttons.DPadRight))
                {
                    this.GoPrevious();
                    ItemSelected.Invoke(ClassCharacter.DPAD_RIGHT + (RTPressed ? ClassCharacter.RIGHT_TRIGGER
                        : ClassCharacter.LEFT_TRIGGER));
                }
                else if (input.GPPressed(Buttons.DPadDown))
                {
                    this.GoPrevious();
                    ItemSelected.Invoke(ClassCharacter.DPAD_DOWN + (RTPressed ? ClassCharacter.RIGHT_TRIGGER
                        : ClassCharacter.LEFT_TRIGGER));
                }
                else if (input.GPPressed(Buttons.DPadLeft))
                {
                    this.GoPrevious();
                    ItemSelected.Invoke(ClassCharacter.DPAD_LEFT + (RTPressed ? ClassCharacter.RIGHT_TRIGGER
                        : ClassCharacter.LEFT_TRIGGER));
                }
            }

        }
    }
}
