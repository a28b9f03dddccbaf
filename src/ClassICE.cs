using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;

namespace CyberDeck
{
    /// <summary>
    /// One ICE of a system. Type: 0 gateway (SubType = guarded side), 1 probe, 2 guardian,
    /// 3 tapeworm (SubType != 0 is a data bomb), 4 attack (SubType bits 1 hardened, 2 phasing,
    /// 4 killer), 5 trace (SubType 0 trace, 1 trace and dump, 2 trace and fry). Types 4 and 5 are
    /// black ICE. State: 1 on guard, 3 moving to TargetNode, 4 searching, 5 dormant black ICE or
    /// a tapeworm about to destroy its file, 6/7 has queried, 8 query failed; bit 16 means it
    /// knows the decker is hostile. The turn calls back into ClassMatrixView for alarms, queries,
    /// crashes and bars; damage is collected in the character and applied by the view.
    /// </summary>
    public class ClassICE
    {
        // Indexed by GetKind(). The image sheet holds 5 rating bands for each of the 16 kinds.
        static readonly string[] KindName = { "Gateway", "Probe", "Guardian", "Tapeworm", "Data Bomb", "Attack", "Attack (Hardened)", "Attack (Phasing)", "Attack (Hardened, Phasing)", "Killer", "Killer (Hardened)", "Killer (Phasing)", "Killer (Hardened, Phasing)", "Trace", "Trace & Dump", "Trace & Fry" };
        static readonly string[] ShortName = { "Sentry", "Seeker", "Warden", "Tapeworm", "Databomb", "Bruiser", "Ironclad", "Phantom", "Juggernaut", "Killer", "Butcher", "Wraith", "Reaper", "Tracer", "Hound", "Fryer" };
        static readonly string[] BandName = { "I", "II", "III", "IV", "V" };
        static readonly string[] DirName = { "north", "east", "south", "west" };

        public string Name = "";
        public int Type;
        public int SubType;
        public int Rating;
        public int Health;
        public int State;
        public bool Response;
        public bool Bypassed;
        public bool Analyzed;
        public bool WasAccessed;
        public bool SkippedLastTurn;
        // Effect levels hold turns + 1, because the turn the program runs uses one up.
        public int SlowLevel;
        public int VirusLevel;
        public int ConfusionLevel;
        public int WeakenLevel;
        public int Image;
        public Point NodeLoc;
        public ClassNode HomeNode;
        public ClassNode TargetNode;
        public ClassFile File;

        ClassNode currentNode;
        /// <summary>
        /// An ICE placed with no home (the tutorial's) takes its first node as home.
        /// </summary>
        public ClassNode CurrentNode
        {
            get { return currentNode; }
            set
            {
                currentNode = value;
                if (HomeNode == null)
                    HomeNode = value;
            }
        }

        public ClassICE()
        {
            Health = GameGlobals.MAX_HEALTH;
        }

        int GetKind()
        {
            if (Type < 3)
                return Type;
            if (Type == 3)
                return (SubType == 0) ? 3 : 4;
            if (Type == 4)
                return 5 + (SubType & 7);
            return 13 + GameGlobals.Min(SubType, 2);
        }

        /// <summary>
        /// Uses only Type, SubType and Rating. The caller sets the nodes and NodeLoc afterwards.
        /// </summary>
        public void LoadInitData()
        {
            int Band = GameGlobals.Min(Math.Max(Rating - 1, 0) / 4, 4);
            Name = ShortName[GetKind()] + " " + BandName[Band];
            Image = GetKind() * 5 + Band;
            Health = GameGlobals.MAX_HEALTH;
            Bypassed = Analyzed = WasAccessed = SkippedLastTurn = false;
            SlowLevel = VirusLevel = ConfusionLevel = WeakenLevel = 0;
            TargetNode = null;
            // White ICE watch, probes roam, black ICE sleep until a red alert.
            State = (Type == 1) ? 4 : (Type >= 4) ? 5 : 1;
        }

