using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Managers;
using System.IO;

namespace CyberDeck
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class CyberDeckGame : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        InputManager inputManager;

        // Global Resolution.
        public static int Adjust = 0;

        /// <summary>
        /// Reads the save file in the order WriteAdjust writes it: the border line, five tutorial
        /// lines, then the major and minor version lines. The first parse is outside any try, so a
        /// bad or missing border line throws to the caller, and the rest is never read.
        /// </summary>
        public static void ReadAdjust(StreamReader sr)
        {
            // Make global so set before screens load.
            CyberDeckGame.Adjust = int.Parse(sr.ReadLine());

            // Do tutorial.
            try
            {
                // An older save can end after the border line. All five steps then reset to zero.
                // A parse error partway through leaves the earlier steps set and the later ones
                // unchanged, because the catch is empty.
                if (sr.EndOfStream==false)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        GameData.TutorialSteps[i] = int.Parse(sr.ReadLine());
                    }
                }
                else
                {
                    for (int i = 0; i < 5; i++)
                    {
                        GameData.TutorialSteps[i] = 0;
                    }
                }
            }
            catch
            {
            }

            // Check for new version of game, version was saved to save file.
            try
            {
                // This runs even if the tutorial block failed, but the reader may then sit
                // mid-file and parse a tutorial value as the major version.
                if (sr.EndOfStream == false)
                {
                    int major = int.Parse(sr.ReadLine());
                    int minor = int.Parse(sr.ReadLine());
                    // Only an older saved version counts as updated. For example, a saved 1.5
                    // against a current 1.6 sets Updated, while a saved 1.6 or 2.0 leaves it as it
                    // was.
                    if (major < GameGlobals.MAJORVERSION || (major == GameGlobals.MAJORVERSION && minor < GameGlobals.MINORVERSION))
                    {
                        // Yes, updated.
                        GameGlobals.Updated = true;
                    }
                }
                else
                {
                    // Yes, update.
                    GameGlobals.Updated = true;
                }
            }catch{
            }
        }

        /// <summary>
        /// The write order must stay in step with ReadAdjust. Adding or moving a line here shifts
        /// every later value read back.
        /// </summary>
        public static void WriteAdjust(StreamWriter sw)
        {
            sw.WriteLine(CyberDeckGame.Adjust);
            for (int i = 0; i < 5; i++)
            {
                sw.WriteLine(GameData.TutorialSteps[i]);
            }
            sw.WriteLine((int)GameGlobals.MAJORVERSION);
            sw.WriteLine((int)GameGlobals.MINORVERSION);
        }

        RenderTarget2D renderTarget;

        public CyberDeckGame()
            : base()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.IsFullScreen = true;
            // The back buffer size matches the render target in Initialize. Changing one without
            // the other distorts the final scaled draw.
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferredBackBufferWidth = 1280;

            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            Components.Add(
                new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this)
                );

            // Create an InputManager object
            inputManager = new InputManager();

            // Set the initial information in the Screen Manager
            ScreenManager.Initialize(graphics.GraphicsDevice, inputManager, this);

            // Set the initial information in Sound Manager.
            SoundManager.Initialize(this);

            // Set the initial information in Music Manager
            MusicManager.Initialize(Content);

            // Set the initial information in Picture Manager.
            PictureManager.Initialize(this);

            // base.Initialize calls LoadContent, so the pictures and fonts exist before the logo
            // screen is created below.
            base.Initialize();

            LogoScreen firstScreen = new LogoScreen();
            firstScreen.Initialize();

            ScreenManager.AddScreen(firstScreen);

            // The render target has the same 1280 by 720 size as the back buffer, so every screen
            // draws in one fixed coordinate space whatever the border is.
            renderTarget = new RenderTarget2D(graphics.GraphicsDevice, 1280, 720);
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Pictures
            PictureManager.AddPicture(@"Controller/Start", "Start");
            PictureManager.AddPicture(@"Controller/facebutton_a", "A");
            PictureManager.AddPicture(@"Controller/facebutton_b", "B");
            PictureManager.AddPicture(@"Controller/facebutton_x", "X");
            PictureManager.AddPicture(@"Controller/facebutton_y", "Y");
            PictureManager.AddPicture(@"Controller/left_trigger", "LeftTrigger");
            PictureManager.AddPicture(@"Controller/right_trigger", "RightTrigger");
            PictureManager.AddPicture(@"Controller/d-pad", "D-Pad");

            PictureManager.AddPicture(@"ScreenImages/Fade", "Fade");
            PictureManager.AddPicture(@"ScreenImages/LargerDeck", "Matrix");
            PictureManager.AddPicture(@"ScreenImages/ScreenAdjust", "Adjust");
            PictureManager.AddPicture(@"ScreenImages/HomeBack", "HomeBack");
            PictureManager.AddPicture(@"ScreenImages/HomeScreen", "HomeView");
            PictureManager.AddPicture(@"Options/OptionsScreen", "OptionsView");
            PictureManager.AddPicture(@"ScreenImages/CharacterScreen", "CharacterScreen");

            PictureManager.AddPicture(@"Character/Characters", "Character");
            PictureManager.AddPicture(@"ICE/ICE", "Ice");
            PictureManager.AddPicture(@"MatrixView/BioCover", "BioCover");
            PictureManager.AddPicture(@"MatrixView/TraceCover", "TraceCover");
            PictureManager.AddPicture(@"HomeView/DeckDialogButtons", "DeckDialog");
            PictureManager.AddPicture(@"HomeView/ProjectDialogButtons", "ProjectDialog");
            PictureManager.AddPicture(@"HomeView/RestDialogButtons", "RestDialog");
            PictureManager.AddPicture(@"MainMenu/MainMenu", "MainMenu");
            PictureManager.AddPicture(@"Buttons/MainMenuButtons", "MainMenuButtons");
            PictureManager.AddPicture(@"Buttons/TutorialMenuButtons", "TutMenuButtons");
            PictureManager.AddPicture(@"Node/NODES", "Nodes");
            PictureManager.AddPicture(@"Node/line_ns", "NodeNS");
            PictureManager.AddPicture(@"Node/line_ew", "NodeEW");
            PictureManager.AddPicture(@"Node/MISC", "Misc");
            PictureManager.AddPicture(@"MapView/Nodes16", "MapNode");
            PictureManager.AddPicture(@"MapView/SpecialNodes16", "SpecialMap");
            PictureManager.AddPicture(@"MapView/MapLineNS", "MapLineNS");
            PictureManager.AddPicture(@"MapView/MapLineEW", "MapLineEW");
            PictureManager.AddPicture(@"Clock/Numbers", "Numbers");
            PictureManager.AddPicture(@"Software/Software", "Software");
            PictureManager.AddPicture(@"Buttons/Buttons", "Buttons");

            PictureManager.AddPicture(@"MsgBox/UpperLeft", "UpperLeft");
            PictureManager.AddPicture(@"MsgBox/UpperRight", "UpperRight");
            PictureManager.AddPicture(@"MsgBox/LowerLeft", "LowerLeft");
            PictureManager.AddPicture(@"MsgBox/LowerRight", "LowerRight");
            PictureManager.AddPicture(@"MsgBox/LeftSide", "LeftSide");
            PictureManager.AddPicture(@"MsgBox/TopSide", "TopSide");
            PictureManager.AddPicture(@"MsgBox/RightSide", "RightSide");
            PictureManager.AddPicture(@"MsgBox/BottomSide", "BottomSide");
            
            // These lists are built from pictures that were loaded above, so GetPicture must come
            // after the matching AddPicture. The two numbers give how the sheet is divided.
            GameGlobals.ICEImages = new ClassImageList(
                PictureManager.GetPicture("Ice"), 10, 8);
            GameGlobals.CharImages = new ClassImageList(
                PictureManager.GetPicture("Character"), 17, 1);
            GameGlobals.NodeBackgrounds = new ClassImageList(
                PictureManager.GetPicture("Nodes"), 8, 1);
            GameGlobals.MiscNodeImages = new ClassImageList(
                PictureManager.GetPicture("Misc"), 5, 1);
            GameGlobals.ClockImages = new ClassImageList(
                PictureManager.GetPicture("Numbers"), 10, 1);
            GameGlobals.NodeImages = new ClassImageList(
                PictureManager.GetPicture("MapNode"), 8, 1);
            GameGlobals.SpecialNodeImages = new ClassImageList(
                PictureManager.GetPicture("SpecialMap"), 6, 1);
            GameGlobals.SoftwareImages = new ClassImageList(
                PictureManager.GetPicture("Software"), 52, 1);
            GameGlobals.ButtonImages = new ClassImageList(
                PictureManager.GetPicture("Buttons"), 8, 11);
            GameGlobals.DeckDlgButtons = new ClassImageList(
                PictureManager.GetPicture("DeckDialog"), 1, 11);
            GameGlobals.ProjDlgButtons = new ClassImageList(
                PictureManager.GetPicture("ProjectDialog"), 1, 13);
            GameGlobals.RestDlgButtons = new ClassImageList(
                PictureManager.GetPicture("RestDialog"), 1, 11);
            GameGlobals.MainMenuButtons = new ClassImageList(
                PictureManager.GetPicture("MainMenuButtons"), 1, 8);
            GameGlobals.TutorialMenuButtons = new ClassImageList(
                PictureManager.GetPicture("TutMenuButtons"), 1, 8);
            // The fonts are stored globally so that screens created later can draw text without
            // reaching the content manager.
            GameGlobals.fnt = Content.Load<SpriteFont>("Fonts/BlueHighway20");
            GameGlobals.largerFnt = Content.Load<SpriteFont>("Fonts/Berylium28");        

            SoundManager.AddSound(@"Sounds/Keyboard", "Type");

            ClassGameSound.LoadSounds();

            // Music Manager Code

            // Load songs into Music Manager
            MusicManager.LoadContent();
            // The playlist does not have to start on its first song.
            MusicManager.ForceFirstSong = false;
            // Set the color for the artist name that slides in
            MusicManager.ArtistColor = Color.DarkBlue;

            // Set the color for your game's title
            MusicManager.TitleColor = Color.LightGreen;

            // Optional: Set the ActionSafe notification for monitors and LCDs
            MusicManager.NotifyPosition = new Vector2(640f, 50f);
            // The notification position is set even though ShowNotify is off, so turning it on
            // needs no other change.
            MusicManager.ShowNotify = false;

            // Add songs
            MusicManager.AddSong(@"Music/CutRun", "Cut and Run", "Kevin MacLeod");
            MusicManager.AddSong(@"Music/CutDry", "Cut and Dry", "Kevin MacLeod");
            MusicManager.AddSong(@"Music/Mvmt", "Movement Proposition", "Kevin MacLeod");
            MusicManager.AddSong(@"Music/Breakdown", "Breakdown", "Kevin MacLeod");
            MusicManager.AddSong(@"Music/Kick", "Kick Shock", "Kevin MacLeod");
            MusicManager.AddSong(@"Music/RisingGame", "Rising Game", "Kevin MacLeod");
            MusicManager.AddSong(@"Music/Griphop", "Griphop", "Kevin MacLeod");
            MusicManager.AddSong(@"Music/HandBalance", "Hand Balance Redux", "Kevin MacLeod");
            MusicManager.AddSong(@"Music/ShinyTech2", "Shiny Tech II", "Kevin MacLeod");
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Game logic, input and music pause while the platform guide is open. base.Update
            // below still runs, so the gamer services component keeps updating.
            if (!Guide.IsVisible)
            {
                // Check if tutorial step was completed.
                if (ClassTutorial.CheckStep != null)
                {
                    // CheckStep is a delegate that may be unset when no tutorial step is active,
                    // hence the null check.
                    ClassTutorial.CheckStep();
                }

                // Check Input Manager for new input.
                inputManager.Update();

                // Send input to Screens
                ScreenManager.Update(gameTime);

                // Music
                MusicManager.Update(gameTime);

                // Player Update (needed for Character images).
                Player.Update(gameTime);
            }

            // This is needed because of console quirks.
            try
            {
                // Any exception from the components is dropped here so that a single frame's
                // failure does not end the game.
                base.Update(gameTime);
            }
            catch
            {
            }

        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Render off-screen image of game.
            graphics.GraphicsDevice.SetRenderTarget(renderTarget);
            
            // Send Draw to current Screen.
            ScreenManager.Draw(gameTime);

            // Display Song values in Notify for Music.
            MusicManager.Draw();

            // This is called while the render target is still set, so anything drawn by components
            // lands in the off-screen image and is scaled with it.
            base.Draw(gameTime);

            // Draw off-screen image of game to actual screen
            graphics.GraphicsDevice.SetRenderTarget(null);
            // The target is switched back before clearing, so only the real back buffer turns
            // black and the finished game image stays intact.
            base.GraphicsDevice.Clear(Color.Black);
            
            // Draw the image adjusted for resolution.
            ScreenManager.spriteBatch.Begin();
            // The screen is cleared to black and the off-screen image is drawn inset, with the
            // side borders twice the top and bottom ones. For example, Adjust 10 gives x 20, y 10,
            // width 1240 and height 700. A negative Adjust draws past the screen edges, and Adjust
            // 320 or more gives zero or negative width.
            ScreenManager.spriteBatch.Draw(renderTarget, new Rectangle(
                CyberDeckGame.Adjust*2,
                CyberDeckGame.Adjust*1,
                1280-CyberDeckGame.Adjust*4,
                720-CyberDeckGame.Adjust*2), Color.White);
            ScreenManager.spriteBatch.End();
        }
    }
}
