/*
 * Holds the files attached to an appointment and answers whether a given file is among them by
 * comparing each one against a name and byte content. Instances are created only through the
 * nested Factory, because the constructor is private.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Messages
{
	public class EmbeddedFilesReference : SpecialReference<AppointmentEmbeddedFile>
	{
		private EmbeddedFilesReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		protected override AppointmentEmbeddedFile CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new AppointmentEmbeddedFile(this);
		}

		public bool ContainsFile(string fileName, byte[] binaryData)
		{
			return ContainsFile(fileName, binaryData, false);
		}

		/// <summary>
		/// Scans Objects in order and returns on the first file that AppointmentEmbeddedFile.Equals
		/// matches.
		/// </summary>
		public bool ContainsFile(string fileName, byte[] binaryData, bool ignoreFileName)
		{
			foreach (AppointmentEmbeddedFile file in Objects)
			{
				if (file.Equals(fileName, binaryData, ignoreFileName))
					return true;
			}

			return false;
		}

		public AppointmentEmbeddedFile FindFile(byte[] binaryData)
		{
			foreach (AppointmentEmbeddedFile file in Objects)
			{
				// Calls Equals with ignoreFileName set to true, as ContainsFile does with that
				// flag, and returns the first match or null.
				if (file.Equals(String.Empty, binaryData, true))
					return file;
			}

			return null;
		}

		internal class Factory : SpecialReferenceFactory<EmbeddedFilesReference, ClassTree>
		{
			public Factory()
			{
			}

			public override EmbeddedFilesReference CreateReference(ParameterGroup masterGroup)
			{
				return new EmbeddedFilesReference(masterGroup);
			}

			/// <summary>
			/// Returns null, so this reference gets no class tree of its own.
			/// </summary>
			public override ClassTree CreateClassTree(ParameterGroup masterGroup)
			{
				return null;
			}
		}
	}
}
