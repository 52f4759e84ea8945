/*
 * Reference for dependencies between technology objects. It can be opened on a server connection
 * under a fixed ReferenceId, or built by the nested Factory for a master parameter group. Static
 * helpers turn a DependencyType into localized text and parse a type name back. Object creation
 * returns null for classes that are not TechnologyDependenciesType.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Model.Technology.References.TechnologyDependencies
{
    public class TechnologyDependenciesReference : SpecialReference<TechnologyDependenciesReferenceObject>
    {
        /// <summary>
        /// Fixed identifier passed to the base by the connection constructor.
        /// </summary>
        public static readonly Guid ReferenceId = new Guid("b539c18a-d3e5-4ed1-87a9-2f9bcc93eebf");

        /// <summary>
        /// Holds exactly four entries, one per dependency kind. Any other enum value has no text
        /// here.
        /// </summary>
        private static Dictionary<SelroLia.Model.Technology.TechnologyDependencies.DependencyType, string> DependencyTypeToStringDictionary =
            new Dictionary<SelroLia.Model.Technology.TechnologyDependencies.DependencyType, string>()
            {
                {SelroLia.Model.Technology.TechnologyDependencies.DependencyType.StartToStart, Texts.TechnologyDependencyStartToStart},
                {SelroLia.Model.Technology.TechnologyDependencies.DependencyType.StartToFinish, Texts.TechnologyDependencyStartToFinish},
                {SelroLia.Model.Technology.TechnologyDependencies.DependencyType.FinishToStart, Texts.TechnologyDependencyFinishToStart},
                {SelroLia.Model.Technology.TechnologyDependencies.DependencyType.FinishToFinish, Texts.TechnologyDependencyFinishToFinish}
            };

        /// <summary>
        /// Фабричный класс, "производящий" объекты типа TechnologyDependenciesReference
        /// </summary>
        public class Factory : SpecialReferenceFactory<TechnologyDependenciesReference, TechnologyDependenciesTypes>
        {
            internal Factory() { }

            /// <summary>
            /// Создает ссылку на типы указанного объекта
            /// </summary>
            public override TechnologyDependenciesReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologyDependenciesReference(masterGroup);
            }

            /// <summary>
            /// Создает дерево типов указанного объекта
            /// </summary>
            public override TechnologyDependenciesTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologyDependenciesTypes(masterGroup);
            }
        }

        /// <summary>
        /// Plain dictionary indexing, so a value without an entry throws KeyNotFoundException. An
        /// out-of-range integer cast to DependencyType is one such value.
        /// </summary>
        public static string GetLocalizedStringForDependencyType(SelroLia.Model.Technology.TechnologyDependencies.DependencyType type)
        {
            return DependencyTypeToStringDictionary[type];
        }

        /// <summary>
        /// The TryParse result is ignored. On failure, such as a null, an unknown name or a
        /// different letter case (this overload is case-sensitive), the enum's default value (the
        /// one equal to 0) is returned. For example, "FinishToStart" parses, while "finishtostart"
        /// falls back to the default. Numeric text such as "2" is also accepted.
        /// </summary>
        public static SelroLia.Model.Technology.TechnologyDependencies.DependencyType GetDependencyTypeByName(string name)
        {
            SelroLia.Model.Technology.TechnologyDependencies.DependencyType dependencyType;
            Enum.TryParse(name, out dependencyType);
            return dependencyType;
        }

        /// <summary>
        /// Opens the reference on a server connection, using ReferenceId.
        /// </summary>
        public TechnologyDependenciesReference(ServerConnection connection) : base(connection, ReferenceId)
        {
        }

        /// <summary>
        /// Private, used only by the nested Factory.
        /// </summary>
        private TechnologyDependenciesReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        /// <summary>
        /// Деревья классов справочника "Зависимости технологических объектов в техпроцессе"
        /// </summary>
        public new TechnologyDependenciesTypes Classes => (TechnologyDependenciesTypes)base.Classes;

        /// <summary>
        /// Returns null, not an object, when classObject is not a TechnologyDependenciesType.
        /// Otherwise it returns the same object type for every class.
        /// </summary>
        protected override TechnologyDependenciesReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            var typedClassObject = classObject as TechnologyDependenciesType;
            if (typedClassObject == null)
                return null;

            return new TechnologyDependenciesReferenceObject(this);
        }
    }
}
