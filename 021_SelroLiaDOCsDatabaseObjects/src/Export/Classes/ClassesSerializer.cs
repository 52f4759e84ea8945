using System;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common.TextSerializers;

namespace SelroLia.DOCs.DatabaseObjects.Export.Classes
{
	/// <summary>
	/// Writes class definitions. With settings, only the listed ClassProperties are written.
	/// Incremental mode passes a flag to the writer for each optional field.
	/// </summary>
	internal class ClassesSerializer
	{
		private readonly TextDataWriter _writer;
		private readonly ClassProperties[] _properties;
		private readonly bool _isIncrementalMode;

		public ClassesSerializer( TextDataWriter writer, ExportClassSettings settings = null, ExportMode mode = ExportMode.Normal )
		{
			_writer = writer ?? throw new ArgumentNullException( nameof( writer ) );

			// Null settings mean no property filter, so CanWrite allows every property.
			_properties = settings?.Properties;
			_isIncrementalMode = mode == ExportMode.Incremental;
		}

		public void Serialize( ClassObject classObject )
		{
			if( classObject == null )
				throw new ArgumentNullException( nameof( classObject ) );

			_writer.WriteStartObject( "ClassObject" );
			WriteAttributes( classObject );
			WriteElements( classObject );
			_writer.WriteEndObject();
		}

		private bool CanWrite( ClassProperties property )
		{
			var props = _properties;
			// An empty Properties array is not null, so it blocks every filtered property.
			return props == null || props.Contains( property );
		}

		private void WriteAttributes( ClassObject classObject )
		{
			// Fields without a CanWrite check, such as Name, BaseClassId and GroupId, are always
			// considered whatever the filter says.
			_writer.WriteForcedAttribute( nameof( ClassObject.Name                           ), classObject.Name                                               );
			_writer.WriteAttribute      ( nameof( ClassObject.Description                    ), classObject.Description                   , _isIncrementalMode, CanWrite( ClassProperties.Description        ) );
			_writer.WriteAttribute      ( nameof( ClassObject.BaseClassId                    ), classObject.BaseClassId                                        );
			_writer.WriteAttribute      ( nameof( ClassObject.GroupId                        ), classObject.GroupId                                            );
			_writer.WriteAttribute      ( nameof( ClassObject.SystemType                     ), classObject.SystemType                    , SystemObjectType.Original       );
			_writer.WriteAttribute      ( nameof( ClassObject.PropertiesDisplayType          ), classObject.PropertiesDisplayType         , PropertiesDisplayType.None    , _isIncrementalMode, CanWrite( ClassProperties.PropertiesDisplayType ) );
			_writer.WriteAttribute      ( nameof( ClassObject.UniqueIndexId                  ), classObject.UniqueIndexId                 , _isIncrementalMode, CanWrite( ClassProperties.UniqueIndexId                    ) );
			_writer.WriteAttribute      ( nameof( ClassObject.SchemeId                       ), classObject.SchemeId                      , _isIncrementalMode, CanWrite( ClassProperties.SchemeId                         ) );
			_writer.WriteAttribute      ( nameof( ClassObject.DefaultStageId                 ), classObject.DefaultStageId                , _isIncrementalMode, CanWrite( ClassProperties.DefaultStageId                   ) );
			_writer.WriteAttribute      ( nameof( ClassObject.CanChange                      ), classObject.CanChange                     , ChangeClassType.Both   , _isIncrementalMode, CanWrite( ClassProperties.CanChange                        ) );
			// CanCreateInRoot, UseBaseClassIcon and InheritMasterObjectClasses are given true as
			// their default value; the other booleans use the writer's implicit default.
			_writer.WriteAttribute      ( nameof( ClassObject.CanCreateInRoot                ), classObject.CanCreateInRoot               , true,  _isIncrementalMode, CanWrite( ClassProperties.CanCreateInRoot                   ) );
			_writer.WriteAttribute      ( nameof( ClassObject.UseBaseClassIcon               ), classObject.UseBaseClassIcon              , true,  _isIncrementalMode, CanWrite( ClassProperties.UseBaseClassIcon                  ) );
			_writer.WriteAttribute      ( nameof( ClassObject.Sealed                         ), classObject.Sealed                        , _isIncrementalMode, CanWrite( ClassProperties.Sealed                           ) );
			_writer.WriteAttribute      ( nameof( ClassObject.Abstract                       ), classObject.Abstract                      , _isIncrementalMode, CanWrite( ClassProperties.Abstract                         ) );
			_writer.WriteAttribute      ( nameof( ClassObject.CreateFromPrototype            ), classObject.CreateFromPrototype           , _isIncrementalMode, CanWrite( ClassProperties.CreateFromPrototype              ) );
			_writer.WriteAttribute      ( nameof( ClassObject.SupportsSaveAndCreate          ), classObject.SupportsSaveAndCreate         , _isIncrementalMode, CanWrite( ClassProperties.SupportsSaveAndCreate            ) );
			_writer.WriteAttribute      ( nameof( ClassObject.SupportMultiAttachment         ), classObject.SupportMultiAttachment        , _isIncrementalMode, CanWrite( ClassProperties.SupportMultiAttachment           ) );
			_writer.WriteAttribute      ( nameof( ClassObject.InheritMasterObjectClasses     ), classObject.InheritMasterObjectClasses    , true,  _isIncrementalMode, CanWrite( ClassProperties.InheritMasterObjectClasses       ) );
			_writer.WriteAttribute      ( nameof( ClassObject.Hidden                         ), classObject.Hidden                        , _isIncrementalMode, CanWrite( ClassProperties.Hidden                           ) );
		}

