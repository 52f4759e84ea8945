/*
 * Models a reference of inter-operation times. The reference builds its class tree and picks, for
 * each class, the kind of object to create, and classes inheriting the transport-time class also
 * get links to a source and a recipient unit. Each object reads its name and numeric time by fixed
 * Guid field keys and its unit link by a Guid relation key, and turns the time into a TimeSpan.
 * The nested factory builds both the reference and its class tree from one master parameter group.
 */
using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.References.InteroperationalTime
{
  public class InteroperationalTimeReference : SpecialReference<InteroperationalTimeReferenceObject>
  {
    #region Static

    /// <summary>
    /// Fixed identifier of this reference; the public constructor passes it to the base together
    /// with the gateway connection.
    /// </summary>
    public static readonly Guid ReferenceId = new Guid( "1cd3d615-f117-47f7-a208-b65f73a50ce8" );

    public static Guid Guid
    {
      get
      {
        return ReferenceId;
      }
    }

    /// <summary>
    /// The internal constructor keeps creation of the factory inside this assembly; both methods
    /// build from the same master group, which pairs the reference with its class tree.
    /// </summary>
    public class Factory : SpecialReferenceFactory<InteroperationalTimeReference, InteroperationalTimeTypes>
    {
      internal Factory()
      {
      }

      public override InteroperationalTimeReference CreateReference( ParameterGroup masterGroup )
      {
        return new InteroperationalTimeReference( masterGroup );
      }

      public override InteroperationalTimeTypes CreateClassTree( ParameterGroup masterGroup )
      {
        return new InteroperationalTimeTypes( masterGroup );
      }
    }

    #endregion
    public InteroperationalTimeReference() : base( ServerGateway.Connection, ReferenceId )
    {
    }

    /// <summary>
    /// Used only by the factory, which supplies the master group instead of a connection and
    /// identifier.
    /// </summary>
    private InteroperationalTimeReference( ParameterGroup masterGroup ) : base( masterGroup )
    {
    }

    public new InteroperationalTimeTypes Classes
    {
      get
      {
        // The cast expects the base tree to be an InteroperationalTimeTypes; any other tree type
        // throws InvalidCastException.
        return ( InteroperationalTimeTypes )base.Classes;
      }
    }

    protected override InteroperationalTimeReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
    {
      // A class object of another type becomes null here, and no reference object is created for
      // it.
      var type = classObject as InteroperationalTimeType;

      if ( (DomainObject)type == null )
        return null;

      // IsInherit also matches classes derived from the transport-time class, so they get the
      // object with source and recipient links; every other matching class gets the plain object.
      if ( type.IsTransportTimeType )
        return new TransportTimeReferenceObject( this );

      return new InteroperationalTimeReferenceObject( this );
    }
  }

  public class InteroperationalTimeReferenceObject : SpecialReferenceObject<InteroperationalTimeReference>
  {
    internal InteroperationalTimeReferenceObject( InteroperationalTimeReference reference ) : base( reference )
    {
    }

    public new InteroperationalTimeType Class
    {
      get
      {
        return (InteroperationalTimeType)base.Class;
      }
    }

    public StringParameter Name
    {
      get
      {
        // The cast throws InvalidCastException if the parameter stored under this key is not a
        // StringParameter; Time below follows the same rule for DoubleParameter.
        return (StringParameter)this[FieldKeys.Name];
      }
    }

    public DoubleParameter Time
    {
      get
      {
        return (DoubleParameter)this[FieldKeys.Time];
      }
    }

    public class FieldKeys
    {
      public FieldKeys()
      {
      }

      public static readonly Guid Name = new Guid( "f3dc0174-e488-444f-9b9b-55114c62d719" );
      public static readonly Guid Time = new Guid( "b274ebef-32f6-4235-afa7-5923067d996b" );
    }

    public class RelationKeys
    {
      public RelationKeys()
      {
      }

      public static readonly Guid TimeUnit = new Guid( "a8701098-8034-4d5a-8091-3aa47cb0c9e6" );
      public static readonly Guid SourceUnit = new Guid( "8c7254a3-41b9-4a2d-be16-841614b1e6cb" );
      public static readonly Guid RecipienUnit = new Guid( "e91f8e97-065e-470b-a451-c1f91febc1a9" );
    }

    public ReferenceObject TimeUnit
    {
      get
      {
        // Reads the object linked under the time-unit relation; the setter replaces that link.
        return GetObject( RelationKeys.TimeUnit );
      }
      set
      {
        SetLinkedObject( RelationKeys.TimeUnit, value );
      }
    }

    public TimeSpan Duration
    {
      get
      {
        // A linked object that is not a Unit is handled like no unit at all.
        var timeUnit = TimeUnit as Unit;
        int duration = 0;

        if ( timeUnit == null )
          duration = ( int )( ( ( Parameter<double> )this.Time ).Value * 3600 );
        else
        {
          // With a unit, the value is converted through the base unit of the unit's class, and the
          // result is then used directly as a count of seconds.
          duration = ( int )timeUnit.Class.GetBaseUnit().Convert( ( ( Parameter<double> )this.Time ).Value, timeUnit );
        }

        return new TimeSpan( 0, 0, duration );
      }
    }
  }

  public class InteroperationalTimeType : ClassObject
  {
    internal InteroperationalTimeType( InteroperationalTimeTypes owner ) : base( owner )
    {
    }

    public new InteroperationalTimeTypes Classes
    {
      get
      {
        return ( InteroperationalTimeTypes )base.Classes;
      }
    }

    public bool IsInteroperationalTimeType
    {
      get
      {
        // True for the inter-operation class itself and for any class that inherits from it.
        return this.IsInherit( InteroperationalTimeTypes.Keys.InteroperationalTimeType );
      }
    }

    public bool IsTransportTimeType
    {
      get
      {
        return this.IsInherit( InteroperationalTimeTypes.Keys.TransportTimeType );
      }
    }
  }

  public class InteroperationalTimeTypes : SpecialClassTree<InteroperationalTimeType>
  {
    public class Keys
    {
      public Keys() { }
      public static readonly Guid InteroperationalTimeType = new Guid( "2ca24835-3d02-4ace-ad31-c64bb4ac9c98" );
      public static readonly Guid TransportTimeType = new Guid( "92bcd175-e27c-459b-8359-d456d8bca3f1" );
    }

    internal InteroperationalTimeTypes( ParameterGroup group ) : base( group )
    {
    }

    public InteroperationalTimeType InteroperationalTimeType
    {
      get
      {
        return this.Find( InteroperationalTimeTypes.Keys.InteroperationalTimeType );
      }
    }

    public InteroperationalTimeType TransportTimeType
    {
      get
      {
        return this.Find( InteroperationalTimeTypes.Keys.TransportTimeType );
      }
    }

    /// <summary>
    /// The Guid is ignored, so every class in this tree is created as an InteroperationalTimeType.
    /// </summary>
    protected override InteroperationalTimeType CreateClassObject( Guid classGuid )
    {
      return new InteroperationalTimeType( this );
    }
  }

  /// <summary>
  /// Created only for classes inheriting the transport-time class; adds the source and recipient
  /// unit links, keyed by the relation keys of the base object.
  /// </summary>
  public class TransportTimeReferenceObject : InteroperationalTimeReferenceObject
  {
    internal TransportTimeReferenceObject( InteroperationalTimeReference reference ) : base( reference )
    {
    }

    public ReferenceObject SourceUnit
    {
      get
      {
        return GetObject( RelationKeys.SourceUnit );
      }
      set
      {
        SetLinkedObject( RelationKeys.SourceUnit, value );
      }
    }

    public ReferenceObject RecipienUnit
    {
      get
      {
        return GetObject( RelationKeys.RecipienUnit );
      }
      set
      {
        SetLinkedObject( RelationKeys.RecipienUnit, value );
      }
    }
  }

}
