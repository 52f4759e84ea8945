/*
 * A pass reloads the queue and keeps the groups in InQueue or Processing status whose instance Id
 * matches this service's. It drains each group's tasks in portions, then updates the group's
 * status. Each task runs in its own temporary folder, and any exception it throws is written to
 * the task as Error, so one failing task does not stop the rest. The Interlocked flags _running
 * and _repeatRequested let Run, Repeat and RetryIfInactive keep to one pass at a time. IsDisposed,
 * set by Dispose, ends the loops between tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NLog;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.FileConversionService.Services.ConversionModules;
using SelroLia.DOCs.FileConversionService.Services.FileObjectSavers;
using SelroLia.DOCs.FileConversionShared.WorkerModels;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ConversionTaskQueue;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.References.instanceConversionServices;

namespace SelroLia.DOCs.FileConversionService.Services
{
	/// <summary>
	/// Works off the conversion task queue of this service's instance: takes the queued tasks of the
	/// task groups addressed to the instance (a portion at a time), hands each to the conversion
	/// worker, saves the files made as file objects (secondary representations for representation
	/// tasks), links them to the task and, when the task says so, to its context object, and writes
	/// the task's and the group's status. One pass runs at a time; a change seen during a pass runs
	/// another one after it.
	/// </summary>
	internal class FileConversionHandler : IDisposable
	{
		private readonly ReferenceFactory _referenceFactory;
		private readonly ConversionWorkerManager _workerManager;
		private readonly InstanceConversionServiceReferenceObject _serviceInstance;
		private readonly Logger _logger;
		/// <summary>
		/// This is the number of tasks fetched per portion; zero or less passes -1 as the count and
		/// fetches each group's queue only once.
		/// </summary>
		private readonly int _portionSize;
		private readonly object _runLock = new object();
		/// <summary>
		/// Both are 0/1 flags changed through Interlocked: _running marks a pass in progress, and
		/// _repeatRequested marks a call that arrived while one ran.
		/// </summary>
		private int _running;
		private int _repeatRequested;

		public FileConversionHandler(ReferenceFactory referenceFactory, ConversionWorkerManager workerManager, InstanceConversionServiceReferenceObject serviceInstance, Logger logger, int portionSize)
		{
			_referenceFactory = referenceFactory;
			_workerManager = workerManager;
			_serviceInstance = serviceInstance;
			_logger = logger;
			_portionSize = portionSize;
		}

		public bool IsDisposed { get; private set; }

		/// <summary>
		/// Runs passes over the queue until no change arrived during the last one.
		/// </summary>
		public void Run()
		{
			// Exchange sets the flag and returns its old value in one step, so of two callers only
			// one sees 0 and runs; the other leaves a repeat request and returns.
			if (Interlocked.Exchange(ref _running, 1) == 1)
			{
				Interlocked.Exchange(ref _repeatRequested, 1);
				return;
			}

			try
			{
				lock (_runLock)
				{
					do
					{
						// The flag is cleared before the pass, so only requests made during this
						// pass cause another loop; the loop condition clears it again as it tests
						// it.
						Interlocked.Exchange(ref _repeatRequested, 0);
						ProcessQueue();
					}
					while (!IsDisposed && Interlocked.Exchange(ref _repeatRequested, 0) == 1);
				}
			}
			finally
			{
				Interlocked.Exchange(ref _running, 0);
			}
		}

		/// <summary>
		/// A change of the queue (or of the instance record) asks for another pass.
		/// </summary>
		public void Repeat(int objectId)
		{
			if (IsDisposed)
				return;

			// The pass runs on a thread-pool thread so the caller is not held up; a change to any
			// object leads to a full pass.
			ThreadPool.QueueUserWorkItem(_ => RunLogged());
		}

		/// <summary>
		/// Starts a pass when none is running.
		/// </summary>
		public void RetryIfInactive()
		{
			// Unlike Run, a call made while a pass is running is dropped without asking for a
			// repeat; otherwise the pass runs on the calling thread.
			if (IsDisposed || Volatile.Read(ref _running) == 1)
				return;

			Run();
		}

		/// <summary>
		/// Exceptions are caught and logged here, since an exception escaping a thread-pool work
		/// item would end the process.
		/// </summary>
		private void RunLogged()
		{
			try
			{
				Run();
			}
			catch (Exception exception)
			{
				_logger.Error(ExceptionHelper.ExceptionToString(exception));
			}
		}

		private void ProcessQueue()
		{
			var reference = _referenceFactory.ConversionTaskQueueReference;
			reference.Objects.Reload();

			var taskGroups = reference.Objects
				.OfType<TaskGroupReferenceObject>()
				.Where(group => group.ConversionStatus == ConversionStatusType.InQueue || group.ConversionStatus == ConversionStatusType.Processing)
				.Where(group => group.InstanceConversionService?.Id == _serviceInstance.Id)
				.ToList();

			foreach (var taskGroup in taskGroups)
			{
				Queue<ConversionTaskReferenceObject> tasks;
				// For example, with a portion size of 10, tasks are fetched ten at a time; the
				// group is left when a fetch returns none or the handler is disposed.
				while (!IsDisposed && (tasks = taskGroup.GetConversionTaskQueue(_portionSize > 0 ? _portionSize : -1)).Count > 0)
				{
					while (!IsDisposed && tasks.Count > 0)
						ProcessTask(taskGroup, tasks.Dequeue());

					if (_portionSize <= 0)
						break;
				}

				taskGroup.UpdateTaskGroupStatus();
			}
		}

		private void ProcessTask(TaskGroupReferenceObject taskGroup, ConversionTaskReferenceObject task)
		{
			// A new GUID per task keeps the files of different tasks apart; the folder is created
			// only after the checks below pass.
			string workFolder = Path.Combine(Path.GetTempPath(), "FileConversionService", Guid.NewGuid().ToString());
			try
			{
				// The task is marked before the checks, so a task lacking its source file or
				// module still goes from Processing to Error in the catch below.
				task.Modify(t => t.ConversionStatus = ConversionStatusType.Processing);

				if (task.SourceFile is not FileObject sourceFile)
					throw new InvalidOperationException(Properties.Resources.DoesNotContainSourceFile);
				if (task.ConversionModule == null)
					throw new InvalidOperationException(Properties.Resources.DoesNotContainConversionModule);

				_logger.Info(Properties.Resources.StartOfConversion, sourceFile);

				Directory.CreateDirectory(workFolder);
				string localFile = sourceFile.GetHeadRevision(Path.Combine(workFolder, sourceFile.Name.Value));

				var conversionParameters = new ConversionParameters
				{
					ConvertibleFile = localFile,
					ConversionFormat = task.ConversionFormatObject?.ToString() ?? task.ConversionFormat.Value ?? string.Empty,
					SaveFolder = workFolder,
					FileName = task.OutputFileName.Value ?? string.Empty,
					ConversionOptions = ConversionParametersReader.Read(task),
					PrototypeFile = task.PathPrototypeFile.Value ?? string.Empty
				};

				Guid contextObjectGuid = task.ObjectESP.Value;
				ReferenceObject contextObject = FindContextObject(contextObjectGuid);
				var documentContext = new DocumentContextParameters(localFile, contextObjectGuid, contextObject?.Reference.Id ?? 0, task.ConversionConfigurationSettings.Value ?? string.Empty);

				var convertedFiles = _workerManager.Convert(task.ConversionModule, conversionParameters, documentContext);

				var savedFiles = new List<FileReferenceObject>();
				foreach (string convertedFile in convertedFiles)
				{
					// Representation tasks are saved through SecondaryRepresentationSaver together
					// with the task itself; any other task becomes a plain converted file object;
					// both go to the group's save folder.
					FileReferenceObject saved = task is SecondaryRepresentationTaskReferenceObject representationTask
						? new SecondaryRepresentationSaver(_referenceFactory).Save(representationTask, sourceFile, convertedFile, taskGroup.SaveFolder)
						: new ConvertedFileObjectSaver(_referenceFactory, true).Save(sourceFile, convertedFile, taskGroup.SaveFolder);
					savedFiles.Add(saved);
				}

				// The links, the Completed status and the cleared error text are written in one
				// Modify, after all results are saved.
				task.Modify(t =>
				{
					foreach (var saved in savedFiles)
						t.AddLinkedObject(ConversionTaskQueueReferenceObject.RelationKeys.ConvertedFiles, saved);
					t.ConversionStatus = ConversionStatusType.Completed;
					t.ErrorText.Value = string.Empty;
				});

				if (task.AttachFilesToObject.Value && contextObject != null)
					FileObjectToContextObjectLinker.TryAddFiles(savedFiles, contextObject);

				_logger.Info(Properties.Resources.FileHasBeenConverted, sourceFile);
			}
			catch (Exception exception)
			{
				_logger.Error(ExceptionHelper.ExceptionToString(exception));
				// The status write can fail as well; that failure is only logged, so nothing
				// leaves ProcessTask and the queue moves on.
				try
				{
					task.Modify(t =>
					{
						t.ConversionStatus = ConversionStatusType.Error;
						t.ErrorText.Value = exception.Message;
					});
				}
				catch (Exception statusException)
				{
					_logger.Error(ExceptionHelper.ExceptionToString(statusException));
				}
			}
			finally
			{
				try
				{
					if (Directory.Exists(workFolder))
						Directory.Delete(workFolder, true);
				}
				catch (IOException)
				{
				}
			}
		}

		private ReferenceObject FindContextObject(Guid objectGuid)
		{
			if (objectGuid == Guid.Empty)
				return null;

			// Each reference in the catalog is searched in order, and the first one holding the
			// GUID supplies the object.
			foreach (var referenceInfo in _referenceFactory.FileReference.Connection.ReferenceCatalog.GetReferences())
			{
				var found = referenceInfo.CreateReference().Find(objectGuid);
				if (found != null)
					return found;
			}

			return null;
		}

		public void Dispose()
		{
			if (IsDisposed)
				return;

			// Running passes see this flag between tasks and stop; a second call to Dispose
			// returns at once.
			IsDisposed = true;
			_workerManager?.Dispose();
		}
	}
}
