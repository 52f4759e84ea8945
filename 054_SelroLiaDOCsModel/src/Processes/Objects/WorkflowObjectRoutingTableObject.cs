using System.ComponentModel;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	/// <summary>
	/// Объект, описывающий таблицу маршрутизации для каждого состояния процедуры и объекта жизненного цикла, на который планируется регистрация процедуры.
	/// </summary>
	public class WorkflowObjectRoutingTableObject : ReferenceObjectRoutingTableObject
	{
		/// <summary>
		/// Создаётся объект для объекта. Вложения не разрешены. Элемент включён.
		/// </summary>
		/// <param name="stateObjectRoutingTableObject">Таблица маршрутизации для состояния процедуры</param>
		/// <param name="value">Объект</param>
		public WorkflowObjectRoutingTableObject(TransitionRoutingTableObject stateObjectRoutingTableObject, ReferenceObject value) : this(stateObjectRoutingTableObject, value, true)
		{
		}

		/// <summary>
		/// Создаётся объект для объекта. Вложения не разрешены.
		/// </summary>
		/// <param name="stateObjectRoutingTableObject">Таблица маршрутизации для состояния процедуры</param>
		/// <param name="value">Объект</param>
		/// <param name="isEngaged">Является ли элемент включённым</param>
		public WorkflowObjectRoutingTableObject(TransitionRoutingTableObject stateObjectRoutingTableObject, ReferenceObject value, bool isEngaged) : base(value)
		{
			// An object entry always sits under a transition entry and cannot hold a sub-table.
			this.AllowRoot = true;
			this.Root = stateObjectRoutingTableObject;

			this.AllowSubTree = false;
			this.SubTable = null;

			// IsEngaged defaults to true in XML, so only a disengaged entry writes the attribute.
			this.IsEngaged = isEngaged;
		}

		/// <summary>
		/// Родительская таблица маршрутизации
		/// </summary>
		public new TransitionRoutingTableObject Root
		{
			get
			{
				return base.Root as TransitionRoutingTableObject;
			}
			set
			{
				base.Root = value;
			}
		}

		/// <summary>
		/// Является ли элемент включённым
		/// </summary>
		[XmlAttribute, DefaultValue(true)]
		public bool IsEngaged { get; set; }

		/// <summary>
		/// Получает данные об объекте для сохранения в процедуре или запуске процедуры
		/// </summary>
		public virtual ObjectInfo GetObjectInfo()
		{
			// Passes the engaged flag on so that a disengaged object is still recorded but marked
			// as such.
			return ObjectInfo.Create(this.Value, this.IsEngaged, true);
		}
	}
}
