using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.Technology.References;

namespace SelroLia.Technology
{
    /// <summary>
    /// Identifiers of equipment reference parameters, and the mapping from an equipment class to
    /// its type number.
    /// </summary>
    public static class STOReferenceParameters
    {
        /// <summary>
        /// The numbers come from declaration order, starting with UNDEF = 0. Reordering or
        /// inserting members changes the stored type numbers.
        /// </summary>
        public enum STOTypeNum
        {
            /// <summary>
            /// Неизвестный тип СТО
            /// </summary>
            UNDEF,
            /// <summary>
            /// Оборудование
            /// </summary>
            OB,
            /// <summary>
            /// Приспособления
            /// </summary>
            PR,
            /// <summary>
            /// Средства генерирования
            /// </summary>
            SG,
            /// <summary>
            /// Вспомогательные инструменты
            /// </summary>
            VI,
            /// <summary>
            /// Режущие инструменты
            /// </summary>
            RI,
            /// <summary>
            /// Средства измерений
            /// </summary>
            SI,
            /// <summary>
            /// Средства логистики
            /// </summary>
            SL,
            /// <summary>
            /// Средства контроля
            /// </summary>
            SK,
            /// <summary>
            /// Вычислительные машины
            /// </summary>
            VM,
            /// <summary>
            /// Моделирующие стенды
            /// </summary>
            MOL,
            /// <summary>
            /// Системы защиты
            /// </summary>
            SZ
        }


        /// <summary>
        /// Код.
        /// </summary>
        public static readonly Guid STOCode = new Guid("4C581CF8-58CD-4B8F-AB47-3E33B3D299D7");

        /// <summary>
        /// Себестоимость.
        /// </summary>
        public static readonly Guid STOCost = new Guid("F67DAEE8-4B21-4ABD-9D1A-C6A9D0C4071E");


        /// <summary>
        /// Получить номер типа СТО указанного класса СТО.
        /// </summary>
        /// <param name="typeSTO">Класс СТО, для которого определяется номер типа.</param>
        /// <returns>Номер типа при наличии в иерархии классов одного из известных классов типов СТО,
        /// в противном случае <see cref="STOTypeNum.UNDEF"/>.</returns>
        public static int GetTypeNumber(ClassObject typeSTO)
        {
            // Walks from the given class up through its bases, so a derived class takes the number
            // of its nearest known ancestor. A null class gives UNDEF.
            for (ClassObject currentClass = typeSTO; currentClass != null; currentClass = currentClass.Base)
            {
                // The equipment class names do not match the enum names one to one. For example, B
                // gives OB, ZH gives SG, K gives SK, M gives VM and O gives MOL.
                if (currentClass.Guid == EquipmentTypes.B)
                {
                    return (int)STOTypeNum.OB;
                }

                if (currentClass.Guid == EquipmentTypes.PR)
                {
                    return (int)STOTypeNum.PR;
                }

                if (currentClass.Guid == EquipmentTypes.ZH)
                {
                    return (int)STOTypeNum.SG;
                }

                if (currentClass.Guid == EquipmentTypes.VI)
                {
                    return (int)STOTypeNum.VI;
                }

                if (currentClass.Guid == EquipmentTypes.RI)
                {
                    return (int)STOTypeNum.RI;
                }

                if (currentClass.Guid == EquipmentTypes.SI)
                {
                    return (int)STOTypeNum.SI;
                }

                if (currentClass.Guid == EquipmentTypes.SL)
                {
                    return (int)STOTypeNum.SL;
                }

                if (currentClass.Guid == EquipmentTypes.K)
                {
                    return (int)STOTypeNum.SK;
                }

                if (currentClass.Guid == EquipmentTypes.M)
                {
                    return (int)STOTypeNum.VM;
                }

                if (currentClass.Guid == EquipmentTypes.O)
                {
                    return (int)STOTypeNum.MOL;
                }
                if (currentClass.Guid == EquipmentTypes.SZ)
                {
                    return (int)STOTypeNum.SZ;
                }
            }

            // No class in the chain is a known equipment type.
            return (int)STOTypeNum.UNDEF;
        }
    }
}
