/*
 * Reports a failed macro run as a model exception whose message comes from a localized format
 * filled with the macro name and, for event handling, the event name and any reference group.
 * ErrorDetails exposes the underlying cause's message, and the triggering event's guid is
 * serialized as a string.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;

using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Macros
{
	[Serializable]
	public class MacroInvocationException : ModelException
	{
		/// <summary>
		/// Unwraps one reflection layer: an inner TargetInvocationException wrapping an
		/// InvalidOperationException("x") yields "x"; with no inner exception the base details are
		/// used.
		/// </summary>
		public override string ErrorDetails
		{
			get
			{
				if (InnerException == null)
					return base.ErrorDetails;

				Exception innerException = InnerException;

				if (innerException is TargetInvocationException && innerException.InnerException != null)
					innerException = innerException.InnerException;

				return innerException.Message;
			}
		}

		public Guid ParameterGroupEventGuid { get; }

		public MacroInvocationException() { }

		public MacroInvocationException(string macroName)
			: this(macroName, null)
		{
		}

		public MacroInvocationException(string macroName, Exception innerException)
			: base(String.Format(Strings.Messages.MacrosExecuteError, macroName), innerException)
		{
		}

		public MacroInvocationException(string macroName, ParameterGroupEvent groupEvent, Exception innerException)
			: base(GetMacrosEventHandlingErrorText(macroName, groupEvent), innerException)
		{
			// An empty guid marks that no event was supplied.
			ParameterGroupEventGuid = groupEvent?.Guid ?? Guid.Empty;
		}

		public MacroInvocationException(string macroName, ParameterGroupEvent groupEvent, ParameterGroup parameterGroup, Exception innerException)
			: base(GetMacrosEventHandlingErrorText(macroName, groupEvent, parameterGroup), innerException)
		{
			ParameterGroupEventGuid = groupEvent?.Guid ?? Guid.Empty;
		}

		protected MacroInvocationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Reads back the string written by GetObjectData under the same key.
			ParameterGroupEventGuid = new Guid(info.GetString(nameof(ParameterGroupEventGuid)));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue(nameof(ParameterGroupEventGuid), ParameterGroupEventGuid.ToString());
		}

		private static string GetMacrosEventHandlingErrorText(string macroName, ParameterGroupEvent groupEvent, ParameterGroup parameterGroup = null)
		{
			// Only a group with a ReferenceGroup selects the reference message; a null group, as
			// from the three-argument constructor, gives the plain event message.
			ParameterGroup reference = parameterGroup?.ReferenceGroup;

			if (reference == null)
				return String.Format(Strings.Messages.MacrosEventHandlingError, macroName, groupEvent.Name);
			else
				return String.Format(Strings.Messages.MacrosReferenceEventHandlingError, macroName, groupEvent.Name, reference);
		}
	}
}
