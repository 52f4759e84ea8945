namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Clip, Stretch and Zoom are 0, 1 and 2, and the three documented modes below follow as 3, 4
    /// and 5. Inserting a member above them renumbers all three.
    /// </summary>
    public enum PictureSizeMode
    {
        Clip,
        Stretch,
        Zoom,
        /// <summary>
        /// Зажатый координат. Озн, что координаты свяжутся, а если будет четкое указание
        /// размеров у картинке по x или y, то изображение выравняется только по этой координате
        /// без изменения пропорций.
        /// </summary>
        StretchHorizontal,
        /// <summary>
        /// Зажатый координат. Озн, что координаты свяжутся, а если будет четкое указание
        /// размеров у картинке по y, то изображение выравняется только по этой координате
        /// без изменения пропорций.
        /// </summary>
        StretchVertical,
        /// <summary>
        /// Сжатие координат. Озн, что если координаты какие то не будут связаны (например только ширина будет
        /// у изображения как установленный размер, а высота будет отдана на "откуп" компоновщику), то
        /// картинка будет всегда резвенирована так, чтобы вся она влезла в установленные рамки.
        /// </summary>
        Squeeze
    }
}
