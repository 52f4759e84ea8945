/*
 * Finds an additional parameter of a technological process, either by its order number or by its
 * name. Each lookup loads the reference's objects, keeps only
 * TechnologicalProcessAdditionalParameter items and takes the first match. The match is passed
 * through the macro context's CreateObject and wrapped in a properties accessor. A missing process
 * or reference gives null, and a missing parameter throws ArgumentException.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    public class TechnologyProcessAdditationalParameterAccessor : MarshalByRefObject
    {
        /// <summary>
        /// The context is used to wrap each found parameter before it is handed to the properties
        /// accessor.
        /// </summary>
        private readonly MacroContext _context;

        internal TechnologyProcessAdditationalParameterAccessor(TechnologicalProcess technologicalProcess,
            MacroContext context)
        {
            TechnologyProcess = technologicalProcess;
            _context = context;
        }

        private TechnologicalProcess TechnologyProcess { get; }

        /// <summary>
        /// The number is matched against SystemFields.Order, not against the position in the list:
        /// [3] returns the parameter whose order is 3.
        /// </summary>
        public TechnologyProcessAdditationalParameterPropertiesAccessor this[int number]
        {
            get
            {
                if (TechnologyProcess == null || TechnologyProcess.TPAdditionalParameterReferenceInstance == null)
                {
                    return null;
                }

                // The objects are loaded on every access, before the query runs.
                TechnologyProcess.TPAdditionalParameterReferenceInstance.Objects.Load();

                var parameter = TechnologyProcess.TPAdditionalParameterReferenceInstance.Objects.OfType<TechnologicalProcessAdditionalParameter>()
                    .FirstOrDefault(ap => ap.SystemFields.Order == number);
                if (parameter == null)
                {
                    throw new ArgumentException(String.Format("Параметр ТП № {0} не найден", number));
                }

                return new TechnologyProcessAdditationalParameterPropertiesAccessor(_context.CreateObject(parameter));
            }
        }

        public TechnologyProcessAdditationalParameterPropertiesAccessor this[string name]
        {
            get
            {
                if (TechnologyProcess == null || TechnologyProcess.TPAdditionalParameterReferenceInstance == null)
                {
                    return null;
                }

                TechnologyProcess.TPAdditionalParameterReferenceInstance.Objects.Load();

                // The name is compared with ==, so the match is exact and case-sensitive.
                var parameter = TechnologyProcess.TPAdditionalParameterReferenceInstance.Objects.OfType<TechnologicalProcessAdditionalParameter>()
                    .FirstOrDefault(ap => ap.ParName == name);

                if (parameter == null)
                {
                    throw new ArgumentException(String.Format(Messages.TechnologyParameterNotFound, name));
                }

                return new TechnologyProcessAdditationalParameterPropertiesAccessor(_context.CreateObject(parameter));
            }
        }

        /// <summary>
        /// A null lease keeps this remoting object alive with no expiry.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            return null;
        }
    }
}
