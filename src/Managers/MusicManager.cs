/*
 * Plays a list of songs one after another and can draw the current song's title and artist for a
 * few seconds after each start. Initialize must come first, since LoadContent and AddSong load
 * through the stored content manager. Songs, titles and artists are parallel lists kept in step by
 * AddSong and indexed by current. Update counts down the notice and, whenever the media player is
 * stopped, starts the next song.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Managers
{
    /// <summary>
    /// A playlist that moves on to the next song by itself when one ends, with an optional
    /// notice of the title and artist while a song starts.
    /// </summary>
    public static class MusicManager
    {
        public static bool ForceFirstSong;
        public static Color ArtistColor = Color.White;
        public static Color TitleColor = Color.White;
        public static Vector2 NotifyPosition;
        public static bool ShowNotify;

        const double NOTIFY_SECONDS = 4;

        static ContentManager content;
        static SpriteFont font;
        static List<Song> songs = new List<Song>();
        static List<string> titles = new List<string>();
        static List<string> artists = new List<string>();
        /// <summary>
        /// -1 until the first song starts; after that, the index of the song last started.
        /// </summary>
        static int current = -1;
        static double notifyLeft;

        public static void Initialize(ContentManager contentManager)
        {
            content = contentManager;
        }

        public static void LoadContent()
        {
            font = content.Load<SpriteFont>("Fonts/BlueHighway20");
        }

        public static void AddSong(string assetPath, string title, string artist)
        {
            songs.Add(content.Load<Song>(assetPath));
            titles.Add(title);
            artists.Add(artist);
        }

        public static void Update(GameTime gameTime)
        {
            notifyLeft -= gameTime.ElapsedGameTime.TotalSeconds;
            if (songs.Count == 0 || MediaPlayer.State != MediaState.Stopped)
                return;
            // The first pick is song 0 when ForceFirstSong is set, otherwise random. After that
            // the index wraps, so with three songs, song 2 is followed by song 0.
            if (current < 0)
                current = ForceFirstSong ? 0 : new Random().Next(songs.Count);
            else
                current = (current + 1) % songs.Count;
            MediaPlayer.Play(songs[current]);
            notifyLeft = NOTIFY_SECONDS;
        }

        public static void Draw()
        {
            // Nothing is drawn before the first song or once NOTIFY_SECONDS have run out since the
            // last start.
            if (!ShowNotify || current < 0 || notifyLeft <= 0)
                return;
            SpriteBatch batch = ScreenManager.spriteBatch;
            Vector2 titleSize = font.MeasureString(titles[current]);
            Vector2 artistSize = font.MeasureString(artists[current]);
            batch.Begin();
            batch.DrawString(font, titles[current], NotifyPosition - new Vector2(titleSize.X / 2, 0), TitleColor);
            batch.DrawString(font, artists[current], NotifyPosition + new Vector2(-artistSize.X / 2, titleSize.Y), ArtistColor);
            batch.End();
        }
    }
}
