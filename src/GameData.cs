/*
 * Keeps a ten-entry high-score table in isolated storage and holds tutorial progress. Scores are
 * read and written as three lines per entry (gamer tag, character name, score in invariant
 * culture) through Player's isolated-file helpers, and a default table is written first if none
 * exists. UpdateScores computes a score from a character and replaces that player's entry, or the
 * lowest entry if the new score beats it. It then re-sorts highest first and saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;


namespace CyberDeck {
    /// <summary>
    /// Compares by Score only; HighToLow set to true puts larger scores first.
    /// </summary>
    public class ScoreSorter : IComparer<HighScore> {
        bool HighLow;
        public ScoreSorter(bool HighToLow) {
            HighLow = HighToLow;
        }
        public int Compare(HighScore a, HighScore b)
        {
            if (HighLow)
                return Comparer<int>.Default.Compare(b.Score, a.Score);
            else
                return Comparer<int>.Default.Compare(a.Score, b.Score);
        }
    }
    public struct HighScore {
        public string Tag;
        public string Character;
        public int Score;

        public HighScore(string GamerTag, string Char, int Points) {
            Tag = GamerTag;
            Character = Char;
            Score = Points;
        }
    }
    public static class GameData {
        static public string IsolatedContainerName = "CyberDeck";
        static public string ContainerName = "Cyberdeck";
        static public HighScore[] GlobalScores = new HighScore[10];
        /// <summary>
        /// Five tutorial step slots, all starting at -1.
        /// </summary>
        static public int[] TutorialSteps = new int[5] {-1,-1,-1,-1,-1};

        static public void ReadScores()
        {
            // Creating the table also writes it, so the read that follows finds a file.
            if (!Player.IsolatedFileExists("HighScores"))
                CreateHighScoreTable();
            Player.ReadIsolated("HighScores", ReadScores);
        }
        static public void ReadScores(StreamReader reader)
        {
            // Expects exactly 30 lines; a missing or non-numeric score line makes int.Parse throw.
            for (int i = 0; i < 10; i++)
            {
                string Tag = reader.ReadLine();
                string Character = reader.ReadLine();
                int Score = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                GlobalScores[i] = new HighScore(Tag, Character, Score);
            }
            // Sorting highest first keeps the lowest score at index 9, which UpdateScores relies
            // on.
            List<HighScore> SortList = GlobalScores.ToList();
            SortList.Sort(new ScoreSorter(true));
            GlobalScores = SortList.ToArray();
        }

        static public void WriteScores()
        {
            Player.WriteIsolated("HighScores", WriteScores);
        }

        static private void WriteScores(StreamWriter writer)
        {
            for (int i=0;i<10;i++) {
                writer.WriteLine(GlobalScores[i].Tag);
                writer.WriteLine(GlobalScores[i].Character);
                writer.WriteLine(GlobalScores[i].Score.ToString(CultureInfo.InvariantCulture));
            }
        }

        static private void CreateHighScoreTable()
        {
            for (int i = 0; i < 10; i++)
            {
                // The defaults descend from 110 to 20 in steps of 10: i=0 gives (10-0+1)*10 = 110
                // and i=9 gives 20.
                GlobalScores[i] = new HighScore("DeckRunner", "none", (10 - i + 1) * 10);
            }
            WriteScores();
        }

        static public void UpdateScores(ClassCharacter Character) {
            // Only signed-in players are scored, and a null character is ignored.
            if (!Player.SignedIn)
                return;

            if (Character == null)
                return;
            // The first part reduces to Lifestyle*200 because the RepLevel terms cancel. With
            // Lifestyle 2, 500 credits and six skills summing to 30, the score is 400 + 500 + 150
            // = 1050.
            int NewScore = (Character.RepLevel * 100) + (Character.Lifestyle * 100) + ((Character.Lifestyle - Character.RepLevel) * 100);
            NewScore += Character.Credits + (Character.Attack + Character.Defense + Character.Stealth + Character.Programming + Character.ChipDesign + Character.Analysis)*5;
            int Idx = -1;
            // Matches on both gamer tag and character name; if several entries match, the last one
            // wins. A matched entry is overwritten even when the new score is lower.
            for (int i = 0; i < 10; i++)
                if ((GlobalScores[i].Tag == Player.Name) && (GlobalScores[i].Character == Character.Name))
                    Idx = i;
            if (Idx != -1) {
                GlobalScores[Idx].Score = NewScore;
            }
            else if (GlobalScores[9].Score < NewScore) {
                GlobalScores[9].Tag = Player.Name;
                GlobalScores[9].Character = Character.Name;
                GlobalScores[9].Score = NewScore;
            }
            List<HighScore> SortList = GlobalScores.ToList();
            SortList.Sort(new ScoreSorter(true));
            GlobalScores = SortList.ToArray();
            WriteScores();
        }
    }
}
