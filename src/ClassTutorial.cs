/*
 * Runs four scripted tutorials: the home screen, the program types, ICE, and a live matrix run.
 * Each is a chain of message boxes. Most step methods show one box, store their own step number in
 * GameData.TutorialSteps, call Player.WriteAdjust, and hand the box the next step method.
 * StartTutorial picks a tutorial, and its SetupInProgress method reads the stored number, so that
 * number also serves as the resume point. The matrix tutorial also loads a character from a file,
 * pushes a ClassMatrixView, and hooks polling methods into CheckStep for steps that wait on the
 * player. The static fields TM, CMV, TargetICE and TargetProgram carry the parent screen and the
 * watched objects from one call to the next.
 */
using Managers;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
namespace CyberDeck
{
    /// <summary>
    /// All state lives in static fields, so only one tutorial can be in progress at a time.
    /// Starting a home, programs or ICE tutorial overwrites TM. Starting the matrix tutorial
    /// overwrites CMV and the shared Target fields.
    /// </summary>
    static class ClassTutorial
    {
        /// <summary>
        /// These ids do two jobs: they are the selector passed to StartTutorial, and the index into
        /// GameData.TutorialSteps where each tutorial's progress is kept. MatrixButtons (2) has no
        /// case in StartTutorial, so asking for it, or for any value other than 0, 1, 3 or 4, does
        /// nothing.
        /// </summary>
        public const int HomeView = 0;
        public const int MatrixView = 1;
        public const int MatrixButtons = 2;
        public const int Programs = 3;
        public const int ICE = 4;

        /// <summary>
        /// Signature of a step check. It takes no arguments and returns nothing, so a check can
        /// only act through the static fields and GameGlobals.Character.
        /// </summary>
        public delegate void CheckTutorial();
        /// <summary>
        /// Null when no step is waiting on the player. Steps that need the player to act assign one
        /// of the Wait/Check methods here. Those methods return early until their condition holds,
        /// so they do nothing unless invoked repeatedly. On success each one must set this to null
        /// or to a new check; otherwise its follow-up step would open again on the next call.
        /// </summary>
        public static CheckTutorial CheckStep = null;
        /// <summary>
        /// The probe ICE built by Setup13. MatrixTut13 queries the player with it, and Check14
        /// watches its Bypassed flag to end step 13.
        /// </summary>
        private static ClassICE TargetICE = null;
        /// <summary>
        /// Reused for two unrelated jobs. In steps 4 to 7 it holds the unloaded type 9 program
        /// added by SetupMatrixTut2a, which WaitForProgram1 compares against TransferProgram. From
        /// step 15 on, MatrixTut15 resets it to null, and Check16 then uses it as a two-phase flag
        /// holding the running scan.
        /// </summary>
        private static ClassProgram TargetProgram = null;
        /// <summary>
        /// The menu passed to the home, programs and ICE setups. Their message boxes take it as
        /// their parent screen. The matrix tutorial parents its boxes on CMV instead and never
        /// reads this field.
        /// </summary>
        private static ClassTutorialMenu TM;
        /// <summary>
        /// The matrix view created by each matrix tutorial start. Every matrix step method uses it
        /// to enter nodes, edit the software list and parent its boxes, so it must be set before
        /// any of them runs.
        /// </summary>
        private static ClassMatrixView CMV;

        /// <summary>
        /// Dispatches to the setup for one tutorial. Each setup resumes at the step saved for that
        /// tutorial instead of always starting over.
        /// </summary>
        public static void StartTutorial(int Tutorial, ClassTutorialMenu menu)
        {
            switch (Tutorial)
            {
                case HomeView:
                    SetupInProgressHomeView(menu);
                    break;
                case MatrixView:
                    SetupInProgressMatrixTut(menu);
                    break;
                case Programs:
                    SetupInProgressProgramsTut(menu);
                    break;
                case ICE:
                    SetupInProgressICETut(menu);
                    break;
            }
        }

        //ICE Tut
        private static void SetupInProgressICETut(ClassTutorialMenu menu)
        {
            // TM has to be assigned before any ICETut method runs, because every box in this
            // tutorial uses TM as its parent.
            TM = menu;
            // A saved value of 1 to 5 reopens that box. A value of 0 (never started) or 6 (written
            // by ICETut6 after the last box) falls to the default, so a finished ICE tutorial
            // starts again from ICETut1.
            switch (GameData.TutorialSteps[ICE])
            {
                case 1:
                    ICETut1();
                    break;
                case 2:
                    ICETut2();
                    break;
                case 3:
                    ICETut3();
                    break;
                case 4:
                    ICETut4();
                    break;
                case 5:
                    ICETut5();
                    break;
                default: //This shouldn't happen
                    ICETut1();
                    break;
            }
        }

        /// <summary>
        /// First ICE box. It offers OK and Cancel and hands ICETut2 to the box as its follow-on, so
        /// the chain moves on only through the box and never by returning here.
        /// </summary>
        private static void ICETut1()
        {
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(240, 60, 800, 650), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, ICETut2, null);
            MB.AddMessage("ICE (Intrusion Countermeasure Elements)" +
                " are semi-autonomous programs which act as the security force for a system." +
                " These ICE attempt to keep the system safe from hackers while allowing legitimate" +
                " users to go about their business. Most ICE can be bypassed with" +
                " Hide or Deceive programs.\n\n" +
                "Each ICE has a rating that can be viewed with an Analyze Program. " +
                "This rating is a measure of the strength of the ICE. The higher the " +
                "rating, the more likely the ICE is to resist the effects of your " +
                "programs, and the more likely it is for the ICE to damage you in combat." +
                "\n\nICE falls into two main categories: White ICE and Black ICE. White ICE is always active in a system. Its job is to monitor the normal operations of the system and look for security problems. Once a problem is found, it raises an alarm and activates the Black ICE. Black ICE are the soldiers of the system. They actively seek to attack intruders. Black ICE is normally inactive until a system goes into red alert. White ICE get a bonus to detecting intruders under a yellow or red alert, but have a penalty in combat, while Black ICE incur a penalty to their ability to detect intruders. Although ICE can take on any appearance, there are several general classifications of ICE.", Vector2.Zero, Color.Black);
            // The step is saved as soon as the box is shown, so a quit resumes on this same box.
            GameData.TutorialSteps[ICE] = 1;
            // Called after the assignment, so whatever WriteAdjust records already includes the
            // new step value.
            Player.WriteAdjust();
        }

        private static void ICETut2()
        {
            // This box is 1200 pixels wide against ICETut1's 800, which leaves room for the longer
            // White ICE text. ICETut3 and ICETut5 use the same width.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(40, 35, 1200, 650), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, ICETut3, null);
            MB.AddMessage("White Ice\n\nGateway ICE acts as a security door from one part of a system to another. It bars passage to anyone who does not have access to that portion of the system. You can use a Hide or Deceive program to bypass a gateway.\n\nGuardian ICE guards access to the node itself. If a guardian is present in a node, you must bypass it with a Hide or Deceive program in order to access the node’s functions.\n\nA tapeworm is similar to a guardian, except that instead of guarding a whole node, it guards a single file within a datastore. The tapeworm is designed to destroy the file it is guarding if it is accessed illegally, or if the tapeworm is attacked. Tapeworms can be bypassed with a Deceive program in order to scan the file, but must be defeated with a Decrypt program in order to access the file.\n\nA databomb is a special type of tapeworm that attacks the Decker as it destroys its file. Otherwise, it is just like a tapeworm.\n\nProbe ICE wanders the system examining the credentials of users in order to check for people being where they are not allowed. Probes will actively look for users to query. They can be bypassed with a hide or deceive program.", Vector2.Zero, Color.Black);
            // Each box stores its own number, not the next one. A player who leaves during the
            // gateway and probe text therefore resumes on this box through case 2 of
            // SetupInProgressICETut.
            GameData.TutorialSteps[ICE] = 2;
            Player.WriteAdjust();
        }

        private static void ICETut3()
        {
            // Follow-on is ICETut4. The five boxes are linked strictly in order, ICETut1 to
            // ICETut5 and then ICETut6; to insert a box, change the follow-on of the box before
            // it.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(40, 35, 1200, 650), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, ICETut4, null);
            MB.AddMessage("Black Ice\n\nAttack ICE is the primary response force for a system. Attack ICE seeks to attack the intruder directly. Normally, Attack ICE will attack the intruder's deck, attempting to dump the intruder from the system. Killer Attack ICE, however, attempts to actually kill the decker (you) by creating neural bio-feedback surges into the decker's brain. There are two options that an attack ICE may have: Phasing and Hardening.\n\nPhasing is special programming the makes the ICE harder to target by randomly changing its location in the node, making the ICE's location indistinct. Normal Attack programs have a hard time hitting phasing ICE. However, phasing ICE is vulnerable to Area-Attack programs. Phasing ICE is particularly resistant to Piercing-Attack programs.\n\nHardening is special programming that makes an ICE more difficult to damage in combat, similar to a decker's Armor program. Normal Attack programs have a hard time damaging hardened ICE. However, hardened ICE is vulnerable to Piercing-Attack programs. Hardened ICE is particularly resistant to Area-Attack programs.\n\nTrace ICE attempts to trace the user's entry point into the system. When a trace ICE attacks the decker and hits, a trace is started. It will take several turns for the trace to complete, in which time you can use a Relocate program to stop the trace, or crash the Trace ICE through normal combat. Once a trace completes, all ICE in the system will automatically know that you are hostile. In addition, your defense and stealth ratings will be lowered.", Vector2.Zero, Color.Black);
            GameData.TutorialSteps[ICE] = 3;
            Player.WriteAdjust();
        }

