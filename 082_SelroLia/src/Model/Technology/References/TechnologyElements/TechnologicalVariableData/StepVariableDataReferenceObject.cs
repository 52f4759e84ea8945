/*
 * Wraps a variable-data record tied to a group technological step, giving access to that step and
 * to the step-modes list and equipment links. New entries in the step-modes list are created
 * either by class Guid through the base helper or by class object directly in the link's
 * reference.
 */
namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
    using System;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.References.References;
    using SelroLia.Model.Technology.AssemblyNodeSupporting;
    using SelroLia.Model.Technology.References.TechnologyElements.Common.Interfaces;

    public class StepVariableDataReferenceObject : TechnologicalVariableDataReferenceObject
    {
        internal StepVariableDataReferenceObject(TechnologicalVariableDataReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Direct cast: a null step passes through as null, while a linked object of another type
        /// throws InvalidCastException.
        /// </summary>
        public override ISupportVariableData GetSupportVariableDataObject() =>
            (StructuredTypicalGroupTechnologicalStep) GetGroupTechnologicalStep();

        public ReferenceObject GetGroupTechnologicalStep() =>
            base.GetObject(RelationKeys.GroupTechnologicalStep);

        public void SetGroupTechnologicalStep(ReferenceObject referenceObject)
        {
            base.SetLinkedObject(RelationKeys.GroupTechnologicalStep, referenceObject);
        }

        public ReferenceObjectCollection GetStepModesList() =>
            base.Links.ToMany[RelationKeys.StepModesList].Objects;

        public ReferenceObjectCollection GetEquipment() =>
            base.Links.ToMany[RelationKeys.Equipment].Objects;

        /// <summary>
        /// This overload hands the class Guid to the base CreateListObject; the ClassObject
        /// overload below skips that helper and creates the object in the link's own reference.
        /// </summary>
        public ReferenceObject CreateStepModesList(Guid listObjectClass) =>
            base.CreateListObject(RelationKeys.StepModesList, listObjectClass);

        /// <summary>
        /// Создает соответствующий объект в списке.
        /// ВАЖНО. Класс должен быть указан правильно! Правильный для этой связи - Процессы.Режим ТШ.
        /// </summary>
        public ReferenceObject CreateStepModesList(global::SelroLia.DOCs.Model.Classes.ClassObject listObjectClass) =>
            base.Links.ToMany[RelationKeys.StepModesList].LinkReference.CreateReferenceObject(listObjectClass);
    }
}
