/*
 * Chain link that serializes each object into the shared text writer, increments the gateway's
 * counter and sends the writer to output. It then forwards the object only if a next link exists.
 */
using System.Threading.Tasks;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Export.Objects;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
	internal sealed class ExportObjectSerializeWriteAction : ExportObjectWriteAction
	{
		private readonly ExportGateway _gateway;
		private readonly ExportDataSettings _settings;
		private readonly TextDataWriter _writer;

		public ExportObjectSerializeWriteAction(ExportGateway gateway, ExportDataSettings settings, TextDataWriter writer, ExportObjectWriteAction next)
			: base(next)
		{
			_gateway = gateway;
			_settings = settings;
			_writer = writer;
		}

		public override async ValueTask ProcessAsync(ReferenceDataObject dataObject)
		{
			ReferenceDataObjectSerializer.Serialize(dataObject, _settings, _writer, _gateway);

			// The counter is incremented for each object serialized, before output is sent.
			_gateway.Counter++;
			await _gateway.OutputAsync(_writer, false);

			// Next is null when the gateway supplied no special action; this link is then the last
			// in the chain.
			if (Next != null)
			{
				await Next.ProcessAsync(dataObject);
			}
		}
	}
}
