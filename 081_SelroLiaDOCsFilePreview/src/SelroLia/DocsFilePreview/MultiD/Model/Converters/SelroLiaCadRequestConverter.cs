/*
 * Builds a CAD document request from a preview request by handing each of its commands, in order,
 * to this converter, whose Visit overloads each append one command of the matching kind to a
 * request the converter owns.
 */
using SelroLia.DOCs.Model.FilePreview.Contract.QueryFilePreview;
using SelroLia.DOCs.Model.FilePreview.Contract.QueryFilePreview.Fragments;
using SelroLia.DOCs.Model.FilePreview.Contract.QueryFilePreview.SelectObjects;

namespace SelroLia.DocsFilePreview.MultiD.Model.Converters
{
    /// <summary>
    /// Turns a client's request to the previewed document into the CAD's document request, command
    /// by command in the same order.
    /// </summary>
    public class SelroLiaCadRequestConverter : ICommandVisitor
    {
        private readonly DocumentRequest _request = new DocumentRequest();

        /// <summary>
        /// A new converter is made per call, so two requests never share a command list; an empty
        /// command list gives an empty request.
        /// </summary>
        public static DocumentRequest Convert(FilePreviewRequest request)
        {
            var converter = new SelroLiaCadRequestConverter();
            foreach (FilePreviewRequestCommand command in request.Commands)
                command.Accept(converter);

            return converter._request;
        }

        /// <summary>
        /// Only the command's kind is carried over; its contents are not read.
        /// </summary>
        public void Visit(Fragment3DCommand command) => _request.Commands.Add(DocumentRequestCommand.InsertFragment3D);

        public void Visit(Fragment2DCommand command) => _request.Commands.Add(DocumentRequestCommand.InsertFragment2D);

        public void Visit(SelectObjectCommand command) => _request.Commands.Add(DocumentRequestCommand.SelectObjects);

        public void Visit(DeselectObjectCommand command) => _request.Commands.Add(DocumentRequestCommand.DeselectObjects);
    }
}
