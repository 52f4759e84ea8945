/*
 * Describes a memo text control in a dialog layout: context and macro-source strings, a scroll-bar
 * setting and three flags, all written to XML, read back and copied. Only non-default values are
 * written. Reading sets only the properties whose elements are present and parse, so absent
 * elements leave the current values in place.
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public class MemoDescription : ItemDescription
	{
		#region Поля и свойства

		#region Константы

		public const string MemoString = "Memo";

		/// <summary>
		/// XML-элемент Context.
		/// </summary>
		public const string ContextString = "Context";

		/// <summary>
		/// XML-элемент MacrosSource.
		/// </summary>
		public const string MacrosSourceString = "MacrosSource";

		/// <summary>
		/// XML-элемент ScrollBarsString.
		/// </summary>
		public const string ScrollBarsString = "ScrollBars";

		/// <summary>
		/// XML-элемент WordWrapString.
		/// </summary>
		public const string WordWrapString = "WordWrap";

		/// <summary>
		/// XML-элемент IsMultiLineString.
		/// </summary>
		public const string IsMultiLineString = "IsMultiLine";

		/// <summary>
		/// XML-элемент ShowBorderString.
		/// </summary>
		public const string ShowBorderString = "ShowBorder";

		#endregion

		public string Context { get; set; }

		public string MacrosSource { get; set; }

		public ScrollBars ScrollBars { get; set; }

		public bool WordWrap { get; set; }

		public bool IsMultiLine { get; set; }

		public bool ShowBorder { get; set; }

		#endregion

		#region Переопределенные методы

		protected override XElement GetXmlElementInstance()
		{
			return new XElement( ControlString, new XAttribute( TypeString, MemoString ) );
		}

		protected override void FillXmlElement( XElement element )
		{
			// Base content goes first, so these children follow it in document order.
			base.FillXmlElement( element );

			// Context
			if ( !string.IsNullOrEmpty( Context ) )
				element.Add( new XElement( ContextString, Context ) );

			// Null and empty strings are both omitted; on a fresh instance either one reads back
			// as null.
			if ( !string.IsNullOrEmpty( MacrosSource ) )
				element.Add( new XElement( MacrosSourceString, MacrosSource ) );

			// ScrollBars is written in its ToString form and left out when its value is 0.
			if ( ScrollBars != 0 )
				element.Add( new XElement( ScrollBarsString, this.ScrollBars ) );

			// Flags are written only when true, so a false flag is carried by the element's
			// absence.
			if ( WordWrap )
				element.Add( new XElement( WordWrapString, WordWrap ) );

			if ( IsMultiLine )
				element.Add( new XElement( IsMultiLineString, IsMultiLine ) );

			if ( ShowBorder )
				element.Add( new XElement( ShowBorderString, ShowBorder ) );
		}

		protected internal override void ReadXmlElement( XElement element )
		{
			base.ReadXmlElement( element );

			foreach ( XElement i in element.Elements() )
			{
				switch ( i.Name.LocalName )
				{
					case ContextString:
						// Strings are taken as they are; an empty element yields an empty string,
						// not null.
						this.Context = i.Value;
						break;

					case MacrosSourceString:
						this.MacrosSource = i.Value;
						break;

					case ScrollBarsString:
						ScrollBars result;
						// Enum.TryParse accepts a member name or a numeric string; anything else
						// leaves ScrollBars unchanged.
						if ( !Enum.TryParse( i.Value, out result ) )
							break;

						this.ScrollBars = result;
						break;

					case WordWrapString:
						bool wordWrap;
						// bool.TryParse accepts "True" or "False" in any letter case; other text
						// leaves the flag as it was.
						if ( !bool.TryParse( i.Value, out wordWrap ) )
							break;

						this.WordWrap = wordWrap;
						break;

					case IsMultiLineString:
						bool isMultiLine;
						if ( !bool.TryParse( i.Value, out isMultiLine ) )
							break;

						this.IsMultiLine = isMultiLine;
						break;

					case ShowBorderString:
						bool showBorder;
						if ( bool.TryParse( i.Value, out showBorder ) )
							this.ShowBorder = showBorder;
						break;
				}
			}
		}

		#endregion

		#region Переопределенные методы ICopyable

		public override void CopyFrom( Description description )
		{
			base.CopyFrom( description );

			MemoDescription memoDescription = description as MemoDescription;

			// If the source is not a MemoDescription, only the base copy is done.
			if ( memoDescription == null )
				return;

			this.Context = memoDescription.Context;
			this.MacrosSource = memoDescription.MacrosSource;
			this.ScrollBars = memoDescription.ScrollBars;
			this.WordWrap = memoDescription.WordWrap;
			this.IsMultiLine = memoDescription.IsMultiLine;
			this.ShowBorder = memoDescription.ShowBorder;
		}

		#endregion
	}
}
