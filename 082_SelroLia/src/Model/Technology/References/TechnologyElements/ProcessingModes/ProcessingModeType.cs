/*
 * Wraps one class of the processing mode tree. IsProcessingMode is true when the class inherits
 * the class keyed by ProcessingModeTypes.Types.ProcessingMode, and the reference uses it to decide
 * whether a record may be created.
 */
using System;
using System.Diagnostics.CodeAnalysis;


using SelroLia.DOCs.Model.Classes;

namespace SelroLia.Model.Technology.References.TechnologyElements.ProcessingModes
{
    public class ProcessingModeType : ClassObject
    {
        internal ProcessingModeType(ProcessingModeTypes owner) : base(owner)
        {
        }

        public new ProcessingModeTypes Classes
        {
            get
            {
                return (ProcessingModeTypes)base.Classes;
            }
        }

        public Boolean IsProcessingMode
        {
            get
            {
                return IsInherit(ProcessingModeTypes.Types.ProcessingMode);
            }
        }
    }
}
