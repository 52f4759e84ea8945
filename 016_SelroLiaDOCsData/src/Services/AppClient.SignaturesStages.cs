/*
 * Provides blocking, synchronous versions of the client's remote calls. They cover server tasks,
 * server event handlers, the session log, signature types, signatures, stage schemes, stages,
 * object stages, the stages log and reference catalog folders. Each method passes its matching
 * ...Async method group, its own arguments in the same order and the optional call context to
 * TaskSyncCall.Execute, and returns what that call yields. The AttachedTo attribute uses nameof to
 * tie each method to the AppServer operation of the same name, so a renamed or removed server
 * member stops compilation here. The methods are virtual and share no state in this file, so any
 * one can be overridden on its own.
 */
using System;
using System.IO;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.SessionsLog;
using SelroLia.DOCs.Data.Logging.StagesLog;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.Data.Stages;

using AppService = SelroLia.DOCs.Data.Services.AppServer;

namespace SelroLia.DOCs.Data.Services
{
	public abstract partial class AppClient : ServiceClient
	{
		#region Задачи сервера

		/// <summary>
		/// The settings object and the context go to GetServerTasksAsync unchanged. The
		/// ResponseReader that comes back is returned to the caller as is.
		/// </summary>
		[AttachedTo(nameof(AppService.GetServerTasks))]
		public virtual ResponseReader<DynamicDataTable> GetServerTasks(ServerTaskLoadSettings settings, ClientCallContext context = null)
		{
			// The method group is resolved against the argument list that follows it, so the
			// arguments must keep the async method's parameter order.
			return TaskSyncCall.Execute(this.GetServerTasksAsync, settings, context);
		}

		[AttachedTo(nameof(AppService.SaveServerTask))]
		public virtual GuidKey SaveServerTask(ServerTask task, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(this.SaveServerTaskAsync, task, context);
		}

		/// <summary>
		/// This deletes one task by its integer id, while SaveServerTask hands back a GuidKey, so
		/// callers keep track of two kinds of identifier.
		/// </summary>
		[AttachedTo(nameof(AppService.DeleteServerTask))]
		public virtual bool DeleteServerTask(int id, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(this.DeleteServerTaskAsync, id, context);
		}

		[AttachedTo(nameof(AppService.DeleteServerTasks))]
		public virtual bool DeleteServerTasks(int[] ids, ClientCallContext context = null)
		{
			// The ids array is forwarded without a null or empty check, so what an empty or null
			// array does depends entirely on DeleteServerTasksAsync.
			return TaskSyncCall.Execute(this.DeleteServerTasksAsync, ids, context);
		}

		#endregion

		#region Обработчики событий

		[AttachedTo(nameof(AppService.GetServerEventHandlers))]
		public virtual List<ServerEventHandler> GetServerEventHandlers(ClientCallContext context = null)
		{
			// With no argument besides the context, Execute receives only the method group and the
			// context.
			return TaskSyncCall.Execute(this.GetServerEventHandlersAsync, context);
		}

		[AttachedTo(nameof(AppService.SaveServerEventHandler))]
		public virtual ServerEventHandlerSaveResult SaveServerEventHandler(ServerEventHandler eventHandler, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(this.SaveServerEventHandlerAsync, eventHandler, context);
		}

		[AttachedTo(nameof(AppService.DeleteServerEventHandler))]
		public virtual bool DeleteServerEventHandler(Guid eventHandler, ClientCallContext context = null)
		{
			// Handlers are deleted by Guid here, unlike tasks and signature types, which use
			// integer ids.
			return TaskSyncCall.Execute(this.DeleteServerEventHandlerAsync, eventHandler, context);
		}

		[AttachedTo(nameof(AppService.ExportServerEventHandlers))]
		public virtual Stream ExportServerEventHandlers(List<Guid> ids, ClientCallContext context = null)
		{
			// The Stream produced by ExportServerEventHandlersAsync is returned directly, with no
			// copying or rewinding here.
			return TaskSyncCall.Execute(this.ExportServerEventHandlersAsync, ids, context);
		}

		[AttachedTo(nameof(AppService.ImportServerEventHandlers))]
		public virtual List<ServerEventHandler> ImportServerEventHandlers(Stream data, ClientCallContext context = null)
		{
			// The incoming stream is passed through untouched, so its position when the call is
			// made is the position the async method sees.
			return TaskSyncCall.Execute(this.ImportServerEventHandlersAsync, data, context);
		}

