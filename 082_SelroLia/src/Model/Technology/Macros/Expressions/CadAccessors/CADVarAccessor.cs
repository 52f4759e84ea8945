using System;
using System.Linq;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology;
using SelroLia.Model.Technology.Common.Services;
using SelroLia.Model.Technology.MacrosLibrary;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    /// <summary>
    /// Класс для обращения к значениям CAD-переменным (в скетчах) выбранной технологичесой детали
    /// (через вызов фибера ИССЛЕДОВАТЬ)
    /// </summary>
    public class CADVarAccessor : AccessorBase
    {
        /// <summary>
        /// This is cast to TechnologyElement on each read, so it must be one. Any other type throws
        /// InvalidCastException.
        /// </summary>
        private readonly ReferenceObject _referenceObject;

        public CADVarAccessor(ReferenceObject referenceObject, ServerConnection connection) : base(connection)
        {
            _referenceObject = referenceObject;
        }

        /// <summary>
        ///
        /// Индексатор ReferenceObject.Деталь.Переменные[Имя],
        /// ReferenceObject - Технологическая деталь или зависимый объект технологической детали,
        /// Имя - имя CAD-переменной
        ///
        /// </summary>
        /// <param name="varName">Имя CAD-переменной</param>
        /// <param name="source">
        /// Источник скетчей. Возможные переменные, являющиеся константами, с пояснительными комментариями
        ///     "Спецификация ТД" = ExtendedParameters.STDSource
        ///     "Спецификация СБ" = ExtendedParameters.ASSource
        ///     "Спецификация ТП" = ExtendedParameters.BOSource
        ///     "Исполнение"      = ExtendedParameters.FASource
        /// </param>
        /// <returns>Значение CAD-переменной</returns>
        public DynamicType this[string varName, string source]
        {
            get
            {
                // The visitor walks the element to find the sketch file for the given source. With
                // no file found, the result is null.
                SketchVisitor sketchVisitor = new SketchVisitor(Connection, source);
                ((TechnologyElement)_referenceObject).Accept(sketchVisitor);

                var fileObject = sketchVisitor.Result;
                if (fileObject == null)
                {
                    return null;
                }

                var cadDataManager = CadDocumentDataProvider.Create(Connection, fileObject);

                // Names are matched case-sensitively, and the first match wins.
                var cadVar = cadDataManager.GetVariables(fileObject.LocalPath)
                    .FirstOrDefault(cv => String.Compare(cv.Name, varName) == 0);

                if (cadVar == null)
                {
                    return null;
                }

                // A text "0" or a numeric 0.0 is treated as an unset value and returns null, so a
                // real zero cannot be told apart from a missing variable.
                if (cadVar.IsText && String.Compare(cadVar.TextValue, "0", true) != 0)
                {
                    return cadVar.TextValue;
                }
                else if (cadVar.RealValue != 0.0)
                {
                    return cadVar.RealValue;
                }

                return null;
            }
        }
    }
}
