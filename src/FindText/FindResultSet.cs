/*
 * Keeps matches in the order they were added and walks them with a cursor. currentPosition is the
 * index of the item the next MoveNext returns, so the item just returned sits at currentPosition -
 * 1.
 */
using System.Collections.Generic;

namespace Essential.Editor.FindText
{
    internal class FindResultSet
    {
        internal FindResultSet()
        {
            innerList = new List<FindOcurrence>();
        }
        private List<FindOcurrence> innerList;
        private int currentPosition;

        internal FindOcurrence MoveNext()
        {
            if (innerList.Count > currentPosition)
            {
                return innerList[currentPosition++];
            }
            else
            {
                return null;
            }
        }

        internal FindOcurrence MovePrevious()
        {
            // Example: after two MoveNext calls the cursor is 2. MovePrevious sets it to 1 and
            // returns item 0, and a further call at 1 returns null.
            if (currentPosition <= 1)
            {
                return null;
            }
            currentPosition--;
            return innerList[currentPosition - 1];
        }

        internal bool HasMoreOcurrences { get {return innerList.Count > this.currentPosition;} }

        internal void ResetPosition()
        {
            currentPosition = 0;
        }

        internal void ResetPositionToLast()
        {
            // Count + 1 lets the next MovePrevious step to Count and return the last item. For
            // example, with 3 items it returns index 2.
            currentPosition = innerList.Count + 1;
        }
        internal void AddOcurrence(string file, int index, int length)
        {
            innerList.Add(new FindOcurrence(file, index, length));
        }
    }
}
