/*
 * Holds one style element's settings as fields of a reference object and decides whether the style
 * applies to a project element. Visual, text, label and font settings are built lazily. The first
 * getter call runs LoadSettings, which creates them through overridable factory methods, snapshots
 * the visual and label defaults, then overlays the XML stored in ElementStyleSettings.
 * SaveSettings writes them back as XML, keeping only visual types that were loaded from storage or
 * differ from their defaults. Match combines the element type, an additional condition or a
 * deserialized filter, and the linked highlighted date types, and OnReloadObject drops all cached
 * state so the next getter reloads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.ScheduleChart.Styles;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Styles.Settings;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.StyleSets;

namespace SelroLia.DOCs.References.Styles
{
	/// <summary>
	/// Derived classes choose the initial settings by overriding the Create methods; loading,
	/// saving and matching are done here.
	/// </summary>
	public abstract class BaseStyleElementObject : StyleReferenceObject, IDisposable
	{
		internal BaseStyleElementObject( StylesReference reference ) : base( reference )
		{
		}

		/// <summary>
		/// Raw integer behind ElementType, read through the base indexer and cast, so the stored
		/// field must be an Int32Parameter or the cast throws InvalidCastException.
		/// </summary>
		public Int32Parameter Utilization
		{
			get { return (Int32Parameter)this[FieldKeys.Utilization]; }
		}

		public StringParameter FilterTerms
		{
			get { return (StringParameter)this[FieldKeys.FilterTerms]; }
		}

		public Int32Parameter Additional
		{
			get { return (Int32Parameter)this[FieldKeys.Additional]; }
		}

		/// <summary>
		/// XML text holding the settings; LoadSettings reads it once and SaveSettings overwrites
		/// it.
		/// </summary>
		public StringParameter ElementStyleSettings
		{
			get { return (StringParameter)this[FieldKeys.ElementStyleSettings]; }
		}

		/// <summary>
		/// Locks and loads on first use; taking _locker again inside LoadSettings is fine because
		/// Monitor locks are reentrant on the same thread. The live dictionary is returned, so
		/// edits by callers change what SaveSettings writes.
		/// </summary>
		public Dictionary<VisualType, VisualSetting> GetVisualSettings()
		{
			lock( _locker )
			{
				if( _visualSettings == null )
				{
					LoadSettings();
				}

				return _visualSettings;
			}
		}

		/// <summary>
		/// Relies on LoadSettings for the lazy load and lock; after the first load it returns the
		/// cached dictionary at once.
		/// </summary>
		public Dictionary<TextPosition, TextSetting> GetTextSettings()
		{
			LoadSettings();
			return _textSettings;
		}
		
		public Dictionary<Tuple<VisualType, LabelType>, LabelSetting> GetLabelSettings()
		{
			LoadSettings();
			return _labelSettings;
		}

        public FontSetting GetFontSetting()
        {
	        LoadSettings();
	        return _fontSetting;
        }

		/// <summary>
		/// Returns null instead of throwing when the type has no entry, for example when the
		/// derived CreateVisualSettings did not add it.
		/// </summary>
		public VisualSetting GetVisualSetting( VisualType visualType )
		{
			VisualSetting visualSetting;

			if( !GetVisualSettings().TryGetValue( visualType, out visualSetting ) )
			{
				return null;
			}

			return visualSetting;
		}
		
		public TextSetting GetTextSetting( TextPosition textPosition )
		{
			TextSetting textSetting;

			if( !GetTextSettings().TryGetValue( textPosition, out textSetting ) )
			{
				return null;
			}

			return textSetting;
		}
		
		/// <summary>
		/// Label entries are keyed by the pair of visual and label type; a freshly built Tuple
		/// finds the entry because Tuple compares by its items.
		/// </summary>
		public LabelSetting GetLabelSetting( VisualType visualType, LabelType labelType )
		{
			var settings = GetLabelSettings();
			var labelKey = GenerateLabelKey( visualType, labelType );
			LabelSetting labelSetting;

			if( !settings.TryGetValue( labelKey, out labelSetting ) )
			{
				return null;
			}

			return labelSetting;
		}

		/// <summary>
		/// Stored as an integer in Utilization, so any integer round-trips through the cast, even
		/// one with no named ProjectElementType value.
		/// </summary>
		public ProjectElementType ElementType
		{
			get { return (ProjectElementType)Utilization.Value; }
			set { Utilization.Value = (Int32)value; }
		}

		/// <summary>
		/// Private view of Additional as AdditionalCondition; MatchSpecialCondition throws for
		/// values outside its handled cases.
		/// </summary>
		AdditionalCondition SpecialCondition
		{
			get { return (AdditionalCondition)Additional.Value; }
			set { Additional.Value = (int)value; }
		}

		/// <summary>
		/// The default copies are cloned before the stored XML is read, so they keep the factory
		/// values and later let GetVisualTypesToSerialize spot user changes. Text and font settings
		/// get no default copy.
		/// </summary>
		void InitializeSettings()
		{
			 _visualSettings = CreateVisualSettings();
			_labelSettings = CreateLabelSettings();

			_defaultVisualSettings = _visualSettings.ToDictionary( kvp => kvp.Key, kvp => kvp.Value.Clone() );
			_defaultLabelSettings = _labelSettings.ToDictionary( kvp => kvp.Key, kvp => kvp.Value.Clone() );

			_textSettings = CreateTextSettings();
            _fontSetting = CreateFontSetting();

            // Filled by DeserializeSettings with each visual type found in stored XML, so those
            // types keep being saved even after being reset to defaults.
            _deserializedVisualTypes = new HashSet<VisualType>();
		}

		protected virtual Dictionary<VisualType, VisualSetting> CreateVisualSettings()
		{
			return new Dictionary<VisualType, VisualSetting>();
		}
		
		protected virtual Dictionary<TextPosition, TextSetting> CreateTextSettings()
		{
			return new Dictionary<TextPosition, TextSetting>();
		}

        protected virtual FontSetting CreateFontSetting()
        {
	        return FontSetting.CreateDefault();
        }

		protected virtual Dictionary<Tuple<VisualType, LabelType>, LabelSetting> CreateLabelSettings()
		{
			return new Dictionary<Tuple<VisualType, LabelType>, LabelSetting>();
		}

		protected Tuple<VisualType, LabelType> GenerateLabelKey( VisualType visualType, LabelType labelType )
		{
			return new Tuple<VisualType, LabelType>( visualType, labelType );
		}

		/// <summary>
		/// A non-null _visualSettings marks the load as done, so InitializeSettings must run before
		/// deserializing. The whole sequence runs under _locker, so concurrent first calls load
		/// only once.
		/// </summary>
		void LoadSettings()
		{
			lock( _locker )
			{
				if( _visualSettings != null )
				{
					return;
				}

				InitializeSettings();

				DeserializeSettings( ElementStyleSettings.Value );
			}
		}

		/// <summary>
		/// Writes only while the object is in its Changing state; otherwise the call does nothing
		/// and in-memory edits are not stored.
		/// </summary>
		public void SaveSettings()
		{
			if( Changing )
			{
				ElementStyleSettings.Value = SerializeSettings();
			}
		}

		/// <summary>
		/// Writes one Settings root with four sections in fixed order: visual, text, font, label.
		/// Each entry carries its key as enum-name attributes, which DeserializeSettings parses
		/// back with Enum.TryParse.
		/// </summary>
		string SerializeSettings()
		{
			var visualTypesToSerialize = GetVisualTypesToSerialize();
			var builder = new StringBuilder();

			using (var writerContext = XmlSerializerManager.Write(builder, ServerGateway.Connection))
			{
				var writer = writerContext.Writer;

				writer.WriteStartElement( "Settings" );
				{
					writer.WriteStartElement( "VisualSettings" );
					{
						foreach( var pair in GetVisualSettings() )
						{
							var visualType = pair.Key;
							if( visualTypesToSerialize.Contains( visualType ) )
							{
								var visualSetting = pair.Value;

								writer.WriteStartElement( "VisualSetting" );
								writer.WriteAttributeString( "VisualType", visualType.ToString() );
								( (IXmlSerializable)visualSetting ).WriteXml( writer );
								writer.WriteEndElement();
							}
						}
					}
					writer.WriteEndElement();

					writer.WriteStartElement( "TextSettings" );
					{
						foreach( var pair in GetTextSettings() )
						{
							// A text setting with no parameter, path, formula or format, an indent
							// of exactly 4.0 and hidden is left out; on load, the factory-created
							// entry for that position stays as it is.
							if( string.IsNullOrWhiteSpace( pair.Value.Parameter ) &&
								string.IsNullOrWhiteSpace( pair.Value.UniversalPath ) &&
								pair.Value.Formula == null &&
								string.IsNullOrWhiteSpace( pair.Value.Format ) &&
								pair.Value.Indent == 4.0 &&
								!pair.Value.IsVisible )
							{
								continue;
							}

							writer.WriteStartElement( "TextSetting" );

							var textPosition = pair.Key;
							var textSetting = pair.Value;
							writer.WriteAttributeString( "TextPosition", textPosition.ToString() );
							( (IXmlSerializable)textSetting ).WriteXml( writer );

							writer.WriteEndElement();
						}
					}
					writer.WriteEndElement();	

					writer.WriteStartElement( "FontSetting" );
					{
						( (IXmlSerializable)GetFontSetting() ).WriteXml( writer );
					}
					writer.WriteEndElement();

					writer.WriteStartElement( "LabelSettings" );
					{
						foreach( var pair in GetLabelSettings() )
						{
							var visualType = pair.Key.Item1;
							// A label is written only when its visual type is in the set;
							// GetVisualTypesToSerialize adds the visual type when any of its
							// labels changed, so changed labels are not lost.
							if( visualTypesToSerialize.Contains( visualType ) )
							{
								writer.WriteStartElement( "LabelSetting" );
								{
									var labelType = pair.Key.Item2;
									var labelSetting = pair.Value;

									writer.WriteAttributeString( "VisualType", visualType.ToString() );
									writer.WriteAttributeString( "LabelType", labelType.ToString() );
									( (IXmlSerializable)labelSetting ).WriteXml( writer );
								}
								writer.WriteEndElement();
							}
						}
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			
			return builder.ToString();
		}

		/// <summary>
		/// Starts from the types read from storage, then adds each type present now that either has
		/// no default or compares unequal (!=) to its default, or has any label setting without a
		/// default or unequal to it. Example: if only the label for (T, L) changed, T is added, and
		/// T's visual setting and all its labels are written.
		/// </summary>
		HashSet<VisualType> GetVisualTypesToSerialize()
		{
			LoadSettings();

			var visualTypesToSerialize = new HashSet<VisualType>( _deserializedVisualTypes );

			foreach( VisualType visualType in Enum.GetValues( typeof( VisualType ) ).Cast<VisualType>() )
			{
				VisualSetting visualSetting;
				if( !_visualSettings.TryGetValue( visualType, out visualSetting ) )
				{
					continue;
				}

				if( visualTypesToSerialize.Contains( visualType ) )
				{
					continue;
				}

				// сериализуем, если хотя бы одна из настроек была изменена

				VisualSetting defaultVisualSetting;
				if( !_defaultVisualSettings.TryGetValue( visualType, out defaultVisualSetting ) ||
					visualSetting != defaultVisualSetting )
				{
					visualTypesToSerialize.Add( visualType );
					continue;
				}

				foreach( LabelType labelType in Enum.GetValues( typeof( LabelType ) ).Cast<LabelType>() )
				{
					var key = new Tuple<VisualType, LabelType>( visualType, labelType );

					LabelSetting labelSetting;
					if( !_labelSettings.TryGetValue( key, out labelSetting ) )
					{
						continue;
					}

					LabelSetting defaultLabelSetting;
					if( !_defaultLabelSettings.TryGetValue( key, out defaultLabelSetting) ||
						labelSetting != defaultLabelSetting )
					{
						visualTypesToSerialize.Add( visualType );
					}
				}
			}

			return visualTypesToSerialize;
		}

		/// <summary>
		/// Scans every start element in document order and dispatches by name, so the section
		/// wrappers are passed over. Entries with unparsable enum attributes are skipped. Parsed
		/// keys must already exist in the dictionaries from the Create methods, since indexing a
		/// missing key throws KeyNotFoundException.
		/// </summary>
		void DeserializeSettings( string xml )
		{
			if( string.IsNullOrWhiteSpace( xml ) )
			{
				return;
			}

			using( var reader = new StringReader( xml ) )
			using (var readerContext = XmlSerializerManager.Read(reader, ServerGateway.Connection))
			{
				var xmlReader = readerContext.Reader;

				while (xmlReader.Read())
				{
					if (!xmlReader.IsStartElement())
					{
						continue;
					}

					VisualType visualType;
					TextPosition textPosition;

					switch (xmlReader.Name)
					{
						case "VisualSetting":
						case "LabelSetting":

							if (!Enum.TryParse(xmlReader.GetAttribute("VisualType"), out visualType))
							{
								continue;
							}
							IXmlSerializable dest;

							if (xmlReader.Name == "LabelSetting")
							{
								LabelType labelType;
								if (!Enum.TryParse(xmlReader.GetAttribute("LabelType"), out labelType))
								{
									continue;
								}

								dest = _labelSettings[GenerateLabelKey(visualType, labelType)];
							}
							else
							{
								dest = _visualSettings[visualType];
								// Only visual entries are recorded; a type that appears just in
								// label entries is not added here.
								_deserializedVisualTypes.Add(visualType);
							}

							// ReadXml is called on the existing instance rather than replacing the
							// dictionary entry.
							dest.ReadXml(xmlReader);
							break;

						case "TextSetting":

							if (!Enum.TryParse(xmlReader.GetAttribute("TextPosition"), out textPosition))
							{
								continue;
							}

							((IXmlSerializable)_textSettings[textPosition]).ReadXml(xmlReader);
							break;
						
						case "FontSetting":

							( (IXmlSerializable)GetFontSetting() ).ReadXml( xmlReader );
							break;
					}
				}
			}
		}

		/// <summary>
		/// All three checks must pass and are evaluated left to right with short-circuiting, so the
		/// later checks run only when the element type matches.
		/// </summary>
		public bool Match( ProjectElement projectElement, AdditionalStyleSelectionInfo additionalStyleSelectionInfo )
		{
			if( projectElement == null )
			{
				throw new ArgumentNullException( "projectElement" );
			}

			return
				ElementType.Match( projectElement ) &&
				MatchSpecialCondition( projectElement, additionalStyleSelectionInfo ) &&
				MatchHighlightedDates( additionalStyleSelectionInfo );
		}

		bool MatchSpecialCondition( ProjectElement projectElement, AdditionalStyleSelectionInfo additionalStyleSelectionInfo )
		{
			// For the Special element type, the filter alone decides and SpecialCondition is
			// ignored.
			if( ElementType == ProjectElementType.Special )
			{
				return MatchFilter( projectElement );
			}

			// An actual date equal to its parameter's EmptyValue means not yet started or
			// finished. Example for RunningWithDelay: the actual start is set, the actual end is
			// empty, and the actual start is later than the planned start.
			switch( SpecialCondition )
			{
			case AdditionalCondition.None:
				return true;

			case AdditionalCondition.NotStarted:
				return projectElement.ActualStartDate.Value == projectElement.ActualStartDate.EmptyValue;

			// Compares with DateTime.Today, so the result for the same element can change from one
			// day to the next.
			case AdditionalCondition.WaitForStart:
				return
					projectElement.ActualStartDate.Value == projectElement.ActualStartDate.EmptyValue &&
					projectElement.StartDate.Value > DateTime.Today;

			case AdditionalCondition.Running:
				return
					projectElement.ActualStartDate.Value != projectElement.ActualStartDate.EmptyValue &&
					projectElement.ActualEndDate.Value == projectElement.ActualEndDate.EmptyValue;

			case AdditionalCondition.RunningWithDelay:
				return
					projectElement.ActualStartDate.Value != projectElement.ActualStartDate.EmptyValue &&
					projectElement.ActualEndDate.Value == projectElement.ActualEndDate.EmptyValue &&
					projectElement.ActualStartDate.Value > projectElement.StartDate.Value;

			case AdditionalCondition.Completed:
				return projectElement.ActualEndDate.Value != projectElement.ActualEndDate.EmptyValue;

			case AdditionalCondition.CompletedWithDateDelay:
				return
					projectElement.ActualEndDate.Value != projectElement.ActualEndDate.EmptyValue &&
					projectElement.ActualEndDate.Value > projectElement.EndDate.Value;

			case AdditionalCondition.CompletedWithDurationDelay:
				return
					projectElement.ActualEndDate.Value != projectElement.ActualEndDate.EmptyValue &&
					projectElement.ActualDuration.Value > projectElement.Duration.Value;

			case AdditionalCondition.CriticalPath:
				return additionalStyleSelectionInfo.IsPartOfCriticalPath;

			case AdditionalCondition.Special:
				return MatchFilter( projectElement );

			default:
				throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// With no filter terms there is no restriction, so the condition matches every element.
		/// </summary>
		bool MatchFilter( ProjectElement projectElement )
		{
			var filter = GetFilter();

			return filter == null || filter.Match( projectElement );
		}

		/// <summary>
		/// Caches the deserialized filter until reload; when FilterTerms is blank nothing is cached
		/// and the check repeats on each call.
		/// </summary>
		Filter GetFilter()
		{
			if( _filter != null )
			{
				return _filter;
			}

			if( FilterTerms.Value.IsNotNullOrWhiteSpace() )
			{
				_filter = Filter.Deserialize( FilterTerms, Reference.Connection );
			}

			return _filter;
		}

		/// <summary>
		/// Passes when the style has no linked date types; otherwise at least one linked type's
		/// Guid must be in the caller's highlighted set.
		/// </summary>
		bool MatchHighlightedDates( AdditionalStyleSelectionInfo additionalStyleSelectionInfo )
		{
			return
				HighlightedDateTypes.IsNullOrEmpty() ||
				HighlightedDateTypes.Any( t => additionalStyleSelectionInfo.HighlightedDateTypes.Contains( t.Guid ) );
		}

		/// <summary>
		/// Yields the filter's reference paths, or nothing when there is no filter; as an iterator,
		/// it calls GetFilter only once enumeration starts.
		/// </summary>
		public IEnumerable<Model.Search.Path.ReferencePath> GetPathInStyleMatching()
		{
			var filter = GetFilter();

			if( filter == null )
			{
				yield break;
			}

			foreach( var reverseReferencePath in filter.GetReferencePaths() )
			{
				yield return reverseReferencePath;
			}
		}

		/// <summary>
		/// Nulls every cache before the base reload, so the next getter sees _visualSettings as
		/// null and rebuilds from the reloaded ElementStyleSettings.
		/// </summary>
		protected override void OnReloadObject( bool throwOnError, bool lockObject )
		{
			_visualSettings = null;
			_textSettings = null;
            _fontSetting = null;
			_labelSettings = null;
			_filter = null;
			
			_defaultVisualSettings = null;
			_defaultLabelSettings = null;
			_deserializedVisualTypes = null;

			base.OnReloadObject( throwOnError, lockObject );
		}

		/// <summary>
		/// Disposes the cached filter if one was built.
		/// </summary>
		public void Dispose()
		{
			_filter?.Dispose();
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Guards the lazy load in LoadSettings and GetVisualSettings.
		/// </summary>
		readonly object _locker = new object();
		Dictionary<VisualType, VisualSetting> _visualSettings;
		Dictionary<TextPosition, TextSetting> _textSettings;
		Dictionary<Tuple<VisualType, LabelType>, LabelSetting> _labelSettings;
        FontSetting _fontSetting;

		Dictionary<VisualType, VisualSetting> _defaultVisualSettings;
		Dictionary<Tuple<VisualType, LabelType>, LabelSetting> _defaultLabelSettings;
		HashSet<VisualType> _deserializedVisualTypes;
		Filter _filter;

		/// <summary>
		/// Linked date type objects; an empty list makes MatchHighlightedDates ignore highlighted
		/// dates.
		/// </summary>
		public ReferenceObjectCollection HighlightedDateTypes =>
			Links.ToMany[RelationKeys.StyleElementHighlightedDateTypes].Objects;
	}
}
