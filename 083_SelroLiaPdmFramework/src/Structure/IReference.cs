/*
 * Describes a reference and its user interface. IReference adds to Guid-based item lookup: it
 * selects and finds parameters, selects items by base type or filter, reads parameters in bulk and
 * creates controls. IReferenceControl wraps the created Windows Forms control and points back to
 * its reference. IReferenceInfo gives the reference's name, Guid and icon.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SelroLia.PdmFramework.Commands;
using SelroLia.PdmFramework.Repository;

namespace SelroLia.PdmFramework.Structure
{
	public interface IReference : IReferenceItemRepository
	{
		IReferenceInfo ReferenceInfo { get; }

		IParameterInfo SelectParameterInfo();
		IParameterInfo SelectParameterInfo(IntPtr owner);
		IParameterInfo FindParameterInfo(Guid guid);

		IParameterDescription SelectParameterDescription();
		IParameterDescription SelectParameterDescription(IntPtr owner);
		IParameterDescription SelectParameterDescription(String description);
		IParameterDescription SelectParameterDescription(IntPtr owner, String description);
		IParameterDescription GetParameterDescription(String description);

		IReferenceControl CreateControl();
		IReferenceControl CreateControl(String filter);

		IReferenceItem SelectReferenceItem(Guid baseTypeId);
		IReferenceItem SelectReferenceItem(String filter);

        /// <summary>
        /// The result is keyed by reference item, and each item maps to its parameter objects for
        /// the given descriptions, so many items are read in one call.
        /// </summary>
        Dictionary<IReferenceItem, IEnumerable<IParameterObject>> GetParameters(IEnumerable<IReferenceItem> objects,
            IEnumerable<IParameterDescription> descriptions);
    }

	public interface IReferenceControl : IPdmCommandsRepository
	{
		Control Control { get; }
		IReference Reference { get; }
		void Close();
		void Refresh();
	}

	public interface IReferenceInfo
	{
		String Name { get; }
		Guid Guid { get; }
		Icon Icon { get; }
	}
}
