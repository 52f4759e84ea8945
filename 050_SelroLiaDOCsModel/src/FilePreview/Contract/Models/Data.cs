/*
 * Defines the data contracts exchanged with the CAD service: fragments, connectors, local
 * coordinate systems, points, fragment properties, plugin REST calls and 3D quality-check results.
 * Each abstract base lists its subtypes with KnownType, so a member or list typed as the base can
 * carry any of them. Every member uses EmitDefaultValue = false, so nulls, zeros and false values
 * are left out of the message and read back as defaults. Base members take the low orders, and
 * members added by a subtype start at 10, which leaves room between the levels.
 */
#region Using Directives

using System.Runtime.Serialization;

using SelroLia.DOCs.Model.FilePreview.CADService;

#endregion

namespace SelroLia.DOCs.Model.FilePreview.Contract.Models
{
    /// <summary>
    /// Фрагмент документа.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Fragment2DData))]
    [KnownType(typeof(Fragment3DData))]
    public abstract class FragmentData
    {
        /// <summary>
        /// Name and UniqueId are shared by both fragment kinds; the subtypes add no members, so on
        /// the wire only the type tells 2D from 3D.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual string Name { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual string UniqueId { get; set; }
    }

    /// <summary>
    /// Фрагмент чертежа.
    /// </summary>
    [DataContract]
    public class Fragment2DData : FragmentData
    {
    }

    /// <summary>
    /// 3D фрагмент.
    /// </summary>
    [DataContract]
    public class Fragment3DData : FragmentData
    {
    }

    /// <summary>
    /// Коннектор документа.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Connector2DData))]
    [KnownType(typeof(Connector3DData))]
    public abstract class ConnectorData
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual string Name { get; set; }

        /// <summary>
        /// A connector with a null UniqueId arrives without that element; the reader sees null.
        /// </summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual string UniqueId { get; set; }
    }

    /// <summary>
    /// Коннектор чертежа: вектор от начального узла к конечному.
    /// </summary>
    [DataContract]
    public class Connector2DData : ConnectorData
    {
        /// <summary>
        /// Start and end are declared as Point2DData, whose KnownType also lets a Point3DData be
        /// sent here.
        /// </summary>
        [DataMember(Order = 10, EmitDefaultValue = false)]
        public virtual Point2DData StartNode { get; set; }

        [DataMember(Order = 11, EmitDefaultValue = false)]
        public virtual Point2DData EndNode { get; set; }
    }

    /// <summary>
    /// 3D коннектор: его система координат.
    /// </summary>
    [DataContract]
    public class Connector3DData : ConnectorData
    {
        /// <summary>
        /// A null LCS is left out of the message, and the reader then gets null rather than an
        /// empty coordinate system.
        /// </summary>
        [DataMember(Order = 10, EmitDefaultValue = false)]
        public virtual LcsData Lcs { get; set; }
    }

    /// <summary>
    /// Локальная система координат: начало и направления осей.
    /// </summary>
    [DataContract]
    public class LcsData
    {
        /// <summary>
        /// The LCS carries its own name and id, apart from those of any connector that holds it.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual string Name { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual string UniqueId { get; set; }

        /// <summary>
        /// Origin and the three axis points are all Point3DData; any one left null reads back as
        /// null.
        /// </summary>
        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual Point3DData Origin { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual Point3DData PointX { get; set; }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual Point3DData PointY { get; set; }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        public virtual Point3DData PointZ { get; set; }
    }

    /// <summary>
    /// Точка на плоскости.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Point3DData))]
    public class Point2DData
    {
        /// <summary>
        /// A coordinate of exactly 0 is not written and reads back as 0, so a point at (0, 5)
        /// travels with only its Y element.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual double X { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual double Y { get; set; }
    }

    /// <summary>
    /// Точка в пространстве.
    /// </summary>
    [DataContract]
    public class Point3DData : Point2DData
    {
        /// <summary>
        /// Z takes order 10, after the base's X and Y. A Point3DData sent where a Point2DData is
        /// declared keeps its Z because of the KnownType on the base.
        /// </summary>
        [DataMember(Order = 10, EmitDefaultValue = false)]
        public virtual double Z { get; set; }
    }

    /// <summary>
    /// Свойство фрагмента.
    /// </summary>
    [DataContract]
    [KnownType(typeof(RealPropertyData))]
    [KnownType(typeof(IntPropertyData))]
    [KnownType(typeof(TextPropertyData))]
    public abstract class PropertyData
    {
        /// <summary>
        /// Each subtype adds a Value at order 10, and the kind of value is fixed by which subtype
        /// is sent.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual string Name { get; set; }
    }

    /// <summary>
    /// Вещественное свойство.
    /// </summary>
    [DataContract]
    public class RealPropertyData : PropertyData
    {
        [DataMember(Order = 10, EmitDefaultValue = false)]
        public virtual double Value { get; set; }
    }

    /// <summary>
    /// Целое свойство.
    /// </summary>
    [DataContract]
    public class IntPropertyData : PropertyData
    {
        /// <summary>
        /// An integer value of 0 is not sent and reads back as 0.
        /// </summary>
        [DataMember(Order = 10, EmitDefaultValue = false)]
        public virtual int Value { get; set; }
    }

    /// <summary>
    /// Текстовое свойство.
    /// </summary>
    [DataContract]
    public class TextPropertyData : PropertyData
    {
        [DataMember(Order = 10, EmitDefaultValue = false)]
        public virtual string Value { get; set; }
    }

    /// <summary>
    /// Запрос к REST-сервису плагина CAD.
    /// </summary>
    [DataContract]
    public class RestRequestData
    {
        /// <summary>
        /// Request id, payload and format are all plain strings; a null one is left out.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual string Id { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual string Data { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual string Format { get; set; }
    }

    /// <summary>
    /// Ответ REST-сервиса плагина CAD.
    /// </summary>
    [DataContract]
    public class RestResponseData
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual string Data { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual string Format { get; set; }

        /// <summary>
        /// The status is omitted when it holds the enum's zero value, and it reads back as that
        /// value.
        /// </summary>
        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual RestResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Результат одной проверки анализа качества 3D модели.
    /// </summary>
    [DataContract]
    public class QualityAnalysisResult
    {
        /// <summary>
        /// A State equal to the enum's zero value is not written and reads back unchanged.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual QualityAnalysisState State { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual string FullMessage { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual string ShortMessage { get; set; }

        /// <summary>
        /// False is omitted, so a check that cannot be fixed arrives without this element.
        /// </summary>
        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual bool IsFixable { get; set; }
    }
}
