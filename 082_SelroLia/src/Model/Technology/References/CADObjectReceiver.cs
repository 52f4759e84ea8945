using System;

using SelroLia.DOCs.Model.References.Files;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.References
{
	/// <summary>
	/// Receiver of the CAD objects of a technological object's sketch file: the file is read
	/// through the getter the constructor is given, each time the sketch is needed.
	/// </summary>
	public class CADObjectReceiver : CADDraftsDataReceiver
	{
		/// <param name="linkedCADFileGetter"> Функция получения графического файла эскиза. </param>
		/// <exception cref="ArgumentNullException"/>
		public CADObjectReceiver(Func<FileObject> linkedCADFileGetter)
			: base(linkedCADFileGetter)
		{
		}
	}
}
