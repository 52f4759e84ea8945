/*
 * Gives macros read-only access to an IconImage: whether it is vector, its SVG bytes and its
 * medium raster image, each also under a Russian name. IconObj and Иконка are the concrete
 * wrappers, and their CreateInstance returns null instead of wrapping a null image.
 */
using System;
using System.Data.SqlTypes;
using System.Drawing;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    public abstract class IconAccessor : MarshalByRefObject
    {
        /// <summary>
        /// Both CreateInstance methods refuse null, so in those subclasses this field is never null
        /// and the getters can dereference it directly.
        /// </summary>
        private readonly IconImage _iconImage;

        protected IconAccessor(IconImage iconImage)
        {
            _iconImage = iconImage;
        }

        internal IconImage GetIconImage()
        {
            return _iconImage;
        }

        #region EN

        [Info(Language.EN, "Is Svg icon")]
        public Boolean IsSvgIcon
        {
            get { return _iconImage.IsSvgImage; }
        }
        
        [Info(Language.EN, "Svg Icon")]
        public Byte[] SvgIcon
        {
            get { return _iconImage.SvgSource; }
        }
        
        /// <summary>
        /// Returns only the medium-size raster image of the icon.
        /// </summary>
        [Info(Language.EN, "Image Icon")]
        public Image Icon
        {
            get { return _iconImage.MediumImage; }
        }

        #endregion

        #region RU

        [Info(Language.RU, "Является иконкой в векторном формате", Key = "IsSvgIcon")]
        public Boolean ВекторныйФормат
        {
            get { return IsSvgIcon; }
        }

        [Info(Language.RU, "Векторная иконка", Key = "SvgIcon")]
        public Byte[] Векторная
        {
            get { return SvgIcon; }
        }

        /// <summary>
        /// The Russian properties forward to their English counterparts, named by each Key.
        /// </summary>
        [Info(Language.RU, "Растровая иконка", Key = "Icon")]
        public Image Растровая
        {
            get { return Icon; }
        }

        #endregion
    }

    [TypeInfo(Language.EN, "Icon")]
    public class IconObj : IconAccessor
    {
        private IconObj(IconImage iconImage) : base(iconImage)
        {
        }
        
        internal static IconObj CreateInstance(IconImage iconImage)
        {
            if (iconImage != null)
            {
                return new IconObj(iconImage);
            }
            return null;
        }
    }

    [TypeInfo(Language.RU, "Иконка", Key = "IconObj")]
    public class Иконка : IconAccessor
    {
        private Иконка(IconImage iconImage) : base(iconImage)
        {
        }

        internal static Иконка CreateInstance(IconImage iconImage)
        {
            if (iconImage != null)
            {
                return new Иконка(iconImage);
            }
            return null;
        }
    }
}
