/*
 * Links converted file objects to a reference object through its file link, checking the object
 * out when possible and checking it in afterwards only if this method made the check-out.
 * TryAddFiles asks FindFileLink for the link group, then adds every file to a to-many link or sets
 * a to-one link to the first file.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.FileConversionService.Properties;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.FileConversionService.Services
{
    using Resources = SelroLia.DOCs.FileConversionService.Properties.Resources;
	internal static class FileObjectToContextObjectLinker
	{
		/// <summary>
		///  добавляем файлы в связь с файлами объекта referenceObject
		/// </summary>
		public static bool TryAddFiles(ICollection<FileReferenceObject> files, ReferenceObject referenceObject)
		{
			// An empty collection links nothing and returns false before any lookup or check-out.
			if (files.Count == 0)
			{
				return false;
			}

			var linkGroup = FindFileLink(referenceObject);

			if (linkGroup == null)
			{
				return false;
			}

			// An object checked out by another user in a reference that supports the desktop is
			// left untouched and reported as false.
			if (referenceObject.Reference.ParameterGroup.SupportsDesktop && referenceObject.IsCheckedOut && !referenceObject.IsCheckedOutByCurrentUser)
			{
				return false;
			}

			var anyExceptionOccurred = false;

			// Captured before CheckOut, so only a check-out made here is checked in again at the
			// end.
			var isCheckOutNeed = !referenceObject.IsCheckedOut && referenceObject.CanCheckOut;

			if (referenceObject.CanCheckOut)
			{
				referenceObject.CheckOut();
			}

			if (linkGroup.IsLinkToMany)
			{
				var fileLink = (OneToManyLink)referenceObject.Links.ToMany[linkGroup];

				fileLink.Objects.Reload();

				referenceObject.Modify(_ =>
				{
					foreach (var file in files)
					{
						fileLink.AddLinkedObject(file);
					}
				});
				anyExceptionOccurred = true;
			}

			if (linkGroup.IsLinkToOne)
			{
				var fileLink = referenceObject.Links.ToOne[linkGroup];

				referenceObject.Modify(_ => { fileLink.SetLinkedObject(files.First()); });

				anyExceptionOccurred = true;
			}

			if (isCheckOutNeed)
			{
				referenceObject.CheckIn(Resources.LinkConvertedFiles);
			}

			// True means one of the link branches above wrote a link; false comes only from the
			// early exits.
			return anyExceptionOccurred;
		}

		/// <summary>
		///  возвращаем ссылку на файлы в выражении СОДЕРЖИТ или ОДИН-К-ОДНОМУ
		/// </summary>
		private static ParameterGroup FindFileLink(ReferenceObject referenceObject)
		{
			// Searches in priority order: the nomenclature files relation, then any to-many link
			// to the system files group, then a to-one link to it; null if none is found.
			ParameterGroup linkGroup = null;

			if (referenceObject is NomenclatureReferenceObject)
				linkGroup = referenceObject.Links.ToMany.LinkGroups.Find(
					NomenclatureReferenceObject.RelationKeys.Files);
			if (linkGroup == null)
				linkGroup = referenceObject.Links.ToMany.LinkGroups.FindLinkTo(
					SystemParameterGroups.Files);
			if (linkGroup == null)
				linkGroup = referenceObject.Links.ToOne.LinkGroups.FindLinkTo(
					SystemParameterGroups.Files);

			return linkGroup;
		}
	}
}
