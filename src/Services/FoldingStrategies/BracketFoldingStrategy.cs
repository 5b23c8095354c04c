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
                int startLine = 0;
                for (int i = 0; i < document.TotalNumberOfLines; i++)
                {
                    var text = document.GetText(document.GetLineSegment(i));

                    // Each brace of the line counts, so a line such as "} }" closes two blocks.
                    for (int column = 0; column < text.Length; column++)
                    {
                        if (text[column] == '{')
                        {
                            startLine = i;
                            stack.Push(startLine);
                        }
                        if (text[column] == '}' && stack.Count > 0)
                        {
                            startLine = stack.Pop();
                            // A block opened and closed on one line adds no fold, so one-line
                            // blocks never fold.
                            if (startLine != i)
                            {
                                // The fold starts at the end of the opening line and ends at the
                                // column of its closing brace.
                                foldings.Add(new FoldMarker(document, startLine, document.GetLineSegment(startLine).Length, i, column));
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
