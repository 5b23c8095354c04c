/*
 * Shows the wait cursor on a control for as long as the object lives. The constructor sets the
 * cursor and Dispose restores the default. A null control is ignored, and any exception from
 * setting the cursor is swallowed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Essential.Editor.Util
{
    public class WaitingCursor : IDisposable
    {
        protected Control Control;

        public WaitingCursor(Control control)
        {
            Control = control;
            try 
            { 
                if (control != null)
                {
                    Control.Cursor = Cursors.WaitCursor;
                }
            }
            catch 
            { 
            }
        }

        public void Dispose()
        {
            try
            {
                if (Control != null)
                {
                    Control.Cursor = Cursors.Default;
                }
            }
            catch
            {
            }
            finally
            {
                GC.SuppressFinalize(this);
            }
        }
        
        protected virtual void Dispose(bool dispose)
        {
            // Only true forwards to the public Dispose; false does nothing.
            if (dispose)
                Dispose();
        }
    }
}
