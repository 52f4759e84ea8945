/*
 * Class node of the materials tree; IsBlank and IsMaterial test inheritance from the two system
 * groups and decide which object type TechProcessMaterialsReference creates.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.Model.Technology.References.Materials
{
	public class TechProcessMaterialsType : ClassObject
	{
		internal TechProcessMaterialsType( TechProcessMaterialsTypes owner )
			: base( owner )
		{
		}

		public new TechProcessMaterialsTypes Classes
		{
			get
			{
				return (TechProcessMaterialsTypes) base.Classes;
			}
		}

		public bool IsBlank
		{
			get
			{
				return IsInherit( TechProcessMaterialsTypes.Keys.Blank );
			}
		}

        /// <summary>
        /// Checked before IsBlank when the reference creates objects.
        /// </summary>
        public bool IsMaterial
        {
	        get
	        {
		        return IsInherit( TechProcessMaterialsTypes.Keys.Material );
	        }
        }
	}
}
