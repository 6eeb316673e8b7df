/*
 * Gives the tree view the Explorer visual theme when its native window is created.
 */
using System;
using System.Windows.Forms;
using PInvoke;

namespace DriverConfig
{
    /// <summary>
    /// TreeView с анимацией
    /// </summary>
    public class TTreeViewEx : TreeView
    {
        protected override void OnHandleCreated(EventArgs e)
        {
            NativeMethods.SetWindowTheme(this.Handle, "Explorer", null);
            base.OnHandleCreated(e);
        }
    }
}
