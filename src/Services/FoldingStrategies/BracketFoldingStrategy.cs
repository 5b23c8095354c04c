using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.TextEditor.Document;

namespace Essential.Editor.Services.FoldingStrategies
{
    /// <summary>
    /// Folds line ranges between a line containing an opening brace and the next line containing a
    /// closing brace, matched by a stack of line numbers.
    /// </summary>
    public class BracketFoldingStrategy : IFoldingStrategy
    {
        public List<FoldMarker> GenerateFoldMarkers(IDocument document, string fileName, object parseInformation)
        {
            var foldings = new List<FoldMarker>();
            try
            {
                var stack = new Stack<int>();
                int startOffset = 0;
                for (int i = 0; i < document.TotalNumberOfLines; i++)
                {
                    var text = document.GetText(document.GetLineSegment(i));

                    // A line holding several braces pushes only one entry, so counts per line are
                    // not balanced.
                    if (text.Trim().Contains("{"))
                    {
                        startOffset = i;
                        stack.Push(startOffset);
                    }
                    if (text.Trim().Contains("}"))
                    {
                        int endOffset = text.IndexOf('}');
                        if (stack.Count > 0)
                        {
                            startOffset = stack.Pop();
                            // A line holding both braces still pops its entry but adds no fold, so
                            // one-line blocks never fold.
                            if (!text.Contains('{') || !text.Contains('}'))
                            {
                                // The fold starts at the end of the opening line and ends at the
                                // column of the first closing brace.
                                foldings.Add(new FoldMarker(document, startOffset, document.GetLineSegment(startOffset).Length, i, endOffset));
                            }
                        }
                    }
                }
                return foldings;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return foldings;
            }
        }
    }
}
