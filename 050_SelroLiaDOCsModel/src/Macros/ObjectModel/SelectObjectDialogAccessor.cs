/*
 * Wraps a select-object dialog for macros, exposing its options, selection and display as
 * properties that pass through to the dialog. Initialize must run before any member is used,
 * because it creates the dialog from the macro context and fills both fields. Subclasses decide,
 * through the two factory methods, how raw reference objects become accessor objects and lists.
 * The getters call those methods on each read.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public abstract class SelectObjectDialogAccessor<T, TList> : MarshalByRefObject where T : ObjectAccessor where TList : ObjectAccessorList<T>, new()
	{
		protected ISelectObjectDialog _dialog;
		protected MacroContext _context;


		internal SelectObjectDialogAccessor()
		{
		}

		internal void Initialize(MacroContext ctx, string referenceName)
		{
			_context = ctx;
			_dialog = _context.CreateSelectObjectDialog(referenceName);
			_context.Register(this);
		}

		protected abstract T CreateObjectInstance(ReferenceObject refObj, MacroContext context);
		protected abstract TList CreateListInstance(System.Collections.Generic.IEnumerable<ReferenceObject> refObjList, MacroContext context);

		#region Properties

		[Info(Language.EN, "Multiple Select")]
		public bool MultipleSelect
		{
			get
			{
				return _dialog.MultipleSelect;
			}
			set
			{
				_dialog.MultipleSelect = value;
			}
		}

		[Info(Language.EN, "Filter")]
		public string Filter
		{
			get
			{
				return _dialog.Filter.ToString();
			}
			set
			{
				// The filter text is parsed against the dialog's reference info description when
				// there is one, otherwise against the reference's parameter group.
				_dialog.Filter = Search.Filter.Parse(value, _dialog.ReferenceInfo?.Description ?? _dialog.Reference.ParameterGroup);
			}
		}

		[Info(Language.EN, "Selected Objects")]
		public TList SelectedObjects
		{
			get
			{
				return CreateListInstance(_dialog.SelectedObjects, _context);
			}
		}

		[Info(Language.EN, "Focused Object")]
		public T FocusedObject
		{
			get
			{
				return CreateObjectInstance(_dialog.FocusedObject, _context);
			}
			set
			{
				// Upcasting to ObjectAccessor first lets the compiler apply the conversion from
				// ObjectAccessor to ReferenceObject, which it would not look up on the type
				// parameter T.
				_dialog.FocusedObject = (ReferenceObject)(ObjectAccessor)value;
			}
		}

		[Info(Language.EN, "Root Object")]
		public T RootObject
		{
			get
			{
				return CreateObjectInstance(_dialog.RootObject, _context);
			}
			set
			{
				_dialog.RootObject = (ReferenceObject)(ObjectAccessor)value;
			}
		}

		[Info(Language.EN, "Show")]
		public bool Show()
		{
			return _dialog.Show();
		}

		[Info(Language.EN, "Caption")]
		public string Caption
		{
			get
			{
				return _dialog.Caption;
			}
			set
			{
				_dialog.Caption = value;
			}
		}

		[Info(Language.EN, "View")]
		public string View
		{
			get
			{
				return _dialog.View;
			}
			set
			{
				_dialog.View = value;
			}
		}
		#endregion
	}
}
