/*
 * Adds component-wise Point addition and a first-match index search over a List.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CyberDeck
{
    public static class ExtensionClass
    {
        public static Point Plus(this Point a, Point b)
        {
            return new Point(a.X + b.X, a.Y + b.Y);
        }

        /// <summary>
        /// Returns -1 when nothing matches or the list is empty.
        /// </summary>
        public static int FindIndex<T>(this List<T> Lst, Func<T, bool> predicate)
        {
            for (int t = 0; t < Lst.Count; t++)
                if (predicate(Lst[t]))
                    return t;
            return -1;
        }
    }
}
