/*
 * Gives macros a remotable object that runs computations and searches nomenclature pieces by
 * values stored in their CAD link context. Every operation uses the macro context passed at
 * construction, which is needed to run a computation and supplies the connection for searches.
 * FindPieceSelections and FindPieces collect candidate pieces and then share
 * SelectPiecesByContext, which keeps a piece only when every search term passes ValidateTerm.
 * Results are wrapped in Объекты bound to the same context.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.Model.Technology.References.Computations;

namespace SelroLia.Model.Technology.Macros.Computations
{
    public sealed class ComputationRunner : MarshalByRefObject
    {
        internal ComputationRunner(MacroContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        internal MacroContext Context { get; }

        public void RunComputation(string computationName, params object[] parameters)
        {
            ComputationObject computation;
            // A name that parses as a Guid is looked up by identity. Any other text is matched
            // against the Name field. For example, "Расчёт 1" is searched by name.
            if (Guid.TryParse(computationName, out var guid))
            {
                computation = ComputationsReference.Instance.Find(guid) as ComputationObject;
            }
            else
            {
                computation = ComputationsReference.Instance.FindOne(ComputationsReference.Instance.ParameterGroup.Parameters.Find(
                                                            ComputationsReferenceObject.FieldKeys.Name), computationName) as ComputationObject;
            }

            // This is thrown both when nothing matches and when the match is not a
            // ComputationObject.
            if (computation is null)
	        {
                throw new ArgumentException($"Расчёт '{computationName}' не найден", nameof(computationName));
            }

            computation.Run(Context, parameters);

        }

        public Объекты FindPieceSelections(params SearchTerm[] terms)
        {
            NomenclatureReference nomenclature = new NomenclatureReference(Context.Connection);
            // Candidates are every object of the Piece class, with no other filter.
            List<NomenclatureObject> findPieces = nomenclature.Find(new[] { nomenclature.Classes.Piece }).OfType<NomenclatureObject>().ToList();

            return new Объекты(SelectPiecesByContext(findPieces, terms), Context);
        }

        private static List<ReferenceObject> SelectPiecesByContext(List<NomenclatureObject> findPieces, params SearchTerm[] terms)
        {
            List<ReferenceObject> selectObjects = new List<ReferenceObject>();
            // A null list, which FindPieces passes when its filter fails to parse, yields an empty
            // result.
            if (findPieces != null)
            {
                foreach (NomenclatureObject findPiece in findPieces)
                {
                    // Only the first file of a piece is examined. Pieces with no file are skipped.
                    FileObject document = findPiece.GetFiles().FirstOrDefault();
                    if (document is null)
                    {
                        continue;
                    }

                    // The context bytes come from the Files link for this particular piece. A
                    // missing link or null context becomes an empty array and the piece is
                    // skipped.
                    byte[] context = (document.Links.ToMany[NomenclatureReferenceObject.RelationKeys.Files] as OneToManyLink)?.GetContext(findPiece) ?? Array.Empty<byte>();
                    if (context.IsNullOrEmpty())
                    {
                        continue;
                    }

                    SelroLiaCadContext cont = new SelroLiaCadContext(context);
                    bool isOk = true;
                    // Terms are combined with AND, and the first failure stops the check. With no
                    // terms, every piece that has non-empty context is kept.
                    foreach (SearchTerm term in terms)
                    {
                        if (!ValidateTerm(term, cont))
                        {
                            isOk = false;
                            break;
                        }
                    }

                    if (isOk)
                    {
                        selectObjects.Add(findPiece);
                    }
                }
            }

            return selectObjects;
        }

        private static bool ValidateTerm(SearchTerm term, SelroLiaCadContext context)
        {
            if (!context.ContainsKey(term.Parameter))
            {
                return false;
            }

            SelroLiaCadVariableValue value = context[term.Parameter];
            if (value is null)
            {
                return false;
            }

            ComparisonOperator op = null;
            // The operator is found by comparing each operator's ToString with term.Operator,
            // ignoring case. An unknown operator makes the term fail rather than throw.
            foreach (ComparisonOperatorType op2 in global::SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions.EnumHelper<ComparisonOperatorType>.AllValues)
            {
                ComparisonOperator candidate = ComparisonOperator.GetOperator(op2);
                if (!(candidate is null) && string.Compare(candidate.ToString(), term.Operator, true) == 0)
                {
                    op = candidate;
                    break;
                }
            }

            if (op is null)
            {
                return false;
            }

            // A non-empty Text value is compared as a string. Otherwise Real is compared with
            // term.Value parsed under the current culture. For example, "abc" fails to parse, so
            // the term is false.
            if (!string.IsNullOrEmpty(value.Text))
            {
                return op.Compare(value.Text, term.Value);
            }

            return double.TryParse(term.Value, out double reel) && op.Compare(value.Real, reel);
        }

        public Объекты FindPieces(string nomenclatureFilterString, params SearchTerm[] terms)
        {
            // A null or empty filter string falls back to searching all pieces.
            if (string.IsNullOrEmpty(nomenclatureFilterString))
            {
                return FindPieceSelections(terms);
            }

            List<NomenclatureObject> findPieces = null;
            NomenclatureReference nomenclature = new NomenclatureReference(Context.Connection);

            if (Filter.TryParse(nomenclatureFilterString, nomenclature.ParameterGroup, out Filter filter))
            {
                using (filter)
                {
                    // The filter is validated against the macro context before the search. The
                    // using block disposes it after the search, whether or not the search
                    // succeeds.
                    filter.Validate(Context);
                    findPieces = nomenclature.Find(filter, null).OfType<NomenclatureObject>().ToList();
                }
            }

            return new Объекты(SelectPiecesByContext(findPieces, terms), Context);
        }

        /// <summary>
        /// Returning null gives the remoting object an unlimited lease, so it is not collected
        /// while a macro still holds a proxy.
        /// </summary>
        public override object InitializeLifetimeService() => null;
    }
}
