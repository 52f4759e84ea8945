/*
 * Binds a process variable to one of the event's connected properties instead of to hand-written
 * code. It reuses the expression handler's validation and calculation by supplying the property's
 * SelectCode as the expression code. Reading XML only stores the parsed data in _data.
 * OnDeserialize later resolves that data by name against the event's properties. Edit caching,
 * copying and serialization all work on the property object rather than on a code string.
 */
using System;
using System.Linq;
using System.Xml;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Macros.Processes.Properties;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Serialization;
using SelroLia.DOCs.Model.Processes.Macros.Expressions;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	public class ProcessEventConnectedPropertyVariableHandler : ProcessEventExpressionVariableHandler
	{
		/// <summary>
		/// Resolved property. For a grouped property this is the sub-property chosen for a stored
		/// variable, not the group itself.
		/// </summary>
		private ConnectedPropertyInfo _connectedProperty;
		/// <summary>
		/// Snapshot taken by CacheChangeableData. The copy constructor shares this reference rather
		/// than calling Copy on it.
		/// </summary>
		private ConnectedPropertyInfo _cachedConnectedProperty;

		/// <summary>
		/// Parsed XML data waiting for OnDeserialize. It is null once applied, or when the handler
		/// was built in code.
		/// </summary>
		private VariableConnectedPropertyHandlerData _data;

		/// <summary>
		/// Passes null as the base expression code because GetExpressionCode is overridden to read
		/// SelectCode from the property instead.
		/// </summary>
		public ProcessEventConnectedPropertyVariableHandler(ServerConnection connection, ProcessEvent @event, ProcessVariable variable, ConnectedPropertyInfo connectedProperty)
			: base(connection, @event, variable, null)
		{
			_connectedProperty = connectedProperty ?? throw new ArgumentNullException(nameof(connectedProperty));
		}

		internal ProcessEventConnectedPropertyVariableHandler(ServerConnection connection, ProcessEvent @event) : base(connection, @event)
		{
		}

		/// <summary>
		/// Used by Copy. The current property goes through its Copy method, and pending _data is
		/// carried over so the copy can still deserialize it.
		/// </summary>
		private ProcessEventConnectedPropertyVariableHandler(ProcessEventConnectedPropertyVariableHandler source) : base(source)
		{
			if (source._connectedProperty != null)
			{
				_connectedProperty = source._connectedProperty.Copy();
			}

			if (source._cachedConnectedProperty != null)
			{
				_cachedConnectedProperty = source._cachedConnectedProperty;
			}

			_data = source._data;
		}

		public ConnectedPropertyInfo ConnectedProperty
		{
			get
			{
				if (NeedDeserialization)
				{
					Deserialize();
				}

				return _connectedProperty;
			}
			set
			{
				if (NeedDeserialization)
				{
					Deserialize();
				}

				// Assigning the same instance returns early, so IsChanged is not raised. Outside
				// an edit session, any other assignment marks the handler changed.
				if (_connectedProperty == value)
				{
					return;
				}

				_connectedProperty = value;

				if (!IsEditing)
				{
					IsChanged = true;
				}
			}
		}

		internal override PropertyValueMode ExpressionVariablesMode
		{
			get
			{
				// Only a linked property whose group is named "ParentVariables" switches
				// expression variables to parent mode. For example, a linked property under a
				// group named "Fields" still yields Default. This reads the field directly, so no
				// deserialization is triggered here.
				if (_connectedProperty is LinkedPropertyInfo info && info.GroupProperty.Name == "ParentVariables")
				{
					return PropertyValueMode.ParentVariables;
				}

				return PropertyValueMode.Default;
			}
		}

		protected override void CacheChangeableData()
		{
			_cachedConnectedProperty = ConnectedProperty;
		}

		/// <summary>
		/// Assigns through the property setter, so IsChanged follows the setter's rules.
		/// </summary>
		protected override void RestoreChangeableData()
		{
			ConnectedProperty = _cachedConnectedProperty.Copy();
		}

		protected override bool VerifyChanges()
		{
			// Reports a change when the current property differs from the snapshot by
			// ConnectedPropertyInfo's != operator.
			return _cachedConnectedProperty != ConnectedProperty;
		}

		internal override ProcessEventHandler Copy()
		{
			return new ProcessEventConnectedPropertyVariableHandler(this);
		}

		public override string ToString()
		{
			return $@"{GetVariableLeftSideString()} = {ConnectedProperty}";
		}

		protected override string GetExpressionCode()
		{
			return ConnectedProperty?.SelectCode;
		}

		/// <summary>
		/// Left empty because the code is derived from ConnectedProperty, so assigning
		/// ExpressionCode has no effect on this handler.
		/// </summary>
		protected override void SetExpressionCode(string expressionCode)
		{
		}

		private VariableConnectedPropertyHandlerData CreateData()
		{
			VariableConnectedPropertyHandlerData data = new VariableConnectedPropertyHandlerData(Variable)
			{
				IsChild = IsChild,
			};

			// A linked property is stored as its group's name plus its own SerializeData, which
			// OnDeserialize uses to rebuild the sub-property. Other properties are stored by name
			// alone.
			if (ConnectedProperty is LinkedPropertyInfo connectedProperty)
			{
				data.ConnectedProperty = connectedProperty.GroupProperty.Name;
				data.AdditionallData = connectedProperty.SerializeData;
			}
			else
			{
				data.ConnectedProperty = ConnectedProperty.Name;
			}

			return data;
		}

		protected override void WriteXmlCore(XmlWriter writer)
		{
			CreateData().WriteXml(writer);
		}

		protected override string Serialize()
		{
			return XmlSerializerManager.Serialize(CreateData(), Connection, true, true);
		}

		protected override bool ReadXmlCore(XmlReader reader)
		{
			// New-schema XML is read in place, while older content is a serialized string in the
			// element text. Either way, only _data is filled here.
			if (DataAdapterXmlHelper.IsNewSchema(reader))
			{
				_data = new VariableConnectedPropertyHandlerData();
				_data.ReadXml(reader);
			}
			else
			{
				string data = reader.ReadString();
				_data = XmlSerializerManager.Deserialize<VariableConnectedPropertyHandlerData>(data, Connection, true);
			}

			return true;
		}

		protected override void OnDeserialize()
		{
			VariableConnectedPropertyHandlerData data = _data;
			if (data == null)
			{
				return;
			}

			_variable = CreateVariable(data);

			IsChild = data.IsChild;

			// Looks up the stored name among the event's properties. If it is missing, Convert is
			// applied to the data and the lookup is repeated once. A second miss throws with the
			// stored name in the message.
			ConnectedPropertyInfo connectedProperty = ProcessEventExtension.GetEventProperties(Event).FirstOrDefault(p => p.Name == data.ConnectedProperty);
			if (connectedProperty == null)
			{
				VariableConnectedPropertyHandlerData.Convert(data);

				connectedProperty = ProcessEventExtension.GetEventProperties(Event).FirstOrDefault(p => p.Name == data.ConnectedProperty);

				if (connectedProperty == null)
				{
					throw new InvalidOperationException($@"Data.ConnectedProperty: {data.ConnectedProperty}");
				}
			}

			// A grouped property needs a concrete sub-property. AdditionallData holds a serialized
			// variable, which is rebuilt and passed to GetSubProperty.
			if (connectedProperty is ConnectedGroupedPropertyInfo groupedPropertyInfo)
			{
				Serialization.VariableData variable = XmlSerializerManager.Deserialize<Serialization.VariableData>(data.AdditionallData, Connection, true);
				ProcessVariable subVariable = CreateVariable(variable);
				_connectedProperty = groupedPropertyInfo.GetSubProperty(Connection, subVariable);
			}
			else
			{
				_connectedProperty = connectedProperty;
			}

			// Clearing _data makes later calls return at the null check above.
			_data = null;
		}
	}
}
