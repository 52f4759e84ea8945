/*
 * Serializable exception that adds no message, data or members of its own.
 */
using System;

namespace SelroLia.DOCs.Model.References.Projects
{
	[Serializable]
    public class TaskRecursiveException : Exception
    {
        public TaskRecursiveException()
            : base()
        {
        }
    }
}
