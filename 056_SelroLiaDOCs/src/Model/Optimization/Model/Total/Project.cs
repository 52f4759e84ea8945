/*
 * Holds one project in a schedule model: a prioritised, named group of works with a calendar, and
 * a Guid that alone decides equality and hashing. The constructor and AddWork both point each work
 * back at this project through SetProject. Start, End and Duration are worked out from the works
 * each time they are read. Clone deep-copies the works but keeps the same Guid, so a clone
 * compares equal to its source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.Optimization.Model.Total
{
    public sealed partial class Project
    {
        public readonly decimal Priority;

        public readonly string Name;

        /// <summary>
        /// The constructor keeps the list it is given rather than a copy, so later changes to that
        /// list show up here.
        /// </summary>
        public readonly List<Work> Works;

        public readonly Guid Guid;

        public readonly Calendar ProjectCncCalendar;

        /// <summary>
        /// Min and Max throw InvalidOperationException when Works is empty, so Start, End and
        /// Duration need at least one work.
        /// </summary>
        public DateTime Start =>
            Works.Min(x => x.StartTime);
        public DateTime End =>
            Works.Max(x => x.EndTime);
        public TimeSpan Duration =>
            End - Start;

        public Project(decimal priority, string name, List<Work> works, Guid guid, Calendar projectCncCalendar)
        {
            Priority = priority;
            Name = name;
            Works = works;
            Works.ForEach(x => x.SetProject(this));
            Guid = guid;
            ProjectCncCalendar = projectCncCalendar;
        }

        public void AddWork(Work work)
        {
            // Nothing stops the same work from being added twice.
            Works.Add(work);
            work.SetProject(this);
        }

        public override string ToString()
        {
            return "{0} {1}".FormatWith(Priority, Name);
        }
    }

    public sealed partial class Project : IEquatable<Project>
    {
        #region Equals

        public bool Equals(Project other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Identity is the Guid alone, so a project and its clone count as the same project in
            // dictionaries and sets.
            return Guid.Equals(other.Guid);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((Project)obj);
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }

        public static bool operator ==(Project left, Project right)
        {
            // The static object.Equals handles null on either side and then calls the
            // Equals(object) override.
            return Equals(left, right);
        }

        public static bool operator !=(Project left, Project right)
        {
            return !Equals(left, right);
        }

        #endregion
    }

    public sealed partial class Project
    {
        public Project Clone()
        {
            // Each work is cloned and re-attached to the new project by the constructor, while the
            // calendar is shared.
            return new Project(Priority, Name, Works.Select(x => x.Clone()).ToList(), Guid, ProjectCncCalendar);
        }
    }
}