        /// <summary>
        /// Which: 0 base, 1 combat, 2 sensors. The system rating and smoke are added by the callers.
        /// </summary>
        public int GetEffectiveRating(int Which, bool ApplyAnalyzed)
        {
            int ret = Rating;
            if (WeakenLevel > 0)
                ret -= 4;
            // White ICE sense better under an alert but fight worse; black ICE sense worse.
            if ((Which == 2) && (Type >= 4))
                ret -= 2;
            else if ((Which == 2) && (GameGlobals.Character.System.Alert > ClassSystem.ALERT_GREEN))
                ret += 2;
            else if ((Which == 1) && (Type < 4))
                ret -= 2;
            if (ApplyAnalyzed && Analyzed)
                ret -= 2;
            return ret;
        }

        public bool HasQueried()
        {
            return (State >= 6) && (State <= 8);
        }

        public string GetTypeString()
        {
            return KindName[GetKind()];
        }

        public string GetNotes()
        {
            StringBuilder Notes = new StringBuilder();
            if (Type == 0)
                Notes.AppendFormat("Guards the {0} exit. ", DirName[SubType & 3]);
            if (File != null)
                Notes.AppendFormat("Guards the file {0}. ", File.Name);
            if (Response)
                Notes.Append("Responds to alerts. ");
            if ((State & 16) != 0)
                Notes.Append("It knows you are hostile.");
            else if (HasQueried())
                Notes.Append("It has queried you.");
            else if (Bypassed)
                Notes.Append("It has been bypassed.");
            else if ((State == 5) && (Type >= 4))
                Notes.Append("It is dormant.");
            if (Analyzed)
                Notes.AppendFormat("\nCombat {0}, sensors {1}.", GetEffectiveRating(1, false), GetEffectiveRating(2, false));
            return Notes.ToString();
        }

        public void DoQuery(ClassMatrixView View)
        {
            State = HasQueried() ? 7 : 6;
            ClassGameSound.PlayGameSound(ClassGameSound.SOUND_QUERIED);
            View.DoQuery(this);
            // A query that finds decoys sets an alarm at once.
            if (GameGlobals.Character.DecoyCount > 0)
                View.DoSetAlert(this, ClassSystem.ALERT_YELLOW);
        }

