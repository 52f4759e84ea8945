/*
 * Decodes the inherited bytes into a System.Drawing image, only on Windows and only for non-empty
 * data that PictureHelper does not classify as an icon. Otherwise GetImage returns null.
 */
using System;
using System.Drawing;
using System.IO;
using SelroLia.DOCs.ShellExtension;
using SelroLia.DOCs.Model.Structure;
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.Model.Parameters
{
	public class ImageParameter : ByteArrayParameter
	{
		public ImageParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
		{
		}

		public override Image GetImage()
		{
			var value = _value;

			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && value != null && value.Length > 0 && !PictureHelper.IsIcon(value))
			{
				return Image.FromStream(new MemoryStream(value));
			}

			return null;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}
	}
}
