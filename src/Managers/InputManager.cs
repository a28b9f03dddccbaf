/*
 * Keeps the current and previous state of all four gamepads, read through KeyboardPad, so a new
 * press can be told from a hold. Update must run once per frame before any query: it moves each
 * current state into previous and reads a new one. The single-argument queries and the D-pad,
 * stick and trigger helpers all read the pad of CurrentPlayer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Managers
{
    /// <summary>
    /// Reads the four gamepads once a frame. The single-argument methods read CurrentPlayer's pad:
    /// GPPressed is a new press this frame, GPIsPressed a held button.
    /// </summary>
    public class InputManager
    {
        public PlayerIndex CurrentPlayer = PlayerIndex.One;

        GamePadState[] previous = new GamePadState[4];
        GamePadState[] current = new GamePadState[4];

        public void Update()
        {
            for (int i = 0; i < 4; i++)
            {
                previous[i] = current[i];
                current[i] = KeyboardPad.GetState((PlayerIndex)i);
            }
        }

        public bool GPPressed(Buttons button)
        {
            return GPPressed(CurrentPlayer, button);
        }

        public bool GPPressed(PlayerIndex player, Buttons button)
        {
            // True on one frame only: the button is down now and was up at the previous Update, so
            // a held button does not repeat.
            return current[(int)player].IsButtonDown(button) && previous[(int)player].IsButtonUp(button);
        }

        public bool GPIsPressed(Buttons button)
        {
            // No edge check: true on every frame the button stays down.
            return current[(int)CurrentPlayer].IsButtonDown(button);
        }

        public bool GPUp()
        {
            return GPPressed(Buttons.DPadUp);
        }

        public bool GPDown()
        {
            return GPPressed(Buttons.DPadDown);
        }

        public bool GPLeft()
        {
            return GPPressed(Buttons.DPadLeft);
        }

        public bool GPRight()
        {
            return GPPressed(Buttons.DPadRight);
        }

        public GamePadThumbSticks GPThumbs()
        {
            return current[(int)CurrentPlayer].ThumbSticks;
        }

        public GamePadTriggers GPTriggers()
        {
            return current[(int)CurrentPlayer].Triggers;
        }

        public GamePadTriggers Triggers
        {
            get { return GPTriggers(); }
        }
    }
}
