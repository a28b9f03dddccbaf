// Stand-in for the Xbox 360 gamer services (Microsoft.Xna.Framework.GamerServices), which MonoGame
// lacks: the trial flag (always trial: the game was not bought here; only a test's own call may set
// it), one local profile signed in on player one with the OS user name as gamertag and no purchase
// privilege, and the Guide's keyboard as a plain text entry typed in the game window.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerPrivileges
    {
        public bool AllowPurchaseContent
        {
            get { return false; }
        }
    }

    public class Gamer
    {
        public string Gamertag;

        static readonly List<SignedInGamer> signedIn = new List<SignedInGamer>
        {
            new SignedInGamer { Gamertag = Environment.UserName, PlayerIndex = PlayerIndex.One }
        };

        public static IEnumerable<SignedInGamer> SignedInGamers
        {
            get { return signedIn; }
        }
    }

    public class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex;
        public readonly GamerPrivileges Privileges = new GamerPrivileges();
    }

    /// <summary>
    /// The result of a keyboard entry: Text is null when it was cancelled.
    /// </summary>
    class KeyboardEntry : IAsyncResult
    {
        public string Title;
        public string Text;
        public AsyncCallback Callback;
        public object AsyncState { get; set; }
        public WaitHandle AsyncWaitHandle { get { return null; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get; set; }
    }

    public static class Guide
    {
        static bool isTrialMode = true;
        internal static KeyboardEntry entry;

        public static bool IsTrialMode
        {
            get { return isTrialMode; }
        }

        /// <summary>
        /// For tests only: the game itself never leaves trial mode here.
        /// </summary>
        internal static void SetTrialModeForTest(bool trial)
        {
            isTrialMode = trial;
        }

        public static bool IsVisible
        {
            get { return entry != null; }
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            if (entry != null)
                throw new InvalidOperationException("The keyboard entry is already open.");
            entry = new KeyboardEntry { Title = title, Text = defaultText ?? "", Callback = callback, AsyncState = state };
            return entry;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((KeyboardEntry)result).Text;
        }

        /// <summary>
        /// Closes the entry with the typed text (or null when cancelled) and runs the callback
        /// once IsVisible is false again.
        /// </summary>
        internal static void Finish(bool accepted)
        {
            KeyboardEntry done = entry;
            entry = null;
            if (!accepted)
                done.Text = null;
            done.IsCompleted = true;
            if (done.Callback != null)
                done.Callback(done);
        }
    }

    /// <summary>
    /// Hosts the keyboard entry: characters typed in the game window edit the text, Backspace
    /// deletes, and releasing Enter accepts or Escape cancels (on release, so the key is not seen
    /// again by the game as a new button press). The entry is drawn over the game.
    /// </summary>
    public class GamerServicesComponent : DrawableGameComponent
    {
        SpriteBatch batch;
        SpriteFont font;
        Texture2D white;
        KeyboardState last;
        Keys? closing;
        KeyboardEntry seen;

        public GamerServicesComponent(Game game)
            : base(game)
        {
            DrawOrder = int.MaxValue;
            game.Window.TextInput += OnTextInput;
        }

        protected override void LoadContent()
        {
            batch = new SpriteBatch(GraphicsDevice);
            font = Game.Content.Load<SpriteFont>("Fonts/BlueHighway20");
            white = new Texture2D(GraphicsDevice, 1, 1);
            white.SetData(new[] { Color.White });
        }

        void OnTextInput(object sender, TextInputEventArgs e)
        {
            if (Guide.entry != null && closing == null && !char.IsControl(e.Character))
                Guide.entry.Text += e.Character;
        }

        public override void Update(GameTime gameTime)
        {
            KeyboardState now = Keyboard.GetState();
            KeyboardEntry entry = Guide.entry;
            if (entry != seen)
            {
                // A new entry ignores the keys already held when it opened.
                seen = entry;
                closing = null;
            }
            else if (entry != null)
            {
                if (closing == null && now.IsKeyDown(Keys.Back) && last.IsKeyUp(Keys.Back) && entry.Text.Length > 0)
                    entry.Text = entry.Text.Substring(0, entry.Text.Length - 1);
                foreach (Keys k in new[] { Keys.Enter, Keys.Escape })
                {
                    if (closing == null && now.IsKeyDown(k) && last.IsKeyUp(k))
                        closing = k;
                    else if (closing == k && now.IsKeyUp(k))
                    {
                        closing = null;
                        Guide.Finish(k == Keys.Enter);
                        break;
                    }
                }
            }
            last = now;
        }

        public override void Draw(GameTime gameTime)
        {
            KeyboardEntry entry = Guide.entry;
            if (entry == null)
                return;
            Rectangle box = new Rectangle(240, 280, 800, 160);
            batch.Begin();
            batch.Draw(white, box, Color.Black * 0.9f);
            batch.DrawString(font, entry.Title, new Vector2(box.X + 20, box.Y + 20), Color.LightGreen);
            batch.DrawString(font, entry.Text + "_", new Vector2(box.X + 20, box.Y + 70), Color.White);
            batch.DrawString(font, "Enter accepts, Escape cancels", new Vector2(box.X + 20, box.Y + 115), Color.Gray);
            batch.End();
        }
    }
}
