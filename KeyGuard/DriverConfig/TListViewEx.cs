/*
 * Gives the list view the Explorer visual theme when its native window is created.
 */
using System;
using System.Windows.Forms;
using PInvoke;

namespace DriverConfig
{
    /// <summary>
    /// ListView с анимацией
    /// </summary>
    public class TListViewEx : ListView
    {
        protected override void OnHandleCreated(EventArgs e)
        {
            NativeMethods.SetWindowTheme(this.Handle, "Explorer", null);
            base.OnHandleCreated(e);
        }
    }
}
