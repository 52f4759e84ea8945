/*
 * Builds the short name and the multi-line description of an applicability object from its
 * classifier object, structure variant, option conditions and number or version ranges. Both
 * public methods first call CanGenerateString and return an empty string when it fails. That
 * happens for null objects, objects with no applicability records, and classes that are neither
 * base nor modified applicability. Each method appends parts to a builder from CacheStringBuilder
 * and trims it before returning. FillNumberRangesDescription serves both; only the name passes
 * shortFormat, which puts the action sign before each range.
 */
using System;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Nomenclature.OptionsAssemblyParameters;
using SelroLia.DOCs.Model.References.Nomenclature.ProductsClassifier;
using SelroLia.DOCs.Model.References.Nomenclature.StructureVariants;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators
{
    /// <summary>
    /// Форматирование строчного представления объекта применимости
    /// </summary>
    internal static class ApplicabilityFormatter
    {
        public static string GenerateName(IntervalReferenceObject applicabilityObject)
        {
            if (!CanGenerateString(applicabilityObject))
            {
                return String.Empty;
            }

            StringBuilder result = CacheStringBuilder.GetBuilder();

            if (applicabilityObject.ProductsClassifierObject != null)
            {
                result.Append($"{Texts.ForText} '{applicabilityObject.ProductsClassifierObject.Denotation}', ");
            }

            // The base variant is the default, so only a non-base variant's name is written.
            if (!applicabilityObject.StructureVariantObject.IsBaseStructureVariant)
            {
                result.Append($"{applicabilityObject.StructureVariantObject.Name}, ");
            }

            if (!applicabilityObject.Conditions.IsEmpty)
            {
                result.Append(GetProductOptionsFilterString(applicabilityObject.Conditions, applicabilityObject.Reference.Connection) + ", ");
            }

            if (applicabilityObject.UseNumberRanges)
            {
                FillNumberRangesDescription(applicabilityObject, result, true);
            }

            // Every part ends with ", ", so TrimEnd leaves a trailing comma, and Replace, limited
            // to the last character, removes it. For example, "A, B, " becomes "A, B," and then
            // "A, B". A trailing range has no comma, so nothing is removed.
            return result.Length == 0 ? string.Empty : result.TrimEnd().Replace(",", "", result.Length - 1, 1).ToString();
        }

        public static string GenerateDescription(IntervalReferenceObject applicabilityObject)
        {
            if (!CanGenerateString(applicabilityObject))
            {
                return String.Empty;
            }

            ServerConnection connection = applicabilityObject.Reference.Connection;
            // First() cannot fail, because CanGenerateString rejected empty record sets. Only this
            // first record's project and product are described.
            var applicabilityRecordsObject = applicabilityObject.ApplicabilityRecords.First();

            StringBuilder result = CacheStringBuilder.GetBuilder();

            // Only modified applicability gets a leading line with its structure variant.
            var modificationObject = applicabilityObject as ModifiedApplicabilityReferenceObject;
            if (modificationObject != null)
            {
                result.AppendLine(modificationObject.StructureVariantObject.ToString());
            }            

            ProductsClassifierReferenceObject projectObject = connection.References.ProductsClassifier.Find(applicabilityRecordsObject.ProjectID);
            if (projectObject != null)
            {
                // An Exclude action picks the "not applied" format and any other action the
                // "applied" one. The project denotation fills the format's placeholder.
                String activityKindString = applicabilityRecordsObject.ApplicabilityAction == ApplicabilityActionType.Exclude
                    ? Texts.NotApplyInProjectText
                    : Texts.ApplyInProjectText;
                result.AppendLine(String.Format(activityKindString, projectObject.Denotation));
            }

            ProductsClassifierReferenceObject productObject = connection.References.ProductsClassifier.Find(applicabilityRecordsObject.ProductID);
            if (productObject != null)
            {
                result.Append($"{Texts.ProductText}: {productObject.Denotation} ");
            }

            // When the classifier object is a modification or a configuration, its denotation
            // follows the product after a slash and ends the line. Otherwise the product line is
            // closed only if a product was written. A null classifier object yields false through
            // ?? false.
            if ((applicabilityObject.ProductsClassifierObject?.Class.IsProductModification ?? false)
                 || (applicabilityObject.ProductsClassifierObject?.Class.IsProductConfiguration ?? false))
            {
                result.AppendLine("/" + applicabilityObject.ProductsClassifierObject.Denotation);
            }
            else if (productObject != null)
                result.AppendLine();

            if (!applicabilityObject.Conditions.IsEmpty)
            {
                result.AppendLine(GetProductOptionsFilterString(applicabilityObject.Conditions, applicabilityObject.Reference.Connection));
            }

            if (applicabilityObject.UseNumberRanges)
            {
                FillNumberRangesDescription(applicabilityObject, result);
            }

            result.AppendLine();

            return result.TrimEnd().ToString();
        }

        /// <summary>
        /// Returns an empty string when OptionsFilter yields null for the conditions.
        /// </summary>
        public static string GetProductOptionsFilterString(string conditions, ServerConnection connection)
            => OptionsFilter.GetOptionFilter(conditions, connection)?.ToString() ?? string.Empty;

        private static bool CanGenerateString(IntervalReferenceObject applicabilityObject)
        {
            if (applicabilityObject == null)
            {
                return false;
            }

            if (applicabilityObject.ApplicabilityRecords.IsEmpty())
            {
                return false;
            }

            if (!applicabilityObject.Class.IsModifiedApplicability && !applicabilityObject.Class.IsBaseApplicability)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The Products method describes product number ranges; any other method describes
        /// modification version ranges. The label is singular for exactly one range and plural
        /// otherwise. A range ending at MaxNumberValue is open and is written through FartherText
        /// with its start number. Other ranges use their own ToString. Ranges are joined with ", ".
        /// For two ranges with shortFormat and the Add action, the output is: label, "(+) ", first
        /// range, ", ", "(+) ", second range.
        /// </summary>
        private static void FillNumberRangesDescription(IntervalReferenceObject applicabilityObject, StringBuilder builder, bool shortFormat = false)
        {
            var ranges = applicabilityObject.ApplicabilitySetMethod == ApplicabilitySetMethod.Products
                ? applicabilityObject.ProductNumberRanges
                : applicabilityObject.ModificationVersionRanges;
            if (ranges.IsEmpty())
            {
                return;
            }

            if (applicabilityObject.ApplicabilitySetMethod == ApplicabilitySetMethod.Products)
            {
                builder.Append(ranges.Count == 1 ? Texts.NumberText + ": " : Texts.NumbersText + ": ");
            }
            else
            {
                builder.Append(ranges.Count == 1 ? Texts.ProductMilestone + ": " : Texts.ProductMilestones + ": ");
            }

            for (int i = 0; i < ranges.Count; ++i)
            {
                if (shortFormat)
                {
                    builder.Append(GetSignString(applicabilityObject));
                }

                if (ranges[i].EndNumber == NumberRange.MaxNumberValue)
                {
                    builder.Append(String.Format(Texts.FartherText, ranges[i].StartNumber + " "));
                }
                else
                {
                    builder.Append(ranges[i].ToString());
                }

                if (i != ranges.Count - 1)
                {
                    builder.Append(", ");
                }
            }
        }

        /// <summary>
        /// Only Add and Exclude have a sign; IncludeBase and any other action give an empty string.
        /// </summary>
        private static string GetSignString(IntervalReferenceObject applicabilityObject)
        {
            if (applicabilityObject.ApplicabilityAction == ApplicabilityActionType.Add)
            {
                return "(+) ";
            }
            if (applicabilityObject.ApplicabilityAction == ApplicabilityActionType.Exclude)
            {
                return "(-) ";
            }
            return String.Empty;
        }
    }
}
