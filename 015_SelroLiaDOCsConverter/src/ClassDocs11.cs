/*
 * Models a legacy v11 class record and pairs legacy parameters and classes with the database
 * counterparts chosen for conversion. Each pairing wraps the legacy object and writes every choice
 * of target or import mode straight into its legacy record, raising Changed. That record must
 * exist before any setter runs.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Converter.Legacy;
using static SelroLia.DOCs.Converter.Legacy.LegacyClasses;
using static SelroLia.DOCs.Converter.ComareRefrence;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Converter
{
	#region Классы v11

	public class ClassDocs11
	{
		public int NodeTypeID;
		public string s_Name;
		public string NodeComment;
		public bool Root;
		public Guid s_Guid;
		public int s_ClassID;

		public Byte[] Icon;

		/// <summary>
		/// Holds the import mode and destination GUID that CompareClass edits.
		/// </summary>
		public LegacyClass legacyClass;

		public String FileExtension;

		public override string ToString()
		{
			return s_Name;
		}
	}

	#endregion


	#region Сравнение параметров


	public class CompareParameter
	{
		ParameterDocs11 _oldParameter;
		ParameterInfoCaption _newParameter;

		public ParameterDocs11 OldParameter
		{
			get { return _oldParameter; }
			set { _oldParameter = value; }
		}

		public ParameterInfoCaption NewParameter
		{
			get { return _newParameter; }
			set
			{
				_newParameter = value;
				// The value must be non-null, because its key GUID is copied into the legacy
				// record as the destination.
				_oldParameter.legacyParameter.destinationParameterGUID = _newParameter.Key.Guid;
				_changed = true;
			}
		}

		public SourceImportRec Import
		{
			get { return _oldParameter.legacyParameter.import; }
			set
			{
				_oldParameter.legacyParameter.import = value;
				_changed = true;
			}
		}

		// Создаём связку старого параметра, с новым параметром из БД
		public CompareParameter(ParameterDocs11 oldParameter, ParameterInfoCaption newParameter)
		{
			_oldParameter = oldParameter;
			_newParameter = newParameter;

			// Если новый параметр не выбран, но и не было указания не импортировать этот параметр, то по умолчанию
			// этот параметр должен быть отмечен как импортируемый
			if (NewParameter == null && !SourceImport.Skip(OldParameter.legacyParameter.import))
			{
				OldParameter.legacyParameter.import = SourceImport.auto;
			}
		}

		private bool _changed;
		public bool Changed
		{
			get { return _changed; }
		}
	}


	#endregion Сравнение параметров



	#region Сравнение классов

	public class CompareClass
	{
		ClassDocs11 _oldClass;
		ClassObject _newClass;

		public ClassDocs11 OldClass
		{
			get { return _oldClass; }
			set { _oldClass = value; }
		}

		public ClassObject NewClass
		{
			get { return _newClass; }
			set
			{
				_newClass = value;
				_oldClass.legacyClass.destinationClassGUID = _newClass.Key.Guid;
				_changed = true;
			}
		}

		public SourceImportRec Import
		{
			get { return _oldClass.legacyClass.import; }
			set
			{
				// auto is stored as intoExisting, so after setting auto, Import reads intoExisting
				// and UseClass reads true.
				_oldClass.legacyClass.import = (value == SourceImport.auto) ? SourceImport.intoExisting : value;
				_changed = true;
			}
		}

		// Создаём связку старого класса и нового класса из БД
		public CompareClass(ClassDocs11 oldClass, ClassObject newClass)
		{
			_oldClass = oldClass;
			_newClass = newClass;
		}

		private bool _changed;
		public bool Changed
		{
			get { return _changed; }
		}

		public bool UseClass
		{
			// Only intoExisting counts as used, and any other stored mode, including skip, reads
			// as false.
			get { return Import == SourceImport.intoExisting; }
			// Writing goes through Import, so it also marks the pairing Changed.
			set { Import = value ? SourceImport.intoExisting : SourceImport.skip; }
		}
	}
	#endregion Сравнение классов
}