        /// <summary>
        /// One turn of this ICE, in any node. Damage to the decker is only collected here. The
        /// run never ends inside a turn, so this returns false.
        /// </summary>
        public bool DoAction(ClassMatrixView View)
        {
            ClassCharacter C = GameGlobals.Character;
            bool Here = (CurrentNode == C.CurrentNode);

            // A virus costs 5% a turn.
            if (VirusLevel > 0)
            {
                VirusLevel--;
                if (--Health <= 0)
                {
                    View.DoCrashIce(this);
                    return false;
                }
            }
            if (SlowLevel > 0)
                SlowLevel--;
            if (WeakenLevel > 0)
                WeakenLevel--;
            if (ConfusionLevel > 0)
                ConfusionLevel--;
            // A slowed ICE skips every other turn.
            SkippedLastTurn = (SlowLevel > 0) && !SkippedLastTurn;
            if (SkippedLastTurn)
                return false;
            if ((Type == 4) && ((SubType & 2) != 0))
                CurrentNode.ChooseLocation(ref NodeLoc, -1);
            if (ConfusionLevel > 0)
                return DoConfused(View, Here);
            // A tapeworm destroys its file as soon as the decker takes it, bypassed or not.
            if ((Type == 3) && (File != null) && (File == C.TransferFile))
                State = 5;

            switch (State)
            {
                case 1:
                    if (!Here || Bypassed)
                        break;
                    if ((Type >= 4) && (C.System.Alert == ClassSystem.ALERT_RED))
                    {
                        if (!Hidden(View))
                            ClassMatrixView.MarkIceAsHostile();
                    }
                    else if (WasAccessed)
                        DoQuery(View);
                    break;
                case 3:
                case 19:
                    DoMove(-1, View);
                    break;
                case 4:
                    if ((Type != 1) && (Type < 4))
                    {
                        // Stationary ICE never search: they go home.
                        State = 3;
                        TargetNode = HomeNode;
                        DoMove(-1, View);
                    }
                    else if (Here && !Bypassed && ((Type == 1) || (C.System.Alert == ClassSystem.ALERT_RED)))
                    {
                        if (Hidden(View))
                            break;
                        if (Type == 1)
                            DoQuery(View);
                        else
                            ClassMatrixView.MarkIceAsHostile();
                    }
                    else
                        DoMove(-1, View);
                    break;
                case 5:
                    if (Type == 3)
                        return DestroyFile(View, Here);
                    // A dormant black ICE that has been hurt wakes and calls a red alert.
                    if (Here && (Health < GameGlobals.MAX_HEALTH))
                    {
                        State = 1;
                        View.DoSetAlert(this, ClassSystem.ALERT_RED);
                    }
                    break;
                case 6:
                case 7:
                case 8:
                    // Deceived: back to work. Unanswered or failed: raise the alert (yellow, then
                    // red and hostile) and ask again.
                    if (Bypassed)
                        State = (Type == 1) ? 4 : 1;
                    else
                    {
                        View.DoSetAlert(this, ClassSystem.ALERT_YELLOW);
                        if (HasQueried() && Here)
                            DoQuery(View);
                        else if (HasQueried())
                            State = (Type == 1) ? 4 : 1;
                    }
                    break;
                case 17:
                    if (Here)
                        View.DoSetAlert(this, ClassSystem.ALERT_RED);
                    else
                        State = 1;
                    break;
                case 18:
                    if (Here)
                    {
                        View.DoSetAlert(this, ClassSystem.ALERT_RED);
                        if (Type >= 4)
                            Attack(View);
                    }
                    else
                        Follow(View);
                    break;
            }
            return false;
        }

        // The active hide program gets a try before a non-hostile ICE notices the decker.
        bool Hidden(ClassMatrixView View)
        {
            ClassProgram Hide = GameGlobals.Character.ActiveHide;
            if (Hide == null)
                return false;
            Bypassed = View.DoRunProgramVsIce(Hide, this);
            View.MessageView.AddMessage(string.Format(Bypassed ? "{0} was successfully bypassed by the {1} program." : "{0} was not fooled by {1} program.", Name, Hide.Name), Bypassed ? Color.Black : Color.Red);
            return Bypassed;
        }

        // Confused: attack anything in the node, raise an alarm, wander or do nothing.
        bool DoConfused(ClassMatrixView View, bool Here)
        {
            switch (GameGlobals.Random(4))
            {
                case 0:
                    List<ClassICE> Others = GameGlobals.Character.System.IceList.FindAll((ClassICE I) => (I.CurrentNode == CurrentNode) && (I != this));
                    int T = GameGlobals.Random(Others.Count + (Here ? 1 : 0));
                    if (T < Others.Count)
                    {
                        int Roll = GameGlobals.DoDieRoll(10 + Others[T].GetEffectiveRating(1, true) - GetEffectiveRating(1, true));
                        if (Roll <= 0)
                            break;
                        Others[T].Health -= GameGlobals.ComputeDamage(Roll);
                        if (Here)
                            View.MessageView.AddMessage(string.Format("{0} attacks {1}.", Name, Others[T].Name), Color.Black);
                        if (Others[T].Health <= 0)
                            View.DoCrashIce(Others[T]);
                    }
                    else if (Here && (Type >= 4))
                        Attack(View);
                    break;
                case 1:
                    View.DoSetAlert(this, ClassSystem.ALERT_YELLOW);
                    break;
                case 2:
                    if ((Type == 1) || (Type >= 4))
                        DoMove(-1, View);
                    break;
            }
            return false;
        }

