/*
 * Exit is the literal text "Exit", taken from its own name by nameof.
 */
namespace SelroLia.DOCs.FileConversionShared.WorkerModels
{
    public static class WorkerCommands
    {
        public static string Exit => nameof(Exit);
    }
}
