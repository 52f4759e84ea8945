using System;
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;


namespace SelroLia.DOCs.Model.References.Styles
{
    public class StylesReference : SpecialReference<StylesReferenceObject>
    {
        public static readonly Guid ReferenceGuid = new Guid("ff1ec76c-d338-4325-a031-be7efa230cf5");

        public StylesReference(ServerConnection connection) : base(connection, ReferenceGuid)
        {
        }

        private StylesReference(ParameterGroup group) : base(group) { }

        public new StyleTypes Classes => base.Classes as StyleTypes;

        /// <summary>
        /// Finds a scheme element style by a key that is either an object Guid or an exact style
        /// name; returns null for an empty key, a missing reference or no match.
        /// </summary>
        internal static SchemeElementStyleObject FindSchemeElementStyleObject(ServerConnection connection, string styleKey)
        {
            if (String.IsNullOrEmpty(styleKey)) return null;
            // The reference may be absent from the catalogue, or of another type, so both cases
            // end in null instead of an exception.
            StylesReference styleReference = connection.ReferenceCatalog.Find(ReferenceGuid)?.CreateReference() as StylesReference;
            if (styleReference == null) return null;
            // Loads objects only when nothing is loaded yet, which avoids reloading on every
            // lookup.
            if (styleReference.Objects.CountLoaded == 0) styleReference.Objects.Load();

            // A key that parses as a Guid is treated only as an id, and the name is never tried,
            // so a style whose name looks like a Guid cannot be found by name.
            if (Guid.TryParse(styleKey, out Guid objId))
                return styleReference.Find(objId) as SchemeElementStyleObject;

            ParameterInfo parameter = styleReference.ParameterGroup[StylesReferenceObject.FieldKeys.Name];
            using (Filter filter = new Filter(styleReference.ParameterGroup))
            {
                filter.Terms.AddTerm(parameter, ComparisonOperator.Equal, styleKey);

                // At most one object is fetched; a match of another style kind gives null even if
                // a scheme style has the same name.
                return styleReference.Find(filter, 1).OfType<SchemeElementStyleObject>().FirstOrDefault();
            }
        }

        /// <summary>
        /// Представляет фабрику создания экземпляров <see cref="StylesReference"/>.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<StylesReference, StyleTypes>
        {
            /// <summary>
            /// Создает новый экземпляр <see cref="StylesReference.Factory"/>.
            /// </summary>
            public Factory()
            {
            }

            /// <summary>
            /// Возвращает признак "статичности" создаваемого ссылочного справочника.
            /// </summary>
            public override bool IsStatic => true;

            /// <summary>
            /// Создает новый экземпляр ссылочного справочника.
            /// </summary>
            /// <param name="masterGroup">Группа параметров ссылочного справочника.</param>
            /// <returns>Новый объект ссылочного справочника.</returns>
            public override StylesReference CreateReference(ParameterGroup masterGroup)
            {
                return new StylesReference(masterGroup);
            }

            /// <summary>
            /// Создает иерархию классов ссылочного справочника.
            /// </summary>
            /// <param name="masterGroup">Группа параметров ссылочного справочника.</param>
            /// <returns>Новая иерархия классов ссылочного справочника.</returns>
            public override StyleTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new StyleTypes(masterGroup);
            }
        }

        /// <summary>
        /// Picks the object type from the class; scheme element is checked first, so a class
        /// inheriting both kinds becomes a scheme element style.
        /// </summary>
        protected override StylesReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            // A class outside the style hierarchy yields null, but a style class of neither known
            // kind throws.
            if (!(classObject is StyleType style))
                return null;

            if (style.IsSchemeElementStyle)
                return new SchemeElementStyleObject(this);

            // Process monitor styles (ProcessMonitorStyleObject) are another version's style-set
            // model, left out of this build, so they throw too.
            throw new NotSupportedException();
        }
    }
}
