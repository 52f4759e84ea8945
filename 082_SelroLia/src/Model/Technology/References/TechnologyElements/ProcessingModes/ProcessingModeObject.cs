/*
 * Represents one processing mode record that holds a name and a text value and is linked to a unit
 * of measure. The record exposes these through IProcessingModeParametersProvider. Each time a link
 * property is read, the record's one-to-one links are scanned for a matching link group GUID.
 * Through the interface the unit is passed as a name: reading gives the linked unit's name or an
 * empty string, and writing looks the name up in the connection's units reference and links the
 * unit it finds.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;


using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Resources;
using SelroLia.Model.Technology.Common.Services;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Model.Technology.References.TechnologyElements.ProcessingModes
{
    public class ProcessingModeObject : SpecialReferenceObject<ProcessingModeReference>, IProcessingModeParametersProvider
    {
        private static class FieldKeys
        {
            public static readonly Guid Name = new Guid("e09501b0-6aad-4fbc-b98f-d1afd55780ce");
            public static readonly Guid Value = new Guid("51caed19-6012-425e-927f-35459ac110f2");
        }

        private static class RelationKeys
        {
            public static readonly Guid ProcessingModeUnitLink = new Guid("db8cd8fa-818e-4a7e-bc56-b1af6ea1c61b");
            public static readonly Guid ProcessingModeLink = new Guid("015d63bc-0aae-41a1-9927-3cf51e6c6fcd");
        }

        internal ProcessingModeObject(ProcessingModeReference reference) : base(reference)
        {
        }

        public new StringParameter Name
        {
            get
            {
                return (StringParameter)base[FieldKeys.Name];
            }
        }

        public StringParameter Value
        {
            get
            {
                return (StringParameter)base[FieldKeys.Value];
            }
        }

        /// <summary>
        /// Returns null when the record has no one-to-one link in that group. The scan is repeated
        /// on every access, including twice within the Unit setter.
        /// </summary>
        internal OneToOneLink ProcessingModeUnitLink
        {
            get
            {
                return Links.ToOne.FirstOrDefault(
                    link => link.LinkGroup.Guid == RelationKeys.ProcessingModeUnitLink);
            }
        }

        public SelroLia.DOCs.Model.References.Units.Unit Unit
        {
            get
            {
                // Null when there is no link, when nothing is linked, or when the linked object is
                // not a Unit.
                return ProcessingModeUnitLink?.LinkedObject as SelroLia.DOCs.Model.References.Units.Unit;
            }
            set
            {
                // When the record has no link in the unit group, the assignment is silently
                // dropped.
                if (ProcessingModeUnitLink == null)
                {
                    return;
                }

                ProcessingModeUnitLink.SetLinkedObject(value);
            }
        }

        internal OneToOneLink ProcessingModeLink
        {
            get
            {
                return Links.ToOne.FirstOrDefault(
                    link => link.LinkGroup.Guid == RelationKeys.ProcessingModeLink);
            }
        }


        #region Implementation of IProcessingModeParametersProvider
        /// <summary>
        /// The interface exposes the name read-only; it can be written only through the
        /// StringParameter on the class.
        /// </summary>
        string IProcessingModeParametersProvider.Name
        {
            get
            {
                return Name.Value;
            }
        }

        string IProcessingModeParametersProvider.Value
        {
            get
            {
                return Value.Value;
            }
            set
            {
                Value.Value = value;
            }
        }

        /// <summary>
        /// Gives the unit's name, or String.Empty when Unit is null, so an unlinked record returns
        /// an empty string rather than null.
        /// </summary>
        string IProcessingModeParametersProvider.Unit
        {
            get
            {
                if (Unit != null)
                {
                    return Unit.Name;
                }

                return String.Empty;
            }
            set
            {
                SetUnit(value);
            }
        }

        /// <summary>
        /// Finds the unit whose Name parameter equals unitName, then assigns it through Unit. That
        /// assignment does nothing if the record lacks the unit link.
        /// </summary>
        private void SetUnit(string unitName)
        {
            var unitReference = Reference.Connection.References.Units;

            var unit = unitReference.FindOne(unitReference.ParameterGroup.OneToOneParameters.Find(
                SelroLia.DOCs.Model.References.Units.Unit.FieldKeys.Name), unitName);

            // An unknown name throws ArgumentException with the name in the message, for example
            // when setting "xyz" and no unit has that name. The existing link is left unchanged
            // because the throw happens before the assignment.
            if (unit == null)
            {


                throw new ArgumentException(
                    $"Справочник \"Единицы измерений\" не содержит объект с именем {unitName}.");
            }

            Unit = unit;
        }
        #endregion
    }
}
