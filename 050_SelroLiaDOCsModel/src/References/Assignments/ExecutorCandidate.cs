/*
 * Wraps a user proposed as an assignment's executor, with status Adding when new and Existing when
 * tied to an assignment. Equality and hashing use only the executor, so hashed collections hold
 * one candidate per user.
 */
using System;

using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Assignments
{
    public class ExecutorCandidate
    {
        internal ExecutorCandidate(User executor)
        {
            Executor = executor ?? throw new ArgumentNullException(nameof(executor));
            Status = ExecutorCandidateStatus.Adding;
        }

        internal ExecutorCandidate(User executor, AssignmentReferenceObject assignment)
            : this(executor)
        {
            Assignment = assignment;
            // Runs after the chained constructor, so Existing replaces its Adding; assignment may
            // be null.
            Status = ExecutorCandidateStatus.Existing;
        }

        public ExecutorCandidateStatus Status { get; internal set; }
        public User Executor { get; }
        public AssignmentReferenceObject Assignment { get; }

        public override int GetHashCode()
        {
            return Executor.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Requires an exact runtime type match, so a derived candidate never equals a base
            // one.
            if (obj == null || GetType() != obj.GetType())
                return false;

            var rightObj = (ExecutorCandidate)obj;

            // Ignores Status and Assignment.
            return this.Executor == rightObj.Executor;
        }

        public static bool operator ==(ExecutorCandidate obj1, ExecutorCandidate obj2)
        {
            // object.Equals gives true for two nulls, false for one, otherwise calls the override.
            return object.Equals(obj1, obj2);
        }

        public static bool operator !=(ExecutorCandidate obj1, ExecutorCandidate obj2)
        {
            return !(obj1 == obj2);
        }

        public override string ToString() => Executor.ToString();
    }
}
