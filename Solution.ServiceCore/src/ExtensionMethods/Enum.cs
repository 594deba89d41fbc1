/*
 * Typed wrappers over System.Enum that cast results to T; since T is unconstrained, a non-enum T
 * fails only at run time.
 */
using System;
using System.Collections.Generic;

namespace Solution.ServiceCore.ExtensionMethods
{
    public static class Enum<T>
    {
        /// <summary>
        /// Accepts member names or numeric strings; an unknown name throws.
        /// </summary>
        public static T Parse(string value)
        {
            return (T)Enum.Parse(typeof(T), value);
        }

        public static IEnumerable<T> GetValues()
        {
            IList<T> enumValues = new List<T>();
            foreach (var value in Enum.GetValues(typeof(T)))
                enumValues.Add((T)value);

            return enumValues;
        }
    }

}
