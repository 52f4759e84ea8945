/*
 * Names a role of the workflow's set and, at run time, resolves it to that role's executor,
 * converted to the descriptor's type. Conversion tries the descriptor's TryConvertFrom first, then
 * falls back on conversions chosen from the executor's runtime type, and returns the executor
 * unchanged if none applies. IsValid checks that the process is a workflow with a set holding the
 * role, and Copy and the XML methods carry RoleName alone.
 */
using System;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Processes.CommandPanel;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.Processes;
using EventContext = SelroLia.DOCs.Model.Processes.Events.Contexts.EventContext;

namespace SelroLia.DOCs.Model.Processes.Parameters
{
    /// <summary>
    /// Информация о роли из комплекта.
    /// </summary>
    [Serializable]
    public sealed class ParameterSetValue : ParameterValue
    {
        private const string _roleNameString = "RoleName";

        public ParameterSetValue()
        {
        }

        public ParameterSetValue(ParameterSetValue source)
        {
            if (source is null)
                throw new ArgumentNullException(nameof(source));

            RoleName = source.RoleName;
        }

        /// <summary>
        /// Имя роли.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string RoleName
        {
            get;
            set;
        }

        /// <summary>
        /// Casts the process to WorkflowReferenceObject with no check, so a non-workflow process
        /// throws here; IsValid makes the same test without throwing.
        /// </summary>
        internal override object GetValue(EventContext context, ProcessParameterDescriptor descriptor)
        {
            var value = ((WorkflowReferenceObject)context.Data.Process).Set.GetExecutor(RoleName);

            if (descriptor.TryConvertFrom(context, value, out var convertedValue))
                return convertedValue;

            if (value is not null)
            {
                var context2 = new ProcessTypeDescriptorContext(context.Connection);

                // The executor's runtime type, not the descriptor's, decides which fallback
                // conversion is possible.
                var newType = value.GetType();

                if (descriptor.Info.Type.IsArray)
                {
                    // Element conversion is tried before array conversion, so an executor
                    // convertible to the element type becomes a one-element array.
                    if (BaseVariablesHelper.CanConvertFrom(context2, descriptor.Info.Type.GetElementType(), newType))
                    {
                        return new object[] { BaseVariablesHelper.ConvertFrom(context2, descriptor.Info.Type.GetElementType(), value) };
                    }
                    if (BaseVariablesHelper.CanConvertArrayFrom(context2, descriptor.Info.Type.GetElementType(), newType))
                    {
                        return BaseVariablesHelper.ConvertArrayFrom(context2, descriptor.Info.Type.GetElementType(), value);
                    }
                }
                else
                {
                    if (BaseVariablesHelper.CanConvertFrom(context2, descriptor.Info.Type, newType))
                    {
                        return BaseVariablesHelper.ConvertFrom(context2, descriptor.Info.Type, value);
                    }
                }
            }

            return value;
        }

        internal override bool IsValid(EventContext context)
        {
            // A process that is not a workflow, or a workflow without a set, makes the value
            // invalid.
            if (context.Data.Process is not WorkflowReferenceObject w || w.Set is null)
                return false;

            return w.Set.HaveRole(RoleName);
        }

        internal override ParameterValue Copy()
        {
            return new ParameterSetValue(this);
        }

        public override string GetPresentationString()
        {
            // Shows the role name in quotes followed by the role-of-kit text in brackets.
            return $"\"{RoleName}\" [{Texts.RoleOfKitText}]";
        }

        internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteStringAttribute(_roleNameString, RoleName);
        }

        internal override void ReadXml(XmlReader reader)
        {
            RoleName = reader.GetAttribute(_roleNameString);
        }
    }
}
