/*
 * Fills an ODT template in place. The zip at the template path is opened for update and its
 * content.xml is parsed. The first office:text inside office:body is expanded by
 * DocumentNodesExtractor against the context objects, and the changed XML is written back into the
 * same entry.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;

namespace SelroLia.Reporting.Odt
{
    internal class OdtGeneratorInternal
    {
        public void Generate(IReportContext context)
        {
            ZipArchive archive = ZipFile.Open(context.TemplatePath, ZipArchiveMode.Update);
            ZipArchiveEntry content = archive.GetEntry("content.xml");

            using (archive)
            using (MemoryStream memStream = new MemoryStream())
            {
                Stream contentStream = content.Open();
                contentStream.CopyTo(memStream);

                XmlDocument xDoc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities.
                xDoc.XmlResolver = null;

                memStream.Position = 0;
                xDoc.Load(memStream);

                DocumentNodesExtractor extractor = new DocumentNodesExtractor((from o in xDoc.DocumentElement.GetElementsByTagName("office:body").OfType<XmlElement>().Take(1)
                                                        from t in o.GetElementsByTagName("office:text").OfType<XmlElement>()
                                                        select t).First(), context.Objects);
                extractor.FillDocument();

                using (MemoryStream xmlMemStream = new MemoryStream())
                {
                    xDoc.Save(xmlMemStream);
                    xmlMemStream.Position = 0;
                    // Rewinding the stream and setting its length to the new XML size makes the
                    // entry hold exactly the new bytes, with no old tail left when the output is
                    // shorter.
                    contentStream.Position = 0;
                    contentStream.SetLength(xmlMemStream.Length);
                    xmlMemStream.CopyTo(contentStream);
                }

                archive.Dispose();
            }
        }
    }
}