        private static void ICETut4()
        {
            // Same 800 by 650 frame as ICETut1. Only the width and left edge vary between ICE
            // boxes; the top, colours and button set stay fixed until the last box.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(240, 60, 800, 650), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, ICETut5, null);
            MB.AddMessage("Black Ice, Continued\n\nNormal Trace ICE will stop attacking once your entry point into the system has been traced. Some types of Trace ICE, however, will attempt a second trace to determine your entry point into the matrix, which in effect reveals your real-world location. When it finds this, it will attack your defenseless deck. What happens as a result of this attack depends on the type of ICE. Trace & Dump ICE will immediately dump you from the system. Trace & Fry will dump you from the system, and then attempt to cause a power surge in your cyberdeck to damage one of your chips. Any time an extended trace completes, there is a chance that the corporation will send law enforcement officials to arrest you. The moral of this story is, don't get traced.", Vector2.Zero, Color.Black);
            GameData.TutorialSteps[ICE] = 4;
            Player.WriteAdjust();
        }

        private static void ICETut5()
        {
            // The last ICE box offers only OK, and its follow-on is ICETut6, which stores the
            // completion value.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(40, 60, 1200, 650), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OK, TM, ICETut6, null);
            MB.AddMessage("ICE Behavior\n\nNormally, White ICE does its job guarding the system and looking for intruders, while Black ICE is dormant. Probe ICE will wander the system querying anyone it finds, while other white ICE only query those who attempt to access or bypass them. When an ICE queries you, it is asking for your passcode, which says that you are a legitimate user who has permission to be in the system. Since you don't really have one, you can use a Deceive program to attempt to fool the ICE. If the deceive fails, or if you don't answer the query, the ICE will set a yellow alert and attempt to query you again. If the system is already in yellow alert and you fail to answer a query, the ICE will set a red alert and mark you as hostile. Under a yellow or red alert, all White ICE get a bonus to their ability to detect intruders. This is because the system is devoting more processing power to the ICE to increase the effectiveness of their detection algorithms. All ICE will also attempt to set a red alert if attacked.", Vector2.Zero, Color.Black);
            // The second paragraph is placed at GetNextY, so it starts directly below the first
            // one, however many lines that paragraph wrapped to.
            MB.AddMessage("\nWhenever an ICE recognizes you as hostile, it immediately alerts all other ICE in the same node that you are hostile. In addition, if the node is not silenced, the ICE will alert other ICE in the system to your whereabouts. Most systems allocate a certain amount of Black ICE as \"response ICE\", who respond to security alerts. Expect company.\n\nIf you leave a node, all ICE which remain in the node lose knowledge of you. If you then reenter that node, the ICE will not automatically know that you are hostile. They may, however, query you to determine your legitimacy. The exception to this rule is that if you are being trailed by an ICE who knows that you are hostile, it will alert all ICE in the node that you are hostile. What this means is that as long as one ICE who knows you are illegal is following you from node to node, any ICE you encounter will learn of your hostility.", new Vector2(0, MB.GetNextY()), Color.Black);
            GameData.TutorialSteps[ICE] = 5;
            Player.WriteAdjust();
        }

        /// <summary>
        /// Shows no box; it only stores 6. No case in SetupInProgressICETut matches 6, so the next
        /// start of the ICE tutorial takes the default branch and replays from the first box.
        /// </summary>
        private static void ICETut6()
        {
            GameData.TutorialSteps[ICE] = 6;
            Player.WriteAdjust();
        }

        //Programs Tut

        private static void SetupInProgressProgramsTut(ClassTutorialMenu menu)
        {
            // Sets the parent for the ProgramsTut boxes. Like the ICE setup, it must come before
            // the dispatch.
            TM = menu;
            // Saved values 1 to 8 reopen that page. A value of 0, or 9 from ProgramsTut9, takes
            // the default branch and starts again at ProgramsTut1.
            switch (GameData.TutorialSteps[Programs])
            {
                case 1:
                    ProgramsTut1();
                    break;
                case 2:
                    ProgramsTut2();
                    break;
                case 3:
                    ProgramsTut3();
                    break;
                case 4:
                    ProgramsTut4();
                    break;
                case 5:
                    ProgramsTut5();
                    break;
                case 6:
                    ProgramsTut6();
                    break;
                case 7:
                    ProgramsTut7();
                    break;
                case 8:
                    ProgramsTut8();
                    break;
                default:
                    ProgramsTut1();
                    break;
            }
        }

        /// <summary>
        /// Overview page. The intro sentence goes into the box through the constructor, and
        /// everything else is laid out beneath it using GetNextY.
        /// </summary>
        private static void ProgramsTut1()
        {
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(240, 60, 800, 650), "Deckers run various types of programs on their deck to accomplish their contracts. There are a variety of classes of programs. Each program also has a rating which will also affect the load on the deck. Improving the CPU will allow the decker to load more programs."
                , Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, ProgramsTut2);
            // GetNextY gives the y just below what the box holds so far. Here it places the second
            // sentence under the constructor text, whose height depends on wrapping.
            int y = MB.GetNextY();
            MB.AddMessage("\nThe program icons, which will each be covered in their own step, are as follows:", new Vector2(0, y), Color.Black);

