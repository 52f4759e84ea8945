using System;

using SelroLia.DOCs.Model;


namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    /// <summary>
    /// Класс базового аксессора доступа к общим объектам. Предназначен для трансляции определения доступа к параметрами интегрированного в 3D-Сборку чертежа.
    /// </summary>
    public abstract class AccessorBase : MarshalByRefObject
    {
        /// <summary>
        /// Текущий сервер-редакцию документов DOCs. 
        /// </summary>
        readonly ServerConnection _connection;

        /// <summary>
        /// Создает новый экземпляр класса <see cref="AccessorBase"/>.
        /// </summary>
        /// <param name="connection">Текущий сервер-редакцию документов DOCs.</param>
        protected AccessorBase(ServerConnection connection)
        {
            // Keeps the connection that derived accessors use to open sketches and find documents.
            _connection = connection;
        }

        /// <summary>
        /// Текущий сервер-редакцию документов DOCs.
        /// </summary>
        public ServerConnection Connection => _connection;
    }
}
