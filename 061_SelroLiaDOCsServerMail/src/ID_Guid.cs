/*
 * Object id paired with its Guid; GetItemID fills it from the s_ObjectID and s_Guid columns.
 */
using System;

namespace SelroLia.DOCs.Server.Mail
{
	internal class ID_Guid
	{
		#region Свойства

		public int s_ObjectID { get; set; }

		public Guid s_Guid { get; set; } = Guid.Empty;

		#endregion

		#region Конструкторы

		public ID_Guid()
		{
		}

		public ID_Guid(int id, Guid guid)
		{
			s_ObjectID = id;
			s_Guid = guid;
		}

		#endregion
	}
}
