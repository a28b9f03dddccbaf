/*
 * The home screen offers eight menu entries that the player moves through with the gamepad:
 * character and deck view, contracts, shop, projects, rest, matrix run and options. Update moves a
 * highlight over the entries and, on A, runs the chosen entry's callback, most of which open a
 * dialog over this screen. Shop purchases go through OnShopPurchase, which may stop at a yes/no
 * box and park the shop index in BuyIndex for CompletePurchase or OnCancelChip to finish, then
 * reopen the shop. OnMatrix needs an accepted contract; it builds a new system, resets the per-run
 * character state and enters at the portal, or at the CPU when the player takes a backdoor.
 */
using System;
using System.Text;
using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CyberDeck
{
    internal class ClassHomeView : Screen
    {
        /// <summary>
        /// Reused buffer for the hardware refund message; it is emptied after each use so messages
        /// do not pile up.
        /// </summary>
        StringBuilder txt = new StringBuilder(100);
        ClassButton[]Buttons;
        /// <summary>
        /// Highlight offsets for each menu entry, in the same order as Buttons; they are relative
        /// to the HomeView panel origin (397,140).
        /// </summary>
        Vector2[]SelectPos;
        int SelectedIndex;
        /// <summary>
        /// Kept so the backdoor callbacks can enter the first node after the yes/no box closes.
        /// </summary>
        ClassMatrixView CMV;
        /// <summary>
        /// Shop list index stored before a yes/no box, read later by CompletePurchase or
        /// OnCancelChip.
        /// </summary>
        int BuyIndex;

        public ClassHomeView()
        {
            SelectPos = new Vector2[] {
                new Vector2(96,66),
                new Vector2(96,107),
                new Vector2(96,147),
                new Vector2(96,187),
                new Vector2(96,228),
                new Vector2(96,268),
                new Vector2(96,309),
                new Vector2(96,350),
            };
            // The rectangles are empty because these buttons are never clicked; Update fires them
            // only through DoAction by index, so this order must match SelectPos.
            Buttons = new ClassButton[8] {
                new ClassButton(new Rectangle(0,0,0,0), OnViewCharacter, false),
                new ClassButton(new Rectangle(0, 0, 0, 0), OnViewDeck, false),
                new ClassButton(new Rectangle(0, 0, 0, 0), OnViewContracts, false),
                new ClassButton(new Rectangle(0, 0, 0, 0), OnShop, false),
                new ClassButton(new Rectangle(0, 0, 0, 0), OnProjects, false),
                new ClassButton(new Rectangle(0, 0, 0, 0), OnRest, false),
                new ClassButton(new Rectangle(0, 0, 0, 0), OnMatrix, false),
                new ClassButton(new Rectangle(0, 0, 0, 0), OnOptions, false)
                    };
            foreach (ClassButton B in Buttons)
                B.Enable(true);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            ScreenManager.spriteBatch.Begin();
            ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("HomeBack"), Vector2.Zero, Color.White);
            ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("HomeView"), new Vector2(397, 140), Color.White);
            // For example, SelectedIndex 2 draws image 82 at (96,147)+(397,140) = (493,287).
            GameGlobals.ButtonImages.DrawImage(ScreenManager.spriteBatch, 82, SelectPos[SelectedIndex] + new Vector2(397, 140));
            ScreenManager.spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            InputManager m = ScreenManager.inputManager;
            if (m.GPDown() == true)
            {
                // Wraps down from the last entry: (7+1)%8 = 0.
                SelectedIndex = (SelectedIndex+1)%8;
            }
            else if (m.GPUp() == true)
            {
                // Wraps up from the first entry: 0-1 = -1, plus 8 gives 7.
                SelectedIndex--;
                if (SelectedIndex < 0) SelectedIndex += 8;
            }
            // Movement is handled first, so an A press in the same frame acts on the newly
            // selected entry; the return skips the B check.
            if (m.GPPressed(Microsoft.Xna.Framework.Input.Buttons.A) == true)
            {
                Buttons[SelectedIndex].DoAction();
                return;
            }
            if(m.GPPressed(Microsoft.Xna.Framework.Input.Buttons.B) == true)
            {
                // Only the yes answer has a callback, so no leaves the screen as it is.
                new ClassMessageBox(new Rectangle(440,260,400,200), "Exiting will lose any saved data.\nContinue?", Color.Black, Color.LightGray, ClassMessageBox.MB_YESNO, this, ExitMenu, null);
            }
        }

        void ExitMenu()
        {
            //Reset Appicaion to main menu
            GameGlobals.Character = null;
            // The character is cleared before GoPrevious, so nothing from this session stays
            // reachable through GameGlobals.
            GoPrevious();
        }

        void OnViewCharacter()
        {
            // The dialog's callback opens the deck box, and the deck box calls back into
            // OnViewCharacterA, so the two views hand over to each other.
            new ClassCharacterDialog(this, OnViewDeck);
        }

        /// <summary>
        /// Adapter matching the deck box callback's int signature; the argument is ignored.
        /// </summary>
        void OnViewCharacterA(int a)
        {
            OnViewCharacter();
        }

        void OnViewDeck()
        {
            GameGlobals.ShowDeckBox(this, OnViewCharacterA);
        }

        void OnViewContracts()
        {
            // Only one contract can be held at a time.
            if (GameGlobals.Character.Contract != null)
            {
                GameGlobals.DeckerMessageBox("You have currently accepted a contract.\nComplete it before accepting another.", this);
                return;
            }
            if (GameGlobals.Character.Contracts.Count == 0)
            {
                new ClassMessageBox(new Rectangle(440, 260, 400, 200), "There are no contracts currently available.", Color.Black, Color.LightGray, ClassMessageBox.MB_OK, this, null, null);
                return;
            }
            ClassContractSelection D = new ClassContractSelection(new Rectangle(150, 50, 980, 620), this);
            // The five column widths add up to 100.
            D.CreateColumns(new string[] { "Type", "Difficulty", "Target", "Deadline", "Pay" }, new int[] { 26, 13, 35, 13, 13 }, new ClassContractSelection.Alignment[] { ClassContractSelection.Alignment.Left, ClassContractSelection.Alignment.Center, ClassContractSelection.Alignment.Center, ClassContractSelection.Alignment.Center, ClassContractSelection.Alignment.Center });
            for(int i = 0; i < GameGlobals.Character.Contracts.Count; i++)
            {
                ClassContract C = GameGlobals.Character.Contracts[i];
                // Difficulty is shown times 5 as a percent, for example 7 becomes "35%"; the row
                // tag i is the index that OnAcceptContract receives.
                D.AddRow(new string[] { C.GetTypeText(), string.Format("{0}%", C.Difficulty*5), string.Format("{0} ({1})", C.CorporationName, C.SystemSize), string.Format("{0} day(s)", C.DaysLeft), C.Pay.ToString()}, i);
            }
            D.SetColors(Color.LightGray, Color.Black, Color.White, Color.Gray);
            D.AddButtons("Accept", OnAcceptContract, "Cancel", null, null, null, null, null);
            D.Display();
        }

        void OnAcceptContract(int index)
        {
            // The chosen contract is referenced, not removed from the Contracts list.
            GameGlobals.Character.Contract = GameGlobals.Character.Contracts[index];
            if (GameGlobals.Character.Contract.Type == ClassContract.CONTRACT_TYPE.CONT_RUN_PROGRAM)
            {
                ClassProgram P = new ClassProgram();
                // Run-program contracts add a class 25 program whose rating comes from integer
                // division: Corporation 7 gives (7+4)/5 = 2, Corporation 0 gives 0.
                P.GetInitValues(25, ((GameGlobals.Character.Contract.Corporation + 4) / 5));
                GameGlobals.Character.Software.Add(P);
            }
        }

        void OnShopPurchase(int index)
        {
            ClassShopItem I = GameGlobals.Character.ShopList[index];
            // Each branch finishes by reopening the shop or by leaving a message box whose
            // callback reopens it.
            switch(I.Type)
            {
                case ClassCharacter.IT_SOFTWARE: //software
                    // Only a program of the same class with an equal or higher rating stops the
                    // purchase; a lower-rated one lets the loop continue and the buy goes ahead.
                    foreach(ClassProgram P in GameGlobals.Character.Software)
                    {
                        if (P.Class == I.SubType)
                        {
                            if(P.Rating == I.Rating)
                            {
                                // The shop is reopened first, so the message box appears over it.
                                ClassShopScreen SS = new ClassShopScreen(new Rectangle(200, 90, 880, 540), this, OnShopPurchase);
                                SS.Display();
                                GameGlobals.DeckerMessageBox("You already own this type of program.", this);
                                return;
                            }
                            if(P.Rating > I.Rating)
                            {
                                BuyIndex = index;
                                new ClassMessageBox(new Rectangle(440, 310, 400, 100), "You already have a stronger version.  Do you still want to buy?", Color.Black, Color.LightGray, ClassMessageBox.MB_YESNO, this, CompletePurchase, null);
                                return;
                            }
                        }
                    }
                    // Credits are deducted here without a balance check.
                    GameGlobals.Character.Credits -= I.Price;
                    ClassProgram Pg = new ClassProgram();
                    Pg.GetInitValues(I.SubType, I.Rating);
                    GameGlobals.Character.Software.Add(Pg);
                    // Removing the item shifts later indices, so the shop is rebuilt from the new
                    // list.
                    GameGlobals.Character.ShopList.RemoveAt(index);
                    OnShop();
                    break;
                case ClassCharacter.IT_HARDWARE: //Hardware
                    // Hardware holds the owned rating per subtype; 0 means none is owned.
                    if (GameGlobals.Character.Hardware[I.SubType] >= I.Rating)
                    {
                        new ClassMessageBox(new Rectangle(490, 260, 300, 200), "You own this level of hardware or better.", Color.Black, Color.LightGray, ClassMessageBox.MB_OK, this, OnShop, null);
                        break;
                    }

                    // Yes clears the burning chips through OnCancelChip and reruns this purchase;
                    // no just reopens the shop.
                    if(I.SubType == ClassCharacter.HW_CHIP_BURNER && GameGlobals.Character.ChipBurning != null)
                    {
                        BuyIndex = index;
                        new ClassMessageBox(new Rectangle(490, 260, 300, 200), "You currently have chips cooking.\nIf you upgrade, it will destroy them.\nContinue?", Color.Black, Color.LightGray, ClassMessageBox.MB_YESNO, this, OnCancelChip, OnShop);
                        break;
                    }

                    int refund = 0;
                    if (GameGlobals.Character.Hardware[I.SubType] != 0)
                    {
                        // The refund is the price of the rating owned now; for example, upgrading
                        // from 2 to 3 adds the rating-2 price, then subtracts the full price of
                        // rating 3.
                        refund = ClassShopItem.GetHardwarePrice(I.SubType, GameGlobals.Character.Hardware[I.SubType]);
                        txt.AppendFormat("Hardware purchased.  You sold your old hardware for {0} credits.", refund);
                        GameGlobals.Character.Credits += refund;
                        new ClassMessageBox(new Rectangle(490, 260, 300, 200), txt.ToString(), Color.Black, Color.LightGray, ClassMessageBox.MB_OK, this, OnShop, null);
                        // Cleared so the next message does not append to this one.
                        txt.Length = 0;
                    }
                    GameGlobals.Character.Hardware[I.SubType] = I.Rating;
                    GameGlobals.Character.Credits -= I.Price;
                    GameGlobals.Character.ShopList.RemoveAt(index);
                    // After a refund, the refund box reopens the shop when it is closed.
                    if (refund == 0)
                        OnShop();
                    break;
                case ClassCharacter.IT_CHIP: //chip
                    // Chips follow the hardware rule: any owned rating equal or higher blocks the
                    // purchase.
                    if (GameGlobals.Character.Chip[I.SubType] >= I.Rating)
                    {
                        new ClassMessageBox(new Rectangle(490, 260, 300, 200), "You own this level of chip or better.", Color.Black, Color.LightGray, ClassMessageBox.MB_OK, this, OnShop, null);
                        return;
                    }
                    GameGlobals.Character.Chip[I.SubType] = I.Rating;
                    GameGlobals.Character.Credits -= I.Price;
                    GameGlobals.Character.ShopList.RemoveAt(index);
                    OnShop();
                    break;
            }
        }

        public void OnCancelChip()
        {
            GameGlobals.Character.ChipBurning = null;
            // With ChipBurning now null, the burner check passes and the stored purchase
            // completes.
            OnShopPurchase(BuyIndex);
        }

        void CompletePurchase()
        {
            // BuyIndex must still point at the same item, so ShopList must be unchanged between
            // the prompt and this call.
            ClassShopItem I = GameGlobals.Character.ShopList[BuyIndex];
            GameGlobals.Character.Credits -= I.Price;
            ClassProgram P = new ClassProgram();
            P.GetInitValues(I.SubType, I.Rating);
            GameGlobals.Character.Software.Add(P);
            GameGlobals.Character.ShopList.RemoveAt(BuyIndex);
            OnShop();
        }

        void OnShop()
        {
            ClassShopScreen S = new ClassShopScreen(new Rectangle(200, 90, 880, 540), this, OnShopPurchase);
            S.Display();
        }

        void OnProjects()
        {
            ClassProjectDialog P = new ClassProjectDialog(new Rectangle(340, 60, 600, 600), this);
            P.CreateColumns(new string[] { "Type", "Class", "Rating" }, new int[] { 40, 40, 20 }, new ClassProjectDialog.Alignment[] { ClassProjectDialog.Alignment.Left, ClassProjectDialog.Alignment.Center, ClassProjectDialog.Alignment.Center });
            P.SetColors(Color.LightGray, Color.Black, Color.White, Color.LightBlue);
            P.AddButtons("Press Button", null, "Close", null, null, null, null, null);
            foreach (ClassSource S in GameGlobals.Character.SourceCode)
            {
                // Type 0 rows are named as programs and other types as chips; the row tag is the
                // item's position in SourceCode.
                P.AddRow(new string[] { (S.Type == 0 ? "Program" : "Chip") ,  S.Type == 0 ? ClassProgram.GetProgramClassName(S.Class) : ClassShopItem.GetChipName(S.Class), S.Rating.ToString() }, GameGlobals.Character.SourceCode.IndexOf(S));
            }
            P.Display();
        }

        void OnRest()
        {
            new ClassRestDialog(this);
        }

        void OnMatrix()
        {
            // A run needs an accepted contract, since the system is generated from it.
            if (GameGlobals.Character.Contract == null)
            {
                GameGlobals.DeckerMessageBox("You have not accepted a contract.", this);
                return;
            }
            // This local shadows the field; the field is set next so the backdoor callbacks can
            // reach the view.
            ClassMatrixView CMV = new ClassMatrixView(this);
            ScreenManager.AddScreen(CMV);
            this.CMV = CMV;
            //Play sound
            ClassGameSound.PlayGameSound(ClassGameSound.SOUND_ENTERMATRIX);
            // A fresh system is generated on each run from the contract's corporation and system
            // size.
            GameGlobals.Character.System = new ClassSystem();
            GameGlobals.Character.System.Generate(GameGlobals.Character.Contract.Corporation, GameGlobals.Character.Contract.SystemSize, 0);
            // All per-run state is reset so nothing carries over from a previous run.
            GameGlobals.Character.RunFlags = 0;
            GameGlobals.Character.HealthMental = GameGlobals.MAX_HEALTH;
            GameGlobals.Character.HealthDeck = GameGlobals.MAX_HEALTH;
            GameGlobals.Character.TraceICE = null;
            GameGlobals.Character.TraceInitialTime = 0;
            GameGlobals.Character.TraceTurnsLeft = 0;
            GameGlobals.Character.TargettedICE = null;
            GameGlobals.Character.Traced = false;
            GameGlobals.Character.TransferProgram = null;
            GameGlobals.Character.TransferFile = null;
            GameGlobals.Character.ActiveScan = null;
            GameGlobals.Character.ActiveBoost = null;
            GameGlobals.Character.RunTime = 0;
            GameGlobals.Character.DecoyCount = 0;
            GameGlobals.Character.DamageMental = 0;
            GameGlobals.Character.DamageDeck = 0;
            if (GameGlobals.Character.defAttack != null)
                GameGlobals.Character.defAttack.LoadByDefault = true;
            // The load is computed before the active defenses are copied from the defaults.
            GameGlobals.Character.CalcCurrentLoad();//Calc current load to include equipment
            GameGlobals.Character.ActiveArmor = GameGlobals.Character.defArmor;
            GameGlobals.Character.ActiveShield = GameGlobals.Character.defShield;
            GameGlobals.Character.ActiveHide = GameGlobals.Character.defHide;
            GameGlobals.Character.ActiveReflect = GameGlobals.Character.defReflect;
            // The portal is the entry point unless a backdoor is used.
            ClassNode EN = GameGlobals.Character.System.PortalOut;
            GameGlobals.Character.CurrentNode = EN;
            GameGlobals.Character.OnRun = true;
            // The home screen stays hidden and inactive for the whole run.
            IsActive = false;
            DrawScreen = false;
            // The prompt is owned by the matrix view, which is kept hidden and inactive until one
            // of the two callbacks enters a node.
            if(GameGlobals.Character.Backdoor[GameGlobals.Character.Contract.Corporation] != 0)
            {
                new ClassMessageBox(new Rectangle(490,260,300,200), "You have a backdoor to this system.\nWould you like to use it?", Color.Black, Color.LightGray, ClassMessageBox.MB_YESNO, CMV, UseBackdoor, NoBackdoor);
                CMV.DrawScreen = false;
                CMV.IsActive = false;
                return;
            }

            // Without a backdoor, the portal is entered right away with the same -1 argument used
            // by both backdoor paths.
            CMV.DoEnterNode(EN, -1);
        }

        void UseBackdoor()
        {
	        //Enter at CPU
	        GameGlobals.Character.CurrentNode = GameGlobals.Character.System.SystemCPU;
            // Replaces the portal node set in OnMatrix with the system CPU before entering.
            CMV.DoEnterNode(GameGlobals.Character.CurrentNode, -1);
            IsActive = false;
            DrawScreen = false;
        }

        void NoBackdoor()
        {
	        //Enter at portal
	        GameGlobals.Character.CurrentNode = GameGlobals.Character.System.PortalOut;
            // Same as UseBackdoor, but the run starts from the portal.
            CMV.DoEnterNode(GameGlobals.Character.CurrentNode, -1);
            IsActive = false;
            DrawScreen = false;
        }

        void OnOptions()
        {
            new ClassOptionView(this);
        }
    }
}
