/*
 * Lists errors in a details ListView, and on double-click opens the selected error's source file.
 * The row's line and column cells are turned into zero-based editor coordinates and handed to
 * ProjectService.
 */
using System.Windows.Forms;

using Essential.Core.Services;

namespace Essential.Editor.Services
{
    /// <summary>
    /// Represents the error window.
    /// </summary>
    public partial class ErrorWindow : ToolWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorWindow"/> class.
        /// </summary>
        public ErrorWindow()
        {
            InitializeComponent();
        }
        public IProjectManagerService ProjectService { get; set; }

        public ListView ErrorListView
        {
            get { return this.lvErrors; }
        }

        private void lvErrors_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            OpenError();
        }

        private void OpenError()
        {
            if (lvErrors.SelectedItems.Count == 0)
                return;

            ListViewItem item = lvErrors.SelectedItems[0];
            // Sub-item indices follow the column order Category, Description, File, Line, Column.
            string strFileName = item.SubItems[2].Text;  // file
            string strLine = item.SubItems[3].Text;      // line
            string strColumn = item.SubItems[4].Text;    // col

            int line, col;
            bool success = !string.IsNullOrEmpty(strFileName);
            // The non-short-circuit & runs both TryParse calls, so line and col are always
            // assigned before the decrements below.
            success = success & int.TryParse(strLine, out line);
            success = success & int.TryParse(strColumn, out col);

            // minus 1 back for error output to editor coords
            line--;
            // For example, "12" and "5" become 11 and 4; a cell that fails to parse leaves 0,
            // which becomes -1 and is clamped back to 0.
            col--;

            if (line < 0)
                line = 0;

            if (col < 0)
                col = 0;

            string fileName = null;

            // The path passed on comes from the row's Tag; the File cell text only feeds success.
            FileErrorInformation error = item.Tag as FileErrorInformation;
            if(error != null)
            {
                fileName = error.SourceFileName;
            }

            if (ProjectService != null)
            {
                if (success)
                {
                    ProjectService.OpenFileAndGoto(fileName, line, col );
                    
                }
                else
                {
                    // file errors, where not parse errors
                    if (!string.IsNullOrEmpty(fileName))
                        ProjectService.OpenFile(fileName);
                }
            }
        }
    }
}