            //Analyze, Armor
            int x = 0;
            // The icon grid starts below the second sentence. Each row has an icon at x and its
            // label 40 pixels to the right, with two columns at x = 0 and x = 300 and rows 40
            // pixels apart. With eleven rows, Weaken ends at the starting y plus 400.
            y = MB.GetNextY();
            // Each SoftwareImages index here is paired with its label, and the detail pages reuse
            // the same pairings; for example, index 16 is Analyze again in ProgramsTut2. A change
            // to an icon index must be made on both pages.
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 16, new Vector2(x, y));
            MB.AddMessage("Analyze", new Vector2(x + 40, y), Color.Black);
            // From x = 0 this gives 300, the same value the later rows assign directly with x =
            // 300.
            x += 300;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 12, new Vector2(x, y));
            MB.AddMessage("Armor", new Vector2(x + 40, y), Color.Black);

            //Attack, Boosts
            x = 0;
            // The row advance is a fixed 40 pixels, not GetNextY. A label that wrapped to a second
            // line would therefore run into the next row.
            y += 40;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 0, new Vector2(x, y));
            MB.AddMessage("Attack", new Vector2(x + 40, y), Color.Black);
            x = 300;
            // Index 21 stands for the whole boost group on this page. ProgramsTut3 labels the same
            // index Attack Boost and shows the other boosts at 22, 23 and 24.
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 21, new Vector2(x, y));
            MB.AddMessage("Boost Programs", new Vector2(x + 40, y), Color.Black);

            //Client, Confuse
            x = 0;
            y += 40;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 25, new Vector2(x, y));
            MB.AddMessage("Client", new Vector2(x + 40, y), Color.Black);
            x = 300;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 6, new Vector2(x, y));
            MB.AddMessage("Confuse", new Vector2(x + 40, y), Color.Black);

            //Deceive, Decoy
            x = 0;
            y += 40;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 14, new Vector2(x, y));
            MB.AddMessage("Deceive", new Vector2(x + 40, y), Color.Black);
            x = 300;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 10, new Vector2(x, y));
            MB.AddMessage("Decoy", new Vector2(x + 40, y), Color.Black);

            //Decrypt, Evaluate
            x = 0;
            y += 40;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 19, new Vector2(x, y));
            MB.AddMessage("Decrypt", new Vector2(x + 40, y), Color.Black);
            x = 300;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 18, new Vector2(x, y));
            MB.AddMessage("Evaluate", new Vector2(x + 40, y), Color.Black);

            //Hide, Medic
            x = 0;
            y += 40;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 13, new Vector2(x, y));
            MB.AddMessage("Hide", new Vector2(x + 40, y), Color.Black);
            x = 300;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 11, new Vector2(x, y));
            MB.AddMessage("Medic", new Vector2(x + 40, y), Color.Black);

            //Reflect, Relocate
            x = 0;
            y += 40;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 20, new Vector2(x, y));
            MB.AddMessage("Reflect", new Vector2(x + 40, y), Color.Black);
            x = 300;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 15, new Vector2(x, y));
            MB.AddMessage("Relocate", new Vector2(x + 40, y), Color.Black);

            //Scan, Shield
            x = 0;
            y += 40;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 17, new Vector2(x, y));
            MB.AddMessage("Scan", new Vector2(x + 40, y), Color.Black);
            x = 300;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 8, new Vector2(x, y));
            MB.AddMessage("Shield", new Vector2(x + 40, y), Color.Black);

            //Silence, Slow
            x = 0;
            y += 40;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 5, new Vector2(x, y));
            MB.AddMessage("Silence", new Vector2(x + 40, y), Color.Black);
            x = 300;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 3, new Vector2(x, y));
            MB.AddMessage("Slow", new Vector2(x + 40, y), Color.Black);

            //Smoke, Virus
            x = 0;
            y += 40;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 9, new Vector2(x, y));
            MB.AddMessage("Smoke", new Vector2(x + 40, y), Color.Black);
            x = 300;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 4, new Vector2(x, y));
            MB.AddMessage("Virus", new Vector2(x + 40, y), Color.Black);

            //Weaken
            x = 0;
            // Weaken is the odd entry of the alphabetical list, so it sits alone in a final row
            // and only the left column is used.
            y += 40;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 7, new Vector2(x, y));
            MB.AddMessage("Weaken", new Vector2(x + 40, y), Color.Black);

            // Stored at the end, after the page is built. A resume at step 1 reruns this whole
            // method and rebuilds the grid from scratch.
            GameData.TutorialSteps[Programs] = 1;
            Player.WriteAdjust();
        }

        /// <summary>
        /// Detail pages follow one layout rule: y = GetNextY() + 20 before each heading and before
        /// each paragraph, giving a 20-pixel gap whatever the wrapped height of the text above.
        /// </summary>
        private static void ProgramsTut2()
        {
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(140, 60, 1000, 600), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, ProgramsTut3);
            int x = 0;
            int y = 0;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 16, new Vector2(x, y));
            MB.AddMessage("Analyze", new Vector2(x + 40, y), Color.Black);
            // For example, if the Analyze heading row ends at 35, the paragraph starts at 55 and x
            // stays 0.
            y = MB.GetNextY() + 20;
            MB.AddMessage("This program attempts to analyze an ICE to see exactly what it is made of, so to speak. If successful, more information will be available in the ICE Data window. Also, any ICE which has been analyzed will be a little easier to combat (-1 .. -5 to ICE rating, depending on success of analyze program).", new Vector2(x, y), Color.Black);
            
            //Armor
            y = MB.GetNextY() + 20;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 12, new Vector2(x, y));
            MB.AddMessage("Armor", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("An armor program attempts to deflect attacks made by ICE, in essence raising your defense rating. Once activated, the Armor program stays active indefinitely.", new Vector2(x, y), Color.Black);
            
            //Attacks
            y = MB.GetNextY() + 20;
            // Attack, Area Attack and Piercing Attack (icons 0, 1 and 2) are stacked 40 pixels
            // apart and share the one paragraph placed after the third icon.
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 0, new Vector2(x, y));
            MB.AddMessage("Attack", new Vector2(x + 40, y), Color.Black);
            y += 40;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 1, new Vector2(x, y));
            MB.AddMessage("Area Attack", new Vector2(x + 40, y), Color.Black);
            y += 40;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 2, new Vector2(x, y));
            MB.AddMessage("Piercing Attack", new Vector2(x + 40, y), Color.Black);
            // After the stacked icons, y comes from GetNextY again rather than from the last y +
            // 40, so the gap follows the actual content.
            y = MB.GetNextY() + 20;
            MB.AddMessage("The basic attack program is used to attack an ICE in order to cause it to crash. Each successful 'hit' by this program will reduce the health of the target ICE. When the ICE's health is gone, the ICE crashes. Attacking an ICE immediately reveals your hostility to all ICE in the node, who will attempt to set the system alarm and possibly attack you. Area attack attacks all ICE in a node, but is less effective against phasing ICE. Piercing attacks have a higher chance to hit, but do less damage, except against hardened ICE.", new Vector2(x, y), Color.Black);

            GameData.TutorialSteps[Programs] = 2;
            Player.WriteAdjust();
        }

        private static void ProgramsTut3()
        {
            // This frame is 800 wide, like pages 4 to 6. Pages 2 and 7 use 1000 to fit longer
            // paragraphs, and page 8 uses 1000 by 700.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(240, 60, 800, 600), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, ProgramsTut4);
            int x = 0;
            int y = 0;
            //Boosts
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 24, new Vector2(x, y));
            MB.AddMessage("Analysis Boost", new Vector2(x + 40, y), Color.Black);
            y += 40;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 21, new Vector2(x, y));
            MB.AddMessage("Attack Boost", new Vector2(x + 40, y), Color.Black);
            y += 40;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 22, new Vector2(x, y));
            MB.AddMessage("Defense Boost", new Vector2(x + 40, y), Color.Black);
            y += 40;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 23, new Vector2(x, y));
            MB.AddMessage("Stealth Boost", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("Booster programs boost the effective rating of the decker for a short period of time. Only one boost program can be active at a time, and the program degrades one level per turn it is active.", new Vector2(x, y), Color.Black);
            
            //Client
            y = MB.GetNextY() + 20;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 25, new Vector2(x, y));
            MB.AddMessage("Client", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("This is a special program supplied by the client for a specific job. It is only available for the duration of the contract. This program could be anything from a virus to a communications snooper, but that's not your concern. You only need to know where to run it.", new Vector2(x, y), Color.Black);
            
            // Pages 3 to 7 each store their own number and pass the next page to the box, so the
            // Programs chain runs 1 through 8 without gaps.
            GameData.TutorialSteps[Programs] = 3;
            Player.WriteAdjust();
        }

        private static void ProgramsTut4()
        {
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(240, 60, 800, 600), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, ProgramsTut5);
            int x = 0;
            int y = 0;
            // This page and the next ones show three programs each, with the heading/paragraph
            // pattern repeated three times down the page.
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 6, new Vector2(x, y));
            MB.AddMessage("Confuse", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("A confusion program attempts to \"rewire\" an ICE's logic algorithms so that it behaves erratically. While an ICE is confused, it may attack anything it sees, raise an alarm, or just wander stupidly.", new Vector2(x, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 14, new Vector2(x, y));
            MB.AddMessage("Deceive", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("A deceive program attempts to generate a false passcode so that an ICE will believe you are a legitimate user. Use this program to bypass an ICE that has queried you. This program does not affect hostile ICE. If the deceive program fails, the ICE will attempt to set a system alert.", new Vector2(x, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 10, new Vector2(x, y));
            MB.AddMessage("Decoy", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("A decoy program attempts to create multiple \"ghost images\" of your character in the node. These images cannot attack, but have a defense rating equal to yours. Any ICE that attempts to attack you will be unable to tell you from a decoy, and will randomly pick a target. Once a decoy takes any damage, it is destroyed. Be warned that using a decoy will impose a severe penalty to the effectiveness of your Hide program, and any ICE which attempts to query you while a decoy is active will set an alarm.", new Vector2(x, y), Color.Black);
            GameData.TutorialSteps[Programs] = 4;
            Player.WriteAdjust();
        }

        private static void ProgramsTut5()
        {
            // Decrypt (19), Evaluate (18) and Hide (13), using the same indices as their cells in
            // the ProgramsTut1 grid.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(240, 60, 800, 600), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, ProgramsTut6);
            int x = 0;
            int y = 0;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 19, new Vector2(x, y));
            MB.AddMessage("Decrypt", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("A decrypt program attempts to defeat a tapeworm ICE so that its contents can be accessed. If successful, the tapeworm will automatically crash, leaving the file unharmed. If it fails, the tapeworm may notice the attack, depending on your stealth rating.", new Vector2(x, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 18, new Vector2(x, y));
            MB.AddMessage("Evaluate", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("Similar to a scan program, the evaluate program is only used in datastores. This program will analyze the contents of all files that have been scanned and determined to hold data which may of use to the decker. Valuable files will display their value in credits, while Passcode and Clue files must be evaluated in order to gain their particular benefits.", new Vector2(x, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 13, new Vector2(x, y));
            MB.AddMessage("Hide", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("A hide program attempts to make your signal in a system appear as \"line noise\". Any ICE which are fooled by this program will ignore your character. This program does not affect hostile ICE, however. The hide program runs continuously once activated. It automatically attempts to bypass any ICE you encounter, as needed.", new Vector2(x, y), Color.Black);

            GameData.TutorialSteps[Programs] = 5;
            Player.WriteAdjust();
        }

        private static void ProgramsTut6()
        {
            // Medic (11), Reflect (20) and Relocate (15), matching the grid's indices.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(240, 60, 800, 600), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, ProgramsTut7);
            int x = 0;
            int y = 0;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 11, new Vector2(x, y));
            MB.AddMessage("Medic", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("A medic program restores your deck health. The amount of health restored depends on your defense rating versus the system rating. Each time a medic program is used, its effective rating is reduced by one.", new Vector2(x, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 20, new Vector2(x, y));
            MB.AddMessage("Reflect", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("A reflect program attempts to reflect some or all of the damage done to the decker back at the attacking ICE. If the program fails, there is a small chance that it will crash.", new Vector2(x, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 15, new Vector2(x, y));
            MB.AddMessage("Relocate", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("A relocate program attempts to reroute or hide your entry point into the system. This will cancel any trace that is currently in progress, but will not protect you from future trace attempts.", new Vector2(x, y), Color.Black);

            GameData.TutorialSteps[Programs] = 6;
            Player.WriteAdjust();
        }

        private static void ProgramsTut7()
        {
            // Scan (17), Shield (8) and Silence (5). The 1000-wide frame fits the long Scan
            // paragraph.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(140, 60, 1000, 600), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, ProgramsTut8);
            int x = 0;
            int y = 0;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 17, new Vector2(x, y));
            MB.AddMessage("Scan", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("A scan program attempts to look for important things in a node. In an I/O node, the program will tell you what type of I/O the node controls. In a datastore, this program will scan all files in the node to ascertain their contents. Scanning files takes several turns, depending on the rating of the scan program and how big the files in the node are. Files which are guarded by tapeworms will not be scanned unless the ICE has been bypassed with a deceive program. Scanning a file reveals the type of data stored in the file.", new Vector2(x, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 8, new Vector2(x, y));
            MB.AddMessage("Shield", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("A shield program acts similar to an armor program, but instead of deflecting damage, it absorbs it. A shield program stays active until it absorbs an amount of damage equal to its rating, at which point it crashes.", new Vector2(x, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 5, new Vector2(x, y));
            MB.AddMessage("Silence", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("This program attempts to make a node ignore all alert attempts from the ICE in it. While a node is silenced, any ICE in it cannot raise an alarm, or summon other ICE from outside the node. However, any ICE in the node that tries to raise an alert while silenced will automatically become hostile. A silence program seldom fails to run, but the node may only be silenced for one turn if your stealth rating is too low.", new Vector2(x, y), Color.Black);

            GameData.TutorialSteps[Programs] = 7;
            Player.WriteAdjust();
        }

        private static void ProgramsTut8()
        {
            // The last programs page is taller (top 10, height 700) to fit four programs. It
            // offers only OK and hands ProgramsTut9 to the box.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(140, 10, 1000, 700), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OK, TM, ProgramsTut9);
            int x = 0; int y = 0;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 3, new Vector2(x, y));
            MB.AddMessage("Slow", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("This program attempts to make the system run ICE programs at a reduced priority, in effect \"Slowing\" the ICE. As long as an ICE is slowed, it will skip every other combat turn.", new Vector2(x, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 9, new Vector2(x, y));
            MB.AddMessage("Smoke", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("A smoke program is essentially a long burst of static that reduces the tracking abilities of everything within the node. While in a smoked node, your defense and stealth ratings are improved by four, but your attack and sensor ratings are lowered by four. Also, if you leave a node that is smoked, all ICE in the node who were attacking or following you will lose track of you. This makes the program invaluable for escaping hostile ICE.", new Vector2(x, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 4, new Vector2(x, y));
            MB.AddMessage("Virus", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("This is a subtle form of attack. A virus program does damage over a number of turns, rather than immediately. As an added bonus, the ICE may not notice the attack, depending on your Stealth rating.", new Vector2(x, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddIndexedImage(GameGlobals.SoftwareImages, 7, new Vector2(x, y));
            MB.AddMessage("Weaken", new Vector2(x + 40, y), Color.Black);
            y = MB.GetNextY() + 20;
            MB.AddMessage("A weaken program attempts to reduce the strength of an ICE. While weakened, the ICE will perform as an ICE at a rating of four below normal.", new Vector2(x, y), Color.Black);

            GameData.TutorialSteps[Programs] = 8;
            Player.WriteAdjust();
        }

        /// <summary>
        /// Shows nothing and stores 9, which no case in SetupInProgressProgramsTut matches, so
        /// replaying the programs tutorial starts from the overview page.
        /// </summary>
        private static void ProgramsTut9()
        {
            GameData.TutorialSteps[Programs] = 9;
            Player.WriteAdjust();
        }

        //Home Tut

        private static void SetupInProgressHomeView(ClassTutorialMenu menu)
        {
            // Sets the parent for the HomeTut boxes before any of them is built.
            TM = menu;
            // Values 1 to 8 reopen that page. A value of 0, or 9 from HomeTut9, takes the default
            // branch.
            switch (GameData.TutorialSteps[HomeView])
            {
                case 1:
                    HomeTut1();
                    break;
                case 2:
                    HomeTut2();
                    break;
                case 3:
                    HomeTut3();
                    break;
                case 4:
                    HomeTut4();
                    break;
                case 5:
                    HomeTut5();
                    break;
                case 6:
                    HomeTut6();
                    break;
                case 7:
                    HomeTut7();
                    break;
                case 8:
                    HomeTut8();
                    break;
                default: //This shouldn't happen
                    HomeTut1();
                    break;
            }
        }

        private static void HomeTut1()
        {
            // The first sentence goes in through the constructor, and the button list is laid out
            // below it using GetNextY.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(240, 60, 800, 600), "The Home View, which is the main menu during the game contains buttons for carrying out important activities, including character development.", Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, HomeTut2);
            int y = MB.GetNextY();
            MB.AddMessage("\nThe buttons, which will each be covered in their own step, are as follows:", new Vector2(0, y), Color.Black);
            y = MB.GetNextY();
            // ButtonImages indices 18, 28, 20, 83, 85, 86 and 84 reappear, in that order, as the
            // heading icons of HomeTut2 to HomeTut8. A change to a button index here must be
            // matched on its detail page.
            MB.AddIndexedImage(GameGlobals.ButtonImages, 18, new Vector2(0, y));
            MB.AddMessage("Opens the character view.", new Vector2(40, y), Color.Black);
            // Rows are a fixed 40 pixels apart, with the icon at x = 0 and the label at x = 40.
            y += 40;
            MB.AddIndexedImage(GameGlobals.ButtonImages, 28, new Vector2(0, y));
            MB.AddMessage("Opens the deck view.", new Vector2(40, y), Color.Black);
            y += 40;
            MB.AddIndexedImage(GameGlobals.ButtonImages, 20, new Vector2(0, y));
            MB.AddMessage("Opens a list of available contracts.", new Vector2(40, y), Color.Black);
            y += 40;
            MB.AddIndexedImage(GameGlobals.ButtonImages, 83, new Vector2(0, y));
            MB.AddMessage("Opens the shop menu.", new Vector2(40, y), Color.Black);
            y += 40;
            MB.AddIndexedImage(GameGlobals.ButtonImages, 85, new Vector2(0, y));
            MB.AddMessage("Opens the project dialog.", new Vector2(40, y), Color.Black);
            y += 40;
            MB.AddIndexedImage(GameGlobals.ButtonImages, 86, new Vector2(0, y));
            MB.AddMessage("Allows you to rest and restore health.", new Vector2(40, y), Color.Black);
            y += 40;
            MB.AddIndexedImage(GameGlobals.ButtonImages, 84, new Vector2(0, y));
            MB.AddMessage("Enters the matrix. You must have accepted a contract.", new Vector2(40, y), Color.Black);
            y += 40;            
            MB.AddIndexedImage(GameGlobals.ButtonImages, 60, new Vector2(0, y));
            MB.AddMessage("Load, Save, or Exit", new Vector2(40, y), Color.Black);
            GameData.TutorialSteps[HomeView] = 1;
            Player.WriteAdjust();
        }

        private static void HomeTut2()
        {
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(240, 60, 800, 600), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, HomeTut3);
            // The heading is drawn beside the icon at (40, 0). The paragraph below starts at
            // GetNextY() + 35, which clears the icon row even if the heading text is shorter than
            // the icon.
            MB.AddIndexedImage(GameGlobals.ButtonImages, 18, new Vector2(0, 0));
            MB.AddMessage("Character Screen", new Vector2(40, 0), Color.Black);
            MB.AddMessage("This screen allows you to develop the character by allocating earned skill points. You do this by selecting the desired skill and pressing the A button. Each level of skill costs the same as the current level. So, to go from level 3 to level 4 would cost 3 points.\n\nYou also use this screen to increase your lifestyle. You would want to do this in order to allow yourself access to better contracts, plus there is a limit to your reputation level based on your lifestyle.",
                new Vector2(0, MB.GetNextY() + 35), Color.Black);
            GameData.TutorialSteps[HomeView] = 2;
            Player.WriteAdjust();
        }

        private static void HomeTut3()
        {
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(240, 60, 800, 600), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, HomeTut4);
            // Vector2.Zero here places the icon exactly as the new Vector2(0, 0) in HomeTut2 does.
            MB.AddIndexedImage(GameGlobals.ButtonImages, 28, Vector2.Zero);
            MB.AddMessage("View Deck Screen", new Vector2(40, 0), Color.Black);
            MB.AddMessage("This screen allows you to modify the settings of your deck. You can set programs to be loaded by default as well as setting programs to be the default Attack, Hide, Scan, programs. There is no need to enter this screen after purchasing new chips or hardware, though, as they are automatically installed. The View Deck Screen only allows you to manage programs. If, however, you would like to see what hardware is currently installed in your deck, then this is the place to go.",
                new Vector2(0, MB.GetNextY() + 35), Color.Black);
            GameData.TutorialSteps[HomeView] = 3;
            Player.WriteAdjust();
        }

        private static void HomeTut4()
        {
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(240, 60, 800, 600), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, HomeTut5);
            // The same three-part page (icon, heading, paragraph) is repeated by HomeTut4 to
            // HomeTut8, with only the index, heading and text changed.
            MB.AddIndexedImage(GameGlobals.ButtonImages, 20, Vector2.Zero);
            MB.AddMessage("View Contract Screen", new Vector2(40, 0), Color.Black);
            MB.AddMessage("This screen is integral to a decker. Any currently offered contracts are found here along with details like a description, deadline, difficulty, and amount of pay. New contracts will become available at the end of each week. If there are no contracts available, spend some time resting or creating a project.\n\nYou will not be able to enter this screen if you have already accepted a contract. Read the details of the contract carefully as a failed contract will damage your reputation.",
                new Vector2(0, MB.GetNextY() + 35), Color.Black);
            GameData.TutorialSteps[HomeView] = 4;
            Player.WriteAdjust();
        }

        private static void HomeTut5()
        {
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(240, 60, 800, 600), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, HomeTut6);
            MB.AddIndexedImage(GameGlobals.ButtonImages, 83, Vector2.Zero);
            MB.AddMessage("View Shop Screen", new Vector2(40, 0), Color.Black);
            MB.AddMessage("The Shop Screen allows you to purchase new programs, chips, and hardware. At the start of your career you will start with some of each of these items, but they will only last you for so long before the ICE becomes too difficult for them to handle.\n\nIf the items that you need are not available in the shop, you can special order them, but you will pay extra. You can also wait for new items to arrive at the end of the week.",
                new Vector2(0, MB.GetNextY() + 35), Color.Black);
            GameData.TutorialSteps[HomeView] = 5;
            Player.WriteAdjust();
        }

        private static void HomeTut6()
        {
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(240, 60, 800, 600), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, HomeTut7);
            MB.AddIndexedImage(GameGlobals.ButtonImages, 85, Vector2.Zero);
            MB.AddMessage("Project Screen", new Vector2(40, 0), Color.Black);
            MB.AddMessage("The Project Screen allows you to develop source code for both programs and chips. This is a cheaper alternative to ordering from the shop, but it also takes time. You can only create a program with a rating less than or equal to your programming skill.\n\nAs far as chips are concerned, you can develop all of the source code that you want, but you must have a Chip Burner to create the chip.  Chips are limited by your Chip Design skill.\n\nThe Project Screen will list the details of your current project, your currently burning chip, and all of the source code you have available.",
                new Vector2(0, MB.GetNextY() + 35), Color.Black);
            GameData.TutorialSteps[HomeView] = 6;
            Player.WriteAdjust();
        }

        private static void HomeTut7()
        {
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(240, 60, 800, 600), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, TM, HomeTut8);
            MB.AddIndexedImage(GameGlobals.ButtonImages, 86, Vector2.Zero);
            MB.AddMessage("Rest and Recuperate Screen", new Vector2(40, 0), Color.Black);
            MB.AddMessage("Occasionally, a decker takes damage on a matrix run. In order to restore health, the decker must spend some time resting. You can either do this at home or in the hospital. Home is less effective, but the hospital costs more. The cost is listed on the Rest and Recuperate Screen.",
                new Vector2(0, MB.GetNextY() + 35), Color.Black);
            GameData.TutorialSteps[HomeView] = 7;
            Player.WriteAdjust();
        }
  
        private static void HomeTut8()
        {
            // Last home page. It offers only OK, and its follow-on is HomeTut9, which marks
            // completion.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(240, 60, 800, 600), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OK, TM, HomeTut9);
            MB.AddIndexedImage(GameGlobals.ButtonImages, 84, Vector2.Zero);
            MB.AddMessage("Enter the Matrix", new Vector2(40, 0), Color.Black);
            MB.AddMessage("This button does exactly what it says. It allows the decker to use the deck to connect to the matrix this will place you in the system of the current contract. You must have a contract selected to enter the matrix.",
                new Vector2(0, MB.GetNextY() + 35), Color.Black);
            GameData.TutorialSteps[HomeView] = 8;
            Player.WriteAdjust();
        }

        /// <summary>
        /// Stores 9, a value outside SetupInProgressHomeView's cases, so the next run restarts at
        /// HomeTut1.
        /// </summary>
        private static void HomeTut9()
        {
            GameData.TutorialSteps[HomeView] = 9;
            Player.WriteAdjust();
        }

        //Matrix Standard Tutorial
        private static void LoadTutChar()
        {
            // Reads the tutorial character from a fixed path relative to the working directory,
            // and ClassCharacter.LoadGame parses it from the reader. Every matrix tutorial start
            // rebuilds the character from this file, so no progress made inside the system carries
            // over between runs except the stored step number.
            StreamReader SR = new StreamReader("Content/Tutorials/MatrixTut.Char");
            // LoadGame fills the object just assigned to GameGlobals.Character, so the global
            // points at the loaded data once this returns.
            GameGlobals.Character = new ClassCharacter();
            GameGlobals.Character.LoadGame(SR);
            SR.Close();
        }
        private static void SetupInProgressMatrixTut(ClassTutorialMenu menu)
        {
            // If a character already exists, its System reference is cleared before
            // GameGlobals.Character is replaced.
            if (GameGlobals.Character != null)
                GameGlobals.Character.System = null;
            // LoadTutChar assigns yet another new ClassCharacter before loading, so the tutorial
            // runs on the character read from the file, not on this one.
            GameGlobals.Character = new ClassCharacter();
            LoadTutChar();
            // Takes the first contract from the loaded file, so the file must hold at least one
            // contract or this line throws.
            GameGlobals.Character.Contract = GameGlobals.Character.Contracts[0];
            // The view is created and pushed before any step runs, because every case below calls
            // DoEnterNode, SoftwareView or a message box on CMV. The menu is then deactivated
            // while the view is on screen.
            CMV = new ClassMatrixView(menu);
            ScreenManager.AddScreen(CMV);
            menu.IsActive = false;
            // Each case rebuilds the state the live path would have built by that step, then opens
            // that step's box. Case 5, for example, enters NodeList[2], adds the four programs,
            // starts loading the last one, and shows MatrixTut5.
            switch (GameData.TutorialSteps[MatrixView])
            {
                case 1:
                    // Steps 1 and 2 run in the character's loaded CurrentNode, which MatrixTut1's
                    // text presents as the portal node.
                    CMV.DoEnterNode(GameGlobals.Character.CurrentNode, -1);
                    MatrixTut1();
                    break;
                case 2:
                    CMV.DoEnterNode(GameGlobals.Character.CurrentNode, -1);
                    MatrixTut2();
                    break;
                case 3:
                    // Step 3 is reached live when WaitForNode1 sees NodeList[2], so the resume
                    // puts the character there before reopening MatrixTut3.
                    GameGlobals.Character.CurrentNode = GameGlobals.Character.System.NodeList[2];
                    CMV.DoEnterNode(GameGlobals.Character.CurrentNode, -1);
                    MatrixTut3();
                    break;
                case 4:
                    GameGlobals.Character.CurrentNode = GameGlobals.Character.System.NodeList[2];
                    CMV.DoEnterNode(GameGlobals.Character.CurrentNode, -1);
                    // SetupMatrixTut2 adds the programs and opens MatrixTut4, which reinstalls
                    // WaitForProgram1.
                    SetupMatrixTut2();
                    break;
                case 5:
                    GameGlobals.Character.CurrentNode = GameGlobals.Character.System.NodeList[2];
                    CMV.DoEnterNode(GameGlobals.Character.CurrentNode, -1);
                    SetupMatrixTut2a();
                    // SetupMatrixTut2a adds its four programs at the end of Software, so Count - 1
                    // is the last of them, the unloaded type 9 program kept in TargetProgram.
                    // Loading it here recreates the transfer that MatrixTut5 tells the player to
                    // wait out.
                    CMV.LoadCallback(GameGlobals.Character.Software.Count - 1);
                    MatrixTut5();
                    break;
                case 6:
                    GameGlobals.Character.CurrentNode = GameGlobals.Character.System.NodeList[2];
                    CMV.DoEnterNode(GameGlobals.Character.CurrentNode, -1);
                    SetupMatrixTut2a();
                    // Live, the type 9 program would have finished loading by step 6. Inserting it
                    // into the view with LoadedRating equal to Rating reproduces that loaded
                    // state.
                    CMV.SoftwareView.InsertItem(TargetProgram);
                    TargetProgram.LoadedRating = TargetProgram.Rating;
                    MatrixTut6();
                    break;
                case 7:
                    // No DoEnterNode here, because MatrixTut7 itself moves the character to
                    // NodeList[6] and enters it.
                    SetupMatrixTut2a();
                    CMV.SoftwareView.InsertItem(TargetProgram);
                    TargetProgram.LoadedRating = TargetProgram.Rating;
                    MatrixTut7();
                    break;
                case 8:
                    SetupMatrixTut2a();
                    // Steps 8 to 12 need the gateway and attack ICE from step 7. As in MatrixTut7,
                    // the loaded character's CurrentNode (NodeList[6]) is entered, then they are
                    // added to it.
                    CMV.DoEnterNode(GameGlobals.Character.CurrentNode, -1);
                    // SetupStep8 adds the gateway and attack ICE to the node just entered, and
                    // MatrixTut8 resumes the chain that runs on through MatrixTut9 and
                    // MatrixTut10.
                    SetupStep8();
                    MatrixTut8();
                    break;
                case 9:
                    SetupMatrixTut2a();
                    CMV.DoEnterNode(GameGlobals.Character.CurrentNode, -1);
                    SetupStep8();
                    MatrixTut9();
                    break;
                case 10:
                    SetupMatrixTut2a();
                    CMV.DoEnterNode(GameGlobals.Character.CurrentNode, -1);
                    SetupStep8();
                    MatrixTut10();
                    break;
                case 11:
                    SetupMatrixTut2a();
                    CMV.DoEnterNode(GameGlobals.Character.CurrentNode, -1);
                    SetupStep8();
                    // SetupMatrixTut2a adds types 0, 17, 13 and 9 in that order, so if the loaded
                    // Software list starts empty, index 2 is the type 13 program. Making it the
                    // ActiveHide matches the state WaitForProgram2 waits for, so MatrixTut11 can
                    // install its check directly.
                    GameGlobals.Character.ActiveHide = GameGlobals.Character.Software[2];
                    MatrixTut11();
                    break;
                case 12:
                    SetupMatrixTut2a();
                    SetupStep8();
                    // For step 12 the program is set as defHide rather than ActiveHide before the
                    // character is moved on.
                    GameGlobals.Character.defHide = GameGlobals.Character.Software[2];
                    // SetupStep12 moves the character into NodeList[5], so the Setup12 call inside
                    // it finds the node already matching and opens MatrixTut12 at once.
                    SetupStep12();
                    break;
                case 13:
                    // Setup13 clears and rebuilds software and ICE itself, then places the probe
                    // and opens MatrixTut13, so this case needs no other preparation.
                    Setup13();
                    break;
                case 14:
                    // Step 14 is reached live from NodeList[5]. This enters it with the same
                    // second argument, 1, that SetupStep12 uses for that node.
                    GameGlobals.Character.CurrentNode = GameGlobals.Character.System.NodeList[5];
                    CMV.DoEnterNode(GameGlobals.Character.CurrentNode, 1);
                    MatrixTut14();
                    break;
                case 15:
                    // NodeList[7] is the node Check15 waits for. MatrixTut15 then adds the scan
                    // program and generates files in it.
                    GameGlobals.Character.CurrentNode = GameGlobals.Character.System.NodeList[7];
                    CMV.DoEnterNode(GameGlobals.Character.CurrentNode, 0);
                    MatrixTut15();
                    break;
                // Covers 0 (never started), 16 (never stored), 17 (stored by MatrixTut17 on
                // completion) and any other value, by restarting in the loaded start node at
                // MatrixTut1.
                default:
                    CMV.DoEnterNode(GameGlobals.Character.CurrentNode, -1);
                    MatrixTut1();
                    break;
            }
        }

        private static void MatrixTut1()
        {
            // The box sits at x = 800 so the node view on the left stays visible. Its follow-on is
            // MatrixTut2.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(800, 110, 465, 500), "", Color.Black, Color.DarkGreen, ClassMessageBox.MB_OK, CMV, MatrixTut2);
            // The avatar icon is the CharImages entry at the character's own Image index, so it
            // shows whatever avatar the loaded file specifies.
            MB.AddIndexedImage(GameGlobals.CharImages, GameGlobals.Character.Image, Vector2.Zero);
            MB.AddMessage("This icon represents your avatar in the matrix.", new Vector2(35, 0), Color.Black);
            MB.AddMessage("Each system that you infiltrate in the matrix is built up of individual nodes.  These nodes are interconnected and each has a specific purpose and a unique look.  The one that you are currently in is a portal node and is the portal out node for this system.  Unless you have a backdoor into a system, you will always start in the Portal Out node. You can tell the node type by looking at the name bar or the graphic.  Note that the name of this node is PO-00006 and locate the name bar for future reference."
                , new Vector2(0, MB.GetNextY() + 5), Color.Black);
            GameData.TutorialSteps[MatrixView] = 1;
            Player.WriteAdjust();
        }

        private static void MatrixTut2()
        {
            // Unlike MatrixTut1, this box has no follow-on. The tutorial advances only through the
            // check installed below, once the player has moved to the named node.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(800, 60, 450, 600), "", Color.Black, Color.DarkGreen, ClassMessageBox.MB_OK, CMV);
            MB.AddMessage("The view of each node will also indicate to you which directions are open to visit.  You will notice in this node that there is a blue bar on the left hand side of the node view.  This indicates that there is an exit to the left.  There are two ways to move between nodes.  One is to use the buttons to the right and slightly below the node view by selecting the arrow buttons. However, a shortcut is also provided by pressing the D-Pad in the appropriate direction.",
                Vector2.Zero, Color.Black);
            MB.AddMessage("At this time, I will release control to you to explore this system.  Disconnecting from the matrix will end the tutorial.  The tutorial will resume once you find the node labeled IO-00002", new Vector2(0, MB.GetNextY() + 10), Color.Black);
            // Installed before the step is stored, so from this point any invocation of CheckStep
            // tests the player's position.
            CheckStep = WaitForNode1;
            GameData.TutorialSteps[MatrixView] = 2;
            Player.WriteAdjust();
        }

        public static void WaitForNode1()
        {
            // Compares node references, not names. The step completes only when CurrentNode is the
            // very NodeList[2] object of the loaded system.
            if (GameGlobals.Character.CurrentNode != GameGlobals.Character.System.NodeList[2])
                return;

            // Cleared before MatrixTut3 runs. The player stays in NodeList[2] while reading, so a
            // check left in place would pass again on every call and reopen the box.
            CheckStep = null;
            MatrixTut3();
            Player.WriteAdjust();
        }

        private static void MatrixTut3()
        {
            // Dismissing this box runs SetupMatrixTut2, which adds the programs and then opens
            // MatrixTut4.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(800, 110, 450, 500), "", Color.Black, Color.DarkGreen, ClassMessageBox.MB_OK, CMV, SetupMatrixTut2);
            MB.AddMessage("Great! You have demonstrated that you can move around the matrix and find particular nodes. A valuable skill indeed.", Vector2.Zero, Color.Black);
            MB.AddMessage("Now, let's talk a little bit about the list of software for your deck.  Dismiss this screen, and I will add some programs for you.", new Vector2(0, MB.GetNextY() + 10), Color.Black);
            GameData.TutorialSteps[MatrixView] = 3;
            Player.WriteAdjust();
        }

        /// <summary>
        /// Adds four programs to the character. GetInitValues takes a type and a rating, as
        /// MatrixTut15's comment reads for type 17. The first three are created at rating 3, marked
        /// loaded, and shown in the software view.
        /// </summary>
        private static void SetupMatrixTut2a()
        {
            ClassProgram P;
            P = new ClassProgram();
            P.GetInitValues(0, 3);
            // LoadedRating is set by hand so these three count as already loaded and can be run
            // immediately.
            P.LoadedRating = 3;
            GameGlobals.Character.Software.Add(P);
            CMV.SoftwareView.InsertItem(P);
            P = new ClassProgram();
            P.GetInitValues(17, 3);
            P.LoadedRating = 3;
            GameGlobals.Character.Software.Add(P);
            CMV.SoftwareView.InsertItem(P);
            P = new ClassProgram();
            P.GetInitValues(13, 3);
            P.LoadedRating = 3;
            GameGlobals.Character.Software.Add(P);
            CMV.SoftwareView.InsertItem(P);
            // The fourth program, type 9, gets neither a LoadedRating nor a row in the view. It
            // sits in Software waiting for the player to load it, which is the action step 4 waits
            // on.
            P = new ClassProgram();
            P.GetInitValues(9, 3);
            GameGlobals.Character.Software.Add(P);
            // Kept so WaitForProgram1 can recognise this exact object when it becomes the
            // character's TransferProgram.
            TargetProgram = P;
        }

        /// <summary>
        /// Used both as MatrixTut3's follow-on and by resume case 4, so the programs are added
        /// exactly once on either path before MatrixTut4 explains them.
        /// </summary>
        private static void SetupMatrixTut2()
        {
            SetupMatrixTut2a();
            MatrixTut4();
        }

        public static void MatrixTut4()
        {
            // Tall frame (top 10, height 700) at x = 800, leaving the node view and the software
            // list visible while the buttons are described.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(800, 10, 450, 700), "", Color.Black, Color.DarkGreen, ClassMessageBox.MB_OK, CMV);
            MB.AddMessage("Your software list now contains three programs. You have an attack program, a scan program, and a hide program.", new Vector2(0, MB.GetNextY()), Color.Black);
            MB.AddMessage("At the bottom of the list are the buttons to control program use.  Here is what they do:", new Vector2(0, MB.GetNextY() + 10), Color.Black);

            // Button rows are 35 pixels apart, with icons at x = 0 and labels at x = 37. The
            // labels are drawn in white, unlike the black body text.
            int y = MB.GetNextY() + 5;
            MB.AddIndexedImage(GameGlobals.ButtonImages, 62, new Vector2(0, y));
            MB.AddMessage("Runs the selected program.", new Vector2(37, y), Color.White);
            y += 35;
            MB.AddIndexedImage(GameGlobals.ButtonImages, 68, new Vector2(0, y));
            MB.AddMessage("Sets the default attack program.", new Vector2(37, y), Color.White);
            y += 35;
            MB.AddIndexedImage(GameGlobals.ButtonImages, 57, new Vector2(0, y));
            MB.AddMessage("Load a program into the deck.", new Vector2(37, y), Color.White);
            y += 35;
            MB.AddIndexedImage(GameGlobals.ButtonImages, 71, new Vector2(0, y));
            MB.AddMessage("Unload a program from the deck.", new Vector2(37, y), Color.White);
            y += 35;
            MB.AddMessage("You use LS to move the selectors in the software view, and X to activate the selected button", new Vector2(0, y), Color.Black);

            MB.AddMessage("I have added a Smoke program to the deck that needs to be loaded.  The tutorial will continue when you have loaded the program.", new Vector2(0, MB.GetNextY() + 5), Color.Black);
            GameData.TutorialSteps[MatrixView] = 4;
            Player.WriteAdjust();
            // Assigned after the step is stored. MatrixTut4's box has no follow-on, so this check
            // is the only way to reach step 5.
            CheckStep = WaitForProgram1;
        }

        public static void WaitForProgram1()
        {
            // Matches only when the program being transferred is the one SetupMatrixTut2a left
            // unloaded. Loading any of the first three would not advance the tutorial.
            if (GameGlobals.Character.TransferProgram != TargetProgram)
                return;

            // CheckStep is not cleared here. MatrixTut5 replaces it with WaitForTransfer1, so this
            // check does not fire again.
            MatrixTut5();
        }

        public static void MatrixTut5()
        {
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(200, 60, 600, 600), "", Color.Black, Color.DarkGreen, ClassMessageBox.MB_OK, CMV);
            MB.AddMessage("For this next part, you must understand how to use the matrix buttons, located to the right and below the node view.  These buttons do various tasks, often depending on the node that you are in.  Several buttons are always present, such as View Character, View Deck, View Contract, Disconnect from the Matrix, and Options. These are all located toward the bottom of the buttons.", Vector2.Zero, Color.Black);
            MB.AddMessage("Toward the top, there are also four direction buttons, which do the same as the D-Pad directions if you use them.  In the middle of those is the Sleep button that will wait a turn. You move the selector on these buttons with RS and select a button by pressing A.", new Vector2(0, MB.GetNextY()), Color.Black);
            MB.AddMessage("You will notice on the right side that there are three progress bars currently active.  The bottom one is for measuring the progress of transferring programs and files to and from the deck.  It is full now because you are loading a program. Please use the wait button (more than once) until the program completes loading.", new Vector2(0, MB.GetNextY()), Color.Black);
            GameData.TutorialSteps[MatrixView] = 5;
            Player.WriteAdjust();

            // Replaces WaitForProgram1 as the active check. Before this line, any further call
            // through CheckStep would still run WaitForProgram1.
            CheckStep = WaitForTransfer1;
        }

        public static void WaitForTransfer1()
        {
            // Passes as soon as TransferProgram is null, so it relies on a transfer already being
            // under way when MatrixTut5 installs it. Live, MatrixTut5 is reached only after
            // WaitForProgram1 has seen the load begin.
            if (GameGlobals.Character.TransferProgram != null)
                return;

            // Cleared first, because once the transfer is finished TransferProgram stays null and
            // the check would keep opening MatrixTut6.
            CheckStep = null;
            MatrixTut6();
        }

        public static void MatrixTut6()
        {
            // This box's follow-on is MatrixTut7, which moves the character, so the move happens
            // only after the player dismisses this text.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(355, 60, 600, 600), "This concludes the portion about using programs. Keep in mind that there are several other types of programs and a tutorial that explains programs can be accessed through the menu.", Color.Black, Color.DarkGreen, ClassMessageBox.MB_OK, CMV, MatrixTut7);
            MB.AddMessage("We will talk specifically about a couple of programs in a moment, but for now, let's forget about them.\n\nWhen you dismiss this box, I will move you back to the start node to continue the tutorial.", new Vector2(0, MB.GetNextY()), Color.Black);
            GameData.TutorialSteps[MatrixView] = 6;
            Player.WriteAdjust();
        }

        public static void MatrixTut7()
        {
            // MatrixTut7 sets and enters NodeList[6] itself, which lets resume case 7 skip its own
            // DoEnterNode.
            GameGlobals.Character.CurrentNode = GameGlobals.Character.System.NodeList[6];
            CMV.DoEnterNode(GameGlobals.Character.CurrentNode, -1);
            // The ICE are not added until this box is dismissed: its follow-on SetupStep8a builds
            // them and then shows MatrixTut8.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(440, 160, 400, 400), "Up to this point, you have been in the system alone. That is not realistic and not very secure for the corporation. I will now add some ICE to this node.", Color.Black, Color.DarkGreen, ClassMessageBox.MB_OK, CMV, SetupStep8a);
            GameData.TutorialSteps[MatrixView] = 7;
            Player.WriteAdjust();
        }

        /// <summary>
        /// Builds the ICE before showing step 8, so the node already holds both ICE when the box
        /// describing them appears.
        /// </summary>
        public static void SetupStep8a()
        {
            SetupStep8();
            MatrixTut8();
        }

        /// <summary>
        /// Both ICE are attached to whatever CurrentNode is at call time, so every caller must
        /// enter the intended node first. Each ICE goes into both the character's CurrentICEList
        /// and the system's IceList.
        /// </summary>
        public static void SetupStep8()
        {
            ClassICE I;
            //gateway
            I = new ClassICE();
            I.Type = 0;
            I.SubType = 3;
            I.Rating = 1;
            I.LoadInitData();
            // Only the gateway gets a fixed NodeLoc. The attack ICE is left at whatever
            // LoadInitData or the ClassICE defaults give it.
            I.NodeLoc = new Point(0, 4);
            I.CurrentNode = GameGlobals.Character.CurrentNode;
            GameGlobals.Character.CurrentICEList.Add(I);
            GameGlobals.Character.System.IceList.Add(I);
            //Attack
            I = new ClassICE();
            I.Type = 4;
            I.Rating = 1;
            I.LoadInitData();
            GameGlobals.Character.CurrentICEList.Add(I);
            GameGlobals.Character.System.IceList.Add(I);
            // The attack ICE's CurrentNode is assigned after it is added to both lists, whereas
            // the gateway's is set before.
            I.CurrentNode = GameGlobals.Character.CurrentNode;
        }

        public static void MatrixTut8()
        {
            // Steps 8 and 9 are text only. Each box's follow-on is the next step method, ending at
            // MatrixTut10, which needs the player to act.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(10, 10, 350, 700), "I have added two ICE programs to the node.  One is a gateway, and the other is an attack program. Don't worry, though, the attack program will ignore you unless you trigger an alarm by doing something like attacking it or the gateway. These two ICE represent the two types of ICE found in a system. There are White ICE, such as the gateway, which are always active and intended to prevent or detect intrusions.  Black ICE, such as the Attack program in this node, are activated only after the White ICE trigger a red alert. Please note that a yellow alert does not activate the Black ICE.  Only Black ICE and certain higer level White ICE can harm the decker.", Color.Black, Color.DarkGreen, ClassMessageBox.MB_OK, CMV, MatrixTut9);
            GameData.TutorialSteps[MatrixView] = 8;
            Player.WriteAdjust();
        }

        public static void MatrixTut9()
        {
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(10, 10, 350, 700), "This is the time to point out the information below the node view. You have already used the bar on the left just below the view. This bar tells you the name of the node that you are currently in. The bar below that displays icons for any programs that are currently affecting the node.  Below that is the System Alert bar which will change colors as the system alert level changes. The two top bars on the right do the same as those on the left, but for ICE instead of nodes.  The bottom bar on the right indicates the health of the currently targeted ICE. The box in the middle depicts which ICE is targetted and the background will indicate the ICE's alert level.", Color.Black, Color.DarkGreen, ClassMessageBox.MB_OK, CMV, MatrixTut10);
            GameData.TutorialSteps[MatrixView] = 9;
            Player.WriteAdjust();
        }

        public static void MatrixTut10()
        {
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(10, 10, 350, 700), "I'm going to try to move you out of this node...\n\nOh wait! I guess that the Gateway ICE noticed you. There are two ways to bypass ICE. One is to run a PassGen program, but you do not have one. The other is to run a Hide program, which will give you a chance to automatically go unnoticed by any ICE in the node. This is a passive program that runs in the background, but it must first be activated. You happen to have a \"Cloak\" program that is of the Hide class.\n\nPlease run that program now.", Color.Black, Color.DarkGreen, ClassMessageBox.MB_OK, CMV);
            // The move is attempted right after the box is created. The box text presents this
            // attempt as the one the gateway stops, and the player is then told to run the Hide
            // program.
            CMV.DoMove(3);
            // MatrixTut10's box has no follow-on, so step 11 is reached only through this check.
            CheckStep = WaitForProgram2;
            GameData.TutorialSteps[MatrixView] = 10;
            Player.WriteAdjust();
        }

        public static void WaitForProgram2()
        {
            // ActiveHide becomes non-null once a Hide-class program has been run. Resume case 11
            // sets it directly to reproduce that state.
            if (GameGlobals.Character.ActiveHide == null)
                return;
            // Not cleared here. MatrixTut11 replaces CheckStep with Setup12.
            MatrixTut11();
        }

        public static void MatrixTut11()
        {
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(10, 10, 350, 700), "Great! Keep in mind that you can set this type of program to run by default in the Deck screen accessible in the Home menu.", Color.Black, Color.DarkGreen, ClassMessageBox.MB_OK, CMV);
            MB.AddMessage("\nNow, move to the node to the west (left). As you do, notice how easily you bypass the ICE.", new Vector2(0, MB.GetNextY()), Color.Black);
            // Setup12 waits for the move into NodeList[5] that this box asks for.
            CheckStep = Setup12;
            GameData.TutorialSteps[MatrixView] = 11;
            Player.WriteAdjust();
        }

        /// <summary>
        /// Used only by resume case 12. It places the character in NodeList[5] so that the Setup12
        /// call that follows passes immediately.
        /// </summary>
        public static void SetupStep12()
        {
            GameGlobals.Character.CurrentNode = GameGlobals.Character.System.NodeList[5];
            CMV.DoEnterNode(GameGlobals.Character.CurrentNode, 1);
            Setup12();
        }

        /// <summary>
        /// Serves both as the CheckStep installed by MatrixTut11 and as a direct call from
        /// SetupStep12. It returns without effect unless the character is in NodeList[5].
        /// </summary>
        public static void Setup12()
        {
            if (GameGlobals.Character.CurrentNode != GameGlobals.Character.System.NodeList[5])
                return;

            // Cleared before MatrixTut12 for the same reason as in WaitForNode1: the player stays
            // in NodeList[5], so a check left in place would keep passing.
            CheckStep = null;

            MatrixTut12();
        }

        public static void MatrixTut12()
        {
            // Dismissing this box runs Setup13, which strips the programs and brings in the probe
            // the text announces.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(10, 10, 350, 700), "Great! Just a couple more things to show you before you venture off on your own.", Color.Black, Color.DarkGreen, ClassMessageBox.MB_OK, CMV, Setup13);
            MB.AddMessage("\nUp to now, you have seen stationary ICE. Some ICE roam through the system, looking for you. In particular, probes. I am now going to remove all of your programs and add a probe to this node. I will also give you a PassGen program -- you're going to need it!", new Vector2(0, MB.GetNextY()), Color.Black);
            GameData.TutorialSteps[MatrixView] = 12;
            Player.WriteAdjust();
        }

        /// <summary>
        /// Builds step 13 from scratch: NodeList[5] as current node, no software, no active hide,
        /// an empty system ICE list, and an empty software view. The same method serves both the
        /// live path and resume case 13.
        /// </summary>
        public static void Setup13()
        {
            GameGlobals.Character.CurrentNode = GameGlobals.Character.System.NodeList[5];
            GameGlobals.Character.Software.Clear();
            GameGlobals.Character.ActiveHide = null;
            GameGlobals.Character.System.IceList.Clear();
            CMV.SoftwareView.Clear();
            ClassProgram P;
            P = new ClassProgram();
            // Type 14 at rating 5 is the program MatrixTut13 calls Deceive (PassGen). It is marked
            // loaded at its full rating, so it can be run at once.
            P.GetInitValues(14, 5);
            P.LoadedRating = P.Rating;
            GameGlobals.Character.Software.Add(P);
            CMV.SoftwareView.InsertItem(P);
            // The probe must be built here because MatrixTut13 calls DoQuery on TargetICE
            // immediately.
            TargetICE = new ClassICE();
            TargetICE.Type = 1;
            TargetICE.Rating = 1;
            TargetICE.NodeLoc = new Point(5, 5);
            TargetICE.LoadInitData();
            // Both HomeNode and CurrentNode are NodeList[5], the node just set as the character's
            // current node.
            TargetICE.HomeNode = GameGlobals.Character.CurrentNode;
            TargetICE.CurrentNode = GameGlobals.Character.CurrentNode;
            GameGlobals.Character.System.IceList.Add(TargetICE);
            // Entered only after the probe is in the system's IceList, so the probe already exists
            // when the node is entered.
            CMV.DoEnterNode(GameGlobals.Character.CurrentNode, -1);
            MatrixTut13();
        }

        public static void MatrixTut13()
        {
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(10, 10, 350, 700), "The ICE that is in this node is a probe. Probes query you and you must respond or else they will know that you are hostile. You respond by targetting them and running a Deceive (PassGen) program. This is currently the only program that you can run. Optionally, if you have a Deceive program set as a default (in the Deck screen from the Home menu), then you can use the upper right matrix button to run the program.\n\nThe ICE has queried you (there was a sound), and you must respond.", Color.Black, Color.DarkGreen, ClassMessageBox.MB_OK, CMV);
            // The query fires as the box appears. Check14 is then installed to wait until the
            // player has answered it.
            TargetICE.DoQuery(CMV);
            CheckStep = Check14;
            GameData.TutorialSteps[MatrixView] = 13;
            Player.WriteAdjust();
        }

        public static void Check14()
        {
            // Bypassed on the probe is the only condition for leaving step 13. Nothing else the
            // player does advances the tutorial.
            if (!TargetICE.Bypassed)
                return;

            // Cleared before MatrixTut14, which installs Check15 in its place.
            CheckStep = null;
            MatrixTut14();
        }
        
        public static void MatrixTut14()
        {
            // Empties both ICE lists and all software, including the view, so the datastore part
            // starts with no ICE and no programs. MatrixTut15 then adds the only program the
            // player needs.
            GameGlobals.Character.System.IceList.Clear();
            GameGlobals.Character.CurrentICEList.Clear();
            GameGlobals.Character.Software.Clear();
            CMV.SoftwareView.Clear();
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(10, 10, 350, 700), "Dealing with files found in Datastore nodes on the matrix are the lifeblood of a decker. While there are many contracts that deal with stealing, editing, or erasing files, the intelligent and industrious decker will also steal any file they can find during any run. These files are often very valuable to the right people. To reach the nearest datastore, please go one node down. I will see you there.", Color.Black, Color.DarkGreen, ClassMessageBox.MB_OK, CMV);
            // This box has no follow-on. Step 15 starts only when Check15 sees the player arrive
            // one node down.
            CheckStep = Check15;
            GameData.TutorialSteps[MatrixView] = 14;
            Player.WriteAdjust();
        }

        public static void Check15()
        {
            // NodeList[7] is the datastore the text sends the player to. Resume case 15 enters the
            // same node.
            if (GameGlobals.Character.CurrentNode != GameGlobals.Character.System.NodeList[7])
                return;
            
            CheckStep = null;
            MatrixTut15();
        }

        public static void MatrixTut15()
        {
            // Type 17 is the scan program at rating 7. The player runs it, which starts the scan.
            ClassProgram P = new ClassProgram();
            P.GetInitValues(17, 7);
            P.LoadedRating = P.Rating;
            GameGlobals.Character.Software.Add(P);
            CMV.SoftwareView.InsertItem(P);
            // Generates four files from the current node and adds them to its FileList. This gives
            // the scan something to list, and it relies on CurrentNode already being NodeList[7].
            for (int i = 0; i < 4; ++i)
            {
                ClassFile F = new ClassFile();
                F.Generate(GameGlobals.Character.CurrentNode);
                GameGlobals.Character.CurrentNode.FileList.Add(F);
            }
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(10, 10, 250, 700), "To determine the type of files in a node, you use a scan program. Please run the scan program that has been added to get a list of files. You will need to wait until the program has finished the list.", Color.Black, Color.DarkGreen, ClassMessageBox.MB_OK, CMV);
            // Resetting to null arms the first phase of Check16, which must first see a scan start
            // before it can see one end.
            TargetProgram = null;
            CheckStep = Check16;
            GameData.TutorialSteps[MatrixView] = 15;
            Player.WriteAdjust();
        }

        public static void Check16()
        {
            // Two phases. While TargetProgram is null, the check waits for ActiveScan to appear
            // and stores it. After that, it waits for ActiveScan to go null, meaning the scan has
            // finished. Without the first phase, the null ActiveScan before the player runs the
            // scan would end the step at once.
            if (TargetProgram == null)
            {
                if (GameGlobals.Character.ActiveScan != null)
                    TargetProgram = GameGlobals.Character.ActiveScan;
                return;
            }

            // Still scanning: TargetProgram is set and ActiveScan is non-null, so keep waiting.
            if (GameGlobals.Character.ActiveScan != null)
                return;

            CheckStep = null;
            // Goes straight to step 17; no step stores 16, so a saved 16 never occurs. MatrixTut17
            // stores 17, which takes the default branch of the resume switch and restarts the
            // matrix tutorial.
            MatrixTut17();

        }

        public static void MatrixTut17()
        {
            // Dismissing the final box runs CloseMatrixTut, which leaves the matrix view.
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(10, 10, 250, 700), "Congratulations, you now know how to find files, so you are ready to enter the matrix on your own.\n\nPlease enjoy the game and feel free to rerun this tutorial if you need to.", Color.Black, Color.DarkGreen, ClassMessageBox.MB_OK, CMV, CloseMatrixTut);
            GameData.TutorialSteps[MatrixView] = 17;
            Player.WriteAdjust();
        }

        public static void CloseMatrixTut()
        {
            // GoPrevious on the matrix view pushed by SetupInProgressMatrixTut ends the tutorial
            // run.
            CMV.GoPrevious();
        }
        
    }
}
