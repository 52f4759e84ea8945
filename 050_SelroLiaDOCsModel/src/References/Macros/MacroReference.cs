/*
 * Chooses a concrete Macro subclass for each macro type and looks macros up by id or by name.
 * Factory builds the reference and its MacroTypes class tree, and its load settings always include
 * the master parameter group and the AdditionalFiles relation. Lookup by name tries the string as
 * a Guid first and falls back to an equality filter on the Name field. The synchronous and
 * asynchronous lookups take the same steps.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Macros
{
	using Resources = SelroLia.DOCs.Resources;
    /// <summary>
    /// Справочник "Макросы"
    /// </summary>
    public class MacroReference : SpecialReference<Macro>
    {
        /// <summary>
        /// Plugs the reference and its MacroTypes class tree into the generic special-reference
        /// factory and reports the reference as static.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<MacroReference, MacroTypes>
        {
            public override MacroReference CreateReference(ParameterGroup masterGroup)
            {
                return new MacroReference(masterGroup);
            }

            public override MacroTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new MacroTypes(masterGroup);
            }

            public override bool IsStatic => true;

            /// <summary>
            /// Every load adds the master parameter group and checks the AdditionalFiles relation,
            /// which Macro.GetAdditionalFiles reads and Macro.OnLinkChanged watches.
            /// </summary>
            public override void LoadRequiredParameters(LoadSettings settings, bool oneToOneLink)
            {
                settings.AddGroup(settings.MasterGroup);
                settings.CheckLink(Macro.RelationKeys.AdditionalFiles, false);
            }
        }
        
        /// <summary>
        /// Все классы типов макросов
        /// </summary>
        public new MacroTypes Classes => (MacroTypes)base.Classes;
        
        private MacroReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        /// <summary>
        /// Получает экземпляр справочника "Макросы"
        /// </summary>
        [Obsolete("Use ServerConnection.References.Macros")]
        public static MacroReference Instance => ServerGateway.Connection.References.Macros;
        
        /// <summary>
        /// Возвращает макрос для указанного класса.
        /// </summary>
        protected override Macro CreateReferenceObjectForClass(ClassObject classObject)
        {
            // The order of the checks decides the subclass. A type that passes both the template
            // and flowchart checks becomes a TemplateFlowchartMacro. A type that passes none of
            // the three becomes a plain CodeMacro.
            var type = (MacroType)classObject;

            if (type.IsTemplateFlowchartMacro)
            {
                return new TemplateFlowchartMacro(this);
            }
            
            if (type.IsFlowchartMacro)
            {
                return new FlowchartMacro(this);
            }

            if (type.IsTechnologyMacro)
            {
                return new TechnologyMacro(this);
            }

            return new CodeMacro(this);
        }

        /// <inheritdoc />
        protected override bool ValidateNewReferenceObject(ReferenceObject prototype, ReferenceObject parentObject, ClassObject classObject, bool throwOnError, bool? parentObjectExists = null)
        {
            // Outside prototype mode, no object of a template flowchart type may be created here.
            // throwOnError decides whether the caller gets an ArgumentException or just false.
            // Other types go on to the base checks.
            if (!PrototypeMode && ((MacroType)classObject).IsTemplateFlowchartMacro)
            {
                if (throwOnError)
                {
                    throw new ArgumentException(
                        string.Format(Resources.Strings.Messages.WrongContainsInRootTypeInCreatngWarning, classObject),
                        nameof(classObject));
                }

                return false;
            }

            return base.ValidateNewReferenceObject(prototype, parentObject, classObject, throwOnError, parentObjectExists);
        }

        /// <summary>
        /// Возвращает макрос по идентификатору
        /// </summary>
        /// <param name="guid">Идентификатор</param>
        [Obsolete("Use Find(Guid guid)")]
        public Macro GetMacro(Guid guid)
        {
            return Find(guid);
        }

        /// <summary>
        /// Возвращает макрос по идентификатору
        /// </summary>
        /// <param name="guid">Идентификатор</param>
        public Macro Find(Guid guid)
        {
            return base.Find(guid);
        }

        /// <summary>
        /// Возвращает макрос по имени
        /// </summary>
        /// <param name="name">Имя</param>
        public Macro Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            Macro macro = null;

            // A name that parses as a Guid is tried as an id first. If no macro has that id, the
            // code falls through to the name search. A name such as "Export" fails the parse and
            // goes straight to the filter.
            if (Guid.TryParse(name, out var guid))
                macro = Find(guid);

            if (macro == null)
            {
                // The filter is disposed as soon as the single search finishes.
                using (var filter = new Filter(ParameterGroup))
                {
                    filter.Terms.AddTerm(ParameterGroup[Macro.FieldKeys.Name], ComparisonOperator.Equal, name);
                    // The search is capped at one result, so if several macros share the name,
                    // only the first one returned comes back. With no match, FirstOrDefault gives
                    // null.
                    macro = Find(filter, 1, true, null).FirstOrDefault() as Macro;
                }
            }

            return macro;
        }

        /// <summary>
        /// Возвращает асинхронно макрос по идентификатору
        /// </summary>
        /// <param name="guid">Идентификатор</param>
        /// <param name="token">Токен отмены</param>
        public async ValueTask<Macro> FindAsync(Guid guid, CancellationToken token = default)
        {
            return await base.FindAsync(guid, token: token).ConfigureAwait(false);
        }

        /// <summary>
        /// Возвращает асинхронно макрос по имени
        /// </summary>
        /// <param name="name">Имя</param>
        /// <param name="token">Токен отмены</param>
        public async ValueTask<Macro> FindAsync(string name, CancellationToken token = default)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            Macro macro = null;

            // Same Guid-first step as the synchronous Find, awaited without capturing the context.
            if (Guid.TryParse(name, out var guid))
                macro = await FindAsync(guid, token).ConfigureAwait(false);

            if (macro == null)
            {
                using (var filter = new Filter(ParameterGroup))
                {
                    filter.Terms.AddTerm(ParameterGroup[Macro.FieldKeys.Name], ComparisonOperator.Equal, name);
                    // Async counterpart of the capped name search; it also yields null when
                    // nothing matches.
                    macro = (await FindAsync(filter, 1, true, null, token).ConfigureAwait(false)).FirstOrDefault() as Macro;
                }
            }

            return macro;
        }
    }
}
