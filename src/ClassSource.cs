using System.IO;

namespace CyberDeck
{
    /// <summary>
    /// Source code from a project or a datastore. Type 0 is a program (Class 0..24), 1 a chip
    /// (Class 0..5).
    /// </summary>
    public class ClassSource
    {
        public int Type;
        public int Class;
        public int Rating;

        public void Save(StreamWriter sw)
        {
            sw.WriteLine(Type);
            sw.WriteLine(Class);
            sw.WriteLine(Rating);
        }

        public void Load(StreamReader sr, short MajorVersion, short MinorVersion)
        {
            Type = int.Parse(sr.ReadLine());
            Class = int.Parse(sr.ReadLine());
            Rating = int.Parse(sr.ReadLine());
        }
    }
}
