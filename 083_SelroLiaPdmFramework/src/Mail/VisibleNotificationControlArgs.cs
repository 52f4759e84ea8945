/*
 * Event arguments carrying one visibility flag, fixed at construction and read-only afterwards.
 */
using System;
using SelroLia.PdmFramework.Structure;

namespace SelroLia.PdmFramework.Mail
{
    public class VisibleNotificationControlArgs : EventArgs
    {
        public Boolean Visible { get; }

        public VisibleNotificationControlArgs(Boolean visible)
        {
            Visible = visible;
        }
    }
}
