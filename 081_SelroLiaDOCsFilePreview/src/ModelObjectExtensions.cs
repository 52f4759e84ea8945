/*
 * Turns CAD model objects into the descriptions the preview client uses. CreateCADObjectInfo
 * bundles the file name, search string, CAD type, names, id and property list, while
 * GetSelroLiaCadObject picks a client object class by the object's runtime type and then fills the
 * common fields. Both take the id from SafeGetId and the type from GetCADType, so the two
 * descriptions of one object agree on id and type.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Model;
using SelroLia.Model.Model2D;
using SelroLia.Model.Model3D;

namespace SelroLia.DOCsFilePreview
{
    /// <summary>
    /// Описания объектов CAD для клиента просмотра (CADObjectInfo, CADObject и свойства объекта).
    /// </summary>
    internal static class ModelObjectExtensions
    {
        /// <summary>
        /// Свойства объекта с их типами.
        /// </summary>
        public static CADObjectPropertiesInfoCollection CreatePropertiesInfoCollection(this ModelObject modelObject)
        {
            var collection = new CADObjectPropertiesInfoCollection();
            // Each property keeps its name and description, and its type is narrowed to Integer,
            // Real or Text by GetDataType.
            foreach (ObjectProperty property in modelObject.GetProperties())
                collection.Add(new CADObjectPropertyInfo(property.Name, property.Description, GetDataType(property.Type)));
            return collection;
        }

        /// <summary>
        /// Описание объекта; строка поиска - имя объекта, а без имени - его идентификатор (см. SelroLiaSharedDocument.FindModelObject).
        /// </summary>
        public static CADObjectInfo CreateCADObjectInfo(this ModelObject modelObject)
        {
            // The id is fetched once and used both as the object id and as the search-string
            // fallback.
            uint id = modelObject.SafeGetId();
            // A missing document gives a null file name instead of an exception.
            return new CADObjectInfo(modelObject.Document?.FileName, GetSearchString(modelObject, id), GetCADType(modelObject),
                modelObject.DisplayName, modelObject.Name, id, modelObject.CreatePropertiesInfoCollection())
            {
                Visible = modelObject.Visible,
                HasTable = SelroLiaSharedDocument.HasTable(modelObject),
            };
        }

        /// <summary>
        /// Объект CAD в виде объекта клиента: размер, шероховатость, фрагмент, текст (с таблицей) или общий объект.
        /// </summary>
        public static CADObject GetSelroLiaCadObject(this ModelObject modelObject)
        {
            CADObject result;
            // Checks run in order and the first matching type wins; only fragments carry a GUID,
            // and only rich text carries the table from SelroLiaSharedDocument.
            if (modelObject is Dimension)
                result = new CADDim();
            else if (modelObject is RoughnessSymbol)
                result = new CADRoughness();
            else if (modelObject is Fragment fragment)
                result = new CADFragment { GUID = fragment.GetGuid() };
            else if (modelObject is RichText)
                result = new CADText { Table = SelroLiaSharedDocument.GetTable(modelObject) };
            else
                result = new CADObject();

            // The common fields are set after the class is chosen, so every kind carries the same
            // id, names and CAD type.
            result.ID = modelObject.SafeGetId();
            result.Name = modelObject.Name;
            result.DisplayName = modelObject.DisplayName;
            result.CADType = GetCADType(modelObject);
            return result;
        }

        private static string GetSearchString(ModelObject modelObject, uint id)
            => string.IsNullOrEmpty(modelObject.Name) ? id.ToString() : modelObject.Name;

        private static CADObjectPropertiesTypes GetDataType(ObjectPropertyType type)
        {
            switch (type)
            {
                case ObjectPropertyType.Integer:
                    return CADObjectPropertiesTypes.Integer;
                case ObjectPropertyType.Real:
                    return CADObjectPropertiesTypes.Real;
                default:
                    // Every property type other than Integer and Real, including any added later,
                    // is sent as Text.
                    return CADObjectPropertiesTypes.Text;
            }
        }

        private static CADObjectTypes GetCADType(ModelObject modelObject)
        {
            // The first matching check decides the type, so an object that matches several of
            // these classes gets the earliest one.
            if (modelObject is Dimension)
                return CADObjectTypes.Dimension;
            if (modelObject is RoughnessSymbol)
                return CADObjectTypes.RoughnessSymbol;
            if (modelObject is Fragment)
                return CADObjectTypes.Fragment;
            if (modelObject is Text)
                return CADObjectTypes.Text;
            if (modelObject is Picture)
                return CADObjectTypes.Picture;
            if (modelObject is Variable)
                return CADObjectTypes.Variable;
            if (modelObject is Page)
                return CADObjectTypes.Page;
            if (modelObject is Operation)
                return CADObjectTypes.Operation;
            // Any other object is matched by the name of its GroupType against the CADObjectTypes
            // member names, and becomes Undefined when the parse fails.
            return Enum.TryParse(modelObject.GroupType.ToString(), out CADObjectTypes objectType) ? objectType : CADObjectTypes.Undefined;
        }
    }
}
