/*
 * Draws the map of the character's current area, centred on the current node, inside a clipping
 * rectangle. Draw clears the Processed flags and starts a recursive walk. DrawNode draws
 * connecting lines and the node icon, marks the node in Processed[0], then visits unvisited
 * neighbours 48 pixels away in each direction. Only mapped nodes are drawn. The walk stops at any
 * node whose icon does not fit inside the rectangle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Managers;

namespace CyberDeck
{
    public class ClassMapView
    {

        /// <summary>
        /// Top-left corner of the link line for each direction, relative to the node centre. Even
        /// directions use a 12x48 vertical strip; odd ones use a 48x12 horizontal strip.
        /// </summary>
        private static Vector2[] LineOffsets;

        /// <summary>
        /// Screen offset from one node centre to its neighbour: index 0 is up, 1 is right, 2 is
        /// down and 3 is left.
        /// </summary>
        private static Vector2[] NodeOffsets;

        static ClassMapView()
        {
            LineOffsets = new Vector2[4] {new Vector2(-6.0F,-48.0F), 
                 new Vector2(0.0F, -6.0F), 
                 new Vector2(-6.0F, 0.0F), 
                 new Vector2(-48.0F, -6.0F)
            };

            NodeOffsets = new Vector2[4] {
                new Vector2(0.0F, -48.0F), 
                new Vector2(48.0F, 0.0F), 
                new Vector2(0.0F, 48.0F),
                new Vector2(-48.0F, 0.0F)
            };
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 Pos, Vector2 Size)
        {
            ClassArea area = GameGlobals.Character.CurrentNode.ParentArea;
            area.ResetProcessedFlags();
            // The centre is rounded down to whole pixels so that icons and lines land on exact
            // pixel positions.
            Vector2 centering = Pos + Size / 2;
            centering.X = (int) centering.X;
            centering.Y = (int) centering.Y;
            DrawNode(spriteBatch, GameGlobals.Character.CurrentNode, centering, Pos, Pos + Size, -1);
        }

        private void DrawNode(SpriteBatch spriteBatch, ClassNode Node, Vector2 Pos, Vector2 Min, Vector2 Max, int DirFrom)
        {
            if (!Node.Mapped)
                return;
            // Processed[0] acts as a visited flag, which stops the walk from looping around cycles
            // in the node graph.
            if (Node.Processed[0] != 0)
                return;

            Vector2 p;
            Rectangle r = new Rectangle();
            for (int i = 0; i < 4; i++)
            {
                // Lines are drawn toward any unvisited neighbour, mapped or not, but never back
                // along the side the walk arrived from.
                if (Node.AdjNode[i] != null && DirFrom != ClassNode.OppDir(i) && Node.AdjNode[i].Processed[0] == 0)
                {
                    p = Pos + LineOffsets[i];
                    if (i % 2 == 0)
                        r = new Rectangle(0, 0, 12, 48);
                    else
                        r = new Rectangle(0, 0, 48, 12);
                    // Clipping moves the source rectangle instead of scaling it. For example, if
                    // the line starts 10 pixels left of Min.X, then r.X becomes 10, the width
                    // drops from 48 to 38, and drawing starts at Min.X.
                    if (p.X < Min.X)
                    {
                        r.X += (int) (Min.X - p.X);
                        r.Width -= (int) (Min.X - p.X);
                        p.X = Min.X;
                    }
                    if (p.Y < Min.Y)
                    {
                        r.Y += (int) (Min.Y - p.Y);
                        r.Height -= (int) (Min.Y - p.Y);
                        p.Y = Min.Y;
                    }
                    if (p.X + r.Width > Max.X)
                        r.Width = (int)(Max.X - p.X);
                    if (p.Y + r.Height > Max.Y)
                        r.Height = (int)(Max.Y - p.Y);

                    if (r.Width > 0 && r.Height > 0)
                    {
                        if ((i & 1) == 0)
                            spriteBatch.Draw(PictureManager.GetPicture("MapLineNS"), p, r, Color.White);
                        else
                            spriteBatch.Draw(PictureManager.GetPicture("MapLineEW"), p, r, Color.White);
                    }
                    
                }
            }

            // The 36-pixel icon is centred on Pos by offsetting it 18 pixels. An icon is only
            // drawn if it lies entirely inside the area.
            p = Pos + new Vector2(-18.0F, -18.0F);
            bool NodeVisible = true;
            if (p.X < Min.X)
                NodeVisible = false;
            if (p.Y < Min.Y)
                NodeVisible = false;
            // The icon is 36 pixels square.
            if (p.X + 36.0F > Max.X)
                NodeVisible = false;
            if (p.Y + 36.0F > Max.Y)
                NodeVisible = false;
            
            if (NodeVisible)
            {
                if (Node.SpecialImage == ClassNode.NODE_SPECIAL_IMAGE.NSI_NONE)
                    GameGlobals.NodeImages.DrawImage(spriteBatch, (int)Node.NodeType, p);
                else
                    GameGlobals.SpecialNodeImages.DrawImage(spriteBatch, (int)Node.SpecialImage, p);
            }


            // The node is marked before recursing, so neighbours will not draw a line back to it
            // or revisit it.
            Node.Processed[0] = 1;

            // A node outside the view is still marked as visited, but nodes beyond it are not
            // drawn from here.
            if (!NodeVisible)
                return;

            for (int i = 0; i < 4; i++)
            {
                if (Node.AdjNode[i] != null && Node.AdjNode[i].Processed[0] == 0)
                    DrawNode(spriteBatch, Node.AdjNode[i], Pos + NodeOffsets[i], Min, Max, i);
            }
        }
    }
}