        // A hostile ICE follows the decker next door unless its node is smoked. Otherwise it loses
        // track: probes and response ICE search, the rest go home.
        void Follow(ClassMatrixView View)
        {
            for (int d = 0; d < 4; d++)
            {
                if ((CurrentNode.AdjNode[d] == GameGlobals.Character.CurrentNode) && (CurrentNode.ActiveSmokeLevel == 0))
                {
                    DoMove(d, View);
                    return;
                }
            }
            if ((Type == 1) || Response)
                State = 4;
            else
            {
                State = 3;
                TargetNode = HomeNode;
            }
        }

        // The tapeworm wipes its file from the node and crashes; a data bomb also hits the decker.
        bool DestroyFile(ClassMatrixView View, bool Here)
        {
            ClassCharacter C = GameGlobals.Character;
            File.State &= ~ClassFile.STATE_IN_NODE;
            if (C.TransferFile == File)
            {
                C.TransferFile = null;
                View.UpdateBar(ClassMatrixView.BAR_TRANSFER);
            }
            if (Here)
            {
                ClassGameSound.PlayGameSound(ClassGameSound.SOUND_FILEDESTROYED);
                View.MessageView.AddMessage(string.Format("{0} has destroyed the file {1}!", Name, File.Name), Color.Red);
                if (SubType != 0)
                    Attack(View);
            }
            View.DoCrashIce(this);
            return false;
        }

        // One attack on the decker, who cannot be told from the decoys. Armor raises the decker's
        // defense, the shield absorbs, the reflect program throws damage back.
        void Attack(ClassMatrixView View)
        {
            ClassCharacter C = GameGlobals.Character;
            // Plain trace ICE stop once the decker is traced, and one trace runs at a time.
            if ((Type == 5) && ((C.TraceICE != null) || (C.Traced && (SubType == 0))))
                return;
            int Target = 10 + C.GetEffectiveRating(ClassCharacter.RATING_DEFENSE) + ((C.ActiveArmor != null) ? C.ActiveArmor.LoadedRating : 0) - (GetEffectiveRating(1, true) + C.System.Rating);
            int Roll = GameGlobals.DoDieRoll(Target);
            int Decoy = GameGlobals.Random(C.DecoyCount + 1);
            if (Roll <= 0)
            {
                View.MessageView.AddMessage(string.Format("{0} attacks and misses.", Name), Color.Black);
                return;
            }
            ClassGameSound.PlayGameSound(ClassGameSound.SOUND_ATTACKED);
            if (Decoy < C.DecoyCount)
            {
                C.DecoyCount--;
                C.DecoyLocation[Decoy] = C.DecoyLocation[C.DecoyCount];
                View.MessageView.AddMessage(string.Format("{0} destroys a decoy.", Name), Color.Black);
                return;
            }
            if (Type == 5)
            {
                // A hit starts the trace. The view counts it down and ends it.
                C.TraceICE = this;
                C.TraceType = C.Traced ? SubType : 0;
                C.TraceInitialTime = C.TraceTurnsLeft = Math.Max(4, 12 - Rating / 2);
                ClassGameSound.PlayGameSound(ClassGameSound.SOUND_TRACESTART);
                View.MessageView.AddMessage(string.Format("{0} has started a trace!", Name), Color.Red);
                View.UpdateBar(ClassMatrixView.BAR_TRACE);
                return;
            }
            int Damage = GameGlobals.ComputeDamage(Roll);
            View.MessageView.AddMessage(string.Format("{0} attacks: {1}% damage.", Name, Damage * 5), Color.Red);
            ClassProgram P = C.ActiveShield;
            if (P != null)
            {
                int Absorbed = GameGlobals.Min(Damage, P.LoadedRating);
                Damage -= Absorbed;
                P.LoadedRating -= Absorbed;
                if (P.LoadedRating > 0)
                    View.UpdateBar(ClassMatrixView.BAR_SHIELD);
                else
                {
                    View.MessageView.AddMessage(string.Format("{0} has crashed.", P.Name), Color.Red);
                    View.DoRemoveProgram(P);
                }
            }
            P = C.ActiveReflect;
            if ((P != null) && (Damage > 0))
            {
                Roll = GameGlobals.DoDieRoll(10 + C.System.Rating * 2 + GetEffectiveRating(1, true) - (C.GetEffectiveRating(ClassCharacter.RATING_ATTACK) + P.LoadedRating));
                if (Roll > 0)
                {
                    int Back = (Damage * Roll + 4) / 5;
                    Damage -= Back;
                    Health -= Back;
                    View.MessageView.AddMessage(string.Format("{0} reflects {1}% damage back to {2}.", P.Name, Back * 5, Name), Color.Blue);
                }
                else if (Roll < 0)
                {
                    // A fumbled reflect crashes the program.
                    View.MessageView.AddMessage(string.Format("{0} has crashed.", P.Name), Color.Red);
                    P.LoadedRating = 0;
                    View.DoRemoveProgram(P);
                }
            }
            // Killer ICE hurt the decker's mind, less the neural damper; the rest hurt the deck.
            if ((Type == 4) && ((SubType & 4) != 0))
                C.DamageMental += Math.Max(0, Damage - C.Hardware[ClassCharacter.HW_NEURAL_DAMPER]);
            else
                C.DamageDeck += Damage;
            if ((Health <= 0) && (Type != 3))
                View.DoCrashIce(this);
        }

