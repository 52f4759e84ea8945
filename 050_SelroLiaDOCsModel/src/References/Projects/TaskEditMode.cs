/*
 * Flags for which task times may be edited; All combines StartTime (1), EndTime (2) and Duration
 * (4), giving 7.
 */
using System;

namespace SelroLia.DOCs.Model.References.Projects
{
    [Flags]
    internal enum TaskEditMode
    {
        Nothing = 0,

        StartTime = 1,

        EndTime = 2,

        Duration = 4,

        All = StartTime | EndTime | Duration
    }
}
