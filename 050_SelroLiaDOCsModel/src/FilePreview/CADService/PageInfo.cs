/*
 * Describes a CAD page as a data contract: its name, visibility, numeric type, index and optional
 * properties, where the properties carry paper details of format and orientation. Beyond
 * constructors that set the same values the setters do, the types hold no logic, so a page can be
 * built in one call or filled in later.
 */
#region Using Directives

using System.Runtime.Serialization;

#endregion

namespace SelroLia.DOCs.Model.FilePreview.CADService
{
    #region PageInfo

	/// <summary>
	/// DataContractSerializer writes members in their Order values and does not run these
	/// constructors when reading, so deserialized pages get their values only through the setters.
	/// </summary>
	[DataContract]
	public class PageInfo
    {
        #region Constructors

        public PageInfo(string name, bool visible, int type, int index)
        {
            this.Name = name;
            this.Visible = visible;
            this.Type = type;
            this.Index = index;
        }

        public PageInfo(string name, bool visible, int type, int index, PageProperties properties) :
            this(name, visible, type, index)
        {
            this.Properties = properties;
        }

        #endregion

        #region Properties

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual string Name { get; set; }

		/// <summary>
		/// With EmitDefaultValue off, a hidden page, a Type of 0 or an Index of 0 is left out of
		/// the output and reads back as the same default.
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual bool Visible { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual int Type { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual int Index { get; set; }
		
		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual PageProperties Properties { get; set; }

        #endregion

        public override string ToString()
        {
            return Name;
        }

    }
	#endregion

    #region PageProperties

    [DataContract]
    public class PageProperties
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual PaperInfo Paper { get; set; }

    }

    #endregion

    #region PaperInfo

    [DataContract]
    public class PaperInfo
    {
        public PaperInfo(string format, PaperOrientation orientation)
        {
            this.Format = format;
            this.Orientation = orientation;
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual string Format { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual PaperOrientation Orientation { get; set; }
    }

    #endregion
}