		[AttachedTo(nameof(AppService.GetRaisedServerEvents))]
		public virtual List<RaisedServerEvent> GetRaisedServerEvents(DateTime dateTime, ClientCallContext context = null)
		{
			// The DateTime is forwarded with no conversion of its Kind, so any time-zone meaning
			// is settled on the async side.
			return TaskSyncCall.Execute(this.GetRaisedServerEventsAsync, dateTime, context);
		}

		[AttachedTo(nameof(AppService.GetNewOnsetDateRaisedEvents))]
		public virtual List<RaisedServerEvent> GetNewOnsetDateRaisedEvents(ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(this.GetNewOnsetDateRaisedEventsAsync, context);
		}

		#endregion

		#region Журнал сессий

		[AttachedTo(nameof(AppService.GetSessionEventDetail))]
		public virtual SessionLogEventDetails GetSessionEventDetail(long eventId, ClientCallContext context = null)
		{
			// This is the single-item form of the lookup; GetSessionEventDetails below takes an
			// array of ids and returns an array of details.
			return TaskSyncCall.Execute(this.GetSessionEventDetailAsync, eventId, context);
		}

		[AttachedTo(nameof(AppService.GetSessionEventDetails))]
		public virtual SessionLogEventDetails[] GetSessionEventDetails(long[] eventIds, ClientCallContext context = null)
		{
			// The eventIds array goes out as given, with no null or duplicate filtering applied
			// here.
			return TaskSyncCall.Execute(this.GetSessionEventDetailsAsync, eventIds, context);
		}

		[AttachedTo(nameof(AppService.GetSessionEventFilterParameters))]
		public virtual SessionLogFilterParameters GetSessionEventFilterParameters(ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(this.GetSessionEventFilterParametersAsync, context);
		}

		#endregion

		#region Типы подписей

		[AttachedTo(nameof(AppService.GetSignatureTypes))]
		public virtual List<SignatureType> GetSignatureTypes(ClientCallContext context = null)
		{
			// Like the other context-only calls, this passes just the method group and the context
			// to Execute.
			return TaskSyncCall.Execute(this.GetSignatureTypesAsync, context);
		}

		[AttachedTo(nameof(AppService.GetSignatureType))]
		public virtual SignatureType GetSignatureType(GuidKey key, ClientCallContext context = null)
		{
			// This looks a type up by GuidKey, whereas FindSignatureType searches by a string.
			return TaskSyncCall.Execute(this.GetSignatureTypeAsync, key, context);
		}

		[AttachedTo(nameof(AppService.FindSignatureType))]
		public virtual SignatureType FindSignatureType(string signatureType, ClientCallContext context = null)
		{
			// The string is forwarded as is, so empty or null input reaches FindSignatureTypeAsync
			// without any check.
			return TaskSyncCall.Execute(this.FindSignatureTypeAsync, signatureType, context);
		}

		[AttachedTo(nameof(AppService.AddSignatureType))]
		public virtual GuidKey AddSignatureType(SignatureType signType, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(this.AddSignatureTypeAsync, signType, context);
		}

		[AttachedTo(nameof(AppService.EditSignatureType))]
		public virtual bool EditSignatureType(SignatureType signType, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(this.EditSignatureTypeAsync, signType, context);
		}

		[AttachedTo(nameof(AppService.DelSignatureType))]
		public virtual bool DelSignatureType(int key, ClientCallContext context = null)
		{
			// The delete and in-use checks take an int key, while GetSignatureType takes a
			// GuidKey; both are forwarded unchanged.
			return TaskSyncCall.Execute(this.DelSignatureTypeAsync, key, context);
		}

		[AttachedTo(nameof(AppService.IsSignatureTypeInUse))]
		public virtual bool IsSignatureTypeInUse(int key, ClientCallContext context = null)
		{
			// Only the answer from IsSignatureTypeInUseAsync is returned, and nothing here links
			// this check to DelSignatureType.
			return TaskSyncCall.Execute(this.IsSignatureTypeInUseAsync, key, context);
		}

		#endregion

		#region Подписи

		[AttachedTo(nameof(AppService.AddSignature))]
		public virtual Signature AddSignature(Signature sign, ClientCallContext context = null)
		{
			// The Signature returned by the async call is handed back; whether it is the same
			// instance as sign is not decided here.
			return TaskSyncCall.Execute(this.AddSignatureAsync, sign, context);
		}

