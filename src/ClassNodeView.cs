/*
 * Draws the character's current node into a SpriteBatch whose Begin the caller has already called.
 * It draws the background picked by node type, then a connector for each adjacent node that
 * exists, then every ICE in the current list, then the character. If an ICE is targeted, it also
 * draws a marker at GameGlobals.TargetLoc.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Managers;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;

namespace CyberDeck
{
    public class ClassNodeView
    {
        Vector2[] LineLocs;
        public ClassNodeView()
        {
            // Connector offsets from Pos: index 0 is on the top edge, 1 on the right, 2 on the
            // bottom and 3 on the left. Even indices use NodeNS and odd indices use NodeEW.
            LineLocs = new Vector2[] { new Vector2(161, 0), new Vector2(339, 161), new Vector2(161, 339), new Vector2(0, 161) };
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 Pos)
        {
            GameGlobals.NodeBackgrounds.DrawImage(spriteBatch, (int)GameGlobals.Character.CurrentNode.NodeType, Pos);

            for (int a = 0; a < 4; a++)
            {
                if (GameGlobals.Character.CurrentNode.AdjNode[a] != null)
                {
                    if (a % 2 == 0)
                        spriteBatch.Draw(PictureManager.GetPicture("NodeNS"), Pos + LineLocs[a], Color.White);
                    else
                        spriteBatch.Draw(PictureManager.GetPicture("NodeEW"), Pos + LineLocs[a], Color.White);
                }
            }

            foreach (ClassICE ice in GameGlobals.Character.CurrentICEList)
            {
                // Grid cells are 36 pixels with a 19-pixel margin, so NodeLoc (2, 3) lands at (91,
                // 127) from Pos.
                Vector2 loc = new Vector2(ice.NodeLoc.X * 36, ice.NodeLoc.Y * 36) + new Vector2(19, 19);
                GameGlobals.ICEImages.DrawImage(spriteBatch, ice.Image, Pos + loc);
            }

            Vector2 chloc = new Vector2(GameGlobals.Character.NodeLoc.X * 36, GameGlobals.Character.NodeLoc.Y * 36) + new Vector2(19, 19);
            GameGlobals.CharImages.DrawImage(spriteBatch, GameGlobals.Character.Image, Pos + chloc);

            if (GameGlobals.Character.TargettedICE != null)
            {
                Vector2 targetloc = new Vector2(GameGlobals.TargetLoc.X * 36, GameGlobals.TargetLoc.Y * 36) + new Vector2(19, 19);
                GameGlobals.MiscNodeImages.DrawImage(spriteBatch, 0, Pos + targetloc);
            }
        }
    }
}
