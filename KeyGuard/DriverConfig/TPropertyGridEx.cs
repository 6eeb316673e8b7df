/*
 * Turns Shift+Insert into Ctrl+V and Ctrl+Insert into Ctrl+C inside the property grid.
 */
using System;
using System.Windows.Forms;

namespace DriverConfig
{
    /// <summary>
    /// Таблица параметров
    /// </summary>
    public class TPropertyGridEx : PropertyGrid
    {
        /// <summary>
        /// Перегруженный Shift-Insert/Ctrl-Insert
        /// </summary>
        protected override bool ProcessCmdKey(ref Message AMsg, Keys AKeyData)
        {
            // Each matching key zeroes the message's WParam and sends the Ctrl shortcut with
            // SendKeys. The message still goes on to base.ProcessCmdKey afterwards.
            if (AKeyData == (Keys.Insert | Keys.Shift))
            {
                AMsg.WParam = IntPtr.Zero;
                SendKeys.SendWait("^{v}");
            }

            if (AKeyData == (Keys.Insert | Keys.Control))
            {
                AMsg.WParam = IntPtr.Zero;
                SendKeys.SendWait("^{c}");
            }

            return base.ProcessCmdKey(ref AMsg, AKeyData);
        }
    }
}
