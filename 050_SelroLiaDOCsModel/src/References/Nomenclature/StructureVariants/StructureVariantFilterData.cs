/*
 * Holds a structure-variant filter: one active variant plus the ordered list of variants to load,
 * and persists it through IXmlSerializable. An instance starts either from the connection's base
 * variant or from a given active variant. In the second case Normalize adds the active variant and
 * its reference's base variant to the list when they are missing. ReadXml resolves stored Guids
 * through the connection attached to the reader, and WriteXml normalizes again before writing one
 * element per listed variant. Equality and hashing both depend on the order of the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.References.StructureVariants;

namespace SelroLia.DOCs.Model.References.Nomenclature.StructureVariants
{
    public class StructureVariantFilterData : IXmlSerializable
    {
        public StructureVariantFilterData()
        {
        }

        /// <summary>
        /// Starts from the base variant of the connection's StructureVariants reference, which
        /// becomes both the active variant and the only list entry; Normalize is not called here. A
        /// null connection throws ArgumentNullException.
        /// </summary>
        public StructureVariantFilterData(ServerConnection connection)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            ActiveStructureVariant = connection.References.StructureVariants.BaseStructureVariant;
            LoadingStructureVariants.Add(ActiveStructureVariant);
        }

        /// <summary>
        /// Wraps the active variant in a one-item list; the chained constructor's Normalize then
        /// appends the base variant if it differs.
        /// </summary>
        public StructureVariantFilterData(StructureVariantsReferenceObject activeStructureVariant)
            : this(activeStructureVariant, new(1) { activeStructureVariant })
        {
        }

        /// <summary>
        /// Hands over other's list object itself, not a copy, so both instances share
        /// LoadingStructureVariants afterwards.
        /// </summary>
        public StructureVariantFilterData(StructureVariantFilterData other)
            : this(other.ActiveStructureVariant, other.LoadingStructureVariants)
        {
        }

        /// <summary>
        /// Stores the given list as is, so Normalize can append to the caller's list; a null
        /// activeStructureVariant fails inside Normalize when its Reference is read.
        /// </summary>
        public StructureVariantFilterData(StructureVariantsReferenceObject activeStructureVariant, List<StructureVariantsReferenceObject> loadingStructureVariants)
        {
            ActiveStructureVariant = activeStructureVariant;
            LoadingStructureVariants = loadingStructureVariants;

            Normalize(activeStructureVariant);
        }

        public StructureVariantsReferenceObject? ActiveStructureVariant { get; private set; }

        public List<StructureVariantsReferenceObject> LoadingStructureVariants { get; private set; } = new();

        /// <summary>
        /// Gives the same result as the connection constructor, but fetches the base variant
        /// asynchronously: it first gets the StructureVariants reference and then asks that
        /// reference for its base variant.
        /// </summary>
        public static async ValueTask<StructureVariantFilterData> CreateDefaultAsync(ServerConnection connection, CancellationToken cancellationToken)
        {
            var data = new StructureVariantFilterData();

            var baseStructureVariant = await (await connection.References.GetStructureVariantsAsync(cancellationToken).ConfigureAwait(false))
                .GetBaseStructureVariantAsync(cancellationToken).ConfigureAwait(false);

            data.ActiveStructureVariant = baseStructureVariant;

            data.LoadingStructureVariants.Add(baseStructureVariant);

            return (data);
        }

        public override bool Equals(object obj)
        {
            if (obj is not StructureVariantFilterData structureVariantFilterData)
            {
                return false;
            }

            // Compares the active variants with the type's == operator and the lists item by item
            // in order, so the same variants in a different order are not equal.
            if (ActiveStructureVariant != structureVariantFilterData.ActiveStructureVariant)
            {
                return false;
            }

            return LoadingStructureVariants.SequenceEqual(structureVariantFilterData.LoadingStructureVariants);
        }
        public override int GetHashCode()
        {
            // Folds the active variant's Guid and then each listed Guid into the hash, multiplying
            // by 397 before each XOR. For example, active A and list [A, B] give ((1*397 ^ hA)*397
            // ^ hA)*397 ^ hB, so order changes the result just as it does for Equals.
            var hashCode = 1;

            if (ActiveStructureVariant is not null)
            {
                hashCode *= 397;
                hashCode ^= ActiveStructureVariant.Guid.GetHashCode();
            }

            foreach (var loadingStructureVariant in LoadingStructureVariants)
            {
                hashCode *= 397;
                hashCode ^= loadingStructureVariant.Guid.GetHashCode();
            }

            return (hashCode);
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return (null);
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // Without a connection on the reader the Guids cannot be resolved, so the whole
            // element is skipped and the instance keeps its current state.
            var connection = reader.GetConnection();

            if (connection is null)
            {
                reader.Skip();
                return;
            }

            // Consumes the wrapper element. Each StructureVariant child is read from its
            // attributes only, and reader.Read then moves to the next node until the wrapper's end
            // tag.
            reader.ReadStartElement();

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "StructureVariant")
                {
                    var guid = reader.GetGuidAttribute("Guid");
                    var isActive = reader.GetBoolAttribute("IsActive");
                    // Guids not found in the reference are dropped. The rest are appended to the
                    // existing list without a duplicate check, and if several carry IsActive the
                    // last one wins.
                    var structureVariant = connection.References.StructureVariants.Find(guid);

                    if (structureVariant is not null)
                    {
                        if (isActive)
                        {
                            ActiveStructureVariant = structureVariant;
                        }

                        LoadingStructureVariants.Add(structureVariant);
                    }
                }

                reader.Read();
            }

            reader.ReadEndElement();
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // Puts the active and base variants back into the list before writing, so the stored
            // list holds them. Skipped when there is no active variant.
            if (ActiveStructureVariant is not null)
            {
                Normalize(ActiveStructureVariant);
            }

            // Only the active variant gets an IsActive attribute; the caller writes the wrapper
            // element itself, as IXmlSerializable expects.
            foreach (var structureVariant in LoadingStructureVariants)
            {
                writer.WriteStartElement("StructureVariant");

                    writer.WriteAttributeString("Guid", structureVariant.Guid.ToString());

                    if (structureVariant == ActiveStructureVariant)
                    {
                        writer.WriteAttributeString("IsActive", bool.TrueString);
                    }

                writer.WriteEndElement();
            }
        }

        private void Normalize(StructureVariantsReferenceObject activeStructureVariant)
        {
            // Appends the active variant first and the base variant of its reference second, each
            // only if missing, so when the active variant is the base one the list gains at most
            // one entry.
            var baseStructureVariant = activeStructureVariant.Reference.BaseStructureVariant;

            if (!LoadingStructureVariants.Contains(activeStructureVariant))
            {
                LoadingStructureVariants.Add(activeStructureVariant);
            }

            if (!LoadingStructureVariants.Contains(baseStructureVariant))
            {
                LoadingStructureVariants.Add(baseStructureVariant);
            }

        }
    }

}
