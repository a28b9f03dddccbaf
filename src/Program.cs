using System;
using Managers;

namespace CyberDeck
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // An exception that escapes the game loop is handed to a second game that shows it,
            // instead of ending the process. The failed game is left undisposed, or the second
            // game would delete its graphics context a second time.
            try
            {
                CyberDeckGame game = new CyberDeckGame();
                game.Run();
                game.Dispose();
            }
            catch (Exception e)
            {
                using (CrashDebugGame game = new CrashDebugGame(e))
                {
                    game.Run();
                }
            }
        }
    }
}
