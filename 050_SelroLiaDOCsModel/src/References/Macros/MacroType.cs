using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Macros
{
    /// <summary>
    /// Тип объекта, хранимого в справочнике типов "Макросы"
    /// </summary>
    public class MacroType : ClassObject
    {
        /// <summary>
        /// Instances are created only by MacroTypes.CreateClassObject.
        /// </summary>
        internal MacroType(MacroTypes owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Тип объекта Макрос
        /// </summary>
        public bool IsMacro => IsInherit(MacroTypes.Keys.Macro);

        /// <summary>
        /// Тип объекта Технологический макрос
        /// </summary>
        public bool IsTechnologyMacro => IsInherit(MacroTypes.Keys.TechnologyMacro);

        /// <summary>
        /// Тип объекта C#-макрос
        /// </summary>
        public bool IsCSharpMacro => IsInherit(MacroTypes.Keys.CSharpMacro);

        /// <summary>
        /// Тип объекта Макрос на языке блок-схем
        /// </summary>
        public bool IsFlowchartMacro => IsInherit(MacroTypes.Keys.FlowchartMacro);
        
        /// <summary>
        /// Тип объекта шаблонный макрос, используемый для реализации расширений рабочего пространства
        /// </summary>
        public bool IsTemplateFlowchartMacro => IsInherit(MacroTypes.Keys.TemplateFlowchartMacro);
    }

    /// <summary>
    /// Классы объектов типа "Макросы"
    /// </summary>
    public class MacroTypes : SpecialClassTree<MacroType>
    {
        /// <summary>
        /// Идентификаторы, соответствующие классам типов объектов в справочнике "Макросы"
        /// </summary>
        public static class Keys
        {
            /// <summary>
            /// Класс типов "Макрос"
            /// </summary>
            public static readonly Guid Macro = new Guid("057ba0d3-d7f8-4850-a109-861ffd420238");
            /// <summary>
            /// Класс типов "Технологический макрос"
            /// </summary>
            public static readonly Guid TechnologyMacro = new Guid("455c082a-19a4-4e1b-b177-7ad157f7a3bc");
            /// <summary>
            /// Класс типов "C#-макрос"
            /// </summary>
            public static readonly Guid CSharpMacro = new Guid("2ce848d8-1418-4896-8bec-768f84ccd3f7");
            /// <summary>
            /// Класс типов "Макрос на языке блок-схем"
            /// </summary>
            public static readonly Guid FlowchartMacro = new Guid("88266795-8C8B-4891-8E3E-A757BEB3F73F");
            /// <summary>
            /// Класс типов "Шаблонный макрос на языке блок-схем"
            /// </summary>
            public static readonly Guid TemplateFlowchartMacro = new Guid("9eaca7c4-ab12-406c-8200-49631b2a02b8");
        }
        
        /// <summary>
        /// These properties return the result of Find for each key, so they can be null if that
        /// class is absent from the tree.
        /// </summary>
        internal MacroTypes(ParameterGroup group) : base(group)
        {
        }

        /// <summary>
        /// Тип объекта Макрос
        /// </summary>
        public MacroType Macro => Find(Keys.Macro);

        /// <summary>
        /// Тип объекта Технологический макрос
        /// </summary>
        public MacroType TechnologyMacro => Find(Keys.TechnologyMacro);

        /// <summary>
        /// Тип объекта C#-Макрос
        /// </summary>
        public MacroType CSharpMacro => Find(Keys.CSharpMacro);

        /// <inheritdoc />
        protected override MacroType CreateClassObject(Guid classGuid)
        {
            // The same MacroType class is used for every guid. Macro kinds are told apart later
            // through the Is* inheritance checks.
            return new MacroType(this);
        }

        /// <summary>
        /// Тип объекта Макрос на языке блок-схем
        /// </summary>
        public MacroType FlowchartMacro => Find(Keys.FlowchartMacro);
        
        /// <summary>
        /// Тип объекта шаблонный макрос, используемый для реализации расширений рабочего пространства
        /// </summary>
        public MacroType TemplateFlowchartMacro => Find(Keys.TemplateFlowchartMacro);
    }
}
