/*
 * Entry point of the styles reference. Its Factory builds the reference and its StyleTypes class
 * tree and names the links to load. CreateReferenceObjectForClass turns each class into the
 * matching style object class. Instances come only through the Factory, since the constructor is
 * private.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
namespace SelroLia.DOCs.References.Styles
{
	public class StylesReference : SpecialReference<StyleReferenceObject>
	{
				/// <summary>
				/// Same GUID as StyleTypes.Keys.StyleReferenceObject.
				/// </summary>
				public static readonly Guid ReferenceId = new Guid("ddafd37c-49e2-42ca-b0ea-ba56d32847e6");
		
		private StylesReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}
		
		public StyleTypes Classes
		{
			get
			{
				return (StyleTypes)base.Classes;
			}
		}
        /// <summary>
        /// Создать ссылочный объект.
        /// </summary>
        /// <param name="classObject"></param>
        /// <returns></returns>
        protected override StyleReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            // Anything that is not a StyleType yields null instead of an object.
            var type = classObject as StyleType;
            if (type == null)
            {
                return null;
            }
            // The checks run in this order and the first flag that holds decides, so a type for
            // which several hold gets the earliest class. Example: a type with both
            // IsStyleRoadMapElementObject and IsStyleObject true becomes a
            // StyleRoadMapElementObject. A StyleType that matches none falls through to a plain
            // StyleReferenceObject.
            if (type.IsStyleRoadMapElementObject)
            {
                return new StyleRoadMapElementObject(this);
            }
            if (type.IsStyleObject)
            {
                return new StyleElementObject(this);
            }
            if (type.IsStyleLinkObject)
            {
                return new StyleLinkObject(this);
            }
            if (type.IsStyleChartObject)
            {
                return new StyleChartObject(this);
            }
            if (type.IsStyleHighlightedDateObject)
            {
                return new StyleHighlightedDateObject(this);
            }
            if (type.IsStyleLabelObject)
            {
                return new StyleLabelObject(this);
            }
            if (type.IsResourceUsagesOrderStyleObject)
            {
                return new ResourceUsagesOrderStyleObject(this);
            }
            if (type.IsGroupUsedStyleObject)
            {
                return new GroupUsedStyleObject(this);
            }
            if (type.IsStyleReferenceObject)
            {
                return new StyleReferenceObject(this);
            }
            if (type.IsStyleResourcesObject)
            {
                return new StyleResourcesObject(this);
            }
            return new StyleReferenceObject(this);
        }
        /// <summary>
        /// Hides the inherited Factory member with new and binds StylesReference to StyleTypes for
        /// the generic base.
        /// </summary>
        public new class Factory : SpecialReferenceFactory<StylesReference, StyleTypes>
        {
            /// <summary>
            /// Загружает необходимые параметры для работы системы.
            /// </summary>
            /// <param name="settings"> Параметры загрузки объектов.</param>
            /// <param name="oneToOneLink">Признак связи типов 1:1.</param>
            public override void LoadRequiredParameters(LoadSettings settings, bool oneToOneLink)
            {
                // Requests all parameters, then checks the three relations declared in
                // StyleReferenceObject.RelationKeys, including the planning category link that
                // StyleResourcesObject reads.
                settings.AddAllParameters();
                settings.CheckLink(StyleReferenceObject.RelationKeys.StyleElementHighlightedDateTypes, false);
                settings.CheckLink(StyleReferenceObject.RelationKeys.StyleHighlightedDateHighlightedDateTypes, false);
                settings.CheckLink(StyleReferenceObject.RelationKeys.PlanningCategory, false);
            }
            internal Factory()
            {
            }
            /// <summary>
            /// Создает ссылку типа <see cref="T:SelroLia.DOCs.References.Styles.StylesReference" />
            /// </summary>
            /// <param name="masterGroup">Объект <see cref="T:SelroLia.DOCs.Model.Structure.ParameterGroup" /> содержащий параметр для указанной ссылки.</param>
            /// <returns>Объект <see cref="T:SelroLia.DOCs.References.Styles.StylesReference" />созданный на основе указанного параметра</returns>
            public override StylesReference CreateReference(ParameterGroup masterGroup)
            {
                // The only path to the private constructor.
                return new StylesReference(masterGroup);
            }
            /// <summary>
            /// Создает объект дерева классов типа <see cref="T:SelroLia.DOCs.References.Styles.StyleTypes" />
            /// </summary>
            /// <param name="masterGroup">Объект <see cref="T:SelroLia.DOCs.Model.Structure.ParameterGroup" /> содержащий параметр для указанной ссылки.</param>
            /// <returns>Объект <see cref="T:SelroLia.DOCs.References.Styles.StyleTypes" />созданный на основе указанного параметра</returns>
            public override StyleTypes CreateClassTree(ParameterGroup masterGroup)
            {
                // Supplies the tree that the Classes property expects, since that property casts
                // base.Classes to StyleTypes.
                return new StyleTypes(masterGroup);
            }
        }
	}
}
