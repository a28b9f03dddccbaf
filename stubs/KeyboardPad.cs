// Stand-in for the Xbox 360 controller: these machines have none, so player one's pad state is
// made from the keyboard whenever no real pad is connected. Enter=A, Escape=B, X=X, Y=Y,
// Tab=Start, Backspace=Back, arrows=D-pad, W/A/S/D=left stick, I/J/K/L=right stick, Q/E=LB/RB,
// 1/3=LT/RT.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Managers
{
    /// <summary>
    /// Stands in for GamePad.GetState: player one with no connected pad gets a state built from the
    /// keyboard.
    /// </summary>
    public static class KeyboardPad
    {
        internal static Func<KeyboardState> ReadKeys = Keyboard.GetState;

        public static GamePadState GetState(PlayerIndex player)
        {
            GamePadState pad = GamePad.GetState(player);
            if (pad.IsConnected || player != PlayerIndex.One)
                return pad;
            KeyboardState k = ReadKeys();
            Buttons b = 0;
            if (k.IsKeyDown(Keys.Enter)) b |= Buttons.A;
            if (k.IsKeyDown(Keys.Escape)) b |= Buttons.B;
            if (k.IsKeyDown(Keys.X)) b |= Buttons.X;
            if (k.IsKeyDown(Keys.Y)) b |= Buttons.Y;
            if (k.IsKeyDown(Keys.Tab)) b |= Buttons.Start;
            if (k.IsKeyDown(Keys.Back)) b |= Buttons.Back;
            if (k.IsKeyDown(Keys.Q)) b |= Buttons.LeftShoulder;
            if (k.IsKeyDown(Keys.E)) b |= Buttons.RightShoulder;
            // Sticks and triggers give only whole steps (-1, 0, 1), not a real pad's analog range.
            return new GamePadState(
                new GamePadThumbSticks(Stick(k, Keys.A, Keys.D, Keys.S, Keys.W), Stick(k, Keys.J, Keys.L, Keys.K, Keys.I)),
                new GamePadTriggers(k.IsKeyDown(Keys.D1) ? 1f : 0f, k.IsKeyDown(Keys.D3) ? 1f : 0f),
                new GamePadButtons(b),
                new GamePadDPad(State(k, Keys.Up), State(k, Keys.Down), State(k, Keys.Left), State(k, Keys.Right)));
        }

        static Vector2 Stick(KeyboardState k, Keys left, Keys right, Keys down, Keys up)
        {
            return new Vector2((k.IsKeyDown(right) ? 1 : 0) - (k.IsKeyDown(left) ? 1 : 0),
                (k.IsKeyDown(up) ? 1 : 0) - (k.IsKeyDown(down) ? 1 : 0));
        }

        static ButtonState State(KeyboardState k, Keys key)
        {
            return k.IsKeyDown(key) ? ButtonState.Pressed : ButtonState.Released;
        }
    }
}
