/*
 * Represents a stage on the client side: a record with a name and a comment that a server keeps,
 * plus static calls that look stages up and assign them to reference objects. An instance is
 * either created new, with a fresh Guid, Id 0 and editing already open, or built from server data
 * and registered in the connection's local stage cache. Edits follow a BeginChanges, property
 * sets, then EndChanges or CancelChanges sequence, nested by a counter kept in EditData, and only
 * the outermost EndChanges sends the stage to the server. Set, Change, AutomaticChange and Clear
 * all go through SetObjectsStage, which filters and groups objects, makes one server call and then
 * updates each object the server reports back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Stages;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Stages
{
	/// <summary>
	/// Представление стадии объекта.
	/// </summary>
	public class Stage : StateGuidDomainObject
	{
		/// <summary>
		/// Stays 0 for a new stage until the first successful EndChanges copies the server-assigned
		/// id in; SetObjectsStage rejects a stage whose id is still 0.
		/// </summary>
		private int _id;
		private Guid _guid;
		private string _name;
		private string _comment;
		/// <summary>
		/// Non-null exactly while an edit is open (see Changing); holds the values to restore on
		/// cancel and the nesting depth.
		/// </summary>
		private EditData _editData;

		/// <summary>
		/// Создаёт объект-представление стадии объекта на стороне пользователя.
		/// </summary>
		public Stage(ServerConnection connection)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			// Creating a stage counts as editing configuration, so the same license is required
			// here as in BeginChanges and Delete.
			if (!connection.HasLicense(LicenseFunction.Configuration))
			{
				throw new InvalidOperationException(Messages.NoLicenseToEditStages);
			}

			Connection = connection;
			_id = 0;
			_guid = Guid.NewGuid();
			_name = String.Empty;
			_comment = String.Empty;
			// A new stage starts in edit mode with a nesting counter of 1, so a single EndChanges
			// saves it; calling BeginChanges first raises the counter to 2 and then two EndChanges
			// calls are needed.
			_editData = new EditData(this);

			// Marks the stage as not yet on the server; EndChanges uses this to take the id from
			// the server's reply, and CancelChanges uses it to discard the stage.
			IsAdded = true;
		}
		
		internal Stage(ServerConnection connection, SelroLia.DOCs.Data.Stages.Stage source)
		{
			Connection = connection;
			// The key must be a PrimaryKey here, otherwise the cast throws InvalidCastException.
			_id = ((PrimaryKey)source.Key).Id;
			_guid = source.Key.Guid;
			_name = source.Name;
			_comment = source.Comment;

			// Every stage built from server data registers itself in the connection's cache, so
			// GetStages and Find results become visible to later cache lookups.
			connection.Data.AddStage(this);
		}

		/// <summary>
		/// Сервер, владеющий данной стадией объекта.
		/// </summary>
		public ServerConnection Connection { get; }

		/// <summary>
		/// Gets a unique identifier for this object.
		/// </summary>
		public override int Id => _id;

		/// <summary>
		/// Gets global unique identifier for this object.
		/// </summary>
		public override Guid Guid => _guid;

		/// <summary>
		/// Gets or sets stage name.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				// Null is stored as an empty string, so Name never returns null.
				if (value == null)
				{
					value = String.Empty;
				}

				// String inequality is ordinal, so assigning the same text does not set
				// IsModified; only a real change marks the object modified.
				if (Name != value)
				{
					_name = value;
					IsModified = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets stage comment.
		/// </summary>
		public string Comment
		{
			get
			{
				return _comment;
			}
			set
			{
				// Same rule as Name: null becomes empty, and IsModified is set only when the text
				// actually differs.
				if (value == null)
				{
					value = String.Empty;
				}

				if (Comment != value)
				{
					_comment = value;
					IsModified = true;
				}
			}
		}

		/// <summary>
		/// Begins editing.
		/// </summary>
		public void BeginChanges()
		{
			// A deleted stage cannot be reopened for editing.
			if (IsDeleted)
			{
				throw new InvalidOperationException();
			}

			// Nested call: only the counter grows, no new snapshot is taken and the license is not
			// checked again, so the outer snapshot is the one restored on cancel.
			if (Changing)
			{
				++_editData.ChangeCounter;
				return;
			}

			if (!Connection.HasLicense(LicenseFunction.Configuration))
			{
				throw new InvalidOperationException(Messages.NoLicenseToEditStages);
			}

			// Snapshots the current name and comment with a counter of 1.
			_editData = new EditData(this);
		}

		/// <summary>
		/// Commits editing. Saves current values of properties.
		/// </summary>
		public bool EndChanges()
		{
			// Throws if no edit is open, so EndChanges without a preceding BeginChanges (or a new
			// stage) fails.
			ValidateChanging();

			// Captured before the save because ResetState below may clear it; inner (nested) calls
			// also return this flag even though they save nothing.
			bool result = IsChanged;

			// Only the outermost level persists. Example: BeginChanges twice gives counter 2; the
			// first EndChanges drops it to 1 and returns, the second saves and closes the edit.
			if (_editData.ChangeCounter == 1)
			{
				if (result)
				{
					// The server DTO is built from the backing fields, with the key from
					// GetServerKey.
					var data = new SelroLia.DOCs.Data.Stages.Stage
					{
						Key = GetServerKey(),
						Name = _name,
						Comment = _comment
					};

					// For a stage that is already on the server the returned key is not used; only
					// an added stage takes its id from it.
					var serverResult = Connection.Server.SaveStage(data);

					if (IsAdded)
					{
						_id = ((PrimaryKey)serverResult).Id;
					}

					// Registers the stage in the cache after the save, which for a new stage is
					// the first registration.
					Connection.Data.AddStage(this);
				}

				// Closing the edit before ResetState makes Changing false; when nothing changed
				// the server is not called but the edit still closes.
				_editData = null;
				ResetState();
			}
			else
			{
				--_editData.ChangeCounter;
			}

			return result;
		}

		/// <summary>
		/// Asynchronous counterpart of EndChanges with the same counter and save rules;
		/// ConfigureAwait(false) lets the rest run off the caller's synchronization context.
		/// </summary>
		public async ValueTask<bool> EndChangesAsync(CancellationToken token = default)
		{
			ValidateChanging();

			bool result = IsChanged;

			if (_editData.ChangeCounter == 1)
			{
				if (result)
				{
					var data = new SelroLia.DOCs.Data.Stages.Stage
					{
						Key = GetServerKey(),
						Name = _name,
						Comment = _comment
					};

					var serverResult = await Connection.Server.SaveStageAsync(data, token).ConfigureAwait(false);

					if (IsAdded)
					{
						_id = ((PrimaryKey)serverResult).Id;
					}

					Connection.Data.AddStage(this);
				}

				_editData = null;
				ResetState();
			}
			else
			{
				--_editData.ChangeCounter;
			}

			return result;
		}

		/// <summary>
		/// Cancels editing. Restores values of properties before editing.
		/// </summary>
		public void CancelChanges()
		{
			ValidateChanging();

			// At the outermost level the snapshot is written straight into the fields, bypassing
			// the setters so IsModified is not set again.
			if (_editData.ChangeCounter == 1)
			{
				_name = _editData.Name;
				_comment = _editData.Comment;

				_editData = null;

				// A stage that was never saved has nothing to return to, so cancelling its first
				// edit marks it deleted instead of resetting it.
				if (IsAdded)
				{
					IsDeleted = true;
				}
				else
				{
					ResetState();
				}
			}
			else
			{
				// Inner levels only unwind the counter; values stay as they are until the
				// outermost cancel.
				--_editData.ChangeCounter;
			}
		}

		/// <summary>
		/// Removes data representation of stage from server.
		/// </summary>
		public bool Delete()
		{
			// Repeated deletes are harmless and report success without contacting the server.
			if (IsDeleted)
			{
				return true;
			}

			// Deleting during an open edit is refused; the edit must be ended or cancelled first.
			if (Changing)
			{
				throw new InvalidOperationException(Messages.CanNotDeleteStageInEditModeError);
			}

			if (!Connection.HasLicense(LicenseFunction.Configuration))
			{
				throw new InvalidOperationException(Messages.NoLicenseToEditStages);
			}

			// Short-circuit: an added stage never reaches the server and is simply marked deleted;
			// otherwise the server's answer decides the flag.
			IsDeleted = IsAdded || Connection.Server.DeleteStage(_id);

			// The stage is removed from the cache even when the server returns false.
			Connection.Data.RemoveStage(this);

			return IsDeleted;
		}

		/// <summary>
		/// Asynchronous counterpart of Delete with identical checks and order.
		/// </summary>
		public async ValueTask<bool> DeleteAsync(CancellationToken token = default)
		{
			if (IsDeleted)
			{
				return true;
			}

			if (Changing)
			{
				throw new InvalidOperationException(Messages.CanNotDeleteStageInEditModeError);
			}

			if (!Connection.HasLicense(LicenseFunction.Configuration))
			{
				throw new InvalidOperationException(Messages.NoLicenseToEditStages);
			}

			IsDeleted = IsAdded || await Connection.Server.DeleteStageAsync(_id, token).ConfigureAwait(false);

			Connection.Data.RemoveStage(this);

			return IsDeleted;
		}

		/// <summary>
		/// Gets a flag indicates that editing process is started.
		/// </summary>
		public bool Changing => _editData != null;

		/// <summary>
		/// Guard shared by EndChanges, EndChangesAsync and CancelChanges.
		/// </summary>
		internal void ValidateChanging()
		{
			if (!Changing)
			{
				throw new InvalidOperationException(Messages.BeginChangesNotCalledInStageError);
			}
		}

		/// <summary>
		/// Converts this stage to string representation.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
		#region Clear/ Set

		public static List<ReferenceObject> Clear(ServerConnection connection, IEnumerable<ReferenceObject> objects)
		{
			return Clear(connection, objects, String.Empty);
		}

		public static ValueTask<List<ReferenceObject>> ClearAsync(ServerConnection connection, IEnumerable<ReferenceObject> objects, CancellationToken token = default)
		{
			return ClearAsync(connection, objects, String.Empty, token);
		}

		/// <summary>
		/// Clearing passes a null stage, which SetObjectsStage allows only for administrators, and
		/// uses no transition check.
		/// </summary>
		public static List<ReferenceObject> Clear(ServerConnection connection, IEnumerable<ReferenceObject> objects, string comment)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			return SetObjectsStage(connection, null, objects, TransitionCheckType.None, comment);
		}

		public static ValueTask<List<ReferenceObject>> ClearAsync(ServerConnection connection, IEnumerable<ReferenceObject> objects, string comment, CancellationToken token = default)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			return SetObjectsStageAsync(connection, null, objects, TransitionCheckType.None, comment, token);
		}

		/// <summary>
		/// Sets stage for specified objects.
		/// </summary>
		/// <param name="objects">Objects.</param>
		public List<ReferenceObject> Set(IEnumerable<ReferenceObject> objects)
		{
			// Set assigns the stage directly without checking transitions
			// (TransitionCheckType.None), while Change uses Manual and AutomaticChange uses
			// Automatic checks, passed on to the server.
			return SetObjectsStage(Connection, this, objects, TransitionCheckType.None, String.Empty);
		}

		/// <summary>
		/// Sets stage for specified objects.
		/// </summary>
		/// <param name="objects">Objects.</param>
		public ValueTask<List<ReferenceObject>> SetAsync(IEnumerable<ReferenceObject> objects, CancellationToken token = default)
		{
			return SetObjectsStageAsync(Connection, this, objects, TransitionCheckType.None, String.Empty, token);
		}
		#endregion
		#region Set(IEnumerable<ReferenceObject> objects, String comment) 

		/// <summary>
		/// Sets stage for specified objects.
		/// </summary>
		/// <param name="objects">Objects.</param>
		/// <param name="comment">Comment to modification.</param>
		public List<ReferenceObject> Set(IEnumerable<ReferenceObject> objects, string comment)
		{
			return SetObjectsStage(Connection, this, objects, TransitionCheckType.None, comment);
		}

		/// <summary>
		/// Sets stage for specified objects.
		/// </summary>
		/// <param name="objects">Objects.</param>
		/// <param name="comment">Comment to modification.</param>
		public ValueTask<List<ReferenceObject>> SetAsync(IEnumerable<ReferenceObject> objects, string comment, CancellationToken token = default)
		{
			return SetObjectsStageAsync(Connection, this, objects, TransitionCheckType.None, comment, token);
		}
		#endregion

		#region Change(IEnumberable<ReferenceObject> objects)
		
		/// <summary>
		/// Performs changing specified objects using transitions between this and other stages.
		/// </summary>
		/// <param name="objects">Objects.</param>
		public List<ReferenceObject> Change(IEnumerable<ReferenceObject> objects)
		{
			return SetObjectsStage(Connection, this, objects, TransitionCheckType.Manual, String.Empty);
		}

		/// <summary>
		/// Performs changing specified objects using transitions between this and other stages.
		/// </summary>
		/// <param name="objects">Objects.</param>
		public ValueTask<List<ReferenceObject>> ChangeAsync(IEnumerable<ReferenceObject> objects, CancellationToken token = default)
		{
			return SetObjectsStageAsync(Connection, this, objects, TransitionCheckType.Manual, String.Empty, token);
		}
		#endregion
		#region Change(IEnumberable<ReferenceObject> objects, String comment)

		/// <summary>
		/// Performs changing specified objects using transitions between this and other stages.
		/// </summary>
		/// <param name="objects">Objects.</param>
		/// <param name="comment">Comment to modification.</param>
		public List<ReferenceObject> Change(IEnumerable<ReferenceObject> objects, string comment)
		{
			return SetObjectsStage(Connection, this, objects, TransitionCheckType.Manual, comment);
		}

		/// <summary>
		/// Performs changing specified objects using transitions between this and other stages.
		/// </summary>
		/// <param name="objects">Objects.</param>
		/// <param name="comment">Comment to modification.</param>
		public ValueTask<List<ReferenceObject>> ChangeAsync(IEnumerable<ReferenceObject> objects, string comment, CancellationToken token = default)
		{
			return SetObjectsStageAsync(Connection, this, objects, TransitionCheckType.Manual, comment, token);
		}
		#endregion

		#region AutomaticChange(IEnumberable<ReferenceObject> objects)

		/// <summary>
		/// Performs automatic changing specified objects using transitions between stages.
		/// </summary>
		/// <param name="objects">Objects.</param>
		public List<ReferenceObject> AutomaticChange(IEnumerable<ReferenceObject> objects)
		{
			return SetObjectsStage(Connection, this, objects, TransitionCheckType.Automatic, String.Empty);
		}

		/// <summary>
		/// Performs automatic changing specified objects using transitions between stages.
		/// </summary>
		/// <param name="objects">Objects.</param>
		public ValueTask<List<ReferenceObject>> AutomaticChangeAsync(IEnumerable<ReferenceObject> objects, CancellationToken token = default)
		{
			return SetObjectsStageAsync(Connection, this, objects, TransitionCheckType.Automatic, String.Empty, token);
		}
		#endregion
		#region AutomaticChange(IEnumberable<ReferenceObject> objects, String comment)

		/// <summary>
		/// Performs automatic changing specified objects using transitions between stages.
		/// </summary>
		/// <param name="objects">Objects.</param>
		/// <param name="comment">Comment to modification.</param>
		public List<ReferenceObject> AutomaticChange(IEnumerable<ReferenceObject> objects, string comment)
		{
			return SetObjectsStage(Connection, this, objects, TransitionCheckType.Automatic, comment);
		}

		/// <summary>
		/// Performs automatic changing specified objects using transitions between stages.
		/// </summary>
		/// <param name="objects">Objects.</param>
		/// <param name="comment">Comment to modification.</param>
		public ValueTask<List<ReferenceObject>> AutomaticChangeAsync(IEnumerable<ReferenceObject> objects, string comment, CancellationToken token = default)
		{
			return SetObjectsStageAsync(Connection, this, objects, TransitionCheckType.Automatic, comment, token);
		}

		/// <summary>
		/// Shared by every Set, Change, AutomaticChange and Clear overload; a null stage means
		/// clearing. Returns only the objects whose stage the server actually changed.
		/// </summary>
		private static List<ReferenceObject> SetObjectsStage(
			ServerConnection connection,
			Stage stage,
			IEnumerable<ReferenceObject> objects,
			TransitionCheckType checkTransitions,
			string comment)
		{
			if (objects == null)
			{
				throw new ArgumentNullException(nameof(objects));
			}

			// The connection is used here without a null check; the public Clear overloads check
			// it and the instance methods pass the stage's own Connection.
			if (stage == null)
			{
				if (!connection.IsAdministrator)
				{
					throw new InvalidOperationException(Messages.ClearObjectStageDeniedError);
				}
			}
			else
			{
				// The stage must already exist on the server: a stage with id 0 (never saved) or
				// one already deleted is rejected.
				if (stage.Id == 0 || stage.IsDeleted)
				{
					throw new ArgumentException(String.Format(Messages.StageDoesNotExistError, stage), nameof(stage));
				}
			}

			// objectsToValue is the request, with object ids grouped by reference id; objectsMap
			// links each sent key back to its object for the response.
			var objectsToValue = new List<GroupObjects<int>>();
			var objectsMap = new Dictionary<ObjectKey, ReferenceObject>();

			foreach (var ro in objects)
			{
				// Unsaved, deleted or null objects, and objects whose class has no scheme, are
				// silently left out rather than causing an error.
				if (ro == null || ro.IsAdded || ro.IsDeleted || ro.Class.Scheme == null)
				{
					continue;
				}

				// When setting a stage, an object whose class scheme does not list that stage is
				// skipped as well.
				if (stage != null && ro.Class.Scheme.Stages.FirstOrDefault(schemeStage => schemeStage.Stage == stage) == null)
				{
					continue;
				}

				// A handler may veto the change; vetoed objects are not sent.
				if (!ro.RaiseStageChanging(stage))
				{
					continue;
				}

				// Linear search over the groups, so there is one group per distinct reference id.
				GroupObjects<int> group = objectsToValue.FirstOrDefault(g => g.GroupId == ro.Reference.Id);

				if (group == null)
				{
					group = new GroupObjects<int>
					{
						GroupId = ro.Reference.Id,
						Objects = new List<int>()
					};

					objectsToValue.Add(group);
				}

				var objectKey = new ObjectKey(group.GroupId, ro._baseObject.Id);

				// The same object passed twice is sent once. Example: objects A, A and B from one
				// reference give one group holding the ids of A and B.
				if (objectsMap.ContainsKey(objectKey))
				{
					continue;
				}

				group.Objects.Add(objectKey.ObjectId);
				objectsMap.Add(objectKey, ro);
			}

			// When every object was filtered out, or the input was empty, the server is not called
			// and an empty list comes back.
			if (objectsMap.Count == 0)
			{
				return new List<ReferenceObject>();
			}

			// Id 0 is what tells the server to clear the stage.
			var stageId = stage?.Id ?? 0;
			SetObjectsStageResult serverResponse = connection.Server.SetObjectsStage(objectsToValue, stageId, comment, checkTransitions, null);

			return MakeSetObjectStageResult(objectsMap, serverResponse, stageId);
		}

		/// <summary>
		/// Asynchronous counterpart of SetObjectsStage with the same filtering, grouping and
		/// dedupe, passing the token to the server call.
		/// </summary>
		private static async ValueTask<List<ReferenceObject>> SetObjectsStageAsync(
			ServerConnection connection,
			Stage stage,
			IEnumerable<ReferenceObject> objects,
			TransitionCheckType checkTransitions,
			string comment,
			CancellationToken token)
		{
			if (objects == null)
			{
				throw new ArgumentNullException(nameof(objects));
			}

			if (stage == null)
			{
				if (!connection.IsAdministrator)
				{
					throw new InvalidOperationException(Messages.ClearObjectStageDeniedError);
				}
			}
			else
			{
				if (stage.Id == 0 || stage.IsDeleted)
				{
					throw new ArgumentException(String.Format(Messages.StageDoesNotExistError, stage), nameof(stage));
				}
			}

			var objectsToValue = new List<GroupObjects<int>>();
			var objectsMap = new Dictionary<ObjectKey, ReferenceObject>();

			foreach (var ro in objects)
			{
				if (ro == null || ro.IsAdded || ro.IsDeleted || ro.Class.Scheme == null)
				{
					continue;
				}

				if (stage != null && ro.Class.Scheme.Stages.FirstOrDefault(schemeStage => schemeStage.Stage == stage) == null)
				{
					continue;
				}

				if (!ro.RaiseStageChanging(stage))
				{
					continue;
				}

				GroupObjects<int> group = objectsToValue.FirstOrDefault(g => g.GroupId == ro.Reference.Id);

				if (group == null)
				{
					group = new GroupObjects<int>
					{
						GroupId = ro.Reference.Id,
						Objects = new List<int>()
					};

					objectsToValue.Add(group);
				}

				var objectKey = new ObjectKey(group.GroupId, ro._baseObject.Id);

				if (objectsMap.ContainsKey(objectKey))
				{
					continue;
				}

				group.Objects.Add(objectKey.ObjectId);
				objectsMap.Add(objectKey, ro);
			}

			if (objectsMap.Count == 0)
			{
				return new List<ReferenceObject>();
			}

			var stageId = stage?.Id ?? 0;
			SetObjectsStageResult serverResponse = await connection.Server.SetObjectsStageAsync(objectsToValue, stageId, comment, checkTransitions, token).ConfigureAwait(false);

			return MakeSetObjectStageResult(objectsMap, serverResponse, stageId);
		}

		/// <summary>
		/// Applies the server's reply: each reported key updates its object and raises its changed
		/// event with the previous stage; keys the server returns that were not sent are ignored.
		/// </summary>
		private static List<ReferenceObject> MakeSetObjectStageResult(Dictionary<ObjectKey, ReferenceObject> objectsMap, SetObjectsStageResult serverResponse, int newStageId)
		{
			var result = new List<ReferenceObject>(serverResponse.Values.Count);

			foreach (var pair in serverResponse.Values)
			{
				if (!objectsMap.TryGetValue(pair.Key, out var ro))
				{
					continue;
				}

				// The old stage is read before ResetStage overwrites it, so the event can report
				// what the object had before.
				var oldStage = ro.SystemFields.Stage;

				// The per-object value from the server is handed to ResetStage together with the
				// new stage id, which is 0 for a clear.
				ro.ResetStage(newStageId, pair.Value);

				ro.RaiseStageChanged(oldStage?.Stage);

				result.Add(ro);
			}

			return result;
		}
		#endregion Clear/ Set

		#region static

		/// <summary>
		/// Gets all stages.
		/// </summary>
		public static List<Stage> GetStages(ServerConnection connection)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			// Group id 0 asks the server for all stages rather than those of one reference.
			return GetStages(connection, 0);
		}

		public static ValueTask<List<Stage>> GetStagesAsync(ServerConnection connection, CancellationToken token = default)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			return GetStagesAsync(connection, 0, token);
		}

		/// <summary>
		/// Gets all stages for specified class.
		/// </summary>
		public static List<Stage> GetStages(ReferenceInfo reference)
		{
			if (reference == null)
			{
				throw new ArgumentNullException(nameof(reference));
			}

			return GetStages(reference.Connection, reference.Id);
		}

		public static ValueTask<List<Stage>> GetStagesAsync(ReferenceInfo reference, CancellationToken token = default)
		{
			if (reference == null)
			{
				throw new ArgumentNullException(nameof(reference));
			}

			return GetStagesAsync(reference.Connection, reference.Id, token);
		}

		/// <summary>
		/// Gets a stage by identifier.
		/// </summary>
		public static Stage Find(ServerConnection connection, int id)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			// Cache first; the server is asked only on a miss.
			var stage = connection.Data.GetStage(id);

			if (stage == null)
			{
				// A null reply means no such stage, and null is returned.
				var data = connection.Server.GetStage(new GuidKey(id), null);

				if (data != null)
				{
					// The constructor already registers the new stage in the cache, and AddStage
					// is then called on it again.
					stage = new Stage(connection, data);
					connection.Data.AddStage(stage);
				}
			}

			return stage;
		}

		public static async ValueTask<Stage> FindAsync(ServerConnection connection, int id, CancellationToken token = default)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			var stage = connection.Data.GetStage(id);

			if (stage == null)
			{
				var data = await connection.Server.GetStageAsync(new GuidKey(id), token).ConfigureAwait(false);

				if (data != null)
				{
					stage = new Stage(connection, data);
					connection.Data.AddStage(stage);
				}
			}

			return stage;
		}

		/// <summary>
		/// Gets a stage by guid.
		/// </summary>
		public static Stage Find(ServerConnection connection, Guid guid)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			var stage = connection.Data.GetStage(guid);

			if (stage == null)
			{
				var data = connection.Server.GetStage(new GuidKey(guid), null);

				if (data != null)
				{
					stage = new Stage(connection, data);
					connection.Data.AddStage(stage);
				}
			}

			return stage;
		}

		public static async ValueTask<Stage> FindAsync(ServerConnection connection, Guid guid, CancellationToken token = default)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			var stage = connection.Data.GetStage(guid);

			if (stage == null)
			{
				var data = await connection.Server.GetStageAsync(new GuidKey(guid), token).ConfigureAwait(false);

				if (data != null)
				{
					stage = new Stage(connection, data);
					connection.Data.AddStage(stage);
				}
			}

			return stage;
		}

		/// <summary>
		/// Find the stage by name.
		/// </summary>
		public static Stage Find(ServerConnection connection, String name)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			// Null, empty or whitespace names return null without a cache lookup or server call.
			if (String.IsNullOrWhiteSpace(name))
			{
				return null;
			}

			var stage = connection.Data.GetStage(name);

			if (stage == null)
			{
				var data = connection.Server.FindStage(name);

				if (data != null)
				{
					stage = new Stage(connection, data);
					connection.Data.AddStage(stage);
				}
			}

			return stage;
		}

		public static async ValueTask<Stage> FindAsync(ServerConnection connection, String name, CancellationToken token = default)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			if (String.IsNullOrWhiteSpace(name))
			{
				return null;
			}

			var stage = connection.Data.GetStage(name);

			if (stage == null)
			{
				var data = await connection.Server.FindStageAsync(name, token).ConfigureAwait(false);

				if (data != null)
				{
					stage = new Stage(connection, data);
					connection.Data.AddStage(stage);
				}
			}

			return stage;
		}

		private static List<Stage> GetStages(ServerConnection connection, int groupId)
		{
			// Each stage returned creates a new Stage object, and its constructor adds it to the
			// connection's cache.
			return connection.Server.GetStages(groupId).Select(s => new Stage(connection, s)).ToList();
		}

		private static async ValueTask<List<Stage>> GetStagesAsync(ServerConnection connection, int groupId, CancellationToken token)
		{
			return (await connection.Server.GetStagesAsync(groupId, token).ConfigureAwait(false)).Select(s => new Stage(connection, s)).ToList();
		}

		public static Dictionary<int, SimpleStage> LoadSimpleStages(ServerConnection connection)
		{
			// A null or disconnected connection yields an empty dictionary instead of a server
			// call.
			if (connection == null || !connection.IsConnected)
			{
				return new Dictionary<int, SimpleStage>();
			}

			return connection.Server.LoadSimpleStages();
		}

		public static ValueTask<Dictionary<int, SimpleStage>> LoadSimpleStagesAsync(ServerConnection connection, CancellationToken token = default)
		{
			if (connection == null || !connection.IsConnected)
			{
				return new ValueTask<Dictionary<int, SimpleStage>>(new Dictionary<int, SimpleStage>());
			}

			return connection.Server.LoadSimpleStagesAsync(token);
		}
		#endregion

		#region obsolete
		/// <summary>
		/// Creates new instance.
		/// </summary>
		[Obsolete("Use new Stage(connection)")]
		public Stage() : this(SelroLia.DOCs.Model.ServerGateway.Connection) { }

		#region Clear/ Set

		/// <summary>
		/// Sets specified stage for the objects.
		/// </summary>
		/// <param name="stage">Stage.</param>
		/// <param name="objects">Objects.</param>
		[Obsolete("Use Stage.Set")]
		public static List<ReferenceObject> SetObjectsStage(Stage stage, IEnumerable<ReferenceObject> objects)
		{
			// The obsolete static helpers below all use the global ServerGateway connection and
			// forward to the shared implementations.
			return SetObjectsStage(ServerGateway.Connection, stage, objects, TransitionCheckType.None, String.Empty);
		}

		/// <summary>
		/// Changes specified stage for the objects.
		/// </summary>
		/// <param name="stage">Stage.</param>
		/// <param name="objects">Objects.</param>
		[Obsolete("Use Stage.Change")]
		public static List<ReferenceObject> ChangeObjectsStage(Stage stage, IEnumerable<ReferenceObject> objects)
		{
			return SetObjectsStage(ServerGateway.Connection, stage, objects, TransitionCheckType.Manual, String.Empty);
		}

		/// <summary>
		/// Changes specified stage for the objects using the check rule.
		/// </summary>
		/// <param name="stage">Stage.</param>
		/// <param name="objects">Objects.</param>
		[Obsolete("Use Stage.AutomaticChange")]
		public static List<ReferenceObject> AutomaticChangeObjectsStage(Stage stage, IEnumerable<ReferenceObject> objects)
		{
			return SetObjectsStage(ServerGateway.Connection, stage, objects, TransitionCheckType.Automatic, String.Empty);
		}
		#endregion Clear/ Set

		/// <summary>
		/// Gets all stages.
		/// </summary>
		[Obsolete("Use GetStages(connection)")]
		public static List<Stage> GetStages()
		{
			return GetStages(ServerGateway.Connection);
		}

		/// <summary>
		/// Gets a stage by guid.
		/// </summary>
		[Obsolete("Use Find(connection, stageGuid)")]
		public static Stage Find(Guid stageGuid)
		{
			return Find(ServerGateway.Connection, stageGuid);
		}

		/// <summary>
		/// Find the stage by name.
		/// </summary>
		[Obsolete("Use Find(connection, stageName)")]
		public static Stage Find(String stageName)
		{
			return Find(ServerGateway.Connection, stageName);
		}

		[Obsolete("Не используется. Будет удалено в следующей версии.")]
		public bool RequireModificationNotice
		{
			// Always reports false; setting it throws NotSupportedException.
			get
			{
				return false;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		[Obsolete("Не используется. Будет удалено в следующей версии.")]
		public bool SetModificationNoticeReady
		{
			get 
			{
				return false;
			}
			set 
			{
				throw new NotSupportedException();
			}
		}
		#endregion obsolete

		/// <summary>
		/// Snapshot of the editable values taken when an edit opens, plus how many BeginChanges
		/// calls are still open.
		/// </summary>
		private sealed class EditData
		{
			public String Name;
			public String Comment;
			/// <summary>
			/// Starts at 1 for the outermost edit; BeginChanges raises it and EndChanges or
			/// CancelChanges lower it, and the edit closes when it is 1.
			/// </summary>
			public int ChangeCounter;

			public EditData(Stage stage)
			{
				Update(stage.Name, stage.Comment);

				ChangeCounter = 1;
			}

			public void Update(String name, String comment)
			{
				Name = name;
				Comment = comment;
			}
		}
	}
}
