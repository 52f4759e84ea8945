using System;

namespace SelroLia.DOCs.Model.References.Materials
{
    using Model.Parameters;

    /// <summary>
    /// Физические свойства материала.
    /// </summary>
    public class MaterialPhysicalProperties : IPhysicalProperties
    {
        /// <summary>
        /// Each property reads from this object on every access, so values always reflect its
        /// current parameters and nothing is cached.
        /// </summary>
        private readonly ReferenceObject _referenceObject;

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="referenceObject">Объект справочника <see cref="MaterialReferenceObject"/>.</param>
        public MaterialPhysicalProperties(ReferenceObject referenceObject)
        {
            // The object is stored as given; a null here only fails later, when a property is
            // read.
            _referenceObject = referenceObject;
        }

        /// <inheritdoc cref="Fields.DensityGuid"/>
        public double Density => (double)_referenceObject[Fields.DensityGuid].Value;

        /// <inheritdoc cref="Fields.StressGuid"/>
        public double Stress => (double)_referenceObject[Fields.StressGuid].Value;

        /// <inheritdoc cref="Fields.CompressionLimitGuid"/>
        public double CompressionLimit => (double)_referenceObject[Fields.CompressionLimitGuid].Value;

        /// <inheritdoc cref="Fields.YieldStrengthGuid"/>
        public double YieldStrength => (double)_referenceObject[Fields.YieldStrengthGuid].Value;

        /// <inheritdoc cref="Fields.SpecificHeatGuid"/>
        public double SpecificHeat => (double)_referenceObject[Fields.SpecificHeatGuid].Value;

        /// <inheritdoc cref="Fields.ElasticityGuid"/>
        public double Elasticity => (double)_referenceObject[Fields.ElasticityGuid].Value;

        /// <inheritdoc cref="Fields.PuassonGuid"/>
        public double Puasson => (double)_referenceObject[Fields.PuassonGuid].Value;

        /// <inheritdoc cref="Fields.ExpansionGuid"/>
        public double Expansion => (double)_referenceObject[Fields.ExpansionGuid].Value;

        /// <inheritdoc cref="Fields.ThermalConductivityGuid"/>
        public double ThermalConductivity => (double)_referenceObject[Fields.ThermalConductivityGuid].Value;

        /// <summary>
        /// Поля параметров объекта.
        /// </summary>
        public static class Fields
        {
            /// <summary>
            /// Плотность.
            /// </summary>
            public static readonly Guid DensityGuid = new Guid("7659625e-7eae-4998-8c94-f1ff9576817d");
            /// <summary>
            /// Предел прочности.
            /// </summary>
            public static readonly Guid StressGuid = new Guid("bc3e59e5-7a04-4abf-a007-39e983b7b2d4");
            /// <summary>
            /// Предел текучести.
            /// </summary>
            public static readonly Guid YieldStrengthGuid = new Guid("ccdf41f3-671a-4c54-8f31-7d802f3a1e90");
            /// <summary>
            /// Предел прочности на сжатие.
            /// </summary>
            public static readonly Guid CompressionLimitGuid = new Guid("fec20a46-08b7-4244-ae20-1a94b6eb4a40");
            /// <summary>
            /// Удельная теплоемкость.
            /// </summary>
            public static readonly Guid SpecificHeatGuid = new Guid("7a061c84-6e4f-4aec-ba4f-0a56277e9d24");
            /// <summary>
            /// Теплопроводность.
            /// </summary>
            public static readonly Guid ThermalConductivityGuid = new Guid("4950dbd1-d041-443d-b853-bae78b818864");
            /// <summary>
            /// Температурный коэффициент расширения.
            /// </summary>
            public static readonly Guid ExpansionGuid = new Guid("498a3f7f-b956-4463-a3a4-7d2d3b92ddbf");
            /// <summary>
            /// Модуль упругости.
            /// </summary>
            public static readonly Guid ElasticityGuid = new Guid("c14a07da-936c-4e17-ba51-9630aeca4833");
            /// <summary>
            /// Коэффициент Пуансона
            /// </summary>
            public static readonly Guid PuassonGuid = new Guid("39afe56d-a93d-4b7e-b7fd-ff45b2d59850");
        }
    }
}
