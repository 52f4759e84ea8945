/*
 * An immutable holder that pairs a project element with a date and a level, all fixed at
 * construction.
 */
using System;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.EventService
{
    internal sealed class TreeNode
    {
        public TreeNode(ProjectElement element, DateTime date, int level)
        {
            Element = element;
            Date = date;
            Level = level;
        }

        public int Level { get; }
        public DateTime Date { get; }
        public ProjectElement Element { get; }
    }
}
