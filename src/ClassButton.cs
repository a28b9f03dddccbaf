/*
 * Holds a rectangular on-screen button that draws one of three image-list frames for its state and
 * runs a stored callback on request. Callers set the frame indices with SetGraphics, then each
 * frame call Draw, use PointOnButton for hit tests and call DoAction to run the callback.
 * Visibility gates both drawing and hit testing, while the enabled flag only chooses the disabled
 * frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace CyberDeck {
    class ClassButton {
        public delegate void Action();


        public bool Visible;
        public bool Selected;
        /// <summary>
        /// Frame indices into the shared button image list: slot 0 is normal, 1 is selected and 2
        /// is disabled. All three are 0 until SetGraphics is called.
        /// </summary>
        private int[] Graphics = new int[3];
        private Rectangle Rect;
        private bool Enabled = true;
        private Action Callback;

        public bool IsEnabled {
            get {
                return Enabled;
            }
        }

        #region Constructor
        public ClassButton(Rectangle Location, Action ActionCallback, bool Visibility = false) {
            Rect = Location;
            Callback = ActionCallback;
            Visible = Visibility;
        }
        #endregion
        #region Public methods
        public void Draw(SpriteBatch spriteBatch) {
            if (!Visible) return;
            Vector2 Pos = new Vector2(Rect.X, Rect.Y);
            // Disabled takes precedence over Selected, so a disabled selected button shows slot 2.
            if (!Enabled) GameGlobals.ButtonImages.DrawImage(spriteBatch, Graphics[2], Pos);
            else if (Selected) GameGlobals.ButtonImages.DrawImage(spriteBatch, Graphics[1], Pos);
            else GameGlobals.ButtonImages.DrawImage(spriteBatch, Graphics[0], Pos);
        }
        /// <summary>
        /// Moves or resizes the button and resets its visibility; the callback, frames and enabled
        /// state are kept.
        /// </summary>
        public void Create(Rectangle Location, bool Visibility = false) {
            Rect = Location;
            Visible = Visibility;
        }
        /// <summary>
        /// The test ignores Enabled, so a disabled but visible button still reports hits.
        /// </summary>
        public bool PointOnButton(Point pt) {
            if (!Visible)
                return false;
            if (Rect.Contains(pt))
                return true;
            return false;
        }
        public void SetGraphics(int Graphic, int SelGraphic, int DisabledGraphic) {
            Graphics[0] = Graphic;
            Graphics[1] = SelGraphic;
            Graphics[2] = DisabledGraphic;
        }
        public void Enable(bool State) {
            Enabled = State;
        }
        public void DoAction() {
            // Throws rather than doing nothing when the button was built without a callback.
            if (Callback == null) throw new InvalidOperationException("A callback was not set for this button, but an attempt to call it was made.");
            Callback();
        }
        #endregion
    }
}
