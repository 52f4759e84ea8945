using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    /// <summary>
    /// Коллекция открытых сессий взаимодействия с FilePreview
    /// </summary>
    internal class SessionCollection : ICollection<Session>
    {
        private readonly HashSet<Session> sessions = new HashSet<Session>();

        /// <summary>
        /// Конструктор
        /// </summary>
        public SessionCollection() : this(false)
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="isReadOnly">Необходимо ли наложить ограничение на другие операции над коллекцией</param>
        private SessionCollection(bool isReadOnly)
        {
            IsReadOnly = isReadOnly;
        }

        void ICollection<Session>.Add(Session item)
        {
            Add(item);
        }

        /// <summary>
        /// Очищает коллекцию сессий
        /// </summary>
        public void Clear()
        {
            if (!IsReadOnly)
            {
                sessions.ToList().ForEach(item => { item.OwnerCollection = null; });
                sessions.Clear();
            }
            else
            {
                throw new InvalidOperationException("Collection's readonly");
            }
        }

        /// <summary>
        /// Содержит ли сессию с указанным параметром
        /// </summary>
        /// <param name="item">Параметр сравнения</param>
        public bool Contains(Session item)
        {
            return sessions.Contains(item);
        }

        /// <summary>
        /// Кол-во сессий в коллекции
        /// </summary>
        public int Count
        {
            get { return sessions.Count; }
        }

        /// <summary>
        /// Удаляет указанную сессию из коллекции
        /// </summary>
        /// <param name="item">Объект для удаления из коллекции</param>
        /// <returns>true если объект был успешно удален, false в противном случае</returns>
        public bool Remove(Session item)
        {
            if (!IsReadOnly)
            {
                if (sessions.Remove(item))
                {
                    item.OwnerCollection = null;
                    return true;
                }

                return false;
            }
            throw new InvalidOperationException("Collection's readonly");
        }

        /// <summary>
        /// Возвращает перечислитель, который осуществляет итерацию по коллекции
        /// </summary>
        public System.Collections.Generic.IEnumerator<Session> GetEnumerator()
        {
            return sessions.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Копирует все элементы коллекции в совместимый одномерный массив
        /// </summary>
        /// <param name="array">Одномерный массив, не меньше чем размер коллекции</param>
        /// <param name="arrayIndex">Начальный индекс в массиве для копирования</param>
        public void CopyTo(Session[] array, int arrayIndex)
        {
            if (arrayIndex < 0)
            {
                throw new ArgumentOutOfRangeException("arrayIndex");
            }

            if (!IsReadOnly)
            {
                sessions.CopyTo(array, arrayIndex);
            }
            else
            {
                throw new InvalidOperationException("Collection's readonly");
            }
        }

        /// <summary>
        /// Возвращает признак readonly для коллекции
        /// </summary>
        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// Добавляет объект с указанным параметром
        /// </summary>
        /// <param name="session">Объект для добавления в коллекцию</param>
        /// <returns>True, если объект добавлен, в противном случае false</returns>
        public bool Add(Session session)
        {
            if (!IsReadOnly)
            {
                var result = sessions.Add(session);
                if (result)
                {
                    session.OwnerCollection = this;

                    var control = session.Control as System.ComponentModel.Component;
                    if (control != null)
                    {
                        control.Disposed += OnFilePreviewControlDisposed;
                    }
                }

                return result;
            }
            else
            {
                throw new InvalidOperationException("Collection's readonly");
            }
        }

        /// <summary>
        /// Возвращает набор сессий с указанным параметром
        /// </summary>
        /// <param name="id">Параметр фильтрации</param>
        public IEnumerable<Session> GetSessionsById(Guid id)
        {
            return sessions.Where((session) => session.SessionId == id);
        }

        /// <summary>
        /// Возвращает сессию по контролу данных FilePreview
        /// </summary>
        /// <param name="control">Параметр фильтрации</param>
        public Session GetSessionByControl(object control)
        {
            return sessions.Where((session) => session.Control == control).SingleOrDefault();
        }

        /// <summary>
        /// Обработчик события удаления контрола с данными FilePreview
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFilePreviewControlDisposed(object sender, EventArgs e)
        {
            if (sender != null)
            {
                foreach (var item in sessions.ToArray())
                {
                    if (item.Control == sender)
                    {
                        //убираем все сессии, если удален контрол данных FilePreview
                        sessions.Remove(item);
                    }
                }
            }
        }
    }
}
