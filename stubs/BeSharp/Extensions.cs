// Stand-in for the BeSharp library: the string and list helpers the widgets use.
using System;
using System.Collections.Generic;

namespace BeSharp
{
    public static class Extensions
    {
        private static readonly Random Random = new Random();

        /// <summary>
        /// The text with its first character in upper case: "light rain" gives "Light rain".
        /// </summary>
        public static string FirstCharToUpper(this string input)
        {
            return string.IsNullOrEmpty(input) ? input : char.ToUpper(input[0]) + input.Substring(1);
        }

        /// <summary>
        /// Puts the list's items in a random order, in place.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}
