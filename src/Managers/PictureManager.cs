/*
 * Loads textures through the game's content manager and keeps them under a chosen name. Initialize
 * must run before AddPicture. Adding an existing name replaces its texture, and GetPicture throws
 * KeyNotFoundException for a name never added rather than returning null.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Managers
{
    /// <summary>
    /// Textures loaded once through the content manager and looked up by name.
    /// </summary>
    public static class PictureManager
    {
        static ContentManager content;
        static Dictionary<string, Texture2D> pictures = new Dictionary<string, Texture2D>();

        public static void Initialize(Game game)
        {
            content = game.Content;
        }

        public static void AddPicture(string assetPath, string name)
        {
            pictures[name] = content.Load<Texture2D>(assetPath);
        }

        public static Texture2D GetPicture(string name)
        {
            Texture2D tex;
            if (!pictures.TryGetValue(name, out tex))
                throw new KeyNotFoundException("No picture named " + name);
            return tex;
        }
    }
}
