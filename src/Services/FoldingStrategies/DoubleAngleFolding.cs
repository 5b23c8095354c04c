/*
 * Builds fold markers for blocks bounded by << and >>, scanning each line in turn. It keeps a
 * stack of opening line numbers, so nested blocks pair each >> with the nearest unclosed <<.
 */
using System;
using System.Collections.Generic;
using ICSharpCode.TextEditor.Document;

namespace Essential.Editor.Services.FoldingStrategies
{
    public class DoubleAngleFolding : IFoldingStrategy
    {
        public List<FoldMarker> GenerateFoldMarkers(IDocument document, string fileName, object parseInformation)
        {
            var foldings = new List<FoldMarker>();
            var stack = new Stack<int>();
            int startLine = 0;
            for (int i = 0; i < document.TotalNumberOfLines; i++)
            {
                var text = document.GetText(document.GetLineSegment(i));

                // A line counts as one opener however many << it holds.
                if (text.Trim().Contains("<<"))
                {
                    startLine = i;
                    stack.Push(startLine);
                }
                if (text.Trim().Contains(">>"))
                {
                    // The fold ends at the first >> on the untrimmed line; for example, "  >>"
                    // gives end column 2.
                    int endColumn = text.IndexOf(">>", StringComparison.Ordinal);
                    if (stack.Count > 0)
                    {
                        startLine = stack.Pop();
                        // A line holding both markers has just pushed itself, so it pops its own
                        // line here and adds nothing. Single-line blocks therefore never fold.
                        if (!(text.Contains("<<") && text.Contains(">>")))
                        {
                            // The fold starts at the end of the opening line.
                            foldings.Add(new FoldMarker(document, startLine, document.GetLineSegment(startLine).Length,
                                                        i, endColumn));
                        }
                    }
                }
            }
            return foldings;
        }
    }
}
