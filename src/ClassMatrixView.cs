/*
 * Runs the matrix screen of a run. It draws the run display, reads the gamepad each frame and
 * carries out the player's actions one turn at a time. Update refreshes every panel from
 * GameGlobals.Character, moves two cursors and fires the button under them, and the button
 * handlers call the Do* methods. DoRunProgram and the node actions end in DoEndPlayerTurn, which
 * moves transfers, scans, traces, ICE, damage and system timers forward by one turn. A run ends
 * through DoDumpDecker, then CheckTrace, then ShowResults, which settles the contract and returns
 * to the previous screen. The Txt field is shared scratch text that callers empty by setting its
 * Length to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Managers;

namespace CyberDeck
{
    /// <summary>
    /// A full-screen Screen built on top of the previous one. GameGlobals.Character and its System
    /// hold all run state; this class only reads and changes that state and mirrors it into its
    /// view objects.
    /// </summary>
    public class ClassMatrixView : Screen
    {
        /// <summary>
        /// Lifetime in milliseconds of the button tooltip. Update subtracts the elapsed game time
        /// each frame, so the text stays for about one and a half seconds.
        /// </summary>
        const int TooltipTime = 1500;

        const int SCREEN_CX = 1280;
        const int SCREEN_CY = 720;
        /// <summary>
        /// Top-left corner handed to NodeView.Draw.
        /// </summary>
        const int NODE_X     = 443;
        const int NODE_Y     = 74;
        public const int NODE_SIZE = 240;
        /// <summary>
        /// MAP_X and MAP_Y give the origin, and MAP_CX and MAP_CY give the extent passed to
        /// MapView.Draw.
        /// </summary>
        const int MAP_X      = 884;
        const int MAP_Y      = 13;
        public const int MAP_SIZE_X = 177;
        public const int MAP_SIZE_Y = 166;
        const int MAP_CX     = 267;
        const int MAP_CY     = 251;
        /// <summary>
        /// Origin of the software list panel, passed to SoftwareView.Draw.
        /// </summary>
        const int SOFTWARE_X = 13;
        const int SOFTWARE_Y = 69;
        public const int SOFTWARE_CX = 330;
        public const int SOFTWARE_CY = 597;
        /// <summary>
        /// Origin of the message log, passed to MessageView.Draw.
        /// </summary>
        const int MSG_X		 = 374;
        const int MSG_Y		 = 555;
        public const int MSG_SIZE_X = 893;
        public const int MSG_SIZE_Y = 150;
        /// <summary>
        /// Position of the targeted ICE's name bar. Only the X and Y values are used in this class.
        /// </summary>
        const int TARGET_NAME_X = 747;
        const int TARGET_NAME_Y = 456;
        const int TARGET_NAME_CX = 183;
        const int TARGET_NAME_CY = 22;
        /// <summary>
        /// Top-left corner of the targeted ICE picture, drawn in a square of BUTTON_SIZE.
        /// </summary>
        const int TARGET_ICE_X = 611;
        const int TARGET_ICE_Y = 444;
        /// <summary>
        /// Position of the icon row showing effects on the targeted ICE.
        /// </summary>
        const int TARGET_ACTIVE_X = 658;
        const int TARGET_ACTIVE_Y = 479;
        /// <summary>
        /// Slot numbers in ActiveIce.Active. UpdateTarget sets each slot from the matching level or
        /// flag on the targeted ICE.
        /// </summary>
        const int TARGET_SLOW = 0;
        const int TARGET_VIRUS = 1;
        const int TARGET_CONF = 2;
        const int TARGET_WEAK = 3;
        const int TARGET_ANALYZED = 4;
        /// <summary>
        /// Position of the current node's name bar.
        /// </summary>
        const int NODE_NAME_X = 503;
        const int NODE_NAME_Y = 456;
        const int NODE_NAME_CX = 192;
        const int NODE_NAME_CY = 22;
        /// <summary>
        /// Position of the icon row for effects on the current node.
        /// </summary>
        const int NODE_ACTIVE_X = 407;
        const int NODE_ACTIVE_Y = 479;
        /// <summary>
        /// Slot numbers in ActiveNode. The constructor gives each slot an image, but
        /// UpdateNodeIcons replaces the scan slot's image with the running scan program's class
        /// number.
        /// </summary>
        const int NODE_SILENCE = 0;
        const int NODE_SMOKE = 1;
        const int NODE_SCAN = 2;
        const int NODE_CLIENT = 3;
        /// <summary>
        /// Rectangle for the alert level bar, handed to Alert.Draw.
        /// </summary>
        const int ALARM_X = 424;
        const int ALARM_Y = 513;
        const int ALARM_CX = 176;
        const int ALARM_CY = 11;
        /// <summary>
        /// Position of the run clock.
        /// </summary>
        const int CLOCK_X = 120;
        const int CLOCK_Y = 12;
        const int CLOCK_CX = 128;
        const int CLOCK_CY = 32;

        /// <summary>
        /// Causes passed to DoDumpDecker. They choose the message and sound, and are kept in
        /// DumpCause so that ShowResults can tell a system crash apart.
        /// </summary>
        public const int DUMP_DECK_DAMAGE = 0;
        public const int DUMP_UNCONS = 1;
        public const int DUMP_DEATH = 2;
        public const int DUMP_TRACE = 3;
        public const int DUMP_TRACE_FRY = 4;
        public const int DUMP_SYS_CRASH = 5;
        public const int DUMP_SYS_OFFLINE = 6;
        public const int DUMP_DISCONNECT = 7;	

        /// <summary>
        /// Indexes into Buttons, ButtonCoord and ButtonBitmapID, and the cases of GetAction and
        /// GetText. Indexes 18 and 19 have no constant: their bitmap row is zeros and both lookups
        /// return null for them.
        /// </summary>
        const int BUTTON_ATTACK = 0;
        const int BUTTON_NORTH = 1;
        const int BUTTON_DECEIVE = 2;
        const int BUTTON_WEST = 3;
        const int BUTTON_WAIT = 4;
        const int BUTTON_EAST = 5;
        const int BUTTON_VIEW_ICE = 6;
        const int BUTTON_SOUTH = 7;
        const int BUTTON_SCAN = 8;
        const int BUTTON_CHAR = 9;
        const int BUTTON_DECK = 10;
        const int BUTTON_CONTRACT = 11;
        const int BUTTON_DISCONNECT = 12;
        const int BUTTON_OPTIONS = 13;
        const int BUTTON_RUN_PROGRAM = 14;
        const int BUTTON_SET_DEF_PROGRAM = 15;
        const int BUTTON_LOAD_PROGRAM = 16;
        const int BUTTON_UNLOAD_PROGRAM = 17;
        /// <summary>
        /// Must equal the number of entries in ButtonCoord and the number of rows in
        /// ButtonBitmapID, because the constructor reads both for every index below it.
        /// </summary>
        public const int MATRIX_BUTTON_COUNT = 31;

        /// <summary>
        /// Node-specific actions. Several share one screen position in row 5, which works because
        /// UpdateControls makes visible only the set that fits the current node type.
        /// </summary>
        const int BUTTON_GET_FILE = 20;
        const int BUTTON_EDIT_FILE = 21;
        const int BUTTON_ERASE_FILE = 22;
        const int BUTTON_CRASH = 23;
        const int BUTTON_USE_IO = 24;
        const int BUTTON_GET_MAP = 25;
        const int BUTTON_BACKDOOR = 26;
        const int BUTTON_KILL_ALARM = 27;
        const int BUTTON_ENTER_PORTAL = 28;
        const int BUTTON_KILL_TRACE = 29;
        const int BUTTON_KILL_SHUTDOWN = 30;

        /// <summary>
        /// Right-hand grid of three columns and six rows, about 40 pixels apart. PBUTTON_* are the
        /// X positions along the bottom program row.
        /// </summary>
        const int BUTTON_ROW_1 = 290;
        const int BUTTON_ROW_2 = 330;
        const int BUTTON_ROW_3 = 371;
        const int BUTTON_ROW_4 = 411;
        const int BUTTON_ROW_5 = 452;
        const int BUTTON_ROW_6 = 492;
        const int BUTTON_COL_1 = 849;
        const int BUTTON_COL_2 = 889;
        const int BUTTON_COL_3 = 930;
        const int PBUTTON_ROW = 675;
        const int PBUTTON_1 = 8;
        const int PBUTTON_2 = 46;
        const int PBUTTON_3 = 84;
        const int PBUTTON_4 = 122;
        const int PBUTTON_5 = 160;
        const int PBUTTON_6 = 198;
        /// <summary>
        /// Width and height of each button. Also the size of the ICE picture.
        /// </summary>
        const int BUTTON_SIZE = 36;

        /// <summary>
        /// Rectangles of the pictures drawn over the bio bars and the trace bar when the matching
        /// hardware is missing.
        /// </summary>
        const int BIO_COVER_X = 983;
        const int BIO_COVER_Y = 319;
        const int BIO_COVER_CX = 294;
        const int BIO_COVER_CY = 55;
        const int TRACE_COVER_X = 983;
        const int TRACE_COVER_Y = 453;
        const int TRACE_COVER_CX = 294;
        const int TRACE_COVER_CY = 34;

        /// <summary>
        /// Position and slot numbers of the character's active-program icons. The boost slot's
        /// image is chosen in UpdateActiveBar from the boost program's class.
        /// </summary>
        const int CHAR_ACTIVE_X = 995;
        const int CHAR_ACTIVE_Y = 502;
        const int CHAR_ARMOR = 0;
        const int CHAR_SHIELD = 1;
        const int CHAR_HIDE = 2;
        const int CHAR_REFLECT = 3;
        const int CHAR_BOOST = 4;

        /// <summary>
        /// Minimum milliseconds between two stick moves. It works as a key-repeat delay for both
        /// the software cursor and the button cursor.
        /// </summary>
        const int SOFTWARE_MOVE_THRESHOLD = 300;

        /// <summary>
        /// Indexes into HealthBar, BarCoord and BarSize. BAR_ALL is not an index: it asks UpdateBar
        /// to refresh every bar except BAR_ICE, which is refreshed only when asked for by name.
        /// NUM_BARS sizes the arrays.
        /// </summary>
        public const int BAR_DECK = 0;
        public const int BAR_MENTAL = 1;
        public const int BAR_LETHAL = 2;
        public const int BAR_SHIELD = 3;
        public const int BAR_TRANSFER = 4;
        public const int BAR_TRACE = 5;
        public const int BAR_ICE = 6;
        public const int BAR_ALL = 100;
        public const int NUM_BARS = 7;

        /// <summary>
        /// Top-left corner of each button, indexed by its BUTTON_* constant. Node buttons that
        /// never show together share corners.
        /// </summary>
        static readonly Point[]   ButtonCoord = { new Point(BUTTON_COL_1,BUTTON_ROW_1),           //BUTTON_ATTACK
			                                    new Point(BUTTON_COL_2,BUTTON_ROW_1),               //BUTTON_NORTH
			                                    new Point(BUTTON_COL_3,BUTTON_ROW_1),               //BUTTON_DECEIVE
			                                    new Point(BUTTON_COL_1,BUTTON_ROW_2),               //BUTTON_WEST
			                                    new Point(BUTTON_COL_2,BUTTON_ROW_2),               //BUTTON_WAIT
			                                    new Point(BUTTON_COL_3,BUTTON_ROW_2),               //BUTTON_EAST
			                                    new Point(BUTTON_COL_1,BUTTON_ROW_3),               //BUTTON_VIEW_ICE
			                                    new Point(BUTTON_COL_2,BUTTON_ROW_3),               //BUTTON_SOUTH
			                                    new Point(BUTTON_COL_3,BUTTON_ROW_3),               //BUTTON_SCAN
			                                    new Point(BUTTON_COL_1,BUTTON_ROW_4),               //BUTTON_CHAR
			                                    new Point(BUTTON_COL_2,BUTTON_ROW_4),               //BUTTON_DECK
			                                    new Point(BUTTON_COL_3,BUTTON_ROW_4),               //BUTTON_CONTRACT
			                                    new Point(BUTTON_COL_2,BUTTON_ROW_6),               //BUTTON_DISCONNECT
			                                    new Point(BUTTON_COL_3,BUTTON_ROW_6),               //BUTTON_OPTIONS
			                                    new Point(PBUTTON_1,PBUTTON_ROW),                   //BUTTON_RUN_PROGRAM
			                                    new Point(PBUTTON_2,PBUTTON_ROW),                   //BUTTON_SET_DEF_PROGRAM
			                                    new Point(PBUTTON_3,PBUTTON_ROW),                   //BUTTON_LOAD_PROGRAM
			                                    new Point(PBUTTON_4,PBUTTON_ROW),                   //BUTTON_UNLOAD_PROGRAM
			                                    new Point(PBUTTON_5,PBUTTON_ROW),
			                                    new Point(PBUTTON_6,PBUTTON_ROW),
			                                    new Point(BUTTON_COL_1,BUTTON_ROW_5),				//BUTTON_GET_FILE
			                                    new Point(BUTTON_COL_2,BUTTON_ROW_5),				//BUTTON_EDIT_FILE
			                                    new Point(BUTTON_COL_3,BUTTON_ROW_5),				//BUTTON_ERASE_FILE
			                                    new Point(BUTTON_COL_2,BUTTON_ROW_5),				//BUTTON_CRASH
			                                    new Point(BUTTON_COL_1,BUTTON_ROW_5),				//BUTTON_USE_IO
			                                    new Point(BUTTON_COL_1,BUTTON_ROW_5),				//BUTTON_GET_MAP
			                                    new Point(BUTTON_COL_1,BUTTON_ROW_6),				//BUTTON_BACKDOOR
			                                    new Point(BUTTON_COL_1,BUTTON_ROW_5),				//BUTTON_KILL_ALARM
			                                    new Point(BUTTON_COL_1,BUTTON_ROW_5),				//BUTTON_ENTER_PORTAL
			                                    new Point(BUTTON_COL_2,BUTTON_ROW_5),				//BUTTON_KILL_TRACE
			                                    new Point(BUTTON_COL_3,BUTTON_ROW_5) };				//BUTTON_KILL_SHUTDOWN
        /// <summary>
        /// Three image numbers per button, in the order passed to ClassButton.SetGraphics. The row
        /// index is the BUTTON_* constant.
        /// </summary>
        static readonly int[,] ButtonBitmapID = {   {12, 13, 14},       //BUTTON_ATTACK
			                                        { 3,  4,  5},       //BUTTON_NORTH
			                                        {25, 26, 27},       //BUTTON_DECEIVE
			                                        { 9, 10, 11},       //BUTTON_WEST
			                                        {80, 81, 81},       //BUTTON_WAIT
			                                        { 0,  1,  2},       //BUTTON_EAST
			                                        {77, 78, 79},       //BUTTON_VIEW_ICE
			                                        { 6,  7,  8},       //BUTTON_SOUTH
			                                        {65, 66, 67},       //BUTTON_SCAN
			                                        {18, 19, 19},       //BUTTON_CHAR
			                                        {28, 29, 29},       //BUTTON_DECK
			                                        {20, 21, 21},       //BUTTON_CONTRACT
			                                        {30, 31, 31},       //BUTTON_DISCONNECT
			                                        {60, 61, 61},       //BUTTON_OPTIONS
			                                        {62, 63, 64},       //BUTTON_RUN_PROGRAM
			                                        {68, 69, 70},       //BUTTON_SET_DEF_PROGRAM
			                                        {57, 58, 59},       //BUTTON_LOAD_PROGRAM
			                                        {71, 72, 73},       //BUTTON_UNLOAD_PROGRAM
			                                        { 0,  0,  0},
			                                        { 0,  0,  0},
			                                        {42, 43, 44},       //BUTTON_GET_FILE
			                                        {33, 34, 35},       //BUTTON_EDIT_FILE
			                                        {39, 40, 41},       //BUTTON_ERASE_FILE
			                                        {22, 23, 24},       //BUTTON_CRASH
			                                        {74, 75, 76},       //BUTTON_USE_IO
			                                        {45, 46, 47},       //BUTTON_GET_MAP
			                                        {15, 16, 17},       //BUTTON_BACKDOOR
			                                        {48, 49, 50},       //BUTTON_KILL_ALARM
			                                        {36, 37, 38},       //BUTTON_ENTER_PORTAL
			                                        {54, 55, 56},       //BUTTON_KILL_TRACE
			                                        {51, 52, 53} };     //BUTTON_KILL_SHUTDOWN
        /// <summary>
        /// The four positions the program-row cursor moves through. ProgramButtonIndex picks one of
        /// them, from 0 to 3.
        /// </summary>
        static readonly Point[] ProgramButtonCoords = { ButtonCoord[BUTTON_RUN_PROGRAM], ButtonCoord[BUTTON_SET_DEF_PROGRAM], ButtonCoord[BUTTON_LOAD_PROGRAM], ButtonCoord[BUTTON_UNLOAD_PROGRAM] };
        /// <summary>
        /// Cursor positions for the right-hand grid, indexed [column, row]: the first index is 0 to
        /// 2 and the second is 0 to 5, matching OtherButtonIndexX and OtherButtonIndexY.
        /// </summary>
        static readonly Point[,] OtherButtonCoords = {
            { new Point(BUTTON_COL_1,BUTTON_ROW_1), new Point(BUTTON_COL_1,BUTTON_ROW_2), new Point(BUTTON_COL_1,BUTTON_ROW_3), new Point(BUTTON_COL_1,BUTTON_ROW_4), new Point(BUTTON_COL_1,BUTTON_ROW_5), new Point(BUTTON_COL_1,BUTTON_ROW_6) },
            { new Point(BUTTON_COL_2,BUTTON_ROW_1), new Point(BUTTON_COL_2,BUTTON_ROW_2), new Point(BUTTON_COL_2,BUTTON_ROW_3), new Point(BUTTON_COL_2,BUTTON_ROW_4), new Point(BUTTON_COL_2,BUTTON_ROW_5), new Point(BUTTON_COL_2,BUTTON_ROW_6) },
            { new Point(BUTTON_COL_3,BUTTON_ROW_1), new Point(BUTTON_COL_3,BUTTON_ROW_2), new Point(BUTTON_COL_3,BUTTON_ROW_3), new Point(BUTTON_COL_3,BUTTON_ROW_4), new Point(BUTTON_COL_3,BUTTON_ROW_5), new Point(BUTTON_COL_3,BUTTON_ROW_6) } };
        /// <summary>
        /// Top-left corner of each bar, indexed by BAR_*. BarSize below holds the matching width
        /// and height, and the ICE bar is smaller than the others.
        /// </summary>
        static readonly Vector2[] BarCoord = { new Vector2(1018, 293),      //BAR_DECK
                                               new Vector2(1018, 330),      //BAR_MENTAL
                                               new Vector2(1018, 352),      //BAR_LETHAL
                                               new Vector2(1018, 390),      //BAR_SHIELD
                                               new Vector2(1018, 427),      //BAR_TRANSFER
                                               new Vector2(1018, 464),      //BAR_TRACE
                                               new Vector2(682, 514) };     //BAR_ICE
        static readonly Vector2[] BarSize = { new Vector2(248, 12),
                                              new Vector2(248, 12),
                                              new Vector2(248, 12),
                                              new Vector2(248, 12),
                                              new Vector2(248, 12),
                                              new Vector2(248, 12),
                                              new Vector2(160, 11) };

        /// <summary>
        /// One bar per BAR_* index. The constructor fills the array, and UpdateBar sets the values.
        /// </summary>
        public ClassHealthBar[] HealthBar = new ClassHealthBar[NUM_BARS];

        /// <summary>
        /// Icon rows for effects on the character, the targeted ICE and the current node. Each is
        /// indexed by the CHAR_*, TARGET_* and NODE_* slot constants.
        /// </summary>
        public ClassActiveBar ActiveChar = new ClassActiveBar();
        public ClassActiveBar ActiveIce = new ClassActiveBar();
        public ClassActiveBar ActiveNode = new ClassActiveBar();

        public ClassNameBar IceName = new ClassNameBar(new Vector2(TARGET_NAME_X, TARGET_NAME_Y));
        public ClassNameBar NodeName = new ClassNameBar(new Vector2(NODE_NAME_X, NODE_NAME_Y));

        public ClassImageView IcePic = new ClassImageView();
        public ClassAlarmBar Alert = new ClassAlarmBar();
        public ClassClockView Clock = new ClassClockView();
        /// <summary>
        /// NodeView, MapView, MessageView and SoftwareView are created in the constructor rather
        /// than here.
        /// </summary>
        public ClassNodeView NodeView;
        public ClassMapView MapView;
        public ClassMessageView MessageView;
        public ClassSoftwareView SoftwareView;

        /// <summary>
        /// Indexed by BUTTON_*. UpdateControls rebuilds every button's enabled and visible state
        /// from the run state.
        /// </summary>
        ClassButton[] Buttons = new ClassButton[MATRIX_BUTTON_COUNT];
        /// <summary>
        /// Shared message buffer. A method appends a formatted line, passes it to MessageView and
        /// sets Length to 0. Several methods declare a local Txt that hides this field.
        /// </summary>
        StringBuilder Txt = new StringBuilder(50);

        /// <summary>
        /// Milliseconds since the last software-cursor move and since the last grid-cursor move.
        /// Update adds the frame time to both and resets each when its cursor moves.
        /// </summary>
        int LastSoftwareMove;
        int LastOtherMove;
        /// <summary>
        /// Cursor positions. ProgramButtonIndex selects from ProgramButtonCoords, and the grid
        /// cursor starts at the centre cell [1,1].
        /// </summary>
        int ProgramButtonIndex;
        int OtherButtonIndexX = 1;
        int OtherButtonIndexY = 1;
        /// <summary>
        /// Row index of a load, get or edit request, kept while the "cancel the current transfer?"
        /// box is open so the callback can retry it. It is -1 when nothing is pending.
        /// </summary>
        int DesiredIndex;
        /// <summary>
        /// Set false by OnGetFile and true by OnEditFile. GetEditCallback reads it to choose the
        /// transfer type and to halve the transfer time.
        /// </summary>
        bool HalfTime;
        /// <summary>
        /// Set by DoDumpDecker when the dump should carry trace consequences. CheckTrace reads it.
        /// </summary>
        bool Trace;
        /// <summary>
        /// Set by CheckTrace when an arrest happens. ShowResults then drops the current contract.
        /// </summary>
        bool Arrested;
        int DumpCause;
        /// <summary>
        /// Tooltip state: time left in milliseconds, text and top-left position. Draw shows the
        /// tooltip only while the time is above zero.
        /// </summary>
        int ButtonTextTime;
        string ButtonText = "";
        Vector2 ButtonTextPos = Vector2.Zero;
        /// <summary>
        /// Latch for the shoulder triggers. It stays true from the moment a trigger opens the
        /// hotkey screen until both triggers are released.
        /// </summary>
        bool Trigger;

        /// <summary>
        /// Takes over from Previous: marks it inactive and keeps it in PreviousScreen, which
        /// GoPrevious and the results box use later.
        /// </summary>
        public ClassMatrixView(Screen Previous)
        {
            IsActive = true;
            DrawScreen = true;
            Previous.IsActive = false;
            PreviousScreen = Previous;

            // Bars hidden here are drawn over by the cover pictures in Draw.
            NodeView = new ClassNodeView();
            MessageView = new ClassMessageView();
            SoftwareView = new ClassSoftwareView();
            MapView = new ClassMapView();
            // Each bar is created before the hardware checks below set its Visible flag.
            for (int k = 0; k < NUM_BARS; k++)
                HealthBar[k] = new ClassHealthBar();
            // With Hardware[HW_BIO_MONITOR] at zero the mental and lethal bars are hidden, and Draw
            // covers them with "BioCover". Hardware[HW_TRACE_MONITOR] at zero does the same for the
            // trace bar.
            if (GameGlobals.Character.Hardware[ClassCharacter.HW_BIO_MONITOR] == 0)
            {
                HealthBar[1].Visible = false;
                HealthBar[2].Visible = false;
            }
            if (GameGlobals.Character.Hardware[ClassCharacter.HW_TRACE_MONITOR] == 0)
            {
                HealthBar[5].Visible = false;
            }
            // Image numbers for the fixed effect slots. CHAR_BOOST gets no image here because
            // UpdateActiveBar sets it from the boost program.
            ActiveChar.ImageIndex[CHAR_ARMOR] = 12;
            ActiveChar.ImageIndex[CHAR_HIDE] = 13;
            ActiveChar.ImageIndex[CHAR_REFLECT] = 20;
            ActiveChar.ImageIndex[CHAR_SHIELD] = 8;
            ActiveNode.ImageIndex[NODE_CLIENT] = 25;
            ActiveNode.ImageIndex[NODE_SCAN] = 17;
            ActiveNode.ImageIndex[NODE_SILENCE] = 5;
            ActiveNode.ImageIndex[NODE_SMOKE] = 9;

            // Each button gets its rectangle from ButtonCoord and BUTTON_SIZE, its handler from
            // GetAction and its images from ButtonBitmapID. It starts hidden and disabled until
            // the first UpdateControls call in Update.
            for (int i = 0; i < MATRIX_BUTTON_COUNT; i++)
            {
                Rectangle r = new Rectangle(ButtonCoord[i].X, ButtonCoord[i].Y, BUTTON_SIZE, BUTTON_SIZE);
                Buttons[i] = new ClassButton(r, GetAction(i), false);
                Buttons[i].SetGraphics(ButtonBitmapID[i, 0], ButtonBitmapID[i, 1], ButtonBitmapID[i, 2]);
                Buttons[i].Visible = false;
                Buttons[i].Enable(false);
            }
        }

        //-------------------------------------
        ClassButton.Action GetAction(int Button)
        {
            // Maps a button index to the handler its ClassButton calls. Indexes without a case,
            // such as 18 and 19, return null.
            switch (Button)
            {
                case BUTTON_ATTACK:
                    return new ClassButton.Action(OnAttack);
                case BUTTON_NORTH:
                    return new ClassButton.Action(OnMoveN);
                case BUTTON_DECEIVE:
                    return new ClassButton.Action(OnDeceive);
                case BUTTON_WEST:
                    return new ClassButton.Action(OnMoveW);
                case BUTTON_WAIT:
                    return new ClassButton.Action(OnWait);
                case BUTTON_EAST:
                    return new ClassButton.Action(OnMoveE);
                case BUTTON_VIEW_ICE:
                    return new ClassButton.Action(OnViewIce);
                case BUTTON_SOUTH:
                    return new ClassButton.Action(OnMoveS);
                case BUTTON_SCAN:
                    return new ClassButton.Action(OnScan);
                case BUTTON_CHAR:
                    return new ClassButton.Action(OnViewChar);
                case BUTTON_DECK:
                    return new ClassButton.Action(OnViewDeck);
                case BUTTON_CONTRACT:
                    return new ClassButton.Action(OnViewContract);
                case BUTTON_DISCONNECT:
                    return new ClassButton.Action(OnDisconnect);
                case BUTTON_OPTIONS:
                    return new ClassButton.Action(OnOptions);
                case BUTTON_RUN_PROGRAM:
                    return new ClassButton.Action(OnRunProgram);
                case BUTTON_SET_DEF_PROGRAM:
                    return new ClassButton.Action(OnSetDefProgram);
                case BUTTON_LOAD_PROGRAM:
                    return new ClassButton.Action(OnLoadProgram);
                case BUTTON_UNLOAD_PROGRAM:
                    return new ClassButton.Action(OnUnloadProgram);
                case BUTTON_GET_FILE:
                    return new ClassButton.Action(OnGetFile);
                case BUTTON_EDIT_FILE:
                    return new ClassButton.Action(OnEditFile);
                case BUTTON_ERASE_FILE:
                    return new ClassButton.Action(OnEraseFile);
                case BUTTON_CRASH:
                    return new ClassButton.Action(OnCrash);
                case BUTTON_USE_IO:
                    return new ClassButton.Action(OnUseIO);
                case BUTTON_GET_MAP:
                    return new ClassButton.Action(OnGetMap);
                case BUTTON_BACKDOOR:
                    return new ClassButton.Action(OnBackdoor);
                case BUTTON_KILL_ALARM:
                    return new ClassButton.Action(OnKillAlarm);
                case BUTTON_ENTER_PORTAL:
                    return new ClassButton.Action(OnEnterPortal);
                case BUTTON_KILL_TRACE:
                    return new ClassButton.Action(OnKillTrace);
                case BUTTON_KILL_SHUTDOWN:
                    return new ClassButton.Action(OnKillShutdown);
                default:
                    break;
            }	
            return null;
        }
        //-------------------------------------
        string GetText(int Button)
        {
            // Label shown in the tooltip for a button index. Indexes without a case return null.
            switch (Button)
            {
                case BUTTON_ATTACK:
                    return "Attack";
                case BUTTON_NORTH:
                    return "North";
                case BUTTON_DECEIVE:
                    return "Deceive";
                case BUTTON_WEST:
                    return "West";
                case BUTTON_WAIT:
                    return "Wait";
                case BUTTON_EAST:
                    return "East";
                case BUTTON_VIEW_ICE:
                    return "View ICE";
                case BUTTON_SOUTH:
                    return "South";
                case BUTTON_SCAN:
                    return "Scan";
                case BUTTON_CHAR:
                    return "Character";
                case BUTTON_DECK:
                    return "Deck";
                case BUTTON_CONTRACT:
                    return "Contract";
                case BUTTON_DISCONNECT:
                    return "Disconnect";
                case BUTTON_OPTIONS:
                    return "Options";
                case BUTTON_RUN_PROGRAM:
                    return "Run";
                case BUTTON_SET_DEF_PROGRAM:
                    return "Default";
                case BUTTON_LOAD_PROGRAM:
                    return "Load";
                case BUTTON_UNLOAD_PROGRAM:
                    return "Unload";
                case BUTTON_GET_FILE:
                    return "Get File";
                case BUTTON_EDIT_FILE:
                    return "Edit File";
                case BUTTON_ERASE_FILE:
                    return "Erase File";
                case BUTTON_CRASH:
                    return "Crash";
                case BUTTON_USE_IO:
                    return "Use IO";
                case BUTTON_GET_MAP:
                    return "Get Map";
                case BUTTON_BACKDOOR:
                    return "Backdoor";
                case BUTTON_KILL_ALARM:
                    return "Kill Alarm";
                case BUTTON_ENTER_PORTAL:
                    return "Enter Portal";
                case BUTTON_KILL_TRACE:
                    return "Kill Trace";
                case BUTTON_KILL_SHUTDOWN:
                    return "Kill Shutdown";
            }	
            return null;
        }
        //-------------------------------------
        public override void Draw(GameTime gameTime)
        {
            // Drawing order matters: the map goes first, then the full-screen "Matrix" picture
            // over it, and everything after that lies on top of the picture.
            base.Draw(gameTime);
            SpriteBatch Batch = ScreenManager.spriteBatch;

            ScreenManager.graphicsDevice.Clear(Color.Black);
            Batch.Begin();
            MapView.Draw(Batch, new Vector2(MAP_X, MAP_Y), new Vector2(MAP_CX, MAP_CY));
            Batch.Draw(PictureManager.GetPicture("Matrix"), new Vector2(0, 0), Color.White);
            NodeView.Draw(Batch, new Vector2(NODE_X, NODE_Y));
            Clock.Draw(Batch, new Vector2(CLOCK_X, CLOCK_Y));
            NodeName.Draw(Batch);
            IceName.Draw(Batch);
            MessageView.Draw(Batch, new Vector2(MSG_X, MSG_Y));
            SoftwareView.Draw(Batch, new Vector2(SOFTWARE_X, SOFTWARE_Y));
            IcePic.Draw(Batch, new Vector2(TARGET_ICE_X, TARGET_ICE_Y), new Vector2(BUTTON_SIZE, BUTTON_SIZE));
            // Each bar is drawn at its own BarCoord and BarSize, all in the same color.
            for (int i = 0; i < HealthBar.Length; i++)
                HealthBar[i].Draw(Batch, BarCoord[i], BarSize[i], Color.LawnGreen);
            Alert.Draw(Batch, new Vector2(ALARM_X, ALARM_Y), new Vector2(ALARM_CX, ALARM_CY));
            ActiveNode.Draw(Batch, new Vector2(NODE_ACTIVE_X, NODE_ACTIVE_Y));
            ActiveIce.Draw(Batch, new Vector2(TARGET_ACTIVE_X, TARGET_ACTIVE_Y));
            ActiveChar.Draw(Batch, new Vector2(CHAR_ACTIVE_X, CHAR_ACTIVE_Y));
            // The covers are drawn after the bars so they hide the bars that the constructor made
            // invisible.
            if (GameGlobals.Character.Hardware[ClassCharacter.HW_BIO_MONITOR] == 0)
                Batch.Draw(PictureManager.GetPicture("BioCover"), new Vector2(BIO_COVER_X, BIO_COVER_Y), Color.White);
            if (GameGlobals.Character.Hardware[ClassCharacter.HW_TRACE_MONITOR] == 0)
                Batch.Draw(PictureManager.GetPicture("TraceCover"), new Vector2(TRACE_COVER_X, TRACE_COVER_Y), Color.White);
            foreach (ClassButton B in Buttons)
                B.Draw(Batch);
            // Image 82 from ButtonImages is drawn at the program-row cursor and at the grid
            // cursor, marking where the X and A buttons will act.
            GameGlobals.ButtonImages.DrawImage(Batch, 82, new Vector2(ProgramButtonCoords[ProgramButtonIndex].X, ProgramButtonCoords[ProgramButtonIndex].Y));
            GameGlobals.ButtonImages.DrawImage(Batch, 82, new Vector2(OtherButtonCoords[OtherButtonIndexX, OtherButtonIndexY].X, OtherButtonCoords[OtherButtonIndexX, OtherButtonIndexY].Y));
            // Tooltip: a "Fade" box 3 pixels larger around the text, four light-green copies
            // offset diagonally from -2 to 1 pixels, and then the black text on top.
            if (ButtonTextTime > 0)
            {
                Vector2 TextSize = GameGlobals.fnt.MeasureString(ButtonText);
                Rectangle Box = new Rectangle((int)ButtonTextPos.X - 3, (int)ButtonTextPos.Y - 3, (int)TextSize.X + 6, (int)TextSize.Y);
                Batch.Draw(PictureManager.GetPicture("Fade"), Box, Color.White);
                for (int i = -2; i < 2; i++)
                    Batch.DrawString(GameGlobals.fnt, ButtonText, ButtonTextPos + new Vector2(i, i), Color.LightGreen);
                Batch.DrawString(GameGlobals.fnt, ButtonText, ButtonTextPos, Color.Black);
            }
            Batch.End();
        }
        //-------------------------------------
        public override void Update(GameTime gameTime)
        {
            // Nothing is processed while the screen is inactive, for example after the constructor
            // of another screen has cleared IsActive.
            if (!IsActive)
                return;
            // Counts the tooltip down by the frame's elapsed milliseconds. It may go below zero,
            // and Draw tests only for a value above zero.
            if (ButtonTextTime > 0)
                ButtonTextTime -= gameTime.ElapsedGameTime.Milliseconds;

            // A hotkey screen opens only when exactly one trigger is at 0.5 or more. Both pulled
            // together is ignored. The latch stops the screen from reopening while the trigger is
            // held, and the early return skips the rest of this frame.
            GamePadTriggers Triggers = ScreenManager.inputManager.Triggers;
            if (Trigger)
            {
                if ((Triggers.Left < 0.5) && (Triggers.Right < 0.5))
                    Trigger = false;
            }
            else if ((Triggers.Left >= 0.5) != (Triggers.Right >= 0.5))
            {
                new ClassHotKeyScreen(new Vector2(580, 200), this, 2, Color.LightGreen, new ClassHotKeyScreen.Callback(OnHotkey));
                Trigger = true;
                return;
            }

            // Refreshes buttons, bars, target, node icons, effect icons and clock from the run
            // state before any input is handled.
            UpdateNodeAccessButtons();
            UpdateControls();
            UpdateBar(BAR_ALL);
            UpdateTarget();
            UpdateNodeIcons();
            UpdateActiveBar();
            UpdateClock();
            // Adds frame time toward the repeat delay of each cursor.
            LastSoftwareMove += gameTime.ElapsedGameTime.Milliseconds;
            LastOtherMove += gameTime.ElapsedGameTime.Milliseconds;

            InputManager Input = ScreenManager.inputManager;
            if (Input.GPPressed(Microsoft.Xna.Framework.Input.Buttons.Start))
                OnOptions();

            // Shoulder buttons move the target through CurrentICEList. FindIndex gives -1 when
            // nothing is targeted. Right adds one modulo the count, so with 3 ICE index 2 goes to
            // 0, and -1 goes to 0. Left subtracts one, and -1 or -2 both wrap to the last ICE.
            // When a target exists it is set again every frame even without a press.
            if (GameGlobals.Character.CurrentICEList.Count > 0)
            {
                int Target = GameGlobals.Character.CurrentICEList.FindIndex((ClassICE I) => I == GameGlobals.Character.TargettedICE);
                if (Input.GPPressed(Microsoft.Xna.Framework.Input.Buttons.RightShoulder))
                {
                    Target++;
                    Target %= GameGlobals.Character.CurrentICEList.Count;
                }
                else if (Input.GPPressed(Microsoft.Xna.Framework.Input.Buttons.LeftShoulder))
                {
                    Target--;
                    if ((Target == -2) || (Target == -1))
                        Target = GameGlobals.Character.CurrentICEList.Count - 1;
                }
                if (Target != -1)
                {
                    GameGlobals.Character.TargettedICE = GameGlobals.Character.CurrentICEList[Target];
                    GameGlobals.TargetLoc = GameGlobals.Character.TargettedICE.NodeLoc;
                    UpdateTarget();
                }
            }

            // AdjNode is indexed 0 north, 1 east, 2 south, 3 west, the same numbers the OnMove*
            // handlers pass to DoMove. Only one direction is taken per frame, and each handler
            // checks that its button is enabled.
            if (Input.GPPressed(Microsoft.Xna.Framework.Input.Buttons.DPadLeft) && (GameGlobals.Character.CurrentNode.AdjNode[3] != null))
                OnMoveW();
            else if (Input.GPPressed(Microsoft.Xna.Framework.Input.Buttons.DPadUp) && (GameGlobals.Character.CurrentNode.AdjNode[0] != null))
                OnMoveN();
            else if (Input.GPPressed(Microsoft.Xna.Framework.Input.Buttons.DPadRight) && (GameGlobals.Character.CurrentNode.AdjNode[1] != null))
                OnMoveE();
            else if (Input.GPPressed(Microsoft.Xna.Framework.Input.Buttons.DPadDown) && (GameGlobals.Character.CurrentNode.AdjNode[2] != null))
                OnMoveS();

            // Left stick Y moves through the software list, with a 0.2 dead zone: down selects
            // Next and up selects Prev. Both axes share LastSoftwareMove, so a vertical move
            // resets the delay and blocks a horizontal move in the same frame.
            GamePadThumbSticks Thumbs = Input.GPThumbs();
            if ((Thumbs.Left.Y < -0.2) && (LastSoftwareMove > SOFTWARE_MOVE_THRESHOLD))
            {
                SoftwareView.Next();
                LastSoftwareMove = 0;
            }
            else if ((Thumbs.Left.Y > 0.2) && (LastSoftwareMove > SOFTWARE_MOVE_THRESHOLD))
            {
                SoftwareView.Prev();
                LastSoftwareMove = 0;
            }

            // Left stick X steps ProgramButtonIndex through 0 to 3 with wraparound, for example 0
            // going left becomes 3. It then shows the tooltip for the button now under the cursor.
            if ((Thumbs.Left.X < -0.2) && (LastSoftwareMove > SOFTWARE_MOVE_THRESHOLD))
            {
                ProgramButtonIndex--;
                if (ProgramButtonIndex < 0)
                    ProgramButtonIndex += 4;
                LastSoftwareMove = 0;
                ShowButtonText(ProgramButtonCoords[ProgramButtonIndex]);
            }
            else if ((Thumbs.Left.X > 0.2) && (LastSoftwareMove > SOFTWARE_MOVE_THRESHOLD))
            {
                ProgramButtonIndex++;
                ProgramButtonIndex %= 4;
                LastSoftwareMove = 0;
                ShowButtonText(ProgramButtonCoords[ProgramButtonIndex]);
            }

            // Right stick moves the grid cursor by one cell: X wraps over 3 columns and Y wraps
            // over 6 rows. Pushing up lowers the row index. The else-if chain allows only one axis
            // per move.
            if ((Thumbs.Right.X < -0.2) && (LastOtherMove > SOFTWARE_MOVE_THRESHOLD))
            {
                OtherButtonIndexX--;
                if (OtherButtonIndexX < 0)
                    OtherButtonIndexX += 3;
                LastOtherMove = 0;
                ShowButtonText(OtherButtonCoords[OtherButtonIndexX, OtherButtonIndexY]);
            }
            else if ((Thumbs.Right.X > 0.2) && (LastOtherMove > SOFTWARE_MOVE_THRESHOLD))
            {
                OtherButtonIndexX++;
                OtherButtonIndexX %= 3;
                LastOtherMove = 0;
                ShowButtonText(OtherButtonCoords[OtherButtonIndexX, OtherButtonIndexY]);
            }
            else if ((Thumbs.Right.Y > 0.2) && (LastOtherMove > SOFTWARE_MOVE_THRESHOLD))
            {
                OtherButtonIndexY--;
                if (OtherButtonIndexY < 0)
                    OtherButtonIndexY += 6;
                LastOtherMove = 0;
                ShowButtonText(OtherButtonCoords[OtherButtonIndexX, OtherButtonIndexY]);
            }
            else if ((Thumbs.Right.Y < -0.2) && (LastOtherMove > SOFTWARE_MOVE_THRESHOLD))
            {
                OtherButtonIndexY++;
                OtherButtonIndexY %= 6;
                LastOtherMove = 0;
                ShowButtonText(OtherButtonCoords[OtherButtonIndexX, OtherButtonIndexY]);
            }

            // X fires the program-row button under its cursor, the first match in Buttons, but
            // only if that button is enabled.
            if (Input.GPPressed(Microsoft.Xna.Framework.Input.Buttons.X))
            {
                ClassButton ProgramButton = FindButton(ProgramButtonCoords[ProgramButtonIndex]);
                if ((ProgramButton != null) && ProgramButton.IsEnabled)
                    ProgramButton.DoAction();
            }
            // A fires the button under the grid cursor. The loop keeps the last button in array
            // order whose area contains the point, and the action runs only if that button is
            // enabled.
            if (Input.GPPressed(Microsoft.Xna.Framework.Input.Buttons.A))
            {
                ClassButton OtherButton = null;
                foreach (ClassButton B in Buttons)
                    if (B.PointOnButton(OtherButtonCoords[OtherButtonIndexX, OtherButtonIndexY]))
                        OtherButton = B;
                if ((OtherButton != null) && OtherButton.IsEnabled)
                    OtherButton.DoAction();
            }
            // Runs again so the button states shown this frame already reflect whatever the
            // actions above changed.
            UpdateControls();
            base.Update(gameTime);
        }
        //-------------------------------------
        void ShowButtonText(Point P)
        {
            // Takes the first button whose area contains P. A tooltip appears only for an enabled
            // button; otherwise any current tooltip is cleared.
            int Index = -1;
            for (int i = 0; i < Buttons.Length; i++)
            {
                if (Buttons[i].PointOnButton(P))
                {
                    Index = i;
                    break;
                }
            }
            if ((Index != -1) && Buttons[Index].IsEnabled)
            {
                ButtonTextTime = TooltipTime;
                ButtonText = GetText(Index);
                // Centres the text on the button: 16 pixels in from its left edge, minus half the
                // text width, and 10 pixels down.
                ButtonTextPos = new Vector2(P.X, P.Y) + new Vector2(16, 10) - new Vector2((int)(GameGlobals.fnt.MeasureString(ButtonText).X / 2), 0);
            }
            else
                ButtonTextTime = 0;
        }
        //-------------------------------------
        private void OnHotkey(int Program)
        {
            // Program is a slot number in Hotkeys, supplied by the hotkey screen. An empty slot
            // does nothing and uses no turn.
            ClassProgram Prog = GameGlobals.Character.Hotkeys[Program];

            if (Prog == null)
                return;

            DoRunProgram(Prog);
        }

        //-------------------------------------
        ClassButton FindButton(Point P)
        {
            // Returns the first button in index order whose area contains P, or null.
            foreach (ClassButton B in Buttons)
                if (B.PointOnButton(P))
                    return B;
            return null;
        }
        //-------------------------------------
        public void DoMove(int nDir)
        {
            // nDir uses the AdjNode numbering: 0 north, 1 east, 2 south, 3 west. Without a
            // neighbour nothing happens and no turn passes.
            if (GameGlobals.Character.CurrentNode.AdjNode[nDir] == null)
                return;
            // The first unbypassed Type 0 ICE whose SubType equals the direction guards that exit.
            // An active hide program gets one roll against it: success breaks out and the move
            // goes on, while failure or no hide program ends the turn without moving.
            foreach (ClassICE I in GameGlobals.Character.CurrentICEList)
            {
                if ((I.Type == 0) && (I.SubType == nDir) && (!I.Bypassed))
                {
                    if (GameGlobals.Character.ActiveHide != null)
                    {
                        if (DoRunProgramVsIce(GameGlobals.Character.ActiveHide, I))
                        {
                            Txt.AppendFormat("{0} was successfully bypassed by the {1} program.", I.Name, GameGlobals.Character.ActiveHide.Name);
                            MessageView.AddMessage(Txt.ToString(), Color.Black);
                            Txt.Length = 0;
                            break;
                        }
                        else
                        {
                            Txt.AppendFormat("{0} was not fooled by {1} program.", I.Name, GameGlobals.Character.ActiveHide.Name);
                            MessageView.AddMessage(Txt, Color.Red);
                            I.WasAccessed = true;
                        }
                    }
                    else
                    {
                        Txt.AppendFormat("{0} blocks your passage.", I.Name);
                        MessageView.AddMessage(Txt.ToString(), Color.Black);
                        Txt.Length = 0;
                    }
                    DoEndPlayerTurn();
                    return;
                }
            }
            // Leaving the node cancels a file transfer, a scan and a client program, all of which
            // are tied to the node. A program transfer is kept.
            if (GameGlobals.Character.TransferFile != null)
            {
                GameGlobals.Character.TransferFile = null;
                MessageView.AddMessage("File transfer cancelled.", Color.Black);
                UpdateBar(BAR_TRANSFER);
            }
            if (GameGlobals.Character.ActiveScan != null)
            {
                GameGlobals.Character.ActiveScan = null;
                UpdateNodeIcons();
            }
            if (GameGlobals.Character.ClientProgramStatus != 0)
            {
                GameGlobals.Character.ClientProgramStatus = 0;
                MessageView.AddMessage("Client program execution cancelled.", Color.Black);
                UpdateNodeIcons();
            }
            // Before leaving, ICE in State 3 that is not bypassed moves to State 4, and State 17
            // falls back to State 1, which clears the 16 bit that MarkIceAsHostile sets.
            foreach (ClassICE I in GameGlobals.Character.CurrentICEList)
            {
                if (I.State == 3)
                {
                    if (!I.Bypassed)
                    {
                        I.State = 4;
                    }
                }
                else if (I.State == 17)
                {
                    I.State = 1;
                }
            }
            ClassGameSound.PlayGameSound(ClassGameSound.SOUND_MOVE);
            // OppDir gives the side of the new node that the player enters from, which
            // ChooseLocation uses to place the player.
            DoEnterNode(GameGlobals.Character.CurrentNode.AdjNode[nDir], ClassNode.OppDir(nDir));
            DoEndPlayerTurn();
        }
        //-------------------------------------
        public void UpdateControls()
        {
            // Every button is first disabled and hidden, so only the rules below decide the final
            // state.
            foreach (ClassButton B in Buttons)
            {
                B.Enable(false);
                B.Visible = false;
            }

            // One pass over the node's ICE collects flags. Sleep is set when any ICE has State bit
            // 16 set, Response when any has queried, ICEDir[SubType] for each Type 0 ICE, Defense
            // for Type 2 and Attack for Types 4 and 5. ICEDir needs a Type 0 SubType from 0 to 3.
            bool[] ICEDir = { false, false, false, false };
            bool Sleep = false;
            bool Defense = false;
            bool Attack = false;
            bool Response = false;
            foreach (ClassICE I in GameGlobals.Character.CurrentICEList)
            {
                if ((I.State & 16) != 0) Sleep = true;
                if (I.HasQueried()) Response = true;
                if (I.Type == 0)
                {
                    ICEDir[I.SubType] = true;
                }
                else if (I.Type == 2)
                {
                    Defense = true;
                }
                else if ((I.Type == 4) || (I.Type == 5))
                {
                    Attack = true;
                }
            }

            // A direction is open when the neighbour exists and either no Type 0 ICE guards it, or
            // no ICE in the node has bit 16 set or has queried. Bypass is checked later by DoMove.
            Buttons[BUTTON_NORTH].Enable((GameGlobals.Character.CurrentNode.AdjNode[0] != null) && ((ICEDir[0] == false) || (!Sleep && !Response)));
            Buttons[BUTTON_WEST].Enable((GameGlobals.Character.CurrentNode.AdjNode[3] != null) && ((ICEDir[3] == false) || (!Sleep && !Response)));
            Buttons[BUTTON_EAST].Enable((GameGlobals.Character.CurrentNode.AdjNode[1] != null) && ((ICEDir[1] == false) || (!Sleep && !Response)));
            Buttons[BUTTON_SOUTH].Enable((GameGlobals.Character.CurrentNode.AdjNode[2] != null) && ((ICEDir[2] == false) || (!Sleep && !Response)));

            // Target actions need a targeted ICE and the matching program: the default attack, or
            // a loaded program of class 14, 16 or 17 from FindProgram.
            Buttons[BUTTON_ATTACK].Enable((GameGlobals.Character.TargettedICE != null) && (GameGlobals.Character.defAttack != null));
            Buttons[BUTTON_DECEIVE].Enable((GameGlobals.Character.TargettedICE != null) && (GameGlobals.Character.FindProgram(14, true) != null));
            Buttons[BUTTON_VIEW_ICE].Enable((GameGlobals.Character.TargettedICE != null) && (GameGlobals.Character.FindProgram(16, true) != null));
            Buttons[BUTTON_SCAN].Enable((GameGlobals.Character.TargettedICE != null) && (GameGlobals.Character.FindProgram(17, true) != null));
        
            // Run needs a selected program. Default is allowed only for classes 0, 1 and 2. Unload
            // needs a loaded rating above zero.
            if (SoftwareView.SelectedItem == null)
            {
                Buttons[BUTTON_RUN_PROGRAM].Enable(false);
                Buttons[BUTTON_SET_DEF_PROGRAM].Enable(false);
                Buttons[BUTTON_UNLOAD_PROGRAM].Enable(false);
            }
            else
            {
                ClassProgram Prog = SoftwareView.SelectedItem;
                Buttons[BUTTON_RUN_PROGRAM].Enable(true);
                Buttons[BUTTON_SET_DEF_PROGRAM].Enable((Prog.Class == 0) || (Prog.Class == 1) || (Prog.Class == 2));
                Buttons[BUTTON_UNLOAD_PROGRAM].Enable(Prog.LoadedRating != 0);
                Buttons[BUTTON_LOAD_PROGRAM].Enable(true);
            }

            // All node actions are disabled when some ICE has bit 16 set or has queried while a
            // Type 2, 4 or 5 ICE is present.
            if ((Sleep || Response) && (Defense || Attack))
            {
                Buttons[BUTTON_GET_FILE].Enable(false);
                Buttons[BUTTON_EDIT_FILE].Enable(false);
                Buttons[BUTTON_ERASE_FILE].Enable(false);
                Buttons[BUTTON_USE_IO].Enable(false);
                Buttons[BUTTON_CRASH].Enable(false);
                Buttons[BUTTON_GET_MAP].Enable(false);
                Buttons[BUTTON_BACKDOOR].Enable(false);
                Buttons[BUTTON_KILL_ALARM].Enable(false);
                Buttons[BUTTON_ENTER_PORTAL].Enable(false);
                Buttons[BUTTON_KILL_TRACE].Enable(false);
                Buttons[BUTTON_KILL_SHUTDOWN].Enable(false);
            }
            else
            {
                Buttons[BUTTON_GET_FILE].Enable(true);
                Buttons[BUTTON_EDIT_FILE].Enable(true);
                Buttons[BUTTON_ERASE_FILE].Enable(true);
                // Use IO works once per node. Crash needs no running shutdown and no Type 2 ICE.
                // Kill Alarm works on yellow, or on red with no Type 2 ICE. Enter Portal works
                // anywhere except System.PortalOut. Kill Trace needs Traced, and Kill Shutdown
                // needs a running countdown.
                Buttons[BUTTON_USE_IO].Enable(GameGlobals.Character.CurrentNode.Activated == false);
                Buttons[BUTTON_CRASH].Enable((GameGlobals.Character.System.TurnsUntilCrash == 0) && (Defense == false));
                Buttons[BUTTON_GET_MAP].Enable(true);
                Buttons[BUTTON_BACKDOOR].Enable(true);
                Buttons[BUTTON_KILL_ALARM].Enable((GameGlobals.Character.System.Alert == ClassSystem.ALERT_YELLOW) || ((GameGlobals.Character.System.Alert == ClassSystem.ALERT_RED) && (!Defense)));
                Buttons[BUTTON_ENTER_PORTAL].Enable(GameGlobals.Character.CurrentNode != GameGlobals.Character.System.PortalOut);
                Buttons[BUTTON_KILL_TRACE].Enable(GameGlobals.Character.Traced);
                Buttons[BUTTON_KILL_SHUTDOWN].Enable(GameGlobals.Character.System.TurnsUntilCrash != 0);
            }
            Buttons[BUTTON_WAIT].Enable(true);
            Buttons[BUTTON_CHAR].Enable(true);
            Buttons[BUTTON_DECK].Enable(true);
            Buttons[BUTTON_CONTRACT].Enable(true);
            Buttons[BUTTON_DISCONNECT].Enable(true);
            Buttons[BUTTON_OPTIONS].Enable(true);
            Buttons[BUTTON_LOAD_PROGRAM].Enable(true);

            // Buttons 0 through 17 are shown in every node. Indexes 18 and 19 stay hidden, and the
            // node buttons are shown by node type below.
            for (int i = 0; i <= BUTTON_UNLOAD_PROGRAM; i++)
                Buttons[i].Visible = true;
            // Same node-type rules as UpdateNodeAccessButtons. A COP node shows its buttons only
            // when its SubType is COP_SECURITY.
            switch (GameGlobals.Character.CurrentNode.NodeType)
            {
                case ClassNode.NODE_TYPES.NT_DS :
                    Buttons[BUTTON_GET_FILE].Visible = true;
                    Buttons[BUTTON_EDIT_FILE].Visible = true;
                    Buttons[BUTTON_ERASE_FILE].Visible = true;
                    break;
                case ClassNode.NODE_TYPES.NT_CPU :
                    Buttons[BUTTON_CRASH].Visible = true;
                    Buttons[BUTTON_GET_MAP].Visible = true;
                    Buttons[BUTTON_BACKDOOR].Visible = true;
                    Buttons[BUTTON_KILL_SHUTDOWN].Visible = true;
                    break;
                case ClassNode.NODE_TYPES.NT_IO :
                    Buttons[BUTTON_USE_IO].Visible = true;
                    break;
                case ClassNode.NODE_TYPES.NT_SPU :
                    Buttons[BUTTON_GET_MAP].Visible = true;
                    Buttons[BUTTON_KILL_SHUTDOWN].Visible = true;
                    break;
                case ClassNode.NODE_TYPES.NT_PORTAL_IN :
                case ClassNode.NODE_TYPES.NT_PORTAL_OUT :
                    Buttons[BUTTON_ENTER_PORTAL].Visible = true;
                    break;
                case ClassNode.NODE_TYPES.NT_COP :
                    if (GameGlobals.Character.CurrentNode.SubType == ClassNode.COP_SECURITY)
                    {
                        Buttons[BUTTON_KILL_ALARM].Visible = true;
                        Buttons[BUTTON_KILL_TRACE].Visible = true;
                    }
                    break;
            }

            NodeName.Text = GameGlobals.Character.CurrentNode.Name;

        }
        //-------------------------------------
        public bool DoRunProgramVsIce(ClassProgram Program, ClassICE Ice)
        {
            // Resolves one program against ICE by Program.Class. Most classes compare a die roll
            // with Target = 10 + 2 x system rating + the ICE's effective rating − (the character's
            // rating + the program's loaded rating), and treat a roll above 0 as success. For
            // example, system 4, ICE 5, attack 3 and loaded 4 give 10 + 8 + 5 − 7 = 16. Classes
            // without their own return give back Result, which starts true.
            int Target, AttackRoll, Damage;
            bool HalfDamage = false;
            bool Result = true;

            switch (Program.Class)
            {
                // Single-target damage. ComputeDamage turns the roll into health points, and the
                // message shows them times HEALTH_INCREMENT as a percent. Health at or below 0
                // crashes the ICE.
                case 0:
                    Target = 10 + (GameGlobals.Character.System.Rating * 2 + Ice.GetEffectiveRating(1, true)) - (GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_ATTACK) + Program.LoadedRating);
                    if ((Ice.Type == 4) && ((Ice.SubType & 1) != 0) || ((Ice.SubType & 2) != 0))
                    {
                        Target += 3;
                    }
                    AttackRoll = GameGlobals.DoDieRoll(Target);
                    if (AttackRoll > 0)
                    {
                        Damage = GameGlobals.ComputeDamage(AttackRoll);
                        ClassGameSound.PlayGameSound(Program.Sound);
                        Txt.AppendFormat("{0} program does {1}% damage to {2}.", Program.Name, Damage * GameGlobals.HEALTH_INCREMENT, Ice.Name);
                        MessageView.AddMessage(Txt.ToString(), Color.Black);
                        Txt.Length = 0;
                        Ice.Health -= Damage;
                        if (Ice.Health <= 0)
                        {
                            DoCrashIce(Ice);
                        }
                    }
                    else
                    {
                        Txt.AppendFormat("{0} program missed.", Program.Name);
                        MessageView.AddMessage(Txt.ToString(), Color.Black);
                        Txt.Length = 0;
                    }
                    // Hit or miss, the node's ICE turn hostile, and a Type 3 target is put in
                    // State 5.
                    MarkIceAsHostile();
                    if (Ice.Type == 3)
                    {
                        Ice.State = 5;
                    }
                    break;
                case 1:
                    // Damage against every ICE in the node, ignoring the Ice argument. The loop
                    // walks a copy made by ToArray, because DoCrashIce removes crashed ICE from
                    // CurrentICEList while the loop runs.
                    foreach (ClassICE I in GameGlobals.Character.CurrentICEList.ToArray())
                    {
                        HalfDamage = false;
                        Target = 10 + (GameGlobals.Character.System.Rating * 2 + I.GetEffectiveRating(1, true)) - (GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_ATTACK) + Program.LoadedRating);
                        // Type 4 with SubType bit 1 adds 6 and halves the damage. Type 4 with bit
                        // 2 but not bit 1 adds nothing. Any other ICE adds 2.
                        if (I.Type == 4)
                        {
                            if ((I.SubType & 1) != 0)
                            {
                                Target += 6;
                                HalfDamage = true;
                            }
                            else if ((I.SubType & 2) == 0)
                                Target += 2;
                        }
                        else 
                            Target += 2;
                        AttackRoll = GameGlobals.DoDieRoll(Target);
                        if (AttackRoll > 0)
                        {
                            Damage = GameGlobals.ComputeDamage(AttackRoll);
                            // Halving rounds up: (Damage + 1) / 2, so 5 becomes 3 and 4 becomes 2.
                            if (HalfDamage)
                                Damage = (Damage + 1) / 2;
                            ClassGameSound.PlayGameSound(Program.Sound);
                            Txt.AppendFormat("{0} program does {1}% damage to {2}.", Program.Name, Damage * GameGlobals.HEALTH_INCREMENT, I.Name);
                            MessageView.AddMessage(Txt.ToString(), Color.Black);
                            Txt.Length = 0;
                            I.Health -= Damage;
                            if (I.Health <= 0)
                            {
                                DoCrashIce(I);
                            }
                        }
                        else
                        {
                            Txt.AppendFormat("{0} program missed.", Program.Name);
                            MessageView.AddMessage(Txt.ToString(), Color.Black);
                            Txt.Length = 0;
                        }
                        // Each Type 3 ICE in the node goes to State 5 whether or not it was hit.
                        // MarkIceAsHostile runs once, after the loop.
                        if (I.Type == 3)
                        {
                            I.State = 5;
                        }
                    }
                    MarkIceAsHostile();
                    break;
                // Single-target damage with other modifiers. Type 4 with bit 2 adds 6 and halves
                // the damage. Type 4 with bit 1 but not bit 2 is unchanged at full damage. Any
                // other ICE subtracts 3 and halves the damage.
                case 2:
                    Target = 10 + (GameGlobals.Character.System.Rating * 2 + Ice.GetEffectiveRating(1, true)) - (GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_ATTACK) + Program.LoadedRating);
                    if (Ice.Type == 4)
                    {
                        if ((Ice.SubType & 2) != 0)
                        {
                            Target += 6;
                            HalfDamage = true;
                        }
                        else if ((Ice.SubType & 1) == 0)
                        {
                            Target -= 3;
                            HalfDamage = true;
                        }
                    }
                    else
                    {
                        Target -= 3;
                        HalfDamage = true;
                    }
                    AttackRoll = GameGlobals.DoDieRoll(Target);
                    if (AttackRoll > 0)
                    {
                        Damage = GameGlobals.ComputeDamage(AttackRoll);
                        if (HalfDamage)
                            Damage = (Damage + 1) / 2;
                        ClassGameSound.PlayGameSound(Program.Sound);
                        Txt.AppendFormat("{0} program does {1}% damage to {2}.", Program.Name, Damage * GameGlobals.HEALTH_INCREMENT, Ice.Name);
                        MessageView.AddMessage(Txt.ToString(), Color.Black);
                        Txt.Length = 0;
                        Ice.Health -= Damage;
                        if (Ice.Health <= 0)
                        {
                            DoCrashIce(Ice);
                        }
                    }
                    else
                    {
                        Txt.AppendFormat("{0} program missed.", Program.Name);
                        MessageView.AddMessage(Txt.ToString(), Color.Black);
                        Txt.Length = 0;
                    }
                    if (Ice.Type == 3)
                    {
                        Ice.State = 5;
                    }
                    MarkIceAsHostile();
                    break;
                // Slow against every ICE in the node. Nothing is removed here, so the live list is
                // walked directly.
                case 3:
                    foreach (ClassICE I in GameGlobals.Character.CurrentICEList)
                    {
                        Target = 10 + (GameGlobals.Character.System.Rating * 2 + I.GetEffectiveRating(1, true)) - (GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_ATTACK) + Program.LoadedRating);
                        AttackRoll = GameGlobals.DoDieRoll(Target);
                        if (AttackRoll > 0)
                        {
                            // The duration is the roll times 4, shown in the message. One more
                            // than that is stored, and only if it is higher than the current
                            // level, so a weaker result never shortens a slow. A roll of 2 shows 8
                            // turns and stores 9.
                            AttackRoll = AttackRoll * 4;
                            ClassGameSound.PlayGameSound(Program.Sound);
                            Txt.AppendFormat("{0} program succeeds. {1} is slowed for {2} turns.", Program.Name, I.Name, AttackRoll);
                            MessageView.AddMessage(Txt.ToString(), Color.Black);
                            Txt.Length = 0;
                            AttackRoll++;
                            if (AttackRoll > I.SlowLevel)
                                I.SlowLevel = AttackRoll;
                        }
                        else
                        {
                            Txt.AppendFormat("{0} is unaffected by {1}.", I.Name, Program.Name);
                            MessageView.AddMessage(Txt.ToString(), Color.Black);
                            Txt.Length = 0;
                        }
                        if (I.Type == 3)
                        {
                            I.State = 5;
                        }
                    }
                    MarkIceAsHostile();
                    break;
                // Infect. The duration is stored in VirusLevel the same way as the slow duration.
                case 4:
                    Target = 10 + (GameGlobals.Character.System.Rating * 2 + Ice.GetEffectiveRating(1, true)) - (GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_ATTACK) + Program.LoadedRating);
                    AttackRoll = GameGlobals.DoDieRoll(Target);
                    if (AttackRoll > 0)
                    {
                        AttackRoll = AttackRoll * 4;
                        ClassGameSound.PlayGameSound(Program.Sound);
                        Txt.AppendFormat("{0} program succeeds. {1} is infected for {2} turns.", Program.Name, Ice.Name, AttackRoll);
                        MessageView.AddMessage(Txt.ToString(), Color.Black);
                        Txt.Length = 0;
                        AttackRoll++;
                        if (AttackRoll > Ice.VirusLevel)
                            Ice.VirusLevel = AttackRoll;
                    }
                    else
                    {
                        Txt.AppendFormat("{0} program failed.", Program.Name);
                        MessageView.AddMessage(Txt.ToString(), Color.Black);
                        Txt.Length = 0;
                    }
                    // Only an ICE that already has State bit 16 set gets a second, stealth-based
                    // roll. If that roll fails, the attack is noticed and the ICE turn hostile.
                    // When the bit is clear, nothing here changes hostility.
                    if ((Ice.State & 16) != 0)
                    {
                        Target = 10 + (GameGlobals.Character.System.Rating * 2 + Ice.GetEffectiveRating(2, true)) - (GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_STEALTH) + Program.LoadedRating);
                        AttackRoll = GameGlobals.DoDieRoll(Target);
                        if (AttackRoll > 0)
                        {
                            MessageView.AddMessage("The virus attack goes unnoticed.", Color.Black);
                        }
                        else
                        {
                            MessageView.AddMessage("The virus attack is noticed!.", Color.Black);
                            if (Ice.Type == 3)
                            {
                                Ice.State = 5;
                            }
                            MarkIceAsHostile();
                        }
                    }
                    break;
                // Confuse. The duration is stored in ConfusionLevel the same way as the slow
                // duration.
                case 6:
                    Target = 10 + (GameGlobals.Character.System.Rating * 2 + Ice.GetEffectiveRating(1, true)) - (GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_ATTACK) + Program.LoadedRating);
                    AttackRoll = GameGlobals.DoDieRoll(Target);
                    if (AttackRoll > 0)
                    {
                        AttackRoll = AttackRoll * 4;
                        ClassGameSound.PlayGameSound(Program.Sound);
                        Txt.AppendFormat("{0} program succeeds. {1} is confused for {2} turns.", Program.Name, Ice.Name, AttackRoll);
                        MessageView.AddMessage(Txt.ToString(), Color.Black);
                        Txt.Length = 0;
                        AttackRoll++;
                        if (AttackRoll > Ice.ConfusionLevel)
                            Ice.ConfusionLevel = AttackRoll;
                    }
                    else
                    {
                        Txt.AppendFormat("{0} program failed.", Program.Name);
                        MessageView.AddMessage(Txt.ToString(), Color.Black);
                        Txt.Length = 0;
                    }
                    // A Type 3 target goes to State 5 when other ICE are present or the roll
                    // failed. After a success AttackRoll is at least 5, so this test reads as
                    // "roll failed" only.
                    if ((GameGlobals.Character.CurrentICEList.Count > 1) || (AttackRoll < 1))
                    {
                        if (Ice.Type == 3)
                        {
                            Ice.State = 5;
                        }
                    }
                    MarkIceAsHostile();
                    break;
                // Weaken. The duration is stored in WeakenLevel the same way as the slow duration.
                case 7:
                    Target = 10 + (GameGlobals.Character.System.Rating * 2 + Ice.GetEffectiveRating(1, true)) - (GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_ATTACK) + Program.LoadedRating);
                    AttackRoll = GameGlobals.DoDieRoll(Target);
                    if (AttackRoll > 0)
                    {
                        AttackRoll = AttackRoll * 4;
                        ClassGameSound.PlayGameSound(Program.Sound);
                        Txt.AppendFormat("{0} program succeeds. {1} is weakened for {2} turns.", Program.Name, Ice.Name, AttackRoll);
                        MessageView.AddMessage(Txt.ToString(), Color.Black);
                        Txt.Length = 0;
                        AttackRoll++;
                        if (AttackRoll > Ice.WeakenLevel)
                            Ice.WeakenLevel = AttackRoll;
                    }
                    else
                    {
                        Txt.AppendFormat("{0} program failed.", Program.Name);
                        MessageView.AddMessage(Txt.ToString(), Color.Black);
                        Txt.Length = 0;
                    }
                    if (Ice.Type == 3)
                    {
                        Ice.State = 5;
                    }
                    MarkIceAsHostile();
                    break;
                // Hide check used by DoMove and AttemptNodeAccess. It is a stealth roll against
                // the ICE's rating 2 that is 4 harder while decoys exist. It prints nothing,
                // because the callers report the outcome.
                case 13:
                    Target = 10 + (GameGlobals.Character.System.Rating * 2 + Ice.GetEffectiveRating(2, true)) - (GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_STEALTH) + Program.LoadedRating);
                    if (GameGlobals.Character.DecoyCount > 0)
                        Target += 4;
                    AttackRoll = GameGlobals.DoDieRoll(Target);
                    if (AttackRoll > 0)
                    {
                        ClassGameSound.PlayGameSound(Program.Sound);
                        Result = true;
                    }
                    else
                    {
                        Result = false;
                    }
                    break;
                // Deceive. It cannot work on ICE whose bit 16 is already set: it reports this and
                // returns false without a roll.
                case 14:
                    if ((Ice.State & 16) != 0)
                    {
                        Txt.AppendFormat("{0} already knows you are hostile. Program  {1} has no effect.", Ice.Name, Program.Name);
                        MessageView.AddMessage(Txt.ToString(), Color.Blue);
                        Txt.Length = 0;
                        return false;
                    }
                    Target = 10 + (GameGlobals.Character.System.Rating * 2 + Ice.GetEffectiveRating(2, true)) - (GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_STEALTH) + Program.LoadedRating);
                    // Having the passcode makes the roll 4 easier.
                    if (GameGlobals.Character.System.PasscodeAccessed)
                        Target -= 4;
                    AttackRoll = GameGlobals.DoDieRoll(Target);
                    if (AttackRoll > 0)
                    {
                        ClassGameSound.PlayGameSound(Program.Sound);
                        Txt.AppendFormat("{0} program succeeds. {1} is deceived.", Program.Name, Ice.Name);
                        MessageView.AddMessage(Txt.ToString(), Color.Black);
                        Txt.Length = 0;
                        // Success bypasses the target and every ICE in the node whose Rating is at
                        // or below the target's, and records the highest rating deceived.
                        // DoEnterNode resets that record.
                        Ice.Bypassed = true;
                        if (Ice.Rating > GameGlobals.Character.HighestDeceivedICE)
                            GameGlobals.Character.HighestDeceivedICE = Ice.Rating;
                        foreach (ClassICE I in GameGlobals.Character.CurrentICEList)
                            if (I.Rating <= Ice.Rating)
                                I.Bypassed = true;
                        return true;
                    }
                    else
                    {
                        Txt.AppendFormat("{0} program failed. {1} was not deceived.", Program.Name, Ice.Name);
                        MessageView.AddMessage(Txt.ToString(), Color.Black);
                        Txt.Length = 0;
                        // On failure, ICE that has queried goes to State 8. Any other raises a
                        // yellow alert through DoSetAlert, and if the system is on red afterwards
                        // a Type 3 target goes to State 5.
                        if (Ice.HasQueried())
                        {
                            Ice.State = 8;
                        }
                        else
                        {
                            DoSetAlert(Ice, ClassSystem.ALERT_YELLOW);
                            if ((GameGlobals.Character.System.Alert == ClassSystem.ALERT_RED) && (Ice.Type == 3))
                            {
                                Ice.State = 5;
                            }
                        }
                    }
                    break;
                // Relocate, run against the trace ICE. Success cancels the trace through
                // DoClearTrace.
                case 15:
                    Target = 10 + (GameGlobals.Character.System.Rating * 2 + Ice.GetEffectiveRating(1, true)) - (GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_STEALTH) + Program.LoadedRating);
                    AttackRoll = GameGlobals.DoDieRoll(Target);
                    if (AttackRoll > 0)
                    {
                        ClassGameSound.PlayGameSound(Program.Sound);
                        Txt.AppendFormat("{0} program succeeds.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                        DoClearTrace();
                        return true;
                    }
                    else
                    {
                        Txt.AppendFormat("{0} program failed.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                    }
                    break;
                // Analyze, with base 8 and analysis rating. Already-analyzed ICE needs a roll of
                // at least 2, while a new one needs 1. The message shows the roll times 20 as a
                // percent.
                case 16:
                    Target = 8 + (GameGlobals.Character.System.Rating * 2 + Ice.GetEffectiveRating(0, true)) - (GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_ANALYSIS) + Program.LoadedRating);
                    AttackRoll = GameGlobals.DoDieRoll(Target);
                    if (AttackRoll > (Ice.Analyzed ? 1 : 0))
                    {
                        ClassGameSound.PlayGameSound(Program.Sound);
                        Txt.AppendFormat("{0} analyzed ({1}%)", Ice.Name, AttackRoll * 20);
                        MessageView.AddMessage(Txt, Color.Black);
                        Ice.Analyzed = AttackRoll > 0;
                        return true;
                    }
                    else 
                    {
                        Txt.AppendFormat("{0} program failed.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                        return false;
                    }
                // Decrypt works only on Type 3 ICE. Success crashes the ICE, and DoCrashIce
                // detaches it from its file.
                case 19:
                    if (Ice.Type != 3)
                    {
                        Txt.AppendFormat("{0} program only works against tapeworms.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                        return false;
                    }
                    Target = 10 + (GameGlobals.Character.System.Rating * 2 + Ice.GetEffectiveRating(0, true)) - (GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_ANALYSIS) + Program.LoadedRating);
                    // The passcode makes the roll 2 easier.
                    if (GameGlobals.Character.System.PasscodeAccessed)
                        Target -= 2;
                    AttackRoll = GameGlobals.DoDieRoll(Target);
                    if (AttackRoll > 0)
                    {
                        ClassGameSound.PlayGameSound(Program.Sound);
                        Txt.AppendFormat("{0} program succeeds. {1} decrypted.", Program.Name, Ice.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                        DoCrashIce(Ice);
                        return true;
                    }
                    else
                    {
                        Txt.AppendFormat("{0} program failed.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                    }
                    // After a failed decrypt, a separate stealth roll with base 8 decides whether
                    // the ICE notices. If it does, the node turns hostile and the ICE goes to
                    // State 5. Either way the method returns false.
                    Target = 8 + (GameGlobals.Character.System.Rating * 2 + Ice.GetEffectiveRating(2, true)) - (GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_STEALTH) + Program.LoadedRating);
                    AttackRoll = GameGlobals.DoDieRoll(Target);
                    if (AttackRoll <= 0)
                    {
                        Txt.AppendFormat("{0} noticed the decrypt attempt!.", Ice.Name);
                        MessageView.AddMessage(Txt, Color.Red);
                        MarkIceAsHostile();
                        Ice.State = 5;
                    }
                    return false;
            }
            return Result;
        }
        //-------------------------------------
        public void DoSetAlert(ClassICE Ice, int AlertLevel)
        {
            StringBuilder Txt = new StringBuilder();

            // A silenced node stops the ICE from raising any alert. If the ICE shares the player's
            // node it only turns the local ICE hostile.
            if (Ice != null && Ice.CurrentNode.ActiveSilenceLevel > 0)
            {
                if (Ice.CurrentNode == GameGlobals.Character.CurrentNode)
                    MarkIceAsHostile();
                return;
            }

            // On red alert there is no level left to raise. Response ICE is routed to the player's
            // node, and local ICE turn hostile, when the call has no ICE or the ICE is beside the
            // player.
            if (GameGlobals.Character.System.Alert == ClassSystem.ALERT_RED)
            {
                if ((Ice == null) || (Ice.CurrentNode == GameGlobals.Character.CurrentNode))
                {
                    GameGlobals.Character.System.RouteResponseIC(GameGlobals.Character.CurrentNode);
                    MarkIceAsHostile();
                }
                return;
            }
            else if ((GameGlobals.Character.System.Alert == ClassSystem.ALERT_GREEN) && (AlertLevel == ClassSystem.ALERT_YELLOW))
            {
                // Green with a yellow request goes to yellow. Any other case, including a yellow
                // request while already on yellow, goes to red below.
                ClassGameSound.PlayGameSound(ClassGameSound.SOUND_YELLOWALERT);
                GameGlobals.Character.System.Alert = ClassSystem.ALERT_YELLOW;
                if (Ice != null)
                {
                    Txt.AppendFormat("{0} in node {1} signals a yellow alert.", Ice.Name, Ice.CurrentNode.Name);
                    MessageView.AddMessage(Txt, Color.Orange);
                }
            }
            else
            {
                // Red sets CRF_ALARMS_SET in the run flags, returns every State 5 ICE in the
                // system to State 1, and routes response ICE to the reporting ICE's node, or to
                // the player's node when no ICE is given.
                ClassGameSound.PlayGameSound(ClassGameSound.SOUND_REDALERT);
                GameGlobals.Character.System.Alert = ClassSystem.ALERT_RED;
                GameGlobals.Character.RunFlags |= ClassCharacter.CRF_ALARMS_SET;
                if (Ice != null)
                {
                    Txt.AppendFormat("{0} in node {1} signals a red alert!", Ice.Name, Ice.CurrentNode.Name);
                    MessageView.AddMessage(Txt, Color.Red);
                }
                foreach (ClassICE i in GameGlobals.Character.System.IceList)
                {
                    if (i.State == 5)
                    {
                        i.State = 1;
                    }
                }
                if (Ice != null)
                {
                    GameGlobals.Character.System.RouteResponseIC(Ice.CurrentNode);
                }
                else
                {
                    GameGlobals.Character.System.RouteResponseIC(GameGlobals.Character.CurrentNode);
                }
                if ((Ice == null) || (Ice.CurrentNode == GameGlobals.Character.CurrentNode))
                {
                    MarkIceAsHostile();
                }
            }
        }

        //-------------------------------------
        public void DoClearTrace()
        {
            // The trace bar drops to zero because TraceICE is now null.
            MessageView.AddMessage("Trace has been cancelled.", Color.Blue);
            GameGlobals.Character.TraceICE = null;
            UpdateBar(BAR_TRACE);
        }
        //-------------------------------------
        public void DoCrashIce(ClassICE Ice)
        {
            // Local buffer, so the shared Txt field is not touched while a caller may still be
            // building a line in it.
            StringBuilder Txt = new StringBuilder();

            // The crash is announced only when the ICE is in the player's node. Type 3 ICE crashes
            // without the crash sound.
            if (Ice.CurrentNode == GameGlobals.Character.CurrentNode)
            {
                if (Ice.Type != 3)
                    ClassGameSound.PlayGameSound(ClassGameSound.SOUND_ICECRASH);
                Txt.AppendFormat("{0} has crashed!", Ice.Name);
                MessageView.AddMessage(Txt, Color.DarkBlue);
            }
            // Clearing the target before the ICE leaves the lists keeps the target display and
            // buttons from pointing at a removed ICE.
            if (Ice == GameGlobals.Character.TargettedICE)
            {
                GameGlobals.Character.TargettedICE = null;
                UpdateTarget();
                UpdateControls();
            }
            if (Ice == GameGlobals.Character.TraceICE)
            {
                DoClearTrace();
            }
            if (Ice.CurrentNode == GameGlobals.Character.CurrentNode)
            {
                GameGlobals.Character.CurrentICEList.Remove(Ice);
            }
            // Type 3 ICE is gone for good and its file loses its guard. Every other type goes to
            // DeadIceList, which DoEndPlayerTurn revives later at the area's ICE IO node.
            GameGlobals.Character.System.IceList.Remove(Ice);
            if (Ice.Type == 3)
            {
                Ice.File.Tapeworm = null;
            }
            else
            {
                GameGlobals.Character.System.DeadIceList.Add(Ice);
            }
        }
        //-------------------------------------
        public void DoRunProgram(ClassProgram Program)
        {
            StringBuilder Txt = new StringBuilder();

            int Target, Roll, Loc;
            List<ClassNode> NodeList;
            // Dispatches by Program.Class. The early returns for a missing target or trace use no
            // turn. Every other path, including "already active" and "not damaged", ends in
            // DoEndPlayerTurn.
            switch (Program.Class)
            {
                case 0:
                case 2:
                case 4:
                case 6:
                case 7:
                case 14:
                case 19:
                    if (GameGlobals.Character.TargettedICE == null)
                    {
                        Txt.AppendFormat("{0} cannot run without a target selected.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                        return;
                    }
                    DoRunProgramVsIce(Program, GameGlobals.Character.TargettedICE);
                    break;
                // These classes act on every ICE in the node, so they run even without a target.
                case 1:
                case 3:
                    DoRunProgramVsIce(Program, GameGlobals.Character.TargettedICE);
                    break;
                case 15:
                    if (GameGlobals.Character.TraceICE == null)
                    {
                        Txt.AppendFormat("{0} cannot run without an active trace.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                        return;
                    }
                    DoRunProgramVsIce(Program, GameGlobals.Character.TraceICE);
                    break;
                case 16 :
                    if (GameGlobals.Character.TargettedICE == null)
                    {
                        Txt.AppendFormat("{0} cannot run without a target selected.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                        return;
                    }
                    // A successful analysis opens the ICE details box at once.
                    if (DoRunProgramVsIce(Program, GameGlobals.Character.TargettedICE))
                        OnViewIce();
                    break;
                case 8 :
                    if (Program == GameGlobals.Character.ActiveShield)
                    {
                        Txt.AppendFormat("{0} is already active.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                    }
                    else
                    {
                        ClassGameSound.PlayGameSound(Program.Sound);
                        GameGlobals.Character.ActiveShield = Program;
                        Txt.AppendFormat("{0} activated.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Blue);
                        UpdateBar(BAR_SHIELD);
                        UpdateActiveBar();
                    }
                    break;
                // Silence, based on system rating times 3. Unlike most rolls, 0 counts as success
                // here. The level is 2 + 2 x roll, so a roll of 0 gives 2 and a roll of 3 gives 8.
                // DoEndPlayerTurn lowers it by one each turn, starting with the turn this call
                // ends.
                case 5 :
                    Target = 10 + (GameGlobals.Character.System.Rating * 3) - (GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_STEALTH) + Program.LoadedRating);
                    Roll = GameGlobals.DoDieRoll(Target);
                    if (Roll >= 0)
                    {
                        ClassGameSound.PlayGameSound(Program.Sound);
                        Txt.AppendFormat("{0} program succeeds. Node is silenced.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Blue);
                        GameGlobals.Character.CurrentNode.ActiveSilenceLevel = 2 + 2 * Roll;
                        UpdateNodeIcons();
                    }
                    else
                    {
                        Txt.AppendFormat("{0} program failed.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Red);
                    }
                    break;
                // Smoke works like silence, but sets ActiveSmokeLevel instead.
                case 9 :
                    Target = 10 + (GameGlobals.Character.System.Rating * 3) - (GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_STEALTH) + Program.LoadedRating);
                    Roll = GameGlobals.DoDieRoll(Target);
                    if (Roll >= 0)
                    {
                        ClassGameSound.PlayGameSound(Program.Sound);
                        Txt.AppendFormat("{0} program succeeds. Node is smoked.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Blue);
                        GameGlobals.Character.CurrentNode.ActiveSmokeLevel = 2 + 2 * Roll;
                        UpdateNodeIcons();
                    }
                    else
                    {
                        Txt.AppendFormat("{0} program failed.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Red);
                    }
                    break;
                // Decoys, with base 8. The roll is capped at MAX_DECOYS and decoys are added until
                // DecoyCount reaches it. Existing decoys are kept, so when the count is already
                // that high none are added even though the message names the roll.
                case 10 :
                    Target = 8 + (GameGlobals.Character.System.Rating * 3) - (GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_STEALTH) + Program.LoadedRating);
                    Roll = GameGlobals.DoDieRoll(Target);
                    if (Roll > 0)
                    {
                        if (Roll > ClassCharacter.MAX_DECOYS)
                            Roll = ClassCharacter.MAX_DECOYS;
                        ClassGameSound.PlayGameSound(Program.Sound);
                        Txt.AppendFormat("{0} program succeeds. {1} duplicates created.", Program.Name, Roll);
                        MessageView.AddMessage(Txt, Color.Black);
                        while (GameGlobals.Character.DecoyCount < Roll)
                        {
                            GameGlobals.Character.CurrentNode.ChooseLocation(ref GameGlobals.Character.DecoyLocation[GameGlobals.Character.DecoyCount], -1);
                            GameGlobals.Character.DecoyCount++;
                        }
                    }
                    else
                    {
                        Txt.AppendFormat("{0} program failed.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Blue);
                    }
                    break;
                // Medic does nothing at full deck health, but the turn still ends.
                case 11 :
                    if (GameGlobals.Character.HealthDeck == GameGlobals.MAX_HEALTH)
                    {
                        Txt.AppendFormat("{0} failed because you are not damaged.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                        break;
                    }
                    Target = 8 + (GameGlobals.Character.System.Rating * 3) - (Program.LoadedRating + GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_DEFENSE));
                    Roll = GameGlobals.DoDieRoll(Target);
                    if (Roll > 0)
                    {
                        ClassGameSound.PlayGameSound(Program.Sound);
                        // Restores the roll times 4 (Roll << 2), capped at MAX_HEALTH. A roll of 2
                        // gives 8 points.
                        GameGlobals.Character.HealthDeck += Roll << 2;
                        if (GameGlobals.Character.HealthDeck > GameGlobals.MAX_HEALTH)
                            GameGlobals.Character.HealthDeck = GameGlobals.MAX_HEALTH;
                        Txt.AppendFormat("{0} restored your deck to {1}% health.", Program.Name, 100 / GameGlobals.MAX_HEALTH * GameGlobals.Character.HealthDeck);
                        MessageView.AddMessage(Txt, Color.Black);
                        // Each successful use costs one loaded rating point, and a roll of -1
                        // drains the program at once. At zero the program is removed through
                        // DoRemoveProgram.
                        Program.LoadedRating--;
                    }
                    else if (Roll == -1)
                    {
                        Program.LoadedRating = 0;
                    }
                    else
                    {
                        Txt.AppendFormat("{0} failed.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                    }
                    if (Program.LoadedRating == 0)
                    {
                        Txt.AppendFormat("{0} has crashed.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                        DoRemoveProgram(Program);
                    }
                    UpdateBar(BAR_DECK);
                    break;
                // Armor, hide, reflect and boost programs only fill their active slot. Running the
                // program already in the slot just reports it.
                case 12 :
                    if (Program == GameGlobals.Character.ActiveArmor)
                    {
                        Txt.AppendFormat("{0} already active.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                    }
                    else
                    {
                        GameGlobals.Character.ActiveArmor = Program;
                        ClassGameSound.PlayGameSound(Program.Sound);
                        Txt.AppendFormat("{0} activated.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Blue);
                        UpdateActiveBar();
                    }
                    break;
                case 13 :
                    if (Program == GameGlobals.Character.ActiveHide)
                    {
                        Txt.AppendFormat("{0} already active.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                    }
                    else
                    {
                        GameGlobals.Character.ActiveHide = Program;
                        ClassGameSound.PlayGameSound(Program.Sound);
                        Txt.AppendFormat("{0} activated.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Blue);
                        UpdateActiveBar();
                    }
                    break;
                case 20:
                    if (Program == GameGlobals.Character.ActiveReflect)
                    {
                        Txt.AppendFormat("{0} already active.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                    }
                    else
                    {
                        GameGlobals.Character.ActiveReflect = Program;
                        ClassGameSound.PlayGameSound(Program.Sound);
                        Txt.AppendFormat("{0} activated.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Blue);
                        UpdateActiveBar();
                    }
                    break;
                case 21 :
                case 22 :
                case 23 :
                case 24 :
                    if (Program == GameGlobals.Character.ActiveBoost)
                    {
                        Txt.AppendFormat("{0} already active.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                    }
                    else
                    {
                        GameGlobals.Character.ActiveBoost = Program;
                        ClassGameSound.PlayGameSound(Program.Sound);
                        Txt.AppendFormat("{0} activated.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Blue);
                        UpdateActiveBar();
                    }
                    break;
                // Scan in a data store starts with the first file IsValidForScanEval accepts for
                // class 17. The work then moves forward in DoEndPlayerTurn with CurrentScanMP
                // starting at 0. With no such file the scan is cleared.
                case 17 :
                    if (GameGlobals.Character.CurrentNode.NodeType == ClassNode.NODE_TYPES.NT_DS)
                    {
                        Loc = -1;
                        GameGlobals.Character.ScanFile = (++Loc < GameGlobals.Character.CurrentNode.FileList.Count) ? GameGlobals.Character.CurrentNode.FileList[Loc] : null;
                        while (GameGlobals.Character.ScanFile != null)
                        {
                            if (GameGlobals.Character.ScanFile.IsValidForScanEval(17))
                                break;
                            GameGlobals.Character.ScanFile = (++Loc < GameGlobals.Character.CurrentNode.FileList.Count) ? GameGlobals.Character.CurrentNode.FileList[Loc] : null;
                        }
                        if (GameGlobals.Character.ScanFile == null)
                        {
                            Txt.AppendFormat("There are no valid targets for the {0} program in this node.", Program.Name);
                            MessageView.AddMessage(Txt, Color.Black);
                            GameGlobals.Character.ActiveScan = null;
                            UpdateNodeIcons();
                        }
                        else
                        {
                            GameGlobals.Character.ActiveScan = Program;
                            GameGlobals.Character.CurrentScanMP = 0;
                            ClassGameSound.PlayGameSound(Program.Sound);
                            MessageView.AddMessage("Scan started.", Color.Black);
                            UpdateNodeIcons();
                        }
                    }
                    else if (GameGlobals.Character.CurrentNode.NodeType == ClassNode.NODE_TYPES.NT_IO)
                    {
                        ClassGameSound.PlayGameSound(Program.Sound);
                        switch (GameGlobals.Character.CurrentNode.SubType)
                        {
                            case ClassNode.IO_DEFAULT:
                                MessageView.AddMessage("This node controls unimportant I/O.", Color.Black);
                                break;
                            case ClassNode.IO_QUEST:
                                if (GameGlobals.Character.Contract.Type != ClassContract.CONTRACT_TYPE.CONT_RUN_PROGRAM)
                                {
                                    Txt.AppendFormat("This node controls the {0} you are searching for.", GameGlobals.Character.Contract.GetTargetObjectText());
                                    MessageView.AddMessage(Txt, Color.Black);
                                    GameGlobals.Character.CurrentNode.SpecialImage = ClassNode.NODE_SPECIAL_IMAGE.NSI_IO_QUEST;
                                }
                                else
                                    MessageView.AddMessage("This node controls unimportant I/O.", Color.Black);
                                break;
                            case ClassNode.IO_ALARM:
                                MessageView.AddMessage("This node handles system administrator alarm notification.", Color.Black);
                                GameGlobals.Character.CurrentNode.SpecialImage = ClassNode.NODE_SPECIAL_IMAGE.NSI_IO_ALARM;
                                break;
                            case ClassNode.IO_ICE_PORT:
                                MessageView.AddMessage("This node is the entry point for ICE into the system.", Color.Black);
                                GameGlobals.Character.CurrentNode.SpecialImage = ClassNode.NODE_SPECIAL_IMAGE.NSI_IO_ICE_PORT;
                                break;
                            case ClassNode.IO_DECKING:
                                MessageView.AddMessage("This node contains a high-speed connection to cyberspace.", Color.Black);
                                GameGlobals.Character.CurrentNode.SpecialImage = ClassNode.NODE_SPECIAL_IMAGE.NSI_IO_MATRIX;
                                break;
                        }
                    }
                    else if (GameGlobals.Character.CurrentNode.NodeType == ClassNode.NODE_TYPES.NT_COP)
                    {
                        ClassGameSound.PlayGameSound(Program.Sound);
                        switch (GameGlobals.Character.CurrentNode.SubType)
                        {
                            case ClassNode.COP_DEFAULT:
                                MessageView.AddMessage("This is a standard coprocessor.", Color.Black);
                                break;
                            case ClassNode.COP_SECURITY:
                                MessageView.AddMessage("This is the area security node.", Color.Black);
                                GameGlobals.Character.CurrentNode.SpecialImage = ClassNode.NODE_SPECIAL_IMAGE.NSI_IO_COP_SECURITY;
                                break;
                        }
                    }
                    else
                    {
                        ClassGameSound.PlayGameSound(Program.Sound);
                        MessageView.AddMessage("There is nothing in this node to scan.", Color.Black);
                    }
                    break;
                // Evaluate works like the data-store scan path, but in any node type and with
                // class 18 for the validity test.
                case 18 :
                    Loc = -1;
                    GameGlobals.Character.ScanFile = (++Loc < GameGlobals.Character.CurrentNode.FileList.Count) ? GameGlobals.Character.CurrentNode.FileList[Loc] : null;
                    while (GameGlobals.Character.ScanFile != null)
                    {
                        if (GameGlobals.Character.ScanFile.IsValidForScanEval(18))
                            break;
                        GameGlobals.Character.ScanFile = (++Loc < GameGlobals.Character.CurrentNode.FileList.Count) ? GameGlobals.Character.CurrentNode.FileList[Loc] : null;
                    }
                    if (GameGlobals.Character.ScanFile == null)
                    {
                        Txt.AppendFormat("There are no valid targets for the {0} program in this node.", Program.Name);
                        MessageView.AddMessage(Txt, Color.Black);
                        GameGlobals.Character.ActiveScan = null;
                        UpdateNodeIcons();
                    }
                    else
                    {
                        GameGlobals.Character.ActiveScan = Program;
                        GameGlobals.Character.CurrentScanMP = 0;
                        ClassGameSound.PlayGameSound(Program.Sound);
                        MessageView.AddMessage("Evaluation started.", Color.Black);
                        UpdateNodeIcons();
                    }
                    break;
                // Client program. It runs only in a node that matches the contract target: the
                // CPU, a quest IO node or a data store with SubType 1.
                case 25 :
                    if (((GameGlobals.Character.Contract.TargetObject == ClassContract.CONTRACT_TARGETS.CT_NODE_CPU) && (GameGlobals.Character.CurrentNode.NodeType == ClassNode.NODE_TYPES.NT_CPU))
                        || ((GameGlobals.Character.Contract.TargetObject == ClassContract.CONTRACT_TARGETS.CT_NODE_IO) && (GameGlobals.Character.CurrentNode.NodeType == ClassNode.NODE_TYPES.NT_IO) && (GameGlobals.Character.CurrentNode.SubType == ClassNode.IO_QUEST))
                        || ((GameGlobals.Character.Contract.TargetObject == ClassContract.CONTRACT_TARGETS.CT_NODE_DS) && (GameGlobals.Character.CurrentNode.NodeType == ClassNode.NODE_TYPES.NT_DS) && (GameGlobals.Character.CurrentNode.SubType == 1)))
                    {
                        if (GameGlobals.Character.ClientProgramStatus != 0)
                        {
                            MessageView.AddMessage("Client program is already running.", Color.Blue);
                        }
                        else
                        {
                            // The countdown is 6 + Rating / 2, so Rating 5 gives 8. The message
                            // shows one less because DoEndPlayerTurn at the end of this call
                            // already counts one turn.
                            GameGlobals.Character.ClientProgramStatus = 6 + (Program.Rating / 2);
                            ClassGameSound.PlayGameSound(Program.Sound);
                            Txt.AppendFormat("Client program activated. {0} rounds until completion.", GameGlobals.Character.ClientProgramStatus-1);
                            MessageView.AddMessage(Txt, Color.Blue);
                            UpdateNodeIcons();
                        }
                    }
                    else
                    {
                        // Outside a target node the program only reveals the candidate nodes. It
                        // maps them, marks them with quest images and names those already
                        // activated.
                        NodeList = new List<ClassNode>();
                        if (GameGlobals.Character.Contract.TargetObject == ClassContract.CONTRACT_TARGETS.CT_NODE_IO)
                            GameGlobals.Character.System.BuildNodeList(NodeList, ClassNode.NODE_TYPES.NT_IO, true);
                        else if (GameGlobals.Character.Contract.TargetObject == ClassContract.CONTRACT_TARGETS.CT_NODE_DS)
                            GameGlobals.Character.System.BuildNodeList(NodeList, ClassNode.NODE_TYPES.NT_DS, true);
                        else
                            NodeList.Add(GameGlobals.Character.System.SystemCPU);

                        foreach (ClassNode N in NodeList)
                        {
                            if (N.Activated)
                            {
                                Txt.AppendFormat("Target node {0} located", N.Name);
                                MessageView.AddMessage(Txt, Color.Blue);
                            }
                            N.Mapped = true;
                            if (N.NodeType == ClassNode.NODE_TYPES.NT_IO)
                                N.SpecialImage = ClassNode.NODE_SPECIAL_IMAGE.NSI_IO_QUEST;
                            else if (N.NodeType == ClassNode.NODE_TYPES.NT_DS)
                                N.SpecialImage = ClassNode.NODE_SPECIAL_IMAGE.NSI_DS_QUEST;
                        }
                    }
                    break;
            }
            DoEndPlayerTurn();
        }
        //-------------------------------------
        public int GetProgramIndex(ClassProgram Program)
        {
            return -1;
        }
        //-------------------------------------
        public void DoRemoveProgram(ClassProgram Program)
        {
            // Clears whichever single active slot holds the program. The first match wins, and
            // load is recalculated afterwards. Hotkeys that point to it are cleared.
            SoftwareView.DeleteItem(Program);
            // Hotkey slots that point to the program are emptied, so OnHotkey finds null there.
            for (int i = 0; i < ClassCharacter.NUM_HOTKEYS; i++)
            {
                if (GameGlobals.Character.Hotkeys[i] == Program)
                    GameGlobals.Character.Hotkeys[i] = null;
            }
            if (Program == GameGlobals.Character.defAttack)
            {
                GameGlobals.Character.defAttack = null;
                UpdateControls();
            }
            else if (Program == GameGlobals.Character.ActiveArmor)
            {
                GameGlobals.Character.ActiveArmor = null;
                UpdateActiveBar();
            }
            else if (Program == GameGlobals.Character.ActiveShield)
            {
                GameGlobals.Character.ActiveShield = null;
                UpdateBar(BAR_SHIELD);
                UpdateActiveBar();
            }
            else if (Program == GameGlobals.Character.ActiveHide)
            {
                GameGlobals.Character.ActiveHide = null;
                UpdateActiveBar();
            }
            else if (Program == GameGlobals.Character.ActiveScan)
            {
                GameGlobals.Character.ActiveScan = null;
                UpdateActiveBar();
            }
            else if (Program == GameGlobals.Character.ActiveReflect)
            {
                GameGlobals.Character.ActiveReflect = null;
                UpdateActiveBar();
            }
            else if (Program == GameGlobals.Character.ActiveBoost)
            {
                GameGlobals.Character.ActiveBoost = null;
                UpdateActiveBar();
            }
            else if (Program.Class == 25)
            {
                if (GameGlobals.Character.ClientProgramStatus != 0)
                {
                    GameGlobals.Character.ClientProgramStatus = 0;
                    UpdateNodeIcons();
                }
            }
            GameGlobals.Character.CalcCurrentLoad();
            UpdateControls();
        }

        public void UpdateProgramRating(ClassProgram Program)
        {
        }

        //-------------------------------------
        public void UpdateActiveBar()
        {
            // Mirrors the character's active slots into the icon row. The boost icon takes the
            // boost program's class as its image number.
            ActiveChar.Active[CHAR_ARMOR] = (GameGlobals.Character.ActiveArmor != null);
            ActiveChar.Active[CHAR_SHIELD] = (GameGlobals.Character.ActiveShield != null);
            ActiveChar.Active[CHAR_HIDE] = (GameGlobals.Character.ActiveHide != null);
            ActiveChar.Active[CHAR_REFLECT] = (GameGlobals.Character.ActiveReflect != null);
            if (GameGlobals.Character.ActiveBoost == null)
                ActiveChar.Active[CHAR_BOOST] = false;
            else
            {
                ActiveChar.ImageIndex[CHAR_BOOST] = GameGlobals.Character.ActiveBoost.Class;
                ActiveChar.Active[CHAR_BOOST] = true;
            }
        }
        //-------------------------------------------------------
        public void DoEndPlayerTurn()
        {
            // Local buffer, so the shared Txt field is left alone. The body runs the end-of-turn
            // steps in a fixed order and returns early after any dump, skipping the later steps.
            StringBuilder Txt = new StringBuilder();

            UpdateTarget();
            // A program transfer takes priority over a file transfer. TransferTurnsLeft starts at
            // load time + 1, and the call that starts the transfer counts one, so a load time of 3
            // finishes three turns after the start.
            if (GameGlobals.Character.TransferProgram != null)
            {
                GameGlobals.Character.TransferTurnsLeft--;
                if (GameGlobals.Character.TransferTurnsLeft == 0)
                {
                    Txt.AppendFormat("Program {0} has finished loading.", GameGlobals.Character.TransferProgram.Name);
                    MessageView.AddMessage(Txt, Color.Blue);
                    // The finished program is fully loaded at its Rating, added to the list, and
                    // counted into the deck load.
                    GameGlobals.Character.TransferProgram.LoadedRating = GameGlobals.Character.TransferProgram.Rating;
                    SoftwareView.InsertItem(GameGlobals.Character.TransferProgram);
                    GameGlobals.Character.CalcCurrentLoad();
                    ClassGameSound.PlayGameSound(ClassGameSound.SOUND_PROGRAMLOADED);
                    if (GameGlobals.Character.TransferProgram == GameGlobals.Character.ActiveShield)
                        UpdateBar(BAR_SHIELD);
                    GameGlobals.Character.TransferProgram = null;
                }
            }
            else if (GameGlobals.Character.TransferFile != null)
            {
                GameGlobals.Character.TransferTurnsLeft--;
                if (GameGlobals.Character.TransferTurnsLeft == 0)
                {
                    // An edit marks the file edited in the node. A download marks it as in the
                    // deck, and also as edited-in-deck when it was edited in the node. ShowResults
                    // pays nothing for files marked edited-in-deck.
                    if (GameGlobals.Character.FileTransferType == ClassFile.FO_EDIT)
                    {
                        ClassGameSound.PlayGameSound(ClassGameSound.SOUND_EDITCOMPLETE);
                        Txt.AppendFormat("File {0} has been edited.", GameGlobals.Character.TransferFile.Name);
                        GameGlobals.Character.TransferFile.State |= ClassFile.STATE_EDITED_N;
                    }
                    else
                    {
                        ClassGameSound.PlayGameSound(ClassGameSound.SOUND_DOWNLOADCOMPLETE);
                        Txt.AppendFormat("File {0} has been downloaded.", GameGlobals.Character.TransferFile.Name);
                        GameGlobals.Character.TransferFile.State |= ClassFile.STATE_IN_DECK;
                        if ((GameGlobals.Character.TransferFile.State & ClassFile.STATE_EDITED_N) != 0)
                            GameGlobals.Character.TransferFile.State |= ClassFile.STATE_EDITED_D;
                    }
                    MessageView.AddMessage(Txt, Color.Blue);
                    GameGlobals.Character.TransferFile = null;
                }
            }
            UpdateBar(BAR_TRANSFER);
            // A scan gains 5 x loaded rating work points each turn. A rating of 3 gives 15 a turn,
            // so a 40-point file finishes on the third turn at 45.
            if (GameGlobals.Character.ActiveScan != null)
            {
                ClassFile StartF = GameGlobals.Character.ScanFile;
                GameGlobals.Character.CurrentScanMP += 5 * GameGlobals.Character.ActiveScan.LoadedRating;
                ClassFile ScanF = StartF;
                // Starting from the current scan file, the search moves forward through FileList,
                // wrapping to 0, until IsValidForScanEval accepts a file. Coming back to the
                // starting file means no target is left.
                int Loc = GameGlobals.Character.CurrentNode.FileList.FindIndex((ClassFile f) => f == ScanF);
                while (!ScanF.IsValidForScanEval(GameGlobals.Character.ActiveScan.Class))
                {
                    Loc++;
                    if (Loc >= GameGlobals.Character.CurrentNode.FileList.Count)
                    {
                        Loc = 0;
                        if (GameGlobals.Character.CurrentNode.FileList.Count == 0)
                        {
                            ScanF = null;
                            break;
                        }
                    }
                    ScanF = GameGlobals.Character.CurrentNode.FileList[Loc];
                    if (ScanF == StartF)
                    {
                        ScanF = null;
                        break;
                    }
                }
                if (ScanF == null)
                {
                    if (GameGlobals.Character.ActiveScan.Class == 17)
                        ClassGameSound.PlayGameSound(ClassGameSound.SOUND_SCANCOMPLETE);
                    else
                        ClassGameSound.PlayGameSound(ClassGameSound.SOUND_EVALCOMPLETE);
                    Txt.AppendFormat("{0} has completed.", GameGlobals.Character.ActiveScan.Name);
                    MessageView.AddMessage(Txt.ToString(), Color.Blue);
                    Txt.Length = 0;
                    GameGlobals.Character.ActiveScan = null;
                    UpdateNodeIcons();
                }
                else if (ScanF.Size <= GameGlobals.Character.CurrentScanMP)
                {
                    // Class 17 marks the file scanned and reports it, and a quest file marks the
                    // node's map image. Any other scan class marks the file evaluated and reports
                    // by file type.
                    if (GameGlobals.Character.ActiveScan.Class == 17)
                    {
                        ScanF.State |= ClassFile.STATE_SCAN;
                        Txt.AppendFormat("File {0} has been scanned. ({1})", ScanF.Name, ScanF.GetScanString());
                        MessageView.AddMessage(Txt.ToString(), Color.Black);
                        Txt.Length = 0;
                        if (ScanF.Type == ClassFile.FT_QUEST)
                        {
                            GameGlobals.Character.CurrentNode.SpecialImage = ClassNode.NODE_SPECIAL_IMAGE.NSI_DS_QUEST;
                        }
                    }
                    else
                    {
                        ScanF.State |= ClassFile.STATE_EVAL;
                        if (ScanF.Type == ClassFile.FT_VALUABLE)
                        {
                            Txt.AppendFormat("File {0} has been evaluated. ({1})", ScanF.Name, ScanF.GetScanString());
                        }
                        else if (ScanF.Type == ClassFile.FT_CLUE)
                        {
                            Txt.AppendFormat("File {0} has been evaluated. <Clue>", ScanF.Name);
                            // Evaluating a clue file lets the system mark the contract nodes. A
                            // passcode file sets PasscodeAccessed, which makes later Deceive and
                            // Decrypt rolls easier.
                            GameGlobals.Character.System.MarkContractNodes(this);
                        }
                        else if (ScanF.Type == ClassFile.FT_PASSCODE)
                        {
                            GameGlobals.Character.System.PasscodeAccessed = true;
                            MessageView.AddMessage("Passcode file accessed!", Color.Blue);
                            Txt.AppendFormat("File {0} has been evaluated. <Passcode>", ScanF.Name);
                        }
                        else if (ScanF.Type == ClassFile.FT_PROGRAM)
                        {
                            Txt.AppendFormat("File {0} has been evaluated. <{1}>", ScanF.Name, ClassProgram.GetSoftwareText(ScanF.Contents, ScanF.Value));
                        }
                        else if (ScanF.Type == ClassFile.FT_P_SOURCE)
                        {
                            Txt.AppendFormat("File {0} has been evaluated. <{1} Source>", ScanF.Name, ClassProgram.GetSoftwareText(ScanF.Contents, ScanF.Value));
                        }
                        else if (ScanF.Type == ClassFile.FT_C_SOURCE)
                        {
                            Txt.AppendFormat("File {0} has been evaluated. <{1} {2} Source>", ScanF.Name, ClassShopItem.GetChipName(ScanF.Contents), ScanF.Value);
                        }
                        MessageView.AddMessage(Txt.ToString(), Color.Black);
                        Txt.Length = 0;
                    }
                    // After a file finishes, the search for the next valid file uses the same
                    // wraparound and stops at the starting file.
                    while (!ScanF.IsValidForScanEval(GameGlobals.Character.ActiveScan.Class))
                    {
                        Loc++;
                        if (Loc >= GameGlobals.Character.CurrentNode.FileList.Count)
                        {
                            Loc = 0;
                            if (GameGlobals.Character.CurrentNode.FileList.Count == 0)
                            {
                                ScanF = null;
                                break;
                            }
                        }
                        ScanF = GameGlobals.Character.CurrentNode.FileList[Loc];
                        if (ScanF == StartF)
                        {
                            ScanF = null;
                            break;
                        }
                    }
                    if (ScanF == null)
                    {
                        if (GameGlobals.Character.ActiveScan.Class == 17)
                            ClassGameSound.PlayGameSound(ClassGameSound.SOUND_SCANCOMPLETE);
                        else
                            ClassGameSound.PlayGameSound(ClassGameSound.SOUND_EVALCOMPLETE);
                        Txt.AppendFormat("{0} has completed.", GameGlobals.Character.ActiveScan.Name);
                        MessageView.AddMessage(Txt.ToString(), Color.Blue);
                        Txt.Length = 0;
                        GameGlobals.Character.ActiveScan = null;
                        UpdateNodeIcons();
                    }
                    else
                        GameGlobals.Character.CurrentScanMP -= ScanF.Size;
                }
            }
            // The client program counts down one per turn. At 0 it marks the current node as
            // activated.
            if (GameGlobals.Character.ClientProgramStatus != 0)
            {
                GameGlobals.Character.ClientProgramStatus--;
                if (GameGlobals.Character.ClientProgramStatus == 0)
                {
                    MessageView.AddMessage("Client program has completed execution.", Color.Blue);
                    GameGlobals.Character.CurrentNode.Activated = true;
                }
            }
            // A running trace counts down one per turn. At 0, TraceType 0 marks the character
            // Traced and turns local ICE hostile, TraceType 1 dumps the player, and any other
            // value dumps and may fry a chip.
            if (GameGlobals.Character.TraceICE != null)
            {
                GameGlobals.Character.TraceTurnsLeft--;
                if (GameGlobals.Character.TraceTurnsLeft == 0)
                {
                    if (GameGlobals.Character.TraceType == 0)
                    {
                        Txt.AppendFormat("{0} has completed its trace.  All ICE will now be hostile.", GameGlobals.Character.TraceICE.Name);
                        MessageView.AddMessage(Txt.ToString(), Color.Red);
                        Txt.Length = 0;
                        GameGlobals.Character.Traced = true;
                        GameGlobals.Character.TraceICE = null;
                        MarkIceAsHostile();
                    }
                    else if (GameGlobals.Character.TraceType == 1)
                    {
                        DoDumpDecker(DUMP_TRACE);
                        return;
                    }
                    else
                    {
                        DoDumpDecker(DUMP_TRACE_FRY);
                        return;
                    }
                }
            }
            UpdateBar(BAR_TRACE);
            // Sorts the node's ICE before they act.
            GameGlobals.Character.CurrentICEList.Sort(new GameGlobals.ICESorter(2, true, true));
            // ICE elsewhere act after them, so responders, followers and probes move. They are
            // listed before any ICE moves, so none acts twice.
            List<ClassICE> OtherICE = GameGlobals.Character.System.IceList.FindAll((ClassICE O) => O.CurrentNode != GameGlobals.Character.CurrentNode);
            int IceI = 0;
            // The loop reads Count on every pass because ICE actions can change CurrentICEList. An
            // action that returns true ends the turn here, and the rest of the steps are skipped.
            while (IceI < GameGlobals.Character.CurrentICEList.Count)
            {
                ClassICE I = GameGlobals.Character.CurrentICEList[IceI++];
                if (I.DoAction(this))
                    return;
                I.WasAccessed = false;
            }
            // Contains skips any ICE that left the system list during the actions above.
            foreach (ClassICE I in OtherICE)
                if (GameGlobals.Character.System.IceList.Contains(I) && I.DoAction(this))
                    return;
            // Mental damage built up this turn is applied first. Below 1, the negative remainder
            // comes out of physical health: mental 2 with damage 5 gives -3, so physical 10 drops
            // to 7 and the player is dumped unconscious. Death comes when physical drops below 1.
            GameGlobals.Character.HealthMental -= GameGlobals.Character.DamageMental;
            UpdateBar(BAR_MENTAL);
            if (GameGlobals.Character.HealthMental < 1)
            {
                GameGlobals.Character.HealthPhysical = GameGlobals.Character.HealthPhysical + GameGlobals.Character.HealthMental;
                UpdateBar(BAR_LETHAL);
                if (GameGlobals.Character.HealthPhysical < 1)
                {
                    DoDumpDecker(DUMP_DEATH);
                    return;
                }
                else
                {
                    DoDumpDecker(DUMP_UNCONS);
                    return;
                }
            }
            else
            {
                // Deck damage is applied only when mental health holds. Its overflow reaches
                // physical health the same way and dumps the player.
                GameGlobals.Character.HealthDeck -= GameGlobals.Character.DamageDeck;
                UpdateBar(BAR_DECK);
                if (GameGlobals.Character.HealthDeck < 1)
                {
                    GameGlobals.Character.HealthPhysical = GameGlobals.Character.HealthPhysical + GameGlobals.Character.HealthDeck;
                    UpdateBar(BAR_LETHAL);
                    if (GameGlobals.Character.HealthPhysical < 1)
                    {
                        DoDumpDecker(DUMP_DEATH);
                        return;
                    }
                    else
                    {
                        DoDumpDecker(DUMP_DECK_DAMAGE);
                        return;
                    }
                }
            }
            // Damage is reset only when the turn gets this far. Every dump above returns before
            // this point.
            GameGlobals.Character.DamageDeck = 0;
            GameGlobals.Character.DamageMental = 0;
            // Silence and smoke count down in every node of the system, not only the current one,
            // and a message is logged when each ends.
            foreach (ClassArea A in GameGlobals.Character.System.AreaList)
            {
                foreach (ClassNode N in A.NodeList)
                {
                    if (N.ActiveSilenceLevel > 0)
                    {
                        N.ActiveSilenceLevel--;
                        if (N.ActiveSilenceLevel == 0)
                        {
                            Txt.AppendFormat("Node {0} is no longer silenced.", N.Name);
                            MessageView.AddMessage(Txt.ToString(), Color.Orange);
                            Txt.Length = 0;
                        }
                    }
                    if (N.ActiveSmokeLevel > 0)
                    {
                        N.ActiveSmokeLevel--;
                        if (N.ActiveSmokeLevel == 0)
                        {
                            Txt.AppendFormat("Node {0} is no longer smoked.", N.Name);
                            MessageView.AddMessage(Txt.ToString(), Color.Orange);
                            Txt.Length = 0;
                        }
                    }
                }
            }
            // A boost's loaded rating counts its remaining turns. At 0 the program is removed.
            if (GameGlobals.Character.ActiveBoost != null)
            {
                GameGlobals.Character.ActiveBoost.LoadedRating--;
                if (GameGlobals.Character.ActiveBoost.LoadedRating == 0)
                {
                    Txt.AppendFormat("Your boost program {0} has expired.", GameGlobals.Character.ActiveBoost.Name);
                    MessageView.AddMessage(Txt.ToString(), Color.Red);
                    Txt.Length = 0;
                    DoRemoveProgram(GameGlobals.Character.ActiveBoost);
                    UpdateActiveBar();
                }
                else
                {
                    UpdateProgramRating(GameGlobals.Character.ActiveBoost);
                }
            }
            // While on red with external alarms active and no countdown running, each turn may
            // start a shutdown. The delay is ((rating + 3) / 4) x 15 turns, so rating 5 gives 30.
            // A running countdown warns at 30 and 10 and dumps the player at 0.
            if ((GameGlobals.Character.System.Alert == ClassSystem.ALERT_RED) && (GameGlobals.Character.System.TurnsUntilCrash == 0) && !GameGlobals.Character.System.ExternalAlarmsDeactivated)
            {
                if (GameGlobals.Random(1000) > GameGlobals.Character.System.Rating)
                {
                    ClassGameSound.PlayGameSound(ClassGameSound.SOUND_SHUTDOWN_COMMENCE);
                    GameGlobals.Character.System.TurnsUntilCrash = ((GameGlobals.Character.System.Rating + 3) / 4) * 15;
                    Txt.AppendFormat("System shutdown commencing.  System will be offline in {0} seconds.", GameGlobals.Character.System.TurnsUntilCrash);
                    MessageView.AddMessage(Txt.ToString(), Color.Red);
                    Txt.Length = 0;
                }
            }
            else if (GameGlobals.Character.System.TurnsUntilCrash > 0)
            {
                GameGlobals.Character.System.TurnsUntilCrash--;
                if (GameGlobals.Character.System.TurnsUntilCrash == 30)
                {
                    MessageView.AddMessage("30 seconds until system shutdown.", Color.Red);
                }
                else if (GameGlobals.Character.System.TurnsUntilCrash == 10)
                {
                    MessageView.AddMessage("10 seconds until system shutdown.", Color.Red);
                }
                else if (GameGlobals.Character.System.TurnsUntilCrash == 0)
                {
                    DoDumpDecker(DUMP_SYS_OFFLINE);
                    return;
                }
            }
            // Crashed ICE return one at a time. The first turn with dead ICE starts the timer, and
            // the timer then counts down each turn.
            if (GameGlobals.Character.System.DeadIceList.Count != 0)
            {
                if (GameGlobals.Character.System.IceReactivateTime == 0)
                {
                    GameGlobals.Character.System.SetReactivateTime(false);
                }
                else
                {
                    GameGlobals.Character.System.IceReactivateTime--;
                    if (GameGlobals.Character.System.IceReactivateTime == 0)
                    {
                        ClassICE I;
                        // Takes ICE from the front of DeadIceList. ICE whose home area has lost
                        // its ICE IO node, which OnUseIO clears, is dropped for good. The first
                        // ICE with a port is reset, placed at that port, sent toward home and
                        // stops the loop.
                        do
                        {
                            I = GameGlobals.Character.System.DeadIceList[0];
                            GameGlobals.Character.System.DeadIceList.RemoveAt(0);
                            if (I.HomeNode.ParentArea.IceIONode != null)
                            {
                                I.Health = GameGlobals.MAX_HEALTH;
                                I.Bypassed = false;
                                I.SlowLevel = 0;
                                I.SkippedLastTurn = false;
                                I.ConfusionLevel = 0;
                                I.WeakenLevel = 0;
                                I.VirusLevel = 0;
                                I.CurrentNode = I.HomeNode.ParentArea.IceIONode;
                                // Type 1 ICE and response ICE return in State 4, all others in
                                // State 3.
                                if ((I.Type == 1) || (I.Response == true))
                                {
                                    I.State = 4;
                                }
                                else
                                {
                                    I.State = 3;
                                }
                                I.WasAccessed = false;
                                I.TargetNode = I.HomeNode;
                                GameGlobals.Character.System.IceList.Add(I);
                                I.DoMove(-1, this);
                                break;
                            }
                        } while (GameGlobals.Character.System.DeadIceList.Count != 0);
                        // If more ICE is waiting, the timer restarts for the next one.
                        if (GameGlobals.Character.System.DeadIceList.Count != 0)
                        {
                            GameGlobals.Character.System.SetReactivateTime(true);
                        }
                    }
                }
            }
            // One turn adds one to RunTime, which the clock shows.
            GameGlobals.Character.RunTime++;
            UpdateClock();
            UpdateControls();
            UpdateTarget();
            UpdateNodeIcons();
        }
        //-------------------------------------
        public void DoQuery(ClassICE Ice)
        {
            // Local buffer, so the shared Txt field is left alone. The query is only reported
            // here.
            StringBuilder Txt = new StringBuilder();

            Txt.AppendFormat("{0} has queried you.", Ice.Name);
            MessageView.AddMessage(Txt.ToString(), Color.Red);
            Txt.Length = 0;
        }
        //-------------------------------------
        public void DoDumpDecker(int Cause)
        {
            int Target, Roll, Index;
            int Sound = -1;
            // Resets the trace flag, records the cause for ShowResults and clears any pending
            // tutorial step before the run ends.
            Trace = false;
            DumpCause = Cause;
            if (ClassTutorial.CheckStep != null)
                ClassTutorial.CheckStep = null;
            switch (Cause)
            {
                case DUMP_DECK_DAMAGE :
                    Sound = ClassGameSound.SOUND_DUMPDECKDAMAGE;
                    Txt.Append("You have been dumped!");
                    // A deck-damage or unconscious dump carries trace consequences only when a
                    // trace ICE with a non-zero SubType exists and the character is already
                    // Traced.
                    if ((GameGlobals.Character.TraceICE != null) && (GameGlobals.Character.TraceICE.SubType != 0) && GameGlobals.Character.Traced)
                        Trace = true;
                    break;
                case DUMP_UNCONS :
                    Sound = ClassGameSound.SOUND_DUMPUNCONSCIOUS;
                    Txt.Append("You have fallen unconscious, and have been dumped!");
                    if ((GameGlobals.Character.TraceICE != null) && (GameGlobals.Character.TraceICE.SubType != 0) && GameGlobals.Character.Traced)
                        Trace = true;
                    break;
                case DUMP_DEATH :
                    Sound = ClassGameSound.SOUND_DUMPDEATH;
                    // Hardware[HW_BIO_MONITOR] at 2 or more turns death into a dump with 1 physical
                    // health. Without it, the death box goes straight to OnDeath and skips results.
                    if (GameGlobals.Character.Hardware[ClassCharacter.HW_BIO_MONITOR] >= 2)
                    {
                        Txt.Append("You have been saved by your Biomonitor's AutoDump.");
                        GameGlobals.Character.HealthPhysical = 1;
                    }
                    else
                    {
                        // Death without the bio monitor opens the death box and returns before the
                        // sound plays. OnDeath then ends the game, and no results are shown.
                        new ClassMessageBox(new Rectangle(490, 300, 300, 120), "You have died!\n(Does anyone smell gray matter burning?)", Color.Black, Color.LightGray, ClassMessageBox.MB_OK, this, new ClassMessageBox.Callback(OnDeath), null);
                        return;
                    }
                    break;
                case DUMP_TRACE :
                    Sound = ClassGameSound.SOUND_DUMPTRACE;
                    Txt.Append("An extended trace has completed and you have been dumped as a result.");
                    Trace = true;
                    break;
                case DUMP_TRACE_FRY :
                    Sound = ClassGameSound.SOUND_DUMPTRACE;
                    // Picks a random chip. An empty chip slot gives Roll 0 and nothing is fried.
                    // Otherwise the roll is easier with a higher chip rating and surge suppressor,
                    // and harder with the trace ICE's rating 1.
                    Index = GameGlobals.Random(ClassCharacter.NUM_CHIPS);
                    if (GameGlobals.Character.Chip[Index] != 0)
                    {
                        Target = 10 - GameGlobals.Character.TraceICE.GetEffectiveRating(1, false) + (GameGlobals.Character.Chip[Index] + GameGlobals.Character.Hardware[ClassCharacter.HW_SURGE_SUPP]);
                        Roll = GameGlobals.DoDieRoll(Target);
                    }
                    else
                        Roll = 0;
                    if (Roll < 1)
                    {
                        Txt.Append("An extended trace has completed, and you have been dumped as a result.");
                    }
                    else
                    {
                        // The damage is capped at the chip's rating: a roll of 6 against a rating
                        // of 4 takes the chip to 0.
                        if (Roll > GameGlobals.Character.Chip[Index])
                            Roll = GameGlobals.Character.Chip[Index];
                        Txt.AppendFormat("An extended trace has completed and you have been dumped as a result.\nIn addition, your {0} chip has been fried.\nThe rating has been reduced by {1}", ClassShopItem.GetChipName(Index), Roll);
                        GameGlobals.Character.Chip[Index] -= Roll;
                    }
                    Trace = true;
                    break;
                case DUMP_SYS_CRASH :
                    Sound = ClassGameSound.SOUND_DUMPSYSCRASH;
                    Txt.Append("You have crashed the system.");
                    break;
                case DUMP_SYS_OFFLINE :
                    Sound = ClassGameSound.SOUND_DUMPSYSOFFLINE;
                    Txt.Append("The system has been taken offline due to an intruder alert.");
                    break;
                case DUMP_DISCONNECT :
                    Sound = ClassGameSound.SOUND_DUMPDISCONNECT;
                    Txt.Append("You have disconnected from the matrix");
                    break;
            }
            // Every non-death cause shows one box, whose callback continues to CheckTrace.
            new ClassMessageBox(new Rectangle(490, 160, 300, 400), Txt.ToString(), Color.Black, Color.LightGray, ClassMessageBox.MB_OK, this, new ClassMessageBox.Callback(CheckTrace), null);
            Txt.Length = 0;
            ClassGameSound.PlayGameSound(Sound);
        }
        //-------------------------------------
        public void CheckTrace()
        {
            // Only dumps with Trace set can lead to an arrest.
            if (Trace)
            {
                // Hardware[HW_PROXY] is used up to cancel the trace's consequences.
                if (GameGlobals.Character.Hardware[ClassCharacter.HW_PROXY] > 0)
                {
                    new ClassMessageBox(new Rectangle(490, 310, 300, 100), "An extended trace was completed against you.\nYour Anti-Trace Proxy has destroyed itself to defeat the trace.", Color.Black, Color.LightGray, ClassMessageBox.MB_OK, this, new ClassMessageBox.Callback(ShowResults), null);
                    GameGlobals.Character.Hardware[ClassCharacter.HW_PROXY] = 0;
                    return;
                }
                else 
                {
                    // An arrest is more likely for higher nCorporation values, through integer
                    // division by 5: 12 gives 2. It drops the lifestyle to 0 and replaces all
                    // offered contracts. ShowResults then clears the current one because Arrested
                    // is set.
                    if (GameGlobals.Random(10) <= GameGlobals.Character.System.nCorporation / 5)
                    {
                        new ClassMessageBox(new Rectangle(490, 310, 300, 100), "The police have been sent to arrest you.\nYour lifestyle has dropped to poverty.", Color.Black, Color.LightGray, ClassMessageBox.MB_OK, this, new ClassMessageBox.Callback(ShowResults), null);
                        GameGlobals.Character.Lifestyle = 0;
                        Arrested = true;
                        GameGlobals.Character.Contracts.Clear();
                        GameGlobals.Character.GenerateContracts();
                        return;
                    }
                }
            }
            // Reached when there are no trace consequences, or when the roll above spares the
            // player. The other paths reach ShowResults through a message box callback.
            ShowResults();
        }
        //-------------------------------------
        public void ShowResults()
        {
            int Success, RepChange, Pay, Reward, Total, Lesson, DiffModifier, LevelPoints;
            string Result = "";
            string Task = "";
            List<ClassFile> FileList = new List<ClassFile>();

            // The status is -1 for failure, 0 for partial and 1 for success, as the branches below
            // test. The last argument tells the contract check whether the player crashed the
            // system.
            Success = ClassContract.GetContractStatus(ref Result, ref Task, false, DumpCause == DUMP_SYS_CRASH);
            GameGlobals.Character.System.BuildFileList(FileList, false);
            Reward = 0;
            foreach (ClassFile F in FileList)
            {
                // Only files downloaded and not marked STATE_EDITED_D pay out. Type 1 pays
                // credits, Type 5 becomes a program, and Types 6 and 7 become source code.
                if (((F.State & ClassFile.STATE_IN_DECK) != 0) && ((F.State & ClassFile.STATE_EDITED_D) == 0))
                {
                    if (F.Type == ClassFile.FT_VALUABLE)
                        Reward += F.Value;
                    else if (F.Type == ClassFile.FT_PROGRAM)
                    {
                        ClassProgram P = new ClassProgram();
                        P.GetInitValues(F.Contents, F.Value);
                        GameGlobals.Character.Software.Add(P);
                    }
                    else if ((F.Type == ClassFile.FT_P_SOURCE) || (F.Type == ClassFile.FT_C_SOURCE))
                    {
                        ClassSource S = new ClassSource();
                        S.Type = F.Type - 6;
                        S.Class = F.Contents;
                        S.Rating = F.Value;
                        GameGlobals.Character.SourceCode.Add(S);
                    }
                }
            }

            string ContractType = GameGlobals.Character.Contract.GetTypeText();

            // Failure costs the full Difficulty in reputation points and partial costs half, never
            // going below 0. Dropping under the threshold of the level below lowers RepLevel by
            // one at most.
            if (Success == -1)
            {
                Pay = 0;
                Lesson = 0;
                GameGlobals.Character.RepPoints -= GameGlobals.Character.Contract.Difficulty;
                if (GameGlobals.Character.RepPoints < 0)
                    GameGlobals.Character.RepPoints = 0;
                if ((GameGlobals.Character.RepLevel > 0) && (GameGlobals.Character.RepPoints < GameGlobals.CalcRepPointsForNextLevel(GameGlobals.Character.RepLevel - 1)))
                {
                    RepChange = -1;
                    GameGlobals.Character.RepLevel -= 1;
                }
                else
                    RepChange = 0;
            }
            else if (Success == 0)
            {
                Pay = 0;
                Lesson = 0;
                GameGlobals.Character.RepPoints -= GameGlobals.Character.Contract.Difficulty / 2;
                if (GameGlobals.Character.RepPoints < 0)
                    GameGlobals.Character.RepPoints = 0;
                if ((GameGlobals.Character.RepLevel > 0) && (GameGlobals.Character.RepPoints < GameGlobals.CalcRepPointsForNextLevel(GameGlobals.Character.RepLevel - 1)))
                {
                    RepChange = -1;
                    GameGlobals.Character.RepLevel -= 1;
                }
                else
                    RepChange = 0;
            }
            else
            {
                // Skill points are the Difficulty, reduced when the effective level is higher.
                // With Difficulty 8, one level above gives 6 (8 − 8 >> 2), two gives 4, three
                // gives 2 and four or more gives 0. An equal or lower level keeps all 8.
                Pay = GameGlobals.Character.Contract.Pay;
                Lesson = GameGlobals.Character.Contract.Difficulty;
                DiffModifier = (GameGlobals.Character.GetEffectiveLevel() - Lesson);
                if (DiffModifier == 1)
                    Lesson -= Lesson >> 2;
                else if (DiffModifier == 2)
                    Lesson >>= 1;
                else if (DiffModifier == 3)
                    Lesson >>= 2;
                else if (DiffModifier >= 4)
                    Lesson = 0;
                // Success adds Difficulty to reputation points. A level-up needs the next
                // threshold and a RepLevel below (Lifestyle + 1) x 4, so Lifestyle 1 caps it at 8.
                // When capped, points are held one below the threshold and RepChange is 2.
                GameGlobals.Character.RepPoints += GameGlobals.Character.Contract.Difficulty;
                LevelPoints = GameGlobals.CalcRepPointsForNextLevel(GameGlobals.Character.RepLevel);
                if (GameGlobals.Character.RepPoints >= LevelPoints)
                {
                    if (GameGlobals.Character.RepLevel < (GameGlobals.Character.Lifestyle + 1) * 4)
                    {
                        GameGlobals.Character.RepLevel++;
                        RepChange = 1;
                    }
                    else 
                    {
                        GameGlobals.Character.RepPoints = LevelPoints - 1;
                        RepChange = 2;
                    }
                }
                else
                    RepChange = 0;
            }
            Total = Reward + Pay;
            GameGlobals.Character.SkillPoints += Lesson;
            GameGlobals.Character.Credits += Total;
            // Records this corporation's alert memory: yellow stores (rating + 4) / 5 + 1 and red
            // ((rating + 4) / 5) x 7 + 1, so rating 7 gives 3 or 15. Green stores 0. This must be
            // read before System is cleared below.
            if (GameGlobals.Character.System.Alert == ClassSystem.ALERT_YELLOW)
                GameGlobals.Character.SystemAlerts[GameGlobals.Character.System.nCorporation] = (byte)((GameGlobals.Character.System.Rating + 4) / 5 + 1);
            else if (GameGlobals.Character.System.Alert == ClassSystem.ALERT_RED)
                GameGlobals.Character.SystemAlerts[GameGlobals.Character.System.nCorporation] = (byte)((GameGlobals.Character.System.Rating + 4) / 5 * 7 + 1);
            else
                GameGlobals.Character.SystemAlerts[GameGlobals.Character.System.nCorporation] = 0;
            // A partial result (0) keeps the contract, while success, failure and an arrest clear
            // it. Success also adds a new contract.
            if ((Success != 0) || Arrested)
                GameGlobals.Character.ClearCurrentContract();
            // Ends the run state. System is null from here on, so nothing after this may read it.
            GameGlobals.Character.System = null;
            GameGlobals.Character.CurrentICEList.Clear();
            GameGlobals.Character.OnRun = false;
            GameGlobals.Character.ClientProgramStatus = 0;
            // Passing a day can end the game.
            if (GameGlobals.Character.PassTime(1, this))
                GameGlobals.Character.GameOver = true;
            if (Success == 1)
            {
                ClassContract C = new ClassContract();
                C.Generate();
                GameGlobals.Character.Contracts.Add(C);
            }
            // Returns to the previous screen first, so the results box opens on that screen rather
            // than on this one.
            GoPrevious();
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(140, 60, 1000, 600), "", Color.Black, Color.LightGray, ClassMessageBox.MB_OK, PreviousScreen, null, null);
            MB.AddMessage(string.Format("Contract: {0}", ContractType), Vector2.Zero, Color.Black);
            MB.AddMessage(string.Format("Result: {0}", Result), new Vector2(0, MB.GetNextY()), Color.Black);
            MB.AddMessage("Task Summary:", new Vector2(0, MB.GetNextY()), Color.Black);
            MB.AddMessage(Task, new Vector2(10, MB.GetNextY()), Color.Black);

            // Rows are laid out in two columns: labels at 0, values 140 to the right, and a second
            // column 500 to the right.
            Vector2 Pos = new Vector2(0, MB.GetNextY() + 32);
            MB.AddMessage("Mission Pay:", Pos, Color.Black);
            Pos.X += 140;
            MB.AddMessage(Pay.ToString(), Pos, Color.Black);
            Pos.X += 360;
            // RepChange values are 0 unchanged, 1 raised, 2 capped and -1 fallen.
            if (RepChange == 0)
                MB.AddMessage("Reputation: No Change", Pos, Color.Black);
            else if (RepChange == 1)
                MB.AddMessage(string.Format("Reputation: Raised to {0}", GameGlobals.RepLevelString[GameGlobals.Character.RepLevel]), Pos, Color.Black);
            else if (RepChange == 2)
                MB.AddMessage(string.Format("Reputation: Capped at {0}", GameGlobals.RepLevelString[GameGlobals.Character.RepLevel]), Pos, Color.Black);
            else
                MB.AddMessage(string.Format("Reputation: Falls to {0}", GameGlobals.RepLevelString[GameGlobals.Character.RepLevel]), Pos, Color.Black);

            Pos.X = 0;
            Pos.Y = MB.GetNextY();
            MB.AddMessage("File Values:", Pos, Color.Black);
            Pos.X += 140;
            MB.AddMessage(Reward.ToString(), Pos, Color.Black);
            Pos.X += 360;
            MB.AddMessage(string.Format("Skill Points Gained: {0}", Lesson), Pos, Color.Black);

            Pos.X = 0;
            Pos.Y = MB.GetNextY();
            MB.AddMessage("-------------------------", Pos, Color.DarkGreen);
            Pos.Y = MB.GetNextY();
            MB.AddMessage("Total Earned:", Pos, Color.Black);
            Pos.X += 140;
            MB.AddMessage(Total.ToString(), Pos, Color.Black);
            GameData.UpdateScores(GameGlobals.Character);
        }
        //-------------------------------------
        public void OnDeath()
        {
            GameGlobals.Character.GameOver = true;
            GoBackTo(typeof(ClassMainMenu));
        }
        //-------------------------------------
        public void UpdateBar(int Bar)
        {
            // Each branch copies one character value into its bar. BAR_ALL updates all of them
            // except the ICE bar, which changes only when BAR_ICE is asked for.
            if ((Bar == BAR_DECK) || (Bar == BAR_ALL))
                HealthBar[BAR_DECK].CurrentVal = GameGlobals.Character.HealthDeck;
            if ((Bar == BAR_MENTAL) || (Bar == BAR_ALL))
                HealthBar[BAR_MENTAL].CurrentVal = GameGlobals.Character.HealthMental;
            if ((Bar == BAR_LETHAL) || (Bar == BAR_ALL))
                HealthBar[BAR_LETHAL].CurrentVal = GameGlobals.Character.HealthPhysical;
            if ((Bar == BAR_SHIELD) || (Bar == BAR_ALL))
            {
                // The shield bar runs from the shield's loaded rating up to its full Rating, and
                // shows 0 with no shield.
                if (GameGlobals.Character.ActiveShield == null)
                    HealthBar[BAR_SHIELD].CurrentVal = 0;
                else
                {
                    HealthBar[BAR_SHIELD].CurrentVal = GameGlobals.Character.ActiveShield.LoadedRating;
                    HealthBar[BAR_SHIELD].MaxVal = GameGlobals.Character.ActiveShield.Rating;
                }
            }
            if ((Bar == BAR_TRANSFER) || (Bar == BAR_ALL))
            {
                // The transfer and trace bars show turns left out of their starting time, and 0
                // when idle.
                if ((GameGlobals.Character.TransferFile == null) && (GameGlobals.Character.TransferProgram == null))
                    HealthBar[BAR_TRANSFER].CurrentVal = 0;
                else
                {
                    HealthBar[BAR_TRANSFER].CurrentVal = GameGlobals.Character.TransferTurnsLeft;
                    HealthBar[BAR_TRANSFER].MaxVal = GameGlobals.Character.TransferInitialTime;
                }
            }
            if ((Bar == BAR_TRACE) || (Bar == BAR_ALL))
            {
                if (GameGlobals.Character.TraceICE == null)
                    HealthBar[BAR_TRACE].CurrentVal = 0;
                else
                {
                    HealthBar[BAR_TRACE].CurrentVal = GameGlobals.Character.TraceTurnsLeft;
                    HealthBar[BAR_TRACE].MaxVal = GameGlobals.Character.TraceInitialTime;
                }
            }
            if (Bar == BAR_ICE)
            {
                if (GameGlobals.Character.TargettedICE == null)
                    HealthBar[BAR_ICE].CurrentVal = 0;
                else
                    HealthBar[BAR_ICE].CurrentVal = GameGlobals.Character.TargettedICE.Health;
            }
        }
        //-------------------------------------
        public bool AttemptNodeAccess()
        {
            // Local buffer, so the shared Txt field is left alone. The method returns true when
            // the node's guard lets the action through.
            StringBuilder Txt = new StringBuilder();
            ClassICE HackIce = null;

            // The first Type 2 ICE is the guard. Failing that, the guard is the Type 4 ICE in
            // State 1 with the highest effective rating 2.
            foreach (ClassICE I in GameGlobals.Character.CurrentICEList)
            {
                if (I.Type == 2)
                {
                    HackIce = I;
                    break;
                }
                else if ((I.State == 1) && (I.Type == 4))
                {
                    if ((HackIce == null) || (HackIce.GetEffectiveRating(2, false) < I.GetEffectiveRating(2, false)))
                        HackIce = I;
                }
            }
            // With no guard, or a bypassed one, access is granted without a roll.
            if ((HackIce == null) || HackIce.Bypassed)
            {
                return true;
            }

            // An active hide program gets one roll to slip past. Without one the guard simply
            // blocks. Callers still end the turn when access fails.
            if (GameGlobals.Character.ActiveHide != null)
            {
                if (DoRunProgramVsIce(GameGlobals.Character.ActiveHide, HackIce))
                {
                    Txt.AppendFormat("{0} was successfully bypassed by the {1} program.", HackIce.Name, GameGlobals.Character.ActiveHide.Name);
                    MessageView.AddMessage(Txt.ToString(), Color.Black);
                    Txt.Length = 0;
                    return true;
                }
                else
                {
                    Txt.AppendFormat("{0} was not fooled by {1} program.", HackIce.Name, GameGlobals.Character.ActiveHide.Name);
                    MessageView.AddMessage(Txt.ToString(), Color.Black);
                    Txt.Length = 0;
                    HackIce.WasAccessed = true;
                }
            }
            else
            {
                Txt.AppendFormat("{0} blocks your access.", HackIce.Name);
                MessageView.AddMessage(Txt.ToString(), Color.Black);
                Txt.Length = 0;
            }

            return false;
        }
        //-------------------------------------
        public void UpdateTarget()
        {
            // With no target, all target displays are cleared and the picture background turns
            // blue.
            ClassICE TargettedICE = GameGlobals.Character.TargettedICE;
            if (TargettedICE == null)
            {
                ActiveIce.Active[TARGET_SLOW] = false;
                ActiveIce.Active[TARGET_VIRUS] = false;
                ActiveIce.Active[TARGET_CONF] = false;
                ActiveIce.Active[TARGET_WEAK] = false;
                ActiveIce.Active[TARGET_ANALYZED] = false;
                IceName.Text = "";
                IcePic.Image = -1;
                IcePic.Background = Color.Blue;
            }
            else
            {
                IceName.Text = TargettedICE.Name;
                // Background color shows the target's stance: red when State bit 16 is set, yellow
                // after it has queried, green otherwise.
                if ((TargettedICE.State & 16) != 0)
                {
                    IcePic.Background = Color.Red;
                }
                else if (TargettedICE.HasQueried())
                {
                    IcePic.Background = Color.Yellow;
                }
                else
                {
                    IcePic.Background = Color.Green;
                }
                IcePic.Image = TargettedICE.Image;
                ActiveIce.Active[TARGET_SLOW] = (TargettedICE.SlowLevel > 0);
                ActiveIce.Active[TARGET_VIRUS] = (TargettedICE.VirusLevel > 0);
                ActiveIce.Active[TARGET_CONF] = (TargettedICE.ConfusionLevel > 0);
                ActiveIce.Active[TARGET_WEAK] = (TargettedICE.WeakenLevel > 0);
                ActiveIce.Active[TARGET_ANALYZED] = TargettedICE.Analyzed;
            }
            // Also refreshes the ICE bar and the buttons, because target actions depend on having
            // a target.
            UpdateBar(BAR_ICE);
            UpdateControls();
        }
        //-------------------------------------
        public void UpdateNodeIcons()
        {
            // Mirrors node effects into the icon row. The scan icon takes the running scan
            // program's class as its image.
            ActiveNode.Active[NODE_SILENCE] = (GameGlobals.Character.CurrentNode.ActiveSilenceLevel > 0);
            ActiveNode.Active[NODE_SMOKE] = (GameGlobals.Character.CurrentNode.ActiveSmokeLevel > 0);
            if (GameGlobals.Character.ActiveScan == null)
                ActiveNode.Active[NODE_SCAN] = false;
            else
            {
                ActiveNode.Active[NODE_SCAN] = true;
                ActiveNode.ImageIndex[NODE_SCAN] = GameGlobals.Character.ActiveScan.Class;
            }
            ActiveNode.Active[NODE_CLIENT] = (GameGlobals.Character.ClientProgramStatus > 0);
        }
        //-------------------------------------
        public void UpdateClock()
        {
            Clock.Time = GameGlobals.Character.RunTime;
        }
        //-------------------------------------
        public void UpdateNodeAccessButtons()
        {
            // Every node-button flag starts at GameGlobals.W_HIDE and only the flags for the
            // current node type are set true.
            bool ShowDS = GameGlobals.W_HIDE;
            bool ShowIO = GameGlobals.W_HIDE;
            bool ShowCPU = GameGlobals.W_HIDE;
            bool ShowCPUOrSPU = GameGlobals.W_HIDE;
            bool ShowPortal = GameGlobals.W_HIDE;
            bool ShowSecurity = GameGlobals.W_HIDE;
            switch (GameGlobals.Character.CurrentNode.NodeType)
            {
                case ClassNode.NODE_TYPES.NT_CPU:
                    ShowCPU = true;
                    ShowCPUOrSPU = true;
                    break;
                case ClassNode.NODE_TYPES.NT_SPU:
                    ShowCPUOrSPU = true;
                    break;
                case ClassNode.NODE_TYPES.NT_DS:
                    ShowDS = true;
                    break;
                case ClassNode.NODE_TYPES.NT_IO:
                    ShowIO = true;
                    break;
                case ClassNode.NODE_TYPES.NT_PORTAL_IN:
                case ClassNode.NODE_TYPES.NT_PORTAL_OUT:
                    ShowPortal = true;
                    break;
                case ClassNode.NODE_TYPES.NT_COP:
                    if (GameGlobals.Character.CurrentNode.SubType == ClassNode.COP_SECURITY)
                        ShowSecurity = true;
                    break;
            }
            Buttons[BUTTON_GET_FILE].Visible = ShowDS;
            Buttons[BUTTON_EDIT_FILE].Visible = ShowDS;
            Buttons[BUTTON_ERASE_FILE].Visible = ShowDS;
            Buttons[BUTTON_USE_IO].Visible = ShowIO;
            Buttons[BUTTON_CRASH].Visible = ShowCPU;
            Buttons[BUTTON_GET_MAP].Visible = ShowCPUOrSPU;
            Buttons[BUTTON_BACKDOOR].Visible = ShowCPU;
            Buttons[BUTTON_KILL_SHUTDOWN].Visible = ShowCPUOrSPU;
            Buttons[BUTTON_KILL_ALARM].Visible = ShowSecurity;
            Buttons[BUTTON_KILL_TRACE].Visible = ShowSecurity;
            Buttons[BUTTON_ENTER_PORTAL].Visible = ShowPortal;
        }
        //-------------------------------------
        public void OnOptions()
        {
            new ClassOptionView(this);
        }
        //-------------------------------------
        public void OnMoveN()
        {
            // Each move handler checks its button's enabled state, so the D-pad obeys the same
            // guard rules as the on-screen buttons. The numbers follow AdjNode: 0 north, 3 west, 1
            // east, 2 south.
            if (Buttons[BUTTON_NORTH].IsEnabled)
                DoMove(0);
        }
        //-------------------------------------
        public void OnMoveW()
        {
            if (Buttons[BUTTON_WEST].IsEnabled)
                DoMove(3);
        }
        //-------------------------------------
        public void OnMoveE()
        {
            if (Buttons[BUTTON_EAST].IsEnabled)
                DoMove(1);
        }
        //-------------------------------------
        public void OnMoveS()
        {
            if (Buttons[BUTTON_SOUTH].IsEnabled)
                DoMove(2);
        }
        //-------------------------------------
        public void OnDisconnectYes()
        {
            // Reached only after the player confirms in the box that OnDisconnect opens.
            DoDumpDecker(DUMP_DISCONNECT);
        }
        //-------------------------------------
        public void OnDisconnect()
        {
            new ClassMessageBox(new Rectangle(490, 310, 300, 100), "Are you sure you wish to disconnect?", Color.Purple, Color.LightGreen, ClassMessageBox.MB_YESNO, this, new ClassMessageBox.Callback(OnDisconnectYes), null);
        }
        //-------------------------------------
        public void OnAttack()
        {
            // Runs the program set by OnSetDefProgram. Without one, a message box explains and no
            // turn passes.
            if (GameGlobals.Character.defAttack == null)
                GameGlobals.DeckerMessageBox("No default attack program specified.", this);
            else
                DoRunProgram(GameGlobals.Character.defAttack);
        }
        //-------------------------------------
        public void OnDeceive()
        {
            // Uses the first loaded class 14 program that FindProgram returns.
            ClassProgram P = GameGlobals.Character.FindProgram(14, true);
            if (P == null)
                GameGlobals.DeckerMessageBox("No Deceive program loaded.", this);
            else
                DoRunProgram(P);
        }
        //-------------------------------------
        public void OnWait()
        {
            // Waiting spends a full turn, so ICE, timers and transfers all advance.
            DoEndPlayerTurn();
        }
        //-------------------------------------
        public void OnAnalyze()
        {
            ClassProgram P = GameGlobals.Character.FindProgram(16, true);
            if (P == null)
                GameGlobals.DeckerMessageBox("No Analyze program loaded.", this);
            else
                DoRunProgram(P);
        }
        //-------------------------------------
        public void OnRunProgram()
        {
            if (SoftwareView.SelectedItem != null)
                DoRunProgram(SoftwareView.SelectedItem);
        }
        //-------------------------------------
        public void OnSetDefProgram()
        {
            // Setting the default attack takes no turn. The Default button is enabled only for
            // classes 0, 1 and 2.
            ClassProgram P = SoftwareView.SelectedItem;
            if (P == null)
                return;
            GameGlobals.Character.defAttack = P;
        }
        //-------------------------------------
        public void OnLoadProgram()
        {
            // Counts programs not loaded to their full rating. With none, no selection box opens.
            DesiredIndex = -1;
            int Count = 0;
            foreach (ClassProgram P in GameGlobals.Character.Software)
            {
                if (P.LoadedRating != P.Rating)
                    Count++;
            }
            if (Count == 0)
            {
                MessageView.AddMessage("All of your software is currently fully loaded.", Color.Black);
                return;
            }

            ClassSelectionBox SB = new ClassSelectionBox(new Rectangle(100, 100, 1080, 530), "Select a program to load.", this);
            SB.SetColors(Color.LightBlue, Color.Black, Color.White, Color.LightBlue);
            string[] Titles = { "Name", "Class", "Rating", "Size", "Time" };
            int[] Widths = { 40, 20, 13, 14, 13 };
            ClassSelectionBox.Alignment[] Align = new ClassSelectionBox.Alignment[5];
            Align[1] = ClassSelectionBox.Alignment.Center;
            Align[2] = ClassSelectionBox.Alignment.Center;
            Align[3] = ClassSelectionBox.Alignment.Center;
            Align[4] = ClassSelectionBox.Alignment.Center;
            SB.CreateColumns(Titles, Widths, Align);

            for (int i = 0; i < GameGlobals.Character.Software.Count; i++)
            {
                ClassProgram P = GameGlobals.Character.Software[i];
                // Each row's id is the program's index in Software, which LoadCallback receives
                // back.
                if (P.LoadedRating != P.Rating)
                    SB.AddRow(new string[] { P.Name, ClassProgram.GetProgramClassName(P.Class), P.Rating.ToString(), string.Format("{0} MP", P.GetSize()), P.GetLoadTime().ToString() }, i);
            }
            SB.AddButtons("Load", new ClassSelectionBox.Callback(LoadCallback), "Cancel", null, null, null, null, null);
            SB.Display();
        }
        //-------------------------------------
        public void LoadCallback(int Index)
        {
            int PriBase = 0;
            int PriMod = 0;
            int TargetLoad = 0;
            ClassProgram P = GameGlobals.Character.Software[Index];

            // GetLoadRatings gives the load limit. A program whose size would push CurrentLoad
            // past it is refused, and the remaining room is reported.
            GameGlobals.Character.GetLoadRatings(ref PriBase, ref PriMod, ref TargetLoad);

            if (P.GetSize() + GameGlobals.Character.CurrentLoad > TargetLoad)
            {
                MessageView.AddMessage("Transfer Aborted.  That transfer would overload the deck.", Color.Blue);
                MessageView.AddMessage(string.Format("You have {0} MP available before overload.", TargetLoad - GameGlobals.Character.CurrentLoad), Color.Blue);
                return;
            }
            // A running transfer of either kind must be cancelled first. The index waits in
            // DesiredIndex while the yes/no box is open.
            if ((GameGlobals.Character.TransferFile != null) || (GameGlobals.Character.TransferProgram != null))
            {
                DesiredIndex = Index;
                new ClassMessageBox(new Rectangle(540, 260, 200, 200), "There is already a transfer in progress.\nWould you like to cancel it?", Color.Black, Color.LightBlue, ClassMessageBox.MB_YESNO, this, new ClassMessageBox.Callback(CancelTransferForProgram), null);
                return;
            }

            GameGlobals.Character.TransferProgram = P;
            GameGlobals.Character.TransferInitialTime = P.GetLoadTime();
            // One extra turn is added because DoEndPlayerTurn below counts the start turn.
            GameGlobals.Character.TransferTurnsLeft = 1 + GameGlobals.Character.TransferInitialTime;
            MessageView.AddMessage("Transfer Started.", Color.Black);
            DoEndPlayerTurn();
        }
        //-------------------------------------
        private void CancelTransferForProgram()
        {
            // Cancels both kinds of transfer, then retries the stored load request.
            GameGlobals.Character.TransferProgram = null;
            GameGlobals.Character.TransferFile = null;
            LoadCallback(DesiredIndex);
        }
        //-------------------------------------
        public void OnUnloadProgram()
        {
            // Nothing happens without a selected program. Otherwise a confirmation box opens, and
            // its yes button calls OnUnloadOK.
            if (SoftwareView.SelectedItem == null)
                return;
            new ClassMessageBox(new Rectangle(240, 260, 400, 200), "Unloading the program will require that it be reloaded before use.\nAre your sure?", Color.Black, Color.LightGreen, ClassMessageBox.MB_YESNO, this, new ClassMessageBox.Callback(OnUnloadOK), null);
        }
        //-------------------------------------
        public void OnUnloadOK()
        {
            // The loaded rating is zeroed before removal, so a later load sees the program as not
            // fully loaded. DoRemoveProgram clears the hotkeys that point to it.
            SoftwareView.SelectedItem.LoadedRating = 0;
            // The program is kept in a local before it is deleted from the view, so the same
            // object goes to DoRemoveProgram.
            ClassProgram Program = SoftwareView.SelectedItem;
            SoftwareView.DeleteItem(SoftwareView.SelectedItem);
            DoRemoveProgram(Program);

        }
        //-------------------------------------
        private void CancelTransferForFile()
        {
            // Cancels both kinds of transfer, then retries the stored get or edit request.
            GameGlobals.Character.TransferProgram = null;
            GameGlobals.Character.TransferFile = null;
            GetEditCallback(DesiredIndex);
        }
        //-------------------------------------
        private void GetEditCallback(int Index)
        {
            ClassFile F;
            // -1 means no row is pending.
            if (Index == -1)
                return;

            F = GameGlobals.Character.CurrentNode.FileList[Index];

            if ((GameGlobals.Character.TransferFile != null) || (GameGlobals.Character.TransferProgram != null))
            {
                DesiredIndex = Index;
                new ClassMessageBox(new Rectangle(540, 260, 200, 200), "There is already a transfer in progress.\nWould you like to cancel it?", Color.Black, Color.LightBlue, ClassMessageBox.MB_YESNO, this, new ClassMessageBox.Callback(CancelTransferForFile), null);
                return;
            }

            // An edit takes half the load time, rounded up (5 becomes 3), and at least 1 turn. A
            // get takes the full time. One extra turn covers the DoEndPlayerTurn at the start.
            if (HalfTime)
                GameGlobals.Character.FileTransferType = ClassFile.FO_EDIT;
            else
                GameGlobals.Character.FileTransferType = ClassFile.FO_GET;
            GameGlobals.Character.TransferFile = F;
            GameGlobals.Character.TransferInitialTime = F.GetLoadTime();
            if (HalfTime)
                GameGlobals.Character.TransferInitialTime = (GameGlobals.Character.TransferInitialTime + 1) / 2;
            if (GameGlobals.Character.TransferInitialTime < 1)
                GameGlobals.Character.TransferInitialTime = 1;
            MessageView.AddMessage("Transfer Started.", Color.Black);
            GameGlobals.Character.TransferTurnsLeft = 1 + GameGlobals.Character.TransferInitialTime;
            DoEndPlayerTurn();
        }
        //-------------------------------------
        public void OnGetFile()
        {
            string[] Titles = { "Name", "Contents", "Value", "Size", "Time", "Guard" };
            int[] FileDSP = { 20, 31, 12, 9, 9, 19 };
            ClassSelectionBox.Alignment[] Align = { ClassSelectionBox.Alignment.Center, ClassSelectionBox.Alignment.Center, ClassSelectionBox.Alignment.Center, ClassSelectionBox.Alignment.Center, ClassSelectionBox.Alignment.Center, ClassSelectionBox.Alignment.Center };
            string ValueText;
            string TimeAvail;
            int i;
            int Count = 0;
            // Marks this request as a download for GetEditCallback.
            HalfTime = false;

            DesiredIndex = -1;
            ClassSelectionBox SB = new ClassSelectionBox(new Rectangle(100, 100, 1080, 530), "Select a file to download.", this);
            SB.SetColors(Color.LightBlue, Color.Black, Color.White, Color.LightBlue);
            SB.CreateColumns(Titles, FileDSP, Align);

            // Only files still in the node are listed. Each row id is the file's index in
            // FileList, which GetEditCallback uses to find it.
            for (i = 0; i < GameGlobals.Character.CurrentNode.FileList.Count; i++)
            {
                ClassFile F = GameGlobals.Character.CurrentNode.FileList[i];
                if ((F.State & ClassFile.STATE_IN_NODE) != 0)
                {
                    string[] Txt = new string[6];
                    Count++;
                    Txt[0] = F.Name;
                    // Contents appear only after a scan, with "(Edited)" when the file was changed
                    // in the node.
                    if ((F.State & ClassFile.STATE_SCAN) != 0)
                    {
                        if ((F.State & ClassFile.STATE_EDITED_N) != 0)
                            Txt[1] = F.GetContentString() + " (Edited)";
                        else
                            Txt[1] = F.GetContentString();
                    }
                    else
                        Txt[1] = "";
                    // The value stays "?" until the file is scanned. Quest files show "Contract"
                    // and useless ones "-". Other types need an evaluation, after which an edited
                    // valuable file shows 0 and one already downloaded shows "-".
                    if ((F.State & ClassFile.STATE_SCAN) != 0)
                    {
                        if (F.Type == ClassFile.FT_QUEST)
                            ValueText = "Contract";
                        else if (F.Type == ClassFile.FT_USELESS)
                            ValueText = "-";
                        else if ((F.State & ClassFile.STATE_EVAL) != 0)
                        {
                            if (F.Type == ClassFile.FT_VALUABLE)
                            {
                                if ((F.State & ClassFile.STATE_EDITED_N) != 0)
                                    ValueText = "0";
                                else if ((F.State & ClassFile.STATE_IN_DECK) != 0)
                                    ValueText = "-";
                                else 
                                    ValueText = F.Value.ToString();
                            }
                            else if ((F.Type == ClassFile.FT_PROGRAM) || (F.Type == ClassFile.FT_P_SOURCE))
                            {
                                ValueText = ClassProgram.GetSoftwareText(F.Contents, F.Value);
                            }
                            else if (F.Type == ClassFile.FT_C_SOURCE)
                            {
                                ValueText = string.Format("{0} {1}", ClassShopItem.GetChipName(F.Contents), F.Value);
                            }
                            else 
                                ValueText = "-";
                        }
                        else 
                            ValueText = "?";
                    }
                    else
                        ValueText = "?";
                    Txt[2] = ValueText;
                    Txt[3] = F.Size.ToString() + " MP";
                    // A file already in the deck shows no transfer time.
                    if ((F.State & ClassFile.STATE_IN_DECK) != 0)
                        TimeAvail = "-";
                    else
                        TimeAvail = F.GetLoadTime().ToString();
                    Txt[4] = TimeAvail;
                    if (F.Tapeworm != null)
                        Txt[5] = F.Tapeworm.Name;
                    else
                        Txt[5] = "";
                    SB.AddRow(Txt, i);
                }
            }
            // With no files in the node the box is not displayed and no turn passes.
            if (Count == 0)
            {
                MessageView.AddMessage("There are no files to get.", Color.Blue);
                return;
            }
            SB.AddButtons("Get", new ClassSelectionBox.Callback(GetEditCallback), "Cancel", null, null, null, null, null);
            SB.Display();
        }
        //-------------------------------------
        public void OnEditFile()
        {
            string[] Titles = { "Name", "Contents", "Value", "Size", "Time", "Guard" };
            int[] FileDSP = { 20, 31, 12, 9, 9, 19 };
            ClassSelectionBox.Alignment[] Align = { ClassSelectionBox.Alignment.Center, ClassSelectionBox.Alignment.Center, ClassSelectionBox.Alignment.Center, ClassSelectionBox.Alignment.Center, ClassSelectionBox.Alignment.Center, ClassSelectionBox.Alignment.Center };
            string ValueText;
            string TimeAvail;
            int i;
            int Count = 0;
            // Marks this request as an edit, so GetEditCallback halves the time.
            HalfTime = true;

            DesiredIndex = -1;
            ClassSelectionBox SB = new ClassSelectionBox(new Rectangle(100, 100, 1080, 530), "Select a file to edit.", this);
            SB.SetColors(Color.LightBlue, Color.Black, Color.White, Color.LightBlue);
            SB.CreateColumns(Titles, FileDSP, Align);

            // Rows are built with the same rules as in OnGetFile.
            for (i = 0; i < GameGlobals.Character.CurrentNode.FileList.Count; i++)
            {
                ClassFile F = GameGlobals.Character.CurrentNode.FileList[i];
                if ((F.State & ClassFile.STATE_IN_NODE) != 0)
                {
                    string[] Txt = new string[6];
                    Count++;
                    Txt[0] = F.Name;
                    if ((F.State & ClassFile.STATE_SCAN) != 0)
                    {
                        if ((F.State & ClassFile.STATE_EDITED_N) != 0)
                            Txt[1] = F.GetContentString() + " (Edited)";
                        else
                            Txt[1] = F.GetContentString();
                    }
                    else
                        Txt[1] = "";
                    if ((F.State & ClassFile.STATE_SCAN) != 0)
                    {
                        if (F.Type == ClassFile.FT_QUEST)
                            ValueText = "Contract";
                        else if (F.Type == ClassFile.FT_USELESS)
                            ValueText = "-";
                        else if ((F.State & ClassFile.STATE_EVAL) != 0)
                        {
                            if (F.Type == ClassFile.FT_VALUABLE)
                            {
                                if ((F.State & ClassFile.STATE_EDITED_N) != 0)
                                    ValueText = "0";
                                else if ((F.State & ClassFile.STATE_IN_DECK) != 0)
                                    ValueText = "-";
                                else 
                                    ValueText = F.Value.ToString();
                            }
                            else if ((F.Type == ClassFile.FT_PROGRAM) || (F.Type == ClassFile.FT_P_SOURCE))
                            {
                                ValueText = ClassProgram.GetSoftwareText(F.Contents, F.Value);
                            }
                            else if (F.Type == ClassFile.FT_C_SOURCE)
                            {
                                ValueText = string.Format("{0} {1}", ClassShopItem.GetChipName(F.Contents), F.Value);
                            }
                            else 
                                ValueText = "-";
                        }
                        else 
                            ValueText = "?";
                    }
                    else
                        ValueText = "?";
                    Txt[2] = ValueText;
                    Txt[3] = F.Size.ToString() + " MP";
                    if ((F.State & ClassFile.STATE_IN_DECK) != 0)
                        TimeAvail = "-";
                    else
                        TimeAvail = F.GetLoadTime().ToString();
                    Txt[4] = TimeAvail;
                    if (F.Tapeworm != null)
                        Txt[5] = F.Tapeworm.Name;
                    else
                        Txt[5] = "";
                    SB.AddRow(Txt, i);
                }
            }
            if (Count == 0)
            {
                MessageView.AddMessage("There are no files to edit.", Color.Blue);
                return;
            }
            SB.AddButtons("Edit", new ClassSelectionBox.Callback(GetEditCallback), "Cancel", null, null, null, null, null);
            SB.Display();
        }
        //-------------------------------------
        private void EraseCallback(int Index)
        {
            ClassFile F;
            try
            {
                F = GameGlobals.Character.CurrentNode.FileList[Index];
                // Erasing only clears the in-node flag, so the file leaves every list but stays in
                // FileList and row indexes keep working.
                F.State &= ~ClassFile.STATE_IN_NODE;
                // A running download or edit keeps its own type.
                if (GameGlobals.Character.TransferFile == null)
                    GameGlobals.Character.FileTransferType = ClassFile.FO_ERASE;
                MessageView.AddMessage("File erased.", Color.Black);
                DoEndPlayerTurn();
            }
            catch {}
        }
        //-------------------------------------
        public void OnEraseFile()
        {
            string[] Titles = { "Name", "Contents", "Value", "Size", "Time", "Guard" };
            int[] FileDSP = { 20, 31, 12, 9, 9, 19 };
            ClassSelectionBox.Alignment[] Align = { ClassSelectionBox.Alignment.Center, ClassSelectionBox.Alignment.Center, ClassSelectionBox.Alignment.Center, ClassSelectionBox.Alignment.Center, ClassSelectionBox.Alignment.Center, ClassSelectionBox.Alignment.Center };
            string ValueText;
            string TimeAvail;
            int i;
            int Count = 0;

            // Lists the same files and values as OnGetFile, but sends the choice to EraseCallback.
            DesiredIndex = -1;
            ClassSelectionBox SB = new ClassSelectionBox(new Rectangle(100, 100, 1080, 530), "Select a file to erase.", this);
            SB.SetColors(Color.LightBlue, Color.Black, Color.White, Color.LightBlue);
            SB.CreateColumns(Titles, FileDSP, Align);

            for (i = 0; i < GameGlobals.Character.CurrentNode.FileList.Count; i++)
            {
                ClassFile F = GameGlobals.Character.CurrentNode.FileList[i];
                if ((F.State & ClassFile.STATE_IN_NODE) != 0)
                {
                    string[] Txt = new string[6];
                    Count++;
                    Txt[0] = F.Name;
                    if ((F.State & ClassFile.STATE_SCAN) != 0)
                    {
                        if ((F.State & ClassFile.STATE_EDITED_N) != 0)
                            Txt[1] = F.GetContentString() + " (Edited)";
                        else
                            Txt[1] = F.GetContentString();
                    }
                    else
                        Txt[1] = "";
                    if ((F.State & ClassFile.STATE_SCAN) != 0)
                    {
                        if (F.Type == ClassFile.FT_QUEST)
                            ValueText = "Contract";
                        else if (F.Type == ClassFile.FT_USELESS)
                            ValueText = "-";
                        else if ((F.State & ClassFile.STATE_EVAL) != 0)
                        {
                            if (F.Type == ClassFile.FT_VALUABLE)
                            {
                                if ((F.State & ClassFile.STATE_EDITED_N) != 0)
                                    ValueText = "0";
                                else if ((F.State & ClassFile.STATE_IN_DECK) != 0)
                                    ValueText = "-";
                                else 
                                    ValueText = F.Value.ToString();
                            }
                            else if ((F.Type == ClassFile.FT_PROGRAM) || (F.Type == ClassFile.FT_P_SOURCE))
                            {
                                ValueText = ClassProgram.GetSoftwareText(F.Contents, F.Value);
                            }
                            else if (F.Type == ClassFile.FT_C_SOURCE)
                            {
                                ValueText = string.Format("{0} {1}", ClassShopItem.GetChipName(F.Contents), F.Value);
                            }
                            else 
                                ValueText = "-";
                        }
                        else 
                            ValueText = "?";
                    }
                    else
                        ValueText = "?";
                    Txt[2] = ValueText;
                    Txt[3] = F.Size.ToString() + " MP";
                    if ((F.State & ClassFile.STATE_IN_DECK) != 0)
                        TimeAvail = "-";
                    else
                        TimeAvail = F.GetLoadTime().ToString();
                    Txt[4] = TimeAvail;
                    if (F.Tapeworm != null)
                        Txt[5] = F.Tapeworm.Name;
                    else
                        Txt[5] = "";
                    SB.AddRow(Txt, i);
                }
            }
            if (Count == 0)
            {
                MessageView.AddMessage("There are no files to erase.", Color.Blue);
                return;
            }
            SB.AddButtons("Erase", new ClassSelectionBox.Callback(EraseCallback), "Cancel", null, null, null, null, null);
            SB.Display();
        }
        //-------------------------------------
        public void OnUseIO()
        {
            // Each node action first tries AttemptNodeAccess and ends the turn whether or not
            // access was granted.
            if (AttemptNodeAccess())
            {
                ClassGameSound.PlayGameSound(ClassGameSound.SOUND_USEIO);
                switch (GameGlobals.Character.CurrentNode.SubType)
                {
                // Turning off the alarm node stops DoEndPlayerTurn from starting a shutdown.
                // Closing the ICE port blocks revival of crashed ICE in this area.
                case ClassNode.IO_ALARM :
                    MessageView.AddMessage("External alarms have been deactivated.", Color.Blue);
                    GameGlobals.Character.System.ExternalAlarmsDeactivated = true;
                    GameGlobals.Character.CurrentNode.Activated = true;
                    break;
                case ClassNode.IO_ICE_PORT :
                    MessageView.AddMessage("ICE port has been closed. No reinforcements will appear.", Color.Blue);
                    GameGlobals.Character.CurrentNode.ParentArea.IceIONode = null;
                    GameGlobals.Character.CurrentNode.Activated = true;
                    break;
                case ClassNode.IO_DECKING :
                    MessageView.AddMessage("Connection made to deck. High speed I/O now available in this area.", Color.Blue);
                    GameGlobals.Character.CurrentNode.Activated = true;
                    break;
                // A quest IO node completes activate, deactivate and sabotage contracts by marking
                // the node activated. A run-program contract gets the random alarm instead.
                case ClassNode.IO_QUEST :
                    if (GameGlobals.Character.Contract.Type != ClassContract.CONTRACT_TYPE.CONT_RUN_PROGRAM)
                    {
                        if (GameGlobals.Character.Contract.Type == ClassContract.CONTRACT_TYPE.CONT_DEACTIVATE_IO)
                            Txt.AppendFormat("You have deactivated the {0}.", GameGlobals.Character.Contract.GetTargetObjectText());
                        else if (GameGlobals.Character.Contract.Type == ClassContract.CONTRACT_TYPE.CONT_ACTIVATE_IO)
                            Txt.AppendFormat("You have activated the {0}.", GameGlobals.Character.Contract.GetTargetObjectText());
                        else
                            Txt.AppendFormat("You have sabotaged the {0}.", GameGlobals.Character.Contract.GetTargetObjectText());
                        MessageView.AddMessage(Txt, Color.Blue);
                        GameGlobals.Character.CurrentNode.Activated = true;
                    }
                    else
                    {
                        if (GameGlobals.Random(3) == 0)
                        {
                            MessageView.AddMessage("You have accidentally triggered an alarm.", Color.Red);
                            DoSetAlert(null, ClassSystem.ALERT_RED);
                        }
                        else
                            MessageView.AddMessage("Nothing happens!", Color.Blue);
                    }
                    break;
                // A random roll can raise a red alert. Any other outcome only reports that nothing
                // happened.
                default :
                    if (GameGlobals.Random(3) == 0)
                    {
                        MessageView.AddMessage("You have accidentally triggered an alarm.", Color.Red);
                        DoSetAlert(null, ClassSystem.ALERT_RED);
                    }
                    else
                        MessageView.AddMessage("Nothing happens!", Color.Blue);
                    break;
                }
                UpdateControls();
            }
            DoEndPlayerTurn();
        }
        //-------------------------------------
        public void OnCrash()
        {
            int Roll;
            int Target;

            if (AttemptNodeAccess())
            {
                // A successful crash dumps the player at once and returns without ending the turn.
                // A failed one raises a red alert.
                Target = 10 + (2 * GameGlobals.Character.System.Rating - GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_ATTACK));
                Roll = GameGlobals.DoDieRoll(Target);
                if (Roll > 0)
                {
                    ClassGameSound.PlayGameSound(ClassGameSound.SOUND_CRASHSYSTEM);
                    DoDumpDecker(DUMP_SYS_CRASH);
                    return;
                }
                else
                {
                    MessageView.AddMessage("System crash failed. You have triggered an alarm.", Color.Red);
                    DoSetAlert(null, ClassSystem.ALERT_RED);
                }
            }
            DoEndPlayerTurn();
        }
        //-------------------------------------
        public void OnGetMap()
        {
            if (AttemptNodeAccess())
            {
                ClassGameSound.PlayGameSound(ClassGameSound.SOUND_GETMAP);
                // Maps every node in the current area and marks alarm, ICE port, decking and
                // security nodes with their special images.
                foreach (ClassNode N in GameGlobals.Character.CurrentNode.ParentArea.NodeList)
                {
                    N.Mapped = true;
                    if (N.NodeType == ClassNode.NODE_TYPES.NT_IO)
                    {
                        if (N.SubType == ClassNode.IO_ALARM)
                            N.SpecialImage = ClassNode.NODE_SPECIAL_IMAGE.NSI_IO_ALARM;
                        else if (N.SubType == ClassNode.IO_ICE_PORT)
                            N.SpecialImage = ClassNode.NODE_SPECIAL_IMAGE.NSI_IO_ICE_PORT;

                        else if (N.SubType == ClassNode.IO_DECKING)
                        {
                            N.SpecialImage = ClassNode.NODE_SPECIAL_IMAGE.NSI_IO_MATRIX;
                        }
                    }
                    else if ((N.NodeType == ClassNode.NODE_TYPES.NT_COP) && (N.SubType == ClassNode.COP_SECURITY))
                    {
                        N.SpecialImage = ClassNode.NODE_SPECIAL_IMAGE.NSI_IO_COP_SECURITY;
                    }
                }
                MessageView.AddMessage("Area map acquired.", Color.Black);
            }
            DoEndPlayerTurn();
        }
        //-------------------------------------
        public void OnBackdoor()
        {
            if (AttemptNodeAccess())
            {
                // Backdoor uses base 12 and the analysis rating. The roll is stored per
                // corporation as the backdoor's strength. Only a roll of -1 raises an alert.
                int Target = 12 + 2 * GameGlobals.Character.System.Rating - GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_ANALYSIS);
                int Roll = GameGlobals.DoDieRoll(Target);
                if (Roll > 0)
                {
                    ClassGameSound.PlayGameSound(ClassGameSound.SOUND_CREATEBACKDOOR);
                    MessageView.AddMessage("Backdoor successfully created.", Color.Blue);
                    GameGlobals.Character.System.Backdoor = true;
                    GameGlobals.Character.Backdoor[GameGlobals.Character.Contract.Corporation] = (byte)Roll;
                }
                else
                {
                    MessageView.AddMessage("Backdoor creation failed.", Color.Black);
                    if (Roll == -1)
                    {
                        MessageView.AddMessage("Oops! You have triggered an alert.", Color.Red);
                        DoSetAlert(null, ClassSystem.ALERT_RED);
                    }
                }
            }
            DoEndPlayerTurn();
        }
        //-------------------------------------
        public void OnKillAlarm()
        {
            int Target, Roll;

            // With no alert there is nothing to do, and no turn passes.
            if (GameGlobals.Character.System.Alert == ClassSystem.ALERT_GREEN)
            {
                MessageView.AddMessage("There is no alert to cancel.", Color.Black);
                return;
            }
            if (AttemptNodeAccess())
            {
                Target = 10 + ((GameGlobals.Character.System.Rating) * 2) - GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_ATTACK);
                Roll = GameGlobals.DoDieRoll(Target);
                if (Roll > 0)
                {
                    ClassGameSound.PlayGameSound(ClassGameSound.SOUND_CANCELALERT);
                    MessageView.AddMessage("Alert cancelled.", Color.Blue);
                    // Cancelling red drops it to yellow and calms the system's ICE. Types 4 and 5
                    // go to State 3 and head home, Type 1 goes to State 4, and the rest lose State
                    // bit 16. Cancelling yellow returns it to green.
                    if (GameGlobals.Character.System.Alert == ClassSystem.ALERT_RED)
                    {
                        foreach (ClassICE I in GameGlobals.Character.System.IceList)
                        {
                            if ((I.Type == 4) || (I.Type == 5))
                            {
                                I.State = 3;
                                I.TargetNode = I.HomeNode;
                            }
                            else if (I.Type == 1)
                                I.State = 4;
                            else
                                I.State &= ~16;
                        }
                        GameGlobals.Character.System.Alert = ClassSystem.ALERT_YELLOW;
                    }
                    else
                        GameGlobals.Character.System.Alert = ClassSystem.ALERT_GREEN;
                }
                else
                {
                    MessageView.AddMessage("Failed to cancel alert.", Color.Black);
                    if (Roll == -1)
                    {
                        MessageView.AddMessage("Oops! You have triggered an alarm!", Color.Red);
                        DoSetAlert(null, ClassSystem.ALERT_RED);
                    }
                }
            }
            DoEndPlayerTurn();
        }
        //-------------------------------------
        public void OnKillTrace()
        {
            int Target, Roll;

            if (AttemptNodeAccess())
            {
                // Success clears Traced. A trace countdown still running in TraceICE is not
                // affected.
                Target = 10 + ((GameGlobals.Character.System.Rating) * 2) - GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_ATTACK);
                Roll = GameGlobals.DoDieRoll(Target);
                if (Roll > 0)
                {
                    ClassGameSound.PlayGameSound(ClassGameSound.SOUND_CANCELTRACE);
                    MessageView.AddMessage("Trace has been removed.", Color.Blue);
                    GameGlobals.Character.Traced = false;
                }
                else
                {
                    MessageView.AddMessage("Failed to remove the trace.", Color.Black);
                    if (Roll == -1)
                    {
                        MessageView.AddMessage("Oops! You have triggered an alarm!", Color.Red);
                        DoSetAlert(null, ClassSystem.ALERT_RED);
                    }
                }
            }
            DoEndPlayerTurn();
        }
        //-------------------------------------
        public void OnKillShutdown()
        {
            int Target, Roll;

            if (AttemptNodeAccess())
            {
                // Base 8 makes halting a shutdown easier than the other node actions. Success sets
                // the countdown back to 0.
                Target = 8 + (2 * GameGlobals.Character.System.Rating) - GameGlobals.Character.GetEffectiveRating(ClassCharacter.RATING_ATTACK);
                Roll = GameGlobals.DoDieRoll(Target);
                if (Roll > 0)
                {
                    ClassGameSound.PlayGameSound(ClassGameSound.SOUND_CANCELSHUTDOWN);
                    MessageView.AddMessage("System shutdown halted.", Color.Blue);
                    GameGlobals.Character.System.TurnsUntilCrash = 0;
                }
                else
                {
                    MessageView.AddMessage("Failed to cancel shutdown.", Color.Black);
                    if (Roll == -1)
                    {
                        MessageView.AddMessage("Oops!  You have triggered an alarm!", Color.Red);
                        DoSetAlert(null, ClassSystem.ALERT_RED);
                    }
                }
            }
            DoEndPlayerTurn();
        }
        //-------------------------------------
        public void OnEnterPortal()
        {
            int Area;

            if (AttemptNodeAccess())
            {
                ClassGameSound.PlayGameSound(ClassGameSound.SOUND_ENTERPORTAL);
                // From an area's in-portal the player goes to the previous area's out-portal, and
                // from any other portal to the next area's in-portal. At the first or last area
                // there is no such area, but the turn still ends.
                Area = GameGlobals.Character.System.AreaList.FindIndex((ClassArea A) => A == GameGlobals.Character.CurrentNode.ParentArea);
                if (GameGlobals.Character.CurrentNode == GameGlobals.Character.CurrentNode.ParentArea.AreaPortalIn)
                {
                    Area--;
                    if (Area >= 0)
                    {
                        ClassArea T = GameGlobals.Character.System.AreaList[Area];
                        DoEnterNode(T.AreaPortalOut, -2);
                    }
                }
                else
                {
                    Area++;
                    if (Area < GameGlobals.Character.System.AreaList.Count)
                    {
                        ClassArea T = GameGlobals.Character.System.AreaList[Area];
                        DoEnterNode(T.AreaPortalIn, -2);
                    }
                }
            }
            DoEndPlayerTurn();
        }
        //-------------------------------------
        public void OnViewChar()
        {
            // The character and deck dialogs hand off to each other through these callbacks.
            new ClassCharacterDialog(this, new ClassCharacterDialog.Callback(OnViewDeck));
        }
        //-------------------------------------
        private void OnViewCharacterA(int i)
        {
            OnViewChar();
        }
        //-------------------------------------
        public void OnViewDeck()
        {
            GameGlobals.ShowDeckBox(this, new ClassDeckDialog.Callback(OnViewCharacterA));
        }
        //-------------------------------------
        public void OnViewContract()
        {
            int Status;
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(440, 60, 400, 600), null, Color.Black, Color.LightGray, ClassMessageBox.MB_OK, this, null, null);
            MB.AddMessage("Contract Details", new Vector2(125, 10), Color.Black);
            MB.AddMessage(GameGlobals.Character.Contract.GetDescriptiveText().ToString(), new Vector2(5, MB.GetNextY() + 20), Color.Black);
            string Txt = "";
            string Task = "";
            Color Col = Color.Gray;
            // Colors the task text by contract status: red for failure, dark blue for partial and
            // green for success.
            Status = ClassContract.GetContractStatus(ref Txt, ref Task, true, false);
            switch (Status)
            {
            case -1 : Col = Color.Red; break;
            case 0 : Col = Color.DarkBlue; break;
            case 1 : Col = Color.Green; break;
            }
            MB.AddMessage(Task, new Vector2(10, MB.GetNextY() + 20), Col);
            MB.AddMessage(Txt, new Vector2(135, MB.GetNextY() + 10), Col);
        }
        //-------------------------------------
        public void OnViewIce()
        {
            if (GameGlobals.Character.TargettedICE == null)
                return;
            ClassICE I = GameGlobals.Character.TargettedICE;
            ClassMessageBox MB = new ClassMessageBox(new Rectangle(490, 185, 300, 300), "", Color.Black, Color.LightGray, ClassMessageBox.MB_OK, this, null, null);
            MB.AddIndexedImage(GameGlobals.ICEImages, I.Image, new Vector2(5, 5));
            MB.AddMessage(string.Format("Name: {0}", I.Name), new Vector2(45, 5), Color.Black);
            MB.AddMessage(string.Format("Type: {0}", I.GetTypeString()), new Vector2(45, MB.GetNextY()), Color.Black);
            // The rating stays hidden until the ICE is analyzed. Damage is the missing health
            // times HEALTH_INCREMENT as a percent.
            MB.AddMessage(string.Format("Rating: {0}", I.Analyzed ? I.Rating.ToString() : "UNKNOWN"), new Vector2(45, MB.GetNextY()), Color.Black);
            MB.AddMessage(string.Format("{0}% damaged", (GameGlobals.MAX_HEALTH - I.Health) * GameGlobals.HEALTH_INCREMENT), new Vector2(45, MB.GetNextY()), Color.Black);
            if (I.SlowLevel > 0)
                MB.AddMessage("Slowed", new Vector2(45, MB.GetNextY()), Color.Black);
            if (I.ConfusionLevel > 0)
                MB.AddMessage("Confused", new Vector2(45, MB.GetNextY()), Color.Black);
            if (I.WeakenLevel > 0)
                MB.AddMessage("Weakened", new Vector2(45, MB.GetNextY()), Color.Black);
            if (I.VirusLevel > 0)
                MB.AddMessage("Infected", new Vector2(45, MB.GetNextY()), Color.Black);
            MB.AddMessage(I.GetNotes(), new Vector2(5, MB.GetNextY() + 25), Color.Black);
        }
        //-------------------------------------
        public void OnScan()
        {
            // These shortcuts look up a loaded program by class: scan 17, silence 5, evaluate 18,
            // smoke 9, medic 11, relocate 15, decrypt 19. They hand it to DoRunProgram or report
            // that none is loaded.
            ClassProgram P = GameGlobals.Character.FindProgram(17, true);
            if (P == null)
            {
                MessageView.AddMessage("No Scan program loaded.", Color.Red);
                return;
            }
            DoRunProgram(P);
        }
        //-------------------------------------
        public void OnSilence()
        {
            ClassProgram P = GameGlobals.Character.FindProgram(5, true);
            if (P == null)
            {
                MessageView.AddMessage("No Silence program is loaded.", Color.Orange);
                return;
            }
            DoRunProgram(P);
        }
        //-------------------------------------
        public void OnEvaluate()
        {
            ClassProgram P = GameGlobals.Character.FindProgram(18, true);
            if (P == null)
                GameGlobals.DeckerMessageBox("No Evaluate program loaded.", this);
            else
                DoRunProgram(P);
        }
        //-------------------------------------
        public void OnSmoke()
        {
            ClassProgram P = GameGlobals.Character.FindProgram(9, true);
            if (P == null)
            {
                MessageView.AddMessage("No Smoke program is loaded.", Color.Orange);
                return;
            }
            DoRunProgram(P);
        }
        //-------------------------------------
        public void OnMedic()
        {
            ClassProgram P = GameGlobals.Character.FindProgram(11, true);
            if (P == null)
                GameGlobals.DeckerMessageBox("No Medic program is loaded.", this);
            else
                DoRunProgram(P);
        }
        //-------------------------------------
        public void OnRelocate()
        {
            ClassProgram P = GameGlobals.Character.FindProgram(15, true);
            if (P == null)
                GameGlobals.DeckerMessageBox("No Relocate program is loaded.", this);
            else
                DoRunProgram(P);
        }
        //-------------------------------------
        public void OnDecrypt()
        {
            ClassProgram P = GameGlobals.Character.FindProgram(19, true);
            if (P == null)
                GameGlobals.DeckerMessageBox("No Decrypt program loaded.", this);
            else
                DoRunProgram(P);
        }
        //-------------------------------------
        public void DoEnterNode(ClassNode Node, int DirFrom)
        {
            // Places the player by the entry side before switching nodes. DirFrom -2 comes from
            // portals, and decoys are placed the same way.
            Node.ChooseLocation(ref GameGlobals.Character.NodeLoc, DirFrom);
            GameGlobals.Character.CurrentNode = Node;
            for (int i = 0; i < GameGlobals.Character.DecoyCount; i++)
                Node.ChooseLocation(ref GameGlobals.Character.DecoyLocation[i], DirFrom);
            // The target and the deceive record belong to the old node, so both are reset.
            GameGlobals.Character.TargettedICE = null;
            UpdateTarget();
            GameGlobals.Character.HighestDeceivedICE = 0;
            GameGlobals.Character.CurrentNode.Mapped = true;
            // With mapper hardware, entering a node also maps its up to four neighbours.
            if (GameGlobals.Character.Hardware[ClassCharacter.HW_MAPPER] > 0)
            {
                for (int i = 0; i < 4; i++)
                    if (GameGlobals.Character.CurrentNode.AdjNode[i] != null)
                        GameGlobals.Character.CurrentNode.AdjNode[i].Mapped = true;
            }
            // Rebuilds the local ICE list from the system list, clearing each ICE's accessed and
            // bypassed marks. A traced character makes them hostile at once.
            GameGlobals.Character.CurrentICEList.Clear();
            foreach (ClassICE I in GameGlobals.Character.System.IceList)
            {
                if (I.CurrentNode == Node)
                {
                    GameGlobals.Character.CurrentICEList.Add(I);
                    I.WasAccessed = false;
                    I.Bypassed = false;
                }
            }
            if (GameGlobals.Character.Traced)
            {
                MarkIceAsHostile();
            }
            UpdateNodeAccessButtons();
            Txt.AppendFormat("Entering Node {0}", Node.Name);
            MessageView.AddMessage(Txt, Color.Black);
            NodeName.Text = Node.Name;
            UpdateControls();
        }
        //-------------------------------------
        public void OnQuickLoad()
        {
        }
        //-------------------------------------
        public void OnQuickSave()
        {
        }
        //-------------------------------------
        public static void MarkIceAsHostile()
        {
            // Every ICE in the player's node loses its bypass. Apart from State 5, Types 0, 2 and
            // 3 become 17 at home or 19 heading home, and other types become 18. All three values
            // have bit 16 set, which the (State & 16) tests elsewhere read.
            foreach (ClassICE I in GameGlobals.Character.CurrentICEList)
            {
                I.Bypassed = false;
                if (I.State != 5)
                {
                    if ((I.Type == 0) || (I.Type == 2) || (I.Type == 3))
                    {
                        if (I.CurrentNode == I.HomeNode)
                            I.State = 17;
                        else
                        {
                            I.State = 19;
                            I.TargetNode = I.HomeNode;
                        }
                    }
                    else
                        I.State = 18;
                }
            }
        }
    }
}
