using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging.AccessesLog;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources.Strings;

#pragma warning disable CA1031

// ReSharper disable AccessToDisposedClosure
namespace SelroLia.DOCs.Model.Desktop
{
    using SelroLia.DOCs.Model.References.Files;

    /// <summary>
    /// Содержит методы, предназначенные для работы с рабочим столом SelroLia DOCs.
    /// Позволяющие взять объект с сервера, сохранить объект на сервер и т.д.
    /// </summary>
    public static class Desktop
    {
        #region CheckOut [Модификация DB]

        /// <summary>
        /// Получить объект с сервера.
        /// </summary>
        /// <param name="desktopObject">Объект рабочего стола, который необходимо взять с сервера.</param>
        /// <param name="delete">Признак, который показывает, нужно ли удалить копию объекта с сервера.</param>
        /// <returns>Объекты, которые были получены с сервера.</returns>
        public static IEnumerable<DesktopObject> CheckOut(DesktopObject desktopObject, bool delete)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return CheckOut(new[] { desktopObject }, delete, null, false, 500);
        }

        /// <summary>
        /// Получает объект с сервера.
        /// </summary>
        /// <param name="desktopObject">Объект получения (рабочий стол).</param>
        /// <param name="delete">Получить объект и удалить с сервера.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Объект, полученный с сервера (копия).</returns>
        public static ValueTask<IEnumerable<DesktopObject>> CheckOutAsync(DesktopObject desktopObject, bool delete, CancellationToken token = default)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return CheckOutAsync(new[] { desktopObject }, delete, null, false, 500, token);
        }

        /// <summary>
        /// Получить объект с сервера.
        /// </summary>
        /// <param name="desktopObject">Объект рабочего стола, который необходимо взять с сервера.</param>
        /// <param name="delete">Признак, который показывает, нужно ли удалить копию объекта с сервера.</param>
        /// <param name="context">Контекст операции.</param>
        /// <returns>Объекты, которые были получены с сервера.</returns>
        public static IEnumerable<DesktopObject> CheckOut(DesktopObject desktopObject, bool delete, object context)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return CheckOut(new[] { desktopObject }, delete, context, false, 500);
        }

        /// <summary>
        /// Получить объект с сервера.
        /// </summary>
        /// <param name="desktopObject">Объект рабочего стола, который необходимо взять с сервера.</param>
        /// <param name="delete">Признак, который показывает, нужно ли удалить копию объекта с сервера.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="canSetSignaturesNotActual">Признак, указывающий можно ли установить подписям статус Не актуальна.</param>
        /// <returns>Объекты, которые были получены с сервера.</returns>
        public static IEnumerable<DesktopObject> CheckOut(DesktopObject desktopObject, bool delete, object context, bool canSetSignaturesNotActual)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return CheckOut(new[] { desktopObject }, delete, context, canSetSignaturesNotActual, 500);
        }

        /// <summary>
        /// Получает объект с сервера.
        /// </summary>
        /// <param name="desktopObject">Объект получения (рабочий стол).</param>
        /// <param name="delete">Получить объект и удалить с сервера.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Объект, полученный с сервера (копия).</returns>
        public static ValueTask<IEnumerable<DesktopObject>> CheckOutAsync(DesktopObject desktopObject, bool delete, object context, CancellationToken token = default)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return CheckOutAsync(new[] { desktopObject }, delete, context, false, 500, token);
        }

        /// <summary>
        /// Получить объект с сервера.
        /// </summary>
        /// <param name="objects">Объекты рабочего стола, которые необходимо взять с сервера.</param>
        /// <param name="delete">Признак, который показывает, нужно ли удалять копии объекта с сервера.</param>
        /// <returns>Объекты, которые были получены с сервера.</returns>
        public static IEnumerable<DesktopObject> CheckOut(IEnumerable<DesktopObject> objects, bool delete)
        {
            return CheckOut(objects, delete, null, false, 500);
        }

        /// <summary>
        /// Получает объекты с сервера.
        /// </summary>
        /// <param name="objects">Объекты (рабочий стол) получения с сервера.</param>
        /// <param name="delete">Получить объекты и удалить копии с сервера.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Объекты, полученные с сервера (копии).</returns>
        public static ValueTask<IEnumerable<DesktopObject>> CheckOutAsync(IEnumerable<DesktopObject> objects, bool delete, CancellationToken token = default)
        {
            return CheckOutAsync(objects, delete, null, false, 500, token);
        }

        /// <summary>
        /// Получить объект с сервера.
        /// </summary>
        /// <param name="objects">Объекты рабочего стола, которые необходимо взять с сервера.</param>
        /// <param name="delete">Признак, который показывает, нужно ли удалять копии объекта с сервера.</param>
        /// <param name="context">Контекст операции.</param>
        /// <returns>Объекты, которые были получены с сервера.</returns>
        public static IEnumerable<DesktopObject> CheckOut(IEnumerable<DesktopObject> objects, bool delete, object context)
        {
            return CheckOut(objects, delete, context, false, 500);
        }

        /// <summary>
        /// Получает объекты с сервера.
        /// </summary>
        /// <param name="objects">Объекты (рабочий стол) получения с сервера.</param>
        /// <param name="delete">Получить объекты и удалить копии с сервера.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Объекты, полученные с сервера (копии).</returns>
        public static ValueTask<IEnumerable<DesktopObject>> CheckOutAsync(IEnumerable<DesktopObject> objects, bool delete, object context, CancellationToken token = default)
        {
            return CheckOutAsync(objects, delete, context, false, 500, token);
        }

        /// <summary>
        /// Получить объект с сервера.
        /// </summary>
        /// <param name="objects">Объекты рабочего стола, которые необходимо взять с сервера.</param>
        /// <param name="delete">Признак, который показывает, нужно ли удалять копии объекта с сервера.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="canSetSignaturesNotActual">Признак, указывающий можно ли установить подписям статус Не актуальна.</param>
        /// <param name="packetSize">Размер пакета.</param>
        /// <returns>Объекты, которые были получены с сервера.</returns>
        public static IEnumerable<DesktopObject> CheckOut(IEnumerable<DesktopObject> objects, bool delete, object context, bool canSetSignaturesNotActual, int packetSize = 500)
        {
            // This is the single worker all sync CheckOut overloads funnel into. Steps, in order:
            // optional callback approval, a CanCheckOut check on every object, CheckingOut
            // handlers, one batched server call, a local refresh, then CheckOut events. Any
            // failure before the server call leaves the server untouched.
            if (objects is null)
            {
                throw new ArgumentNullException(nameof(objects));
            }

            // Returns early without creating an operation or invoking the callback. Any()
            // enumerates the source once here and again in DesktopOperationInfo.Create, so lazy
            // sequences are evaluated twice.
            if (!objects.Any())
            {
                return Array.Empty<DesktopObject>();
            }

            var operation = DesktopOperationInfo.Create(delete ? DesktopOperationType.CheckOutForDelete : DesktopOperationType.CheckOut, objects, packetSize);

            // With no callback registered the operation always proceeds. A callback returning
            // false cancels silently with an empty result rather than throwing.
            if (ServerConnection.Callback != null)
            {
                var execute = ServerConnection.Callback.OnDesktopOperation(operation, context);

                if (!execute)
                {
                    return Array.Empty<DesktopObject>();
                }
            }

            // The objects come from the operation, not from the caller's input, so the callback or
            // the operation can change the set that is checked out.
            var result = operation.GetObjects();

            if (result.Count == 0)
            {
                return result;
            }

            // Deferred query: it is evaluated by Any() and then again inside the exception
            // constructor, so CanCheckOut is read at least twice per object.
            var cantCheckOutObjects = result.Where(o => !o.CanCheckOut);

            if (cantCheckOutObjects.Any())
            {
                throw new CanNotCheckOutException(cantCheckOutObjects);
            }

            foreach (var o in result)
            {
                // Each handler may veto. The first veto throws InvalidOperationException, and
                // handlers for earlier objects have already run with no undo.
                var success = o.RaiseCheckingOut(operation, delete);

                if (!success)
                {
                    throw new InvalidOperationException();
                }
            }

            var checkOutParameters = CheckOutParameters.CreateStandard(delete, canSetSignaturesNotActual);
            // Calls over 100 objects are flagged differently in the call context (for example 101
            // objects set the flag, 100 do not). ConnectionTimeouts.Change is the timeout class
            // shared by all modifying desktop operations.
            var data = CreateDataMap(operation.Connection.Server.CheckOut(operation.CreatePacketOperation(), checkOutParameters, new ModelCallContext(ConnectionTimeouts.Change, result.Count > 100)));

            var returnObjects = new List<DesktopObject>(result.Count);

            foreach (var o in result)
            {
                // Reference objects missing from the server response are left out of the return
                // value, but their CheckOut event is still raised. Non-reference desktop objects
                // are always returned.
                if (o is ReferenceObject ro)
                {
                    if (TryUpdateDataObject(ro, data, out _, out _))
                    {
                        returnObjects.Add(o);
                    }
                }
                else
                {
                    returnObjects.Add(o);
                }

                o.RaiseCheckOut(delete);
            }

            return returnObjects;
        }

        /// <summary>
        /// Получает объекты с сервера.
        /// </summary>
        /// <param name="objects">Объекты (рабочий стол) получения с сервера.</param>
        /// <param name="delete">Получить объекты и удалить копии с сервера.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="canSetSignaturesNotActual">Признак, указывающий можно ли установить подписям статус Не актуальна.</param>
        /// <param name="packetSize">Размер пакета.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Объекты, полученные с сервера (копии).</returns>
        public static async ValueTask<IEnumerable<DesktopObject>> CheckOutAsync(IEnumerable<DesktopObject> objects, bool delete, object context, bool canSetSignaturesNotActual, int packetSize = 500, CancellationToken token = default)
        {
            // Async twin of the worker CheckOut: the same order of steps and the same rules, with
            // the token passed to operation creation and to the server call.
            if (objects is null)
            {
                throw new ArgumentNullException(nameof(objects));
            }

            if (!objects.Any())
            {
                return Array.Empty<DesktopObject>();
            }

            var operation = await DesktopOperationInfo.CreateAsync(delete ? DesktopOperationType.CheckOutForDelete : DesktopOperationType.CheckOut, objects, packetSize, token).ConfigureAwait(false);

            if (ServerConnection.Callback != null && !await ServerConnection.Callback.OnDesktopOperationAsync(operation, context).ConfigureAwait(false))
            {
                return Array.Empty<DesktopObject>();
            }

            var result = operation.GetObjects();

            if (result.Count == 0)
            {
                return result;
            }

            var cantCheckOutObjects = result.Where(o => !o.CanCheckOut);

            if (cantCheckOutObjects.Any())
            {
                throw new CanNotCheckOutException(cantCheckOutObjects);
            }

            foreach (var o in result)
            {
                var success = o.RaiseCheckingOut(operation, delete);

                if (!success)
                {
                    throw new InvalidOperationException();
                }
            }

            var checkOutParameters = CheckOutParameters.CreateStandard(delete, canSetSignaturesNotActual);
            var data = CreateDataMap(await operation.Connection.Server.CheckOutAsync(operation.CreatePacketOperation(), checkOutParameters,
                new ModelCallContext(ConnectionTimeouts.Change, token, result.Count > 100)).ConfigureAwait(false));

            var returnObjects = new List<DesktopObject>(result.Count);

            foreach (var o in result)
            {
                if (o is ReferenceObject ro)
                {
                    if (TryUpdateDataObject(ro, data, out _, out _))
                    {
                        returnObjects.Add(o);
                    }
                }
                else
                {
                    returnObjects.Add(o);
                }

                o.RaiseCheckOut(delete);
            }

            return returnObjects;
        }

        #endregion
        #region CheckIn [Модификация DB]

        /// <summary>
        /// Сохранить объект на сервере.
        /// </summary>
        /// <param name="desktopObject">Объект рабочего стола, который необходимо сохранить на сервере.</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Разрешено ли выполнять обработчики пользовательских приложений.</param>
        /// <returns>Объекты, которые были сохранены на сервере.</returns>
        public static IEnumerable<DesktopObject> CheckIn(DesktopObject desktopObject, string comment, bool executeCallBack)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return CheckIn(new[] { desktopObject }, comment, executeCallBack, null, 500, false);
        }

        /// <summary>
        /// Сохранить объект на сервере.
        /// </summary>
        /// <param name="desktopObject">Объект рабочего стола, который необходимо сохранить на сервере.</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Разрешено ли выполнять обработчики пользовательских приложений.</param>
        /// <param name="keepCheckedOut">Оставить ли объект взятым.</param>
        /// <returns>Объекты, которые были сохранены на сервере.</returns>
        public static IEnumerable<DesktopObject> CheckIn(DesktopObject desktopObject, string comment, bool executeCallBack, bool keepCheckedOut)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return CheckIn(new[] { desktopObject }, comment, executeCallBack, null, 500, keepCheckedOut);
        }

        /// <summary>
        /// Сохраняет объект.
        /// </summary>
        /// <param name="desktopObject">Объект сохранения (рабочий стол).</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Должны ли исполняться пользовательские приложения.</param>
        /// <param name="token">Internal.</param>
        public static ValueTask<IEnumerable<DesktopObject>> CheckInAsync(DesktopObject desktopObject, string comment, bool executeCallBack, CancellationToken token = default)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return CheckInAsync(new[] { desktopObject }, comment, executeCallBack, null, 500, false, token);
        }

        /// <summary>
        /// Сохраняет объект.
        /// </summary>
        /// <param name="desktopObject">Объект сохранения (рабочий стол).</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Должны ли исполняться пользовательские приложения.</param>
        /// <param name="keepCheckedOut">Оставить ли объект взятым.</param>
        /// <param name="token">Internal.</param>
        public static ValueTask<IEnumerable<DesktopObject>> CheckInAsync(DesktopObject desktopObject, string comment, bool executeCallBack, bool keepCheckedOut, CancellationToken token = default)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return CheckInAsync(new[] { desktopObject }, comment, executeCallBack, null, 500, keepCheckedOut, token);
        }

        /// <summary>
        /// Сохранить объект на сервере.
        /// </summary>
        /// <param name="desktopObject">Объект рабочего стола, который необходимо сохранить на сервере.</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Разрешено ли выполнять обработчики пользовательских приложений.</param>
        /// <param name="context">Контекст операции.</param>
        /// <returns>Объекты, которые были сохранены на сервере.</returns>
        public static IEnumerable<DesktopObject> CheckIn(DesktopObject desktopObject, string comment, bool executeCallBack, object context)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return CheckIn(new[] { desktopObject }, comment, executeCallBack, context, 500, false);
        }

        /// <summary>
        /// Сохраняет объект.
        /// </summary>
        /// <param name="desktopObject">Объект сохранения (рабочий стол).</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Должны ли исполняться пользовательские приложения.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="token">Internal.</param>
        public static ValueTask<IEnumerable<DesktopObject>> CheckInAsync(DesktopObject desktopObject, string comment, bool executeCallBack, object context, CancellationToken token = default)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return CheckInAsync(new[] { desktopObject }, comment, executeCallBack, context, 500, false, token);
        }

        /// <summary>
        /// Сохранить объект на сервере.
        /// </summary>
        /// <param name="desktopObject">Объект рабочего стола, который необходимо сохранить на сервере.</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Разрешено ли выполнять обработчики пользовательских приложений.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="keepCheckedOut">Оставить ли объект взятым.</param>
        /// <returns>Объекты, которые были сохранены на сервере.</returns>
        public static IEnumerable<DesktopObject> CheckIn(DesktopObject desktopObject, string comment, bool executeCallBack, object context, bool keepCheckedOut)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return CheckIn(new[] { desktopObject }, comment, executeCallBack, context, 500, keepCheckedOut);
        }

        /// <summary>
        /// Сохраняет объект.
        /// </summary>
        /// <param name="desktopObject">Объект сохранения (рабочий стол).</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Должны ли исполняться пользовательские приложения.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="keepCheckedOut">Оставить ли объект взятым.</param>
        /// <param name="token">Internal.</param>
        public static ValueTask<IEnumerable<DesktopObject>> CheckInAsync(DesktopObject desktopObject, string comment, bool executeCallBack, object context, bool keepCheckedOut, CancellationToken token = default)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return CheckInAsync(new[] { desktopObject }, comment, executeCallBack, context, 500, keepCheckedOut, token);
        }

        /// <summary>
        /// Сохранить объекты на сервере.
        /// </summary>
        /// <param name="objects">Объекты, которые необходимо сохранить на сервере.</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Разрешено ли выполнять обработчики пользовательских приложений.</param>
        /// <returns>Объекты, которые были сохранены на сервере.</returns>
        public static IEnumerable<DesktopObject> CheckIn(IEnumerable<DesktopObject> objects, string comment, bool executeCallBack)
        {
            return CheckIn(objects, comment, executeCallBack, null, 500, false);
        }

        /// <summary>
        /// Сохранить объекты на сервере.
        /// </summary>
        /// <param name="objects">Объекты, которые необходимо сохранить на сервере.</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Разрешено ли выполнять обработчики пользовательских приложений.</param>
        /// <param name="keepCheckedOut">Оставить ли объекты взятыми.</param>
        /// <returns>Объекты, которые были сохранены на сервере.</returns>
        public static IEnumerable<DesktopObject> CheckIn(IEnumerable<DesktopObject> objects, string comment, bool executeCallBack, bool keepCheckedOut)
        {
            return CheckIn(objects, comment, executeCallBack, null, 500, keepCheckedOut);
        }

        /// <summary>
        /// Сохраняет объекты.
        /// </summary>
        /// <param name="objects">Объекты (рабочий стол) сохранения.</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Должны ли исполняться пользовательские приложения.</param>
        /// <param name="token">Internal.</param>
        public static ValueTask<IEnumerable<DesktopObject>> CheckInAsync(IEnumerable<DesktopObject> objects, string comment, bool executeCallBack, CancellationToken token = default)
        {
            return CheckInAsync(objects, comment, executeCallBack, false, 500, token);
        }

        /// <summary>
        /// Сохраняет объекты.
        /// </summary>
        /// <param name="objects">Объекты (рабочий стол) сохранения.</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Должны ли исполняться пользовательские приложения.</param>
        /// <param name="keepCheckedOut">Оставить ли объекты взятыми.</param>
        /// <param name="token">Internal.</param>
        public static ValueTask<IEnumerable<DesktopObject>> CheckInAsync(IEnumerable<DesktopObject> objects, string comment, bool executeCallBack, bool keepCheckedOut, CancellationToken token = default)
        {
            return CheckInAsync(objects, comment, executeCallBack, null, 500, keepCheckedOut, token);
        }

        /// <summary>
        /// Сохранить объекты на сервере.
        /// </summary>
        /// <param name="objects">Объекты, которые необходимо сохранить на сервере.</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Разрешено ли выполнять обработчики пользовательских приложений.</param>
        /// <param name="context">Контекст операции.</param>
        /// <returns>Объекты, которые были сохранены на сервере.</returns>
        public static IEnumerable<DesktopObject> CheckIn(IEnumerable<DesktopObject> objects, string comment, bool executeCallBack, object context)
        {
            return CheckIn(objects, comment, executeCallBack, context, 500, false);
        }

        /// <summary>
        /// Сохранить объекты на сервере.
        /// </summary>
        /// <param name="objects">Объекты, которые необходимо сохранить на сервере.</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Разрешено ли выполнять обработчики пользовательских приложений.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="keepCheckedOut">Оставить ли объекты взятыми.</param>
        /// <returns>Объекты, которые были сохранены на сервере.</returns>
        public static IEnumerable<DesktopObject> CheckIn(IEnumerable<DesktopObject> objects, string comment, bool executeCallBack, object context, bool keepCheckedOut)
        {
            return CheckIn(objects, comment, executeCallBack, context, 500, keepCheckedOut);
        }

        /// <summary>
        /// Сохраняет объекты.
        /// </summary>
        /// <param name="objects">Объекты (рабочий стол) сохранения.</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Должны ли исполняться пользовательские приложения.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="token">Internal.</param>
        public static ValueTask<IEnumerable<DesktopObject>> CheckInAsync(IEnumerable<DesktopObject> objects, string comment, bool executeCallBack, object context, CancellationToken token = default)
        {
            return CheckInAsync(objects, comment, executeCallBack, context, 500, false, token);
        }

        /// <summary>
        /// Сохраняет объекты.
        /// </summary>
        /// <param name="objects">Объекты (рабочий стол) сохранения.</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Должны ли исполняться пользовательские приложения.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="keepCheckedOut">Оставить ли объекты взятыми.</param>
        /// <param name="token">Internal.</param>
        public static ValueTask<IEnumerable<DesktopObject>> CheckInAsync(IEnumerable<DesktopObject> objects, string comment, bool executeCallBack, object context, bool keepCheckedOut, CancellationToken token = default)
        {
            return CheckInAsync(objects, comment, executeCallBack, context, 500, keepCheckedOut, token);
        }

        /// <summary>
        /// Сохранить объекты на сервере.
        /// </summary>
        /// <param name="objects">Объекты, которые необходимо сохранить на сервере.</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Разрешено ли выполнять обработчики пользовательских приложений.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="packetSize">Размер пакета.</param>
        /// <returns>Объекты, которые были сохранены на сервере.</returns>
        public static IEnumerable<DesktopObject> CheckIn(IEnumerable<DesktopObject> objects, string comment, bool executeCallBack, object context, int packetSize)
        {
            return CheckIn(objects, comment, executeCallBack, context, packetSize, false);
        }

        /// <summary>
        /// Сохраняет объекты.
        /// </summary>
        /// <param name="objects">Объекты (рабочий стол) сохранения.</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Должны ли исполняться пользовательские приложения.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="packetSize">Размер пакета.</param>
        /// <param name="token">Internal.</param>
        public static ValueTask<IEnumerable<DesktopObject>> CheckInAsync(IEnumerable<DesktopObject> objects, string comment, bool executeCallBack, object context, int packetSize, CancellationToken token = default)
        {
            return CheckInAsync(objects, comment, executeCallBack, context, packetSize, false, token);
        }

        /// <summary>
        /// Сохраняет объекты.
        /// </summary>
        /// <param name="objects">Объекты (рабочий стол) сохранения.</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Должны ли исполняться пользовательские приложения.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="packetSize">Размер пакета.</param>
        /// <param name="keepCheckedOut">Оставить ли объекты взятыми.</param>
        public static IEnumerable<DesktopObject> CheckIn(IEnumerable<DesktopObject> objects, string comment, bool executeCallBack, object context, int packetSize, bool keepCheckedOut)
        {
            // Worker for all sync CheckIn overloads. comment must be non-null (an empty string is
            // allowed). The null check on comment happens only after the operation is created, so
            // a null comment still enumerates the objects first.
            if (objects is null)
            {
                throw new ArgumentNullException(nameof(objects));
            }

            if (!objects.Any())
            {
                return Array.Empty<DesktopObject>();
            }

            var operation = DesktopOperationInfo.Create(DesktopOperationType.CheckIn, objects, packetSize);
            operation.Comment = comment ?? throw new ArgumentNullException(nameof(comment));
            operation.KeepCheckedOut = keepCheckedOut;

            // When executeCallBack is false the user callback is skipped entirely, so it cannot
            // cancel or inspect the check-in.
            if (executeCallBack)
            {
                if (ServerConnection.Callback != null && !ServerConnection.Callback.OnDesktopOperation(operation, context))
                {
                    return Array.Empty<DesktopObject>();
                }
            }

            var result = operation.GetObjects();

            if (result.Count == 0)
            {
                return result;
            }

            var cantCheckInObjects = result.Where(o => !o.CanCheckIn);

            if (cantCheckInObjects.Any())
            {
                throw new CanNotCheckInException(cantCheckInObjects);
            }

            // File objects checked out for edit may have had their storage changed on the server.
            // The context built here carries that server data into the operation before the
            // CheckingIn handlers run.
            if (result.Any(t => t is FileReferenceObject && ((FileReferenceObject)t).LockState == ReferenceObjectLockState.CheckedOutForEdit))
            {
                operation.AddContext(CreateMoveFileReferenceObjectToStorageContext(result, operation));
            }

            var exceptedObjects = new List<DesktopObject>();

            // With a callback present and more than one object, a handler exception is logged and
            // that object is set aside instead of aborting the batch. With no callback, or a
            // single object, the exception propagates unchanged.
            foreach (var o in result)
            {
                var success = true;

                try
                {
                    success = o.RaiseCheckingIn(operation);
                }
                catch (Exception ex)
                {
                    if (ServerConnection.Callback == null || result.Count == 1)
                    {
                        throw;
                    }

                    LogWriterLight.Instance.WriteToLogFile(ex, nameof(CheckIn));
                    exceptedObjects.Add(o);
                }

                // A handler returning false still aborts the whole batch, unlike a handler that
                // throws.
                if (!success)
                {
                    throw new InvalidOperationException();
                }
            }

            if (exceptedObjects.Count > 0)
            {
                // Asks whether to continue with the remaining objects. With no callback this
                // branch cannot be reached, because exceptions are rethrown above.
                var dialogMessage = new StringBuilder();
                dialogMessage.AppendLine(Messages.CheckInObjectsError);
                dialogMessage.AppendLine(string.Empty);
                dialogMessage.AppendLine(Messages.CheckInOtherObjectsQuestion);

                if (ServerConnection.Callback == null ||
                    ServerConnection.Callback.ShowMessage(dialogMessage.ToString(), MessageDialogType.Question) == CallbackDialogResult.Yes)
                {
                    foreach (var o in exceptedObjects)
                    {
                        var desktopOperationItem = operation.Find(o);

                        if (desktopOperationItem != null)
                        {
                            // Failed objects are removed from the operation sent to the server
                            // and from result, so they are neither refreshed nor raised below.
                            operation.Remove(desktopOperationItem);
                        }

                        result.Remove(o);
                    }

                    // Every object failed, so there is nothing left to send.
                    if (operation.Count == 0)
                    {
                        return Array.Empty<DesktopObject>();
                    }
                }
                else
                {
                    return Array.Empty<DesktopObject>();
                }
            }

            // Comment and KeepCheckedOut are read back from the operation because the callback may
            // have changed them after they were set above.
            var checkInParameters = new CheckInParameters(operation.Comment, operation.KeepCheckedOut);
            var data = CreateDataMap(operation.Connection.Server.CheckIn(operation.CreatePacketOperation(), checkInParameters, new ModelCallContext(ConnectionTimeouts.Change, result.Count > 100)));
            var toUpdateLastRevisionNames = new List<ReferenceObject>(result.Count);
            foreach (var o in result)
            {
                // Merges server data into each reference object. The server may report the object
                // as deleted, or as a new logical object that replaced a previous one
                // (PrevLogicalObjectGuid set).
                if (o is ReferenceObject ro && TryUpdateDataObject(ro, data, out var dataObject, out var objectsMap))
                {
                    if (dataObject.Deleted)
                    {
                        // A deleted object is removed locally without a server round trip (false),
                        // and its cached revision names are refreshed in one batch after the loop.
                        ro.DeleteObject(false);
                        toUpdateLastRevisionNames.Add(ro);
                    }
                    else if (dataObject.PrevLogicalObjectGuid != Guid.Empty)
                    {
                        // Both the previous and the new logical object have their last revision
                        // names refreshed, so each side reflects the change.
                        ro.UpdateLastRevisionNames(dataObject.PrevLogicalObjectGuid);
                        ro.UpdateLastRevisionNames(dataObject.LogicalObjectGuid);
                    }
                }

                o.RaiseCheckIn(operation);
            }

            // A single batched refresh for the deleted objects, run after all CheckIn events have
            // fired.
            Reference.UpdateLastRevisionNames(toUpdateLastRevisionNames);
            return result;
        }

        /// <summary>
        /// Сохраняет объекты.
        /// </summary>
        /// <param name="objects">Объекты (рабочий стол) сохранения.</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="executeCallBack">Должны ли исполняться пользовательские приложения.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="packetSize">Размер пакета.</param>
        /// <param name="keepCheckedOut">Оставить ли объекты взятыми.</param>
        /// <param name="token">Internal.</param>
        public static async ValueTask<IEnumerable<DesktopObject>> CheckInAsync(IEnumerable<DesktopObject> objects, string comment, bool executeCallBack, object context, int packetSize, bool keepCheckedOut, CancellationToken token = default)
        {
            // Async twin of the worker CheckIn with the same rules. Local deletion and
            // revision-name updates are awaited per object.
            if (objects is null)
            {
                throw new ArgumentNullException(nameof(objects));
            }

            if (!objects.Any())
            {
                return Array.Empty<DesktopObject>();
            }

            var operation = await DesktopOperationInfo.CreateAsync(DesktopOperationType.CheckIn, objects, packetSize, token).ConfigureAwait(false);
            operation.Comment = comment ?? throw new ArgumentNullException(nameof(comment));
            operation.KeepCheckedOut = keepCheckedOut;

            if (executeCallBack)
            {
                if (ServerConnection.Callback != null && !await ServerConnection.Callback.OnDesktopOperationAsync(operation, context).ConfigureAwait(false))
                {
                    return Array.Empty<DesktopObject>();
                }
            }

            var result = operation.GetObjects();

            if (result.Count == 0)
            {
                return result;
            }

            var cantCheckInObjects = result.Where(o => !o.CanCheckIn);

            if (cantCheckInObjects.Any())
            {
                throw new CanNotCheckInException(cantCheckInObjects);
            }

            if (result.Any(t => t is FileReferenceObject && ((FileReferenceObject)t).LockState == ReferenceObjectLockState.CheckedOutForEdit))
            {
                operation.AddContext(CreateMoveFileReferenceObjectToStorageContext(result, operation));
            }

            var exceptedObjects = new List<DesktopObject>();

            foreach (var o in result)
            {
                var success = true;

                try
                {
                    success = o.RaiseCheckingIn(operation);
                }
                catch (Exception ex)
                {
                    if (ServerConnection.Callback == null || result.Count == 1)
                    {
                        throw;
                    }

                    LogWriterLight.Instance.WriteToLogFile(ex, nameof(CheckIn));
                    exceptedObjects.Add(o);
                }

                if (!success)
                {
                    throw new InvalidOperationException();
                }
            }

            if (exceptedObjects.Count > 0)
            {
                var dialogMessage = new StringBuilder();
                dialogMessage.AppendLine(Messages.CheckInObjectsError);
                dialogMessage.AppendLine(string.Empty);
                dialogMessage.AppendLine(Messages.CheckInOtherObjectsQuestion);

                if (ServerConnection.Callback == null ||
                    ServerConnection.Callback.ShowMessage(dialogMessage.ToString(), MessageDialogType.Question) == CallbackDialogResult.Yes)
                {
                    foreach (var o in exceptedObjects)
                    {
                        var desktopOperationItem = operation.Find(o);

                        if (desktopOperationItem != null)
                        {
                            operation.Remove(desktopOperationItem);
                        }

                        result.Remove(o);
                    }

                    if (operation.Count == 0)
                    {
                        return Array.Empty<DesktopObject>();
                    }
                }
                else
                {
                    return Array.Empty<DesktopObject>();
                }
            }

            var checkInParameters = new CheckInParameters(operation.Comment, operation.KeepCheckedOut);
            var data = CreateDataMap(await operation.Connection.Server.CheckInAsync(operation.CreatePacketOperation(), checkInParameters,
                new ModelCallContext(ConnectionTimeouts.Change, token, result.Count > 100)).ConfigureAwait(false));
            var toUpdateLastRevisionNames = new List<ReferenceObject>(result.Count);
            foreach (var o in result)
            {
                if (o is ReferenceObject ro && TryUpdateDataObject(ro, data, out var dataObject, out var objectsMap))
                {
                    if (dataObject.Deleted)
                    {
                        await ro.DeleteObjectAsync(false, token).ConfigureAwait(false);
                        toUpdateLastRevisionNames.Add(ro);
                    }
                    else if (dataObject.PrevLogicalObjectGuid != Guid.Empty)
                    {
                        await ro.UpdateLastRevisionNamesAsync(dataObject.PrevLogicalObjectGuid, token).ConfigureAwait(false);
                        await ro.UpdateLastRevisionNamesAsync(dataObject.LogicalObjectGuid, token).ConfigureAwait(false);
                    }
                }

                o.RaiseCheckIn(operation);
            }

            await Reference.UpdateLastRevisionNamesAsync(toUpdateLastRevisionNames, token).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Collects the ids of file objects checked out for edit and asks the server which of them
        /// had their storage changed. This is a synchronous server call even when the caller is the
        /// async CheckIn.
        /// </summary>
        private static DesktopOperationInfoContext CreateMoveFileReferenceObjectToStorageContext(List<DesktopObject> objects, DesktopOperationInfo operation)
        {
            var ids = objects
                .OfType<FileReferenceObject>()
                .Where(t => t.LockState == ReferenceObjectLockState.CheckedOutForEdit)
                .Select(t => t.Id).ToList();

            var data = operation.Connection.Server.GetCheckedOutFileReferenceObjectsWithChangedStorage(ids);
            return new MoveFileReferenceObjectToStorageContext(data);
        }

        #endregion
        #region UndoCheckOut [Модификация DB]

        /// <summary>
        /// Отменить получение объекта с сервера.
        /// </summary>
        /// <param name="desktopObject">Объект рабочего стола, на котором необходимо отменить получение с сервера.</param>
        /// <returns>Объекты, на которых был отменен УПС.</returns>
        public static IEnumerable<DesktopObject> UndoCheckOut(DesktopObject desktopObject)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return UndoCheckOut(new[] { desktopObject }, null, 500);
        }

        /// <summary>
        /// Отменяет получение объекта с сервера.
        /// </summary>
        /// <param name="desktopObject">Объект получения (рабочий стол).</param>
        /// <param name="token">Internal.</param>
        /// <returns>Объекты, на которых отменено получение с сервера.</returns>
        public static ValueTask<IEnumerable<DesktopObject>> UndoCheckOutAsync(DesktopObject desktopObject, CancellationToken token = default)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return UndoCheckOutAsync(new[] { desktopObject }, null, 500, token);
        }

        /// <summary>
        /// Отменить получение объекта с сервера.
        /// </summary>
        /// <param name="desktopObject">Объект рабочего стола, на котором необходимо отменить получение с сервера.</param>
        /// <param name="context">Контекст операции.</param>
        /// <returns>Объекты, на которых был отменен УПС.</returns>
        public static IEnumerable<DesktopObject> UndoCheckOut(DesktopObject desktopObject, object context)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return UndoCheckOut(new[] { desktopObject }, context, 500);
        }

        /// <summary>
        /// Отменяет получение объекта с сервера.
        /// </summary>
        /// <param name="desktopObject">Объект получения (рабочий стол).</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Объекты, на которых отменено получение с сервера.</returns>
        public static ValueTask<IEnumerable<DesktopObject>> UndoCheckOutAsync(DesktopObject desktopObject, object context, CancellationToken token = default)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return UndoCheckOutAsync(new[] { desktopObject }, context, 500, token);
        }

        /// <summary>
        /// Отменить получение объекта с сервера.
        /// </summary>
        /// <param name="objects">Объект рабочего стола, на котором необходимо отменить получение с сервера</param>
        /// <returns>Объекты, на которых был отменен УПС.</returns>
        public static IEnumerable<DesktopObject> UndoCheckOut(IEnumerable<DesktopObject> objects)
        {
            return UndoCheckOut(objects, null, 500);
        }

        /// <summary>
        /// Отменяет получение объекта с сервера.
        /// </summary>
        /// <param name="objects">Объекты (рабочий стол), которые получены с сервера.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Объекты, на которых отменено получение с сервера.</returns>
        public static ValueTask<IEnumerable<DesktopObject>> UndoCheckOutAsync(IEnumerable<DesktopObject> objects, CancellationToken token = default)
        {
            return UndoCheckOutAsync(objects, null, 500, token);
        }

        /// <summary>
        /// Отменить получение объекта с сервера.
        /// </summary>
        /// <param name="objects">Объект рабочего стола, на котором необходимо отменить получение с сервера.</param>
        /// <param name="context">Контекст операции.</param>
        /// <returns>Объекты, на которых был отменен УПС.</returns>
        public static IEnumerable<DesktopObject> UndoCheckOut(IEnumerable<DesktopObject> objects, object context)
        {
            return UndoCheckOut(objects, context, 500);
        }

        /// <summary>
        /// Отменяет получение объекта с сервера.
        /// </summary>
        /// <param name="objects">Объекты (рабочий стол), которые получены с сервера.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Объекты, на которых отменено получение с сервера.</returns>
        public static ValueTask<IEnumerable<DesktopObject>> UndoCheckOutAsync(IEnumerable<DesktopObject> objects, object context, CancellationToken token = default)
        {
            return UndoCheckOutAsync(objects, context, 500, token);
        }

        /// <summary>
        /// Отменить получение объекта с сервера.
        /// </summary>
        /// <param name="objects">Объект рабочего стола, на котором необходимо отменить получение с сервера.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="packetSize">Размер пакета.</param>
        /// <returns>Объекты, на которых был отменен УПС.</returns>
        public static IEnumerable<DesktopObject> UndoCheckOut(IEnumerable<DesktopObject> objects, object context, int packetSize)
        {
            // Worker for the sync UndoCheckOut overloads, with the same approve, validate, handler
            // and server-call order as CheckOut.
            if (objects is null)
            {
                throw new ArgumentNullException(nameof(objects));
            }

            if (!objects.Any())
            {
                return Array.Empty<DesktopObject>();
            }

            var operation = DesktopOperationInfo.Create(DesktopOperationType.UndoCheckOut, objects, packetSize);

            if (ServerConnection.Callback != null)
            {
                var execute = ServerConnection.Callback.OnDesktopOperation(operation, context);

                if (!execute)
                {
                    return Array.Empty<DesktopObject>();
                }
            }

            var result = operation.GetObjects();

            if (result.Count == 0)
            {
                return result;
            }

            var cantUndoCheckOutObjects = result.Where(o => !o.CanUndoCheckOut);

            if (cantUndoCheckOutObjects.Any())
            {
                throw new CanNotUndoCheckOutException(cantUndoCheckOutObjects);
            }

            foreach (var o in result)
            {
                var success = o.RaiseUndoingCheckOut(operation);

                if (!success)
                {
                    throw new InvalidOperationException();
                }
            }

            var data = CreateDataMap(operation.Connection.Server.UndoCheckOut(operation.CreatePacketOperation(), new ModelCallContext(ConnectionTimeouts.Change, result.Count > 100)));
            var toUpdateLastRevisionNames = new List<ReferenceObject>(result.Count);
            foreach (var o in result)
            {
                if (o is ReferenceObject ro)
                {
                    // An object checked out for add exists only as a pending addition, so undoing
                    // it deletes it locally instead of refreshing it from server data.
                    if (ro.LockState == ReferenceObjectLockState.CheckedOutForAdd)
                    {
                        ro.DeleteObject(false);
                        toUpdateLastRevisionNames.Add(ro);
                    }
                    else if (TryUpdateDataObject(ro, data, out _, out _, true))
                    {
                        ro.RefreshOnUndoCheckOut();
                    }
                }

                o.RaiseUndoCheckOut();
            }

            Reference.UpdateLastRevisionNames(toUpdateLastRevisionNames);
            return result;
        }

        /// <summary>
        /// Отменяет получение объекта с сервера.
        /// </summary>
        /// <param name="objects">Объекты (рабочий стол), которые получены с сервера.</param>
        /// <param name="context">Контекст операции.</param>
        /// <param name="packetSize">Размер пакета.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Объекты, на которых отменено получение с сервера.</returns>
        public static async ValueTask<IEnumerable<DesktopObject>> UndoCheckOutAsync(IEnumerable<DesktopObject> objects, object context, int packetSize, CancellationToken token = default)
        {
            // Async twin of the worker UndoCheckOut.
            if (objects is null)
            {
                throw new ArgumentNullException(nameof(objects));
            }

            if (!objects.Any())
            {
                return Array.Empty<DesktopObject>();
            }

            var operation = await DesktopOperationInfo.CreateAsync(DesktopOperationType.UndoCheckOut, objects, packetSize, token).ConfigureAwait(false);

            if (ServerConnection.Callback != null && !await ServerConnection.Callback.OnDesktopOperationAsync(operation, context).ConfigureAwait(false))
            {
                return Array.Empty<DesktopObject>();
            }

            var result = operation.GetObjects();

            if (result.Count == 0)
            {
                return result;
            }

            var cantUndoCheckOutObjects = result.Where(o => !o.CanUndoCheckOut);

            if (cantUndoCheckOutObjects.Any())
            {
                throw new CanNotUndoCheckOutException(cantUndoCheckOutObjects);
            }

            foreach (var o in result)
            {
                var success = o.RaiseUndoingCheckOut(operation);

                if (!success)
                {
                    throw new InvalidOperationException();
                }
            }

            var data = CreateDataMap(await operation.Connection.Server.UndoCheckOutAsync(operation.CreatePacketOperation(),
                new ModelCallContext(ConnectionTimeouts.Change, token, result.Count > 100)).ConfigureAwait(false));
            var toUpdateLastRevisionNames = new List<ReferenceObject>(result.Count);
            foreach (var o in result)
            {
                if (o is ReferenceObject ro)
                {
                    if (ro.LockState == ReferenceObjectLockState.CheckedOutForAdd)
                    {
                        await ro.DeleteObjectAsync(false, token).ConfigureAwait(false);
                        toUpdateLastRevisionNames.Add(ro);
                    }
                    else if (TryUpdateDataObject(ro, data, out _, out _, true))
                    {
                        ro.RefreshOnUndoCheckOut();
                    }
                }

                o.RaiseUndoCheckOut();
            }

            await Reference.UpdateLastRevisionNamesAsync(toUpdateLastRevisionNames, token).ConfigureAwait(false);
            return result;
        }

        #endregion
        #region Label [Модификация DB]

        /// <summary>
        /// Добавить новый идентификатор состояния к ссылкам.
        /// </summary>
        /// <param name="objects">Объекты, добавляемые набор.</param>
        /// <param name="label">Наименование идентификатора состояния.</param>
        /// <param name="comment">Комментарий.</param>
        public static void AddLabel(IEnumerable<DesktopObject> objects, string label, string comment)
        {
            if (objects is null)
            {
                throw new ArgumentNullException(nameof(objects));
            }

            if (label is null)
            {
                throw new ArgumentNullException(nameof(label));
            }

            // Null entries and non-reference desktop objects are skipped silently. A reference
            // object checked out for add, or one that is not master, aborts the whole call before
            // anything is sent.
            var operation = new PacketOperationInfo();
            ServerConnection? connection = null;

            foreach (var desktopObject in objects)
            {
                if (desktopObject != null)
                {
                    if (desktopObject is ReferenceObject ro)
                    {
                        if (ro.LockState == ReferenceObjectLockState.CheckedOutForAdd)
                        {
                            throw new InvalidOperationException();
                        }
                        else if (!ro.IsMaster)
                        {
                            throw new InvalidOperationException();
                        }

                        operation.AddObject(ro.Reference.Id, ro.Id, false);
                        // The connection is taken from the first accepted reference object; the
                        // batch is assumed to live on a single server.
                        connection ??= ro.Reference.Connection;
                    }
                }
            }

            // Nothing was collected, so no server call is made. A null comment is sent as an empty
            // string.
            if (operation.IsEmpty || connection is null)
            {
                return;
            }

            connection.Server.AddLabel(operation, label, comment ?? String.Empty);
        }
        #endregion

        #region Version [Модификация DB]
        /// <summary>
        /// Удаляет версию.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <param name="referenceId">Идентификатор справочника. Должен быть больше 0.</param>
        /// <param name="objectsWithVersion">Массив кортежей, в котором первый элемент - идентификатор объекта в дереве, второй элемент - удаляемая версия объекта.</param>
        /// <param name="cancellationToken">Токен отмены операции.</param>
        public static async ValueTask<bool> DeleteVersionAsync(ServerConnection connection, int referenceId, List<(int ObjectId, int Version)> objectsWithVersion, CancellationToken cancellationToken = default)
        {
            // referenceId must be at least 1. Note that the exception types used for these two
            // checks are swapped relative to their usual meaning.
            if (referenceId < 1)
            {
                throw new ArgumentNullException(nameof(referenceId));
            }
            // connection is not checked for null and is dereferenced below.
            if (objectsWithVersion.IsNullOrEmpty())
            {
                throw new ArgumentOutOfRangeException(nameof(objectsWithVersion));
            }

            var data = objectsWithVersion.Select(obj => new SelroLia.DOCs.Data.ObjectVersion()
            {
                ObjectId = obj.ObjectId,
                Version = obj.Version
            }).ToList();

            // The result is whatever the server reports; there is no local refresh of affected
            // objects.
            return await connection.Server.DeleteObjectsVersionAsync(referenceId, data, cancellationToken).ConfigureAwait(false);

        }
        #endregion
        #region Desktop [Извлечение данных DB]

        /// <summary>
        /// Получить список всех объекты на рабочем столе, над которыми производились какие-либо операции.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <returns>Список всех объекты на рабочем столе, над которыми производились какие-либо операции.</returns>
        public static List<DesktopObject> GetCheckedOutObjects(ServerConnection connection)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            return GetCheckedOutObjects(connection.ClientView);
        }

        /// <summary>
        /// Определяет наличие объектов на рабочем столе, над которыми производились какие-либо операции.
        /// </summary>
        /// <param name="clientView">Представление на стороне клиента.</param>
        /// <returns>Истина, если есть объекты на рабочем столе, ложь - если объекты отсутствуют.</returns>
        public static bool HasCheckedOutObjects(ClientView clientView)
        {
            if (clientView is null)
            {
                throw new ArgumentNullException(nameof(clientView));
            }

            return HasCheckedOutObjects(new[] { clientView });
        }

        /// <summary>
        /// Определяет наличие объектов на рабочем столе, над которыми производились какие-либо операции.
        /// </summary>
        /// <param name="clientView">Представление на стороне клиента.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Истина, если есть объекты на рабочем столе, ложь - если объекты отсутствуют.</returns>
        public static ValueTask<bool> HasCheckedOutObjectsAsync(ClientView clientView, CancellationToken token = default)
        {
            if (clientView is null)
            {
                throw new ArgumentNullException(nameof(clientView));
            }

            return HasCheckedOutObjectsAsync(new[] { clientView }, token);
        }

        /// <summary>
        /// Определяет наличие объектов на рабочем столе, над которыми производились какие-либо операции.
        /// </summary>
        /// <param name="clientViews">Представления на стороне клиента.</param>
        /// <returns>Истина, если есть объекты на рабочем столе, ложь - если объекты отсутствуют.</returns>
        public static bool HasCheckedOutObjects(IEnumerable<ClientView> clientViews)
        {
            // Null views are ignored. A null or all-null sequence returns false without a server
            // call. The connection used is that of the first non-null view, so all views are
            // assumed to share one server.
            var clientViewsId = clientViews?
                .Where(cv => cv != null)
                .Select(cv => cv.Id)
                .ToArray();

            if (clientViewsId.IsNullOrEmpty())
            {
                return false;
            }

            return clientViews!.First(cv => cv != null).Connection.Server.HasDesktopObjects(clientViewsId);
        }

        /// <summary>
        /// Определяет наличие объектов на рабочем столе, над которыми производились какие-либо операции.
        /// </summary>
        /// <param name="clientViews">Представления на стороне клиента.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Истина, если есть объекты на рабочем столе, ложь - если объекты отсутствуют.</returns>
        public static async ValueTask<bool> HasCheckedOutObjectsAsync(IEnumerable<ClientView> clientViews, CancellationToken token = default)
        {
            var clientViewsId = clientViews?
              .Where(cv => cv != null)
              .Select(cv => cv.Id)
              .ToArray();

            if (clientViewsId.IsNullOrEmpty())
            {
                return false;
            }

            return await clientViews!.First(cv => cv != null).Connection.Server.HasDesktopObjectsAsync(clientViewsId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Получить количество объектов на рабочем столе, над которыми производились какие-либо операции.
        /// </summary>
        /// <param name="clientViews">Представления на стороне клиента.</param>
        /// <returns>Количество объектов на рабочем столе, над которыми производились какие-либо операции.</returns>
        public static int GetCheckedOutObjectsCount(IEnumerable<ClientView> clientViews)
        {
            // The same null handling as HasCheckedOutObjects, returning 0 when there are no usable
            // views.
            var clientViewsId = clientViews?
                .Where(cv => cv != null)
                .Select(cv => cv.Id)
                .ToArray();

            if (clientViewsId.IsNullOrEmpty())
            {
                return 0;
            }

            return clientViews!.First(cv => cv != null).Connection.Server.GetDesktopObjectsCount(clientViewsId);
        }

        /// <summary>
        /// Получить список объектов на рабочем столе, над которыми производились какие-либо операции.
        /// </summary>
        /// <param name="clientView">Представление на стороне клиента.</param>
        /// <returns>Объекты на рабочем столе, над которыми производились какие-либо операции.</returns>
        public static List<DesktopObject> GetCheckedOutObjects(ClientView clientView)
        {
            if (clientView is null)
            {
                throw new ArgumentNullException(nameof(clientView));
            }

            return GetCheckedOutObjects(new[] { clientView });
        }

        /// <summary>
        /// Получить список объектов на рабочем столе, над которыми производились какие-либо операции.
        /// </summary>
        /// <param name="clientView">Представление на стороне клиента.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Объекты на рабочем столе, над которыми производились какие-либо операции.</returns>
        public static Task<List<DesktopObject>> GetCheckedOutObjectsAsync(ClientView clientView, CancellationToken token = default)
        {
            if (clientView is null)
            {
                throw new ArgumentNullException(nameof(clientView));
            }

            return GetCheckedOutObjectsAsync(new[] { clientView }, token);
        }

        /// <summary>
        /// Получить список объектов на рабочем столе, над которыми производились какие-либо операции.
        /// </summary>
        /// <param name="clientViews">Представления на стороне клиента.</param>
        /// <returns>Объекты на рабочем столе, над которыми производились какие-либо операции.</returns>
        public static List<DesktopObject> GetCheckedOutObjects(IEnumerable<ClientView> clientViews)
        {
            // No usable views gives a new empty list. Otherwise a single loader is bound to the
            // first non-null view's connection.
            var clientViewsId = clientViews?
                .Where(cv => cv != null)
                .Select(cv => cv.Id)
                .ToArray();

            if (clientViewsId.IsNullOrEmpty())
            {
                return new List<DesktopObject>();
            }

            var loader = new DesktopLoader(clientViews!.First(cv => cv != null).Connection, clientViewsId!);
            return loader.Load().ConvertAll(ro => (DesktopObject)ro);
        }

        /// <summary>
        /// Получить список объектов на рабочем столе, над которыми производились какие-либо операции.
        /// </summary>
        /// <param name="clientViews">Представления на стороне клиента.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Объекты на рабочем столе, над которыми производились какие-либо операции.</returns>
        public static async Task<List<DesktopObject>> GetCheckedOutObjectsAsync(IEnumerable<ClientView> clientViews, CancellationToken token = default)
        {
            var clientViewsId = clientViews?
              .Where(cv => cv != null)
              .Select(cv => cv.Id)
              .ToArray();

            if (clientViewsId.IsNullOrEmpty())
            {
                return new List<DesktopObject>();
            }

            var loader = new DesktopLoader(clientViews!.First(cv => cv != null).Connection, clientViewsId!);
            return (await loader.LoadAsync(token).ConfigureAwait(false)).ConvertAll(ro => (DesktopObject)ro);
        }

        /// <summary>
        /// Получить список всех объекты на рабочем столе, над которыми производились какие-либо операции.
        /// </summary>
        /// <returns>Список всех объекты на рабочем столе, над которыми производились какие-либо операции.</returns>
        [Obsolete("Use GetAllCheckedOutObjects(ServerConnection connection)")]
        public static List<DesktopObject> GetAllCheckedOutObjects()
        {
            return GetAllCheckedOutObjects(ServerGateway.Connection);
        }

        /// <summary>
        /// Получить список всех объекты на рабочем столе, над которыми производились какие-либо операции.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <returns>Список всех объекты на рабочем столе, над которыми производились какие-либо операции.</returns>
        public static List<DesktopObject> GetAllCheckedOutObjects(ServerConnection connection)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // A null view list makes the loader fetch desktop objects for every view rather than
            // for specific ones.
            var loader = new DesktopLoader(connection, null);
            return loader.Load().ConvertAll(ro => (DesktopObject)ro);
        }

        /// <summary>
        /// Получить список всех объекты на рабочем столе, над которыми производились какие-либо операции.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Список всех объекты на рабочем столе, над которыми производились какие-либо операции.</returns>
        public static async Task<List<DesktopObject>> GetAllCheckedOutObjectsAsync(ServerConnection connection, CancellationToken token = default)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            var loader = new DesktopLoader(connection, null);
            return (await loader.LoadAsync(token).ConfigureAwait(false)).ConvertAll(ro => (DesktopObject)ro);
        }

        #endregion
        #region ChangeList [Историческая справка DB]

        /// <summary>
        /// Получить историю операций текущего пользователя.
        /// </summary>
        /// <param name="withLabel">Загрузить наборы содержащие идентификатор состояния.</param>
        /// <returns>История операций.</returns>
        [Obsolete("Use GetCurrentUserHistory(ServerConnection connection, bool withLabel)")]
        public static List<Changelist> GetCurrentUserHistory(bool withLabel)
        {
            return GetCurrentUserHistory(ServerGateway.Connection, withLabel);
        }

        /// <summary>
        /// Получить историю операций текущего пользователя.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <param name="withLabel">Загрузить наборы содержащие идентификатор состояния.</param>
        /// <returns>История операций.</returns>
        public static List<Changelist> GetCurrentUserHistory(ServerConnection connection, bool withLabel)
        {
            return GetCurrentUserHistory(new HistoryFilters(connection), withLabel);
        }

        /// <summary>
        /// Получить историю операций текущего пользователя.
        /// </summary>
        /// <param name="filters">Фильтры наборов изменений.</param>
        /// <param name="withLabel">Загрузить наборы содержащие идентификатор состояния.</param>
        /// <returns>История операций.</returns>
        public static List<Changelist> GetCurrentUserHistory(HistoryFilters filters, bool withLabel)
        {
            if (filters is null)
            {
                throw new ArgumentNullException(nameof(filters));
            }

            // Uses the user id of the connection's client view.
            return GetChangelists(filters.Connection.ClientView.UserId, filters, withLabel);
        }

        /// <summary>
        /// Получить историю операций указанного пользователя.
        /// </summary>
        /// <param name="user">Пользователь, историю операций которого нужно получить.</param>
        /// <param name="withLabel">Загрузить наборы содержащие идентификатор состояния.</param>
        /// <returns>История операций.</returns>
        public static List<Changelist> GetUserHistory(User user, bool withLabel)
        {
            if (user is null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            return GetUserHistory(user, new HistoryFilters(user.Reference.Connection), withLabel);
        }

        /// <summary>
        /// Получить историю операций указанного пользователя.
        /// </summary>
        /// <param name="user">Пользователь, историю операций которого нужно получить.</param>
        /// <param name="filters">Фильтры наборов изменений.</param>
        /// <param name="withLabel">Загрузить наборы содержащие идентификатор состояния.</param>
        /// <returns>История операций.</returns>
        public static List<Changelist> GetUserHistory(User user, HistoryFilters filters, bool withLabel)
        {
            if (user is null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            return GetChangelists(user.Id, filters, withLabel);
        }

        /// <summary>
        /// Получить историю операций всех пользователей.
        /// </summary>
        /// <param name="withLabel">Загрузить наборы содержащие идентификатор состояния.</param>
        /// <returns>История операций.</returns>
        [Obsolete("Use GetAllUserHistory(ServerConnection connection, bool withLabel)")]
        public static List<Changelist> GetAllUserHistory(bool withLabel)
        {
            return GetAllUserHistory(ServerGateway.Connection, withLabel);
        }

        /// <summary>
        /// Получить историю операций всех пользователей.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <param name="withLabel">Загрузить наборы содержащие идентификатор состояния.</param>
        /// <returns>История операций.</returns>
        public static List<Changelist> GetAllUserHistory(ServerConnection connection, bool withLabel)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            return GetAllUserHistory(new HistoryFilters(connection), withLabel);
        }

        /// <summary>
        /// Получить историю операций всех пользователей.
        /// </summary>
        /// <param name="filters">Фильтры наборов изменений.</param>
        /// <param name="withLabel">Загрузить наборы содержащие идентификатор состояния.</param>
        /// <returns>История операций.</returns>
        public static List<Changelist> GetAllUserHistory(HistoryFilters filters, bool withLabel)
        {
            // User id 0 asks for the history of all users.
            return GetChangelists(0, filters, withLabel);
        }

        /// <summary>
        /// Shared loader for history queries. withLabel selects the Full load type, otherwise
        /// Short. Each server record is wrapped with the filters' connection.
        /// </summary>
        private static List<Changelist> GetChangelists(int userId, HistoryFilters filters, bool withLabel)
        {
            if (filters is null)
            {
                throw new ArgumentNullException(nameof(filters));
            }

            var changelists = filters.Connection.Server.GetChangelists(
                userId,
                filters.FromDateTime,
                filters.ToDateTime,
                filters.FromChangelistNumber,
                filters.ToChangelistNumber,
                filters.HostName,
                withLabel ? SelroLia.DOCs.Data.ChangelistLoadType.All : SelroLia.DOCs.Data.ChangelistLoadType.WithoutLabel);
            var collect = new List<Changelist>(changelists.Count);

            foreach (var changelist in changelists)
            {
                collect.Add(new Changelist(filters.Connection, changelist));
            }

            return collect;
        }

        /// <summary>
        /// Получить наборы изменений, содержащие указанный объект.
        /// </summary>
        /// <param name="referenceObject">Объект, для которых необходимо получить список наборов изменений.</param>
        /// <param name="withLabel">Загрузить наборы содержащие идентификатор состояния.</param>
        /// <returns>Список наборов изменений, содержащие указанный объект.</returns>
        [Obsolete("Use GetObjectChangelists")]
        public static List<Changelist> GetChangelists(ReferenceObject referenceObject, bool withLabel)
        {
            return GetObjectChangelists(referenceObject, withLabel).Select(obj => obj.Changelist).ToList();
        }

        /// <summary>
        /// Получить наборы изменений, содержащие указанный объект.
        /// </summary>
        /// <param name="referenceObject">Объект, для которых необходимо получить список наборов изменений.</param>
        /// <param name="withLabel">Загрузить наборы содержащие идентификатор состояния.</param>
        /// <returns>Список наборов изменений, содержащие указанный объект.</returns>
        public static List<ChangelistObject> GetObjectChangelists(ReferenceObject referenceObject, bool withLabel)
        {
            if (referenceObject is null)
            {
                throw new ArgumentNullException(nameof(referenceObject));
            }

            var changelists = referenceObject.Reference.Connection.Server.GetObjectChangelists(
                referenceObject.Reference.Id,
                referenceObject.Id,
                withLabel ? SelroLia.DOCs.Data.ChangelistLoadType.All : SelroLia.DOCs.Data.ChangelistLoadType.WithoutLabel);

            // A null server result is passed through as null rather than as an empty list.
            if (changelists == null)
            {
                return null;
            }

            return changelists
                .Select(data => new ChangelistObject(new Changelist(referenceObject.Reference.Connection, data), data.Object))
                .ToList();
        }

        #endregion

        #region Restore [Модификация DB]

        /// <summary>
        /// Восстановить объект из корзины.
        /// </summary>
        /// <param name="desktopObject">Объект, который должен быть восстановлен.</param>
        /// <param name="comment">Комментарий</param>
        /// <param name="skipLinks">true -  не восстанавливать ссылки на удаляемые объекты.</param>
        /// <param name="packetSize">Размер пакетного сообщения.</param>
        /// <param name="executeCallback">Выполнять обработчики приложений.</param>
        /// <returns>Восстановленный объект.</returns>
        public static IEnumerable<DesktopObject> Restore(DesktopObject desktopObject, string comment, bool skipLinks = false, int packetSize = 500, bool executeCallback = true)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return Restore(new[] { desktopObject }, comment, skipLinks, packetSize, executeCallback);
        }

        /// <summary>
        /// Восстановить объект из корзины.
        /// </summary>
        /// <param name="desktopObject">Объект, который должен быть восстановлен.</param>
        /// <param name="comment">Комментарий</param>
        /// <param name="skipLinks">true -  не восстанавливать ссылки на удаляемые объекты, false - восстанавливать ссылки на удаляемые объекты.</param>
        /// <param name="packetSize">Размер пакетного сообщения.</param>
        /// <param name="executeCallback">Выполнять обработчики приложений.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Объект, полученный с сервера.</returns>
        public static ValueTask<IEnumerable<DesktopObject>> RestoreAsync(DesktopObject desktopObject, string comment, bool skipLinks = false, int packetSize = 500, bool executeCallback = true, CancellationToken token = default)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return RestoreAsync(new[] { desktopObject }, false, comment, skipLinks, packetSize, executeCallback, token);
        }

        /// <summary>
        /// Восстановить объекты из корзины.
        /// </summary>
        /// <param name="objects">Объекты, какие должны быть восстановлены.</param>
        /// <param name="comment">Комментарий</param>
        /// <param name="skipLinks">true -  не восстанавливать ссылки на удаляемые объекты, false - восстанавливать ссылки на удаляемые объекты.</param>
        /// <param name="packetSize">Размер пакетного сообщения.</param>
        /// <param name="executeCallback">Выполнять обработчики приложений.</param>
        /// <returns>Восстановленные объекты.</returns>
        public static IEnumerable<DesktopObject> Restore(IEnumerable<DesktopObject> objects, string comment, bool skipLinks = false, int packetSize = 500, bool executeCallback = true)
        {
            return Restore(objects, false, comment, skipLinks, packetSize, executeCallback);
        }

        /// <summary>
        /// Восстановить объекты из корзины.
        /// </summary>
        /// <param name="objects">Объекты, какие должны быть восстановлены.</param>
        /// <param name="restoreChildren">Восстановить атрибуты. Можно использовать только для групп. Для других объектов, передавать значение false.</param>
        /// <param name="comment">Комментарий</param>
        /// <param name="skipLinks">true -  не восстанавливать ссылки на удаляемые объекты, false - восстанавливать ссылки на удаляемые объекты.</param>
        /// <param name="packetSize">Размер пакетного сообщения.</param>
        /// <param name="executeCallback">Выполнять обработчики приложений.</param>
        /// <returns>Восстановленные объекты.</returns>
        public static IEnumerable<DesktopObject> Restore(IEnumerable<DesktopObject> objects, bool restoreChildren, string comment, bool skipLinks = false, int packetSize = 500, bool executeCallback = true)
        {
            if (objects is null)
            {
                throw new ArgumentNullException(nameof(objects));
            }

            // An empty sequence, or one whose first element is null, returns an empty result
            // without contacting the server.
            if (objects.FirstOrDefault() is not DesktopObject firstObject)
            {
                return Array.Empty<DesktopObject>();
            }

            var optionsForGroups = TryPrepareRestoreChildrenForGroups(objects, firstObject, restoreChildren);
            var operation = DesktopOperationInfo.Create(DesktopOperationType.Restore, objects, packetSize, optionsForGroups);

            if (ServerConnection.Callback != null)
            {
                var execute = ServerConnection.Callback.OnDesktopOperation(operation, null);

                if (!execute)
                {
                    return Array.Empty<DesktopObject>();
                }
            }

            // This runs after the operation callback has already approved the restore, so a user
            // who declines the duplicates dialog (Cancel) aborts with nothing sent to the server.
            // The async variant runs this check before building the operation.
            var restoreDuplicatesMode = CheckDuplicatesIntoRecycleBin(objects, packetSize, executeCallback);

            if (restoreDuplicatesMode == RestoreDuplicatesMode.Cancel)
            {
                return Array.Empty<DesktopObject>();
            }

            var result = operation.GetObjects();

            if (result.Count == 0)
            {
                return result;
            }

            // A restore is allowed only for reference objects that are currently in the recycle
            // bin. Any other desktop object, or a reference object outside the bin, fails the
            // whole batch before any handler runs.
            var cantRestoreObjects = result.Where(obj =>
            {
                if (obj is not ReferenceObject ro)
                {
                    return true;
                }

                return !ro.IsInRecycleBin;
            });

            if (cantRestoreObjects.Any())
            {
                throw new CanNotRestoreException(cantRestoreObjects);
            }

            foreach (var o in result)
            {
                var success = o.RaiseRestoring(operation);

                if (!success)
                {
                    throw new InvalidOperationException();
                }
            }

            var data = CreateDataMap(operation.Connection.Server.RestoreRecycleBinWithComment(operation.CreatePacketOperation(), skipLinks, comment, restoreDuplicatesMode));

            foreach (var o in result)
            {
                if (o is ReferenceObject ro)
                {
                    // Cached children are dropped so they are reloaded after restore. The async
                    // variant does not do this.
                    ro.Children?.Clear();
                    // Objects the server did not return keep their local data; the result is
                    // ignored and the object is still returned and raised.
                    TryUpdateDataObject(ro, data, out _, out _);
                }

                o.RaiseRestore();
            }

            return result;
        }

        /// <summary>
        /// Восстановить объекты из корзины.
        /// </summary>
        /// <param name="objects">Объекты, какие должны быть восстановлены.</param>
        /// <param name="comment">Комментарий</param>
        /// <param name="skipLinks">true -  не восстанавливать ссылки на удаляемые объекты, false - восстанавливать ссылки на удаляемые объекты.</param>
        /// <param name="packetSize">Размер пакетного сообщения.</param>
        /// <param name="executeCallback">Выполнять обработчики приложений.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Объекты, полученные с сервера.</returns>
        public static async ValueTask<IEnumerable<DesktopObject>> RestoreAsync(IEnumerable<DesktopObject> objects, string comment, bool skipLinks = false, int packetSize = 500, bool executeCallback = true, CancellationToken token = default)
        {
            return await RestoreAsync(objects, false, comment, skipLinks, packetSize, executeCallback, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Восстановить объекты из корзины.
        /// </summary>
        /// <param name="objects">Объекты, какие должны быть восстановлены.</param>
        /// <param name="restoreChildren">Восстановить атрибуты. Можно использовать только для групп. Для других объектов, передавать значение false.</param>
        /// <param name="comment">Комментарий</param>
        /// <param name="skipLinks">true -  не восстанавливать ссылки на удаляемые объекты, false - восстанавливать ссылки на удаляемые объекты.</param>
        /// <param name="packetSize">Размер пакетного сообщения.</param>
        /// <param name="executeCallback">Выполнять обработчики приложений.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Восстановленные объекты.</returns>
        public static async ValueTask<IEnumerable<DesktopObject>> RestoreAsync(IEnumerable<DesktopObject> objects, bool restoreChildren, string comment, bool skipLinks = false, int packetSize = 500, bool executeCallback = true, CancellationToken token = default)
        {
            if (objects is null)
            {
                throw new ArgumentNullException(nameof(objects));
            }

            if (objects.FirstOrDefault() is not DesktopObject firstObject)
            {
                return Array.Empty<DesktopObject>();
            }

            // Unlike the sync Restore, the duplicate check runs before the operation callback, so
            // the user may see the duplicates prompt even when the operation callback later
            // declines.
            var restoreDuplicatesMode = await CheckDuplicatesIntoRecycleBinAsync(objects, packetSize, executeCallback, token).ConfigureAwait(false);

            if (restoreDuplicatesMode == RestoreDuplicatesMode.Cancel)
            {
                return Array.Empty<DesktopObject>();
            }

            var optionsForGroups = TryPrepareRestoreChildrenForGroups(objects, firstObject, restoreChildren);
            var operation = await DesktopOperationInfo.CreateAsync(DesktopOperationType.Restore, objects, packetSize, token, optionsForGroups).ConfigureAwait(false);

            if (ServerConnection.Callback != null && !await ServerConnection.Callback.OnDesktopOperationAsync(operation, null).ConfigureAwait(false))
            {
                return Array.Empty<DesktopObject>();
            }

            var result = operation.GetObjects();

            if (result.Count == 0)
            {
                return result;
            }

            var cantRestoreObjects = result.Where(obj =>
            {
                if (obj is not ReferenceObject ro)
                {
                    return true;
                }

                return !ro.IsInRecycleBin;
            });

            if (cantRestoreObjects.Any())
            {
                throw new CanNotRestoreException(cantRestoreObjects);
            }

            foreach (var o in result)
            {
                var success = o.RaiseRestoring(operation);

                if (!success)
                {
                    throw new InvalidOperationException();
                }
            }

            var data = CreateDataMap(await operation.Connection.Server.RestoreRecycleBinWithCommentAsync(operation.CreatePacketOperation(), skipLinks, comment, restoreDuplicatesMode, token).ConfigureAwait(false));

            foreach (var o in result)
            {
                if (o is ReferenceObject ro)
                {
                    TryUpdateDataObject(ro, data, out _, out _);
                }

                o.RaiseRestore();
            }

            return result;
        }

        /// <summary>
        /// Builds the per-group restore-children option map; null when restoreChildren is false, so
        /// no options reach the operation. All objects must share the first object's MainGroup,
        /// otherwise NotSupportedException is thrown, so the map never holds more than one entry.
        /// </summary>
        private static Dictionary<int, bool>? TryPrepareRestoreChildrenForGroups(IEnumerable<DesktopObject> objects, DesktopObject firstObject, bool restoreChildren)
        {
            if (!restoreChildren)
            {
                return null;
            }

            var optionsForGroups = new Dictionary<int, bool>(1);
            var groupId = firstObject.MainGroup.Id;

            foreach (var obj in objects)
            {
                if (obj.MainGroup.Id != groupId)
                {
                    throw new NotSupportedException(Messages.RestoreObjectsWithChildrenFromManyReferencesError);
                }
            }

            optionsForGroups[groupId] = restoreChildren;

            return optionsForGroups;
        }

        #endregion Restore  [Модификация DB]

        #region ReferenceObject Version  [Модификация DB]

        /// <summary>
        /// Получить объект с сервера определенной версии.
        /// </summary>
        /// <param name="referenceObject">Ссылка на объект справочника.</param>
        /// <param name="version">Версия объекта.</param>
        /// <returns>Объект определенной версии.</returns>
        public static ReferenceObject CheckOutVersion(ReferenceObject referenceObject, int version)
        {
            return CheckOutVersion(referenceObject, version, false);
        }

        /// <summary>
        /// Получить объект с сервера определенной версии.
        /// </summary>
        /// <param name="referenceObject">Ссылка на объект справочника.</param>
        /// <param name="version">Версия объекта.</param>
        /// <param name="canSetSignaturesNotActual">Признак, указывающий можно ли установить подписям статус Не актуальна.</param>
        /// <returns>Объект определенной версии.</returns>
        public static ReferenceObject CheckOutVersion(ReferenceObject referenceObject, int version, bool canSetSignaturesNotActual)
        {
            // version must lie in 1..current version. Asking for the current version returns the
            // object unchanged, with no license check, handler or server call.
            if (referenceObject is null)
            {
                throw new ArgumentNullException(nameof(referenceObject));
            }

            if (version < 1 || version > referenceObject.SystemFields.Version)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (version == referenceObject.SystemFields.Version)
            {
                return referenceObject;
            }

            // The license check and the CheckingOutVersion handler both run before the request; a
            // veto throws InvalidOperationException.
            referenceObject.Reference.CheckLicense(referenceObject.Class, true);

            if (!referenceObject.RaiseCheckingOutVersion(version))
            {
                throw new InvalidOperationException();
            }

            var operation = new PacketOperationInfo();
            operation.AddObject(referenceObject.Reference.Id, referenceObject.Id, false);
            var checkOutVersionParameters = CheckOutParameters.CreateCheckoutVersion(version, canSetSignaturesNotActual);

            var result = referenceObject.Reference.Connection.Server.CheckOut(operation, checkOutVersionParameters);
            // Only the entry matching this object's reference and id is applied. If it is missing,
            // the object is returned unchanged and CheckOutVersion is not raised.
            var data = result.FirstOrDefault(go => go.GroupId == referenceObject.Reference.Id)?.Objects.FirstOrDefault(obj => obj.Key.Id == referenceObject.Id);

            if (data != null)
            {
                var loadSettings = referenceObject.Reference.GetLoadObjectSettings();
                referenceObject._baseObject.UpdateFromReferenceDataObject(data, loadSettings, false, false);
                referenceObject.RaiseCheckOutVersion(version);
            }

            return referenceObject;
        }
        #endregion

        #region RecycleBin [Модификация DB]

        /// <summary>
        /// Очистить корзину для объекта.
        /// </summary>
        /// <param name="desktopObject">Объект рабочего стола.</param>
        /// <returns>Признак завершения операции.</returns>
        public static bool ClearRecycleBin(DesktopObject desktopObject)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return ClearRecycleBin(new[] { desktopObject }, 500);
        }

        /// <summary>
        /// Очистить корзину для объекта.
        /// </summary>
        /// <param name="desktopObjects">Объекты рабочего стола.</param>
        /// <param name="packetSize">Размер пакета</param>
        /// <returns>Признак завершения операции.</returns>
        public static bool ClearRecycleBin(IEnumerable<DesktopObject> desktopObjects, int packetSize = 500)
        {
            if (desktopObjects is null)
            {
                throw new ArgumentNullException(nameof(desktopObjects));
            }

            // ClearRecycleBin calls no approval callback. An empty operation returns false without
            // contacting the server.
            var operation = DesktopOperationInfo.Create(DesktopOperationType.DeleteFromRecycleBin, desktopObjects, packetSize);
            var result = operation.GetObjects();

            if (result.Count == 0)
            {
                return false;
            }

            foreach (var o in result)
            {
                var success = o.RaiseClearingRecycleBin(operation);

                if (!success)
                {
                    throw new InvalidOperationException();
                }
            }

            // The token is not passed to the server call in the async variant, only to the
            // follow-up steps.
            var serverResult = operation.Connection.Server.EmptyRecycleBin(operation.CreatePacketOperation(), new ModelCallContext(ConnectionTimeouts.Change));

            // Iterates the caller's original sequence, not the operation's objects, so it is
            // enumerated again here.
            var processedRecycleBinInfo = GetProcessedRecycleBin(desktopObjects, serverResult);

            Reference.UpdateLastRevisionNames(processedRecycleBinInfo.toUpdateLastRevisionNames);

            // Revision names for removed objects are refreshed before a skipped object triggers
            // the error, so partial success still updates the local state.
            if (processedRecycleBinInfo.errorDesktopObjects.Count != 0)
            {
                operation.Connection.Logging.AccessesLog.WriteLogEvent(AccessesLogEventType.ClearRecycleBinDenied, Guid.Empty, 0);
                throw new EmptyRecycleBinError(processedRecycleBinInfo.errorDesktopObjects);
            }

            return serverResult.Success;
        }

        /// <summary>
        /// Очистить корзину для объектов рабочего стола.
        /// </summary>
        /// <param name="desktopObject">Объект рабочего стола.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Признак завершения операции.</returns>
        public static ValueTask<bool> ClearRecycleBinAsync(DesktopObject desktopObject, CancellationToken token = default)
        {
            if (desktopObject is null)
            {
                throw new ArgumentNullException(nameof(desktopObject));
            }

            return ClearRecycleBinAsync(new[] { desktopObject }, token);
        }

        /// <summary>
        /// Очистить корзину для объектов рабочего стола.
        /// </summary>
        /// <param name="desktopObjects">Объекты рабочего стола.</param>
        /// <param name="token">Internal.</param>
        /// <returns>Признак завершения операции.</returns>
        public static async ValueTask<bool> ClearRecycleBinAsync(IEnumerable<DesktopObject> desktopObjects, CancellationToken token = default)
        {
            return await ClearRecycleBinAsync(desktopObjects, 500, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Очистить корзину для объектов рабочего стола.
        /// </summary>
        /// <param name="desktopObjects">Объекты рабочего стола.</param>
        /// <param name="packetSize">Размер пакета</param>
        /// <param name="token">Internal.</param>
        /// <returns>Признак завершения операции.</returns>
        public static async ValueTask<bool> ClearRecycleBinAsync(IEnumerable<DesktopObject> desktopObjects, int packetSize, CancellationToken token = default)
        {
            if (desktopObjects is null)
            {
                throw new ArgumentNullException(nameof(desktopObjects));
            }

            var operation = DesktopOperationInfo.Create(DesktopOperationType.DeleteFromRecycleBin, desktopObjects, packetSize);
            var result = operation.GetObjects();

            if (result.Count == 0)
            {
                return false;
            }

            foreach (var o in result)
            {
                var success = o.RaiseClearingRecycleBin(operation);

                if (!success)
                {
                    throw new InvalidOperationException();
                }
            }

            var serverResult = await operation.Connection.Server.EmptyRecycleBinAsync(operation.CreatePacketOperation(), new ModelCallContext(ConnectionTimeouts.Change)).ConfigureAwait(false);

            var processedRecycleBinInfo = GetProcessedRecycleBin(desktopObjects, serverResult);

            await Reference.UpdateLastRevisionNamesAsync(processedRecycleBinInfo.toUpdateLastRevisionNames, token).ConfigureAwait(false);
            if (processedRecycleBinInfo.errorDesktopObjects.Count != 0)
            {
                await operation.Connection.Logging.AccessesLog.WriteLogEventAsync(AccessesLogEventType.ClearRecycleBinDenied, Guid.Empty, 0, token).ConfigureAwait(false);
                throw new EmptyRecycleBinError(processedRecycleBinInfo.errorDesktopObjects);
            }

            return serverResult.Success;
        }

        /// <summary>
        /// Splits the input by the server result. Removed reference objects raise ClearRecycleBin
        /// and are queued for a revision-name refresh. Skipped ones are collected as errors.
        /// Objects that are neither removed nor skipped, and non-reference objects, are ignored.
        /// </summary>
        private static (List<DesktopObject> errorDesktopObjects, List<ReferenceObject> toUpdateLastRevisionNames) GetProcessedRecycleBin(IEnumerable<DesktopObject> desktopObjects, EmptyRecycleBinResult emptyRecycleBinResult)
        {
            var errorDesktopObjects = new List<DesktopObject>();
            var toUpdateLastRevisionNames = new List<ReferenceObject>();

            foreach (var o in desktopObjects)
            {
                if (o is ReferenceObject ro)
                {
                    if (emptyRecycleBinResult.IsObjectRemoved(ro.Reference.Id, ro.Id))
                    {
                        o.RaiseClearRecycleBin();
                        toUpdateLastRevisionNames.Add(ro);
                    }
                    else if (emptyRecycleBinResult.IsObjectSkipped(ro.Reference.Id, ro.Id))
                    {
                        errorDesktopObjects.Add(o);
                    }
                }
            }
            return (errorDesktopObjects, toUpdateLastRevisionNames);
        }
        #endregion

        /// <summary>
        /// Indexes a server response by group (reference) id and then by object id, so results can
        /// be matched to local objects in O(1). A duplicate group id, or a duplicate object id
        /// within a group, makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private static Dictionary<int, Dictionary<int, ReferenceDataObject>> CreateDataMap(List<GroupObjects<ReferenceDataObject>> data)
        {
            var dataMap = new Dictionary<int, Dictionary<int, ReferenceDataObject>>(data.Count);

            foreach (var groupObjects in data)
            {
                var map = new Dictionary<int, ReferenceDataObject>(groupObjects.Objects.Count);

                foreach (var obj in groupObjects.Objects)
                {
                    map.Add(obj.Key.Id, obj);
                }

                dataMap.Add(groupObjects.GroupId, map);
            }

            return dataMap;
        }

        /// <summary>
        /// Finds the server data for ro by (Reference.Id, Id) and merges it into the base object.
        /// Returns false and leaves dataObject null when the server sent nothing for that object.
        /// objectsMap is set whenever the group itself is present, even if the object is missing.
        /// </summary>
        private static bool TryUpdateDataObject(ReferenceObject ro, Dictionary<int, Dictionary<int, ReferenceDataObject>> dataMap, out ReferenceDataObject dataObject, out Dictionary<int, ReferenceDataObject> objectsMap, bool refreshParameters = false)
        {
            var refId = ro.Reference.Id;

            // The short-circuit means objectsMap may be null when the group is missing; dataObject
            // is then assigned explicitly below to satisfy the out contract.
            if (!dataMap.TryGetValue(refId, out objectsMap) || !objectsMap.TryGetValue(ro.Id, out dataObject))
            {
                dataObject = null;
                return false;
            }

            ro._baseObject.UpdateFromReferenceDataObject(dataObject, false, true, refreshParameters);
            return true;
        }

        /// <summary>
        /// Asks the server for recycle-bin duplicates only when callbacks are enabled and the
        /// registered callback approves the operation. With no callback, with executeCallback
        /// false, or with the callback declining, duplicates are overwritten without asking.
        /// </summary>
        private static RestoreDuplicatesMode CheckDuplicatesIntoRecycleBin(IEnumerable<DesktopObject> objects, int packetSize, bool executeCallback)
        {
            // objects must be non-empty here: First() throws on an empty sequence. Restore returns
            // early for an empty input before this is reached.
            var connection = objects.First().Reference.Connection;
            // This is a separate operation built only for the duplicate query; it is not the one
            // later sent to RestoreRecycleBinWithComment.
            var operation = DesktopOperationInfo.Create(DesktopOperationType.Restore, objects, packetSize);

            if (!executeCallback ||
                ServerConnection.Callback == null ||
                ServerConnection.Callback != null && !ServerConnection.Callback.OnDesktopOperation(operation, null))
            {
                return RestoreDuplicatesMode.AlwaysCreateNewCopy;
            }

            var packetParameters = operation.CreatePacketOperation();
            var duplicatedObjects = connection.Server.GetDuplicateObjectsForRecycleRestore(packetParameters);
            return CalculateRestoreDuplicateMode(duplicatedObjects);
        }

        /// <summary>
        /// Async counterpart of CheckDuplicatesIntoRecycleBin. The approval callback is still
        /// invoked synchronously here.
        /// </summary>
        private static async ValueTask<RestoreDuplicatesMode> CheckDuplicatesIntoRecycleBinAsync(IEnumerable<DesktopObject> objects, int packetSize, bool executeCallback, CancellationToken token = default)
        {
            var connection = objects.First().Reference.Connection;
            var operation = await DesktopOperationInfo.CreateAsync(DesktopOperationType.Restore, objects, packetSize, token).ConfigureAwait(false);

            if (!executeCallback ||
                ServerConnection.Callback == null ||
                ServerConnection.Callback != null && !ServerConnection.Callback.OnDesktopOperation(operation, null))
            {
                return RestoreDuplicatesMode.AlwaysCreateNewCopy;
            }

            var packetParameters = operation.CreatePacketOperation();
            var duplicatedObjects = await connection.Server.GetDuplicateObjectsForRecycleRestoreAsync(packetParameters, token).ConfigureAwait(false);
            return CalculateRestoreDuplicateMode(duplicatedObjects);
        }

        /// <summary>
        /// Turns the server's duplicate list into a restore mode. Prompt when the list is empty. If
        /// any duplicate can be restored under a new name, the user chooses: Yes renames, No
        /// overwrites, Cancel aborts. Otherwise the user is only told about the duplicates and they
        /// are overwritten.
        /// </summary>
        private static RestoreDuplicatesMode CalculateRestoreDuplicateMode(List<DuplicateInfo> duplicatedObjects)
        {
            var returnMode = RestoreDuplicatesMode.Prompt;

            // This is true whenever the list has at least one entry, even if that entry's object
            // collection is empty, because Select yields one element per list item.
            if (duplicatedObjects.Select(o => o.GroupObjects.Objects).Any())
            {
                if (duplicatedObjects.Any(o => o.CanRestoreWithRename))
                {
                    // Callback is dereferenced without a null check. Callers reach this only after
                    // checking that Callback is non-null.
                    var dialogResult = ServerConnection.Callback.ShowMessage(Messages.RestoreFromRecycleDuplicatesWithRename, MessageDialogType.QuestionWithCancel);

                    if (dialogResult == CallbackDialogResult.Yes)
                    {
                        returnMode = RestoreDuplicatesMode.Rename;
                    }

                    else if (dialogResult == CallbackDialogResult.No)
                    {
                        returnMode = RestoreDuplicatesMode.AlwaysCreateNewCopy;
                    }

                    else if (dialogResult == CallbackDialogResult.Cancel)
                    {
                        returnMode = RestoreDuplicatesMode.Cancel;
                    }
                }
                else
                {
                    ServerConnection.Callback.ShowMessage(Messages.RestoreFromRecycleDuplicates, MessageDialogType.Information);
                    returnMode = RestoreDuplicatesMode.AlwaysCreateNewCopy;
                }
            }

            return returnMode;
        }
    }
}
