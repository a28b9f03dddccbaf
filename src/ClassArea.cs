/*
 * Builds and holds one area of a system as a graph of nodes placed on a grid. GenerateArea grows a
 * tree outward from the area's processor node by calling AddNode. AddNode places each node through
 * AddNodeDir, which inserts a junction when the target cell is occupied. GenerateArea then forms
 * clusters, adds random extra links, names the nodes, shifts coordinates so the top-left cell is
 * at zero, and calls VerifyArea to repair links. FindNode is the grid-occupancy test shared by all
 * of these steps. Save and Load write and read the node list followed by the special nodes as list
 * indices, so their field order must match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace CyberDeck
{
    public class ClassArea
    {
        /// <summary>
        /// Owning system, set only by the constructor; GenerateArea reads its Rating and registers
        /// the central CPU on it.
        /// </summary>
        private ClassSystem system;
        public ClassSystem System
        {
            get { return system; }
        }
        /// <summary>
        /// Every node of the area, junctions included. FindNode scans this list to decide whether a
        /// grid cell is occupied, and Save and Load use positions in it to refer to the special
        /// nodes.
        /// </summary>
        private List<ClassNode> nodeList = new List<ClassNode>();
        public List<ClassNode> NodeList
        {
            get { return nodeList; }
        }

        private int areaNumber;
        public int AreaNumber
        {
            get { return areaNumber; }
            set { areaNumber = value; }
        }
        private ClassNode areaSPU;
        public ClassNode AreaSPU
        {
            get { return areaSPU; }
            set { areaSPU = value; }
        }
        private ClassNode areaPortalIn;
        public ClassNode AreaPortalIn
        {
            get { return areaPortalIn; }
            set { areaPortalIn = value; }
        }
        private ClassNode areaPortalOut;
        public ClassNode AreaPortalOut
        {
            get { return areaPortalOut; }
            set { areaPortalOut = value; }
        }
        private ClassNode iceIONode;
        public ClassNode IceIONode
        {
            get { return iceIONode; }
            set { iceIONode = value; }
        }
        private ClassNode highSpeedIONode;
        public ClassNode HighSpeedIONode
        {
            get { return highSpeedIONode; }
            set { highSpeedIONode = value; }
        }

        private int sizeX;
        public int SizeX
        {
            get { return sizeX; }
            set { sizeX = value; }
        }

        private int sizeY;
        public int SizeY
        {
            get { return sizeY; }
            set { sizeY = value; }
        }

        public ClassArea(ClassSystem ParentSystem)
        {
            system = ParentSystem;
            areaNumber = 0;
            areaSPU = null;
            areaPortalIn = null;
            AreaPortalOut = null;
            iceIONode = null;
            highSpeedIONode = null;
        }

        ~ClassArea()
        {
            nodeList.Clear();
        }

        /// <summary>
        /// NodeNumber is shared across areas by reference; every node and junction created here
        /// takes the next value and advances it.
        /// </summary>
        public void GenerateArea(int areaSize, int Area_Number, ref int NodeNumber)
        {
            // Counts the nodes that may get a guard attached: data stores, I/O nodes, the ICE
            // port, the alarm log and the decking log. Every fourth one, at cnt 4, 8, 12 and so
            // on, gets a COP hung off it.
            int cnt = 0;

            areaNumber = Area_Number;

            // Create area SPU
            if (areaNumber == 0)
            {
                // Area 0 is the central area, so its hub is the system CPU rather than an SPU.
                AreaSPU = new ClassNode(this, ClassNode.NODE_TYPES.NT_CPU, NodeNumber++);
                system.SystemCPU = AreaSPU;
            }
            else
            {
                AreaSPU = new ClassNode(this, ClassNode.NODE_TYPES.NT_SPU, NodeNumber++);
            }
            nodeList.Add(AreaSPU);

            // Add cops
            ClassNode targetNode; 
            // This first COP is attached directly to the hub and is not counted in cnt.
            targetNode = AddNode(AreaSPU, ClassNode.NODE_TYPES.NT_COP, ref NodeNumber);
            targetNode.SubType = ClassNode.COP_SECURITY;

            // Add data stores
            int nodeCount = 1 + GameGlobals.DieRoll(2, areaSize + 1);
            while (nodeCount-- > 0)
            {
                targetNode = AddNode(AreaSPU, ClassNode.NODE_TYPES.NT_DS, ref NodeNumber);
				cnt++;
				if ((cnt & 3) == 0)
				{
					AddNode(targetNode, ClassNode.NODE_TYPES.NT_COP, ref NodeNumber);
				}
			}
 
            // Add I/O Devices
            nodeCount = 1 + GameGlobals.DieRoll(2, areaSize + 1);
            while (nodeCount-- > 0)
            {
                targetNode = AddNode(AreaSPU, ClassNode.NODE_TYPES.NT_IO, ref NodeNumber);
 				cnt++;
				if ((cnt & 3) == 0)
				{
					AddNode(targetNode, ClassNode.NODE_TYPES.NT_COP, ref NodeNumber);
				}
			}

            // Add ICE sub
            iceIONode = AddNode(AreaSPU, ClassNode.NODE_TYPES.NT_IO, ref NodeNumber);
            iceIONode.SubType = ClassNode.IO_ICE_PORT;
			cnt++;
			if ((cnt & 3) == 0)
			{
				AddNode(iceIONode, ClassNode.NODE_TYPES.NT_COP, ref NodeNumber);
			}

			// Add Military Logs if in central area
			if (areaNumber == 0)
            {
                targetNode = AddNode(AreaSPU, ClassNode.NODE_TYPES.NT_IO, ref NodeNumber);
                targetNode.SubType = ClassNode.IO_ALARM;
 				cnt++;
				if ((cnt & 3) == 0)
				{
					AddNode(targetNode, ClassNode.NODE_TYPES.NT_COP, ref NodeNumber);
				}
			}

            // Add High Speed Logs depending on security rating
            if (GameGlobals.Random(30) < system.Rating)
            {
                highSpeedIONode = AddNode(AreaSPU, ClassNode.NODE_TYPES.NT_IO, ref NodeNumber);
                highSpeedIONode.SubType = ClassNode.IO_DECKING;
 				cnt++;
				if ((cnt & 3) == 0)
				{
					AddNode(highSpeedIONode, ClassNode.NODE_TYPES.NT_COP, ref NodeNumber);
				}
			}


			// Add POIs
            if (areaNumber != 0) // Add Portal In for all but center area
                areaPortalIn = AddNode(AreaSPU, ClassNode.NODE_TYPES.NT_PORTAL_IN, ref NodeNumber);
            AreaPortalOut = AddNode(AreaSPU, ClassNode.NODE_TYPES.NT_PORTAL_OUT, ref NodeNumber);
            
            // Create clusters
            int cnx = 1;
            for (int d = 0; d < 4; d++)
            {
                if (AreaSPU.AdjNode[d] != null)
                {
                    int size = 0;
                    bool Complete = false;
                    AreaSPU.AdjNode[d].CreateClusters(ref cnx, ClassNode.OppDir(d), ref size, ref Complete);
                }
            }

            // Finish constructing area
            foreach (ClassNode node in NodeList)
            {
                if (node.NodeType == ClassNode.NODE_TYPES.NT_DS || node.NodeType == ClassNode.NODE_TYPES.NT_COP) // Includes cops
                {
                    for (int d = 0; d < 4; d++)
                    {
                        if (node.AdjNode[d] == null)
                        {
                            ClassNode dNode;
                            dNode = FindNode(node.Location.Plus(ClassSystem.DirCoord[d]));
                            if (dNode != null && dNode.NodeType != ClassNode.NODE_TYPES.NT_PORTAL_IN && dNode.NodeType != ClassNode.NODE_TYPES.NT_PORTAL_OUT
                                && GameGlobals.Random(2) == 1)
                            {
                                node.AdjNode[d] = dNode;
                                dNode.AdjNode[ClassNode.OppDir(d)] = node;
                            }
                        }
                    }
                }
            }

            // Names and file lists are generated only after all links are final.
            foreach (ClassNode node in NodeList)
            {
                node.GenerateName();
                if (node.NodeType == ClassNode.NODE_TYPES.NT_DS)
                    node.CreateFileList();
            }

            // Set all node locations relative to top-left corner
            int minX = 100;
            int maxX = -100;
            int minY = 100;
            int maxY = -100;

            foreach (ClassNode node in NodeList)
            {
                if (node.Location.X < minX)
                    minX = node.Location.X;
                if (node.Location.X > maxX)
                    maxX = node.Location.X;
                if (node.Location.Y < minY)
                    minY = node.Location.Y;
                if (node.Location.Y > maxY)
                    maxY = node.Location.Y;
            }

            int deltaX = -(minX);
            int deltaY = -(minY);
            foreach (ClassNode node in NodeList)
            {
                Microsoft.Xna.Framework.Point location = node.Location;
                location.X += deltaX;
                location.Y += deltaY;
                node.Location = location;
            }

            sizeX = maxX + deltaX + 1;
            sizeY = maxY + deltaY + 1;

            VerifyArea();
        }

        /// <summary>
        /// Repairs the link graph in two passes. The first drops any link whose target is not in
        /// the grid cell for that direction, or does not link back. The second reattaches each node
        /// left with no links to a junction.
        /// </summary>
        public void VerifyArea()
        {
            ClassNode tNode;
            foreach (ClassNode node in NodeList)
            {
                for (int d = 0; d < 4; d++)
                {
                    if (node.AdjNode[d] != null)
                    {
                        tNode = node.AdjNode[d];
                        Microsoft.Xna.Framework.Point point;
                        point = node.Location.Plus(ClassSystem.DirCoord[d]);
                        if (tNode.Location != point)
                            node.AdjNode[d] = null;
                        else if (tNode.AdjNode[ClassNode.OppDir(d)] != node)
                            node.AdjNode[d] = null;
                    }
                }

            }

            foreach (ClassNode node in NodeList)
            {
                int adjCnt = 0;
                for (int d = 0; d < 4; d++)
                {
                    adjCnt += node.AdjNode[d] == null ? 0 : 1;
                }

                // First try a junction that already sits in a neighbouring cell. If none does,
                // move the node into a free cell beside any junction with an open side. If no
                // junction has room, the node stays unlinked.
                if (adjCnt <= 0)
                {
                    bool addedNode = false;
                    // Give high priority to adding it to a junction
                    for (int d = 0; d < 4; d++)
                    {
                        tNode = FindNode(node.Location.Plus(ClassSystem.DirCoord[d]));

                        if (tNode != null && tNode.NodeType == ClassNode.NODE_TYPES.NT_JUNC)
                        {
                            tNode.AdjNode[ClassNode.OppDir(d)] = node;
                            node.AdjNode[d] = tNode;
                            addedNode = true;
                            // Setting d to 5 ends the direction loop once the node is attached.
                            d = 5;
                        }
                    }
                    if (!addedNode)
                    {
                        foreach (ClassNode jnode in NodeList)
                        {
                            if (!addedNode && jnode.NodeType == ClassNode.NODE_TYPES.NT_JUNC)
                            {
                                for (int d = 0; d < 4; d++)
                                {
                                    if (jnode.AdjNode[d] == null && FindNode(jnode.Location.Plus(ClassSystem.DirCoord[d])) == null)
                                    {
                                        // The node is moved, so its old cell becomes free. The
                                        // target cell was checked to be empty by FindNode.
                                        node.Location = jnode.Location.Plus(ClassSystem.DirCoord[d]);
                                        jnode.AdjNode[d] = node;
                                        node.AdjNode[ClassNode.OppDir(d)] = jnode;
                                        addedNode = true;
                                        d = 5;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The new node joins NodeList before it has been placed. Placement tries up to four
        /// directions from a random start, stepping by ChooseRot modulo 4. For example, start 1
        /// with a step of 3 tries 1, 0, 3 and 2. If every attempt fails, it throws.
        /// </summary>
        public ClassNode AddNode(ClassNode ParentNode, ClassNode.NODE_TYPES NodeType, ref int NodeNumber)
        {
            ClassNode newNode = new ClassNode(this, NodeType, NodeNumber++);
            NodeList.Add(newNode);

            int dir = GameGlobals.Random(4);
            int rot = GameGlobals.ChooseRot();

            bool Success = false;
            for (int i = 0; i < 4; i++)
            {
                if (AddNodeDir(ParentNode, newNode, dir, ref NodeNumber))
                {
                    Success = true;
                    break;
                }

                dir = (dir + rot) & 0x3;
            }

            if (!Success)
                throw new Exception("Error - Could not add node");

            return newNode;
        }

        /// <summary>
        /// Tries to place NewNode on side Dir of Parent and returns whether it succeeded. If that
        /// side is empty, NewNode goes into the adjacent cell, provided the cell is free. If the
        /// side holds a junction, the method recurses through the junction in random directions
        /// other than back toward Parent. Otherwise it splits the existing neighbour with a new
        /// junction.
        /// </summary>
        public bool AddNodeDir(ClassNode Parent, ClassNode NewNode, int Dir, ref int NodeNumber)
        {
            int oDir = ClassNode.OppDir(Dir);

            // The grid cell may be taken by a node that is not linked to Parent, so the occupancy
            // check is still needed.
            if (Parent.AdjNode[Dir] == null)
            {
                Microsoft.Xna.Framework.Point nLoc = Parent.Location.Plus(ClassSystem.DirCoord[Dir]);
                if (FindNode(nLoc) != null)
                    return false;

                Parent.AdjNode[Dir] = NewNode;
                NewNode.AdjNode[oDir] = Parent;
                NewNode.Location = nLoc;

                return true;
            }


            if (Parent.AdjNode[Dir].NodeType == ClassNode.NODE_TYPES.NT_JUNC)
            {
                int RandDir = GameGlobals.Random(4);
                int RandRot = GameGlobals.ChooseRot();

                for (int i = 0; i < 4; i++)
                {
                    // Skipping oDir keeps the search from stepping back into Parent.
                    if (RandDir != oDir)
                        if (AddNodeDir(Parent.AdjNode[Dir], NewNode, RandDir, ref NodeNumber))
                            return true;

                    RandDir = (RandDir + RandRot) & 0x3;
                }

                return false;
            }
                
            // Only directions other than the side facing Parent are candidates. Their cells are
            // recorded in coords so that the moved node and the new node can be placed there.
            bool[] AvailDir = new bool[4];
            Microsoft.Xna.Framework.Point[] coords = new Microsoft.Xna.Framework.Point[4];
            ClassNode node;
            ClassNode exNode = Parent.AdjNode[Dir];
            Microsoft.Xna.Framework.Point exLoc = exNode.Location;

            // Get available directions
            int Available = 0;
            for (int d = 0; d < 4; d++)
            {
                if (d == oDir)
                    AvailDir[d] = false;
                else
                {
                    coords[d] = exLoc.Plus(ClassSystem.DirCoord[d]);
                    if (FindNode(coords[d]) != null)
                    {
                        AvailDir[d] = false;
                    }
                    else
                    {
                        AvailDir[d] = true;
                        Available++;
                    }
                }
            }

            // The split needs two free cells around the existing neighbour: one for the neighbour
            // itself and one for NewNode.
            if (Available < 2)
            {
                return false;
            }

            // Make junction
            node = new ClassNode(this, ClassNode.NODE_TYPES.NT_JUNC, NodeNumber++);
            NodeList.Add(node);

            // Assign new locations
            node.Location = exLoc;

            for (int d = 0; d < 4; d++)
            {
                node.AdjNode[d] = exNode.AdjNode[d];
                if (exNode.AdjNode[d] != null)
                {
                    exNode.AdjNode[d].AdjNode[ClassNode.OppDir(d)] = node;
                    exNode.AdjNode[d] = null;
                }
            }


            int rand = GameGlobals.Random(4);
            int rot = GameGlobals.ChooseRot();

            // At least two directions are free, so this search has a target. The chosen cell is
            // then cleared from AvailDir so that NewNode gets a different one.
            while (!AvailDir[rand])
                rand = (rand + rot) & 0x3;

            oDir = ClassNode.OppDir(rand);

            exNode.Location = coords[rand];
            node.AdjNode[rand] = exNode;
            exNode.AdjNode[oDir] = node;

            AvailDir[rand] = false;

            rand = GameGlobals.Random(4);
            rot = GameGlobals.ChooseRot();

            while (!AvailDir[rand])
                rand = (rand + rot) & 0x3;

            oDir = ClassNode.OppDir(rand);

            NewNode.Location = coords[rand];
            node.AdjNode[rand] = NewNode;
            NewNode.AdjNode[oDir] = node;

            return true;
        }

        /// <summary>
        /// Linear scan returning the first node at Location, or null if the cell is empty.
        /// </summary>
        public ClassNode FindNode(Microsoft.Xna.Framework.Point Location)
        {
            foreach (ClassNode node in nodeList)
            {
                if (node.Location == Location)
                    return node;
            }

            return null;
        }

        /// <summary>
        /// Clears all four Processed slots on every node. ClassMapView relies on slot 0 being zero
        /// before it draws.
        /// </summary>
        public void ResetProcessedFlags()
        {
            foreach(ClassNode node in nodeList)
            {
                for (int i = 0; i < 4; i++)
                    node.Processed[i] = 0;
            }
        }

        /// <summary>
        /// Uses Processed[Index] as a per-target slot: all nodes start at 255 and the target at 0.
        /// MarkPaths is then started from each neighbour with the direction back to the target.
        /// </summary>
        public void CalculatePathsToNode(ClassNode TargetNode, int Index = 0)
        {
            foreach (ClassNode node in nodeList)
                node.Processed[Index] = 255;

            TargetNode.Processed[Index] = 0;

            for (int d = 0; d <= 3; d++)
            {
                if (TargetNode.AdjNode[d] != null)
                    TargetNode.AdjNode[d].MarkPaths(ClassNode.OppDir(d), Index);
            }
        }

        public void Save(StreamWriter sw)
        {
            // Layout: node count, each node, area number, the five special nodes as NodeList
            // indices, then sizeX and sizeY. FindIndex writes -1 for a null reference.
            sw.WriteLine(nodeList.Count);
            foreach (ClassNode node in NodeList)
            {
                node.Save(sw);
            }
            sw.WriteLine(areaNumber);
            sw.WriteLine(NodeList.FindIndex(n => n == areaSPU));
            sw.WriteLine(NodeList.FindIndex(n => n == areaPortalIn));
            sw.WriteLine(NodeList.FindIndex(n => n == areaPortalOut));
            sw.WriteLine(NodeList.FindIndex(n => n == iceIONode));
            sw.WriteLine(NodeList.FindIndex(n => n == highSpeedIONode));
            sw.WriteLine(sizeX);
            sw.WriteLine(sizeY);
        }

        public void Load(StreamReader sr, short MajorVersion, short MinorVersion)
        {
            // Every node object exists before any of them loads its data. Placeholder type and
            // number 0 are overwritten by node.Load.
            int numNodes = int.Parse(sr.ReadLine());
            while (numNodes-- > 0)
                nodeList.Add(new ClassNode(this, ClassNode.NODE_TYPES.NT_SPU, 0));

            foreach (ClassNode node in nodeList)
            {
                node.Load(sr, MajorVersion, MinorVersion);
            }

            areaNumber = int.Parse(sr.ReadLine());
            // An index of -1 restores a null reference. Any other value must be a valid position
            // in the list just loaded.
            int index = int.Parse(sr.ReadLine());
            if (index != -1)
                areaSPU = nodeList[index];
            else
                areaSPU = null;
            index = int.Parse(sr.ReadLine());
            if (index != -1)
                areaPortalIn = nodeList[index];
            else
                areaPortalIn = null;
            index = int.Parse(sr.ReadLine());
            if (index != -1)
                areaPortalOut = nodeList[index];
            else
                areaPortalOut = null;
            index = int.Parse(sr.ReadLine());
            if (index != -1)
                iceIONode = nodeList[index];
            else
                iceIONode = null;
            index = int.Parse(sr.ReadLine());
            if (index != -1)
                highSpeedIONode = nodeList[index];
            else
                highSpeedIONode = null;
            sizeX = int.Parse(sr.ReadLine());
            sizeY = int.Parse(sr.ReadLine());
        }
    }
}
