using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.FileOperations;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Securities;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Security;
using SelroLia.DOCs.Model.ObjectFilter;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Security.Local;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Settings;
using SelroLia.DOCs.Common.ExtensionMethods;
using SelroLia.DOCs.Model.OData;
using SelroLia.DOCs.Resources;
using SelroLia.Model.Technology.References;
using SelroLia.Model.Technology.Macros.Expressions;
using SelroLia.Model.Technology.Macros;
using SelroLia.Technology.References;
using SelroLia.Model.Technology;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.Model.Technology.References.Documents;
using SelroLia.Model.Technology.References.TechnologyElements;
using SelroLia.DOCs.Model.Plugins.Technology;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.Expressions.CadAccessors;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
    /// <summary>
    /// Тип параметра.
    /// </summary>
    public class TechnologicalParameterType : SelroLia.DOCs.Model.Classes.ClassObject
    {
        /// <summary>
        /// Types are created only within this assembly and always belong to a
        /// TechnologicalParametersClassTree, which the Classes cast below relies on.
        /// </summary>
        internal TechnologicalParameterType(TechnologicalParametersClassTree owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Дерево вида, которому принадлежит данный тип.
        /// </summary>
        public new TechnologicalParametersClassTree Classes
        {
            // The cast is valid because the constructor accepts only a
            // TechnologicalParametersClassTree as owner.
            get { return (TechnologicalParametersClassTree)base.Classes; }
        }

        /// <summary>
        /// Позволяет узнать, является ли данный тип производным от типа "Технологический параметр" (TechnologicalParameter).
        /// </summary>
        public bool IsTechnologicalParameter
        {
            // Every Is* flag below tests inheritance rather than exact type, so a subtype counts
            // too, and one type can report true for several flags if their base types are related.
            get { return this.IsInherit(TechnologicalParametersClassTree.Types.TechnologicalParameter); }
        }

        /// <summary>
        /// Позволяет узнать, является ли данный тип производным от типа "Технологический параметр ДСЕ" (DSETechnologicalParameter).
        /// </summary>
        public bool IsDSETechnologicalParameter
        {
            get { return this.IsInherit(TechnologicalParametersClassTree.Types.DSETechnologicalParameter); }
        }

        /// <summary>
        /// Позволяет узнать, является ли данный тип производным от типа "Параметр с выбором из технологических элементов" (PieceTechnologicalParameter).
        /// </summary>
        public bool IsPieceSelectionParameter
        {
            get { return this.IsInherit(TechnologicalParametersClassTree.Types.PieceTechnologicalParameter); }
        }

        /// <summary>
        /// Позволяет узнать, является ли данный тип производным от типа "Параметр со списком" (ListParameter).
        /// </summary>
        public bool IsListParameter
        {
            get { return this.IsInherit(TechnologicalParametersClassTree.Types.ListParameter); }
        }

        /// <summary>
        /// Позволяет узнать, является ли данный тип производным от типа "КТЭ Параметр" (KTEParameter).
        /// </summary>
        public bool IsKTEParameter
        {
            get { return this.IsInherit(TechnologicalParametersClassTree.Types.KTEParameter); }
        }

        /// <summary>
        /// Позволяет узнать, является ли данный тип производным от типа "Параметр-основание" (GroupBaseParameter).
        /// </summary>
        public bool IsGroupBaseParameter
        {
            get { return this.IsInherit(TechnologicalParametersClassTree.Types.GroupBaseParameter); }
        }

        /// <summary>
        /// Позволяет узнать, является ли данный тип производным от типа "Параметр-значение" (GroupValueParameter).
        /// </summary>
        public bool IsGroupValueParameter
        {
            get { return this.IsInherit(TechnologicalParametersClassTree.Types.GroupValueParameter); }
        }

        /// <summary>
        /// Позволяет узнать, является ли данный тип производным от типа "Параметр-материал" (GroupMaterialParameter).
        /// </summary>
        public bool IsGroupMaterialParameter
        {
            get { return this.IsInherit(TechnologicalParametersClassTree.Types.GroupMaterialParameter); }
        }

        /// <summary>
        /// Позволяет узнать, является ли данный тип производным от типа "Параметр-оборудование" (GroupEquipmentParameter).
        /// </summary>
        public bool IsGroupEquipmentParameter
        {
            get { return this.IsInherit(TechnologicalParametersClassTree.Types.GroupEquipmentParameter); }
        }
    }
}
