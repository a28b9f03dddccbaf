/*
 * Loads sound effects through the game's content manager and plays a fresh instance per request,
 * so the same effect can overlap itself. Each effect is reachable by name and, if given a
 * non-negative number, by number; its volume is stored per effect. Instances are tracked in
 * playing so StopAll can silence them, and finished ones are dropped at each new play.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Managers
{
    /// <summary>
    /// Sound effects registered by name and by number. Volume is given on a 0-100 scale; a number
    /// or name never added plays nothing.
    /// </summary>
    public static class SoundManager
    {
        static ContentManager content;
        static Dictionary<string, SoundEffect> byName = new Dictionary<string, SoundEffect>();
        static Dictionary<int, SoundEffect> byNumber = new Dictionary<int, SoundEffect>();
        static Dictionary<SoundEffect, float> volumes = new Dictionary<SoundEffect, float>();
        static List<SoundEffectInstance> playing = new List<SoundEffectInstance>();

        public static void Initialize(Game game)
        {
            content = game.Content;
        }

        public static void AddSound(string assetPath, string name)
        {
            // Number -1 leaves the sound out of the numbered table, at full volume.
            AddSound(assetPath, -1, name, 100f);
        }

        public static void AddSound(string assetPath, int number, string name, float volume)
        {
            SoundEffect effect = content.Load<SoundEffect>(assetPath);
            byName[name] = effect;
            if (number >= 0)
                byNumber[number] = effect;
            // The 0-100 scale becomes 0..1 and is clamped: 50 gives 0.5, and 150 gives 1.
            volumes[effect] = MathHelper.Clamp(volume / 100f, 0f, 1f);
        }

        public static void PlaySound(string name)
        {
            SoundEffect effect;
            if (byName.TryGetValue(name, out effect))
                Play(effect);
        }

        public static void PlaySound(int number)
        {
            SoundEffect effect;
            if (byNumber.TryGetValue(number, out effect))
                Play(effect);
        }

        static void Play(SoundEffect effect)
        {
            // Pruning stopped instances here keeps the list from growing with every sound played.
            playing.RemoveAll(i => i.State == SoundState.Stopped);
            SoundEffectInstance inst = effect.CreateInstance();
            inst.Volume = volumes[effect];
            inst.Play();
            playing.Add(inst);
        }

        public static void StopAll()
        {
            foreach (SoundEffectInstance inst in playing)
                inst.Stop();
            playing.Clear();
        }
    }
}
