/*
 * Turns a ReferenceObject into the matching technology accessor for a macro context. Each method
 * checks the context, tests the object against one type (a parameters-provider interface, or
 * UserDialogObject for the input dialog), builds the accessor with the Russian-named type's
 * CreateInstance from the typed object and the context, and calls OnCreated on it only when the
 * object's Changing flag is set. A null context throws ArgumentNullException, while a null or
 * non-matching object yields null, so callers must check the result.
 */
namespace SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions
{
    using System;
    using SelroLia.DOCs.Model;
    using SelroLia.DOCs.Model.Macros;
    using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
    using SelroLia.DOCs.Model.References;
    using SelroLia.Model.Technology.References.ParametersProvider;
    using SelroLia.DOCs.Model.References.UserDialogs;

    /// <summary>
    /// Содержит методы-расширения для типа <see cref="SelroLia.DOCs.Model.Macros.MacroContext"/>.
    /// </summary>
    public static class TechnologyMacroContextExtensions
    {
        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.PieceSelectionAccessor CreatePieceSelection(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            // The context is checked before the object, so a null context throws even when
            // referenceObject is null or of the wrong type.
            if (context == null)
                throw new ArgumentNullException("context");

            // A null referenceObject also fails this as test, so the method returns null for it
            // and never reaches referenceObject.Changing below.
            var typedReferenceObject = referenceObject as IPieceSelectionParametersProvider;
            if (typedReferenceObject == null)
                return null;

            // The culture is read before the accessor is built, the same step every factory in
            // this class takes.
            var culture = AccessorManager.Culture;
            // ВыборЗаготовки.CreateInstance receives the interface-typed object together with the
            // macro context, and its result is held as the English-named PieceSelectionAccessor.
            SelroLia.Model.Technology.Macros.ObjectModel.PieceSelectionAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.ВыборЗаготовки.CreateInstance(typedReferenceObject, context);
            // OnCreated runs only for objects whose Changing flag is true; an object that is not
            // being changed gets its accessor back without that call.
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.ProcessingModeAccessor CreateProcessingMode(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // Only objects implementing IProcessingModeParametersProvider get a Режим accessor;
            // any other ReferenceObject gives null rather than an exception.
            var typedReferenceObject = referenceObject as IProcessingModeParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            SelroLia.Model.Technology.Macros.ObjectModel.ProcessingModeAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Режим.CreateInstance(typedReferenceObject, context);
            // Changing is read from the original referenceObject rather than the typed one; the as
            // conversion keeps the same instance, so both give the same flag.
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalEquipmentAccessor CreateTechnologicalEquipment(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // The object must implement ITechnologicalEquipmentParametersProvider; a plain
            // ReferenceObject without it gives null.
            var typedReferenceObject = referenceObject as ITechnologicalEquipmentParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            // Оснащение.CreateInstance is the same factory that the CreateEquipment methods of
            // operations and steps call, but there OnCreated is called every time, after
            // OnChanging on the owner, while here it depends on Changing.
            SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalEquipmentAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Оснащение.CreateInstance(typedReferenceObject, context);
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalInstructionAccessor CreateTechnologicalInstruction(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // Instruction accessors are made only from objects implementing
            // ITechnologicalInstructionParametersProvider.
            var typedReferenceObject = referenceObject as ITechnologicalInstructionParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalInstructionAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Инструкция.CreateInstance(typedReferenceObject, context);
            // For example, an instruction object that is being edited (Changing true) gets
            // OnCreated once here, while the same object read when Changing is false gets none.
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalMaterialAccessor CreateTechnologicalMaterial(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // Material accessors need ITechnologicalMaterialParametersProvider; a null or other
            // object returns null before any accessor is built.
            var typedReferenceObject = referenceObject as ITechnologicalMaterialParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            // Материал.CreateInstance gets the typed object and the context, which is the pairing
            // every factory in this class uses.
            SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalMaterialAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Материал.CreateInstance(typedReferenceObject, context);
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalOperationAccessor CreateTechnologicalOperation(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // Operation accessors need ITechnologicalOperationParametersProvider on the object.
            var typedReferenceObject = referenceObject as ITechnologicalOperationParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalOperationAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Операция.CreateInstance(typedReferenceObject, context);
            // The OnCreated call is tied to the object's Changing state, so reordering it before
            // the type test would reach a null referenceObject.
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalParameterAccessor CreateTechnologicalParameter(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // Parameter accessors need ITechnologicalParameterParametersProvider; the doubled word
            // is part of the interface name as declared.
            var typedReferenceObject = referenceObject as ITechnologicalParameterParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalParameterAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Параметр.CreateInstance(typedReferenceObject, context);
            // As in the other factories, OnCreated is skipped when the object is not being
            // changed.
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalProcessAccessor CreateTechnologicalProcess(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // Process accessors need ITechnologicalProcessParametersProvider on the object.
            var typedReferenceObject = referenceObject as ITechnologicalProcessParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            // ТехнологическийПроцесс.CreateInstance builds the accessor from the typed object and
            // the macro context.
            SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalProcessAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.ТехнологическийПроцесс.CreateInstance(typedReferenceObject, context);
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalStepAccessor CreateTechnologicalStep(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // Step accessors need ITechnologicalStepParametersProvider; without it the result is
            // null.
            var typedReferenceObject = referenceObject as ITechnologicalStepParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            // Переход.CreateInstance builds the step accessor from the typed object and the
            // context.
            SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalStepAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Переход.CreateInstance(typedReferenceObject, context);
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalWorkerAccessor CreateTechnologicalWorker(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // Worker accessors need ITechnologicalWorkerParametersProvider on the object.
            var typedReferenceObject = referenceObject as ITechnologicalWorkerParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            // Исполнитель.CreateInstance builds the worker accessor; OnCreated below again depends
            // on Changing.
            SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalWorkerAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Исполнитель.CreateInstance(typedReferenceObject, context);
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalElementAccessor CreateTechnologicalElement(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // The interface is named with its full namespace here, which is the same namespace the
            // other provider interfaces are imported from.
            var typedReferenceObject = referenceObject as SelroLia.Model.Technology.References.ParametersProvider.ITechnologicalElementParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            // ТехнологическийЭлемент.CreateInstance builds the element accessor from the typed
            // object and the context.
            SelroLia.Model.Technology.Macros.ObjectModel.TechnologicalElementAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.ТехнологическийЭлемент.CreateInstance(typedReferenceObject, context);
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.TechnologyInputDialogAccessor CreateTechnologyInputDialog(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // Unlike the other factories, which test for a parameters-provider interface, this one
            // accepts only objects of the UserDialogObject type or a type derived from it.
            var typedReferenceObject = referenceObject as UserDialogObject;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            // ДиалогВводаТехнологии.CreateInstance receives the dialog object and the context; the
            // same Changing rule then decides whether OnCreated is called.
            SelroLia.Model.Technology.Macros.ObjectModel.TechnologyInputDialogAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.ДиалогВводаТехнологии.CreateInstance(typedReferenceObject, context);
            if (referenceObject.Changing)
                accessor.OnCreated();

            // The accessor is returned whether or not OnCreated ran, so the caller cannot tell
            // from the result which case applied.
            return accessor;
        }
    }
}