		[AttachedTo(nameof(AppService.EditSignature))]
		public virtual Signature EditSignature(Signature sign, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(this.EditSignatureAsync, sign, context);
		}

		[AttachedTo(nameof(AppService.UpdateDateOfSignature))]
		public virtual Signature UpdateDateOfSignature(Signature sign, ClientCallContext context = null)
		{
			// This has the same shape as EditSignature, passing one Signature in and returning
			// one, and differs only in the server operation it targets.
			return TaskSyncCall.Execute(this.UpdateDateOfSignatureAsync, sign, context);
		}

		[AttachedTo(nameof(AppService.CreateNewVersionOfSignature))]
		public virtual Signature CreateNewVersionOfSignature(Signature sign, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(this.CreateNewVersionOfSignatureAsync, sign, context);
		}

		[AttachedTo(nameof(AppService.DelSignature))]
		public virtual bool DelSignature(Signature sign, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(this.DelSignatureAsync, sign, context);
		}

		[AttachedTo(nameof(AppService.GetSignatures))]
		public virtual List<Signature> GetSignatures(int referenceId, int objectId, int objectVersion, ClientCallContext context = null)
		{
			// All three ids are int, so swapping referenceId, objectId or objectVersion would
			// still compile but would query the wrong object; the order must match
			// GetSignaturesAsync.
			return TaskSyncCall.Execute(this.GetSignaturesAsync, referenceId, objectId, objectVersion, context);
		}

		[AttachedTo(nameof(AppService.GetObjectsSignatures))]
		public virtual Dictionary<int, SignatureCollection> GetObjectsSignatures(DynamicDataSet objectTables, ClientCallContext context = null)
		{
			// The DynamicDataSet is forwarded whole. The result maps int keys to
			// SignatureCollection values exactly as the async method builds it.
			return TaskSyncCall.Execute(this.GetObjectsSignaturesAsync, objectTables, context);
		}

		[AttachedTo(nameof(AppService.ClearSignatures))]
		public virtual bool ClearSignatures(int referenceId, int objectId, int objectVersion, bool setNotActual, ClientCallContext context = null)
		{
			// The same three-int ordering rule applies, with the setNotActual flag last, just
			// before the context.
			return TaskSyncCall.Execute(this.ClearSignaturesAsync, referenceId, objectId, objectVersion, setNotActual, context);
		}

		[AttachedTo(nameof(AppService.CopyObjectSignatures))]
		public virtual void CopyObjectSignatures(int referenceId, bool clearDestSignatures,
			int sourceObjectId, int sourceObjectVersion, int destObjectId, int destObjectVersion, ClientCallContext context = null)
		{
			// Six ordered values are passed, five of them int, so a wrong order compiles silently.
			// The method is void, so any result Execute produces is discarded.
			TaskSyncCall.Execute(this.CopyObjectSignaturesAsync, referenceId, clearDestSignatures, sourceObjectId,
				sourceObjectVersion, destObjectId, destObjectVersion, context);
		}

		#endregion

		#region Стадии

		#region Схемы

		[AttachedTo(nameof(AppService.GetSchemes))]
		public virtual SchemeData GetSchemes(List<int> ids = null, ClientCallContext context = null)
		{
			// The ids list defaults to null, and that null is forwarded as is; its meaning is
			// decided by GetSchemesAsync.
			return TaskSyncCall.Execute(this.GetSchemesAsync, ids, context);
		}

		[AttachedTo(nameof(AppService.SaveScheme))]
		public virtual GuidKey SaveScheme(Scheme scheme, ClientCallContext context = null)
		{
			// A single save call returns a GuidKey, while DeleteScheme takes an int schemeId.
			return TaskSyncCall.Execute(this.SaveSchemeAsync, scheme, context);
		}

		[AttachedTo(nameof(AppService.DeleteScheme))]
		public virtual bool DeleteScheme(int schemeId, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(this.DeleteSchemeAsync, schemeId, context);
		}
		#endregion

		#region Стадии

		[AttachedTo(nameof(AppService.GetStages))]
		public virtual List<Stage> GetStages(int groupId, ClientCallContext context = null)
		{
			// Stages are listed per groupId, and the call is forwarded with no filtering on the
			// client.
			return TaskSyncCall.Execute(this.GetStagesAsync, groupId, context);
		}

