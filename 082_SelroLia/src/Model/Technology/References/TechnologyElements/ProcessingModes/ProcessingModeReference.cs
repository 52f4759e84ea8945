/*
 * Defines the processing modes reference, which an internal nested factory builds together with
 * its ProcessingModeTypes tree. The reference decides which classes may become a
 * ProcessingModeObject.
 */
using System;
using System.Diagnostics.CodeAnalysis;


using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Model.Technology.References.TechnologyElements.ProcessingModes
{
    public class ProcessingModeReference : SpecialReference<ProcessingModeObject>
    {
        internal class Factory : SpecialReferenceFactory<ProcessingModeReference, ProcessingModeTypes>
        {
            public override ProcessingModeReference CreateReference(ParameterGroup masterGroup)
            {
                return new ProcessingModeReference(masterGroup);
            }

            public override ProcessingModeTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new ProcessingModeTypes(masterGroup);
            }
        }

        internal ProcessingModeReference(ParameterGroup group) : base(group)
        {
        }

        /// <summary>
        /// There are three outcomes. A class that is not a ProcessingModeType gives null, and a
        /// ProcessingModeType that inherits ProcessingMode gives a new record. Any other
        /// ProcessingModeType throws ArgumentException, with the reference type name and the class
        /// in the message and classObject as the parameter name.
        /// </summary>
        protected override ProcessingModeObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            ProcessingModeType processingModeType = classObject as ProcessingModeType;

            if (processingModeType == null)
            {
                return null;
            }

            if (processingModeType.IsProcessingMode)
            {
                return new ProcessingModeObject(this);
            }

            throw new ArgumentException(
                String.Format(
                    Strings.Messages.ClassNotSupportedError, 
                    GetType().Name, 
                    classObject),
                "classObject");
        }
    }
}
