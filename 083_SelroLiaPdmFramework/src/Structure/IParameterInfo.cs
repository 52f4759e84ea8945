using System;

namespace SelroLia.PdmFramework.Structure
{
	#region - IParameterInfo -
	/// <summary>
	/// Definition of a parameter.
	/// </summary>
	public interface IParameterInfo
	{
		/// <summary>
		/// Возвращает или устанавливает имя параметра.
		/// </summary>
		String Name { get; }

		/// <summary>
		/// Возвращает или устанавливает имя, которое имеет параметр в EDM.
		/// Это имя должно идентифицировать параметр однозначно.
		/// </summary>
		String DBName { get; }
        /// <summary>
        /// Guid identifies the parameter; IReference.FindParameterInfo and
        /// IReferenceItem.FindParameter look parameters up by it.
        /// </summary>
        Guid Guid { get; }
        /// <summary>
        /// SizeLimit is paired with IsSizeLimited, so read it together with that flag.
        /// </summary>
        Int32 SizeLimit { get; }
		Boolean IsSizeLimited { get; }
		/// <summary>
		/// Type flags: IsInt, IsFloat, IsString and IsBlob.
		/// </summary>
		Boolean IsInt { get; }
		Boolean IsFloat { get; }
		Boolean IsString { get; }
		Boolean IsBlob { get; }
		String Comment { get; }
	}
	#endregion
}