		[AttachedTo(nameof(AppService.GetStage))]
		public virtual Stage GetStage(GuidKey key, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(this.GetStageAsync, key, context);
		}

		[AttachedTo(nameof(AppService.FindStage))]
		public virtual Stage FindStage(string stage, ClientCallContext context = null)
		{
			// The stage name or code is passed through with no trimming or empty check.
			return TaskSyncCall.Execute(this.FindStageAsync, stage, context);
		}

		[AttachedTo(nameof(AppService.SaveStage))]
		public virtual GuidKey SaveStage(Stage stage, ClientCallContext context = null)
		{
			// This follows the same save-returns-GuidKey, delete-takes-int pattern as the scheme
			// calls.
			return TaskSyncCall.Execute(this.SaveStageAsync, stage, context);
		}

		[AttachedTo(nameof(AppService.DeleteStage))]
		public virtual bool DeleteStage(int stageId, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(this.DeleteStageAsync, stageId, context);
		}

		#endregion

		#region Стадии объектов

		[AttachedTo(nameof(AppService.SetObjectsStage))]
		public virtual SetObjectsStageResult SetObjectsStage(List<GroupObjects<int>> objects, int stageId, string comment, TransitionCheckType checkTransitions, ClientCallContext context = null)
		{
			// The objects list, target stageId, comment and checkTransitions value are forwarded
			// in this exact order. The SetObjectsStageResult is returned as produced.
			return TaskSyncCall.Execute(this.SetObjectsStageAsync, objects, stageId, comment, checkTransitions, context);
		}

		[AttachedTo(nameof(AppService.GetObjectStagesHistory))]
		public virtual IReadOnlyList<ObjectStageData> GetObjectStagesHistory(int referenceId, int objectId, ClientCallContext context = null)
		{
			// Both ids are int, so referenceId must stay first and objectId second to match
			// GetObjectStagesHistoryAsync.
			return TaskSyncCall.Execute(this.GetObjectStagesHistoryAsync, referenceId, objectId, context);
		}

		#endregion

		#region Журнал работы со стадиями

		[AttachedTo(nameof(AppService.GetStagesEventFilterParameters))]
		public virtual StagesLogFilterParameters GetStagesEventFilterParameters(ClientCallContext context = null)
		{
			// This returns the stages-log filter parameters, the counterpart of
			// GetSessionEventFilterParameters for the stages log.
			return TaskSyncCall.Execute(this.GetStagesEventFilterParametersAsync, context);
		}

		#endregion

		#endregion

		#region Каталоги справочников

		[AttachedTo(nameof(AppService.GetReferenceCatalog))]
		public virtual List<ReferenceCatalogFolder> GetReferenceCatalog(ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(this.GetReferenceCatalogAsync, context);
		}

		[AttachedTo(nameof(AppService.SaveReferenceCatalogFolder))]
		public virtual GuidKey SaveReferenceCatalogFolder(ReferenceCatalogFolder folder, ClientCallContext context = null)
		{
			// A folder save returns a GuidKey, and deleting a folder also takes a GuidKey, unlike
			// most delete calls in this class.
			return TaskSyncCall.Execute(this.SaveReferenceCatalogFolderAsync, folder, context);
		}

		[AttachedTo(nameof(AppService.DeleteReferenceCatalogFolder))]
		public virtual bool DeleteReferenceCatalogFolder(GuidKey key, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(this.DeleteReferenceCatalogFolderAsync, key, context);
		}

		[AttachedTo(nameof(AppService.MoveReferenceCatalogFolder))]
		public virtual void MoveReferenceCatalogFolder(int folderId, int newParentFolderId, ClientCallContext context = null)
		{
			// This is void, so any result is discarded. folderId and newParentFolderId are both
			// int, and swapping them compiles but moves the wrong folder.
			TaskSyncCall.Execute(this.MoveReferenceCatalogFolderAsync, folderId, newParentFolderId, context);
		}

		[AttachedTo(nameof(AppService.MoveReferenceCatalogItem))]
		public virtual void MoveReferenceCatalogItem(int groupId, int folderId, ClientCallContext context = null)
		{
			// Again groupId comes first and folderId second, both int, so the order must match
			// MoveReferenceCatalogItemAsync.
			TaskSyncCall.Execute(this.MoveReferenceCatalogItemAsync, groupId, folderId, context);
		}
		#endregion
	}
}
