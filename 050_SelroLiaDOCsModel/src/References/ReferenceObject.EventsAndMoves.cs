/*
 * Implements signing, change events, ordering and on-demand loading for a reference object.
 * SetSignature validates its input, then either fills an unsigned signature slot that matches the
 * user or adds a new signed entry. Parameter, stage and desktop-operation events go to the owning
 * reference's RaiseObjectChanged, and macro exceptions that request cancellation become a false
 * result. MoveUp, MoveDown and Swap all go through MoveCore, which swaps order values in memory or
 * on the server and then raises move events. The Load overloads choose between loading only
 * parameters, loading a single link, or loading both in one combined pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Undo;
using SelroLia.DOCs.RPC.Client;
using LinkInfo = SelroLia.DOCs.Model.References.Links.LinkInfo;
using Parameter = SelroLia.DOCs.Model.Parameters.Parameter;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;
using Signature = SelroLia.DOCs.Model.Signatures.Signature;
using SignatureType = SelroLia.DOCs.Model.Signatures.SignatureType;
using ParameterGroupEvent = SelroLia.DOCs.Model.References.Events.ParameterGroupEvent;
using SignatureState = SelroLia.DOCs.Model.Signatures.SignatureState;

namespace SelroLia.DOCs.Model.References
{
	public partial class ReferenceObject : DesktopObject
	{
		/// <summary>
		/// Returns false on any failed check unless throwOnError is set, in which case it throws
		/// instead. The checks run in order: signature support, user, signature type, then no
		/// existing signature of that type already locked by the same user. The digital signature
		/// is computed only when a certificate is supplied.
		/// </summary>
		public bool SetSignature(SelroLia.DOCs.Model.References.Users.User user, SignatureType signatureType, string resolution, bool throwOnError, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate = null)
		{
			if (!Reference.ParameterGroup.SupportsSignature)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.ObjectNotSupportSignatures);
				}

				return false;
			}

			if (user == null)
			{
				if (throwOnError)
				{
					throw new ArgumentException(SelroLia.DOCs.Resources.Strings.Messages.UserNotSetError);
				}

				return false;
			}

			if (signatureType == null)
			{
				if (throwOnError)
				{
					throw new ArgumentException(SelroLia.DOCs.Resources.Strings.Messages.EmptySignatureTypeWarning);
				}

				return false;
			}

			// The collection is locked for each lookup only, so it is not held locked while the
			// digital signature is generated.
			var signatures = Signatures.LoadInternalCollection();
			Signature existSignature;
			lock (signatures)
			{
				// An actual UserLocked signature of the same type by the same user means this user
				// has already signed with that type.
				existSignature = signatures.FirstOrDefault(s => s.SignatureObjectType == signatureType && s.UserId == user.Id && s.State == SignatureState.UserLocked && s.Actual);
			}

			if (existSignature != null)
			{
				if (throwOnError)
				{
					throw new ArgumentException(String.Format(SelroLia.DOCs.Resources.Strings.Messages.SignatureAlreadySetError, signatureType, user));
				}

				return false;
			}

			byte[] digitalSignature = null;
			string signedParameters = string.Empty;
			if (certificate != null)
			{
				// The signed content lists the class's signing parameters, and its text form is
				// stored with the signature as SignedParameters.
				var content = GetDigitalSignatureContent();
				digitalSignature = Signature.GenerateDigitalSignature(this, certificate, content.GetData());
				signedParameters = content.ToString();
			}

			Signature processedSignature;
			lock (signatures)
			{
				// Looks for an AddedOnly slot of this type that the user may fill: a slot with no
				// assigned user, a slot assigned to this exact user, or a slot assigned to a group
				// whose internal users include this user.
				processedSignature = signatures.FirstOrDefault(s => (s.State == SignatureState.AddedOnly) && s.SignatureObjectType == signatureType && ((s.UserObject == null) || ((s.UserObject.IsUser) ? s.UserObject == user : (s.UserObject.GetAllInternalUsers(false).FirstOrDefault(u => u == user) != null))));
			}

			if (processedSignature != null)
			{
				// Filling the slot sets the user, the resolution and the UserLocked state. The
				// result of Edit is the result of the whole call.
				processedSignature.UserId = user._baseObject.Id;
				processedSignature.Resolution = resolution;
				processedSignature.State = SignatureState.UserLocked;
				// Without a certificate, whatever DigitalSignature and SignedParameters the slot
				// already holds are kept.
				if (digitalSignature != null)
				{
					processedSignature.DigitalSignature = digitalSignature;
					processedSignature.SignedParameters = signedParameters;
				}

				return processedSignature.Edit();
			}

			// No matching slot was found, so a new signature is added and signed in one step, and
			// success means a non-null result.
			var signature = Signatures.AddAndSign(signatureType, user, resolution, digitalSignature, signedParameters);
			return signature != null;
		}

		public List<Signature> GetSignatures(int objectVersion)
		{
			// The current version is answered from the signatures already held by this object. Any
			// other version makes a server request.
			if (objectVersion == SystemFields.Version)
			{
				return Signatures.ToList();
			}

			var signaturesData = Reference.Connection.Server.GetSignatures(Reference.Id, Id, objectVersion);
			var signatures = new List<Signature>(signaturesData.Count);
			foreach (var signatureData in signaturesData)
			{
				// Each signature from the server is wrapped with this object's Signatures
				// collection as its owner.
				signatures.Add(new Signature(signatureData, Signatures));
			}

			return signatures;
		}

		/// <summary>
		/// The base implementation returns null, and derived types may override it to supply data
		/// to sign.
		/// </summary>
		public virtual byte[] GetSigningReferenceObjectData()
		{
			return null;
		}

		public DigitalSignatureContent GetDigitalSignatureContent()
		{
			// If the class defines no signing parameters, the content has an empty parameter list
			// instead of null.
			var signingParams = this.Class.GetSigningParametersInfo();
			DigitalSignatureContent content = new DigitalSignatureContent(this)
			{
				Parameters = (signingParams?.SigningParameters ?? new List<string>()).ToArray(),
			};
			return content;
		}

		public void OnParameterChanged(Parameter p)
		{
			// The value passed as the old value is the parameter's current value, because this
			// overload has no earlier value to give.
			RaiseParameterChanged(p, p?.Value);
		}

		internal virtual void RaiseParameterChanged(Parameter p, object oldValue)
		{
			// The virtual hook runs first. The reference-level event is raised only for a non-null
			// parameter.
			OnParameterChanged(p, oldValue);
			if (p != null)
			{
				Reference.RaiseObjectChanged(new ObjectParameterChangedEventArgs(this, p, oldValue));
			}
		}

		protected virtual void OnParameterChanged(Parameter p, object oldValue)
		{
		}

		/// <summary>
		/// Returns false when a macro cancels silently (Cancel set, ShowMessage clear) and rethrows
		/// any other macro exception. If the event raises nothing, the virtual CanChangeParameter
		/// decides.
		/// </summary>
		internal bool RaiseChangingParameter(Parameter p, object newValue)
		{
			try
			{
				Reference.RaiseObjectChanged(new ObjectParameterChangingEventArgs(this, p, newValue));
			}
			catch (MacroException e)
			{
				if (e.Cancel && !e.ShowMessage)
				{
					return false;
				}

				throw;
			}

			return CanChangeParameter(p, newValue);
		}

		public virtual bool CanChangeParameter(Parameter p, object newValue)
		{
			return true;
		}

		internal bool CanRaiseChangingLink(LinkInfo link)
		{
			// Checks only whether the reference would raise a changing-link event for this link.
			// Both values are passed as null because no new value is involved yet.
			var args = new ObjectLinkChangingEventArgs(this, link, null, null);
			return Reference.CanRaiseObjectChanged(args);
		}

		public bool IsUnique(out ReferenceObject existingObject)
		{
			// The uniqueness check runs only while the object is being changed, so an object not
			// in edit mode is always reported as unique. Force is set and throwing is turned off,
			// so a conflict comes back as a result and the existing object is looked up from it.
			if (Changing)
			{
				var result = _baseObject.CheckUnique(throwOnNotUnique: false, force: true);
				if (result != null)
				{
					existingObject = ReferenceCheckUnique.FindExistingObject(Reference, result);
					return false;
				}
			}

			existingObject = null;
			return true;
		}

		protected internal void SetGlobalValue(Parameter parameter, object serverValue)
		{
			// The server is updated first and the local parameter only afterwards, so a server
			// failure leaves the local value unchanged.
			var newValue = new SelroLia.DOCs.Data.Parameter { ParameterId = parameter.ParameterInfo.Id, Value = serverValue, };
			Reference.Connection.Server.SetGlobalValues(Reference.Id, Id, new List<SelroLia.DOCs.Data.Parameter>(1) { newValue });
			parameter.UpdateValue(serverValue);
		}

		public ObjectStageInfo ObjectStages
		{
			get
			{
				// Returns null when the parameter group has no stages. Otherwise it creates the
				// stage info once and caches it in _objectStages.
				if (!Reference.ParameterGroup.SupportsStages)
				{
					return null;
				}

				return _objectStages ?? (_objectStages = new ObjectStageInfo(this));
			}
		}

		internal bool RaiseStageChanging(Stage stage)
		{
			// The reference event runs before the virtual hook. An exception from the event
			// propagates, so the hook is reached only if no handler throws.
			Reference.RaiseObjectChanged(new ObjectStageChangingEventArgs(this, stage));
			return OnStageChanging(stage);
		}

		protected virtual bool OnStageChanging(Stage stage)
		{
			return true;
		}

		internal void RaiseStageChanged(Stage oldStage)
		{
			// After the change, the hook runs before the reference event, which is the reverse of
			// the changing order.
			OnStageChanged(oldStage);
			Reference.RaiseObjectChanged(new ObjectStageChangedEventArgs(this, oldStage));
		}

		protected virtual void OnStageChanged(Stage oldStage)
		{
		}

		internal bool Initializing
		{
			// False when no edit data exists.
			get { return _editData?.Initializing ?? false; }
		}

		internal override bool RaiseCheckingOut(DesktopOperationInfo operation, bool delete)
		{
			// The base check runs first and short-circuits, so no event is raised if the base
			// refuses. Deleting an object of a slave reference also notifies the reference's link
			// info.
			return base.RaiseCheckingOut(operation, delete) && RaiseEvent(() =>
			{
				RaiseEvent(() =>
				{
					Reference.RaiseObjectChanged(new ObjectDesktopCheckingOutEventArgs(this, operation));
				});

				if (delete && Reference.IsSlave)
				{
					Reference.LinkInfo.OnObjectDeleted(this);
				}
			});
		}

		internal override bool RaiseCheckingIn(DesktopOperationInfo operation)
		{
			return base.RaiseCheckingIn(operation) && RaiseEvent(() =>
			{
				Reference.RaiseObjectChanged(new ObjectDesktopCheckingInEventArgs(this, operation));
			});
		}

		internal override void RaiseCheckIn(DesktopOperationInfo operation)
		{
			RaiseEvent(() =>
			{
				Reference.RaiseObjectChanged(new ObjectDesktopCheckInEventArgs(this, operation));
			});

			base.RaiseCheckIn(operation);
		}

		/// <summary>
		/// Converts a macro cancellation into false when it runs outside the client side or when no
		/// message is to be shown. Every other case rethrows, so a client-side cancellation with a
		/// message still reaches the caller.
		/// </summary>
		private static bool RaiseEvent(Action eventAction)
		{
			if (eventAction == null)
			{
				throw new ArgumentNullException("eventAction");
			}

			try
			{
				eventAction();
				return true;
			}
			catch (MacroException e)
			{
				if (e.Cancel && (!DynamicMacro.ExecutionPlace.IsOnClientSide() || !e.ShowMessage))
				{
					return false;
				}

				throw;
			}
		}

		internal override bool RaiseUndoingCheckOut(DesktopOperationInfo operation)
		{
			return base.RaiseUndoingCheckOut(operation) && RaiseEvent(() =>
			{
				RaiseEvent(() =>
				{
					Reference.RaiseObjectChanged(new ObjectDesktopUndoingCheckOutEventArgs(this, operation));
				});
			});
		}

		internal override bool RaiseRestoring(DesktopOperationInfo operation)
		{
			return base.RaiseRestoring(operation) && RaiseEvent(() =>
			{
				RaiseEvent(() =>
				{
					Reference.RaiseObjectChanged(new ObjectDesktopChangedEventArgs(this, operation) { TypeOfChange = ObjectDesktopChangedEventArgs.TypeOfStateChange.Before });
				});
			});
		}

		protected override void OnRestore()
		{
			base.OnRestore();
			// After the base restore, the parameter group's RestoreObjectChanged macro handlers
			// are run with this object as context.
			Reference.ParameterGroup.EventHandlers.RaiseEvent(ParameterGroupEvent.RestoreObjectChanged, new MacroContext(this), Reference);
		}

		internal override bool RaiseClearingRecycleBin(DesktopOperationInfo operation)
		{
			// Sends the same Before-type desktop change event as RaiseRestoring, tagged with the
			// recycle-bin operation.
			return base.RaiseClearingRecycleBin(operation) && RaiseEvent(() =>
			{
				RaiseEvent(() =>
				{
					Reference.RaiseObjectChanged(new ObjectDesktopChangedEventArgs(this, operation) { TypeOfChange = ObjectDesktopChangedEventArgs.TypeOfStateChange.Before });
				});
			});
		}

		public bool MoveUp()
		{
			return Move(true);
		}

		public bool MoveDown()
		{
			return Move(false);
		}

		private bool Move(bool up)
		{
			ReferenceObject neigborObject = null;
			// While a one-to-many table's master object is being changed, the neighbour is the row
			// whose in-memory order is one less (up) or one more (down). For example, moving order
			// 4 up looks for order 3. Otherwise only saved objects (Id > 0) look up a neighbour in
			// their collection.
			if (Reference.ParameterGroup.IsTableOneToMany && MasterObject.Changing)
			{
				neigborObject = Reference.Objects.FirstOrDefault(o => o._baseObject.ObjectInfo.Order == _baseObject.ObjectInfo.Order + (up ? -1 : 1));
			}
			else if (_baseObject.Id > 0)
			{
				neigborObject = GetNeighborObject(up);
			}

			// A null neighbour, such as the first item moving up, makes MoveCore return false.
			return MoveCore(neigborObject);
		}

		public bool Swap(ReferenceObject objectToSwap)
		{
			return MoveCore(objectToSwap);
		}

		private bool MoveCore(ReferenceObject objectToSwap)
		{
			// Swaps are refused for a null object, the same object, an object from another
			// reference, one with a different parent, or a group without ordering.
			if (!Reference.ParameterGroup.SupportsOrder || objectToSwap == null || objectToSwap == this || objectToSwap.Reference != Reference || Parent != objectToSwap.Parent)
			{
				return false;
			}

			// The old orders are captured before any swap because the move events report them.
			int oldOrder = SystemFields.Order.Value;
			int oldSwappedOrder = objectToSwap.SystemFields.Order.Value;

			if (Reference.ParameterGroup.IsTableOneToMany && MasterObject.Changing)
			{
				((OneToManyTable)Reference.LinkInfo).OrderObjects();

				var orderTmp = objectToSwap._baseObject.ObjectInfo.Order;
				objectToSwap._baseObject.ObjectInfo.Order = _baseObject.ObjectInfo.Order;
				_baseObject.ObjectInfo.Order = orderTmp;

				_baseObject.IsModified = objectToSwap._baseObject.IsModified = true;
				objectToSwap.RaiseMoved(oldSwappedOrder);
				((ObjectListLoader)Reference.Objects._loader).Sort(Reference.LoadSettings);
			}
			else if (_baseObject.Id > 0)
			{
				// For saved objects the server swaps the orders first. A null answer aborts before
				// any local state changes.
				var newOrders = Reference.Connection.Server.SwapObjectOrders(Reference.Id, _baseObject.Id, objectToSwap.Id);
				if (newOrders == null)
				{
					return false;
				}

				var orderCollection = GetObjectCollection();
				var orderTmp = objectToSwap._baseObject.ObjectInfo.Order;
				objectToSwap._baseObject.ObjectInfo.Order = _baseObject.ObjectInfo.Order;
				_baseObject.ObjectInfo.Order = orderTmp;
				// Which Replace runs first depends on which object came earlier in the collection,
				// so both objects end in each other's positions.
				if (oldOrder < oldSwappedOrder)
				{
					var tmp = objectToSwap;
					orderCollection.Replace(objectToSwap, this);
					orderCollection.Replace(this, tmp);
				}
				else
				{
					var tmp = this;
					orderCollection.Replace(this, objectToSwap);
					orderCollection.Replace(objectToSwap, tmp);
				}

				objectToSwap.RaiseMoved(oldSwappedOrder);
				// The server's new orders are copied into the cache. A loaded one-to-many list is
				// then re-sorted to match them.
				Reference.Cache.UpdateOrders(newOrders);
				if (Reference.ParameterGroup.IsTableOneToMany && Reference.Objects.State == LoadState.Loaded)
				{
					((ObjectListLoader)Reference.Objects._loader).Sort(Reference.LoadSettings);
				}
			}
			else
			{
				// Unsaved objects outside an edited one-to-many table cannot be moved.
				return false;
			}

			var undoManager = UndoManager;
			// An undo action is recorded only while an undo block is open.
			if (undoManager != null && undoManager.BlockOpened)
			{
				undoManager.AddUndoAction(new MoveReferenceObjectAction(this, objectToSwap));
			}

			// The swapped object's move event is raised before this one, and each reports its own
			// earlier order.
			RaiseMoved(oldOrder);
			return true;
		}

		internal void RaiseMoved(int oldOrder)
		{
			OnMoved();
			Reference.RaiseObjectChanged(new ObjectOrderChangedEventArgs(this, oldOrder));
		}

		protected virtual void OnMoved()
		{
		}

		#region Работа с соседними объектами

		private ReferenceObject GetNeighborObject(bool up)
		{
			ReferenceObjectCollection orderCollection = GetObjectCollection();
			// Returns null at either end: index 0 moving up, or the last index moving down. For
			// example, with 3 items, index 2 moving down gives no neighbour.
			int currentIndex = orderCollection.IndexOf(this);
			int indexNew = -1;

			if (up && currentIndex > 0)
			{
				indexNew = currentIndex - 1;
			}
			else if (!up && currentIndex < (orderCollection.Count() - 1))
			{
				indexNew = currentIndex + 1;
			}

			if (indexNew != -1)
			{
				return orderCollection[indexNew];
			}

			return null;
		}

		private ReferenceObjectCollection GetObjectCollection()
		{
			// Objects with a parent are ordered among that parent's children. Root objects are
			// ordered among all of the reference's objects.
			if (Parent != null)
			{
				return Parent.Children;
			}

			return Reference.Objects;
		}
		#endregion

		internal ObjectKey GetObjectKey()
		{
			return new ObjectKey(Reference.Id, _baseObject.Id);
		}

		public void IncreaseSelectionRank(string context)
		{
			Reference.Connection.Server.IncreaseSelectionObjectRank(Reference.Id, Id, context);
		}

		/// <summary>
		/// Возвращает объекты-файлы, привязанные к данному объекту (и привязанные к файлам, привязанным к текущему объекту).
		/// </summary>
		/// <returns>Возвращает объекты-файлы, привязанные к данному объекту (и привязанные к файлам, привязанным к текущему объекту).</returns>
		public List<FileObject> GetAllLinkedFiles()
		{
			List<FileObject> files = new List<FileObject>();
			// Collects objects from to-many links whose slave group is the system Files group,
			// keeping only FileObject instances.
			foreach (var rel in Links.ToMany)
			{
				if (rel.LinkGroup.SlaveGroup != null && rel.LinkGroup.SlaveGroup.Guid == SystemParameterGroups.Files && rel.Objects.Any())
				{
					files.AddRange(rel.Objects.OfType<FileObject>());
				}
			}

			foreach (var rel in Links.ToOne)
			{
				// Adds the linked object of to-one links to the Files group when it is a
				// FileObject.
				if (rel.LinkGroup.SlaveGroup != null && rel.LinkGroup.SlaveGroup.Guid == SystemParameterGroups.Files)
				{
					var file = rel.LinkedObject as FileObject;
					if (file != null)
					{
						files.Add(file);
					}
				}
			}

			return files;
		}

		/// <remarks>
		/// Если собирается использоваться фильтр <see cref="LoadSettings.Filter"/>,
		/// то рекомендуется создать экземпляр <see cref="ObjectsAdditionalParametersLoader"/>
		/// для выполнения фильтрации в базе сразу после загрузки параметров объекта.
		/// </remarks>
		public void Load(IReadOnlyCollection<Guid> parameters, IReadOnlyCollection<Guid> toOneLinks = null)
		{
			// An object with Id 0 has not been saved and has nothing to load, and the call also
			// does nothing when both lists are null or empty.
			if (Id == 0)
			{
				return;
			}

			bool noneParametersToLoad = parameters.IsNullOrEmptyReadOnlyCollection();
			bool noneToOneLinksToLoad = toOneLinks.IsNullOrEmptyReadOnlyCollection();
			if (noneParametersToLoad && noneToOneLinksToLoad)
			{
				return;
			}

			Dictionary<ParameterInfo, int> parametersToLoad = null;
			List<OneToOneLink> toOneLinksToLoad = null;

			if (!noneToOneLinksToLoad)
			{
				// Only to-one links that are requested and have neither their objects nor their
				// linked ids loaded are included.
				toOneLinksToLoad = Links.ToOne.Where(x => !x.IsLoaded && !x.IsLinkedObjectIdsLoaded && toOneLinks.Contains(x.LinkGroup.Guid)).ToList();
			}

			// With no to-one link left to load, only the parameters are loaded, through the
			// parameter values.
			if (toOneLinksToLoad.IsNullOrEmpty())
			{
				if (!noneParametersToLoad)
				{
					ParameterValues.LoadParameters(parameters);
				}

				return;
			}

			if (!noneParametersToLoad)
			{
				parametersToLoad = ParameterValues.GetParametersToLoad(parameters);
			}

			// If no parameters need loading and exactly one link does, that link loads itself
			// without a combined loader.
			if (parametersToLoad.IsNullOrEmpty() && toOneLinksToLoad.Count == 1)
			{
				toOneLinksToLoad[0].Load();
				return;
			}

			// Otherwise one additional loader, based on a copy of the reference's load settings,
			// fetches the needed parameters and links in a single pass.
			var settings = Reference.LoadSettings.CopyForAdditionalLoader();

			if (!parametersToLoad.IsNullOrEmpty())
			{
				settings.AddParameters(parametersToLoad.Keys.Select(x => x.Guid).ToArray());
			}

			foreach (var link in toOneLinksToLoad)
			{
				settings.AddRelation(link.LinkGroup.Guid);
			}

			new ObjectsAdditionalParametersLoader(this).Load(settings);
		}

		/// <remarks>
		/// Если собирается использоваться фильтр <see cref="LoadSettings.Filter"/>,
		/// то рекомендуется создать экземпляр <see cref="ObjectsAdditionalParametersLoader"/>
		/// для выполнения фильтрации в базе сразу после загрузки параметров объекта.
		/// </remarks>
		public async ValueTask LoadAsync(IReadOnlyCollection<Guid> parameters, IReadOnlyCollection<Guid> toOneLinks = null, CancellationToken token = default)
		{
			// Follows the same decision path as the synchronous Load and passes the token to each
			// awaited call.
			if (Id == 0)
			{
				return;
			}

			bool noneParametersToLoad = parameters.IsNullOrEmptyReadOnlyCollection();
			bool noneToOneLinksToLoad = toOneLinks.IsNullOrEmptyReadOnlyCollection();
			if (noneParametersToLoad && noneToOneLinksToLoad)
			{
				return;
			}

			Dictionary<ParameterInfo, int> parametersToLoad = null;
			List<OneToOneLink> toOneLinksToLoad = null;

			if (!noneToOneLinksToLoad)
			{
				toOneLinksToLoad = Links.ToOne.Where(x => !x.IsLoaded && !x.IsLinkedObjectIdsLoaded && toOneLinks.Contains(x.LinkGroup.Guid)).ToList();
			}

			if (toOneLinksToLoad.IsNullOrEmpty())
			{
				if (!noneParametersToLoad)
				{
					await ParameterValues.LoadParametersAsync(parameters, token).ConfigureAwait(false);
				}

				return;
			}

			if (!noneParametersToLoad)
			{
				parametersToLoad = ParameterValues.GetParametersToLoad(parameters);
			}

			// A single link with no parameters to load is awaited on its own.
			if (parametersToLoad.IsNullOrEmpty() && toOneLinksToLoad.Count == 1)
			{
				await toOneLinksToLoad[0].LoadAsync(token).ConfigureAwait(false);
				return;
			}

			var settings = Reference.LoadSettings.CopyForAdditionalLoader();

			if (!parametersToLoad.IsNullOrEmpty())
			{
				settings.AddParameters(parametersToLoad.Keys.Select(x => x.Guid).ToArray());
			}

			foreach (var link in toOneLinksToLoad)
			{
				settings.AddRelation(link.LinkGroup.Guid);
			}

			await new ObjectsAdditionalParametersLoader(this).LoadAsync(settings, token).ConfigureAwait(false);
		}

		/// <remarks>
		/// Если собирается использоваться фильтр <see cref="LoadSettings.Filter"/>,
		/// то рекомендуется создать экземпляр <see cref="ObjectsAdditionalParametersLoader"/>
		/// для выполнения фильтрации в базе сразу после загрузки параметров объекта.
		/// </remarks>
		public void Load(IReadOnlyCollection<ParameterInfo> parameters)
		{
			// The settings are new ones built from the parameter group, so they start from that
			// group's defaults rather than a copy of the reference's load settings.
			LoadSettings options = new LoadSettings(Reference.ParameterGroup);
			options.AddParameters(parameters);
			Load(options);
		}

		/// <remarks>
		/// Если собирается использоваться фильтр <see cref="LoadSettings.Filter"/>,
		/// то рекомендуется создать экземпляр <see cref="ObjectsAdditionalParametersLoader"/>
		/// для выполнения фильтрации в базе сразу после загрузки параметров объекта.
		/// </remarks>
		public async ValueTask LoadAsync(IReadOnlyCollection<ParameterInfo> parameters, CancellationToken token = default)
		{
			// As in the synchronous overload, fresh settings from the parameter group are used,
			// with the token passed on.
			LoadSettings options = new LoadSettings(Reference.ParameterGroup);
			options.AddParameters(parameters);
			await LoadAsync(options, token).ConfigureAwait(false);
		}
	}
}