		private void WriteElements( ClassObject classObject )
		{
			// Key is read without a null check, so a class object must have a key or this throws.
			_writer.WriteStartObject( nameof( ClassObject.Key ) );
			_writer.WriteForcedAttribute( nameof( PrimaryKey.Id   ), classObject.Key.Id   );
			_writer.WriteForcedAttribute( nameof( GuidKey.Guid ), classObject.Key.Guid );
			_writer.WriteEndObject();

			// A null Icon is skipped before the writer is called, even in incremental mode.
			if( classObject.Icon != null )
				_writer.WriteElement( nameof( ClassObject.Icon ), classObject.Icon, _isIncrementalMode, CanWrite( ClassProperties.Icon ) );

			_writer.WriteArray ( nameof( ClassObject.ParameterGroups              ), classObject.ParameterGroups               );
			_writer.WriteArray ( nameof( ClassObject.ChildObjectClasses           ), classObject.ChildObjectClasses            );
			_writer.WriteArray ( nameof( ClassObject.MasterObjectClasses          ), classObject.MasterObjectClasses           );

			if( CanWrite( ClassProperties.ShowChangeCommandInObjectProperties ) )
			{
				// In incremental mode an empty element is written for a null value, unlike full
				// mode, so an unset value can be told apart from an omitted one.
				if( classObject.ShowChangeCommandInObjectProperties.HasValue || _isIncrementalMode )
				{
					_writer.WriteStartElement( nameof( ClassObject.ShowChangeCommandInObjectProperties ) );
					if( classObject.ShowChangeCommandInObjectProperties.HasValue )
						_writer.WriteValue( classObject.ShowChangeCommandInObjectProperties.Value );
					_writer.WriteEndElement();
				}
			}

			_writer.WriteArray ( nameof( ClassObject.SwappedToSelfParameterGroups ), classObject.SwappedToSelfParameterGroups  );
			_writer.WriteInnerElement( nameof( ClassObject.Attributes     ), classObject.Attributes    , _isIncrementalMode, CanWrite( ClassProperties.Attributes     ) );
			_writer.WriteInnerElement( nameof( ClassObject.ObjectFormat   ), classObject.ObjectFormat  , _isIncrementalMode, CanWrite( ClassProperties.ObjectFormat   ) );
			_writer.WriteElement     ( nameof( ClassObject.SigningParametersData                      ), classObject.SigningParametersData );
		}
	}
}
