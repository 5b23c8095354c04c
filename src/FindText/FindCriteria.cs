/*
 * Searches all project files for a text. FindText builds one Regex from SearchString and the case
 * and regex options, then runs it over the current content of each file the project service lists.
 * Each match's file, index and length go into a new FindResultSet. The regex lives in a field, so
 * FindInFile depends on FindText having set it first.
 */
using System;
using System.Text.RegularExpressions;
using Essential.Core.Services;

namespace Essential.Editor.FindText
{
    internal class FindCriteria
    {
        public string SearchString { get; set; }

        public bool MatchCase { get; set; }

        public bool EnableRegularExpressions { get; set; }

        private Regex RegexExp;

        private RegexOptions RegexOpts;


        internal FindResultSet FindText(IProjectManagerService projectService)
        {
            FindResultSet result = new FindResultSet();
            RegexOpts = RegexOptions.Compiled;
            if (!MatchCase)
            {
                // This assignment replaces Compiled instead of combining with it, so a
                // case-insensitive search runs an uncompiled regex.
                RegexOpts = RegexOptions.IgnoreCase;
            }
            if (EnableRegularExpressions)
            {
                RegexExp = new Regex(SearchString, RegexOpts);
            }
            else
            {
                // escape meta characters
                RegexExp = new Regex(Regex.Escape(this.SearchString), RegexOpts);
            }
           
            foreach (var file in projectService.GetProjectFiles())
            {
                this.FindInFile(file, projectService.GetCurrentContentForFile(file), result);
            }
            return result;
        }

        private void FindInFile(string file, string contents, FindResultSet frs)
        {
            // Null content skips the file without adding any result.
            if (contents  == null)
            {
                return;
            }
            foreach (Match match in RegexExp.Matches(contents))
            {
                // Index and Length are offsets into the content string returned by the project
                // service, not into the file on disk.
                frs.AddOcurrence(file, match.Index, match.Length);
            }

        }
    }
}
