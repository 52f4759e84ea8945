using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.Common.Adapters;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.Common.Services;
using SelroLia.Model.Technology.References.TechnologyElements;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    /// <summary>
    /// Класс аксессора к объекту-чертежу.
    /// </summary>
    public class CADObjectAccessor : AccessorBase
    {
        /// <summary>
        /// Объект данные архива, с чертежаом которого необходимо осуществить взаимодействие.
        /// </summary>
        readonly ReferenceObject _referenceObject;

        /// <summary>
        /// Создает новый экземпляр класса <see cref="CADObjectAccessor"/>.
        /// </summary>
        /// <param name="connection">Текущий сервер-редакцию документов DOCs.</param>
        public CADObjectAccessor(ServerConnection connection) 
            : base(connection)
        {
        }

        /// <summary>
        /// Создает новый экземпляр класса <see cref="CADObjectAccessor"/>.
        /// </summary>
        /// <param name="referenceObject">Объект данные архива, с чертежаом которого необходимо осуществить взаимодействие.</param>
        /// <param name="connection">Текущий сервер-редакцию документов DOCs.</param>
        public CADObjectAccessor(ReferenceObject referenceObject, ServerConnection connection ) 
            : base(connection)
        {
            // The reference object must be a TechnologyElement, because the indexer casts it. The
            // single-argument constructor leaves it null.
            _referenceObject = referenceObject;
        }

        /// <summary>
        /// Доступ по имени параметра к объекту-чертежу.
        /// </summary>
        /// <param name="name">Имя параметра чертежа.</param>
        /// <param name="source">Источник получения чертежа.</param>
        /// <returns>Аксессор к чертежу.</returns>
        public object this[string name, string source]
        {
            get
            {
                if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(source))
                {
                    return null;
                }

                // The visitor chooses the sketch from the element type and the source. Unsupported
                // element kinds throw NotSupportedException.
                SketchVisitor visitor = new SketchVisitor(Connection, source);
                ((TechnologyElement)(object)_referenceObject).Accept(visitor);
                IFileObject sketch = visitor.Result;
                if(sketch == null)
                {
                    return null;
                }

                // The file object is fetched lazily through the delegate, only when the receiver
                // needs it.
                SelroLia.Technology.References.CADValuesReceiver valuesReceiver = new CADValuesReceiver(CadDocumentDataProvider.Create(Connection, sketch), () => sketch.GetCoreObject() as SelroLia.DOCs.Model.References.Files.FileObject);
                // The implicit conversion gives null for a missing object or an unregistered CAD
                // type.
                BaseCADObjectParameterAccessor cadObject = (BaseCADObjectParameterAccessor)valuesReceiver.GetCADObject(name);
                if (cadObject == null)
                {
                    return null;
                }

                // The receiver is attached so that the dimension text can resolve {variable}
                // substitutions.
                cadObject.CADValuesReceiver = valuesReceiver;
                return cadObject;
            }
        }
    }
}
