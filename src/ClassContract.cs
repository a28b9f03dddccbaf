/*
 * Generates, describes, judges and stores a job against one corporation's system. Generate rolls
 * every field from the character's reputation and GameGlobals.Random. GetTypeText,
 * GetTargetObjectText and GetDescriptiveText turn those fields into display text through the
 * static tables. GetContractStatus compares the contract held by GameGlobals.Character with the
 * state of its current system. Save and Load write and read the same nine values in the same
 * order, one per line. The enum order matters: several branches test ranges of CONTRACT_TYPE and
 * CONTRACT_TARGETS rather than single values.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CyberDeck
{
    /// <summary>
    /// A job offered to the decker against one corporation's system.
    /// </summary>
    public class ClassContract
    {
        /// <summary>
        /// Order matters: file jobs are the values up to CONT_EDIT and I/O jobs those up to
        /// CONT_SABOTAGE_IO. TypeText and the Verbs of GetDescriptiveText are indexed by this
        /// value.
        /// </summary>
        public enum CONTRACT_TYPE { CONT_STEAL, CONT_STEAL_ERASE, CONT_ERASE, CONT_EDIT, CONT_DEACTIVATE_IO, CONT_ACTIVATE_IO,
            CONT_SABOTAGE_IO, CONT_CRASH_SYSTEM, CONT_BACKDOOR, CONT_RUN_PROGRAM }
        /// <summary>
        /// 0..13 are file contents (ClassFile.ValuableFileContents, the quest file's Contents),
        /// then the I/O devices of IOTargets, then the run-program nodes.
        /// </summary>
        public enum CONTRACT_TARGETS { CT_IO = ClassFile.NUM_VAL_FILES, CT_NODE_CPU = CT_IO + 10, CT_NODE_IO, CT_NODE_DS }

        /// <summary>
        /// One entry per CONTRACT_TYPE, in the same order. The first word of each I/O entry also
        /// becomes the verb in descriptions and status lines.
        /// </summary>
        static readonly string[] TypeText = { "Steal Files", "Steal & Erase Files", "Erase Files", "Alter Files", "Deactivate I/O",
            "Activate I/O", "Sabotage I/O", "Crash System", "Create Backdoor", "Run Program" };
        /// <summary>
        /// Indexed by TargetObject - CT_IO. CT_NODE_CPU sits ten values above CT_IO, so this table
        /// must keep exactly ten entries.
        /// </summary>
        static readonly string[] IOTargets = { "security cameras", "alarm system", "door locks", "elevators", "lighting system",
            "climate control", "fire suppression system", "phone system", "power grid", "production line" };
        /// <summary>
        /// Same order as CT_NODE_CPU, CT_NODE_IO and CT_NODE_DS.
        /// </summary>
        static readonly string[] NodeTargets = { "CPU", "I/O node", "datastore" };
        // A corporation's name is CorpFirst[index % 10] + CorpLast[index / 10], so each of the 100 is distinct.
        static readonly string[] CorpFirst = { "Omni", "Axis", "Nova", "Helix", "Quantum", "Titan", "Zenith", "Vector", "Apex", "Cobalt" };
        static readonly string[] CorpLast = { "Tech", "Dynamics", "Systems", "Industries", "Networks", "Labs", "Holdings", "Biotech",
            "Logistics", "Global" };

        public CONTRACT_TYPE Type;
        /// <summary>
        /// What the job acts on, depending on Type: a file-contents index, an I/O device or a node.
        /// </summary>
        public CONTRACT_TARGETS TargetObject;
        /// <summary>
        /// How many files or I/O nodes are targeted. It is at least 1, and always 1 for crash,
        /// backdoor and run-program jobs.
        /// </summary>
        public int NumTargets;
        /// <summary>
        /// Generate sets it from 1 up to 99, so Corporation % 10 and Corporation / 10 stay inside
        /// the name tables.
        /// </summary>
        public int Corporation;
        public int SystemSize;
        /// <summary>
        /// Kept between 1 and 20 by Generate; it drives Pay.
        /// </summary>
        public int Difficulty;
        public int DaysLeft;
        public int Pay;
        // The run must not raise a red alert (Character.RunFlags & CRF_ALARMS_SET).
        bool NoAlarms;

        public string CorporationName
        {
            // For example, Corporation 37 gives CorpFirst[7] and CorpLast[3], "Vector Industries".
            get { return CorpFirst[Corporation % 10] + " " + CorpLast[Corporation / 10]; }
        }

        /// <summary>
        /// Rolls a contract for GameGlobals.Character's reputation. The system size is about
        /// RepLevel + 1, and the corporation is one of the five of that size, so (Corporation + 4)
        /// / 5 == SystemSize. Never touches Character.System.
        /// </summary>
        public void Generate()
        {
            // RepLevel plus 0 to 2, clamped to 1..20; RepLevel 5 gives a size of 5, 6 or 7.
            SystemSize = Math.Max(1, Math.Min(20, GameGlobals.Character.RepLevel + GameGlobals.Random(3)));
            // Four consecutive numbers per size: size 3 gives 11 to 14, and (11 + 4) / 5 through
            // (14 + 4) / 5 are all 3.
            Corporation = (SystemSize - 1) * 5 + 1 + GameGlobals.Random(4);
            Type = (CONTRACT_TYPE)GameGlobals.Random(10);
            NumTargets = 1;
            Difficulty = SystemSize;
            // File jobs target a kind of file contents. Bigger systems can ask for extra files:
            // size 16 adds 0 to 2, and sizes below 8 add none.
            if (Type <= CONTRACT_TYPE.CONT_EDIT)
            {
                TargetObject = (CONTRACT_TARGETS)GetFileTypeForCorp(Corporation);
                NumTargets += GameGlobals.Random(1 + SystemSize / 8);
            }
            else if (Type <= CONTRACT_TYPE.CONT_SABOTAGE_IO)
            {
                // I/O jobs pick one of the ten devices, with the same extra-target rule as file
                // jobs.
                TargetObject = CONTRACT_TARGETS.CT_IO + GameGlobals.Random(IOTargets.Length);
                NumTargets += GameGlobals.Random(1 + SystemSize / 8);
            }
            else if (Type == CONTRACT_TYPE.CONT_RUN_PROGRAM)
                TargetObject = CONTRACT_TARGETS.CT_NODE_CPU + GameGlobals.Random(3);
            else
            {
                // Crash and backdoor jobs always act on the CPU and are one step harder. With the
                // check below, they end two steps above SystemSize.
                TargetObject = CONTRACT_TARGETS.CT_NODE_CPU;
                Difficulty++;
            }
            // Steal & erase, alter, and every type from sabotage on (sabotage, crash, backdoor,
            // run program) add one step.
            if (Type == CONTRACT_TYPE.CONT_STEAL_ERASE || Type == CONTRACT_TYPE.CONT_EDIT || Type >= CONTRACT_TYPE.CONT_SABOTAGE_IO)
                Difficulty++;
            // Only an alter job can carry the no-alarm condition, on about half of them, and it
            // adds a further step.
            NoAlarms = Type == CONTRACT_TYPE.CONT_EDIT && GameGlobals.Random(2) == 0;
            if (NoAlarms)
                Difficulty++;
            // Each target beyond the first adds a step, and the total is capped at 20. The floor
            // of 1 comes from SystemSize.
            Difficulty = Math.Min(20, Difficulty + NumTargets - 1);
            // Five to fourteen days to finish.
            DaysLeft = 5 + GameGlobals.Random(10);
            // Quadratic in difficulty: Difficulty 3 gives 300 + 450 = 750.
            Pay = 100 * Difficulty + 50 * Difficulty * Difficulty;
            // Each extra target adds half the base: two targets turn 750 into 1125.
            Pay += Pay * (NumTargets - 1) / 2;
            // Then a random change of -15% to +15% with integer division: 1125 becomes anything
            // from 957 to 1293.
            Pay += Pay * (GameGlobals.Random(31) - 15) / 100;
        }

        public string GetTypeText()
        {
            return TypeText[(int)Type];
        }

        public string GetTargetObjectText()
        {
            // Below CT_IO the value is a file-contents index, then an I/O device, then a node
            // kind. Each subtraction turns it into an index into its own table.
            if (TargetObject < CONTRACT_TARGETS.CT_IO)
                return ClassFile.ValuableFileContents[(int)TargetObject].ToLower();
            if (TargetObject < CONTRACT_TARGETS.CT_NODE_CPU)
                return IOTargets[TargetObject - CONTRACT_TARGETS.CT_IO];
            return NodeTargets[TargetObject - CONTRACT_TARGETS.CT_NODE_CPU];
        }

        public string GetDescriptiveText()
        {
            // Singular or counted phrase, used by the file jobs only.
            string Files = NumTargets == 1 ? "the file" : NumTargets + " files";
            string Txt;
            switch (Type)
            {
                case CONTRACT_TYPE.CONT_STEAL:
                case CONTRACT_TYPE.CONT_STEAL_ERASE:
                case CONTRACT_TYPE.CONT_ERASE:
                case CONTRACT_TYPE.CONT_EDIT:
                    // Indexed by (int)Type, which reaches these four cases only for values 0 to 3.
                    string[] Verbs = { "steal", "steal and then erase", "erase", "alter" };
                    // {4} pluralises "file" when there is more than one target.
                    Txt = string.Format("A client wants you to {0} {1} containing {2} in the {3} system. The file{4} will be in a datastore.",
                        Verbs[(int)Type], Files, GetTargetObjectText(), CorporationName, NumTargets == 1 ? "" : "s");
                    break;
                case CONTRACT_TYPE.CONT_CRASH_SYSTEM:
                    Txt = string.Format("A client wants you to crash the {0} system. Find the CPU and crash it.", CorporationName);
                    break;
                case CONTRACT_TYPE.CONT_BACKDOOR:
                    Txt = string.Format("A client wants you to create a backdoor into the {0} system. Find the CPU and create it there.", CorporationName);
                    break;
                case CONTRACT_TYPE.CONT_RUN_PROGRAM:
                    // A system has one CPU, so it is "the" CPU; an I/O node or datastore is "a
                    // specific" one.
                    Txt = string.Format("A client will supply a program which you must run in {0} {1} of the {2} system. Stay in the node until it completes.",
                        TargetObject == CONTRACT_TARGETS.CT_NODE_CPU ? "the" : "a specific", GetTargetObjectText(), CorporationName);
                    break;
                default:
                    // The remaining types are the three I/O jobs. The verb is the first word of
                    // TypeText, so "Sabotage I/O" reads "sabotage". The last two arguments switch
                    // between "node ... controls" and "nodes ... control".
                    Txt = string.Format("A client wants you to {0} the {1} of {2}. Find the I/O node{3} that control{4} it in their system.",
                        GetTypeText().Split(' ')[0].ToLower(), GetTargetObjectText(), CorporationName,
                        NumTargets == 1 ? "" : "s", NumTargets == 1 ? "s" : "");
                    break;
            }
            if (NoAlarms)
                Txt += "\nYou must not set off a red alert.";
            return Txt;
        }

        /// <summary>
        /// Contents for a valuable file of the system being built (Character.System).
        /// </summary>
        public static int GetFileTypePerCorp()
        {
            // Needs Character.System already set; Generate instead passes its own Corporation to
            // GetFileTypeForCorp.
            return GetFileTypeForCorp(GameGlobals.Character.System.nCorporation);
        }

        // Half the time one of the two kinds of file the corporation's line of business (7 of them) keeps.
        static int GetFileTypeForCorp(int Corp)
        {
            // For Corporation 37, 37 % 7 is 2, so the contents are 4 or 5. The other half of the
            // time, any of the NUM_VAL_FILES kinds can come up.
            if (GameGlobals.Random(2) == 0)
                return (Corp % 7) * 2 + GameGlobals.Random(2);
            return GameGlobals.Random(ClassFile.NUM_VAL_FILES);
        }

        /// <summary>
        /// Checks the run's system against Character.Contract. Returns 1 when every target is
        /// done, -1 when one can no longer be done (or, at the end of a run, nothing was done),
        /// else 0. Result gets one word, Task a line per target.
        /// </summary>
        public static int GetContractStatus(ref string Result, ref string Task, bool InProgress, bool SystemCrashed)
        {
            ClassContract C = GameGlobals.Character.Contract;
            ClassSystem S = GameGlobals.Character.System;
            // Without a contract or a system there is nothing to check, so the result is a failure
            // with no target lines.
            if (C == null || S == null)
            {
                Result = "Failed";
                Task = "No contract";
                return -1;
            }
            List<string> Lines = new List<string>();
            int Done = 0, Failed = 0, Total = 0;
            // File jobs get one status line and one count per file that BuildFileList returns.
            if (C.Type <= CONTRACT_TYPE.CONT_EDIT)
            {
                List<ClassFile> Files = new List<ClassFile>();
                S.BuildFileList(Files, true);
                foreach (ClassFile F in Files)
                {
                    // Three facts decide each file's status: it is still in its node, it was
                    // altered in the node, and an unaltered copy is in the deck.
                    bool InNode = (F.State & ClassFile.STATE_IN_NODE) != 0;
                    bool Edited = (F.State & ClassFile.STATE_EDITED_N) != 0;
                    // A download of an altered file is worthless, as in ShowResults.
                    bool InDeck = (F.State & ClassFile.STATE_IN_DECK) != 0 && (F.State & ClassFile.STATE_EDITED_D) == 0;
                    bool Ok, Bad;
                    string St;
                    switch (C.Type)
                    {
                        case CONTRACT_TYPE.CONT_STEAL:
                            Ok = InDeck;
                            // A steal can no longer succeed once the file is neither downloaded
                            // nor still unaltered in its node.
                            Bad = !InDeck && (!InNode || Edited);
                            St = Ok ? "downloaded" : Bad ? (InNode ? "altered" : "erased") : "not downloaded";
                            break;
                        case CONTRACT_TYPE.CONT_STEAL_ERASE:
                            // The copy must be in the deck and the original gone from the node. A
                            // download not yet erased is neither done nor failed.
                            Ok = InDeck && !InNode;
                            Bad = !InDeck && (!InNode || Edited);
                            St = Ok ? "downloaded and erased" : InDeck ? "downloaded, not erased" : Bad ? (InNode ? "altered" : "erased") : "not downloaded";
                            break;
                        case CONTRACT_TYPE.CONT_ERASE:
                            Ok = !InNode;
                            // An erase target left in place can still be erased, so this type
                            // never fails on a file.
                            Bad = false;
                            St = Ok ? "erased" : "not erased";
                            break;
                        default:
                            // For an alter job, the altered file must still be in the node;
                            // erasing it instead makes the job impossible.
                            Ok = Edited && InNode;
                            Bad = !InNode;
                            St = Ok ? "altered" : Bad ? "erased" : "not altered";
                            break;
                    }
                    Lines.Add(string.Format("File {0}: {1}", F.Name, St));
                    Total++;
                    if (Ok) Done++;
                    if (Bad) Failed++;
                }
            }
            else if (C.Type == CONTRACT_TYPE.CONT_CRASH_SYSTEM || C.Type == CONTRACT_TYPE.CONT_BACKDOOR)
            {
                // Crash and backdoor have a single target, judged by the caller's SystemCrashed
                // flag or the system's Backdoor flag.
                bool Ok = C.Type == CONTRACT_TYPE.CONT_CRASH_SYSTEM ? SystemCrashed : S.Backdoor;
                Lines.Add((C.Type == CONTRACT_TYPE.CONT_CRASH_SYSTEM ? "System crashed: " : "Backdoor created: ") + (Ok ? "yes" : "no"));
                Total++;
                if (Ok) Done++;
            }
            else
            {
                // I/O nodes, or the client program's node: done once Activated.
                List<ClassNode> Nodes = new List<ClassNode>();
                // A CPU target is the one SystemCPU. Otherwise a run-program datastore target
                // lists the datastores, and every other case, I/O jobs included, lists I/O nodes.
                if (C.TargetObject == CONTRACT_TARGETS.CT_NODE_CPU)
                    Nodes.Add(S.SystemCPU);
                else
                    S.BuildNodeList(Nodes, C.TargetObject == CONTRACT_TARGETS.CT_NODE_DS ? ClassNode.NODE_TYPES.NT_DS : ClassNode.NODE_TYPES.NT_IO, true);
                // Run-program lines say "completed"; I/O jobs add "d" to their verb, as in
                // "deactivated" or "sabotaged".
                string Verb = C.Type == CONTRACT_TYPE.CONT_RUN_PROGRAM ? "completed" : C.GetTypeText().Split(' ')[0].ToLower() + "d";
                foreach (ClassNode N in Nodes)
                {
                    Lines.Add(string.Format("{0} {1}: {2}", C.Type == CONTRACT_TYPE.CONT_RUN_PROGRAM ? "Client program in" : "I/O node",
                        N.Name, N.Activated ? Verb : "not yet"));
                    Total++;
                    if (N.Activated) Done++;
                }
            }
            // The alarm condition adds a line, and a failure when a red alert was set. It is not
            // counted among the targets in Total.
            if (C.NoAlarms)
            {
                bool Alarm = (GameGlobals.Character.RunFlags & ClassCharacter.CRF_ALARMS_SET) != 0;
                Lines.Add("Red alert avoided: " + (Alarm ? "no" : "yes"));
                if (Alarm) Failed++;
            }
            Task = string.Join("\n", Lines);

            // The checks run in this order: any failure wins, then all targets done. With no
            // targets at all, 0 == 0 counts as success.
            if (Failed > 0)
            {
                Result = "Failed";
                return -1;
            }
            if (Done == Total)
            {
                Result = "Success";
                return 1;
            }
            // Mid-run, unfinished targets are only pending.
            if (InProgress)
            {
                Result = "In Progress";
                return 0;
            }
            // At the end of a run, some targets done gives a partial result (0) and none gives a
            // failure (-1).
            Result = Done > 0 ? "Partial" : "Failed";
            return Done > 0 ? 0 : -1;
        }

        /// <summary>
        /// One value per line, in the fixed order Load reads back. NoAlarms is written as True or
        /// False for bool.Parse.
        /// </summary>
        public void Save(StreamWriter sw)
        {
            sw.WriteLine((int)Type);
            sw.WriteLine((int)TargetObject);
            sw.WriteLine(NumTargets);
            sw.WriteLine(Corporation);
            sw.WriteLine(SystemSize);
            sw.WriteLine(Difficulty);
            sw.WriteLine(DaysLeft);
            sw.WriteLine(Pay);
            sw.WriteLine(NoAlarms);
        }

        public void Load(StreamReader sr, short MajorVer, short MinorVer)
        {
            Type = (CONTRACT_TYPE)int.Parse(sr.ReadLine());
            TargetObject = (CONTRACT_TARGETS)int.Parse(sr.ReadLine());
            NumTargets = int.Parse(sr.ReadLine());
            Corporation = int.Parse(sr.ReadLine());
            SystemSize = int.Parse(sr.ReadLine());
            Difficulty = int.Parse(sr.ReadLine());
            DaysLeft = int.Parse(sr.ReadLine());
            Pay = int.Parse(sr.ReadLine());
            NoAlarms = bool.Parse(sr.ReadLine());
        }
    }
}
