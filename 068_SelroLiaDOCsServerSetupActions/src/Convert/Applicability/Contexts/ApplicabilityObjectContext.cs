using System;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Contexts
{
    /// <summary>
    /// Описывает параметры, используемые при обработке соответствий.
    /// </summary>
    internal class ApplicabilityObjectContext : DataContextBase
    {
        #region Constructor

        /// <summary>
        /// Создает контекст соответствий.
        /// </summary>
        public ApplicabilityObjectContext(ParameterGroup applicabilityGroup)
        {
            // A parameter missing from the group is stored with id 0 rather than throwing, so
            // ValidateParameters must run afterwards to catch it.
            _parametersDictionary = new System.Collections.Generic.Dictionary<Guid, int>
            {
                { Parameters.Name, applicabilityGroup.Parameters.Find(Parameters.Name)?.Key.Id ?? 0 },
                { Parameters.StartProduct, applicabilityGroup.Parameters.Find(Parameters.StartProduct)?.Key.Id ?? 0 },
                { Parameters.EndProduct, applicabilityGroup.Parameters.Find(Parameters.EndProduct)?.Key.Id ?? 0 },
                { Parameters.Description, applicabilityGroup.Parameters.Find(Parameters.Description)?.Key.Id ?? 0 },
                { Parameters.ObjectGuid, applicabilityGroup.Parameters.Find(Parameters.ObjectGuid)?.Key.Id ?? 0 },
                { Parameters.LinkedObjectID, applicabilityGroup.Parameters.Find(Parameters.LinkedObjectID)?.Key.Id ?? 0 },
                { Parameters.ReferenceGuid, applicabilityGroup.Parameters.Find(Parameters.ReferenceGuid)?.Key.Id ?? 0 },
                { Parameters.ReferenceID, applicabilityGroup.Parameters.Find(Parameters.ReferenceID)?.Key.Id ?? 0 },
                { Parameters.ApplicabilityGroup, applicabilityGroup.Parameters.Find(Parameters.ApplicabilityGroup)?.Key.Id ?? 0 },
                { Parameters.Conditions, applicabilityGroup.Parameters.Find(Parameters.Conditions)?.Key.Id ?? 0 }
            };

            // Runs after the dictionary is filled; every property below reads from it.
            ValidateParameters();
        }

        #endregion Constructor

        #region Public properties

        /// <summary>
        /// Возвращает ID параметра "Наименование".
        /// </summary>
        public int NameParameterId => _parametersDictionary[Parameters.Name];
        /// <summary>
        /// Возвращает ID параметра "Код начального значения".
        /// </summary>
        public int StartProductParameterId => _parametersDictionary[Parameters.StartProduct];
        /// <summary>
        /// Возвращает ID параметра "Код конечного значения".
        /// </summary>
        public int EndProductParameterId => _parametersDictionary[Parameters.EndProduct];
        /// <summary>
        /// Возвращает ID параметра "Обозначение значения".
        /// </summary>
        public int DescriptionParameterId => _parametersDictionary[Parameters.Description];
        /// <summary>
        /// Возвращает ID параметра "Код объекта применения".
        /// </summary>
        public int ObjectGuidParameterId => _parametersDictionary[Parameters.ObjectGuid];
        /// <summary>
        /// Возвращает ID параметра "Наименование объекта применения".
        /// </summary>
        public int LinkedObjectIDParameterId => _parametersDictionary[Parameters.LinkedObjectID];
        /// <summary>
        /// Возвращает ID параметра "Код справочника".
        /// </summary>
        public int ReferenceGuidParameterId => _parametersDictionary[Parameters.ReferenceGuid];
        /// <summary>
        /// Возвращает ID параметра "Наименование справочника".
        /// </summary>
        public int ReferenceIDParameterId => _parametersDictionary[Parameters.ReferenceID];
        /// <summary>
        /// Возвращает ID параметра "Код даты соответствия".
        /// </summary>
        public int ApplicabilityGroupParameterId => _parametersDictionary[Parameters.ApplicabilityGroup];

        /// <summary>
        /// Возвращает ID параметра "Код опций соответствия".
        /// </summary>
        public int ConditionsParameterId => _parametersDictionary[Parameters.Conditions];


        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Возвращает <see langword="true"/>, если указанный <paramref name="parameterId"/> 
        /// является параметром, созданным флагами миграции.
        /// </summary>
        public bool IsStandardParameter(int parameterId)
        {
            // Any id stored in the dictionary counts, including 0 when a parameter was missing and
            // validation allowed it.
            if (_parametersDictionary.ContainsValue(parameterId))
                return true;

            return false;
        }

        #endregion Public methods

        #region Private types

        /// <summary>
        /// The values are compared with the parameter GUIDs of the applicability group; they have
        /// to match the database exactly.
        /// </summary>
        private static class Parameters
        {
            // Параметры из справочника Применяемость
            public static readonly Guid Name = new Guid("0eca6409-3b99-4e8f-8188-6aaed073e37f");
            public static readonly Guid StartProduct = new Guid("d12a6e92-8cc7-4fed-a0e6-b370d9472b3d");
            public static readonly Guid EndProduct = new Guid("a7f06fc0-39e2-4f81-ad9f-814666abd876");
            public static readonly Guid Description = new Guid("63fb0f67-3462-452e-8ed8-98d8316ae768");
            public static readonly Guid ObjectGuid = new Guid("1f3dd480-a241-476a-ba99-63d51f776b7b");
            public static readonly Guid LinkedObjectID = new Guid("60e6d87c-9b7f-4cea-91c6-fc479cdc6ec4");
            public static readonly Guid ReferenceGuid = new Guid("397223a2-a5eb-4116-9b72-4fd9ac9387ab");
            public static readonly Guid ReferenceID = new Guid("07663f2d-1f4d-4c3b-9b38-a7576cf9f5a5");
            public static readonly Guid ApplicabilityGroup = new Guid("af8ed939-325e-4db1-8012-8017e0f5bdd3");
            public static readonly Guid Conditions = new Guid("026f4897-2b7e-40d3-be72-8d359c28548f");
        }
        #endregion Private types
    }
}
