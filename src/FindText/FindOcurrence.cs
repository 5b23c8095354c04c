/*
 * Records one search match: the file it was found in, its start offset in that file's content and
 * its length, all fixed at construction.
 */
using System;

namespace Essential.Editor.FindText
{
    internal class FindOcurrence
    {
        internal FindOcurrence(string file, int index, int length)
        {
            File = file;
            Index = index;
            Length = length;
        }
        internal string File { get; private set; }
        internal int Index { get; private set; }
        internal int Length { get; private set; }
    }
}
