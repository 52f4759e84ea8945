/*
 * Describes a parameter group's ingest pipeline as the ids of the parameters that can contain
 * formatted text; a null collection is rejected at construction.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects.Pipelines
{
    using System;
    using System.Collections.Generic;
    using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;

    public class PipelineSettings
    {
        public PipelineSettings(ICollection<ParameterId> formattedTextTypeParameters)
        {
            FormattedTextTypeParameters = formattedTextTypeParameters ??
                                          throw new ArgumentNullException(nameof(formattedTextTypeParameters));
        }

        public ICollection<ParameterId> FormattedTextTypeParameters { get; }
    }
}
