/*
 * Defines the reference that holds process transitions as BranchObject items. The nested Factory
 * builds the reference and its BranchTypes class tree from the same master parameter group, and it
 * names the fields to load up front. Find and FindAsync look up a transition by text in the same
 * way. Text that parses as a GUID is treated as an object GUID. Any other text is matched exactly
 * against the Name field, with at most one result.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Представляет сведения о справочнике "Ссылки типового процесса".
	/// </summary>
	public class BranchReference : SpecialReference<BranchObject>
    {
        /// <summary>
        /// Глобальный уникальный идентификатор справочника "Ссылки типового процесса".
        /// </summary>
        public static readonly Guid ReferenceGuid = new Guid("4f26d906-cdce-4cdd-aa1d-e621cfa8b6f5");

        /// <summary>
        /// Nested so it can call the private constructor, which makes it the way instances of this
        /// reference are created.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<BranchReference, BranchTypes>
        {
            /// <inheritdoc />
            public override BranchReference CreateReference(ParameterGroup masterGroup)
            {
                return new BranchReference(masterGroup);
            }

            /// <inheritdoc />
            public override BranchTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new BranchTypes(masterGroup);
            }

            /// <inheritdoc />
            public override void LoadRequiredParameters(LoadSettings settings, bool oneToOneLink)
            {
                // Only these five fields are requested on load. Source port, description,
                // geometry, layer number and icon are not in the list.
                settings.AddParameters(
					BranchObject.Fields.Name,
					BranchObject.Fields.TargetPort,
					BranchObject.Fields.TargetState,
					BranchObject.Fields.EndPreviousState,
					BranchObject.Fields.Condition
				);
            }
        }

        private BranchReference(ParameterGroup group) :
            base(group)
        {
        }

        /// <inheritdoc />
        public new BranchTypes Classes
        {
            get
            {
                return base.Classes as BranchTypes;
            }
        }

        /// <inheritdoc />
        protected override BranchObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            // Only a BranchType class yields a BranchObject; for any other class this returns
            // null.
            return classObject is BranchType ? new BranchObject(this) : null;
        }

        /// <summary>
        /// Выполняет поиск перехода по имени.
        /// </summary>
        /// <param name="name">Имя перехода, который нужно получить.</param>
        /// <returns>Переход.</returns>
        public override BranchObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            // A string such as "0f200b3e-07f6-44d2-8c55-72209a623af8" goes to the GUID lookup, so
            // it is never compared with branch names.
            if (Guid.TryParse(name, out Guid guid))
            {
                return Find(guid);
            }

            using (var filter = new Filter(ParameterGroup))
            {
                filter.Terms.AddTerm(ParameterGroup.Parameters.Find(BranchObject.Fields.Name), ComparisonOperator.Equal, name);

                // The result is limited to one match. If several branches share the name, one of
                // them is returned; if none match, the result is null.
                return Find(filter, 1, true, (MacroContext)null).FirstOrDefault() as BranchObject;
            }
        }

        /// <summary>
        /// Выполняет асинхронный поиск перехода по имени.
        /// </summary>
        /// <param name="name">Имя перехода, который нужно получить.</param>
        /// <returns>Переход.</returns>
        public override async ValueTask<BranchObject> FindAsync(string name, CancellationToken token = default)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (Guid.TryParse(name, out Guid guid))
            {
                // Follows the same order as Find: empty text, then GUID, then name filter.
                return await FindAsync(guid, token).ConfigureAwait(false);
            }

            using (var filter = new Filter(ParameterGroup))
            {
                filter.Terms.AddTerm(ParameterGroup.Parameters.Find(BranchObject.Fields.Name), ComparisonOperator.Equal, name);

                return (await FindAsync(filter, 1, true, default, token).ConfigureAwait(false)).FirstOrDefault() as BranchObject;
            }
        }

        internal System.Collections.Generic.IEnumerable<BranchObject> GetLoadedBranches()
        {
            // Returns only objects already loaded in memory, filtered to BranchObject, and runs no
            // search.
            return GetLoadedObjects().OfType<BranchObject>();
        }
	}
}
