/*
 * Plays contract runs through the shared GameFixture and checks the generated ClassSystem
 * directly. StartRun seeds GameGlobals.rnd, gives a new character the contract and an optional
 * backdoor, and enters the Matrix from ClassHomeView, so each seed fixes the random draws behind a
 * test. Moves are made either by keys (Stick for the right-stick cursor, Press for the pad) or
 * through ClassMatrixView methods (WalkTo over DoMove, OnEnterPortal). Distances gives
 * breadth-first step counts, which both WalkTo and the path test rely on. Describe flattens a run
 * to strings, so a save and a load can be compared line by line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyberDeck;
using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CyberDeck.Tests
{
    /// <summary>
    /// A contract's system: generated from Home, entered, crossed by links and portals, mapped,
    /// saved and loaded during a run; then the rules of generation, placement and paths.
    /// </summary>
    [Collection("Game")]
    public class SystemTests
    {
        /// <summary>
        /// Shared fixture of the "Game" collection, used to show screens, press keys and step
        /// frames.
        /// </summary>
        readonly GameFixture game;

        public SystemTests(GameFixture fixture)
        {
            game = fixture;
        }

        /// <summary>
        /// Builds a contract with five days left; the corporation index comes from the size as
        /// (size - 1) * 5 + 1, so size 6 gives 26 and size 3 gives 11.
        /// </summary>
        static ClassContract Contract(ClassContract.CONTRACT_TYPE type, ClassContract.CONTRACT_TARGETS target, int size, int targets = 1)
        {
            return new ClassContract { Type = type, TargetObject = target, SystemSize = size, Corporation = (size - 1) * 5 + 1, NumTargets = targets, DaysLeft = 5 };
        }

        static ClassContract Steal(int size)
        {
            // A steal contract of the given size with one target, whose target value is cast from
            // 1.
            return Contract(ClassContract.CONTRACT_TYPE.CONT_STEAL, (ClassContract.CONTRACT_TARGETS)1, size);
        }

        /// <summary>A new character holding the contract; Home, then the Matrix entry by keys.</summary>
        ClassCharacter StartRun(ClassContract contract, int seed, byte backdoor = 0)
        {
            // The seed is set before the character and the system are made, so that every later
            // random draw follows from it.
            GameGlobals.rnd = new Random(seed);
            ClassCharacter c = GameGlobals.Character = new ClassCharacter();
            c.Name = "Node" + seed;
            c.CreateNew(0);
            c.Contract = contract;
            // Backdoor is indexed by the contract's corporation; the backdoor tests pass a
            // non-zero value and then expect a message box on entry.
            c.Backdoor[contract.Corporation] = backdoor;
            game.Show(new ClassHomeView());
            // Six Downs and then Enter pick the Home entry that starts the Matrix run.
            for (int i = 0; i < 6; i++)
                game.Press(Keys.Down);
            game.Press(Keys.Enter);
            return c;
        }

        /// <summary>Takes the ICE out, so the run is played through nodes that hold none.</summary>
        static void ClearIce(ClassCharacter c)
        {
            // Both the system's ICE and the character's current ICE are emptied, so no ICE is left
            // anywhere in the run.
            c.System.IceList.Clear();
            c.CurrentICEList.Clear();
        }

        ClassMatrixView Matrix
        {
            // Single fails the test if the Matrix view is missing or present twice.
            get { return ScreenManager.screens.OfType<ClassMatrixView>().Single(); }
        }

        /// <summary>Moves the right-stick cursor one cell per key (after the stick's repeat time).</summary>
        void Stick(params Keys[] keys)
        {
            foreach (Keys k in keys)
            {
                // Twenty frames between keys let the stick's repeat delay pass, so each press
                // moves the cursor by exactly one cell.
                game.Frame(20);
                game.Press(k);
            }
        }

        /// <summary>Steps along links to the target node by the matrix's own move.</summary>
        static void WalkTo(ClassMatrixView mv, ClassNode target)
        {
            ClassCharacter c = GameGlobals.Character;
            // Each step recomputes the distances to the target and takes the open direction with
            // the fewest steps left; neighbours with no distance score 999, and ties go to the
            // lowest direction because OrderBy is stable.
            while (c.CurrentNode != target)
            {
                Dictionary<ClassNode, int> back = Distances(target);
                int d = Enumerable.Range(0, 4).Where(i => c.CurrentNode.AdjNode[i] != null)
                    .OrderBy(i => back.TryGetValue(c.CurrentNode.AdjNode[i], out int v) ? v : 999).First();
                ClassNode next = c.CurrentNode.AdjNode[d];
                // DoMove must land on the neighbour in the chosen direction, or the walk fails at
                // once.
                mv.DoMove(d);
                Assert.Same(next, c.CurrentNode);
            }
        }

        /// <summary>Steps from every node of the area to the node, by breadth-first search.</summary>
        static Dictionary<ClassNode, int> Distances(ClassNode from)
        {
            // Breadth-first search from the node: each newly seen neighbour gets one step more
            // than the node it was reached from, and only links are followed, so portals are never
            // crossed.
            Dictionary<ClassNode, int> dist = new Dictionary<ClassNode, int> { { from, 0 } };
            Queue<ClassNode> q = new Queue<ClassNode>(new[] { from });
            while (q.Count > 0)
            {
                ClassNode n = q.Dequeue();
                foreach (ClassNode a in n.AdjNode.Where(a => a != null && !dist.ContainsKey(a)))
                {
                    dist[a] = dist[n] + 1;
                    q.Enqueue(a);
                }
            }
            return dist;
        }

        [Fact]
        public void MatrixFromHomeEntersTheContractSystemAtItsPortal()
        {
            // Size 6 gives two areas, and the run must start at the last area's portal out, which
            // is also the system's PortalOut.
            ClassCharacter c = StartRun(Steal(6), 1);
            ClassSystem sys = c.System;

            Assert.Same(Matrix, game.Top);
            Assert.True(c.OnRun);
            Assert.Equal(2, sys.AreaList.Count);
            Assert.Same(sys.AreaList.Last().AreaPortalOut, c.CurrentNode);
            Assert.Same(sys.PortalOut, c.CurrentNode);
            Assert.True(c.CurrentNode.Mapped);
            // The character must stand inside the node's grid, off its border cells 0 and 8.
            Assert.InRange(c.NodeLoc.X, 1, 7);
            Assert.InRange(c.NodeLoc.Y, 1, 7);
            // Some node with SubType 1 must hold a file of type FT_QUEST.
            Assert.Contains(sys.NodeList, n => n.SubType == 1 && n.FileList.Any(f => f.Type == ClassFile.FT_QUEST));
        }

        [Fact]
        public void BackdoorEntersAtTheCpuWhereTheBackdoorButtonActs()
        {
            // Backdoor 4 puts a message box up before the run; the ICE is cleared while the box is
            // open, and Enter then enters at the CPU.
            ClassCharacter c = StartRun(Steal(3), 2, 4);
            Assert.IsType<ClassMessageBox>(game.Top);
            ClearIce(c);
            game.Press(Keys.Enter);

            Assert.Same(c.System.SystemCPU, c.CurrentNode);
            Assert.Equal(ClassNode.NODE_TYPES.NT_CPU, c.CurrentNode.NodeType);
            // The backdoor action must cost exactly one turn of RunTime.
            int time = c.RunTime;
            Stick(Keys.J, Keys.K, Keys.K, Keys.K, Keys.K);   // cursor to the Backdoor cell
            game.Press(Keys.Enter);
            Assert.Equal(time + 1, c.RunTime);
        }

        [Fact]
        public void DpadAndDirectionButtonsMoveAlongLinksNotThroughClosedSides()
        {
            ClassCharacter c = StartRun(Steal(2), 3);
            ClearIce(c);
            // Pad keys are listed in AdjNode direction order 0..3: Up, Right, Down, Left.
            Keys[] pad = { Keys.Up, Keys.Right, Keys.Down, Keys.Left };
            ClassNode from = c.CurrentNode;
            // The first open side of the start node decides the direction of the first move.
            int d = Array.FindIndex(from.AdjNode, n => n != null);

            game.Press(pad[d]);
            Assert.Same(from.AdjNode[d], c.CurrentNode);
            // Links are two-way, so the opposite side of the new node must lead back.
            Assert.Same(from, c.CurrentNode.AdjNode[ClassNode.OppDir(d)]);
            // The expected place is the centre (4,4) plus three DirCoord steps toward the side
            // entered by; the character must land within three cells of it, counted as |dx| +
            // |dy|.
            Point side = new Point(4, 4) + ClassSystem.DirCoord[ClassNode.OppDir(d)] * new Point(3, 3);
            Assert.InRange(Math.Abs(c.NodeLoc.X - side.X) + Math.Abs(c.NodeLoc.Y - side.Y), 0, 3);
            // One move costs one turn.
            Assert.Equal(1, c.RunTime);

            // Back by the N/E/S/W button: the cursor starts on Wait, in the middle of them.
            Keys[] stick = { Keys.I, Keys.L, Keys.K, Keys.J };
            Stick(stick[ClassNode.OppDir(d)]);
            game.Press(Keys.Enter);
            Assert.Same(from, c.CurrentNode);
            Assert.Equal(2, c.RunTime);

            // The start node has a closed side; pressing toward it must neither move the character
            // nor spend a turn.
            int closed = Array.FindIndex(from.AdjNode, n => n == null);
            game.Press(pad[closed]);
            Assert.Same(from, c.CurrentNode);
            Assert.Equal(2, c.RunTime);
        }

        [Fact]
        public void LinksAndPortalsLeadFromTheEntryToTheCpu()
        {
            // Size 9 gives three areas; the loop walks from each area's portal in, through the
            // portal, to the previous area's portal out, down to area 0, which holds the CPU.
            ClassCharacter c = StartRun(Steal(9), 4);
            ClearIce(c);
            ClassMatrixView mv = Matrix;
            List<ClassArea> areas = c.System.AreaList;
            Assert.Equal(3, areas.Count);

            for (int a = areas.Count - 1; a > 0; a--)
            {
                WalkTo(mv, areas[a].AreaPortalIn);
                mv.OnEnterPortal();
                Assert.Same(areas[a - 1].AreaPortalOut, c.CurrentNode);
            }
            WalkTo(mv, c.System.SystemCPU);
            Assert.Equal(ClassNode.NODE_TYPES.NT_CPU, c.CurrentNode.NodeType);
        }

        [Fact]
        public void GetMapMapsTheAreaAndTheMapShowsIt()
        {
            ClassCharacter c = StartRun(Steal(3), 5, 2);
            ClearIce(c);
            game.Press(Keys.Enter);
            List<ClassNode> area = c.CurrentNode.ParentArea.NodeList;
            // drawn draws the whole map into a huge rectangle and counts the area's nodes with
            // Processed[0] equal to 1; before Get Map that count is 1, and after it the count must
            // equal the area's size.
            SpriteBatch sb = new SpriteBatch(game.Game.GraphicsDevice);
            Func<int> drawn = () =>
            {
                sb.Begin();
                new ClassMapView().Draw(sb, Vector2.Zero, new Vector2(100000, 100000));
                sb.End();
                return area.Count(n => n.Processed[0] == 1);
            };
            Assert.Equal(1, drawn());

            Stick(Keys.J, Keys.K, Keys.K, Keys.K);   // cursor to the Get Map cell
            game.Press(Keys.Enter);
            // Get Map must map every node of the area and set the special images of its alarm I/O
            // node and its security cop node.
            Assert.All(area, n => Assert.True(n.Mapped));
            Assert.Equal(ClassNode.NODE_SPECIAL_IMAGE.NSI_IO_ALARM, area.Single(n => n.NodeType == ClassNode.NODE_TYPES.NT_IO && n.SubType == ClassNode.IO_ALARM).SpecialImage);
            Assert.Equal(ClassNode.NODE_SPECIAL_IMAGE.NSI_IO_COP_SECURITY, area.Single(n => n.NodeType == ClassNode.NODE_TYPES.NT_COP && n.SubType == ClassNode.COP_SECURITY).SpecialImage);
            Assert.Equal(area.Count, drawn());
        }

        /// <summary>Every node, file and ICE of the run, with references as list indexes.</summary>
        static List<string> Describe(ClassCharacter c)
        {
            // Node and ICE references are written as indexes into NodeList and IceList (-1 when
            // absent), so the strings compare the structure of a run rather than the objects that
            // hold it.
            ClassSystem s = c.System;
            List<string> d = new List<string>();
            foreach (ClassNode n in s.NodeList)
                d.Add(string.Join(",", n.Name, n.NodeType, n.SubType, n.Location, n.Mapped, n.Activated, n.SpecialImage,
                    string.Join(" ", n.AdjNode.Select(a => s.NodeList.IndexOf(a))),
                    string.Join(" ", n.FileList.Select(f => f.Name + f.Type + f.Value + f.State + s.IceList.IndexOf(f.Tapeworm)))));
            foreach (ClassICE i in s.IceList)
                d.Add(string.Join(",", i.Name, i.Type, i.SubType, i.Rating, i.State, i.NodeLoc, s.NodeList.IndexOf(i.HomeNode), s.NodeList.IndexOf(i.CurrentNode), i.File == null ? "" : i.File.Name));
            // The last line holds the character's node and place, the CPU, the portal out and the
            // count of current ICE.
            d.Add(string.Join(",", s.NodeList.IndexOf(c.CurrentNode), c.NodeLoc, s.NodeList.IndexOf(s.SystemCPU), s.NodeList.IndexOf(s.PortalOut), c.CurrentICEList.Count));
            return d;
        }

        [Fact]
        public void ASaveDuringARunLoadsBackIntoTheSameNodeOfTheSameSystem()
        {
            // Many I/O targets make the contract add nodes to the central area as well.
            ClassCharacter c = StartRun(Contract(ClassContract.CONTRACT_TYPE.CONT_ACTIVATE_IO, ClassContract.CONTRACT_TARGETS.CT_IO, 5, 20), 6);
            // Entering the last node of area 0, with -1 as the direction, moves the character off
            // the entry before saving.
            Matrix.DoEnterNode(c.System.AreaList[0].NodeList.Last(), -1);
            // The smoke level is set by hand and checked on its own, since Describe leaves it out.
            c.System.NodeList[3].ActiveSmokeLevel = 4;
            List<string> before = Describe(c);
            Player.Initialize();
            game.Press(Keys.Tab);       // Options
            game.Press(Keys.Down);
            game.Press(Keys.Enter);     // Save

            // Loading is reached with trial mode off; the finally block restores trial mode even
            // if a press throws.
            game.SetTrialMode(false);
            try
            {
                game.Show(new ClassHomeView());
                game.Press(Keys.Up);    // Options
                game.Press(Keys.Enter);
                game.Press(Keys.Enter); // Load
            }
            finally
            {
                game.SetTrialMode(true);
            }
            Assert.Same(Matrix, game.Top);
            // The loaded run must match the saved one string for string.
            Assert.Equal(before, Describe(c));
            Assert.Equal(4, c.System.NodeList[3].ActiveSmokeLevel);
        }

        [Theory]
        [InlineData(ClassContract.CONTRACT_TYPE.CONT_STEAL, 1, 12)]
        [InlineData(ClassContract.CONTRACT_TYPE.CONT_SABOTAGE_IO, 5, 13)]
        [InlineData(ClassContract.CONTRACT_TYPE.CONT_RUN_PROGRAM, 12, 14)]
        [InlineData(ClassContract.CONTRACT_TYPE.CONT_DEACTIVATE_IO, 20, 15)]
        public void AGeneratedSystemIsLinkedBothWaysWithOneCpuAndAPortalChain(ClassContract.CONTRACT_TYPE type, int size, int seed)
        {
            GameGlobals.rnd = new Random(seed);
            ClassCharacter c = GameGlobals.Character = new ClassCharacter();
            // Steal takes target value 1, run program takes CT_NODE_IO, and the two I/O types take
            // CT_IO.
            ClassContract.CONTRACT_TARGETS target = type == ClassContract.CONTRACT_TYPE.CONT_STEAL ? (ClassContract.CONTRACT_TARGETS)1
                : type == ClassContract.CONTRACT_TYPE.CONT_RUN_PROGRAM ? ClassContract.CONTRACT_TARGETS.CT_NODE_IO : ClassContract.CONTRACT_TARGETS.CT_IO;
            c.Contract = Contract(type, target, size, 3);
            ClassSystem s = c.System = new ClassSystem();
            s.Generate(c.Contract.Corporation, size, 0);
            List<ClassArea> areas = s.AreaList;

            // NodeList must equal the areas' node lists joined in area order.
            Assert.Equal(areas.SelectMany(a => a.NodeList), s.NodeList);
            foreach (ClassNode n in s.NodeList)
                for (int d = 0; d < 4; d++)
                    if (n.AdjNode[d] != null)
                    {
                        // Every link must be two-way, exactly one DirCoord step apart, and inside
                        // a single area.
                        Assert.Same(n, n.AdjNode[d].AdjNode[ClassNode.OppDir(d)]);
                        Assert.Equal(n.Location + ClassSystem.DirCoord[d], n.AdjNode[d].Location);
                        Assert.Same(n.ParentArea, n.AdjNode[d].ParentArea);
                    }
            ClassNode cpu = Assert.Single(s.NodeList, n => n.NodeType == ClassNode.NODE_TYPES.NT_CPU);
            Assert.Same(s.SystemCPU, cpu);
            // The CPU is the first node of area 0, which has no portal in; every later area must
            // have a node of type SPU as its AreaSPU.
            Assert.Same(areas[0].NodeList[0], cpu);
            Assert.Null(areas[0].AreaPortalIn);
            Assert.All(areas.Skip(1), a => Assert.Equal(ClassNode.NODE_TYPES.NT_SPU, a.AreaSPU.NodeType));

            // From the entry, links and portals reach every node.
            HashSet<ClassNode> seen = new HashSet<ClassNode>();
            // Depth-first search from PortalOut across links and portals: a portal in leads to the
            // previous area's portal out, and a portal out leads to the next area's portal in,
            // except in the last area.
            Stack<ClassNode> todo = new Stack<ClassNode>(new[] { s.PortalOut });
            while (todo.Count > 0)
            {
                ClassNode n = todo.Pop();
                if (n == null || !seen.Add(n))
                    continue;
                int a = areas.IndexOf(n.ParentArea);
                foreach (ClassNode m in n.AdjNode)
                    todo.Push(m);
                if (n == n.ParentArea.AreaPortalIn)
                    todo.Push(areas[a - 1].AreaPortalOut);
                if (n == n.ParentArea.AreaPortalOut && a + 1 < areas.Count)
                    todo.Push(areas[a + 1].AreaPortalIn);
            }
            // Every node of the system must be reached.
            Assert.Equal(s.NodeList.Count, seen.Count);
        }

        [Fact]
        public void GeneratedNodesHoldNamedFilesAndIceThatGuardThem()
        {
            GameGlobals.rnd = new Random(21);
            ClassCharacter c = GameGlobals.Character = new ClassCharacter();
            c.Contract = Steal(10);
            c.Contract.NumTargets = 3;
            ClassSystem s = c.System = new ClassSystem();
            s.Generate(c.Contract.Corporation, 10, 0);
            // Expected places of type 0 ICE by direction, in AdjNode order: the middle cell of
            // each edge of the 0..8 grid.
            Point[] sides = { new Point(4, 0), new Point(8, 4), new Point(4, 8), new Point(0, 4) };

            // Only DS nodes hold files.
            Assert.All(s.NodeList.Where(n => n.NodeType != ClassNode.NODE_TYPES.NT_DS), n => Assert.Empty(n.FileList));
            foreach (ClassNode n in s.NodeList.Where(n => n.NodeType == ClassNode.NODE_TYPES.NT_DS))
            {
                // DS names are "DS-" followed by five digits, their files carry the node name as a
                // prefix, and exactly the DS nodes of SubType 1 hold the quest file.
                Assert.Matches(@"^DS-\d{5}$", n.Name);
                Assert.All(n.FileList, f => Assert.StartsWith(n.Name + "-", f.Name));
                Assert.Equal(n.SubType == 1, n.FileList.Any(f => f.Type == ClassFile.FT_QUEST));
            }
            Assert.All(s.NodeList, n => Assert.Equal(ClassNode.NODE_SPECIAL_IMAGE.NSI_NONE, n.SpecialImage));
            // Each node whose NodeType falls at or before NT_SPU in the enum must hold an ICE of
            // type 2.
            Assert.All(s.NodeList.Where(n => n.NodeType <= ClassNode.NODE_TYPES.NT_SPU), n => Assert.Contains(s.IceList, i => i.Type == 2 && i.CurrentNode == n));
            Assert.Contains(s.IceList, i => i.Type == 0);
            Assert.Contains(s.IceList, i => i.Type == 3);
            foreach (ClassICE i in s.IceList)
            {
                Assert.Same(i.HomeNode, i.CurrentNode);
                Assert.Contains(i.CurrentNode, s.NodeList);
                Assert.InRange(i.NodeLoc.X, 0, 8);
                Assert.InRange(i.NodeLoc.Y, 0, 8);
                // A type 0 ICE stands on an open side given by its SubType, at the middle cell of
                // that edge.
                if (i.Type == 0)
                {
                    Assert.NotNull(i.CurrentNode.AdjNode[i.SubType]);
                    Assert.Equal(sides[i.SubType], i.NodeLoc);
                }
                // A type 3 ICE and its file point at each other, and the file lies in the ICE's
                // home node; no two other ICE of types other than 0 may share a node and a cell.
                if (i.Type == 3)
                {
                    Assert.Contains(i.File, i.HomeNode.FileList);
                    Assert.Same(i, i.File.Tapeworm);
                }
                else
                    Assert.DoesNotContain(s.IceList, o => o != i && o.Type != 0 && o.CurrentNode == i.CurrentNode && o.NodeLoc == i.NodeLoc);
            }
        }

        [Fact]
        public void AMoverStandsNextToTheSideItEntersByAndOffTheIce()
        {
            GameGlobals.rnd = new Random(31);
            ClassCharacter c = GameGlobals.Character = new ClassCharacter();
            c.Contract = Steal(4);
            ClassSystem s = c.System = new ClassSystem();
            s.Generate(c.Contract.Corporation, 4, 0);
            ClassNode node = s.SystemCPU;
            // These are the cells held by the CPU's ICE; no chosen place may land on them.
            List<Point> held = s.IceList.Where(i => i.CurrentNode == node).Select(i => i.NodeLoc).ToList();
            Assert.NotEmpty(held);

            for (int k = 0; k < 200; k++)
            {
                // Over 200 tries, from cycles through -2, -1, 0, 1, 2, 3; negative values give no
                // side, while 0..3 is the side entered by.
                int from = k % 6 - 2;
                Point p = new Point();
                node.ChooseLocation(ref p, from);
                Assert.InRange(p.X, 1, 7);
                Assert.InRange(p.Y, 1, 7);
                Assert.DoesNotContain(p, held);
                if (from >= 0)
                {
                    // The edge cell of side from is the centre plus four DirCoord steps; the place
                    // must be 1 to 4 cells from it, so never the edge cell itself.
                    Point side = new Point(4, 4) + ClassSystem.DirCoord[from] * new Point(4, 4);
                    Assert.InRange(Math.Abs(p.X - side.X) + Math.Abs(p.Y - side.Y), 1, 4);
                }
            }
        }

        [Fact]
        public void PathsCountTheStepsToTheTargetAcrossCrossLinks()
        {
            GameGlobals.rnd = new Random(41);
            ClassCharacter c = GameGlobals.Character = new ClassCharacter();
            c.Contract = Steal(8);
            ClassSystem s = c.System = new ClassSystem();
            s.Generate(c.Contract.Corporation, 8, 0);
            ClassArea area = s.AreaList[1];
            ClassNode target = area.AreaPortalIn;

            // CalculatePathsToNode writes each node's step count to the target into Processed[2],
            // which must equal the breadth-first distance.
            area.CalculatePathsToNode(target, 2);
            Dictionary<ClassNode, int> dist = Distances(target);
            Assert.All(area.NodeList, n => Assert.Equal(dist[n], n.Processed[2]));
            // Each link is counted from both of its ends, hence the halving; more links than nodes
            // means the area holds a loop, so some node has two routes and only the shorter one
            // may count.
            Assert.True(area.NodeList.Sum(n => n.AdjNode.Count(a => a != null)) / 2 >= area.NodeList.Count);   // it has a loop
        }
    }
}