        /// <summary>
        /// Dir 0..3 moves through that side; -1 lets the ICE choose: the next hop toward TargetNode
        /// while moving (State 3 or 19), a random side otherwise. Keeps CurrentICEList in step.
        /// </summary>
        public void DoMove(int Dir, ClassMatrixView View)
        {
            ClassCharacter C = GameGlobals.Character;
            if ((Dir < 0) && ((State & 15) == 3) && (TargetNode != null) && (TargetNode != CurrentNode))
            {
                // Processed[1] holds each node's hop count to TargetNode.
                CurrentNode.ParentArea.CalculatePathsToNode(TargetNode, 1);
                for (int d = 0; d < 4; d++)
                    if ((CurrentNode.AdjNode[d] != null) && ((Dir < 0) || (CurrentNode.AdjNode[d].Processed[1] < CurrentNode.AdjNode[Dir].Processed[1])))
                        Dir = d;
            }
            else if ((Dir < 0) && ((State & 15) != 3))
            {
                Dir = GameGlobals.Random(4);
                if (CurrentNode.AdjNode[Dir] == null)
                    Dir = -1;
            }
            if (Dir >= 0)
            {
                CurrentNode = CurrentNode.AdjNode[Dir];
                CurrentNode.ChooseLocation(ref NodeLoc, ClassNode.OppDir(Dir));
            }
            else if (Type != 0)
                CurrentNode.ChooseLocation(ref NodeLoc, -1);

            bool Here = (CurrentNode == C.CurrentNode);
            if (((State & 15) == 3) && ((CurrentNode == TargetNode) || (TargetNode == null)))
            {
                // Arrived. Hostile ICE back home guard; responders engage or search; others
                // take up their home state (black ICE sleep again unless the alert is red).
                if (State == 19)
                    State = Here ? 17 : 1;
                else if (CurrentNode != HomeNode)
                    State = Here ? 18 : 4;
                else
                    State = (Type == 1) ? 4 : ((Type < 4) || (C.System.Alert == ClassSystem.ALERT_RED)) ? 1 : 5;
            }

            bool Listed = C.CurrentICEList.Contains(this);
            if (Listed && !Here)
            {
                C.CurrentICEList.Remove(this);
                if (C.TargettedICE == this)
                {
                    C.TargettedICE = null;
                    View.UpdateTarget();
                }
                ClassGameSound.PlayGameSound(ClassGameSound.SOUND_ICELEAVENODE);
                View.MessageView.AddMessage(string.Format("{0} leaves the node.", Name), Color.Black);
            }
            else if (!Listed && Here)
            {
                C.CurrentICEList.Add(this);
                WasAccessed = false;
                Bypassed = Rating <= C.HighestDeceivedICE;
                ClassGameSound.PlayGameSound(ClassGameSound.SOUND_ICEENTERNODE);
                View.MessageView.AddMessage(string.Format("{0} enters the node.", Name), Color.Black);
                // An ICE that knows the decker, or a traced decker, turns the whole node hostile.
                if (((State & 16) != 0) || C.Traced)
                    ClassMatrixView.MarkIceAsHostile();
            }
        }

