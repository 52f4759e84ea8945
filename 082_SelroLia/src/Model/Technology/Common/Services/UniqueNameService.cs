/*
 * Produces a name not yet taken in a collection by appending or raising a numeric suffix. GetNext
 * returns the name unchanged unless an exact match exists. Otherwise it splits every name into a
 * root and a number with GetParts, then returns the root with one more than the highest number
 * among names that share that root. A separator of '\0' means the number follows the root
 * directly.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.Model.Technology.Common.Services
{
    public class UniqueNameService
	{
        public string GetNext(ICollection<string> names, string name, char separator)
        {
            var rootNameAndIndex = GetParts(name, separator);

            string rootName = rootNameAndIndex.Item1;

            int index = 0;  // index of found name

            // is this name is already exist?
            bool equalNameExists = false;
            foreach (var n in names)
            {
                if (n.Equals(name))
                {
                    equalNameExists = true;
                    break;
                }
            }

            if (equalNameExists)
            {
                // Example with separator '_': for names {"Op", "Op_2"} and name "Op", the root is
                // "Op" with index 0. "Op_2" raises the maximum to 2, so the result is "Op_3".
                foreach (var n in names)
                {
                    var nameAndIndex = GetParts(n, separator);

                    string nameCur = nameAndIndex.Item1;
                    int indexCur = nameAndIndex.Item2;

                    if (nameCur.Equals(rootName))
                    {
                        index = Math.Max(index, indexCur);
                    }
                }


                if (separator != '\0')
                    return $"{rootName}{separator}{index + 1}";

                return $"{rootName}{index + 1}";
            }

            return name;
        }


        (string, int) GetParts(string name, char separator)
        {
            string rootName;
            int index = 0; // current number

            int lastSeparatorIndex = -1;

            if (separator == '\0')
            {
                {
                    int m = 1;
                    // Reads trailing digits from the end, weighting each by a growing power of
                    // ten. For "Step12" the index becomes 12, and the scan stops at 'p'.
                    for (int i = name.Length - 1; i >= 0; i--)
                    {
                        if (!Char.IsDigit(name[i]))
                        {
                            lastSeparatorIndex = i;
                            break;
                        }
                        index = ((int)(name[i] - '0')) * m + index;
                        m *= 10;
                    }
                }

                // The root keeps the last non-digit character, so "Step12" gives "Step". A name
                // made only of digits keeps the whole name as its root.
                rootName = lastSeparatorIndex == -1 ? name : name.Substring(0, lastSeparatorIndex + 1);
            }
            else
            {
                for (int i = name.Length - 1; i >= 0; i--)
                {
                    if (name[i] == separator)
                    {
                        lastSeparatorIndex = i;
                        break;
                    }
                }


                if (lastSeparatorIndex >= 0)
                {
                    // When the text after the last separator is not a number, index stays 0, so
                    // "a_b" splits into "a" and 0.
                    Int32.TryParse(name.Substring(lastSeparatorIndex + 1), out index);
                }


                // The separator itself is dropped from the root. A name without a separator is its
                // own root, with index 0.
                rootName = lastSeparatorIndex == -1 ? name : name.Substring(0, lastSeparatorIndex);
            }

            return new ValueTuple<string, int>(rootName, index);
        }
    }
}
