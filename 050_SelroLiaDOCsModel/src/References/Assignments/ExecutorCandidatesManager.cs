/*
 * Keeps an in-memory list of executor candidates for a group assignment, built from its executor
 * assignments that have an executor and are not cancelled. Add, Remove and Detaching move
 * candidates between the Adding, Existing, Deleting and Detaching statuses, or drop them from the
 * list. GetChanges and IsModified report every candidate whose status is not Existing.
 * CancelChanges and ReloadExecutorCandidates replace the single shared list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References.Users;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Assignments
{
	/// <summary>
	/// Tracks pending executor changes for a group assignment; each candidate carries a status, and
	/// only candidates whose status is not Existing count as changes.
	/// </summary>
	public class ExecutorCandidatesManager : IEnumerable<ExecutorCandidate>
	{
		/// <summary>
		/// Add searches this list by executor before creating a candidate, so Add never inserts a
		/// second entry for a user already present.
		/// </summary>
		private List<ExecutorCandidate> _executorCandidates;

		internal ExecutorCandidatesManager(GroupAssignmentReferenceObject groupAssignment)
		{
			if (groupAssignment == null)
				throw new System.ArgumentNullException(nameof(groupAssignment));

			GroupAssignment = groupAssignment;

			// Loading at construction means the list is set before any other member is used.
			ReloadExecutorCandidates();
		}

		public GroupAssignmentReferenceObject GroupAssignment { get; }

		public bool IsModified
		{
			get => _executorCandidates.Any(ec => ec.Status != ExecutorCandidateStatus.Existing);
		}

		public ExecutorCandidate Add(User user)
		{
			if (user == null)
				throw new System.ArgumentNullException(nameof(user));

			// Disconnected users are rejected before any lookup.
			if (user.Class.IsDisconnectedUser)
				throw new System.InvalidOperationException(Strings.Messages.ExecutorIsDisconnectedError);

			var candidate = _executorCandidates.FirstOrDefault(ec => ec.Executor == user);

			if (candidate != null)
			{
				// A pending Deleting or Detaching is undone by returning the candidate to
				// Existing. A repeated Add of a pending Adding candidate returns that same
				// candidate. A user who is already an Existing executor is an error.
				switch (candidate.Status)
				{
					case ExecutorCandidateStatus.Deleting:
					case ExecutorCandidateStatus.Detaching:
						candidate.Status = ExecutorCandidateStatus.Existing;
						return candidate;

					case ExecutorCandidateStatus.Adding:
						return candidate;

					case ExecutorCandidateStatus.Existing:
						throw new System.InvalidOperationException(string.Format(Strings.Messages.AssignmentContainsExecutorError, user));

					default:
						throw new System.NotSupportedException(Strings.Messages.UnknownExecutorCandidateStatusError);
				}
			}
			else
			{
				// The candidate is created without an assignment, which is how CancelChanges later
				// recognises it and drops it.
				var newCandidate = new ExecutorCandidate(user);
				_executorCandidates.Add(newCandidate);
				return newCandidate;
			}
		}

		public void Remove(UserReferenceObject user)
		{
			if (user == null)
				throw new System.ArgumentNullException(nameof(user));

			var candidate = _executorCandidates.FirstOrDefault(ec => ec.Executor == user);

			if (candidate == null)
				throw new System.InvalidOperationException(string.Format(Strings.Messages.ExecutorIsMissingInExecutorsListError, user));

			// A candidate in Adding was never backed by an assignment, so it is simply removed.
			// Existing and Detaching candidates become Deleting, and a candidate already in
			// Deleting stays unchanged.
			switch (candidate.Status)
			{
				case ExecutorCandidateStatus.Deleting:
					break;

				case ExecutorCandidateStatus.Adding:
					_executorCandidates.Remove(candidate);
					break;

				case ExecutorCandidateStatus.Existing:
				case ExecutorCandidateStatus.Detaching:
					candidate.Status = ExecutorCandidateStatus.Deleting;
					break;

				default:
					throw new System.NotSupportedException(Strings.Messages.UnknownExecutorCandidateStatusError);
			}
		}

		public void Detaching(UserReferenceObject user)
		{
			if (user == null)
				throw new System.ArgumentNullException(nameof(user));

			var candidate = _executorCandidates.FirstOrDefault(ec => ec.Executor == user);

			if (candidate == null)
				throw new System.InvalidOperationException(string.Format(Strings.Messages.ExecutorIsMissingInExecutorsListError, user));

			// Existing and Deleting candidates both become Detaching. A candidate in Adding is
			// removed, as in Remove.
			switch (candidate.Status)
			{
				case ExecutorCandidateStatus.Existing:
				case ExecutorCandidateStatus.Deleting:
				case ExecutorCandidateStatus.Detaching:
					candidate.Status = ExecutorCandidateStatus.Detaching;
					break;

				case ExecutorCandidateStatus.Adding:
					_executorCandidates.Remove(candidate);
					break;

				default:
					throw new System.NotSupportedException(Strings.Messages.UnknownExecutorCandidateStatusError);
			}
		}

		public List<ExecutorCandidate> GetChanges()
		{
			return _executorCandidates.Where(ec => ec.Status != ExecutorCandidateStatus.Existing).ToList();
		}

		public void CancelChanges()
		{
			// Only candidates backed by an assignment survive, reset to Existing. Pending
			// additions vanish, and pending deletions and detachments are undone.
			var newCandidates = _executorCandidates.Where(ec => ec.Assignment != null).ToList();
			newCandidates.ForEach(em =>
			{
				em.Status = ExecutorCandidateStatus.Existing;
			});
			_executorCandidates = newCandidates.ToList();
		}

		public IEnumerator<ExecutorCandidate> GetEnumerator()
		{
			return _executorCandidates.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _executorCandidates.GetEnumerator();
		}

		internal void ReloadExecutorCandidates()
		{
			var executorsAssignments = GroupAssignment.ExecutorsAssignments;

			// The Status field and Executor relation are requested before Reload, and the list is
			// then rebuilt from fresh data, discarding any pending statuses.
			executorsAssignments.LoadSettings.Add(AssignmentReferenceObject.FieldKeys.Status);
			executorsAssignments.LoadSettings.AddRelation(AssignmentReferenceObject.RelationKeys.Executor);

			executorsAssignments.Reload();

			// Assignments with no executor, or that are cancelled, produce no candidate.
			var assignment = executorsAssignments.AsList
				.Where(e => e.Executor != null && !e.IsCancelled);

			_executorCandidates = assignment.Select(ua =>
				new ExecutorCandidate(ua.Executor, ua)
				).ToList();
		}
	}
}
