/*
 * Exercises a matrix run end to end through the game fixture: each test builds a fresh character
 * and run with StartRun, places ICE and files by hand, then drives the view with its On* handlers,
 * key presses or simulated frames and checks the character, system and view state that results.
 * StartRun must come first, because AddIce, AddFile, Next and Hotkey all read the C and view
 * fields it sets. AddIce re-enters the decker's node after every addition so the view's current
 * ICE list includes the newcomer. Loops that repeat an action a bounded number of times stop as
 * soon as the expected change appears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyberDeck;
using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CyberDeck.Tests
{
    /// <summary>
    /// A run in the matrix, started from the home view: the ICE and their turns, the fight,
    /// alarms, trace, node actions and the end of the run. Rolls are made sure by extreme ICE
    /// ratings, or retried a bounded number of times.
    /// </summary>
    [Collection("Game")]
    public class MatrixTests
    {
        /// <summary>
        /// Shared through the "Game" collection, so tests in this class run against one fixture and
        /// must not rely on state left by another test.
        /// </summary>
        readonly GameFixture game;
        /// <summary>
        /// Set by StartRun to the new character, which is also stored in GameGlobals.Character;
        /// null until StartRun runs.
        /// </summary>
        ClassCharacter C;
        /// <summary>
        /// The matrix view found on top of the fixture after StartRun enters the run; the On*
        /// handlers called on it stand in for menu choices.
        /// </summary>
        ClassMatrixView view;

        /// <summary>
        /// xUnit passes the collection fixture in and builds a new instance of this class for every
        /// test, so C and view start unset each time.
        /// </summary>
        public MatrixTests(GameFixture fixture)
        {
            game = fixture;
        }

        /// <summary>New character with an accepted contract; Home, Matrix; the system's ICE removed.</summary>
        void StartRun(int size = 1)
        {
            C = GameGlobals.Character = new ClassCharacter();
            C.CreateNew(0);
            C.Name = "MatrixTester";
            C.DayofMonth = 0;
            // The first offered contract is taken so that StartRun can enter a run; its system
            // size is set before the run is generated.
            C.Contract = C.Contracts[0];
            C.Contract.SystemSize = size;
            game.Show(new ClassHomeView());
            // Six Down presses and Enter pick the home menu entry that opens the matrix; the
            // IsType assert that follows fails the test if the menu order changes.
            for (int i = 0; i < 6; i++)
                game.Press(Keys.Down);
            game.Press(Keys.Enter);
            view = Assert.IsType<ClassMatrixView>(game.Top);
            // Generated ICE are cleared and the node re-entered so the view recomputes the ICE
            // present, leaving every test with no ICE until AddIce places some.
            C.System.IceList.Clear();
            view.DoEnterNode(C.CurrentNode, -1);
        }

        /// <summary>An ICE made as ClassNode.GenerateICE makes it, then the decker's node re-entered.</summary>
        ClassICE AddIce(int type, int subType, int rating, ClassNode node = null)
        {
            ClassICE ice = new ClassICE();
            ice.Type = type;
            ice.SubType = subType;
            ice.Rating = rating;
            ice.LoadInitData();
            // Home and current node start equal; when no node is given, both are the decker's
            // node. Tests that want the ICE elsewhere move CurrentNode afterwards.
            ice.HomeNode = ice.CurrentNode = node ?? C.CurrentNode;
            // ChooseLocation writes the ICE's spot inside the node into NodeLoc through the ref
            // argument; the targeting and save tests later compare against this value.
            ice.CurrentNode.ChooseLocation(ref ice.NodeLoc, -1);
            C.System.IceList.Add(ice);
            // Without this re-entry the new ICE would be in IceList but not in the view's list of
            // ICE at the decker's node.
            view.DoEnterNode(C.CurrentNode, -1);
            return ice;
        }

        ClassNode Next(out int dir)
        {
            // dir is the index of the first non-null adjacent node; if the node had no neighbours
            // FindIndex would give -1 and the indexing below would throw.
            dir = Array.FindIndex(C.CurrentNode.AdjNode, n => n != null);
            return C.CurrentNode.AdjNode[dir];
        }

        ClassFile AddFile(ClassNode node, int type, int contents, int value, int state)
        {
            // Size defaults to 1 and Name is "F" plus the type, so two files of one type share a
            // name; tests that need another size set it after the call.
            ClassFile f = new ClassFile();
            f.Name = "F" + type;
            f.Type = type;
            f.Contents = contents;
            f.Value = value;
            f.State = state;
            f.Size = 1;
            node.FileList.Add(f);
            return f;
        }

        // ---- jobs ----

        [Fact]
        public void ShoulderTargetsIceAndViewIceShowsIt()
        {
            StartRun();
            ClassICE ice = AddIce(0, 0, 3);
            // E targets the ICE; the asserts check that the target, the target location and the
            // shown picture all follow that one ICE.
            game.Press(Keys.E);
            Assert.Same(ice, C.TargettedICE);
            Assert.Equal(ice.NodeLoc, GameGlobals.TargetLoc);
            Assert.Equal(ice.Image, view.IcePic.Image);
            view.OnViewIce();
            Assert.IsType<ClassMessageBox>(game.Top);
        }

        [Fact]
        public void AttackCrashesIceWhichComesBackThroughTheIcePort()
        {
            StartRun();
            ClassICE ice = AddIce(4, 0, -40);
            C.TargettedICE = ice;
            // Up to five attacks, stopping once the ICE leaves IceList; the negative rating makes
            // each hit near certain.
            for (int i = 0; i < 5 && C.System.IceList.Contains(ice); i++)
                view.OnAttack();
            Assert.Contains(ice, C.System.DeadIceList);
            Assert.DoesNotContain(ice, C.CurrentICEList);

            // A reactivate time of 1 lets the single wait below bring the crashed ICE back at full
            // health.
            C.System.IceReactivateTime = 1;
            view.OnWait();
            ClassNode port = ice.HomeNode.ParentArea.IceIONode;
            Assert.Contains(ice, C.System.IceList);
            Assert.Equal(GameGlobals.MAX_HEALTH, ice.Health);
            // The returned ICE is accepted either at the area's ICE port or one step away from it,
            // since it may already have moved during that turn.
            Assert.True(ice.CurrentNode == port || port.AdjNode.Contains(ice.CurrentNode));
        }

        [Fact]
        public void HostileAttackIceDamagesTheDeck()
        {
            StartRun();
            ClassICE ice = AddIce(4, 0, 40);
            // Puts the ICE in state 18, the state DormantBlackIceWakesOnlyWhenHurt shows a type 4
            // ICE reaching once it is hurt.
            ice.State = 18;
            for (int i = 0; i < 5 && C.HealthDeck == GameGlobals.MAX_HEALTH; i++)
                view.OnWait();
            Assert.True(C.HealthDeck < GameGlobals.MAX_HEALTH);
            Assert.Equal(2, C.System.Alert);
        }

        [Fact]
        public void TraceCountdownEndsInADumpAndAnArrestWithResults()
        {
            StartRun();
            // Lifestyle starts at 2 so that the drop to 0 after the arrest can be seen;
            // Hardware[8] and nCorporation are fixed so the outcome does not vary with the
            // generated character.
            C.Traced = true;
            C.Lifestyle = 2;
            C.Hardware[8] = 0;
            C.System.nCorporation = 99;
            ClassICE ice = AddIce(5, 1, 40);
            ice.State = 18;
            for (int i = 0; i < 5 && C.TraceICE == null; i++)
                view.OnWait();
            Assert.Same(ice, C.TraceICE);
            Assert.Equal(1, C.TraceType);
            // Waits exactly the number of turns the trace reports as left, so the countdown
            // reaches zero and the dump message box opens.
            for (int i = C.TraceTurnsLeft; i > 0; i--)
                view.OnWait();
            game.Press(Keys.Enter);   // the dump
            game.Press(Keys.Enter);   // the arrest, then the results
            Assert.Equal(0, C.Lifestyle);
            Assert.Null(C.Contract);
            Assert.Null(C.System);
        }

        [Fact]
        public void UnansweredProbeRaisesYellowThenRedAndRespondersArrive()
        {
            StartRun();
            C.ActiveHide = null;
            ClassICE probe = AddIce(1, 0, 1);
            // The responder waits in the adjacent node; the third wait must bring it into the
            // decker's node, shown by its entry in CurrentICEList.
            ClassICE responder = AddIce(4, 0, 1, Next(out int dir));
            responder.Response = true;
            // First wait: the probe queries but the alert stays 0. Second wait: unanswered, the
            // alert rises to 1 and the probe queries again. Third wait: the alert reaches 2.
            view.OnWait();
            Assert.True(probe.HasQueried());
            Assert.Equal(0, C.System.Alert);
            view.OnWait();
            Assert.Equal(1, C.System.Alert);
            Assert.True(probe.HasQueried());
            view.OnWait();
            Assert.Equal(2, C.System.Alert);
            Assert.Equal(18, probe.State);
            Assert.Contains(responder, C.CurrentICEList);
            Assert.Equal(18, responder.State);
        }

        [Fact]
        public void MoveIsBlockedByAGatewayUntilItIsBypassed()
        {
            StartRun();
            C.ActiveHide = null;
            ClassNode start = C.CurrentNode;
            ClassNode next = Next(out int dir);
            // Passing dir as the subtype places the gateway on the same direction Next found, so
            // the move below goes through it.
            ClassICE gate = AddIce(0, dir, 1);
            view.DoMove(dir);
            Assert.Same(start, C.CurrentNode);
            // The blocked move leaves the decker in place without the gateway querying; setting
            // Bypassed is then enough to let the same move through.
            Assert.False(gate.HasQueried());
            gate.Bypassed = true;
            view.DoMove(dir);
            Assert.Same(next, C.CurrentNode);
        }

        [Fact]
        public void PortalInLeadsToTheCentralArea()
        {
            // Size 5 is used so that AreaList has a second area whose incoming portal the test can
            // start from.
            StartRun(5);
            view.DoEnterNode(C.System.AreaList[1].AreaPortalIn, -1);
            view.OnEnterPortal();
            Assert.Same(C.System.AreaList[0].AreaPortalOut, C.CurrentNode);
        }

        [Fact]
        public void LoadProgramAndRunItByHotkey()
        {
            StartRun();
            ClassProgram slow = new ClassProgram();
            slow.GetInitValues(3, 1);
            C.Software.Add(slow);
            view.OnLoadProgram();
            // Presses Down once for each other program that is not fully loaded, so the cursor
            // lands on slow, the program added last to the software list.
            for (int i = 0; i < C.Software.Count(p => p.LoadedRating != p.Rating && p != slow); i++)
                game.Press(Keys.Down);
            game.Press(Keys.Enter);
            Assert.Same(slow, C.TransferProgram);
            // Up to thirty waits give the transfer time to finish loading slow to its full rating.
            for (int i = 0; i < 30 && slow.LoadedRating == 0; i++)
                view.OnWait();
            Assert.Equal(slow.Rating, slow.LoadedRating);

            C.TargettedICE = AddIce(4, 0, -40);
            // The slot index is LEFT_TRIGGER plus DPAD_UP, matching the Keys.Up direction Hotkey
            // sends below.
            C.Hotkeys[ClassCharacter.LEFT_TRIGGER + ClassCharacter.DPAD_UP] = C.defAttack;
            int turn = C.RunTime;
            Hotkey(Keys.Up);
            Assert.Equal(turn + 1, C.RunTime);   // the attack ran and ended the turn, hit or miss

            // A box the program opens stays in front of the matrix, which waits for it.
            ClassProgram analyze = C.Software.Single(p => p.Class == 16);
            // The program is loaded by hand so that the hotkey can run it without a transfer.
            analyze.LoadedRating = analyze.Rating;
            C.Hotkeys[ClassCharacter.LEFT_TRIGGER + ClassCharacter.DPAD_LEFT] = analyze;
            C.TargettedICE = AddIce(4, 0, -40);
            Hotkey(Keys.Left);
            Assert.IsType<ClassMessageBox>(game.Top);
            Assert.False(view.IsActive);
        }

        [Fact]
        public void AProgramThatCrashesCanNoLongerBeRunFromItsHotkey()
        {
            StartRun();
            ClassProgram medic = C.Software.Single(p => p.Class == 11);
            medic.LoadedRating = 1;
            // Moves the software list's selection before the crash so the later assert can show
            // the selection stays on the same item after another item is removed.
            view.SoftwareView.Next();
            ClassProgram selected = view.SoftwareView.SelectedItem;
            int slot = ClassCharacter.LEFT_TRIGGER + ClassCharacter.DPAD_LEFT;
            C.Hotkeys[slot] = medic;
            for (int i = 0; i < 20 && medic.LoadedRating > 0; i++)
            {
                // Health is reset below the maximum before every use, so every run of the program
                // happens with the deck damaged.
                C.HealthDeck = GameGlobals.MAX_HEALTH / 2;
                Hotkey(Keys.Left);
            }
            Assert.DoesNotContain(medic, GameFixture.Field<List<ClassProgram>>(view.SoftwareView, "Programs"));   // "Medic 1 has crashed."
            Assert.Same(selected, view.SoftwareView.SelectedItem);
            Assert.Null(C.Hotkeys[slot]);
            int turn = C.RunTime;
            // With the slot cleared, pressing it again must not use a turn, shown by RunTime not
            // changing.
            Hotkey(Keys.Left);
            Assert.Equal(turn, C.RunTime);
        }

        /// <summary>LT held, then the direction pressed with it: the hotkey overlay runs the slot.</summary>
        void Hotkey(Keys direction)
        {
            // ReadKeys stays replaced after the method returns; the last assignment leaves no keys
            // down so later frames read no input.
            KeyboardPad.ReadKeys = () => new KeyboardState(Keys.D1);
            game.Frame();
            KeyboardPad.ReadKeys = () => new KeyboardState(Keys.D1, direction);
            game.Frame();
            KeyboardPad.ReadKeys = () => new KeyboardState();
            // Two more frames with nothing pressed follow the release.
            game.Frame(2);
        }

        [Fact]
        public void DownloadingAFileGuardedByATapewormDestroysIt()
        {
            StartRun();
            ClassNode ds = C.System.NodeList.First(n => n.NodeType == ClassNode.NODE_TYPES.NT_DS);
            view.DoEnterNode(ds, -1);
            ClassFile f = AddFile(ds, ClassFile.FT_VALUABLE, 0, 100, ClassFile.STATE_IN_NODE);
            // Every other file in the data store loses STATE_IN_NODE, so the file list shows only
            // f and Enter picks it.
            foreach (ClassFile other in ds.FileList)
                if (other != f)
                    other.State &= ~ClassFile.STATE_IN_NODE;
            ClassICE worm = AddIce(3, 0, 1);
            // The tapeworm and the file point at each other; the asserts check both links and the
            // ICE itself are gone after the download.
            worm.File = f;
            f.Tapeworm = worm;
            view.OnGetFile();
            game.Press(Keys.Enter);
            Assert.Equal(0, f.State & ClassFile.STATE_IN_NODE);
            Assert.Null(C.TransferFile);
            Assert.Null(f.Tapeworm);
            Assert.DoesNotContain(worm, C.System.IceList);
        }

        [Fact]
        public void TransfersTakeTheFilesLoadTimeAndAnEraseLeavesARunningEditAnEdit()
        {
            StartRun();
            ClassNode ds = C.System.NodeList.First(n => n.NodeType == ClassNode.NODE_TYPES.NT_DS);
            view.DoEnterNode(ds, -1);
            foreach (ClassFile other in ds.FileList)
                other.State &= ~ClassFile.STATE_IN_NODE;
            // With Hardware[5] at zero, the load time asserted below equals the file size, 5.
            C.Hardware[5] = 0;
            ClassFile edited = AddFile(ds, ClassFile.FT_VALUABLE, 0, 100, ClassFile.STATE_IN_NODE);
            ClassFile erased = AddFile(ds, ClassFile.FT_VALUABLE, 0, 100, ClassFile.STATE_IN_NODE);
            edited.Size = 5;
            Assert.Equal(5, edited.GetLoadTime());

            view.OnEditFile();
            game.Press(Keys.Enter);     // the first row, edited (5 + 1) / 2 = 3 turns later
            view.OnEraseFile();
            game.Press(Keys.Down);
            game.Press(Keys.Enter);     // the second row, erased in the first of them
            Assert.Equal(0, erased.State & ClassFile.STATE_IN_NODE);
            // Erasing used the first of the three turns; after the next wait the edit is still in
            // transfer and after the one following it ends, with the edited flag set and the file
            // still not in the deck.
            view.OnWait();
            Assert.Same(edited, C.TransferFile);
            view.OnWait();
            Assert.Null(C.TransferFile);
            Assert.NotEqual(0, edited.State & ClassFile.STATE_EDITED_N);
            Assert.Equal(0, edited.State & ClassFile.STATE_IN_DECK);

            view.OnGetFile();
            game.Press(Keys.Enter);     // downloaded 5 turns later
            // Four waits leave the download in progress and the fifth completes it, matching the
            // load time of 5.
            for (int i = 0; i < 4; i++)
                view.OnWait();
            Assert.Same(edited, C.TransferFile);
            view.OnWait();
            Assert.NotEqual(0, edited.State & ClassFile.STATE_IN_DECK);
        }

        [Fact]
        public void MapWalksOnFromIconsThatFitItsBoxOnly()
        {
            StartRun(5);
            ClassNode here = C.CurrentNode;
            foreach (ClassNode n in here.ParentArea.NodeList)
                n.Mapped = true;
            // SpriteBatch drawing needs Begin before Draw and End after, or XNA throws.
            ScreenManager.spriteBatch.Begin();
            // The 100 by 100 box is small, so the asserts expect Processed[0] set only on the
            // decker's node and its neighbours, with at least one neighbour among them.
            view.MapView.Draw(ScreenManager.spriteBatch, Vector2.Zero, new Vector2(100, 100));
            ScreenManager.spriteBatch.End();
            Assert.Contains(here.ParentArea.NodeList, n => n.Processed[0] != 0 && n != here);
            Assert.All(here.ParentArea.NodeList.Where(n => n.Processed[0] != 0), n => Assert.True(n == here || here.AdjNode.Contains(n)));
        }

        [Fact]
        public void GuardianBlocksUseIoUntilBypassedThenTheIcePortCloses()
        {
            StartRun();
            C.ActiveHide = null;
            ClassArea area = C.CurrentNode.ParentArea;
            ClassNode port = area.IceIONode;
            view.DoEnterNode(port, -1);
            ClassICE guard = AddIce(2, 0, 1);
            // While the guardian is not bypassed, the area keeps its ICE port; once it is bypassed
            // the port is cleared and the node marked Activated.
            view.OnUseIO();
            Assert.Same(port, area.IceIONode);
            guard.Bypassed = true;
            view.OnUseIO();
            Assert.Null(area.IceIONode);
            Assert.True(port.Activated);
        }

        [Fact]
        public void BackdoorAndCrashAtTheCpu()
        {
            StartRun();
            view.DoEnterNode(C.System.SystemCPU, -1);
            C.System.ExternalAlarmsDeactivated = true;
            // Up to forty attempts, stopping once a backdoor is recorded for the contract's
            // corporation; external alarms are off so failures do not end the run first.
            for (int i = 0; i < 40 && C.Backdoor[C.Contract.Corporation] == 0; i++)
                view.OnBackdoor();
            Assert.True(C.System.Backdoor);
            // Crashing is retried until a message box opens; Enter dismisses it and the run is
            // over.
            for (int i = 0; i < 40 && !(game.Top is ClassMessageBox); i++)
                view.OnCrash();
            game.Press(Keys.Enter);
            Assert.Null(C.System);
            Assert.False(C.OnRun);
        }

        [Fact]
        public void KillAlarmSendsBlackIceHomeToSleep()
        {
            StartRun();
            ClassNode home = Next(out int dir);
            ClassICE ice = AddIce(4, 0, -40, home);
            // The ICE lives in the adjacent node but starts beside the decker in state 18, so
            // killing the alarm must send it home, in state 5, out of the decker's list.
            ice.CurrentNode = C.CurrentNode;
            ice.State = 18;
            view.DoEnterNode(C.CurrentNode, -1);
            C.System.Alert = 2;
            C.System.ExternalAlarmsDeactivated = true;
            // Up to forty tries, stopping when the alert falls from 2 to 1.
            for (int i = 0; i < 40 && C.System.Alert == 2; i++)
                view.OnKillAlarm();
            Assert.Equal(1, C.System.Alert);
            Assert.Same(home, ice.CurrentNode);
            Assert.Equal(5, ice.State);
            Assert.DoesNotContain(ice, C.CurrentICEList);
        }

        [Fact]
        public void WaitRunsTheClockAndTheContractAndOptionsOpen()
        {
            StartRun();
            view.OnWait();
            view.OnWait();
            Assert.Equal(2, C.RunTime);
            // Two waits advance both the character's run time and the view's clock to 2.
            Assert.Equal(2, view.Clock.Time);
            view.OnViewContract();
            Assert.IsType<ClassMessageBox>(game.Top);
            // Enter closes the contract box before Tab opens the options, so the matrix is back on
            // top when Tab is read.
            game.Press(Keys.Enter);
            game.Press(Keys.Tab);
            Assert.IsType<ClassOptionView>(game.Top);
        }

        [Fact]
        public void DisconnectPaysAContractAndFilesAndUpdatesTheTable()
        {
            // Players and scores are loaded first so the end of the run can add this character to
            // the global score table.
            Player.Initialize(false);
            GameData.ReadScores();
            StartRun();
            C.Credits = 1000000;
            C.Contract.Type = ClassContract.CONTRACT_TYPE.CONT_BACKDOOR;
            C.System.Backdoor = true;
            // Pay and the contract are kept before disconnecting, because the contract is null
            // after the run ends.
            int pay = C.Contract.Pay;
            ClassContract done = C.Contract;
            int contracts = C.Contracts.Count;
            int programs = C.Software.Count;
            // Four files in the deck: the valuable one adds its value of 500 to the credits, the
            // program one adds one program, and the two source files each add a source code entry.
            AddFile(C.CurrentNode, ClassFile.FT_VALUABLE, 0, 500, ClassFile.STATE_IN_DECK);
            AddFile(C.CurrentNode, ClassFile.FT_PROGRAM, 3, 2, ClassFile.STATE_IN_DECK);
            AddFile(C.CurrentNode, ClassFile.FT_P_SOURCE, 4, 2, ClassFile.STATE_IN_DECK);
            AddFile(C.CurrentNode, ClassFile.FT_C_SOURCE, 1, 2, ClassFile.STATE_IN_DECK);
            view.OnDisconnect();
            game.Press(Keys.Enter);
            game.Press(Keys.Enter);
            Assert.Null(C.System);
            Assert.Null(C.Contract);
            // Credits start at 1000000, so a pay of P gives 1000000 + P + 500.
            Assert.Equal(1000000 + pay + 500, C.Credits);
            Assert.Equal(programs + 1, C.Software.Count);
            Assert.Contains(C.SourceCode, s => s.Type == 0 && s.Class == 4);
            Assert.Contains(C.SourceCode, s => s.Type == 1 && s.Class == 1);
            Assert.DoesNotContain(done, C.Contracts);
            // The finished contract is gone but the count is unchanged, so a new contract took its
            // place.
            Assert.Equal(contracts, C.Contracts.Count);
            Assert.Contains(GameData.GlobalScores, s => s.Character == C.Name);
        }

        // ---- rules ----

        [Fact]
        public void FailedRunLosesLevelOnlyBelowTheLevelThresholdAndClearsTheClientProgram()
        {
            StartRun();
            C.Contract.Type = ClassContract.CONTRACT_TYPE.CONT_BACKDOOR;
            C.RepLevel = 2;
            // Points sit exactly Difficulty above the level-1 threshold, and the test expects
            // level 2 to be kept after the failed run.
            C.RepPoints = GameGlobals.CalcRepPointsForNextLevel(1) + C.Contract.Difficulty;
            C.ClientProgramStatus = 4;
            // Calling OnDisconnectYes directly skips the confirmation box; Enter then dismisses
            // the result.
            view.OnDisconnectYes();
            game.Press(Keys.Enter);
            Assert.Equal(2, C.RepLevel);
            Assert.Equal(0, C.ClientProgramStatus);
        }

        [Fact]
        public void DeceiveAnswersAQuery()
        {
            StartRun();
            ClassICE probe = AddIce(1, 0, -40);
            C.TargettedICE = probe;
            // At most two tries; each forces a fresh query so OnDeceive always has one to answer.
            for (int i = 0; i < 2 && !probe.Bypassed; i++)
            {
                probe.DoQuery(view);
                Assert.True(probe.HasQueried());
                view.OnDeceive();
            }
            Assert.True(probe.Bypassed);
            Assert.Equal(4, probe.State);
        }

        [Fact]
        public void DormantBlackIceWakesOnlyWhenHurt()
        {
            StartRun();
            ClassICE ice = AddIce(4, 0, -40);
            Assert.Equal(5, ice.State);
            view.OnWait();
            Assert.Equal(5, ice.State);
            Assert.Equal(0, C.System.Alert);
            // Losing a single point of health is enough to wake the ICE and raise the alert to 2
            // on the next wait.
            ice.Health--;
            view.OnWait();
            Assert.Equal(2, C.System.Alert);
            Assert.Equal(18, ice.State);
        }

        [Fact]
        public void HostileIceFollowsUnlessTheNodeIsSmoked()
        {
            StartRun();
            ClassNode start = C.CurrentNode;
            ClassICE ice = AddIce(4, 0, -40);
            ice.State = 18;
            C.ActiveHide = null;
            view.DoMove(Array.FindIndex(start.AdjNode, n => n != null));
            Assert.Contains(ice, C.CurrentICEList);
            Assert.NotSame(start, ice.CurrentNode);
            // Smoke is put on the node both now share, so the move back to start leaves the ICE
            // behind in state 3 with start as its target.
            ice.CurrentNode.ActiveSmokeLevel = 5;
            view.DoMove(Array.FindIndex(ice.CurrentNode.AdjNode, n => n == start));
            Assert.DoesNotContain(ice, C.CurrentICEList);
            Assert.Equal(3, ice.State);
            Assert.Same(start, ice.TargetNode);
        }

        [Fact]
        public void EffectsWearOffSlowSkipsEveryOtherTurnVirusCrashes()
        {
            StartRun();
            ClassICE ice = AddIce(0, 0, 5);
            ice.SlowLevel = 3;
            ice.WeakenLevel = 2;
            // Rating 5 with SlowLevel 3 and WeakenLevel 2 gives an effective rating of 1.
            Assert.Equal(1, ice.GetEffectiveRating(0, false));
            bool[] skipped = new bool[3];
            for (int i = 0; i < 3; i++)
            {
                ice.DoAction(view);
                skipped[i] = ice.SkippedLastTurn;
            }
            // Over three actions only the first is skipped, and the rating is back to 5, so both
            // effects wore off within those turns.
            Assert.Equal(new[] { true, false, false }, skipped);
            Assert.Equal(5, ice.GetEffectiveRating(0, false));
            ice.VirusLevel = 3;
            // VirusLevel 3 with 2 health: one action brings health to 1 and the next removes the
            // ICE from the system.
            ice.Health = 2;
            ice.DoAction(view);
            Assert.Equal(1, ice.Health);
            ice.DoAction(view);
            Assert.DoesNotContain(ice, C.System.IceList);
        }

        [Fact]
        public void RatingsFollowIceClassAlertAndAnalysis()
        {
            StartRun();
            ClassICE white = AddIce(2, 0, 6);
            ClassICE black = AddIce(4, 0, 6);
            // With the same rating 6, the argument 1 lowers the type 2 ICE to 4 while the type 4
            // ICE stays 6, and the argument 2 does the reverse. Alert 1 then raises the type 2 ICE
            // to 8, and after analysis it reads 6 only when the last argument is true.
            Assert.Equal(4, white.GetEffectiveRating(1, true));
            Assert.Equal(6, black.GetEffectiveRating(1, true));
            Assert.Equal(4, black.GetEffectiveRating(2, true));
            Assert.Equal(6, white.GetEffectiveRating(2, true));
            C.System.Alert = 1;
            Assert.Equal(8, white.GetEffectiveRating(2, true));
            white.Analyzed = true;
            Assert.Equal(6, white.GetEffectiveRating(2, true));
            Assert.Equal(8, white.GetEffectiveRating(2, false));
        }

        [Fact]
        public void ShieldAbsorbsKillersHurtTheMindAndDecoysTakeHits()
        {
            StartRun();
            ClassICE ice = AddIce(4, 4, 40);
            ice.State = 18;
            ClassProgram shield = new ClassProgram();
            shield.GetInitValues(8, 1);
            // A loaded rating of 30 lets the shield take hits; the loop stops at the first drop
            // and neither damage total may rise meanwhile.
            shield.LoadedRating = 30;
            C.ActiveShield = shield;
            for (int i = 0; i < 5 && shield.LoadedRating == 30; i++)
                ice.DoAction(view);
            Assert.True(shield.LoadedRating < 30);
            Assert.Equal(0, C.DamageMental + C.DamageDeck);

            C.ActiveShield = null;
            // Without the shield the attacks must raise mental damage and leave deck damage at 0.
            for (int i = 0; i < 5 && C.DamageMental == 0; i++)
                ice.DoAction(view);
            Assert.True(C.DamageMental > 0);
            Assert.Equal(0, C.DamageDeck);

            C.DecoyCount = 5;
            // Up to ten actions, stopping when a decoy is used up.
            for (int i = 0; i < 10 && C.DecoyCount == 5; i++)
                ice.DoAction(view);
            Assert.True(C.DecoyCount < 5);
        }

        [Fact]
        public void ConfusedTapewormSparesItsFileUntilTheConfusionEnds()
        {
            StartRun();
            ClassFile f = AddFile(C.CurrentNode, ClassFile.FT_VALUABLE, 0, 100, ClassFile.STATE_IN_NODE);
            ClassICE worm = AddIce(3, 0, 1);
            worm.File = f;
            f.Tapeworm = worm;
            // State 5 with ConfusionLevel 2: the first action leaves the file in the node and the
            // second destroys it and removes the worm.
            worm.State = 5;
            worm.ConfusionLevel = 2;
            worm.DoAction(view);
            Assert.NotEqual(0, f.State & ClassFile.STATE_IN_NODE);
            worm.DoAction(view);
            Assert.Equal(0, f.State & ClassFile.STATE_IN_NODE);
            Assert.DoesNotContain(worm, C.System.IceList);
        }

        [Fact]
        public void SaveAndLoadKeepIceAndRelinkTheTapeworm()
        {
            StartRun();
            ClassNode home = Next(out int dir);
            ClassICE ice = AddIce(4, 3, 7, home);
            ice.CurrentNode = C.CurrentNode;
            ice.TargetNode = home;
            ice.State = 19;
            ice.SlowLevel = 2;
            ClassFile f = AddFile(C.CurrentNode, ClassFile.FT_VALUABLE, 0, 100, ClassFile.STATE_IN_NODE);
            ClassICE worm = AddIce(3, 1, 2);
            worm.File = f;
            f.Tapeworm = worm;

            // The system is saved into memory; Flush pushes the writer's buffered text into the
            // stream and Position 0 rewinds it for reading.
            MemoryStream ms = new MemoryStream();
            StreamWriter sw = new StreamWriter(ms);
            C.System.Save(sw);
            sw.Flush();
            ms.Position = 0;
            ClassSystem loaded = new ClassSystem();
            // Loaded with the current version numbers, as a save written by this build would be.
            loaded.Load(new StreamReader(ms), GameGlobals.MAJORVERSION, GameGlobals.MINORVERSION);

            // The same index is used in both lists, so the test relies on Load keeping IceList in
            // saved order.
            int n = C.System.IceList.IndexOf(ice);
            ClassICE li = loaded.IceList[n];
            Assert.Equal(ice.Name, li.Name);
            Assert.Equal(19, li.State);
            Assert.Equal(2, li.SlowLevel);
            Assert.Equal(ice.NodeLoc, li.NodeLoc);
            // Loaded nodes are new objects, so nodes are compared by name, while the Same and
            // Contains asserts check links within the loaded system.
            Assert.Equal(C.CurrentNode.Name, li.CurrentNode.Name);
            Assert.Equal(home.Name, li.HomeNode.Name);
            Assert.Same(li.HomeNode, li.TargetNode);
            Assert.Contains(li.CurrentNode, loaded.NodeList);
            ClassICE lw = loaded.IceList[C.System.IceList.IndexOf(worm)];
            // The loaded worm's file points back at the worm, so the link is restored in both
            // directions.
            Assert.Same(lw, lw.File.Tapeworm);
            Assert.Equal(f.Name, lw.File.Name);
        }
    }
}
