/*
 * Finds the sketch file that a parameter expression's source string points to for a given
 * technological object. A caller builds the visitor with a connection and source string, passes it
 * to an element's Accept, then reads Result. Each supported Visit overload first checks whether
 * the source exactly equals a fixed sketch text, walking up through Operation and Process where
 * needed. Any other accepted source is split on '$': the last two parts give a document GUID and a
 * prototype flag for a file lookup. Null elements leave Result unchanged, and structure elements
 * and group objects throw.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Common.Adapters;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.Common.Services;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.Macros.Expressions
{
    /// <summary>
    /// Класс посетител, для получения связанного с передаваемым объектом чертежа.
    /// </summary>
    class SketchVisitor : Common.Interfaces.ITechnologicalObjectsVisitor
    {
        #region Private Fields

        /// <summary>
        /// Текущий сервер-редакцию документов DOCs. 
        /// </summary>
        readonly SelroLia.DOCs.Model.ServerConnection _connection;

        /// <summary>
        /// Источник получения чертежа.
        /// </summary>
        readonly string _source;
        #endregion

        #region Constructor

        /// <summary>
        /// Создает новый экземпляр класса <see cref="SketchVisitor"/>.
        /// </summary>
        /// <param name="connection">Текущий сервер-редакцию документов DOCs.</param>
        /// <param name="source">Источник получения чертежа.</param>
        public SketchVisitor(SelroLia.DOCs.Model.ServerConnection connection, string source)
        {
            // Used only by GetFileObjectFromSourceString to build the FileReference for GUID
            // lookups.
            _connection = connection;
            _source = source;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Объект чертежа, полученный в результате посещения определенного элемента.
        /// </summary>
        public SelroLia.Model.Technology.Common.Interfaces.IFileObject Result { get; private set; }

        #endregion

        #region ITechnologicalObjectsVisitor

        public void Visit(PieceSelectionObject pieceSelection)
        {
            if (pieceSelection == null)
            {
                return;
            }

            #region ЭскизВыборуЗаготовки

            // Only an exact match selects the piece-selection sketch; every other source is
            // treated as a '$'-separated reference string.
            if (_source.Equals(Texts.SketchOfPieceSelection))
            {
                Result = new FileObjectAdapter(pieceSelection.SketchFile);
                return;
            }
            #endregion

            FileObject sketch = GetFileObjectFromSourceString(_source);
            Result = new FileObjectAdapter(sketch);
        }

        public void Visit(StructureTechnologicalElement technologicalElement)
        {
            // Structure elements have no sketch to resolve, so any request through them fails
            // instead of leaving Result empty.
            throw new NotSupportedException();
        }

        public void Visit(StructuredGroupDSE structuredGroup)
        {
            throw new NotSupportedException();
        }

        public void Visit(StructuredTechnologicalProcess techProcess)
        {
            if (techProcess == null)
            {
                return;
            }

            #region TechProcess

            // An exact match returns the process's own sketch, while a source that merely contains
            // this text is parsed as a reference string below.
            if (_source.Equals(Texts.SketchOfTechProcess))
            {
                Result = new FileObjectAdapter(techProcess.SketchFile);
                return;
            }
            else if (!_source.Contains(Texts.SketchOfTechProcess))
            {
                // A process can only answer sources that mention its own sketch; references to
                // operation or step sketches cannot be resolved from it.
                throw new NotSupportedException(Messages.TechProcessParametersNeedTechProcessSketch);
            }

            FileObject sketch = GetFileObjectFromSourceString(_source);
            Result = new FileObjectAdapter(sketch);

            #endregion
        }

        public void Visit(StructuredTechnologicalOperation operation)
        {
            if (operation == null)
            {
                return;
            }

            #region Operation
            
            // An operation can reach its parent process's sketch and its own sketch; exact matches
            // are checked before any substring test.
            if (_source.Equals(Texts.SketchOfTechProcess))
            {
                Result = new FileObjectAdapter(operation.Process.SketchFile);
                return;
            }
            else if (_source.Equals(Texts.SketchOfOperation))
            {
                Result = new FileObjectAdapter(operation.SketchFile);
                return;
            }
            else if (!_source.Contains(Texts.SketchOfTechProcess) && !_source.Contains(Texts.SketchOfOperation) && !_source.Contains(Texts.CompositionObject))
            {
                // Composition-object sources are also let through here so they can reach the
                // reference-string parsing below.
                throw new NotSupportedException(Messages.TechProcessParametersNeedTechProcessSketch);
            }

            FileObject sketch = GetFileObjectFromSourceString(_source);
            Result = new FileObjectAdapter(sketch);

            #endregion
        }

        public void Visit(StructuredTechnologicalStep step)
        {
            if (step == null)
            {
                return;
            }

            #region Step
            
            // A step can reach the sketches of its process, its operation and itself, in that
            // order of checks.
            if (_source.Equals(Texts.SketchOfTechProcess))
            {
                Result = new FileObjectAdapter(step.Operation.Process.SketchFile);
                return;
            }
            else if (_source.Equals(Texts.SketchOfOperation))
            {
                Result = new FileObjectAdapter(step.Operation.SketchFile);
                return;
            }
            else if (_source.Equals(Texts.SketchOfStep))
            {
                Result = new FileObjectAdapter(step.SketchFile);
                return;
            }

            // No containment check is made for steps, so any other source goes straight to parsing
            // and must be a valid reference string.
            FileObject sketch = GetFileObjectFromSourceString(_source);
            Result = new FileObjectAdapter(sketch);

            #endregion
        }

        #endregion

        #region Support Methods

        /// <summary>
        /// Получить объект чертежа, привязанный к обозначенному элементу.
        /// </summary>
        /// <param name="source">Наименование объекта, у которого нужно получить объект-чертёж.</param>
        /// <returns>Объект-чертеж.</returns>
        private FileObject GetFileObjectFromSourceString(string source)
        {
            // For a source such as "A$<guid>$true", splitting gives ["A", "<guid>", "true"], so
            // the GUID is second to last and the flag is last. Fewer than two parts makes the
            // indexing throw.
            string[] strings = source.Split(new char[] { '$' }, StringSplitOptions.RemoveEmptyEntries);
            Guid docId = Guid.Parse(strings[strings.Length - 2]);

            FileReference fileReference = new FileReference(_connection);
            FileObject obj = (FileObject)fileReference.Find(docId);
            // The flag is parsed only when the first lookup finds nothing, because the && stops
            // early; if it is "true", the lookup switches to the prototypes reference.
            if (obj == null && bool.Parse(strings[strings.Length - 1]))
            {
                fileReference = (FileReference)fileReference.Prototypes;
            }

            // The lookup runs again, either in the prototypes reference or in the same reference
            // as before, and may still return null.
            return (FileObject)fileReference.Find(docId);
        }

        #endregion


    }
}
