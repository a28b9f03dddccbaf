/*
 * Shows a modal deck screen that lists programs in columns, next to the chip ratings, the optional
 * hardware and the current memory load, and lets the player change which programs load by default.
 * A caller sets it up in order: construct it, call CreateColumns, add rows with AddRow (each row
 * carries the Software index it stands for), set the face buttons with AddButtons and the colours
 * with SetColors, then call Display. Update moves a row cursor with the pad and a side-menu cursor
 * with the right thumbstick. The A button runs one of five side actions, which edit
 * GameGlobals.Character and the row text in place, while B and Y close the dialog and report the
 * selected Software index. The column lists, the ReturnIndices map and SelectedIndex are shared by
 * every action and must stay parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;


using Managers;


namespace CyberDeck
{
    /// <summary>
    /// Used to switch Programs.
    /// </summary>
    public class ClassDeckDialog : Screen
    {
        /// <summary>
        /// Receives the Software index of the selected row, or -1 when the list has no rows; Update
        /// passes it to the B and Y callbacks.
        /// </summary>
        public delegate void Callback(int Index);
        /// <summary>
        /// Chooses where cell text is anchored: Left at the column's left edge, Center at its
        /// middle, Right at its right edge less 3 pixels.
        /// </summary>
        public enum Alignment { Left, Center, Right };

        /// <summary>
        /// Nine-slice frame pieces: four corners, four sides and the fill. The same set draws both
        /// the outer frame and the list box frame.
        /// </summary>
        private Texture2D UL, UR, LL, LR, LS, TS, RS, BS, MID;
        private Texture2D AButton, BButton, XButton, YButton;

        /// <summary>
        /// Corner positions of the outer frame, which sits 5 pixels outside the constructor's Pos
        /// on every side.
        /// </summary>
        private Vector2 ULPos, URPos, LLPos, LRPos;
        /// <summary>
        /// Icon and label positions of the four face buttons, set in the constructor.
        /// </summary>
        private Vector2 AButtonPos, BButtonPos, XButtonPos, YButtonPos;
        private Vector2 AButtonTextPos, BButtonTextPos, XButtonTextPos, YButtonTextPos;
        /// <summary>
        /// A null label hides that face button and makes Update ignore its press.
        /// </summary>
        private string AButtonText, BButtonText, XButtonText, YButtonText;

        
        /// <summary>
        /// MidRect is the constructor's Pos; the four side strips are 5 pixels thick around it.
        /// </summary>
        private Rectangle UpperRect, LowerRect, LeftRect, RightRect, MidRect;

        /// <summary>
        /// Bounds of the list box and its frame, taken from the space left after the hardware text
        /// above and the load text and face buttons below.
        /// </summary>
        private Rectangle InnerRect;
        private Vector2 ULPosInner, URPosInner, LLPosInner, LRPosInner;
        private Rectangle UpperRectInner, LowerRectInner, LeftRectInner, RightRectInner;

        /// <summary>
        /// Lines produced by AddSplitMessage, wrapped to LineWidth.
        /// </summary>
        private List<string> Prompt = new List<string>();

        /// <summary>
        /// One list of cell text per column, each holding one entry per row. Column 0 holds the
        /// program name, column 4 the load-by-default Yes/No and column 5 the default-slot Yes/No,
        /// so the side actions need at least six columns.
        /// </summary>
        private List<List<string>> ColData = new List<List<string>>();
        /// <summary>
        /// Parallel to the rows: the index into GameGlobals.Character.Software that each row stands
        /// for.
        /// </summary>
        private List<int> ReturnIndices = new List<int>();
        private string[] HeaderStrings;
        /// <summary>
        /// Header x positions, centred over each column, and the anchor x of each column's cells,
        /// both set by CreateColumns.
        /// </summary>
        private int[] HeaderX;
        private int[] ColumnX;
        private Alignment[] ColAlign;
        private Color Selection;
        private Color ListBack;
        private Color Back;
        private Color Fore;
        private SpriteFont Font;
        private Callback APressed;
        private Callback BPressed;
        private Callback XPressed;
        private Callback YPressed;
        /// <summary>
        /// SelectWidth is the list box width, used for the column widths and the selection bar;
        /// LineWidth is the outer width used for wrapping.
        /// </summary>
        private int SelectWidth;
        private int LineWidth;
        private int LineHeight;

        /// <summary>
        /// Side-menu state, indexed 0 Load, 1 Default, 2 Clear All, 3 Trash, 4 Rename to match the
        /// order of Actions.
        /// </summary>
        private Vector2[] ButtonPos = new Vector2[5];
        private ClassButton.Action[] Actions;
        private bool[] Enabled = new bool[5];
        /// <summary>
        /// Side-menu cursor, kept between 0 and 4 because Update wraps it.
        /// </summary>
        private int SelectedButton;
        /// <summary>
        /// Selected row, or -1 while there are no rows.
        /// </summary>
        private int SelectedIndex = -1;
        /// <summary>
        /// Milliseconds since the thumbstick last moved the side-menu cursor.
        /// </summary>
        private int LastMoveButton;
        /// <summary>
        /// Index of the last visible row slot below the header; Draw shows NumDisplayed + 1 rows.
        /// </summary>
        private int NumDisplayed;
        private Screen myParent;

        private string LightString, MediumString, HeavyString;
        /// <summary>
        /// Load limits filled by GetLoadRatings, and the current load in MP.
        /// </summary>
        private int Light, Heavy, Max;
        private int Load;
        private string LoadString;


        /// <summary>
        /// Creates a new instance of ClassDeckDialog class.
        /// </summary>
        /// <param name="Pos">The position of the control.</param>
        /// <param name="Parent">The parent screen.</param>
        public ClassDeckDialog(Rectangle Pos, Screen Parent)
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


            //Set Control Positions
            ULPos = new Vector2(Pos.X - 5, Pos.Y - 5);
            URPos = new Vector2(Pos.X + Pos.Width, Pos.Y - 5);
            LLPos = new Vector2(Pos.X - 5, Pos.Y + Pos.Height);
            LRPos = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height);

            MidRect = Pos;

            UpperRect = new Rectangle(Pos.X, Pos.Y - 5, Pos.Width, 5);
            LowerRect = new Rectangle(Pos.X, Pos.Y + Pos.Height, Pos.Width, 5);
            LeftRect = new Rectangle(Pos.X - 5, Pos.Y, 5, Pos.Height);
            RightRect = new Rectangle(Pos.X + Pos.Width, Pos.Y, 5, Pos.Height);

            //Set scroll box info
            Font = GameGlobals.fnt;
            LineWidth = Pos.Width;
            // Measuring a capital together with a descender gives the full height of one text
            // line.
            LineHeight = (int)Font.MeasureString("Ay").Y;

            // The list box starts ten text lines below the top, which leaves room for the hardware
            // text that Draw writes there. It ends three lines plus one button height above the
            // bottom, where the load text and the face buttons go. For example, with Pos.Y 100,
            // LineHeight 20 and a corner 8 pixels tall, the top is 100 + 200 + 8 = 308.
            int UpperTop = 10 * LineHeight + Pos.Y;
            int LowerBottom = MidRect.Bottom - AButton.Height - 3 * LineHeight;
            
            UpperTop += UL.Height;
            LowerBottom -= LL.Height;

            // From here on Pos is reused as the list box. It is inset by one corner width on the
            // left and narrowed by both corner widths plus a further 196 pixels.
            Pos = new Rectangle(Pos.X + UL.Width, UpperTop, Pos.Width - 2 * UL.Width - 196, LowerBottom - UpperTop);

            SelectWidth = Pos.Width;

            //Set Control Positions
            ULPosInner = new Vector2(Pos.X - 5, Pos.Y - 5);
            URPosInner = new Vector2(Pos.X + Pos.Width, Pos.Y - 5);
            LLPosInner = new Vector2(Pos.X - 5, Pos.Y + Pos.Height);
            LRPosInner = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height);
            
            InnerRect = Pos;

            UpperRectInner = new Rectangle(Pos.X, Pos.Y - 5, Pos.Width, 5);
            LowerRectInner = new Rectangle(Pos.X, Pos.Y + Pos.Height, Pos.Width, 5);
            LeftRectInner =  new Rectangle(Pos.X - 5, Pos.Y, 5, Pos.Height);
            RightRectInner = new Rectangle(Pos.X + Pos.Width, Pos.Y, 5, Pos.Height);

            // For example, a 200-pixel box with 20-pixel lines gives 10 - 2 = 8, so Draw shows
            // nine rows under the header.
            NumDisplayed = InnerRect.Height / LineHeight - 1 - 1; //1 for header, 1 for index offset

            //Button positions
            Vector2 BtnOffset = new Vector2(MidRect.Width / 4, 0);
            // A sits at the bottom-left of the outer frame, and X, Y and B follow in that order at
            // quarter-width steps; each label starts one icon width to the right of its icon.
            AButtonPos = new Vector2(MidRect.X, MidRect.Bottom - AButton.Height);
            XButtonPos = AButtonPos + BtnOffset;
            YButtonPos = XButtonPos + BtnOffset;
            BButtonPos = YButtonPos + BtnOffset;

            BtnOffset = new Vector2(AButton.Width, 0);
            AButtonTextPos = AButtonPos + BtnOffset;
            XButtonTextPos = XButtonPos + BtnOffset;
            YButtonTextPos = YButtonPos + BtnOffset;
            BButtonTextPos = BButtonPos + BtnOffset;

            //Menu Buttons
            Vector2 Start = new Vector2(MidRect.X + MidRect.Width - 152, InnerRect.Y);
            // The side menu is a column of five buttons 40 pixels apart. It starts level with the
            // list box top, 152 pixels left of the outer right edge.
            BtnOffset = new Vector2(0, 40);

            // This order fixes the meaning of each side-menu index used by Enabled, SelectedButton
            // and Draw's button images.
            Actions = new ClassButton.Action[]
            {
                OnLoad,
                OnDefault,
                OnClearAll,
                OnTrash,
                OnRename
            };

            for (int i = 0; i < 5; i++)
            {
                ButtonPos[i] = Start + BtnOffset * i;
            }

            //Load
            GameGlobals.Character.GetLoadRatings(ref Light, ref Heavy, ref Max);
            // The three ranges split 0..Max at Light and Heavy. UpdateLoad uses the same bounds,
            // so a load equal to Light or Heavy counts as medium.
            LightString = string.Format("Light Load: 0 - {0} MP", Light - 1);
            MediumString = string.Format("Medium Load: {0} - {1} MP", Light, Heavy);
            HeavyString = string.Format("Heavy Load: {0} - {1} MP", Heavy + 1, Max);
            // Both run before any row exists, so every side button starts disabled until AddRow
            // selects row 0 and the next Update refreshes them.
            UpdateLoad();
            UpdateControls();

            PreviousScreen = Parent;
        }

        /// <summary>
        /// Sets the Hotkey for the selected program.
        /// </summary>
        /// <param name="index">the hotkey index.</param>
        private void HotkeySelected(int index)
        {
            // Called by ClassHotKeyScreen with the chosen hotkey slot. It stores the program
            // object itself, so unloading or trashing that program later has to clear the slot by
            // reference, which OnLoad and OnTrash do.
            GameGlobals.Character.Hotkeys[index] = GameGlobals.Character.Software[ReturnIndices[SelectedIndex]];
        }

        /// <summary>
        /// Updates the status of the controls based on the program state.
        /// </summary>
        private void UpdateControls()
        {
            // During a run, or with no selected row, all five side buttons are disabled. This also
            // keeps the actions from indexing ReturnIndices with -1.
            if (GameGlobals.Character.OnRun || SelectedIndex == -1)
            {
                for (int i = 0; i < 5; i++)
                {
                    Enabled[i] = false;
                }

                return;
            }
            else
            {
                for (int i = 0; i < 5; i++)
                {
                    Enabled[i] = true;
                }
            }

            // Default (index 1) stays enabled only for a program that GameGlobals.IsDefaultable
            // accepts.
            if (SelectedIndex != -1 && !GameGlobals.IsDefaultable(GameGlobals.Character.Software[ReturnIndices[SelectedIndex]]))
            {
                Enabled[1] = false;
            }
        }

        /// <summary>
        /// Updates the software load string.
        /// </summary>
        private void UpdateLoad()
        {
            // Recomputed from scratch on each call. In the matrix it counts programs actually
            // loaded (LoadedRating above 0); otherwise it counts those set to load by default.
            Load = 0;

            foreach (ClassProgram v in GameGlobals.Character.Software)
            {
                if (GameGlobals.Character.OnRun)
                {
                    if (v.LoadedRating > 0)
                        Load += v.GetSize();
                }
                else if (v.LoadByDefault)
                {
                    Load += v.GetSize();
                }
            }

            // For example, with Light 10 and Heavy 20, loads 0 to 9 read Light, 10 to 20 read
            // Average, and 21 or more read Heavy.
            if (Load < Light)
                LoadString = string.Format("Current Load: {0} MP (Light)", Load);
            else if (Load > Heavy)
                LoadString = string.Format("Current Load: {0} MP (Heavy)", Load);
            else
                LoadString = string.Format("Current Load: {0} MP (Average)", Load);
        }

        /// <summary>
        /// event handler for load pressed
        /// </summary>
        private void OnLoad()
        {
            if (GameGlobals.Character.OnRun)
            {
                GameGlobals.DeckerMessageBox("You cannot change default configurations while in the matrix.", this);
                return;
            }

            // Toggles the selected program's load-by-default flag. Loading is refused when it
            // would push the total past Max.
            ClassProgram p = GameGlobals.Character.Software[ReturnIndices[SelectedIndex]];

            // Unloading also sets LoadedRating to 0 and removes the program from a default slot
            // and from hotkeys. Only the first default slot found holding it is cleared, and
            // column 5 then shows No.
            if (p.LoadByDefault)
            {
                //Unload
                p.LoadedRating = 0;

                //Remove from default if neccesary
                if (object.ReferenceEquals(p, GameGlobals.Character.defArmor))
                {
                    GameGlobals.Character.defArmor = null;
                    ColData[5][SelectedIndex] = "No";
                }
                else if (object.ReferenceEquals(p, GameGlobals.Character.defAttack))
                {
                    GameGlobals.Character.defAttack = null;
                    ColData[5][SelectedIndex] = "No"; 
                }
                else if (object.ReferenceEquals(p, GameGlobals.Character.defHide))
                {
                    GameGlobals.Character.defHide = null;
                    ColData[5][SelectedIndex] = "No";
                }
                else if (object.ReferenceEquals(p, GameGlobals.Character.defReflect))
                {
                    GameGlobals.Character.defReflect = null;
                    ColData[5][SelectedIndex] = "No";
                }
                else if (object.ReferenceEquals(p, GameGlobals.Character.defShield))
                {
                    GameGlobals.Character.defShield = null;
                    ColData[5][SelectedIndex] = "No";
                    
                }

                //Clear Default
                p.LoadByDefault = false;

                ColData[4][SelectedIndex] = "No";

                //Clear hotkey if exists
                for (int i = 0; i < ClassCharacter.NUM_HOTKEYS; i++)
                {
                    // Hotkeys hold program references, so every slot pointing at a program that no
                    // longer loads is emptied.
                    if (object.ReferenceEquals(GameGlobals.Character.Hotkeys[i], p))
                        GameGlobals.Character.Hotkeys[i] = null;
                }
            }
            else if (Load + p.GetSize() > Max)
            {
                // The check allows reaching Max exactly: with Load 25 and Max 30, a size-5 program
                // loads but a size-6 one is refused.
                GameGlobals.DeckerMessageBox("That would overload your deck.\nLoad aborted.", this);
                return;
            }
            else
            {
                p.LoadByDefault = true;

                ColData[4][SelectedIndex] = "Yes";
            }

            // Refreshes LoadString so Draw shows the new total. The early returns above skip this
            // because nothing changed.
            UpdateLoad();
        }

        /// <summary>
        /// event handler for default pressed
        /// </summary>
        private void OnDefault()
        {
            // Toggles the selected program as the default for its class. If it is not the current
            // default it becomes prog and fills the slot; otherwise prog stays null and the slot
            // is emptied.
            ClassProgram prog = null;
            ClassProgram SelectedProg = GameGlobals.Character.Software[ReturnIndices[SelectedIndex]];

            if (!GameGlobals.IsDefaultProgram(SelectedProg))
            {
                prog = SelectedProg;
                ColData[5][SelectedIndex] = "Yes";
            }
            else
            {
                ColData[5][SelectedIndex] = "No";
            }

            // The Class value chooses which default slot is written; only the five listed values
            // map to a slot.
            switch (SelectedProg.Class)
            {
                case 12:
                    GameGlobals.Character.defArmor = prog;
                    break;
                case 0:
                    GameGlobals.Character.defAttack = prog;
                    break;
                case 13:
                    GameGlobals.Character.defHide = prog;
                    break;
                case 20:
                    GameGlobals.Character.defReflect = prog;
                    break;
                case 8:
                    GameGlobals.Character.defShield = prog;
                    break;
            }
        }

        /// <summary>
        /// event handler for clear all pressed
        /// </summary>
        private void OnClearAll()
        {
            if (GameGlobals.Character.OnRun)
            {
                GameGlobals.DeckerMessageBox("You cannot change default configurations while in the matrix.", this);
                return;
            }

            //Clear loop starts one past current index
            int Start = SelectedIndex;
            // OnLoad acts on SelectedIndex, so the loop moves the selection itself and wraps with
            // modulo. With four rows and row 2 selected, it visits rows 3, 0 and 1, and row 2 is
            // handled last below, which leaves the selection where it started. With one row the
            // loop body never runs.
            SelectedIndex = (SelectedIndex + 1) % ColData[0].Count;
            while (SelectedIndex != Start)
            {
                // For a program that loads by default, OnLoad takes its unload branch, so each
                // call clears that row.
                if (GameGlobals.Character.Software[ReturnIndices[SelectedIndex]].LoadByDefault)
                {
                    //Trigger on load event
                    OnLoad();
                }

                SelectedIndex = (SelectedIndex + 1) % ColData[0].Count;
            }

            //Then clear us
            if (GameGlobals.Character.Software[ReturnIndices[SelectedIndex]].LoadByDefault)
            {
                //Trigger on load event
                OnLoad();
            }
        }

        /// <summary>
        /// event handler for delete pressed
        /// </summary>
        private void OnTrash()
        {
            // Read before any list changes, because the removals below shift the indices.
            int idx = ReturnIndices[SelectedIndex];

            // A default program first gives up its default slot, as Default does.
            if (GameGlobals.IsDefaultProgram(GameGlobals.Character.Software[idx]))
                OnDefault();

            // The row's own entry is removed first so that the loop below adjusts only the
            // remaining rows.
            ReturnIndices.RemoveAt(SelectedIndex);

            //Subtract all indices
            int i;
            // Software.RemoveAt shifts every later program down one place, so each remaining row
            // that pointed past idx is decremented. For example, targets [0, 2, 3, 5] with the row
            // for 2 removed become [0, 2, 4].
            for (i = 0; i < ReturnIndices.Count; i++)
            {
                if (ReturnIndices[i] > idx)
                {
                    ReturnIndices[i] = ReturnIndices[i] - 1;
                }
            }

            // Kept so that hotkey slots can be cleared by reference after the program leaves the
            // list.
            ClassProgram old = GameGlobals.Character.Software[idx];
            GameGlobals.Character.Software.RemoveAt(idx);

            for (i = 0; i < ColData.Count; i++)
            {
                ColData[i].RemoveAt(SelectedIndex);
            }

            // Removing the last row moves the selection up one. Removing the only row leaves -1,
            // which disables the side buttons.
            if (SelectedIndex >= ColData[0].Count)
                SelectedIndex--;

            for (i = 0; i < ClassCharacter.NUM_HOTKEYS; i++)
            {
                if (object.ReferenceEquals(GameGlobals.Character.Hotkeys[i], old))
                    GameGlobals.Character.Hotkeys[i] = null;
            }

            // The load is recounted because the removed program may have loaded by default.
            UpdateLoad();
            UpdateControls();
        }

        /// <summary>
        /// keyboard callback
        /// </summary>
        private void OnKeyboardDone(IAsyncResult result)
        {
            // Runs when the keyboard prompt closes. EndShowKeyboardInput returns null when the
            // player cancels, and a null or empty name leaves the program unchanged.
            string name = Guide.EndShowKeyboardInput(result);

            ClassProgram prog = GameGlobals.Character.Software[ReturnIndices[SelectedIndex]];

            if (name == null || name.Length == 0)
                return;

            // A name over 15 characters is cut to its first 15 and stored. The prompt then opens
            // again with the shortened name as its default text.
            if (name.Length > 15)
            {
                prog.Name = name.Substring(0, 15);

                ColData[0][SelectedIndex] = prog.Name;

                OnRename();
            }
            else
            {
                prog.Name = name;

                ColData[0][SelectedIndex] = prog.Name;
            }
        }

        /// <summary>
        /// event handler for rename pressed
        /// </summary>
        private void OnRename()
        {
            // Waits for the Guide to close, since BeginShowKeyboardInput cannot show a prompt
            // while the Guide is visible. OnKeyboardDone also reaches this point for names over 15
            // characters.
            do { 
            } while (Guide.IsVisible);

            ClassProgram prog = GameGlobals.Character.Software[ReturnIndices[SelectedIndex]];

            try
            {
                // The prompt runs asynchronously, and OnKeyboardDone applies the result later. Any
                // exception here is ignored, leaving the name as it was.
                Guide.BeginShowKeyboardInput(
                    ScreenManager.inputManager.CurrentPlayer,
                    "Rename Program",
                    "Please enter a new name for the program.  The length cannot exceed 15 characters.",
                    prog.Name,
                    OnKeyboardDone,
                    null);
            }
            catch
            {
                //Naming is not critical
            }
        }

        /// <summary>
        /// This fucntion splits a string by spaces and adds it to the button in
        /// lines that fit in the button.
        /// </summary>
        /// <param name="Msg"></param>
        private void AddSplitMessage(string Msg)
        {
            //Recurse if more than one string
            if (Msg.Contains("\n"))
            {
                // Each line of a multi-line message is wrapped on its own, so a line break always
                // starts a new output line.
                string[] strs = Msg.Split('\n');
                foreach (string st in strs)
                {
                    AddSplitMessage(st);
                }

                return;
            }

            // Greedy word wrap: x is the width of a space, y the width of the next word, and
            // CurrentWidth the width of the line so far.
            StringBuilder Builder = new StringBuilder(50);
            string[] Split = Msg.Split(' ');
            int CurrentWidth = (int)GameGlobals.fnt.MeasureString(Split[0]).X;
            int Next = 0, x, y = 0;

            x = (int)GameGlobals.fnt.MeasureString(" ").X;

            while (Next < Split.Length)
            {
                Builder.Append(Split[Next++]);

                if (Next < Split.Length)
                    y = (int)GameGlobals.fnt.MeasureString(Split[Next]).X;

                // Words join the line while the line plus a space plus the next word stays under
                // LineWidth. For example, with LineWidth 100, a 5-pixel space and words 40, 30 and
                // 35 wide, 40 + 5 + 30 = 75 joins, then 75 + 5 + 35 = 115 does not, so the 35-wide
                // word starts the next line.
                while (Next < Split.Length && CurrentWidth + x + y < LineWidth)
                {
                    Builder.Append(" ");
                    Builder.Append(Split[Next++]);
                    CurrentWidth += x + y;

                    if (Next < Split.Length)
                        y = (int)GameGlobals.fnt.MeasureString(Split[Next]).X;
                }

                // A single word wider than LineWidth still gets a line of its own.
                AddString(Builder.ToString());

                Builder.Length = 0;
                // The next line starts with the word measured last, so its width seeds the count.
                CurrentWidth = y;
            }
        }

        /// <summary>
        /// This function adds a line to the button and sets up the
        /// colors for the line.
        /// </summary>
        /// <param name="ToAdd"></param>
        private void AddString(string ToAdd)
        {
            Prompt.Add(ToAdd);
        }

        /// <summary>
        /// Sets the colors for the control.
        /// </summary>
        /// <param name="BackColor">The background color.</param>
        /// <param name="ForeColor">The foreground color.</param>
        /// <param name="ListBackColor">The scrollbox background color.</param>
        /// <param name="SelectionColor">The color of the selected index.</param>
        public void SetColors(Color BackColor, Color ForeColor, Color ListBackColor, Color SelectionColor)
        {
            // Back tints the frames and outer fill, Fore all text, ListBack the list box fill, and
            // Selection the bar behind the selected row.
            Back = BackColor;
            Fore = ForeColor;
            Selection = SelectionColor;
            ListBack = ListBackColor;
        }

        /// <summary>
        /// Initializes and creates the columns list.
        /// </summary>
        /// <param name="Headers"></param>
        /// <param name="WidthPercentages"></param>
        public void CreateColumns(string[] Headers, int[] WidthPercentages, Alignment[] Alignments)
        {
            // All three arrays must have one entry per column.
            if (Headers.Length != WidthPercentages.Length || Headers.Length != Alignments.Length)
                throw new ArgumentException("The passed arrays are not the same size.");

            // Creating the columns again throws away all rows and the selection.
            ColData.Clear();
            ReturnIndices.Clear();
            SelectedIndex = -1;

            HeaderStrings = Headers;
            ColAlign = Alignments;

            HeaderX = new int[Headers.Length];
            ColumnX = new int[Headers.Length];

            int i;
            for (i = 0; i < Headers.Length; i++)
            {
                // Each width is that percentage of the list box width; the percentages are not
                // checked to add up to 100.
                HeaderX[i] = (int)((WidthPercentages[i] / 100.0f) * SelectWidth);
            }

            //Header X is actually width here, this will compile it
            int cx = InnerRect.X;

            // HeaderX changes from a width to the column's centre, and ColumnX gets the anchor for
            // its alignment. For example, with the box at x 100, SelectWidth 400 and percentages
            // 50, 25, 25, column 0 spans 100 to 300 with centre 200, column 1 has centre 350, and
            // a right-aligned column 2 anchors at 500.
            for (i = 0; i < Headers.Length; i++)
            {
                int w = HeaderX[i];
                HeaderX[i] = cx + w / 2;

                //Do columns
                switch (ColAlign[i])
                {
                    case Alignment.Left:
                        ColumnX[i] = cx;
                        break;
                    case Alignment.Center:
                        ColumnX[i] = HeaderX[i];
                        break;
                    default:
                        ColumnX[i] = cx + w;
                        break;
                }

                //Do headers
                HeaderX[i] -= (int)(Font.MeasureString(Headers[i]).X / 2.0f);

                // Each header is shifted left by half its measured width to centre it, and cx then
                // moves to the next column's left edge.
                cx += w;

                // Each column starts with no rows, so rows are added afterwards through AddRow.
                ColData.Add(new List<string>());
            }
        }

        /// <summary>
        /// Draws the dialog.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            // Everything is drawn in one batch in this order: outer frame, hardware text, list
            // box, headers, selection bar, rows, face buttons, side menu and load text. Later
            // items cover earlier ones.
            SpriteBatch spriteBatch = ScreenManager.spriteBatch;
            spriteBatch.Begin();

            spriteBatch.Draw(UL, ULPos, Back);
            spriteBatch.Draw(UR, URPos, Back);
            spriteBatch.Draw(LL, LLPos, Back);
            spriteBatch.Draw(LR, LRPos, Back);
            spriteBatch.Draw(TS, UpperRect, Back);
            spriteBatch.Draw(RS, RightRect, Back);
            spriteBatch.Draw(BS, LowerRect, Back);
            spriteBatch.Draw(LS, LeftRect, Back);
            spriteBatch.Draw(MID, MidRect, Back);

            //Draw Hardware info
            Vector2 Right = new Vector2(MidRect.X, MidRect.Y);
            // The left half lists the six chip ratings one line apart. The right half lists each
            // optional hardware slot whose value is not 0.
            spriteBatch.DrawString(Font, "Hardware", Right, Fore);
            Right.Y += LineHeight;
            Right.X += 10;
            spriteBatch.DrawString(Font, string.Format("CPU Rating: {0}", GameGlobals.Character.Chip[ClassCharacter.CHIP_CPU]), Right, Fore);
            Right.Y += LineHeight;
            spriteBatch.DrawString(Font, string.Format("Coprocessor: {0}", GameGlobals.Character.Chip[ClassCharacter.CHIP_COPROCESSOR]), Right, Fore);
            Right.Y += LineHeight;
            spriteBatch.DrawString(Font, string.Format("Attack Firmware: {0}", GameGlobals.Character.Chip[ClassCharacter.CHIP_ATTACK]), Right, Fore);
            Right.Y += LineHeight;
            spriteBatch.DrawString(Font, string.Format("Defense Firmware: {0}", GameGlobals.Character.Chip[ClassCharacter.CHIP_DEFENSE]), Right, Fore);
            Right.Y += LineHeight;
            spriteBatch.DrawString(Font, string.Format("Stealth Firmware: {0}", GameGlobals.Character.Chip[ClassCharacter.CHIP_STEALTH]), Right, Fore);
            Right.Y += LineHeight;
            spriteBatch.DrawString(Font, string.Format("Analysis Firmware: {0}", GameGlobals.Character.Chip[ClassCharacter.CHIP_ANALYSIS]), Right, Fore);
            Right.X = MidRect.X + MidRect.Width / 2;
            Right.Y = MidRect.Y;
            spriteBatch.DrawString(Font, "Optional Hardware", Right, Fore);
            Right.X += 10;
            Right.Y += LineHeight;
            for (int i = 0; i < ClassCharacter.NUM_HW; i++)
            {
                if (GameGlobals.Character.Hardware[i] != 0)
                {
                    spriteBatch.DrawString(Font, ClassCharacter.GetHardwareString(i, GameGlobals.Character.Hardware[i]), Right, Fore);
                    Right.Y += LineHeight;
                }
            }


            //Draw Box  
            spriteBatch.Draw(UL, ULPosInner, Back);
            spriteBatch.Draw(UR, URPosInner, Back);
            spriteBatch.Draw(LL, LLPosInner, Back);
            spriteBatch.Draw(LR, LRPosInner, Back);
            spriteBatch.Draw(TS, UpperRectInner, Back);
            spriteBatch.Draw(RS, RightRectInner, Back);
            spriteBatch.Draw(BS, LowerRectInner, Back);
            spriteBatch.Draw(LS, LeftRectInner, Back);
            spriteBatch.Draw(MID, InnerRect, ListBack);

            //Draw Texts
            int OffsetCursor = 0;
            // The list scrolls only as far as needed to keep the selection in the last visible
            // slot. For example, with NumDisplayed 8 and row 12 selected, the offset is 4, rows 4
            // to 12 show, and the bar sits in slot 12 + 1 - 4 = 9.
            if (OffsetCursor + NumDisplayed < SelectedIndex)
                OffsetCursor = OffsetCursor + (SelectedIndex - (OffsetCursor + NumDisplayed));

            int i1;
            // Headers fill the first line of the box, and rows start one line lower.
            for (i1 = 0; i1 < HeaderStrings.Length; i1++)
            {
                spriteBatch.DrawString(Font, HeaderStrings[i1],
                    new Vector2(HeaderX[i1], InnerRect.Y), Fore);
            }

            // Slot 0 is the header, so the bar is placed SelectedIndex + 1 - OffsetCursor lines
            // down.
            Rectangle Dest = new Rectangle(InnerRect.X, InnerRect.Y + (SelectedIndex + 1 - OffsetCursor) * LineHeight,
                SelectWidth, LineHeight);

            //Item Selection
            if (SelectedIndex != -1)
                spriteBatch.Draw(MID, Dest, Selection);

            int i2;
            List<string> ColSeq;
            int i3;
            int x;
            for (i2 = 0; i2 < ColData.Count; i2++)
            {
                ColSeq = ColData[i2];
                // Slots past the end of a column are skipped, so short lists leave blank lines.
                for (i3 = 0; i3 <= NumDisplayed; i3++)
                {
                    if (i3 + OffsetCursor >= ColSeq.Count)
                        continue;

                    x = ColumnX[i2];

                    // Center cells move left by half their width; Right cells move left by their
                    // full width plus a 3-pixel margin.
                    switch (ColAlign[i2])
                    {
                        case Alignment.Center:
                            x -= (int)(Font.MeasureString(ColSeq[i3 + OffsetCursor]).X / 2.0f);
                            break;
                        case Alignment.Right:
                            x -= (int)Font.MeasureString(ColSeq[i3 + OffsetCursor]).X;
                            x -= 3;
                            break;
                        default:
                            break;
                    }

                    spriteBatch.DrawString(Font,
                        ColSeq[i3 + OffsetCursor],
                        new Vector2(x, InnerRect.Y + LineHeight * (i3 + 1)),
                        Fore
                    );
                }
            }

            //Buttons
            if (AButtonText != null)
            {
                // A face button is drawn only when AddButtons gave it a label, and its icon is
                // drawn untinted.
                spriteBatch.Draw(AButton, AButtonPos, Color.White);

                spriteBatch.DrawString(Font, AButtonText, AButtonTextPos, Fore);
            }

            if (BButtonText != null)
            {
                spriteBatch.Draw(BButton, BButtonPos, Color.White);

                spriteBatch.DrawString(Font, BButtonText, BButtonTextPos, Fore);
            }

            if (XButtonText != null)
            {
                spriteBatch.Draw(XButton, XButtonPos, Color.White);

                spriteBatch.DrawString(Font, XButtonText, XButtonTextPos, Fore);
            }

            if (YButtonText != null)
            {
                spriteBatch.Draw(YButton, YButtonPos, Color.White);

                spriteBatch.DrawString(Font, YButtonText, YButtonTextPos, Fore);
            }

            //Other Buttons
            for (int i = 0; i < 5; i++)
            {
                // Image i is the normal side button and i + 6 its disabled look. Image 5, drawn
                // afterwards, is the highlight over the side-menu cursor.
                if (Enabled[i])
                    GameGlobals.DeckDlgButtons.DrawImage(spriteBatch, i, ButtonPos[i]);
                else
                    GameGlobals.DeckDlgButtons.DrawImage(spriteBatch, i + 6, ButtonPos[i]);
            }
            //Highlight
            GameGlobals.DeckDlgButtons.DrawImage(spriteBatch, 5, ButtonPos[SelectedButton]);

            //Load Stuff
            Right.X = MidRect.X;
            // The load text sits just below the list box frame: the current load on the left and
            // the three ranges stacked on the right half.
            Right.Y = InnerRect.Y + InnerRect.Height + LL.Height;
            spriteBatch.DrawString(Font, LoadString, Right, Fore);
            Right.X += MidRect.Width / 2;
            spriteBatch.DrawString(Font, LightString, Right, Fore);
            Right.Y += LineHeight;
            spriteBatch.DrawString(Font, MediumString, Right, Fore);
            Right.Y += LineHeight;
            spriteBatch.DrawString(Font, HeavyString, Right, Fore);

            spriteBatch.End();
        }

        /// <summary>
        /// Updates the control.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // Time is counted even while the dialog is inactive, because this runs before the
            // IsActive check.
            LastMoveButton += gameTime.ElapsedGameTime.Milliseconds;

            bool CallCB = false;
            Callback CB = null;

            base.Update(gameTime);

            if (!IsActive)
                return;

            InputManager Input = ScreenManager.inputManager;
            ClassProgram Prog;
            
            // The right thumbstick moves the side-menu cursor at most once every 300 ms, past a
            // 0.2 dead zone. Pushing up moves to the previous button and wraps from 0 to 4.
            if (LastMoveButton > 300)
            {
                GamePadThumbSticks th = Input.GPThumbs();

                if (th.Right.Y > 0.2)
                {
                    SelectedButton--;

                    if (SelectedButton < 0)
                        SelectedButton += 5;

                    LastMoveButton = 0;
                }
                else if (th.Right.Y < -0.2)
                {
                    SelectedButton = (SelectedButton + 1) % 5;

                    LastMoveButton = 0;
                }
            }

            // Up and down move the row selection with wrap-around. With no rows (-1) they do
            // nothing, which also avoids a modulo by a zero count.
            if (Input.GPUp() && SelectedIndex != -1)
            {
                SelectedIndex--;

                if (SelectedIndex < 0)
                    SelectedIndex += ColData[0].Count;
            }
            else if (Input.GPDown() && SelectedIndex != -1)
            {
                SelectedIndex++;

                SelectedIndex %= ColData[0].Count;
            }

            // A runs the side action under the cursor only if that button is enabled.
            // UpdateControls keeps it disabled during a run or with no rows.
            if (AButtonText != null && Input.GPPressed(Buttons.A) && SelectedButton != -1 && Enabled[SelectedButton])
            {
                Actions[SelectedButton].Invoke();
            }
            else if (BButtonText != null && Input.GPPressed(Buttons.B))
            {
                CallCB = true;
                CB = BPressed;
            }
            else if (XButtonText != null && Input.GPPressed(Buttons.X))
            {
                // Guards against an empty list before ReturnIndices is indexed.
                if (SelectedIndex < 0 || SelectedIndex >= ColData[0].Count)
                    return;

                Prog = GameGlobals.Character.Software[ReturnIndices[SelectedIndex]];

                // A hotkey can only hold a program that loads by default. The hotkey screen
                // reports the chosen slot through HotkeySelected.
                if (Prog.LoadByDefault)
                {
                    new ClassHotKeyScreen(new Vector2(577, 297), this, 1, Color.LightGreen, new ClassHotKeyScreen.Callback(HotkeySelected));
                }
                else
                {
                    new ClassMessageBox(new Rectangle(440, 260, 400, 200), "You can only set a hotkey on a program that is loaded." +
                        "\nTo set a hotkey on this program, please set it to load by default.", Color.Black, Color.LightGray,
                        ClassMessageBox.MB_OK, this, null, null);
                }

                // Returns straight away, so UpdateControls is skipped on this frame.
                return;
            }
            else if (YButtonText != null && Input.GPPressed(Buttons.Y))
            {
                CallCB = true;
                CB = YPressed;
            }

            // The dialog closes before the callback runs. The callback gets the Software index
            // mapped to the selected row, or -1 when the list is empty.
            if (CallCB)
            {
                GoPrevious();
                if (CB != null)
                    CB.Invoke(SelectedIndex != -1 ? ReturnIndices[SelectedIndex] : -1);
            }

            // Keeps the side buttons in step with any selection change or action made above.
            UpdateControls();
        }

        /// <summary>
        /// This makes the dialog visible.
        /// </summary>
        public void Display()
        {
            // CreateColumns must have run, because Draw and AddRow rely on the column arrays.
            if (ColData.Count == 0)
                throw new InvalidOperationException("Columns must be created before displaying.");

            // The parent stops taking input while this dialog is shown, and this screen becomes
            // active and is drawn.
            myParent.IsActive = false;

            IsActive = true;
            DrawScreen = true;
            ScreenManager.AddScreen(this);
        }

        /// <summary>
        /// Adds a row to the display.
        /// </summary>
        /// <param name="RowData"></param>
        /// <param name="ReturnIndex"></param>
        public void AddRow(string[] RowData, int ReturnIndex)
        {
            // RowData needs one cell per column, in column order.
            if (RowData.Length != ColData.Count)
                throw new InvalidOperationException("The number of items passed is not equal to the number of columns");

            for (int i = 0; i < RowData.Length; i++)
            {
                ColData[i].Add(RowData[i]);
            }
            
            // Stored in step with the cells; the actions and callbacks use it to find the program
            // in Software.
            ReturnIndices.Add(ReturnIndex);

            // The first row added becomes selected.
            if (SelectedIndex == -1)
                SelectedIndex = 0;
        }

        /// <summary>
        /// Adds the talk options for the dialog.
        /// </summary>
        public void AddButtons(string AText = null, Callback ACall = null, string BText = null,
            Callback BCall = null, string XText = null, Callback XCall = null, string YText = null, Callback YCall = null)
        {
            // At least one label is required. A null label hides that button and disables its
            // press in Update.
            if (AText == null && BText == null && XText == null && YText == null)
            {
                throw new ArgumentException("All of the strings cannot be null");
            }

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
