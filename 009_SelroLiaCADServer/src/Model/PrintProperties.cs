/*
 * Print options passed to Document.Print; ShowDialog starts as true and is forwarded to the
 * server.
 */
namespace SelroLia.CAD.Server.Model
{
    public class PrintProperties
    {
        public bool ShowDialog { get; set; }

        public PrintProperties()
        {
            ShowDialog = true;
        }
    }
}