        public void Save(StreamWriter sw)
        {
            sw.WriteLine(Name);
            sw.WriteLine(Type);
            sw.WriteLine(SubType);
            sw.WriteLine(Rating);
            sw.WriteLine(Health);
            sw.WriteLine(State);
            sw.WriteLine(Response);
            sw.WriteLine(Bypassed);
            sw.WriteLine(Analyzed);
            sw.WriteLine(WasAccessed);
            sw.WriteLine(SkippedLastTurn);
            sw.WriteLine(SlowLevel);
            sw.WriteLine(VirusLevel);
            sw.WriteLine(ConfusionLevel);
            sw.WriteLine(WeakenLevel);
            sw.WriteLine(Image);
            sw.WriteLine(NodeLoc.X);
            sw.WriteLine(NodeLoc.Y);
            SaveNode(sw, HomeNode);
            SaveNode(sw, CurrentNode);
            SaveNode(sw, TargetNode);
            sw.WriteLine((File == null) ? -1 : HomeNode.FileList.IndexOf(File));
        }

        public void Load(StreamReader sr, short MajorVersion, short MinorVersion, ClassSystem Sys)
        {
            Name = sr.ReadLine();
            Type = int.Parse(sr.ReadLine());
            SubType = int.Parse(sr.ReadLine());
            Rating = int.Parse(sr.ReadLine());
            Health = int.Parse(sr.ReadLine());
            State = int.Parse(sr.ReadLine());
            Response = bool.Parse(sr.ReadLine());
            Bypassed = bool.Parse(sr.ReadLine());
            Analyzed = bool.Parse(sr.ReadLine());
            WasAccessed = bool.Parse(sr.ReadLine());
            SkippedLastTurn = bool.Parse(sr.ReadLine());
            SlowLevel = int.Parse(sr.ReadLine());
            VirusLevel = int.Parse(sr.ReadLine());
            ConfusionLevel = int.Parse(sr.ReadLine());
            WeakenLevel = int.Parse(sr.ReadLine());
            Image = int.Parse(sr.ReadLine());
            NodeLoc = new Point(int.Parse(sr.ReadLine()), int.Parse(sr.ReadLine()));
            HomeNode = LoadNode(sr, Sys);
            CurrentNode = LoadNode(sr, Sys);
            TargetNode = LoadNode(sr, Sys);
            // ClassFile does not save its tapeworm, so the link is made again from this side.
            int FileIndex = int.Parse(sr.ReadLine());
            if (FileIndex != -1)
            {
                File = HomeNode.FileList[FileIndex];
                File.Tapeworm = this;
            }
        }

        // A node is kept as its area's index and its index in that area, which do not change
        // when the system's node list is rebuilt area by area on load.
        static void SaveNode(StreamWriter sw, ClassNode Node)
        {
            sw.WriteLine((Node == null) ? -1 : Node.ParentArea.System.AreaList.IndexOf(Node.ParentArea));
            sw.WriteLine((Node == null) ? -1 : Node.ParentArea.NodeList.IndexOf(Node));
        }

        static ClassNode LoadNode(StreamReader sr, ClassSystem Sys)
        {
            int Area = int.Parse(sr.ReadLine());
            int Index = int.Parse(sr.ReadLine());
            return (Area == -1) ? null : Sys.AreaList[Area].NodeList[Index];
        }
    }
}
