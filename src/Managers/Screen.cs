using System;
using Microsoft.Xna.Framework;

namespace Managers
{
    /// <summary>
    /// One screen or dialog. The ScreenManager updates it while IsActive and draws it while
    /// DrawScreen; a dialog deactivates its parent and hands control back with GoPrevious.
    /// </summary>
    public class Screen
    {
        public bool IsActive;
        public bool DrawScreen;
        public Screen PreviousScreen;

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Closes this screen and shows and activates the parent. PreviousScreen stays set, so
        /// the caller can still reach the parent afterwards.
        /// </summary>
        public void GoPrevious()
        {
            IsActive = false;
            ScreenManager.RemoveScreen(this);
            if (PreviousScreen != null)
                PreviousScreen.IsActive = PreviousScreen.DrawScreen = true;
        }

        /// <summary>
        /// Closes this screen and every parent up the chain until a screen of type t, which is
        /// shown and activated. Screens still above it in the list are closed too.
        /// </summary>
        public void GoBackTo(Type t)
        {
            Screen s = this;
            while (s != null && s.GetType() != t)
            {
                s.IsActive = false;
                ScreenManager.RemoveScreen(s);
                s = s.PreviousScreen;
            }
            if (s == null)
                return;
            ScreenManager.RemoveAbove(s);
            s.IsActive = s.DrawScreen = true;
        }
    }
}
