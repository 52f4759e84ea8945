/*
 * Class tree of the file conversion modules, with keys for the general module class and the CAD
 * module class, and properties that find each class by its Guid.
 */
using System;

using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.ConversionTaskQueue.FileConversionModule
{
	public class FileConversionModuleTypes : SpecialClassTree<FileConversionModuleType>
	{
		// ReSharper disable InconsistentNaming
	    public static class Keys
		{
			public static readonly Guid FileConversionModuleReferenceObject	= new Guid("084756b7-b970-4914-93b3-a7f12d0c6ebb");
			public static readonly Guid SelroLiaCadConversionModuleReferenceObject	= new Guid("3383f7d1-67dc-4b61-8c5a-924238656b50");
		}
	
	    /// <summary>
	    /// Internal, so these trees are created only within this assembly.
	    /// </summary>
	    internal FileConversionModuleTypes(Structure.ParameterGroup group) : base(group)
	    {
	    }
	
	    public FileConversionModuleType FileConversionModuleReferenceObject => Find(Keys.FileConversionModuleReferenceObject);
        public FileConversionModuleType SelroLiaCadConversionModuleReferenceObject => Find(Keys.SelroLiaCadConversionModuleReferenceObject);

        protected override FileConversionModuleType CreateClassObject(Guid classGuid)
		{
			// Every class, whatever its Guid, becomes a FileConversionModuleType.
			return new FileConversionModuleType(this);
		}
	}
}
