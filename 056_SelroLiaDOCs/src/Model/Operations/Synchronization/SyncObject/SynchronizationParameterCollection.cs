/*
 * Keeps the ordered list of parameters used in synchronization, one entry per ParameterId, and
 * stores it in a string global parameter on the server. The supervisor and subordinate directions
 * each have their own name and default set. FromGlobalParameter reads the stored text through
 * Deserialize and falls back to the default Guid list when nothing usable is found, while
 * FromDefault uses only the defaults. SaveToGlobalParameter writes the Serialize output back,
 * creating the global parameter if it is missing. The IList members delegate to an inner List,
 * with Add and Insert refusing null and repeated ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.GlobalParameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.ProjectManagement;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.Operations.Synchronization.SyncObject
{
    /// <summary>
    /// Коллекция используемых в синхронизации параметров
    /// </summary>
    public class SynchronizationParameterCollection : IList<SynchronizationParameter>
    {
        /// <summary>
        /// Names under which the two directions are stored in the global parameter reference.
        /// </summary>
        public static readonly string SupervisorGlobalParameterName = "SupervisorParameters";
        public static readonly string SubordinateGlobalParameterName = "SubordinateParameters";

        /// <summary>
        /// Fallback ids for the supervisor direction; FillFromDefault loads every one of them as
        /// checked.
        /// </summary>
        public static readonly Guid[] SupervisorDefaultParameters = new[]
        {
            ProjectManagementReferenceObject.FieldKeys.Name,
            ProjectManagementReferenceObject.FieldKeys.StartDate,
            ProjectManagementReferenceObject.FieldKeys.StartFixed,
            ProjectManagementReferenceObject.FieldKeys.EndDate,
            ProjectManagementReferenceObject.FieldKeys.State,
            ProjectManagementReferenceObject.FieldKeys.Priority,
            ProjectManagementReferenceObject.FieldKeys.Color,
            ProjectManagementReferenceObject.FieldKeys.Figure,
            ProjectManagementReferenceObject.FieldKeys.Offset,
            ProjectManagementReferenceObject.FieldKeys.OffsetType,
        };

        /// <summary>
        /// Fallback ids for the subordinate direction. Compared with the supervisor list it adds
        /// progress and the actual dates and lacks Priority.
        /// </summary>
        public static readonly Guid[] SubordinateDefaultParameters = new[]
        {
            ProjectManagementReferenceObject.FieldKeys.Name,
            ProjectManagementReferenceObject.FieldKeys.StartDate,
            ProjectManagementReferenceObject.FieldKeys.StartFixed,
            ProjectManagementReferenceObject.FieldKeys.EndDate,
            ProjectManagementReferenceObject.FieldKeys.Progress,
            ProjectManagementReferenceObject.FieldKeys.State,
            ProjectManagementReferenceObject.FieldKeys.ActualStartDate,
            ProjectManagementReferenceObject.FieldKeys.ActualEndDate,
            ProjectManagementReferenceObject.FieldKeys.Color,
            ProjectManagementReferenceObject.FieldKeys.Figure,
            ProjectManagementReferenceObject.FieldKeys.Offset,
            ProjectManagementReferenceObject.FieldKeys.OffsetType,
        };

        /// <summary>
        /// Separates entries in the stored text. Deserialize splits on the same string, so a
        /// changed separator makes values saved with the previous one unreadable.
        /// </summary>
        private const string Separator = "; ";

        private ServerConnection _connection;
        private List<SynchronizationParameter> _collection;

        public SynchronizationParameterCollection(ServerConnection connection)
        {
            _connection = connection;
            _collection = new List<SynchronizationParameter>();
        }

        public static SynchronizationParameterCollection FromGlobalParameter(ServerConnection connection, bool forSupervisor)
        {
            var result = new SynchronizationParameterCollection(connection);

            result.FillFromGlobalParameter(forSupervisor);

            // Count is zero when the reference or parameter is missing, the parameter is not a
            // string, its value is empty, or it has no well-formed entry; in each of these cases
            // the defaults are used.
            if (result.Count == 0)
            {
                result.FillFromDefault(forSupervisor);
            }

            return result;
        }

        public static SynchronizationParameterCollection FromDefault(ServerConnection connection, bool forSupervisor)
        {
            var result = new SynchronizationParameterCollection(connection);

            result.FillFromDefault(forSupervisor);

            return result;
        }

        public SynchronizationParameter Find(Predicate<SynchronizationParameter> match)
        {
            return _collection.Find(match);
        }

        /// <summary>
        /// Matches by the parameter's Guid. A null parameterInfo gives null, so IndexOf returns -1
        /// and Contains returns false.
        /// </summary>
        public SynchronizationParameter Find(ParameterInfo parameterInfo)
        {
            if (parameterInfo == null)
            {
                return null;
            }

            return _collection.Find(delegate (SynchronizationParameter p)
            {
                return p.ParameterId == parameterInfo.Guid;
            });
        }

        public int IndexOf(ParameterInfo parameterInfo)
        {
            SynchronizationParameter item = Find(parameterInfo);
            if (item == null)
            {
                return -1;
            }
            return IndexOf(item);
        }

        public bool Contains(ParameterInfo parameterInfo)
        {
            return Find(parameterInfo) != null;
        }

        /// <summary>
        /// Returns false when the global parameter reference is unavailable, or when the existing
        /// parameter cannot be edited or needs administrator rights the connection lacks. Returns
        /// true when the value was written or was already equal.
        /// </summary>
        public bool SaveToGlobalParameter(bool forSupervisor)
        {
            GlobalParameterReference reference = _connection.References.GlobalParameters;

            if (reference == null)
            {
                return false;
            }

            GlobalParameter globalParameter = forSupervisor ? reference.Find(SupervisorGlobalParameterName) : reference.Find(SubordinateGlobalParameterName);
            string loggingValue = Serialize();

            if (globalParameter == null)
            {
                // A missing parameter is created as a String class object with a name, category
                // and comment, and then gets the value below.
                globalParameter = reference.CreateReferenceObject(reference.Classes.String);
                globalParameter.Name.Value = forSupervisor ? SupervisorGlobalParameterName : SubordinateGlobalParameterName;
                globalParameter.Category.Value = SelroLia.DOCs.Resources.Strings.Texts.CategoryProjectManagement;
                string categoryName = forSupervisor ? SelroLia.DOCs.Resources.ProjectManagement.Texts.ParametersCopyFromSupervisor : SelroLia.DOCs.Resources.ProjectManagement.Texts.ParametersCopyFromSubordinate;
                globalParameter.Comment.Value = string.Format("{0} ({1})", SelroLia.DOCs.Resources.ProjectManagement.Texts.ParametersSynchronization, categoryName);
            }
            else
            {
                if (!globalParameter.CanEdit || (globalParameter.AdministrativeAccessRequired.Value && !_connection.IsAdministrator))
                {
                    return false;
                }

                // An unchanged value returns early without opening the object for changes, so
                // nothing is saved.
                if (globalParameter.Value.GetString() == loggingValue)
                {
                    return true;
                }

                globalParameter.BeginChanges(true);
            }

            globalParameter.Value.Value = loggingValue;
            globalParameter.EndChanges();

            return true;
        }

        private void FillFromGlobalParameter(bool forSupervisor)
        {
            GlobalParameterReference reference = _connection.References.GlobalParameters;
            if (reference == null)
            {
                return;
            }

            GlobalParameter globalParameter = forSupervisor ? reference.Find(SupervisorGlobalParameterName) : reference.Find(SubordinateGlobalParameterName);
            // A parameter of any non-string class is ignored, leaving the collection empty.
            if (globalParameter == null || !globalParameter.Class.IsString)
            {
                return;
            }

            string value = globalParameter.Value.GetString();
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            Deserialize(value);
        }

        private void FillFromDefault(bool forSupervisor)
        {
            Guid[] defaultParameters = forSupervisor ? SupervisorDefaultParameters : SubordinateDefaultParameters;

            foreach (Guid d in defaultParameters)
            {
                _collection.Add(new SynchronizationParameter(d, true));
            }
        }

        private bool IsExists(SynchronizationParameter item)
        {
            if (item == null)
            {
                return true;
            }

            return _collection.Find(delegate (SynchronizationParameter p)
            {
                return p.ParameterId == item.ParameterId;
            }) != null;
        }

        /// <summary>
        /// Produces entries of the form 'guid flag', with the flag written as 1 or 0, joined by the
        /// separator. For example, two ids with the first checked give 'g1 1; g2 0'. Entries whose
        /// id is Guid.Empty are skipped.
        /// </summary>
        private string Serialize()
        {
            if (_collection.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder value = new StringBuilder(1000);

            foreach (SynchronizationParameter item in _collection.Where(i => i.ParameterId != Guid.Empty))
            {
                value.Append(item.ParameterId);
                value.Append(' ');
                value.Append(item.IsChecked ? 1 : 0);
                value.Append(Separator);
            }

            // Drops the separator left after the last entry; if no entry was appended, the result
            // is empty.
            if (value.Length > 0)
            {
                value.Remove(value.Length - Separator.Length, Separator.Length);
            }

            return value.ToString();
        }

        /// <summary>
        /// Replaces the current contents, and unlike Add it does not filter out repeated ids.
        /// </summary>
        private void Deserialize(string value)
        {
            _collection.Clear();

            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // Each valid entry is a GUID in default string form plus two characters, the space and
            // the flag.
            int guidLength = Guid.Empty.ToString().Length;

            string[] strValues = value.Split(new string[] { Separator }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string strValue in strValues)
            {
                Guid parameterId;

                // Entries of any other length, or with an unparsable GUID, are skipped silently;
                // the character between the GUID and the flag is not checked.
                if (strValue.Length != guidLength + 2 ||
                    !Guid.TryParse(strValue.Substring(0, guidLength), out parameterId))
                {
                    continue;
                }

                // Only '1' means checked; any other last character reads as unchecked.
                bool isChecked = strValue[strValue.Length - 1] == '1';

                var newItem = new SynchronizationParameter(parameterId, isChecked);

                _collection.Add(newItem);
            }
        }

        #region List<SynchronizationParameter>

        /// <summary>
        /// Lookup is by reference, as in Contains.
        /// </summary>
        public int IndexOf(SynchronizationParameter item)
        {
            return _collection.IndexOf(item);
        }

        public void Insert(int index, SynchronizationParameter item)
        {
            // IsExists treats null as present, so null items and items whose ParameterId is
            // already listed are ignored without error.
            if (IsExists(item))
            {
                return;
            }

            _collection.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _collection.RemoveAt(index);
        }

        public SynchronizationParameter this[int index]
        {
            get
            {
                return _collection[index];
            }
            set
            {
                _collection[index] = value;
            }
        }

        public void Add(SynchronizationParameter item)
        {
            if (IsExists(item))
            {
                return;
            }

            _collection.Add(item);
        }

        public void Clear()
        {
            _collection.Clear();
        }

        /// <summary>
        /// Uses reference equality, since SynchronizationParameter does not override Equals. A
        /// different instance with the same id is not found, unlike with Contains(ParameterInfo).
        /// </summary>
        public bool Contains(SynchronizationParameter item)
        {
            return _collection.Contains(item);
        }

        public void CopyTo(SynchronizationParameter[] array, int arrayIndex)
        {
            _collection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return _collection.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Removes by reference, like Contains.
        /// </summary>
        public bool Remove(SynchronizationParameter item)
        {
            return _collection.Remove(item);
        }

        public IEnumerator<SynchronizationParameter> GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion List<SynchronizationParameter>
    }
}
