/*
 * Exposes the sketch, the piece drawing, the two parameter collections and parameter creation of a
 * piece-selection accessor as extension methods. Each method casts the accessor to ВыборЗаготовки
 * and reads, sets or calls the matching member of that type.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;

namespace SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions
{
    internal static class PieceSelectionAccessorExtensions
    {
        public static ObjectAccessor GetSketch(this PieceSelectionAccessor technologicalObject)
        {
            var culture = AccessorManager.Culture;
            return ((ВыборЗаготовки)technologicalObject).Эскиз;
        }
        public static ObjectAccessor GetPieceDrawing(this PieceSelectionAccessor technologicalObject)
        {
            var culture = AccessorManager.Culture;
            return ((ВыборЗаготовки)technologicalObject).ЧертежЗаготовки;
        }
        public static IEnumerable<TechnologicalParameterAccessor> GetParameters( this PieceSelectionAccessor technologicalObject)
        {
            var culture = AccessorManager.Culture;
            return ((ВыборЗаготовки)technologicalObject).Параметры;
        }
        public static IEnumerable<TechnologicalParameterAccessor> GetPieceParameters(this PieceSelectionAccessor technologicalObject)
        {
            var culture = AccessorManager.Culture;
            return ((ВыборЗаготовки)technologicalObject).ПараметрыЗаготовки;
        }
        /// <summary>
        /// The as-cast yields null for any value whose runtime type is not Объект, including null
        /// itself, so passing another kind of accessor clears the piece drawing rather than
        /// failing.
        /// </summary>
        public static void SetPieceDrawing(this PieceSelectionAccessor technologicalObject, ObjectAccessor value)
        {
            var culture = AccessorManager.Culture;
            ((ВыборЗаготовки)technologicalObject).ЧертежЗаготовки = value as SelroLia.DOCs.Model.Macros.ObjectModel.Объект;
        }
        /// <summary>
        /// The prototype is converted by TechnologicalParameterAccessorExtensions.CastToRu before
        /// it reaches СоздатьПараметр.
        /// </summary>
        public static TechnologicalParameterAccessor CreateParameter( this PieceSelectionAccessor technologicalObject, ObjectAccessor prototype)
        {
            var culture = AccessorManager.Culture;
            return ((ВыборЗаготовки)technologicalObject).СоздатьПараметр(TechnologicalParameterAccessorExtensions.CastToRu(prototype));
        }
        /// <summary>
        /// Same conversion as CreateParameter, but the call goes to СоздатьПараметрЗаготовки
        /// instead of СоздатьПараметр.
        /// </summary>
        public static TechnologicalParameterAccessor CreatePieceParameter(this PieceSelectionAccessor technologicalObject, ObjectAccessor prototype)
        {
            var culture = AccessorManager.Culture;
            return ((ВыборЗаготовки)technologicalObject).СоздатьПараметрЗаготовки(TechnologicalParameterAccessorExtensions.CastToRu(prototype));
        }
    }
}
