/*
 * Presents one deadlock process as a tree node, falling back to empty text, zero or the current
 * time when no Process is set.
 */
using System;
using SelroLia.DOCs.DatabaseToolkit.Deadlocks;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public class DeadlockProcessTreeViewItem : TreeViewItemBase
    {
        public DeadlockProcess Process { get; set; }

        public override string Description
        {
            get
            {
                if (Process == null)
                    return string.Empty;

                return Process.ClientApp;
            }
            set { }
        }

        public DateTime LastBatchStarted
        {
            get { return Process?.LastBatchStarted ?? DateTime.Now; }
        }

        public long WaitTime
        {
            get { return Process?.WaitTime ?? 0; }
        }


        public string ProcessSql
        {
            get
            {
                if (Process == null)
                    return string.Empty;
                // Line breaks become spaces so the SQL shows on one line; a "\r\n" pair turns into
                // two spaces.
                return Process.Sql.Replace('\n', ' ').Replace('\r', ' ');
            }
        }
    }
}
