using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CyberDeck;
using Managers;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CyberDeck.Tests
{
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// Boots the real game once (window under Xvfb, content loaded, logo screen added), with its
    /// isolated storage in a fresh folder. Every test class that uses it is in collection "Game".
    /// </summary>
    public class GameFixture : IDisposable
    {
        public readonly CyberDeckGame Game;

        public GameFixture()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("cyberdeck").FullName);
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Game = new CyberDeckGame();
            Game.RunOneFrame();
            // The same rolls on every run, so a test's bounded retries come out the same way.
            GameGlobals.rnd = new Random(1);
        }

        /// <summary>Runs n frames of the game loop.</summary>
        public void Frame(int n = 1)
        {
            for (int i = 0; i < n; i++)
                Game.RunOneFrame();
        }

        /// <summary>Presses the keys (the controller stand-in's mapping) for one frame, then releases them for one.</summary>
        public void Press(params Keys[] keys)
        {
            KeyboardPad.ReadKeys = () => new KeyboardState(keys);
            try
            {
                Frame();
            }
            finally
            {
                KeyboardPad.ReadKeys = () => new KeyboardState();
            }
            Frame();
        }

        /// <summary>Leaves only the given screen, active and drawn, and no tutorial step waiting.</summary>
        public T Show<T>(T screen) where T : Screen
        {
            ClassTutorial.CheckStep = null;
            ScreenManager.screens.Clear();
            screen.IsActive = screen.DrawScreen = true;
            ScreenManager.AddScreen(screen);
            return screen;
        }

        /// <summary>The screen on top of the list.</summary>
        public Screen Top
        {
            get { return ScreenManager.screens.LastOrDefault(); }
        }

        /// <summary>A screen's private field, such as the text it draws.</summary>
        public static T Field<T>(object screen, string name)
        {
            return (T)screen.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
        }

        public void SetTrialMode(bool trial)
        {
            Guide.SetTrialModeForTest(trial);
        }

        public void Dispose()
        {
            Guide.SetTrialModeForTest(true);
            Game.Dispose();
        }
    }
}
