/*
 * Converts a CAD object into its matching transfer object by double dispatch: the object calls
 * back the Visit overload for its own kind, which builds a DTO and stores it in Result. Each
 * overload copies the same identity fields, casting the ID to ulong and the CAD type to int, then
 * adds the fields of that kind. Only the last result is kept, so read Result after each visit
 * before reusing the instance.
 */
using System;
using SelroLia.DOCs.Model.FilePreview;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto;

namespace SelroLia.Technology.CadExchange
{
    internal class CadObjectToDtoVisitor : ICadObjectVisitor
    {
        /// <summary>
        /// Null until the first Visit call; each later call replaces it.
        /// </summary>
        public CadObjectDto Result { get; private set; }

        public void Visit(CADArea cadObject)
        {
            Result = new CadAreaDto
            {
                ObjectId = (ulong)cadObject.ID,
                DisplayName = cadObject.DisplayName,
                ObjectName = cadObject.Name,
                SubType = (int)cadObject.CADType,

                Perimeter = cadObject.Perimeter,
                Area = cadObject.Area
            };
        }

        public void Visit(CADRoughness cadObject)
        {
            Result = new CadRoughnessDto
            {
                ObjectId = (ulong)cadObject.ID,
                DisplayName = cadObject.DisplayName,
                ObjectName = cadObject.Name,
                SubType = (int)cadObject.CADType,
                
                RoughnessHeightParameterType = cadObject.RoughnessHeightParameterType,
                MaximumOrNominal = cadObject.MaximumOrNominal,
                Minimum = cadObject.Minimum,
                Deviation = cadObject.Deviation,
                BasicLength = cadObject.BasicLength,
            };
        }

        public void Visit(CADText cadObject)
        {
            var data = new CadTextDto
            {
                ObjectId = (ulong)cadObject.ID,
                DisplayName = cadObject.DisplayName,
                ObjectName = cadObject.Name,
                SubType = (int)cadObject.CADType,

                Text = cadObject.Text,
            };

            // Text without a table leaves the DTO's Table property at its default.
            if (cadObject.Table != null)
            {
                // The table is written as XML with its schema inline, so the string carries the
                // column definitions as well as the rows.
                var strWriter = new System.IO.StringWriter();
                cadObject.Table.WriteXml(strWriter, System.Data.XmlWriteMode.WriteSchema);
                data.Table = strWriter.ToString();
            }

            Result = data;
        }

        /// <summary>
        /// Dimension fields are renamed here: DevHigh and DevLow become DeviationHigh and
        /// DeviationLow.
        /// </summary>
        public void Visit(CADDim cadObject)
        {
            Result = new CadDimensionDto
            {
                ObjectId = (ulong)cadObject.ID,
                DisplayName = cadObject.DisplayName,
                ObjectName = cadObject.Name,
                SubType = (int)cadObject.CADType,

                DeviationHigh = cadObject.DevHigh,
                DeviationLow = cadObject.DevLow,
                Nominal = cadObject.Nominal,
                TextValue = cadObject.TextValue,
                Tolerance = cadObject.Tolerance,
            };
        }

        /// <summary>
        /// Fragments add only their GUID to the shared identity fields.
        /// </summary>
        public void Visit(CADFragment cadObject)
        {
            Result = new CadFragmentDto
            {
                ObjectId = (ulong)cadObject.ID,
                DisplayName = cadObject.DisplayName,
                ObjectName = cadObject.Name,
                SubType = (int)cadObject.CADType,

                Guid = cadObject.GUID,
            };
        }
    }
}
