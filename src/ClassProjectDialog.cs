/*
 * Runs a game screen for the character's design work. It shows a status panel with the date, the
 * current project and the chip being burned, a list of finished source code, and six action
 * buttons picked with the right thumbstick and fired with A. The constructor lays out all
 * rectangles and button positions once. UpdateControls and UpdateChip rebuild the status text and
 * the enabled flags from GameGlobals.Character, and Update calls UpdateControls every frame. The
 * day, week and finish actions pass game time, reduce ProjectTimeLeft and call DoCompleteProject,
 * which rolls dice and appends new source to both the character and the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Managers;

namespace CyberDeck
{
    /// <summary>
    /// A framed panel with a status area, a column list whose rows map to SourceCode positions
    /// through ReturnIndices, and a column of six action buttons. CreateColumns has to run before
    /// AddRow and Display, and Draw reads HeaderStrings, which CreateColumns sets.
    /// </summary>
    public class ClassProjectDialog : Screen  
    {
        //All sizes are in pixels.
        

        public enum Alignment { Left, Center, Right }
        /// <summary>
        /// Update invokes this with the ReturnIndices entry of the selected row, not with the row
        /// position itself.
        /// </summary>
        public delegate void Callback(int Index);


        

        Texture2D UL, UR, LL, LR, LS, TS, RS, BS, MID;

        Texture2D AButton, BButton, XButton, YButton;

        /// <summary>
        /// These are computed once in the constructor. The corner positions sit 5 pixels outside
        /// the passed rectangle so the frame surrounds it.
        /// </summary>
        Vector2 ULPos, URPos, LLPos, LRPos, AButtonPos, BButtonPos,
            XButtonPos, YButtonPos, AButtonTextPos, BButtonTextPos,
            XButtonTextPos, YButtonTextPos;

        String AButtonText, BButtonText, XButtonText, YButtonText;
        /// <summary>
        /// Filled with the wrapped lines from AddSplitMessage.
        /// </summary>
        List<String> Prompt = new List<string>();
        /// <summary>
        /// Holds one list per column. All the lists stay the same length, and position i across
        /// them forms row i. AddRow, DoTrash and UpdateChip change them together.
        /// </summary>
        List<List<String>> ColData = new List<List<string>>();
        /// <summary>
        /// Stores, for each row, the index passed to AddRow. OnBuild, OnTrash and DoTrash read it
        /// as a SourceCode position, so it must stay aligned with the rows of ColData.
        /// </summary>
        List<int> ReturnIndices = new List<int>();
        /// <summary>
        /// Slots follow the Actions order: 0 day, 1 week, 2 finish, 3 new, 4 build, 5 trash.
        /// </summary>
        Vector2[] ButtonPos = new Vector2[6];
        Boolean[] Enabled = new Boolean[6];
        /// <summary>
        /// -1 means no row is selected. AddRow sets it to 0 when the first row arrives, and DoTrash
        /// lowers it back to -1 when the last row goes.
        /// </summary>
        int SelectedIndex = -1;
        //all of the rects

        Rectangle UpperRect, LowerRect, LeftRect, RightRect, MidRect, InnerRect;
        /// <summary>
        /// These frame the inner list box the same way the outer fields frame MidRect.
        /// </summary>
        Vector2 ULPosInner, URPosInner, LLPosInner, LRPosInner;
        Rectangle UpperRectInner, LowerRectInner, LeftRectInner, RightRectInner;

        /// <summary>
        /// HeaderX is the left x of each header text. ColumnX is each column's anchor: its left
        /// edge, centre or right edge, depending on ColAlign.
        /// </summary>
        String[] HeaderStrings;
        int[] HeaderX;
        int[] ColumnX;
        Alignment[] ColAlign;
        Color Selection, ListBack, Back, Fore;

        SpriteFont Font;
        Callback APressed, BPressed, XPressed, YPressed;
        /// <summary>
        /// SelectWidth is the inner list width used for column percentages and the highlight bar.
        /// LineWidth is the outer width used by word wrapping.
        /// </summary>
        int SelectWidth, LineWidth, LineHeight;
        /// <summary>
        /// UpdateControls sets this to Programming or ChipDesign, depending on the active project's
        /// type. With no project it keeps its last value. The day, week and finish progress is
        /// computed from it.
        /// </summary>
        int mSkill = 1;
        /// <summary>
        /// Sources and Times are parallel lists built by OnNew. The picker's row index is a
        /// position in both.
        /// </summary>
        List<ClassSource> Sources = new List<ClassSource>();
        List<int> Times = new List<int>();
        ClassButton.Action[] Actions;
        /// <summary>
        /// SelectedButton is the focused action button, 0 to 5. LastMoveButton counts milliseconds
        /// since the thumbstick last moved the focus.
        /// </summary>
        int SelectedButton, LastMoveButton;
        int NumDisplayed;

        Screen myParent;

        String DateString, ProjTypeString, ProjDaysString, ChipTypeString, ChipDaysString;
        

        /// <summary>
        /// Pos is the outer panel in pixels and Parent is the screen returned to. The inner list
        /// box is carved from the lower part of the panel. Its top is 10 line heights plus the
        /// corner height below Pos.Y. Its bottom is the button row, two line heights and the corner
        /// height above MidRect.Bottom. With LineHeight 20, Pos.Y 50 and a 5-pixel corner, the list
        /// starts at y 255.
        /// </summary>
        public ClassProjectDialog(Rectangle Pos, Screen Parent)
        {
            myParent = Parent;
            UL = PictureManager.GetPicture("UpperLeft");
            UR = PictureManager.GetPicture("UpperRight");
            LL = PictureManager.GetPicture("LowerLeft");
            LR = PictureManager.GetPicture("LowerRight");
            MID = PictureManager.GetPicture("Fade");
            TS = PictureManager.GetPicture("TopSide");
            LS = PictureManager.GetPicture("LeftSide");
            RS = PictureManager.GetPicture("RightSide");
            BS = PictureManager.GetPicture("BottomSide");

            AButton = PictureManager.GetPicture("A");
            BButton = PictureManager.GetPicture("B");
            XButton = PictureManager.GetPicture("X");
            YButton = PictureManager.GetPicture("Y");

            //Create the positions and heights of the screen components
            ULPos = new Vector2(Pos.X - 5, Pos.Y - 5);
            URPos = new Vector2(Pos.X + Pos.Width, Pos.Y - 5);
            LLPos = new Vector2(Pos.X - 5, Pos.Y + Pos.Height);
            LRPos = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height);
            MidRect = Pos;

            UpperRect = new Rectangle(Pos.X, Pos.Y - 5, Pos.Width, 5);
            LowerRect = new Rectangle(Pos.X, Pos.Y + Pos.Height, Pos.Width, 5);
            LeftRect = new Rectangle(Pos.X - 5, Pos.Y, 5, Pos.Height);
            RightRect = new Rectangle(Pos.X + Pos.Width, Pos.Y, 5, Pos.Height);

            Font = GameGlobals.fnt;
            LineWidth = Pos.Width;
            // Measuring text with both a capital and a descender gives a row height tall enough
            // for any drawn line.
            LineHeight = (int)(Font.MeasureString("Ay").Y);
            int t = 10 * LineHeight + Pos.Y, b = MidRect.Bottom - AButton.Height - 2 * LineHeight;
            t += UL.Height; b -= LL.Height;

            // Pos is reused from here as the inner list rectangle. The extra 196 pixels taken off
            // the width leave room for the action button column on the right.
            Pos = new Rectangle(Pos.X + UL.Width, t, Pos.Width - 2 * UL.Width - 196, b - t);
            SelectWidth = Pos.Width;

            //Inner rect

            //Create the positions and heights of the screen components
            ULPosInner = new Vector2(Pos.X - 5, Pos.Y - 5);
            URPosInner = new Vector2(Pos.X + Pos.Width, Pos.Y - 5);
            LLPosInner = new Vector2(Pos.X - 5, Pos.Y + Pos.Height);
            LRPosInner = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height);
            InnerRect = Pos;

            UpperRectInner = new Rectangle(Pos.X, Pos.Y - 5, Pos.Width, 5);
            LowerRectInner = new Rectangle(Pos.X, Pos.Y + Pos.Height, Pos.Width, 5);
            LeftRectInner = new Rectangle(Pos.X - 5, Pos.Y, 5, Pos.Height);
            RightRectInner = new Rectangle(Pos.X + Pos.Width, Pos.Y, 5, Pos.Height);

            // One line is taken by the header row, so it is not counted as a visible data row;
            // NumDisplayed is the index of the last visible one.
            NumDisplayed = InnerRect.Height / LineHeight - 2;


            // The bottom buttons are spaced a quarter of the outer width apart, in the order A, X,
            // Y, B. Each label is drawn just to the right of its icon.
            Vector2 BtnOffset = new Vector2(MidRect.Width/4, 0);
            AButtonPos = new Vector2(MidRect.X, MidRect.Bottom - AButton.Height);
            XButtonPos = AButtonPos + BtnOffset;
            YButtonPos = XButtonPos + BtnOffset;
            BButtonPos = YButtonPos + BtnOffset;

            

            BtnOffset = new Vector2(AButton.Width, 0);
            AButtonTextPos = AButtonPos + BtnOffset;
            XButtonTextPos = XButtonPos + BtnOffset;
            YButtonTextPos = YButtonPos + BtnOffset;
            BButtonTextPos = BButtonPos + BtnOffset;

            // The action buttons start 152 pixels in from the right edge and 64 pixels below the
            // top, 40 pixels apart.
            Vector2 bs = new Vector2(MidRect.X + MidRect.Width - 152, MidRect.Y + 64);
            BtnOffset = new Vector2(0, 40);
            Actions = new ClassButton.Action[] { new ClassButton.Action(OnDay), new ClassButton.Action(OnWeek), new ClassButton.Action(OnFinish), 
                new ClassButton.Action(OnNew), new ClassButton.Action(OnBuild), new ClassButton.Action(OnTrash) };
            
            // After button 3 is placed, bs.Y shifts by (InnerRect.Y - MidRect.Y) - 120. Buttons 4
            // and 5 then land at InnerRect.Y + 104 and + 144, lined up with the list rather than
            // the status area.
            for (int i = 0; i < 6; i++)
            {
                ButtonPos[i] = bs + BtnOffset * i;
                if (i == 3)
                    bs.Y += (InnerRect.Y - MidRect.Y) - 3 * BtnOffset.Y;
            }
            // This fills the status strings and enabled flags before the first Draw.
            UpdateControls();

            base.PreviousScreen = Parent;
        }

        /// <summary>
        /// Rebuilds the date, project and chip text and the six enabled flags. Days left is
        /// ProjectTimeLeft divided by skill times (1 + design assist), rounded up. Time 25, skill 3
        /// and assist 1 give a daily 6, and (25 + 5) / 6 = 5 days. ProjectType -1 means no project,
        /// so only New is enabled. Build and Trash need a selected row.
        /// </summary>
        private void UpdateControls()
        {
            DateString = "Date:    " + GameGlobals.MonthNames[GameGlobals.Character.Month] + " " +
                    (GameGlobals.Character.DayofMonth + 1) + ", " + GameGlobals.Character.Year;
            if (GameGlobals.Character.ProjectType == -1)
            {
                ProjTypeString = "Type: None";
                ProjDaysString = "Days Left:";
                Enabled[0] = Enabled[1] = Enabled[2] = false;
                Enabled[3] = true;
            }
            else
            {
                int tmp;
                if (GameGlobals.Character.ProjectType == 0)
                {
                    ProjTypeString = "Type: " + ClassProgram.GetProgramClassName(GameGlobals.Character.ProjectClass) +
                        " - " + GameGlobals.Character.ProjectRating;
                    // mSkill is assigned here, so the day, week and finish actions use the skill
                    // that matches the project type.
                    mSkill = tmp = GameGlobals.Character.Programming;
                }
                else
                {
                    ProjTypeString = "Type: " + ClassShopItem.GetChipName(GameGlobals.Character.ProjectClass) +
                        " - " + GameGlobals.Character.ProjectRating;
                    mSkill = tmp = GameGlobals.Character.ChipDesign;
                }
                tmp *= 1 + GameGlobals.Character.Hardware[ClassCharacter.HW_DESIGN_ASSIST];
                tmp = (GameGlobals.Character.ProjectTimeLeft + tmp - 1) / tmp;

                ProjDaysString = "Days Left: " + tmp + " Days";
                Enabled[0] = Enabled[1] = Enabled[2] = Enabled[3] = true;
            }
            if (SelectedIndex != -1)
                Enabled[4] = Enabled[5] = true;
            else
                Enabled[4] = Enabled[5] = false;
            UpdateChip(false);
        }

        /// <summary>
        /// Refreshes the chip status text. When nothing is burning and UpdateSource is true, it
        /// also rewrites column 1 for every chip-type source. It uses the SourceCode position as
        /// the row position.
        /// </summary>
        private void UpdateChip(Boolean UpdateSource)
        {
            if (GameGlobals.Character.ChipBurning == null)
            {
                ChipTypeString = "Type: None";
                ChipDaysString = "Days Left:";
                if (UpdateSource)
                {
                    for (int i = 0; i < GameGlobals.Character.SourceCode.Count; i++)
                    {
                        ClassSource Source = GameGlobals.Character.SourceCode[i];
                        if (Source.Type == 1)
                            ColData[1][i] = ClassShopItem.GetChipName(Source.Class);
                    }
                }
            }
            else
            {
                ChipTypeString = "" + ClassShopItem.GetChipName(GameGlobals.Character.ChipBurning.Class) + " " +
                    "Level " + GameGlobals.Character.ChipBurning.Rating;
                // Days left is ChipBurnTimeLeft divided by the chip burner level, rounded up. Time
                // 10 with burner 3 gives (10 + 2) / 3 = 4 days.
                ChipDaysString = "" + ((GameGlobals.Character.ChipBurnTimeLeft +
                    GameGlobals.Character.Hardware[ClassCharacter.HW_CHIP_BURNER] - 1) / GameGlobals.Character.Hardware[ClassCharacter.HW_CHIP_BURNER]) + " Days";
            }
        }

        private void OnDay()
        {
            // If PassTime returns true (game over), the screen closes before any project progress
            // is applied, as the rest dialog does.
            if (GameGlobals.Character.PassTime(1, this))
            {
                GoPrevious();
                return;
            }
            // Skill 3 with design assist 1 removes 6 points per day. ProjectTimeLeft may go below
            // zero, which still counts as done.
            int DailyPoints = mSkill * (1 + GameGlobals.Character.Hardware[ClassCharacter.HW_DESIGN_ASSIST]);
            GameGlobals.Character.ProjectTimeLeft -= DailyPoints;
            if (GameGlobals.Character.ProjectTimeLeft <= 0)
                DoCompleteProject();

            UpdateChip(true);
            UpdateControls();
        }

        /// <summary>
        /// Passes days up to the end of the current week, but no more than the project needs.
        /// DayofWeek 4 gives 3 days. If only 2 days of work remain, 2 days pass instead.
        /// </summary>
        private void OnWeek()
        {
            int PassDays, Days, Skill = mSkill * (1 + GameGlobals.Character.Hardware[ClassCharacter.HW_DESIGN_ASSIST]);
            Days = (GameGlobals.Character.ProjectTimeLeft + Skill - 1) / Skill;
            PassDays = (7 - GameGlobals.Character.DayofWeek);
            
            if (PassDays > Days)
                PassDays = Days;

            if (GameGlobals.Character.PassTime(PassDays, this))
            {
                GoPrevious();
                return;
            }
            // The whole block of days is applied after PassTime succeeds, so progress is added
            // only when the screen stays open.
            GameGlobals.Character.ProjectTimeLeft -= Skill * PassDays;
            if (GameGlobals.Character.ProjectTimeLeft <= 0)
                DoCompleteProject();
            UpdateChip(true);
            UpdateControls();

        }

        /// <summary>
        /// Passes exactly the days needed, rounded up, and then forces the remaining time to 0. The
        /// die roll in DoCompleteProject can still fail and reset the time.
        /// </summary>
        private void OnFinish()
        {
            int Days, Skill = mSkill * (1 + GameGlobals.Character.Hardware[ClassCharacter.HW_DESIGN_ASSIST]);
            Days = (GameGlobals.Character.ProjectTimeLeft + Skill - 1) / Skill;
            if (GameGlobals.Character.PassTime(Days, this))
            {
                GoPrevious();
                return;
            }
            GameGlobals.Character.ProjectTimeLeft = 0;
            DoCompleteProject();
            UpdateChip(true);
            UpdateControls();
        }

        /// <summary>
        /// Lists every project the character could start and opens a picker for it. Only types 0
        /// and 1 add entries. Type 0 covers classes 0 to 24, and type 1 covers NUM_CHIPS classes.
        /// Ratings run from 1 up to the matching skill. Sources and Times are rebuilt from scratch
        /// on each call.
        /// </summary>
        public void OnNew()
        {
            Sources.Clear();
            Times.Clear();
            for (int x = 0; x < 3; x++)
            {
                for (int i = 0; i < (x == 0 ? 26 : ClassCharacter.NUM_CHIPS); i++)
                {
                    if (x == 1 || (x == 0 && i != 25))
                    {
                        for (int j = 1; j <= (x == 0 ? GameGlobals.Character.Programming :
                            GameGlobals.Character.ChipDesign); j++)
                        {
                            ClassSource Source = new ClassSource();
                            Source.Type = x;
                            Source.Class = i;
                            Source.Rating = j;
                            Sources.Add(Source);
                        }
                    }
                }
            }

            //now create the screen
            ClassSpecialOrder s = new ClassSpecialOrder
                (new Rectangle(340, 50, 600, 620),
                    "Please select the project to work on.\nLB and RB to page.", this);

            //construct the columns first
            s.CreateColumns(new String[] { "Type", "Class", "Rating", "Time" }, new int[] { 30, 30, 15, 25 },
                new ClassSpecialOrder.Alignment[] { ClassSpecialOrder.Alignment.Left, ClassSpecialOrder.Alignment.Center,
                ClassSpecialOrder.Alignment.Center, ClassSpecialOrder.Alignment.Center
                });

            //Now the buttons

            s.AddButtons("Begin Coding", new ClassSpecialOrder.Callback(OnBeginProject), "Cancel");

            //colors now
            s.SetColors(Color.LightGray, Color.Black, Color.White, Color.LightBlue);

            // Times keeps the same index as Sources, which matches the row indices passed to
            // AddRow.
            for (int i = 0; i < Sources.Count; i++)
            {
                ClassSource Source = Sources[i];
                String one = (Source.Type == 0 ? "Program" : "Chip");
                int max = GetMaxRating(Source);

                String two = (Source.Type == 0 ? ClassProgram.GetProgramClassName(Source.Class) :
                    ClassShopItem.GetChipName(Source.Class));
                String three = Source.Rating.ToString();
                int Complexity;
                if (Source.Type == 0)
                    Complexity = ClassProgram.GetProgramComplexity(Source.Class);
                else
                    Complexity = ClassCharacter.GetChipComplexity(Source.Class);

                int Time;

                // If the rating is above any existing source of this class, the cost grows with
                // the square of the rating, less what the best source already covers. Complexity 2,
                // rating 4 and best source 2 give 2 * (16 - 4) = 24.
                if (Source.Rating > max)
                {
                    Time = Complexity * (Source.Rating * Source.Rating - max * max);
                }
                else
                {
                    // A rating at or below the best held one costs the complexity times the gap up
                    // to the nearest held rating at or above it. With held ratings 2 and 5, target
                    // 3 costs 2 steps from 5. Target 2 costs 0, which is raised to the minimum of
                    // 1.
                    int Nearest = max;
                    foreach (ClassSource Held in GameGlobals.Character.SourceCode)
                    {
                        if (Held.Type == Source.Type && Held.Class == Source.Class &&
                            Held.Rating >= Source.Rating && Held.Rating < Nearest)
                            Nearest = Held.Rating;
                    }
                    Time = Complexity * (Nearest - Source.Rating);
                    if (Time < 1)
                        Time = 1;
                }

                Times.Add(Time);

                // The displayed days use the skill for this source's type rather than mSkill,
                // because no project of this type has to be active.
                int real = (Source.Type == 0 ? GameGlobals.Character.Programming : GameGlobals.Character.ChipDesign) *
                    (1 + GameGlobals.Character.Hardware[ClassCharacter.HW_DESIGN_ASSIST]);
                real = (Time + real - 1) / real;
                String four = "" + real + " Days";
                // The row index i is what OnBeginProject receives back, as the position in Sources
                // and Times.
                s.AddRow(new String[] { one, two, three, four }, i);
            }

            // Display makes the picker the active screen and deactivates this one until it closes.
            s.Display();
        }

        /// <summary>
        /// Returns the highest rating held in SourceCode for the same type and class, or 0 when
        /// none is held.
        /// </summary>
        private int GetMaxRating(ClassSource SC)
        {
            int ret = 0;
            foreach (ClassSource Source in GameGlobals.Character.SourceCode)
            {
                if (SC.Type == Source.Type && SC.Class == Source.Class && Source.Rating > ret)
                    ret = Source.Rating;
            }
            return ret;
        }

        /// <summary>
        /// These keep the picked candidate between OnBeginProject and FinalizeBegin, because the
        /// message box callback receives no arguments.
        /// </summary>
        ClassSource SelectedCode;
        int SelectedCodeIndex;

        /// <summary>
        /// With no active project, it starts the chosen one at once. Otherwise it asks first, and
        /// only a Yes reaches FinalizeBegin, which replaces the current project along with its
        /// remaining time.
        /// </summary>
        private void OnBeginProject(int index)
        {
            SelectedCode = Sources[index];
            SelectedCodeIndex = index;
            //now check to see if he is cool with losing the project
            if (GameGlobals.Character.ProjectType == -1)
                FinalizeBegin();
            else
                new ClassMessageBox(new Rectangle(490, 310, 300, 100), "You already have a project active." +
                    "\nWould you like to replace it?", Color.Black, Color.LightGray, ClassMessageBox.MB_YESNO, this,
                    new ClassMessageBox.Callback(FinalizeBegin), null);
        }

        /// <summary>
        /// Both the initial and remaining time come from Times at the picked index.
        /// DoCompleteProject later uses the initial value to size the extra time after a failed
        /// roll.
        /// </summary>
        private void FinalizeBegin()
        {
            GameGlobals.Character.ProjectType = SelectedCode.Type;
            GameGlobals.Character.ProjectClass = SelectedCode.Class;
            GameGlobals.Character.ProjectRating = SelectedCode.Rating;
            GameGlobals.Character.ProjectInitialTime = GameGlobals.Character.ProjectTimeLeft =
                Times[SelectedCodeIndex];

            UpdateControls();
        }

        /// <summary>
        /// Works on the SourceCode entry behind the selected row. Program source becomes a new
        /// ClassProgram in Software at once. Chip source needs a burner and no better chip
        /// installed; an installed rating equal to the source is allowed. If a chip is already
        /// burning, it asks to cancel that burn. Burn time is complexity times rating.
        /// </summary>
        public void OnBuild()
        {
            ClassSource SC = GameGlobals.Character.SourceCode[ReturnIndices[SelectedIndex]];
            if (SC.Type == 0)
            {
                ClassProgram Prog = new ClassProgram();
                Prog.Name = ClassProgram.GetProgramClassName(SC.Class) + " " + SC.Rating;
                Prog.Class = SC.Class; Prog.Rating = SC.Rating; Prog.Sound = SC.Class;
                GameGlobals.DeckerMessageBox("Program has been compiled and is available for use.", this);
                GameGlobals.Character.Software.Add(Prog);
            }
            else
            {
                if (GameGlobals.Character.Hardware[ClassCharacter.HW_CHIP_BURNER] == 0)
                {
                    GameGlobals.DeckerMessageBox("You do not have a chip burner", this);
                    return;
                }
                if (GameGlobals.Character.Chip[SC.Class] > SC.Rating)
                {
                    GameGlobals.DeckerMessageBox("You already have a better chip installed.", this);
                    return;
                }
                if (GameGlobals.Character.ChipBurning != null)
                {
                    new ClassMessageBox(new Rectangle(490, 260, 300, 100), "You already have a chip burning.\n" +
                        "Do you want to cancel it?", Color.Black, Color.LightBlue, ClassMessageBox.MB_YESNO, this,
                        new ClassMessageBox.Callback(OnCancelChip), null);
                    return;
                }
                GameGlobals.Character.ChipBurning = SC;
                GameGlobals.Character.ChipBurnTimeLeft = ClassCharacter.GetChipComplexity(SC.Class) * SC.Rating;
                UpdateChip(false);
                UpdateControls();
                GameGlobals.DeckerMessageBox("The chip is now cooking.", this);
            }
        }

        /// <summary>
        /// Clears the current burn and runs OnBuild again for the same selection, which now passes
        /// the burning check.
        /// </summary>
        private void OnCancelChip()
        {
            GameGlobals.Character.ChipBurning = null;
            OnBuild();
        }

        /// <summary>
        /// The burning check compares object references, so only the exact SourceCode entry being
        /// burned is refused.
        /// </summary>
        private void OnTrash()
        {
            ClassSource SC = GameGlobals.Character.SourceCode[ReturnIndices[SelectedIndex]];
            if (SC == GameGlobals.Character.ChipBurning)
                GameGlobals.DeckerMessageBox("That source is currently being used to burn a chip.", this);
            else
                new ClassMessageBox(new Rectangle(490, 260, 300, 100), "Are you sure that you want to erase the source?",
                    Color.Black, Color.LightBlue, ClassMessageBox.MB_YESNO, this, new ClassMessageBox.Callback(DoTrash), null);
        }

        /// <summary>
        /// ReturnIndices [0, 1, 2] with row 1 selected removes index 1 and leaves [0, 2], which
        /// then becomes [0, 1].
        /// </summary>
        private void DoTrash()
        {
            // idx is the SourceCode position being removed. Every stored index above it moves down
            // by one so the rows still point to the right sources.
            int idx = ReturnIndices[SelectedIndex];
            ReturnIndices.RemoveAt(SelectedIndex);
            for (int i = 0; i < ReturnIndices.Count; i++)
            {
                if (ReturnIndices[i] > idx)
                    ReturnIndices[i]--;
            }
            GameGlobals.Character.SourceCode.RemoveAt(idx);
            // Each column drops the same row position, so the rows stay aligned with
            // ReturnIndices.
            for (int i = 0; i < ColData.Count; i++)
                ColData[i].RemoveAt(SelectedIndex);
            // Removing the last row moves the selection up one. Removing the only row sets it to
            // -1, which disables Build and Trash.
            if (SelectedIndex >= ColData[0].Count)
                SelectedIndex--;
            UpdateControls();
        }

        /// <summary>
        /// Rolls for success with difficulty 10 + rating - (skill + design assist). Rating 4, skill
        /// 3 and assist 1 give 10. On success, the source is added to SourceCode and to the list,
        /// and the project is cleared. On failure, the initial time becomes a quarter of itself,
        /// rounded up, and restarts the countdown. An initial time of 10 becomes (10 + 3) / 4 = 3.
        /// </summary>
        private void DoCompleteProject()
        {
            int Difficulty = 10 + GameGlobals.Character.ProjectRating - (mSkill + GameGlobals.Character.Hardware[ClassCharacter.HW_DESIGN_ASSIST]);
            if (GameGlobals.DoDieRoll(Difficulty) > 0)
            {
                GameGlobals.DeckerMessageBox("Your project is now complete.", this);
                ClassSource Source = new ClassSource();
                Source.Type = GameGlobals.Character.ProjectType;
                Source.Class = GameGlobals.Character.ProjectClass;
                Source.Rating = GameGlobals.Character.ProjectRating;
                GameGlobals.Character.SourceCode.Add(Source);
                // These rows carry three entries, so AddRow accepts them only when the list has
                // exactly three columns.
                if (Source.Type == 0)
                    AddRow(new String[] { "Program", ClassProgram.GetProgramClassName(Source.Class), Source.Rating.ToString() },
                        GameGlobals.Character.SourceCode.Count - 1);
                else
                    AddRow(new String[] { "Chip", ClassShopItem.GetChipName(Source.Class), Source.Rating.ToString() },
                        GameGlobals.Character.SourceCode.Count - 1);
                GameGlobals.Character.ProjectType = -1;
            }
            else
            {
                GameGlobals.DeckerMessageBox("You have discovered a design flaw." +
                    "\nThe project will require extra time.", this);
                GameGlobals.Character.ProjectInitialTime = (GameGlobals.Character.ProjectInitialTime + 3) / 4;
                GameGlobals.Character.ProjectTimeLeft = GameGlobals.Character.ProjectInitialTime;
            }
            UpdateControls();
            UpdateChip(false);
        }

        /// <summary>
        /// Splits text on newlines by recursing once for each piece. Each piece is then wrapped
        /// greedily by pixel width, so a line takes words while its width plus a space and the next
        /// word stays under LineWidth. After a line is emitted, Len restarts at the width of the
        /// word that begins the next line.
        /// </summary>
        private void AddSplitMessage(String Msg)
        {
            if (Msg.Contains("\n"))
            {
                String[] Substrings = Msg.Split('\n');
                foreach (String s in Substrings)
                {
                    AddSplitMessage(s);
                }
            }
            else
            {
                StringBuilder myString = new StringBuilder(50);
                String[] SubList = Msg.Split(' ');
                int Len = (int)GameGlobals.fnt.MeasureString(SubList[0]).X, Count = 0, Next = 0, NextLen = 0,
                    SpaceLen = (int)GameGlobals.fnt.MeasureString(" ").X;
                while (Count < SubList.Length)
                {
                    myString.Append(SubList[Count++]);
                    if (Count < SubList.Length)
                        NextLen = (int)GameGlobals.fnt.MeasureString(SubList[Count]).X;
                    while (Count < SubList.Length && Len + SpaceLen + NextLen < LineWidth)
                    {
                        myString.Append(" ");
                        myString.Append(SubList[Count++]);
                        Len += SpaceLen + NextLen;
                        if (Count < SubList.Length)
                            NextLen = (int)GameGlobals.fnt.MeasureString(SubList[Count]).X;
                    }
                    AddString(myString.ToString());
                    myString.Length = 0;
                    Len = NextLen;
                }
            }
        }

        void AddString(String ToAdd)
        {
            Prompt.Add(ToAdd);
        }

        /// <summary>
        /// These colours are read by every Draw. Back tints the frames and panel, ListBack fills
        /// the list box, Selection fills the highlight bar and Fore colours the text.
        /// </summary>
        public void SetColors(Color BackColor, Color ForeColor, Color ListBackColor, Color SelectionColor)
        {
            Back = BackColor;
            Fore = ForeColor;
            Selection = SelectionColor;
            ListBack = ListBackColor;
        }

        /// <summary>
        /// Resets all rows and the selection, then sizes the columns as percentages of SelectWidth.
        /// With widths 30, 30, 15, 25 and SelectWidth 400, the columns are 120, 120, 60 and 100
        /// pixels wide. Column 0 starts at InnerRect.X, and its header is centred at X + 60 minus
        /// half the text width. Throws when the three arrays differ in length.
        /// </summary>
        public void CreateColumns(String[] Headers, int[] WidthPercentages, Alignment[] Alignments)
        {
            if (Headers.Length != WidthPercentages.Length || Headers.Length != Alignments.Length)
                throw new ArgumentException("The passed arrays are not the same size.");

            ColData.Clear();
            ReturnIndices.Clear();
            SelectedIndex = -1;
            HeaderStrings = Headers;
            ColAlign = Alignments;

            HeaderX = new int[Headers.Length];
            ColumnX = new int[Headers.Length];

            for (int i = 0; i < Headers.Length; i++)
                HeaderX[i] = (int)((WidthPercentages[i] / 100.0f) * SelectWidth);

            int pos = InnerRect.X;
            for (int i = 0; i < Headers.Length; i++)
            {
                int w = HeaderX[i];
                HeaderX[i] = pos + w / 2;
                switch (ColAlign[i])
                {
                    case Alignment.Left:
                        ColumnX[i] = pos;
                        break;
                    case Alignment.Center:
                        ColumnX[i] = HeaderX[i];
                        break;
                    case Alignment.Right:
                        ColumnX[i] = pos + w;
                        break;
                }
                HeaderX[i] -= (int)(Font.MeasureString(Headers[i]).X / 2);

                pos += w;
                ColData.Add(new List<string>());
            }
        }

        /// <summary>
        /// Draws the outer frame, the status text, the list box, the header row, the rows and the
        /// buttons, in that order. Row i of the view is drawn one line below the header, at
        /// InnerRect.Y + (i + 1) * LineHeight.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch sb = ScreenManager.spriteBatch;
            sb.Begin();
            //draw the main box
            sb.Draw(UL, ULPos, Back);
            sb.Draw(UR, URPos, Back);
            sb.Draw(LL, LLPos, Back);
            sb.Draw(LR, LRPos, Back);
            sb.Draw(TS, UpperRect, Back);
            sb.Draw(RS, RightRect, Back);
            sb.Draw(BS, LowerRect, Back);
            sb.Draw(LS, LeftRect, Back);
            sb.Draw(MID, MidRect, Back);

            Vector2 pos = new Vector2(MidRect.X, MidRect.Y);
            sb.DrawString(Font, DateString, pos, Fore);
            pos.Y += LineHeight;
            pos.X += 10;
            sb.DrawString(Font, "Current Project", pos, Fore);
            pos.Y += LineHeight; pos.X += 10;
            sb.DrawString(Font, ProjTypeString, pos, Fore);
            pos.Y += LineHeight;
            sb.DrawString(Font, ProjDaysString, pos, Fore);
            pos.X -= 10; pos.Y += LineHeight;
            sb.DrawString(Font, "Current Chip", pos, Fore);
            pos.Y += LineHeight; pos.X += 10;
            sb.DrawString(Font, ChipTypeString, pos, Fore);
            pos.Y += LineHeight;
            sb.DrawString(Font, ChipDaysString, pos, Fore);
            //draw the listbox

            sb.Draw(UL, ULPosInner, Back);
            sb.Draw(UR, URPosInner, Back);
            sb.Draw(LL, LLPosInner, Back);
            sb.Draw(LR, LRPosInner, Back);
            sb.Draw(TS, UpperRectInner, Back);
            sb.Draw(RS, RightRectInner, Back);
            sb.Draw(BS, LowerRectInner, Back);
            sb.Draw(LS, LeftRectInner, Back);
            sb.Draw(MID, InnerRect, ListBack);

            // The list scrolls only far enough to keep the selection on the last visible line.
            // With NumDisplayed 8 and SelectedIndex 11, offset is 3 and rows 3 to 11 are shown.
            int offset = 0;
            if (offset + NumDisplayed < SelectedIndex)
                offset += SelectedIndex - (offset + NumDisplayed);

            for (int i = 0; i < HeaderStrings.Length; i++)
            {
                sb.DrawString(Font, HeaderStrings[i], new Vector2(HeaderX[i], InnerRect.Y), Fore);
            }

            Rectangle Dest = new Rectangle(InnerRect.X, InnerRect.Y + (SelectedIndex + 1 - offset) * LineHeight,
                SelectWidth, LineHeight);

            if (SelectedIndex != -1)
                sb.Draw(MID, Dest, Selection);

            for (int x = 0; x < ColData.Count; x++)
            {
                List<String> List = ColData[x];
                for (int i = 0; i <= NumDisplayed; i++)
                {
                    if (i + offset < List.Count)
                    {
                        int SX = ColumnX[x];

                        switch (ColAlign[x])
                        {
                            case Alignment.Center:
                                SX -= (int)(Font.MeasureString(List[i + offset]).X / 2);
                                break;

                            // Right-aligned text ends 3 pixels short of the column's right edge.
                            case Alignment.Right:
                                SX -= (int)Font.MeasureString(List[i + offset]).X;
                                SX -= 3;
                                break;

                            case Alignment.Left:
                                break;
                        }
                        sb.DrawString(Font, List[i + offset], new Vector2(SX, InnerRect.Y + (i + 1) * LineHeight), Fore);
                    }
                }
            }
            if (AButtonText != null)
            {
                sb.Draw(AButton, AButtonPos, Color.White);
                sb.DrawString(Font, AButtonText, AButtonTextPos, Fore);
            }
            if (BButtonText != null)
            {
                sb.Draw(BButton, BButtonPos, Color.White);
                sb.DrawString(Font, BButtonText, BButtonTextPos, Fore);
            }
            if (XButtonText != null)
            {
                sb.Draw(XButton, XButtonPos, Color.White);
                sb.DrawString(Font, XButtonText, XButtonTextPos, Fore);
            }
            if (YButtonText != null)
            {
                sb.Draw(YButton, YButtonPos, Color.White);
                sb.DrawString(Font, YButtonText, YButtonTextPos, Fore);
            }

            // Enabled buttons use image i and disabled ones use image i + 7. Image 6 is drawn over
            // the focused button as the focus marker.
            for (int i = 0; i < 6; i++)
            {
                if (Enabled[i])
                    GameGlobals.ProjDlgButtons.DrawImage(sb, i, ButtonPos[i]);
                else
                    GameGlobals.ProjDlgButtons.DrawImage(sb, i + 7, ButtonPos[i]);
            }
            GameGlobals.ProjDlgButtons.DrawImage(sb, 6, ButtonPos[SelectedButton]);
            sb.End();
        }

        

        /// <summary>
        /// LastMoveButton grows even while the screen is inactive. The thumbstick moves focus at
        /// most once per 300 ms and wraps around the six buttons. Up and down wrap around the list
        /// rows. A runs the focused action if it is enabled. B, X and Y close the screen and then
        /// call their callback with the selected row's ReturnIndices value. The status is rebuilt
        /// every frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            LastMoveButton += gameTime.ElapsedGameTime.Milliseconds;
            bool exit = false;
            Callback c = null;
            base.Update(gameTime);
            //don't process input unless we're active
            if (!IsActive)
            {
                return;
            }

            InputManager input = ScreenManager.inputManager;
            if (LastMoveButton > 300 && input.GPThumbs().Right.Y > 0.2)
            {
                SelectedButton--;
                if (SelectedButton < 0)
                    SelectedButton += 6;
                LastMoveButton = 0;
            }
            else if(LastMoveButton > 300 && input.GPThumbs().Right.Y < -0.2)
            {
                SelectedButton = (SelectedButton + 1) % 6;
                LastMoveButton = 0;
            }

            if (input.GPUp() && SelectedIndex != -1)
            {
                SelectedIndex--;
                if (SelectedIndex < 0)
                    SelectedIndex += ColData[0].Count;
            }
            else if (input.GPDown() && SelectedIndex != -1)
            {
                SelectedIndex++;
                SelectedIndex %= ColData[0].Count;
            }
            
            if (AButtonText != null && input.GPPressed(Buttons.A) && SelectedButton != -1 &&
                Enabled[SelectedButton])
                Actions[SelectedButton]();
            else if (BButtonText != null && input.GPPressed(Buttons.B))
            {
                exit = true;
                c = BPressed;
            }
            else if (XButtonText != null && input.GPPressed(Buttons.X))
            {
                exit = true;
                c = XPressed;
            }
            else if (YButtonText != null && input.GPPressed(Buttons.Y))
            {
                exit = true;
                c = YPressed;
            }
            if (exit)
            {
                GoPrevious();
                if (c != null)
                    c(ReturnIndices[SelectedIndex]);
            }
            UpdateControls();
        }

        /// <summary>
        /// Throws unless columns exist. It deactivates the parent, activates this screen and
        /// registers it with ScreenManager so it receives Update and Draw.
        /// </summary>
        public void Display()
        {
            if (ColData.Count == 0)
                throw new InvalidOperationException("Columns must be created before displaying.");
            //just in case
            myParent.IsActive = false;
            this.IsActive = DrawScreen = true;
            ScreenManager.AddScreen(this);
        }

        /// <summary>
        /// Adds one string to each column and records the ReturnIndex for the row. Throws when the
        /// count differs from the number of columns. The first row added becomes the selection.
        /// </summary>
        public void AddRow(String[] RowData, int ReturnIndex)
        {
            if (RowData.Length != ColData.Count)
                throw new InvalidOperationException("The number of items passed is not equal to " +
                    "the number of columns");
            for (int i = 0; i < RowData.Length; i++)
            {
                ColData[i].Add(RowData[i]);
            }
            ReturnIndices.Add(ReturnIndex);
            if (SelectedIndex == -1)
                SelectedIndex = 0;
        }

        /// <summary>
        /// At least one text must be given. A null text hides that button in Draw and makes Update
        /// ignore its press.
        /// </summary>
        public void AddButtons(String AText = null, Callback ACall = null,
            String BText = null, Callback BCall = null, String XText = null,
            Callback XCall = null, String YText = null, Callback YCall = null)
        {
            if (AText == null && BText == null && XText == null && YText == null)
                throw new ArgumentException("All of the strings cannot be null");
            AButtonText = AText;
            BButtonText = BText;
            XButtonText = XText;
            YButtonText = YText;
            APressed = ACall;
            BPressed = BCall;
            XPressed = XCall;
            YPressed = YCall;
        }
    }
}
