/*
 * Reads a measured value from the CAD document that belongs to a technology element. The indexer
 * checks its arguments, then finds the document by having the element accept a SketchVisitor for
 * the given source. It then gets a data provider for that file and asks the provider for the
 * measure.
 */
using System;
using System.IO;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology;
using SelroLia.Model.Technology.Common.Services;
using SelroLia.Model.Technology.MacrosLibrary;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    public class MeasureAccessor : AccessorBase
    {
        private readonly ReferenceObject _referenceObject;

        public MeasureAccessor(ReferenceObject referenceObject, ServerConnection connection) : base(connection)
        {
            _referenceObject = referenceObject;
        }

        /// <summary>
        /// A missing parameter name or source is returned as a localized message value, not raised
        /// as an error. No document or no provider gives null, and a missing measure throws
        /// FileNotFoundException. The wrapped object must be a TechnologyElement for the visitor
        /// call to succeed.
        /// </summary>
        public DynamicType this[string searchString, string measuredParameter, string source]
        {
            get
            {
                if (String.IsNullOrEmpty(measuredParameter))
                {
                    return Messages.NameOfMeasuredParameterHasNotBeenSpecified;
                }

                if (String.IsNullOrEmpty(source))
                {
                    return Messages.SourceHasNotBeenSpecified;
                }

                // интерпретируем источник и получаем по нему подходящий документ
                SketchVisitor sketchVisitor = new SketchVisitor(Connection, source);
                ((TechnologyElement)_referenceObject).Accept(sketchVisitor);

                // The visitor's Result stays null when it finds no document for the source.
                var fileObject = sketchVisitor.Result;
                if (fileObject == null)
                {
                    return null;
                }
                var cadDataProvider = CadDocumentDataProvider.Create(Connection, fileObject);
                if (cadDataProvider == null)
                {
                    return null;
                }
                // searchString must not be null. It is split on '$' and empty pieces are dropped,
                // so "A$B$$C" becomes "A", "B", "C".
                var searchStrings = searchString.Split(new[] {'$'}, StringSplitOptions.RemoveEmptyEntries);
                var cadMeasure = cadDataProvider.GetCadMeasure(fileObject.LocalPath, searchStrings, measuredParameter);
                if (cadMeasure == null)
                {
                    throw new FileNotFoundException(Messages.FileMissing);
                }
                // When a unit is present, the result joins nominal and unit with '$', so nominal
                // 25 and unit "mm" give "25$mm". Otherwise the nominal is returned as it is.
                if (!String.IsNullOrEmpty(cadMeasure.Unit))
                {
                    return String.Format("{0}${1}", cadMeasure.Nominal, cadMeasure.Unit);
                }
                return cadMeasure.Nominal;
            }
        }
    }
}
