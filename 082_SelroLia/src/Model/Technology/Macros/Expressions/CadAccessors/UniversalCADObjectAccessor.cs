using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;

using SelroLia.Model.Technology.References;
using CADObject = SelroLia.Model.Technology.References.CADObject;
using SelroLia.Model.Technology.Common.Services;

namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
	/// <summary>
	/// Типизированный прокси для доступа к переменным идентифицируемых объектов из ЧПУ и ТП
	/// </summary>
	public class UniversalCADObjectAccessor : AccessorBase
	{
		private readonly ServerConnection _connection;
		private readonly ReferenceObject _referenceObject;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="referenceObject">Объект справочника для построения пути к файлу для которого необходимо получить значения параметров</param>
		/// <param name="connection">Соединение с сервером</param>
		public UniversalCADObjectAccessor(ReferenceObject referenceObject, ServerConnection connection)
			: base(connection)
		{
			_connection = connection;
			_referenceObject = referenceObject;
		}

		/// <summary>
		/// Возвращает типизированный прокси для доступа к переменным идентифицируемого объекта
		/// </summary>
		/// <param name="name">Имя объекта</param>
		/// <param name="source">Источник объекта (например, имя файла)</param>
		/// <returns>Типизированный прокси для доступа к переменным идентифицируемого объекта</returns>
		public object this[string name, string source]
		{
			get
			{
				// The visitor walks the technology element to resolve the source into a file; a
				// null result means the source could not be resolved, and the indexer then yields
				// null rather than throwing.
				var visitor = new SketchVisitor(Connection, source);
				((References.TechnologyElements.TechnologyElement)_referenceObject).Accept(visitor);
				var targetSrc = visitor.Result;
				if (targetSrc is null)
				{
					return null;
				}

                CadDocumentDataProvider dataProvider = CadDocumentDataProvider.Create(_connection, targetSrc);
                // The object is looked up by name inside the resolved file, and its property list
                // may be null, in which case the proxy is built with an empty collection.
                CadObjectDto object2D = dataProvider.FindCadObject(targetSrc.LocalPath, name);
                // A name that matches no object in the file yields null as well.
                if (object2D == null)
                {
                    return null;
                }

                CADObjectPropertiesInfoCollection properties = new CADObjectPropertiesInfoCollection();

                if (object2D.Properties != null)
                {
                    foreach (CadObjectPropertyDto p in object2D.Properties)
                    {
                        // Property and subtype codes are cast straight to the CAD enums, so both
                        // sides must keep matching numeric values.
                        var v = new CADObjectPropertyInfo(p.Name, p.Description, (CADObjectPropertiesTypes)p.DataType);
                        v.MeasureUnit = p.MeasureUnit;
                        v.Value = p.Value;
                        properties.Add(v);
                    }
                }

                var objInfo = new CADObjectInfo(object2D.DocumentFileName, object2D.SearchString, (CADObjectTypes)object2D.SubType, object2D.DisplayName,
                                                object2D.ObjectName, object2D.ObjectId, properties);
                // The data provider is handed to the proxy so later property reads go back to the
                // same document.
                return new CADObject(objInfo, dataProvider);            
            }
		}

		/// <summary>
		/// Returning null gives this remoted object an unlimited lease, so script callers across
		/// the domain boundary never see it expire.
		/// </summary>
		public override object InitializeLifetimeService() => null;
	}
}
