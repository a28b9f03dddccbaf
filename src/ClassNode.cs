using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CyberDeck
{
    /// <summary>
    /// One cell of an area's grid, linked to at most four neighbours (0 up, 1 right, 2 down,
    /// 3 left). Inside, a node is a 9x9 grid of cells where the decker, decoys and ICE stand. ICE
    /// are not held here: they live in the system's IceList and point at their node.
    /// </summary>
    public class ClassNode
    {
        // Values index the 8 frames of the node sheets, so they must stay 0..7.
        public enum NODE_TYPES
        {
            NT_CPU,
            NT_SPU,
            NT_COP,
            NT_DS,
            NT_IO,
            NT_JUNC,
            NT_PORTAL_IN,
            NT_PORTAL_OUT
        }

        // Values index the 6 frames of the special node sheet; NSI_NONE draws the plain node.
        public enum NODE_SPECIAL_IMAGE
        {
            NSI_NONE = -1,
            NSI_DS_QUEST,
            NSI_IO_QUEST,
            NSI_IO_ALARM,
            NSI_IO_ICE_PORT,
            NSI_IO_MATRIX,
            NSI_IO_COP_SECURITY
        }

        // I/O node SubTypes
        public const int IO_DEFAULT = 0;
        public const int IO_QUEST = 1;
        public const int IO_ALARM = 2;
        public const int IO_ICE_PORT = 3;
        public const int IO_DECKING = 4;

        // Coprocessor SubTypes
        public const int COP_DEFAULT = 0;
        public const int COP_SECURITY = 1;

        static string[] NamePrefix = { "CPU", "SPU", "COP", "DS", "IO", "JN", "PI", "PO" };

        // Percent chance of each file type FT_USELESS..FT_C_SOURCE; contract files (FT_QUEST) are
        // only added by ClassSystem.
        static int[] FileOdds = { 55, 25, 5, 5, 0, 5, 3, 2 };

        // Where a gateway guarding each side stands: the middle of that side.
        static Point[] GateLoc = { new Point(4, 0), new Point(8, 4), new Point(4, 8), new Point(0, 4) };

        private ClassArea parentArea;
        public ClassArea ParentArea
        {
            get { return parentArea; }
        }

        private NODE_TYPES nodeType;
        public NODE_TYPES NodeType
        {
            get { return nodeType; }
        }

        public int SubType;
        public string Name;
        public Point Location;
        public ClassNode[] AdjNode = new ClassNode[4];
        public List<ClassFile> FileList = new List<ClassFile>();
        public bool Mapped;
        public bool Activated;
        public NODE_SPECIAL_IMAGE SpecialImage;
        // Turns left for the smoke and silence programs run in this node.
        public int ActiveSmokeLevel;
        public int ActiveSilenceLevel;
        // Scratch slots for the map (slot 0) and path finding; not saved.
        public int[] Processed = new int[4];

        int NodeNumber;
        // Group of nodes set by CreateClusters; gateways stand where groups meet. 0 for the SPU.
        int Cluster;

        public ClassNode(ClassArea ParentArea, NODE_TYPES NodeType, int NodeNumber)
        {
            parentArea = ParentArea;
            nodeType = NodeType;
            this.NodeNumber = NodeNumber;
            SubType = 0;
            Name = null;
            Location = new Point(0, 0);
            Mapped = false;
            Activated = false;
            SpecialImage = NODE_SPECIAL_IMAGE.NSI_NONE;
            ActiveSmokeLevel = 0;
            ActiveSilenceLevel = 0;
            Cluster = 0;
        }

        public static int OppDir(int Dir)
        {
            return (Dir + 2) & 3;
        }

        /// <summary>
        /// Picks the cell a mover entering by side DirFrom (0..3) stands on, next to that side;
        /// -1 (random entry) and -2 (portal) take any inner cell. Cells held by ICE in this node
        /// are avoided when possible.
        /// </summary>
        public void ChooseLocation(ref Point Loc, int DirFrom)
        {
            Rectangle r;
            switch (DirFrom)
            {
                case 0: r = new Rectangle(2, 1, 5, 2); break;
                case 1: r = new Rectangle(6, 2, 2, 5); break;
                case 2: r = new Rectangle(2, 6, 5, 2); break;
                case 3: r = new Rectangle(1, 2, 2, 5); break;
                default: r = new Rectangle(1, 1, 7, 7); break;
            }
            Point p = new Point();
            for (int i = 0; i < 20; i++)
            {
                p = new Point(r.X + GameGlobals.Random(r.Width), r.Y + GameGlobals.Random(r.Height));
                if (!parentArea.System.IceList.Exists(ice => ice.CurrentNode == this && ice.NodeLoc == p))
                    break;
            }
            Loc = p;
        }

        /// <summary>
        /// Type prefix and the system-wide node number, e.g. "IO-00002".
        /// </summary>
        public void GenerateName()
        {
            Name = string.Format("{0}-{1:D5}", NamePrefix[(int)nodeType], NodeNumber);
        }

        /// <summary>
        /// Fills a data store with a few files, more in bigger systems. Needs the name first, as
        /// file names start with it.
        /// </summary>
        public void CreateFileList()
        {
            int count = 1 + GameGlobals.Random(3 + parentArea.System.Rating / 3);
            while (count-- > 0)
            {
                ClassFile F = new ClassFile();
                int r = GameGlobals.Random(100);
                int t = 0;
                while (r >= FileOdds[t])
                    r -= FileOdds[t++];
                F.Type = t;
                F.Generate(this);
                FileList.Add(F);
            }
        }

        /// <summary>
        /// Walks the branch away from the SPU (DirFrom leads back), giving each node a cluster.
        /// cnx is the next cluster number, size counts the nodes of the open cluster on the way
        /// here and Complete closes it: the next node then opens a new one. Every branch carries
        /// on from this node's count, so clusters stay connected.
        /// </summary>
        public void CreateClusters(ref int cnx, int DirFrom, ref int size, ref bool Complete)
        {
            if (Complete || size == 0)
            {
                Cluster = cnx++;
                size = 0;
            }
            else
                Cluster = AdjNode[DirFrom].Cluster;
            size++;
            Complete = size >= 4 + GameGlobals.Random(6);

            int Size = size;
            bool Closed = Complete;
            for (int d = 0; d < 4; d++)
            {
                if (d != DirFrom && AdjNode[d] != null)
                {
                    size = Size;
                    Complete = Closed;
                    AdjNode[d].CreateClusters(ref cnx, OppDir(d), ref size, ref Complete);
                }
            }
        }

        /// <summary>
        /// Processed[Index] becomes the number of steps to the target set up by
        /// ClassArea.CalculatePathsToNode (255 if it cannot be reached).
        /// </summary>
        public void MarkPaths(int DirFrom, int Index)
        {
            int v = AdjNode[DirFrom].Processed[Index] + 1;
            if (v >= Processed[Index])
                return;
            Processed[Index] = v;
            for (int d = 0; d < 4; d++)
            {
                if (d != DirFrom && AdjNode[d] != null)
                    AdjNode[d].MarkPaths(OppDir(d), Index);
            }
        }

        /// <summary>
        /// Creates this node's ICE and registers them in the system's IceList: gateways on links
        /// into this node's cluster, guardians on processors, the security coprocessor, special
        /// I/O and contract targets, tapeworms on files, and probes and dormant attack and trace
        /// ICE around the processors.
        /// </summary>
        public void GenerateICE()
        {
            int Rating = parentArea.System.Rating;
            bool Processor = nodeType == NODE_TYPES.NT_CPU || nodeType == NODE_TYPES.NT_SPU;

            for (int d = 0; d < 4; d++)
            {
                // Of the two nodes on a link between clusters, the one further out may guard it,
                // more surely in better rated systems.
                if (AdjNode[d] != null && AdjNode[d].Cluster < Cluster && GameGlobals.Random(4) <= Rating / 5)
                    AddICE(0, d, Rating, false, null);
            }
            if (nodeType == NODE_TYPES.NT_JUNC || nodeType == NODE_TYPES.NT_PORTAL_IN || nodeType == NODE_TYPES.NT_PORTAL_OUT)
                return;

            if (Processor || SubType != 0 || GameGlobals.Random(4) == 0)
                AddICE(2, 0, Rating + (Processor ? 1 : 0), false, null);

            foreach (ClassFile F in FileList)
            {
                if (GameGlobals.Random(100) < (F.Type == ClassFile.FT_QUEST ? 50 : F.Type == ClassFile.FT_USELESS ? 5 : 25))
                    AddICE(3, GameGlobals.Random(3) == 0 ? 1 : 0, Rating, false, F);
            }

            if (Processor || nodeType == NODE_TYPES.NT_COP)
            {
                if (GameGlobals.Random(2) == 0)
                    AddICE(1, 0, Rating, false, null);
                // Black ICE sleep until a red alert; higher ratings bring more and harder ones.
                int Black = (Processor ? 1 : GameGlobals.Random(2)) + GameGlobals.Random(1 + Rating / 8);
                while (Black-- > 0)
                    AddICE(4, GameGlobals.Random(Rating < 8 ? 3 : 8), Rating, true, null);
                if (nodeType == NODE_TYPES.NT_CPU || SubType == COP_SECURITY)
                    AddICE(5, GameGlobals.Random(Rating < 8 ? 2 : 3), Rating, GameGlobals.Random(2) == 0, null);
            }
        }

        /// <summary>
        /// Creates one ICE with a rating around the given one, homed here. A gateway stands on the
        /// side it guards (SubType); a tapeworm guards File.
        /// </summary>
        void AddICE(int Type, int SubType, int Rating, bool Response, ClassFile File)
        {
            ClassICE ice = new ClassICE();
            ice.Type = Type;
            ice.SubType = SubType;
            ice.Rating = Math.Max(1, Rating - 1 + GameGlobals.Random(3));
            ice.Response = Response;
            ice.LoadInitData();
            ice.HomeNode = this;
            ice.CurrentNode = this;
            if (Type == 0)
                ice.NodeLoc = GateLoc[SubType];
            else
                ChooseLocation(ref ice.NodeLoc, -1);
            if (File != null)
            {
                ice.File = File;
                File.Tapeworm = ice;
            }
            parentArea.System.IceList.Add(ice);
        }

        /// <summary>
        /// Links are written as indexes into the area's NodeList (-1 for none), then the files.
        /// ICE and the Processed slots are not written.
        /// </summary>
        public void Save(StreamWriter sw)
        {
            sw.WriteLine((int)nodeType);
            sw.WriteLine(SubType);
            sw.WriteLine(NodeNumber);
            sw.WriteLine(Name);
            sw.WriteLine(Location.X);
            sw.WriteLine(Location.Y);
            for (int d = 0; d < 4; d++)
                sw.WriteLine(parentArea.NodeList.FindIndex(n => n == AdjNode[d]));
            sw.WriteLine(Activated);
            sw.WriteLine(Mapped);
            sw.WriteLine((int)SpecialImage);
            sw.WriteLine(ActiveSmokeLevel);
            sw.WriteLine(ActiveSilenceLevel);
            sw.WriteLine(FileList.Count);
            foreach (ClassFile F in FileList)
                F.Save(sw);
        }

        /// <summary>
        /// Reads what Save wrote. Every node of the area already exists, so links resolve.
        /// </summary>
        public void Load(StreamReader sr, short MajorVersion, short MinorVersion)
        {
            nodeType = (NODE_TYPES)int.Parse(sr.ReadLine());
            SubType = int.Parse(sr.ReadLine());
            NodeNumber = int.Parse(sr.ReadLine());
            Name = sr.ReadLine();
            Location = new Point(int.Parse(sr.ReadLine()), int.Parse(sr.ReadLine()));
            for (int d = 0; d < 4; d++)
            {
                int index = int.Parse(sr.ReadLine());
                AdjNode[d] = index == -1 ? null : parentArea.NodeList[index];
            }
            Activated = bool.Parse(sr.ReadLine());
            Mapped = bool.Parse(sr.ReadLine());
            SpecialImage = (NODE_SPECIAL_IMAGE)int.Parse(sr.ReadLine());
            ActiveSmokeLevel = int.Parse(sr.ReadLine());
            ActiveSilenceLevel = int.Parse(sr.ReadLine());
            int count = int.Parse(sr.ReadLine());
            FileList.Clear();
            while (count-- > 0)
            {
                ClassFile F = new ClassFile();
                F.Load(sr, MajorVersion, MinorVersion);
                FileList.Add(F);
            }
        }
    }
}
