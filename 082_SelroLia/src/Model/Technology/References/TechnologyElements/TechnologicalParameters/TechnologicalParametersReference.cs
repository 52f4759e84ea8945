/*
 * Holds the technological parameter records of a parameter group and picks the parameter class to
 * create from each record's class object. The nested Factory builds both this reference and its
 * TechnologicalParametersClassTree from one master group. An internal ObjectDeleted event lets
 * listeners learn when a parameter bound to a step has been deleted.
 */
using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
    public class TechnologicalParametersReference : SpecialReference<BaseComputableParameter<TechnologicalParametersReference>>
    {
        /// <summary>
        /// Creates the reference and its class tree from the same master group.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<TechnologicalParametersReference, TechnologicalParametersClassTree>
        {
            public override TechnologicalParametersReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologicalParametersReference(masterGroup);
            }

            public override TechnologicalParametersClassTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologicalParametersClassTree(masterGroup);
            }
        }

        public TechnologicalParametersReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        /// <summary>
        /// Checks the type flags in a fixed order and the first true one wins, so a type reporting
        /// both IsGroupValueParameter and IsTechnologicalParameter yields a GroupValueParameter. A
        /// class object that is not a TechnologicalParameterType gives null, and a type with none
        /// of these flags throws ArgumentException.
        /// </summary>
        protected override BaseComputableParameter<TechnologicalParametersReference> CreateReferenceObjectForClass(ClassObject classObject)
        {
            TechnologicalParameterType type = classObject as TechnologicalParameterType;

            if (type == null)
            {
                return null;
            }
            if (type.IsDSETechnologicalParameter)
            {
                return new DSETechnologicalParameter(this);
            }
            else if (type.IsKTEParameter)
            {
                return new KTEParameter(this);
            }
            else if (type.IsGroupValueParameter)
            {
                return new GroupValueParameter(this);
            }
            else if (type.IsGroupMaterialParameter)
            {
                return new GroupMaterialParameter(this);
            }
            else if (type.IsGroupEquipmentParameter)
            {
                return new GroupEquipmentParameter(this);
            }
            else if (type.IsTechnologicalParameter)
            {
                return new TechnologicalParameter(this);
            }
            else if (type.IsPieceSelectionParameter)
            {
                return new PieceSelectionParameter(this);
            }
            else if (type.IsListParameter)
            {
                return new ListParameter(this);
            }
            throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.ClassNotSupportedError, GetType().Name, classObject), nameof(classObject));
        }

        /// <summary>
        /// Raised by TechnologicalParameter.OnDelete after it has cleared the parameter from its
        /// step text; each raise passes this reference as sender with a new EventArgs.
        /// </summary>
        internal event EventHandler ObjectDeleted;
        internal void RaiseObjectDeleted()
        {
            ObjectDeleted?.Invoke(this, new EventArgs());
        }
    }
}
