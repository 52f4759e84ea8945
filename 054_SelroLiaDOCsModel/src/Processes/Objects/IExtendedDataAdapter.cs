using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	/// <summary>
	/// Extended data of a procedure or process kept outside its parameters (variables and the
	/// data of its objects), edited in a session: begun, applied or cancelled as a whole or for
	/// one object.
	/// </summary>
	internal interface IExtendedDataAdapter
	{
		bool IsModified { get; }
		ProcessVariableCollection Variables { get; }

		void BeginChanges();
		void ApplyChanges();
		void ApplyChanges(bool endChanges);
		void ApplyChanges(ReferenceObject ro);
		void CancelChanges();
		void CancelChanges(ReferenceObject ro);
	}
}
