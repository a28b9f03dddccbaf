using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Managers
{
    /// <summary>
    /// Keeps the screens in z-order (last added on top), updates the active ones and draws the
    /// visible ones.
    /// </summary>
    public static class ScreenManager
    {
        public static SpriteBatch spriteBatch;
        public static GraphicsDevice graphicsDevice;
        public static Game game;
        public static InputManager inputManager;

        internal static List<Screen> screens = new List<Screen>();

        public static void Initialize(GraphicsDevice device, InputManager input, Game theGame)
        {
            graphicsDevice = device;
            inputManager = input;
            game = theGame;
            spriteBatch = new SpriteBatch(device);
            screens.Clear();
        }

        /// <summary>
        /// Puts the screen on top. A screen already in the list stays where it is.
        /// </summary>
        public static void AddScreen(Screen screen)
        {
            if (!screens.Contains(screen))
                screens.Add(screen);
        }

        public static void RemoveScreen(Screen screen)
        {
            screens.Remove(screen);
        }

        internal static void RemoveAbove(Screen screen)
        {
            int i = screens.IndexOf(screen);
            if (i >= 0)
                screens.RemoveRange(i + 1, screens.Count - i - 1);
        }

        /// <summary>
        /// Updates the active screen in front (the last active one in the list), so a press
        /// reaches that screen alone even where a parent was re-activated under an open box. A
        /// screen added during this frame gets its first update in the next one.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            Screen front = screens.FindLast(s => s.IsActive);
            if (front != null)
                front.Update(gameTime);
        }

        public static void Draw(GameTime gameTime)
        {
            graphicsDevice.Clear(Color.Black);
            foreach (Screen s in screens.ToArray())
            {
                if (s.DrawScreen)
                    s.Draw(gameTime);
            }
        }
    }
}
