/*
 * Synchronizes the users held in this container with a caller-supplied list of user descriptions,
 * matching them by SID. GetActionUsers compares the container's current children and the list, and
 * sorts each case into one of the UserCollections lists. An optional callback can then accept or
 * reject the update, disconnect and delete steps. SaveUsersChanges applies whatever remains. Child
 * creation is allowed only while a save is running, because SaveUsersChanges switches
 * ChangeChildrenAccess on for its duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Utils;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Users
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
	#region Контейнер организации пользователей.
    /// <summary>
    /// Контейнер организации пользователей.
    /// </summary>
	public class ActiveDirectoryUsersGroup : UsersGroup
    {
		#region Свойства и методы, скрытые от пользователя (Internal).

		#region Конструктор.
        /// <summary>
        /// Конструктор контейнера организации пользователей.
        /// </summary>
        /// <param name="reference">Ссылка, для которой создается контейнер организации пользователей.</param>
        internal ActiveDirectoryUsersGroup(UserReference reference)
            : base(reference)
        {
        }
		#endregion

        /// <summary>
        /// Gate that CanCreateChildObject checks; SaveUsersChanges sets it to true and resets it to
        /// false in a finally block, so children can be created only during a save.
        /// </summary>
        internal bool ChangeChildrenAccess { get; set; }
        #endregion

        #region  Методы, предназначенные для переопределения.
        /// <summary>
        /// Проверяет возможность создания объекта заданного типа в текущем контейнере организации пользователей.
        /// </summary>
        /// <param name="childClass">Тип создаваемого объекта.</param>
        public override bool CanCreateChildObject(ClassObject childClass)
        {
            // Outside a save, creating any child here is refused before the base rules are
            // consulted.
            if(!ChangeChildrenAccess)
            {
                return false;
            }

            return base.CanCreateChildObject(childClass);
        }
        #endregion

        #region Методы, предназначенные для вызова пользователем.
        /// <summary>
        /// Returns false when the callback rejects the whole batch, and otherwise returns what
        /// SaveUsersChanges reports. With no callback, every classified change is applied.
        /// </summary>
        public bool UpdateUsers(ICollection<UserDescription> updateList, CallbackSolutions callback = null)
        {
            UserCollections users = this.GetActionUsers(updateList);

            if (callback != null)
            {
                // Solutions are offered in the order update, delete, disconnect, which differs
                // from the order of the tuple.
                List<CallbackSolution> solutionList = new List<CallbackSolution>();
                (CallbackSolution updateSolution, CallbackSolution disconnectSolution, CallbackSolution deleteSolution) = this.GetCallbackSolutions(users);
                if (updateSolution != null)
                {
                    solutionList.Add(updateSolution);
                }
                if (deleteSolution != null)
                {
                    solutionList.Add(deleteSolution);
                }
                if (disconnectSolution != null)
                {
                    solutionList.Add(disconnectSolution);
                }

                if (solutionList.Count > 0)
                {
                    // A false result from the callback aborts before anything is saved.
                    if (!callback(solutionList))
                    {
                        return false;
                    }
                    // The update solution is created with IsAccepted false, so updates run only
                    // when the callback explicitly accepts them.
                    if ((updateSolution != null) && !updateSolution.IsAccepted)
                    {
                        users.UpdateUsers.Clear();
                    }
                    if ((disconnectSolution != null) && !disconnectSolution.IsAccepted)
                    {
                        // When disconnecting is rejected, those users are not locked; they move to
                        // InRootUsers, and the save then removes their link to this container.
                        users.InRootUsers.AddRange(users.DisconnectUsers);
                        users.DisconnectUsers.Clear();
                    }
                    if ((deleteSolution != null) && !deleteSolution.IsAccepted)
                    {
                        users.DeleteUsers.Clear();
                    }
                }
            }

            return this.SaveUsersChanges(users);
        }

        /// <summary>
        /// Same flow as UpdateUsers. Classification and saving run on the thread pool, and the
        /// token is observed by Task.Run only before each step starts. ConfigureAwait(true) resumes
        /// on the caller's context so the callback runs there.
        /// </summary>
        public async Task<bool> UpdateUsersAsync(ICollection<UserDescription> updateList, CallbackSolutionsAsync callback = null, CancellationToken cancellationToken = default)
        {
            UserCollections users = await Task.Run(() =>
                {
                    return this.GetActionUsers(updateList);
                }, cancellationToken)
                .ConfigureAwait(true);

            if(callback != null)
            {
                List<CallbackSolution> solutionList = new List<CallbackSolution>();
                (CallbackSolution updateSolution, CallbackSolution disconnectSolution, CallbackSolution deleteSolution) = this.GetCallbackSolutions(users);
                if (updateSolution != null)
                {
                    solutionList.Add(updateSolution);
                }
                if (deleteSolution != null)
                {
                    solutionList.Add(deleteSolution);
                }
                if (disconnectSolution != null)
                {
                    solutionList.Add(disconnectSolution);
                }

                if (solutionList.Count > 0)
                {
                    if (!await callback(solutionList).ConfigureAwait(false))
                    {
                        return false;
                    }
                    if ((updateSolution != null) && !updateSolution.IsAccepted)
                    {
                        users.UpdateUsers.Clear();
                    }
                    if ((disconnectSolution != null) && !disconnectSolution.IsAccepted)
                    {
                        users.InRootUsers.AddRange(users.DisconnectUsers);
                        users.DisconnectUsers.Clear();
                    }
                    if ((deleteSolution != null) && !deleteSolution.IsAccepted)
                    {
                        users.DeleteUsers.Clear();
                    }
                }
            }

            return await Task.Run(() =>
            {
                return this.SaveUsersChanges(users);
            }, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Throws if the list is null, contains a null, or the connection is not an administrator.
        /// Example: children are user A (SID S1), disconnected user B (S2), user C (S3) and a
        /// non-user child G, and the list holds S1 (changed), S2 and S4. Then G is deleted, A is
        /// updated, B is moved, C is disconnected and S4 is added, unless S4 already exists
        /// elsewhere in the reference, in which case it is moved instead.
        /// </summary>
        private UserCollections GetActionUsers(ICollection<UserDescription> updateList)
        {
            if (updateList == null)
            {
                throw new ArgumentNullException("updateList");
            }

            if(updateList.Any(d => d == null))
            {
                throw new ArgumentException("updateList");
            }

            if (!Reference.Connection.IsAdministrator)
            {
                throw new InvalidOperationException(Messages.AdministatorsOnlyAccountChange);
            }

            // Descriptions with a blank SID are skipped; for a duplicate SID the last description
            // wins, because the indexer overwrites the earlier entry.
            Dictionary<string, UserDescription> updateDictionary = new Dictionary<string, UserDescription>(updateList.Count);
            foreach(UserDescription user in updateList)
            {
                if(string.IsNullOrWhiteSpace(user.Sid))
                {
                    continue;
                }
                updateDictionary[user.Sid] = user;
            }

            // Reloads the children so the comparison uses their current state rather than a cached
            // list.
            Children.Reload();
            UserReferenceObject[] containerUsers = Children.OfType<UserReferenceObject>().ToArray();
            UserCollections users = new UserCollections();
            foreach (UserReferenceObject userGroup in containerUsers)
            {
                // Every child that is not a User is marked for deletion.
                if (userGroup is not User user)
                {
                    users.DeleteUsers.Add(userGroup);
                    continue;
                }

                string userSid = user.Sid;
                if(!updateDictionary.TryGetValue(userSid, out UserDescription updateUser))
                {
                    // A user missing from the list is disconnected only if its class is not
                    // already a disconnected one, so users already disconnected are left alone.
                    if(!user.Class.IsDisconnectedUser)
                    {
                        users.DisconnectUsers.Add(user);
                    }
                    continue;
                }

                // Matched SIDs are removed so that only unmatched descriptions remain, and those
                // become additions.
                updateDictionary.Remove(userSid);

                // A listed user whose class is a disconnected one is reconnected through
                // MoveUsers; it may also be queued for update.
                if (user.Class.IsDisconnectedUser)
                {
                    users.MoveUsers.Add(user);
                }

                if(updateUser.HasNeedModify(user))
                {
                    users.UpdateUsers.Add(Tuple.Create(user, updateUser));
                }
            }

            users.AddUsers.AddRange(updateDictionary.Values);

            // Before creating new users, the whole reference is searched for users of the base
            // user type or its descendants with these SIDs, so an existing account is linked here
            // instead of being duplicated.
            if(users.AddUsers.Count > 0)
            {
                ParameterInfo objectSid = Reference.Classes.UserBaseType.OneToOneParameters.Find(User.Fields.SID);
                User[] findedUsers;
                using (Filter filter = new Filter(Reference.ParameterGroup))
                {
                    filter.Terms.AddTerm(objectSid, ComparisonOperator.IsOneOf, users.AddUsers.Select(u => u.Sid).ToArray());
                    filter.Terms.AddTerm(Reference.ParameterGroup[SystemParameterType.Class], ComparisonOperator.IsInheritFrom, Reference.Classes.UserBaseType);
                    findedUsers = Reference.Find(filter).OfType<User>().ToArray();
                }

                foreach (User user in findedUsers)
                {
                    string sid = user.Sid;
                    // Each user found is matched back to its description by SID; the description
                    // leaves AddUsers and the user is moved, plus updated if its data differs.
                    UserDescription addUser = users.AddUsers.FirstOrDefault(u => u.Sid == sid);
                    if(addUser != null)
                    {
                        users.AddUsers.Remove(addUser);

                        users.MoveUsers.Add(user);

                        if (addUser.HasNeedModify(user))
                        {
                            users.UpdateUsers.Add(Tuple.Create(user, addUser));
                        }
                    }
                }
            }

            return users;
        }

        /// <summary>
        /// Returns true if any list had entries, even if only InRootUsers did. The steps run in a
        /// fixed order: add, update, lock, delete, move, unlink. Because of this, a moved user that
        /// is also queued for update is updated before it is unlocked and linked. An exception from
        /// any step stops the remaining steps.
        /// </summary>
        private bool SaveUsersChanges(UserCollections users)
        {
            bool hasWork = false;
            // Opens the gate that CanCreateChildObject checks so that userDescription.Create can
            // add children; the finally block always closes it again.
            this.ChangeChildrenAccess = true;

            try
            {
                if (users.AddUsers.Count > 0)
                {
                    hasWork = true;
                    foreach (UserDescription userDescription in users.AddUsers)
                    {
                        userDescription.Create(this);
                    }
                }

                if (users.UpdateUsers.Count > 0)
                {
                    hasWork = true;
                    foreach ((User user, UserDescription userDescription) in users.UpdateUsers)
                    {
                        userDescription.Update(user);
                    }
                }

                if (users.DisconnectUsers.Count > 0)
                {
                    hasWork = true;
                    foreach (User user in users.DisconnectUsers)
                    {
                        user.LockAccount();
                    }
                }

                if (users.DeleteUsers.Count > 0)
                {
                    hasWork = true;
                    foreach (UserReferenceObject userGroup in users.DeleteUsers)
                    {
                        userGroup.Delete();
                    }
                }

                if (users.MoveUsers.Count > 0)
                {
                    hasWork = true;
                    foreach (User user in users.MoveUsers)
                    {
                        MoveUser(user);
                    }
                }

                if (users.InRootUsers.Count > 0)
                {
                    hasWork = true;
                    foreach (User user in users.InRootUsers)
                    {
                        // Only the hierarchy link whose parent is this container is removed; the
                        // user's other parents stay as they are.
                        ComplexHierarchyLink link = user.Parents.GetHierarchyLinks().FirstOrDefault(hl => hl.ParentObject == this);
                        if (link != null)
                        {
                            user.DeleteLink(link);
                        }
                    }
                }

                return hasWork;
            }
            finally
            {
                this.ChangeChildrenAccess = false;
            }
        }

        /// <summary>
        /// Builds one solution per non-empty list. Each message joins the affected objects' string
        /// forms with commas; for updates, the User item of each pair is used.
        /// </summary>
        private (CallbackSolution updateSolution, CallbackSolution disconnectSolution, CallbackSolution deleteSolution) GetCallbackSolutions(UserCollections users)
        {
            CallbackSolution updateSolution = null;
            CallbackSolution disconnectSolution = null;
            CallbackSolution deleteSolution = null;

            if (users.UpdateUsers.Count > 0)
            {
                updateSolution = new CallbackSolution(
                    String.Format(Messages.UpdateParametersAtUsersFormat, String.Join(", ", users.UpdateUsers.Select(a => a.Item1))))
                {
                    IsAccepted = false
                };
            }

            if (users.DisconnectUsers.Count > 0)
            {
                disconnectSolution = new CallbackSolution(
                    String.Format(Messages.DisconnectUsersFormat, String.Join(", ", users.DisconnectUsers)));
            }

            if (users.DeleteUsers.Count > 0)
            {
                deleteSolution = new CallbackSolution(
                    String.Format(Messages.DeleteUserGroupsFormat, String.Join(", ", users.DeleteUsers)));
            }

            return (updateSolution, disconnectSolution, deleteSolution);
        }

        private void MoveUser(User user)
        {
            // The account is unlocked first, and the returned instance is used from then on. A
            // child link is created and committed only if this container is not already a parent,
            // so repeated moves add no duplicate links.
            user = user.UnlockAccount();
            if (!user.Parents.Contains(this))
            {
                CreateChildLink(user).EndChanges();
            }
        }
        #endregion

        #region Внутренние классы.
        /// <summary>
        /// Working set of changes: GetActionUsers fills it, the callback handling trims it, and
        /// SaveUsersChanges consumes it.
        /// </summary>
        private class UserCollections
        {
            public List<UserDescription> AddUsers { get; } = new List<UserDescription>();
            public List<Tuple<User, UserDescription>> UpdateUsers { get; } = new List<Tuple<User, UserDescription>>();
            public List<User> DisconnectUsers { get; } = new List<User>();
            public List<UserReferenceObject> DeleteUsers { get; } = new List<UserReferenceObject>();
            public List<User> MoveUsers { get; } = new List<User>();
            public List<User> InRootUsers { get; } = new List<User>();
        }
        #endregion
    }
    #endregion
}
