using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Класс аргументов события, совершающегося во время копирования объектов.
	/// </summary>
	public class CopyReferenceObjectsEventArgs : EventArgs
	{
		/// <summary>
		/// Создает новый объект класса <see cref="CopyReferenceObjectsEventArgs"/>.
		/// </summary>
		/// <param name="prototype">Прототип.</param>
		public CopyReferenceObjectsEventArgs(ReferenceObject prototype)
		{
			Prototype = prototype;
		}

		/// <summary>
		/// Прототип.
		/// </summary>
		public ReferenceObject Prototype { get; }

		/// <summary>
		/// Признак отмены копирования объекта ссылочного типа. 
		/// Значение True показывает, что копирование должно быть отменено. 
		/// Значение False показывает, что копирование может быть продолжено.
		/// </summary>
		public bool Abort { get; set; }

		/// <summary>
		/// Call after raising the event so that a handler's Abort stops the whole copy.
		/// </summary>
		internal void CheckAbort()
		{
			if (Abort)
			{
				throw new CopyReferenceObjectsContext.CancelCopyException();
			}
		}
	}

	/// <summary>
	/// Класс аргументов события, вызываемого при копировании объектов, подключённых как прототипы.
	/// </summary>
	public class LinkedPrototypeParentEventArgs : CopyReferenceObjectsEventArgs
	{
		/// <summary>
		/// Создает новый объект класса <see cref="LinkedPrototypeParentEventArgs"/>.
		/// </summary>
		/// <param name="prototype">Прототип.</param>
		/// <param name="destReference">Ссылка, в которой будет создана копия объекта-прототипа.</param>
		public LinkedPrototypeParentEventArgs(ReferenceObject prototype, Reference destReference) : base(prototype)
		{
			DestinationReference = destReference;
		}

		/// <summary>
		/// Ссылка, в которой будет создана копия объекта-прототипа.
		/// </summary>
		public Reference DestinationReference { get; }

		/// <summary>
		/// Родительский объект для копии объекта-прототипа.
		/// </summary>
		public ReferenceObject Parent { get; set; }

		/// <summary>
		/// When not null, this value is written into the default visible parameter of the
		/// prototype's copy.
		/// </summary>
		public object DefaultPrototypeParameterValue { get; set; }
	}

	/// <summary>
	/// Класс аргументов события, вызываемого во время копирования объекта.
	/// </summary>
	public class CopyObjectEventArgs : CopyReferenceObjectsEventArgs
	{
		/// <summary>
		/// Задает порядок действий с копируемыми объектами.
		/// </summary>
		public enum CopyAction
		{
			/// <summary>
			/// Копирование объекта.
			/// </summary>
			Copy,
			/// <summary>
			/// Использование существующего объекта.
			/// </summary>
			UseExisting,
			/// <summary>
			/// Пропустить объект.
			/// </summary>
			Skip,
		};

		private Dictionary<Guid, object> _parameterValues;
		private ClassObject _classObject;

		private ReferenceObject _existingObject;
		private Reference _destReference;

		/// <summary>
		/// Создает новый класс аргументов события, вызываемого при копировании объекта.
		/// </summary>
		/// <param name="prototype">Прототип.</param>
		/// <param name="prototypeHierarchyLink">Иерархическая связь на объект.</param>
		/// <param name="destReference">Ссылка, в которой будет создана копия объекта.</param>
		public CopyObjectEventArgs(ReferenceObject prototype, ComplexHierarchyLink prototypeHierarchyLink, ClassObject classObject, bool linked, Reference destReference) : base(prototype)
		{
			PrototypeHierarchyLink = prototypeHierarchyLink;
			// When no class is given, the prototype's own class is used.
			_classObject = classObject ?? prototype.Class;
			Linked = linked;

			// Until a handler sets it, the existing object is the prototype itself.
			_existingObject = prototype;

			_destReference = destReference;
		}

		/// <summary>
		/// Действие над копируемым объектом.
		/// </summary>
		public CopyAction Action { get; set; }

		/// <summary>
		/// Class for the copy; it may be changed only to another class with the same owner as the
		/// current one.
		/// </summary>
		public ClassObject ClassObject
		{
			get { return _classObject; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				// A class with a different owner is rejected, so a handler cannot move the copy
				// into another reference's classes.
				if (value.Classes.Owner != _classObject.Classes.Owner)
				{
					throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.ClassIsNotClassOfReferenceError, value, _classObject.Classes.Owner), "value");
				}

				_classObject = value;
			}
		}

		/// <summary>
		/// Parameter values keyed by Guid; the dictionary is created on first access and never
		/// returns null.
		/// </summary>
		public Dictionary<Guid, object> ParameterValues
		{
			get
			{
				return _parameterValues ?? (_parameterValues = new Dictionary<Guid, object>());
			}
		}

		public ComplexHierarchyLink PrototypeHierarchyLink { get; }

		/// <summary>
		/// True when the object is being copied as a linked prototype.
		/// </summary>
		public bool Linked { get; }

		/// <summary>
		/// Object to use instead of a copy; it must belong to the prototype's reference and match
		/// the target reference's prototype mode.
		/// </summary>
		public ReferenceObject ExistingObject
		{
			get { return _existingObject; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				if (value.Reference.Id != Prototype.Reference.Id)
				{
					throw new ArgumentException("value");
				}

				if (value.IsPrototype != _destReference.PrototypeMode)
				{
					throw new ArgumentException("value");
				}

				_existingObject = value;
			}
		}
	}
}
