/*
 * Server-side handlers for mail messages and tasks. Each public method opens a
 * MailDatabaseClientMethodSession named after the operation, builds a reader or gateway over that
 * session's Database and this.SessionData, and puts either the value or an error into a
 * request-result object. Exceptions thrown inside the try blocks do not reach the caller;
 * RequestResultErrorBuilder turns them into result.Error. GetTasks differs from the rest: it sends
 * task pages to the client through the duplex callback channel while it reads them, and it returns
 * null if that channel is no longer usable.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Server.Mail;

namespace SelroLia.DOCs.Server
{
	internal partial class ApplicationServer : IApplicationServer
	{
		/// <summary>
		/// Reads a single message by asking a MessageReader for one item (Count = 1) and keeping
		/// only the first entry of the first page it yields.
		/// </summary>
		public MessageRequestResult GetMessage(int messageId, int folderId, int userId, bool readBody)
		{
			MessageRequestResult result = new MessageRequestResult();

			// The session is created before the try, so an exception from its constructor reaches
			// the caller instead of being stored in result.Error. Its Method property later
			// identifies this call in any built error.
			using (MailDatabaseClientMethodSession clientMethodSession = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "GetMessage", messageId, folderId, readBody))
			{
				try
				{
					MessageReaderSettings settings = new MessageReaderSettings()
					{
						FolderId = folderId,
						ItemId = messageId,
						UserId = userId,
						ReadBody = readBody,
						Count = 1
					};

					using(MessageReader messageReader = new MessageReader(settings, clientMethodSession.Database, this.SessionData))
					{
						// If the reader yields no page, or yields an empty one, Value is left
						// unassigned and Error stays unset. The caller then gets a result with
						// neither a value nor an error.
						if (messageReader.MoveNext() && messageReader.Current.Count > 0)
							result.Value = messageReader.Current[0];
					}
				}
				catch (QueryExecuteException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
				}
				catch (Exception exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception);
				}
			}

			return result;
		}

		/// <summary>
		/// Picks the gateway that matches the item type, then asks it for the item's attachments on
		/// behalf of userId.
		/// </summary>
		public AttachmentCollectionResult GetAttachments(int itemId, int userId, MailItemType type)
		{
			AttachmentCollectionResult result = new AttachmentCollectionResult();

			using (MailDatabaseClientMethodSession clientMethodSession = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "GetAttachments", itemId, type))
			{
				try
				{
					MailGateway gateway;

					// Any type other than Message or Task throws ApplicationException. The general
					// catch below turns that into result.Error, so an unknown type comes back as
					// an error rather than an empty list.
					switch (type)
					{
						case MailItemType.Message:
							gateway = new MessagesGateway(clientMethodSession.Database, this.SessionData);
							break;
						case MailItemType.Task:
							gateway = new TasksGateway(clientMethodSession.Database, this.SessionData);
							break;
						default:
							throw new ApplicationException();
					}

					result.Objects = gateway.GetAttachments(itemId, userId, false);
				}
				catch (QueryExecuteException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
				}
				catch (Exception exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception);
				}
			}

			return result;
		}

		/// <summary>
		/// Uses the same type-to-gateway dispatch as GetAttachments, but returns the item body as a
		/// string.
		/// </summary>
		public StringRequestResult GetBody(int itemId, MailItemType type)
		{
			StringRequestResult result = new StringRequestResult();

			using (MailDatabaseClientMethodSession clientMethodSession = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "GetBody", itemId, type))
			{
				try
				{
					MailGateway gateway;

					switch (type)
					{
						case MailItemType.Message:
							gateway = new MessagesGateway(clientMethodSession.Database, this.SessionData);
							break;
						case MailItemType.Task:
							gateway = new TasksGateway(clientMethodSession.Database, this.SessionData);
							break;
						default:
							throw new ApplicationException();
					}

					result.Value = gateway.GetBody(itemId, false);
				}
				catch (QueryExecuteException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
				}
				catch (Exception exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception);
				}
			}

			return result;
		}

		/// <summary>
		/// This overload takes a list of integer pairs and calls MoveMessageToSentFolder, unlike
		/// the List&lt;int&gt; overload further down. Only the list is passed to the session;
		/// folderId and userId are not.
		/// </summary>
		public BooleanRequestResult MoveMessages(List<Tuple<int, int>> userMessageIds, int folderId, int userId)
		{
			BooleanRequestResult result = new BooleanRequestResult();

			using (MailDatabaseClientMethodSession clientMethodSession = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "MoveMessages", new object[] { userMessageIds }))
			{
				try
				{
					MessagesGateway gateway = new MessagesGateway(clientMethodSession.Database, this.SessionData);

					result.Value = gateway.MoveMessageToSentFolder(userMessageIds, folderId, userId);
				}
				catch (QueryExecuteException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
				}
				catch (Exception exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception);
				}
			}

			return result;
		}

		/// <summary>
		/// Each gateway-specific exception is mapped to its own RequestErrorCode, so the client can
		/// tell these cases apart without reading a message. These handlers have to sit above the
		/// QueryExecuteException and Exception catches, or the broader handlers would take them
		/// first.
		/// </summary>
		public MessageSaveRequestResult SaveMessage(MailMessage message, int userId, bool incoming)
		{
			MessageSaveRequestResult result = new MessageSaveRequestResult();

			using (MailDatabaseClientMethodSession clientMethodSession = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "SaveMessage", new object[] { message }))
			{
				try
				{
					MessagesGateway gateway = new MessagesGateway(clientMethodSession.Database, this.SessionData);

					result.Value = gateway.SaveMessage(message, userId, incoming);
				}
				catch (AccountsGateway.AccountNotFoundException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.AccountNotFound);
				}
				catch (MessagesGateway.MessageFromOtherUserException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.MessageFromOtherUser);
				}
				catch (MessagesGateway.NotOneFromAddressException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.NotOneFromAddress);
				}
				catch (MessagesGateway.FromAddressNotFoundException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.FromAddressNotFound);
				}
				catch (MessagesGateway.NoAddressForSendException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.NoAddressForSend);
				}
				catch (MailGateway.NoFileToAttachException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.NoFileToAttach, exception.FileName);
				}
				catch (QueryExecuteException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
				}
				catch (Exception exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception);
				}
			}

			return result;
		}

		/// <summary>
		/// This overload has no AccountNotFoundException handler. If that exception is thrown here,
		/// the general Exception catch builds a generic error instead of
		/// RequestErrorCode.AccountNotFound.
		/// </summary>
		public MessageSaveRequestResult SaveMessage(MailMessage message, int ownerId)
		{
			MessageSaveRequestResult result = new MessageSaveRequestResult();

			using (MailDatabaseClientMethodSession clientMethodSession = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "SaveMessage", new object[] { message }))
			{
				try
				{
					MessagesGateway gateway = new MessagesGateway(clientMethodSession.Database, this.SessionData);

					result.Value = gateway.SaveMessage(message, ownerId);
				}
				catch (MessagesGateway.MessageFromOtherUserException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.MessageFromOtherUser);
				}
				catch (MessagesGateway.NotOneFromAddressException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.NotOneFromAddress);
				}
				catch (MessagesGateway.FromAddressNotFoundException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.FromAddressNotFound);
				}
				catch (MessagesGateway.NoAddressForSendException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.NoAddressForSend);
				}
				catch (MailGateway.NoFileToAttachException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.NoFileToAttach, exception.FileName);
				}
				catch (QueryExecuteException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
				}
				catch (Exception exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception);
				}
			}

			return result;
		}

		/// <summary>
		/// Moves the listed user-message entries into folderId and returns whatever integer the
		/// gateway's MoveMessages reports. Both the ids and the target folder are passed to the
		/// session.
		/// </summary>
		public Int32RequestResult MoveMessages(List<int> userMessageIds, int folderId, int userId)
		{
			Int32RequestResult result = new Int32RequestResult();

			using (MailDatabaseClientMethodSession clientMethodSession = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "MoveMessages", userMessageIds, folderId))
			{
				try
				{
					MessagesGateway gateway = new MessagesGateway(clientMethodSession.Database, this.SessionData);

					result.Value = gateway.MoveMessages(userMessageIds, folderId, userId);
				}
				catch (QueryExecuteException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
				}
				catch (Exception exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception);
				}
			}

			return result;
		}

		/// <summary>
		/// Calls DeleteMessages on the gateway with true as its third argument, whereas DeleteTasks
		/// below passes false.
		/// </summary>
		public BooleanRequestResult DeleteMessages(List<int> userMessageIds, int userId)
		{
			BooleanRequestResult result = new BooleanRequestResult();

			using (MailDatabaseClientMethodSession clientMethodSession = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "DeleteMessages", new object[] { userMessageIds }))
			{
				try
				{
					MessagesGateway gateway = new MessagesGateway(clientMethodSession.Database, this.SessionData);

					result.Value = gateway.DeleteMessages(userMessageIds, userId, true);
				}
				catch (QueryExecuteException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
				}
				catch (Exception exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception);
				}
			}

			return result;
		}

		/// <summary>
		/// readDate is nullable and is handed to the gateway unchanged, null included. Note the
		/// argument order here: ids, then readDate, then ownerId. SetTaskReadDate uses ids, then
		/// ownerId, then readDate.
		/// </summary>
		public Int32RequestResult SetMessageReadDate(List<int> userMessageIds, DateTime? readDate, int ownerId)
		{
			Int32RequestResult result = new Int32RequestResult();

			using (MailDatabaseClientMethodSession clientMethodSession = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "SetMessageReadDate", userMessageIds, readDate))
			{
				try
				{
					MessagesGateway gateway = new MessagesGateway(clientMethodSession.Database, this.SessionData);

					result.Value = gateway.SetReadDate(userMessageIds, readDate, ownerId);
				}
				catch (QueryExecuteException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
				}
				catch (Exception exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception);
				}
			}

			return result;
		}

		#region Tasks

		/// <summary>
		/// Streams tasks to the client in pages. Each non-empty page from the TaskReader is sent on
		/// a thread-pool thread through the callback's ReceiveTasksPart. The returned result holds
		/// only the error, if any, and PartCount, the number of parts queued. The tasks themselves
		/// travel only through the callback.
		/// </summary>
		public TasksRequestResult GetTasks(Guid requestGuid, TaskReaderSettings settings)
		{
			TasksRequestResult result = new TasksRequestResult();

			using (MailDatabaseClientMethodSession clientMethodSession = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "GetTasks", requestGuid, settings))
			{
				// OperationContext.Current only exists inside a service operation, and
				// GetCallbackChannel needs a duplex contract. These lines run outside the try, so
				// a failure here reaches the caller. The original OperationTimeout is saved here
				// so the finally block can restore it after the per-page extensions.
				IMailServerCallback callback = OperationContext.Current.GetCallbackChannel<IMailServerCallback>();
				TimeSpan maxOperationTimeout = ((IContextChannel)callback).OperationTimeout;

				try
				{
					using (TaskReader taskReader = new TaskReader(settings, clientMethodSession.Database, this.SessionData))
					{
						while (taskReader.MoveNext())
						{
							// Empty pages are skipped. They do not use up a part number and do not
							// extend the timeout.
							if (taskReader.Current.Count == 0)
								continue;

							// RequestGuid is stamped on every part so the client can match
							// incoming parts to this request.
							var taskSaveResults = new TaskCollectionResult()
							{
								RequestGuid = requestGuid,
								Objects = taskReader.Current,
							};

							// The channel state is checked before each page is queued. If the
							// client channel has closed or faulted, the method stops reading and
							// returns null. The finally block still restores the timeout, and the
							// using blocks still dispose the reader and the session.
							switch (((IContextChannel)callback).State)
							{
								case CommunicationState.Created:
								case CommunicationState.Opened:
									break;
								default:
									return null;
							}

							// The send runs on a thread-pool thread so reading the next page does
							// not wait for the callback. Each part index is taken from
							// result.PartCount++ on this thread when the item is queued, so pages
							// are numbered 0, 1, 2 and so on in read order. Because pool items can
							// run at the same time, the client may receive parts out of order, and
							// the index is what lets it order them. The empty catch drops any send
							// failure, so such failures never show up in result.
							ThreadPool.QueueUserWorkItem(state =>
							{
								try
								{
									var args = (KeyValuePair<int, TaskCollectionResult>)state;
									callback.ReceiveTasksPart(args.Key, args.Value);
								}
								catch (Exception)
								{
								}
							}, new KeyValuePair<int, TaskCollectionResult>(result.PartCount++, taskSaveResults));

							// Each page that is not the last adds 30 seconds to the callback
							// timeout. For example, with a starting timeout of 1 minute and four
							// pages, pages 1 to 3 each add 30 seconds, leaving 2.5 minutes by the
							// fourth page. The finally block then sets the timeout back to 1
							// minute.
							if (!taskReader.IsLastPage)
								((IContextChannel)callback).OperationTimeout += TimeSpan.FromSeconds(30);
						}
					}
				}
				catch (QueryExecuteException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
				}
				catch (Exception exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception);
				}
				finally
				{
					((IContextChannel)callback).OperationTimeout = maxOperationTimeout;
				}
			}

			// Returns the result on a normal finish or after an error is caught. The early return
			// above returns null instead.
			return result;
		}

		/// <summary>
		/// Reads one task the same way GetMessage reads a message: Count = 1, first entry of the
		/// first page. No folder is set here, and ownerId fills UserId.
		/// </summary>
		public TaskRequestResult GetTask(int taskId, bool readBody, int ownerId)
		{
			TaskRequestResult result = new TaskRequestResult();

			using (MailDatabaseClientMethodSession clientMethodSession = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "GetTask", taskId, readBody))
			{
				try
				{
					TaskReaderSettings settings = new TaskReaderSettings()
					{
						ItemId = taskId,
						ReadBody = readBody,
						Count = 1,
						UserId = ownerId
					};

					using (TaskReader taskReader = new TaskReader(settings, clientMethodSession.Database, this.SessionData))
					{
						// If no page or an empty page comes back, Value stays unassigned and no
						// error is set.
						if (taskReader.MoveNext() && taskReader.Current.Count > 0)
							result.Value = taskReader.Current[0];
					}
				}
				catch (QueryExecuteException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
				}
				catch (Exception exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception);
				}
			}

			return result;
		}

		/// <summary>
		/// Takes no owner id and lets TasksGateway.GetAttachedTask load the task, instead of going
		/// through a TaskReader as GetTask does.
		/// </summary>
		public TaskRequestResult GetAttachedTask(int taskId, bool readBody)
		{
			TaskRequestResult result = new TaskRequestResult();

			using (MailDatabaseClientMethodSession clientMethodSession = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "GetAttachedTask", taskId, readBody))
			{
				try
				{
					TasksGateway gateway = new TasksGateway(clientMethodSession.Database, this.SessionData);

					result.Value = gateway.GetAttachedTask(taskId, readBody);
				}
				catch (QueryExecuteException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
				}
				catch (Exception exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception);
				}
			}

			return result;
		}

		/// <summary>
		/// Calls the gateway with ids, ownerId, readDate in that order. This matches
		/// TasksGateway.SetReadDate and differs from the message version's parameter order.
		/// </summary>
		public Int32RequestResult SetTaskReadDate(List<int> taskUserIds, int ownerId, DateTime? readDate)
		{
			Int32RequestResult result = new Int32RequestResult();

			using (MailDatabaseClientMethodSession clientMethodSession = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "SetTaskReadDate", taskUserIds, readDate))
			{
				try
				{
					TasksGateway gateway = new TasksGateway(clientMethodSession.Database, this.SessionData);

					result.Value = gateway.SetReadDate(taskUserIds, ownerId, readDate);
				}
				catch (QueryExecuteException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
				}
				catch (Exception exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception);
				}
			}

			return result;
		}

		/// <summary>
		/// The attachment storage settings are read from the static ApplicationServerService.Config
		/// on every call, so a changed configuration applies to the next save. A missing attachment
		/// file is reported with its name through RequestErrorCode.NoFileToAttach.
		/// </summary>
		public TaskSaveRequestResult SaveTask(MailTask task, int ownerId)
		{
			TaskSaveRequestResult result = new TaskSaveRequestResult();

			using (MailDatabaseClientMethodSession clientMethodSession = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "SaveTask", new object[] { task }))
			{
				try
				{
					TasksGateway gateway = new TasksGateway(clientMethodSession.Database, this.SessionData);

					result.Value = gateway.SaveTask(task, ownerId, ApplicationServerService.Config.SaveMailFileAttachmentsOnDisk,
						ApplicationServerService.Config.MailFileAttachmentsFolder);
				}
				catch (MailGateway.NoFileToAttachException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.NoFileToAttach, exception.FileName);
				}
				catch (QueryExecuteException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
				}
				catch (Exception exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception);
				}
			}

			return result;
		}

		/// <summary>
		/// Calls DeleteTasks with false as its third argument, where DeleteMessages passes true.
		/// </summary>
		public BooleanRequestResult DeleteTasks(List<int> taskUserIds, int ownerId)
		{
			BooleanRequestResult result = new BooleanRequestResult();

			using (MailDatabaseClientMethodSession clientMethodSession = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "DeleteTasks", new object[] { taskUserIds }))
			{
				try
				{
					TasksGateway gateway = new TasksGateway(clientMethodSession.Database, this.SessionData);

					result.Value = gateway.DeleteTasks(taskUserIds, ownerId, false);
				}
				catch (QueryExecuteException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
				}
				catch (Exception exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the task's executors as seen by ownerId. Only taskId is passed to the session.
		/// </summary>
		public TaskExecutorCollectionResult GetTaskExecutors(int taskId, int ownerId)
		{
			TaskExecutorCollectionResult result = new TaskExecutorCollectionResult();

			using (MailDatabaseClientMethodSession clientMethodSession = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "GetTaskExecutors", taskId))
			{
				try
				{
					TasksGateway gateway = new TasksGateway(clientMethodSession.Database, this.SessionData);

					result.Objects = gateway.GetExecutors(taskId, ownerId);
				}
				catch (QueryExecuteException exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
				}
				catch (Exception exception)
				{
					result.Error = RequestResultErrorBuilder.Build(clientMethodSession.Method, exception);
				}
			}

			return result;
		}

		#endregion
	}
}
