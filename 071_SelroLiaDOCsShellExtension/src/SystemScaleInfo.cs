namespace SelroLia.DOCs.ShellExtension
{
    /// <summary>
    /// Информация о системном масштабе.
    /// </summary>
    public class SystemScaleInfo
    {
        /// <summary>
        /// Масштаб, например 1.25 при 120 dpi.
        /// </summary>
        public readonly float Scale;

        /// <summary>
        /// Точек на дюйм.
        /// </summary>
        public readonly int Dpi;

        public SystemScaleInfo(float scale, int dpi)
        {
            Scale = scale;
            Dpi = dpi;
        }
    }
}
