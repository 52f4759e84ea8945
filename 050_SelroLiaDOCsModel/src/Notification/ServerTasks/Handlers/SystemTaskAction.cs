/*
 * Runs a system action named by an assembly-qualified type name, which is the form kept in XML.
 * The type is resolved lazily and cached, and each Execute creates a fresh instance of it and runs
 * it against the macro context.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using Strings = SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.Notification.ServerTasks.Handlers
{
	public class SystemTaskAction : TaskAction
	{
		private string _typeName;
		private Type _type;

		public SystemTaskAction()
		{
		}

		[XmlAttribute]
		public string TypeName
		{
			get
			{
				return _typeName;
			}
			set
			{
				if (_typeName == value)
					return;

                // Changing the name drops the cached type so that it is resolved again.
                _typeName = value;
				_type = null;
			}
		}

		[XmlIgnore]
		public Type ActionExecuterType
		{
			get
			{
				// Resolved once from the name and cached; the true argument makes Type.GetType
				// throw, rather than return null, when the type cannot be loaded.
				if ((_type == null) && !String.IsNullOrEmpty(_typeName))
					_type = Type.GetType(_typeName, true);
				return _type;
			}
			set
			{
				if (_type == value)
					return;

				// Only types implementing ISystemTaskActionExecuter are accepted; null clears both
				// the type and the name.
				if (value != null && !typeof(ISystemTaskActionExecuter).IsAssignableFrom(value))
					throw new ArgumentException(String.Format(Strings.Messages.InterfaceIsNotAssignableFromTypeError, value.Name, typeof(ISystemTaskActionExecuter).Name), nameof(value));

				_type = value;
				_typeName = _type == null ? null : _type.AssemblyQualifiedName;
			}
		}

		public override string Name
		{
			get
			{
				if (ActionExecuterType == null)
					return Strings.Messages.SystemActionIsNullError;

				// Shows the first DescriptionAttribute, inherited ones included, and falls back to
				// the type's short name.
				object[] attributes = ActionExecuterType.GetCustomAttributes(typeof(DescriptionAttribute), true);

				if (attributes != null && attributes.Length > 0)
					return ((DescriptionAttribute)attributes[0]).Description;

				return ActionExecuterType.Name;
			}
		}

		public override TaskActionResult Execute(MacroContext context)
		{
			if (ActionExecuterType == null)
				return new TaskActionResult(Strings.Messages.SystemActionIsNullError, false);

			// A new executer is created on each run, which needs a public parameterless
			// constructor; its result is always reported as successful.
			return new TaskActionResult(((ISystemTaskActionExecuter)Activator.CreateInstance(ActionExecuterType)).Execute(context), true);
		}
	}
}
