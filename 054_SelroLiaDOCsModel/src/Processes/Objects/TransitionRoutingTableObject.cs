using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Objects
{
    /// <summary>
    /// Объект, описывающий таблицу маршрутизаци для перехода
    /// </summary>
    public class TransitionRoutingTableObject : ReferenceObjectRoutingTableObject
    {
        /// <summary>
        /// Создаёт объект для состояния
        /// </summary>
        /// <param name="stateObject">Состояние, являющееся корневым объектом</param>
        public TransitionRoutingTableObject(StateObject stateObject) : base(stateObject)
        {
            // A transition entry is a root itself: it has no parent and holds its objects in a
            // sub-table.
            this.AllowRoot = false;
            this.Root = null;

            this.AllowSubTree = true;
            this.SubTable = new RoutingTable();
        }

        /// <summary>
        /// Значение объекта
        /// </summary>
        public new StateObject Value
        {
            get
            {
                return base.Value as StateObject;
            }
        }
    }
}
