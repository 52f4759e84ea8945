/*
 * Represents the use of an expendable resource over a date interval, with its amount held in a
 * chosen unit. Conversions go through the linked resource's units or, failing that, the resources
 * manager, and an amount is spread over a requested interval in proportion to working hours
 * measured by the resource time manager. Moving, snapping to work-day bounds and copying keep the
 * start and end dates consistent with the work calendar. A unit must be linked before changes are
 * applied, and when the linked resource has exactly one unit that unit is linked automatically.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.CommodityMaterialUnits;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.References.ResourcesUsed
{
	public class ExpendableResourcesUsedReferenceObject : ResourcesUsedReferenceObject
	{
    /// <summary>
    /// The getter converts Number into the base unit; the setter writes Number only when the
    /// resource is an expendable resource and otherwise does nothing.
    /// </summary>
    public double NumberInBaseUnit
    {
      get
      {
        return this.GetValueInBaseUnit( this.Number );
      }

      set
      {
        this.SetValueInBaseUnit( value );
      }
    }

    internal ExpendableResourcesUsedReferenceObject( ResourcesUsedReference reference ) : base( reference )
		{
		}

    internal override double GetValueForInterval( DateTime start, DateTime end )
    {
      // A usage whose start equals its end counts in full when that instant lies within [start,
      // end], boundaries included, and as zero otherwise.
      if ( this.StartDate.Value == this.EndDate.Value )
      {
        return ( end < this.StartDate.Value || start > this.StartDate.Value ) ? 0 : this.NumberInBaseUnit;
      }
      
      // Without a time manager, hours and the intersection are both zero, so the result is zero.
      var hours = this.ResourceTimeManager?.CalcTaskDuration( this.StartDate.Value, this.EndDate.Value ).TotalHours ?? 0.0;
      var intersection = this.GetIntersection( this.StartDate.Value, this.EndDate.Value, start, end );

      // The intersection is a share of the whole working time: 10 of 40 hours gives 0.25, so an
      // amount of 200 yields 50; the share is capped at 1, and a zero duration gives 0 rather than
      // a division by zero.
      var ratio =  intersection > hours ? 1 : Math.Abs( hours ) > double.Epsilon ? ( intersection / hours ) : 0.0;

      return ratio * this.NumberInBaseUnit;
    }
   
    public double AverageNumber
    {
      get
      {
        // Amount per working day, for example 30 over 10 days gives 3; with no time manager or a
        // zero-day span the result is 0.
        var days = this.ResourceTimeManager?.CalcDurationInDays( this.StartDate.Value, this.EndDate.Value ) ?? 0;

        if ( days == 0 )
          return 0.0;

        return this.NumberInBaseUnit / days;
      }
    }

    protected override bool OnApplyingChanges( bool endChanges )
    {
      // Applying changes fails while no unit is linked; the message names the resource.
      if( this.UnitLink == null )
      {
        throw new Exception( Texts.ResourceUsageUnitNotSet.FormatWith( this.Resource ) );
      }

      return base.OnApplyingChanges( endChanges );
    }

    private double GetValueInBaseUnit( double value )
    {
      // An expendable resource converts through its own units; otherwise the resources manager is
      // tried, and with neither the value comes back unchanged.
      if ( this.Resource is ExpendableResourcesReferenceObject material) 
      {
        return material.GetValueInBaseUnit( value, this.UnitLink );
      }
      if ( this._resourcesManager != null )
        return this._resourcesManager.GetValueInBaseUnit( this, value );

      return value;
    }

    private void SetValueInBaseUnit( double value )
    {
      if ( this.Resource is ExpendableResourcesReferenceObject material ) 
        this.Number.Value = material.GetBackwardCoefficient( this.UnitLink ) * value;
    }

    protected override void OnLinkChanged( LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject )
    {
      base.OnLinkChanged( link, addedObject, removedObject );

      // Only a change of the resource link triggers unit selection; the base handler runs first in
      // every case.
      if ( link.LinkGroup.Guid == RelationKeys.ResourcesLink )
      {
        if ( this.Resource == null )
          return;

        if ( !( this.Resource is ExpendableResourcesReferenceObject resourcesReferenceObject ) )
          return;

        var units = resourcesReferenceObject.UnitsLink as CommodityMaterialUnitsReferenceObject;
        // A unit is chosen only when the resource has exactly one; with none or several, the
        // current unit link stays as it is.
        ReferenceObject unit = units != null && units.UnitsCollection.Count() == 1 ? units.UnitsCollection.First() : null;
        if ( unit == null )
          return;

        this.SetLinkedObject( RelationKeys.UnitLink, unit );
      }
    }

    internal override ReferenceObject CreateCopy( DateTime start, DateTime end, double value, PlanningCategory category )
    {
      // The copy comes from the reference's own copy mechanism, then gets the new dates, amount
      // and category; EndChanges runs even when the new object is not of this type, and null is
      // returned then.
      var copy = this.Reference.CopyReferenceObject(this);
      var newObject = copy?.GetNewObject( this ) as ExpendableResourcesUsedReferenceObject;

      if( newObject != null )
      {
        newObject.StartDate.Value = start;
        newObject.EndDate.Value = end;
        newObject.Number.Value = value;
        newObject.StoragePlanningCategory = category;
      }

      copy?.EndChanges();

      return newObject;
    }

    internal override void MoveResourceUsing( WorkTime.WorkTimeManager workTimeManager, int days, bool forward )
    {
      if ( workTimeManager == null )
        return;

      // Start and end move by the same number of working days, forward or back; the two dates are
      // set inside one BeginChanges/EndChanges pair so they are applied together.
      var start = forward ? workTimeManager.AddDaysToWorkDate( this.StartDate.Value, days, true ) : workTimeManager.SubtractDaysFromWorkDate( this.StartDate.Value, days, true );
      var end = forward ? workTimeManager.AddDaysToWorkDate( this.EndDate.Value, days, false ) : workTimeManager.SubtractDaysFromWorkDate( this.EndDate.Value, days, false );

      this.BeginChanges( false );
      this.StartDate.Value = start;
      this.EndDate.Value = end;
      this.EndChanges();
    }

    internal override void MoveStartToDate( DateTime start )
    {
      var workTimeManager = this.ResourceTimeManager;

      if ( workTimeManager == null )
        return;

      // The working duration is kept: if the usage spans 16 working hours, the new end lies 16
      // working hours after the new start on the work calendar.
      var duration = workTimeManager.CalcTaskDuration( this.StartDate.Value, this.EndDate.Value );

      this.BeginChanges( false );
      this.StartDate.Value = start;
      this.EndDate.Value = workTimeManager.CalcTaskEndTime( start, duration );
      this.EndChanges();
    }

    protected override void OnParameterChanged( Parameter p, object oldValue )
    {
      base.OnParameterChanged( p, oldValue );

      if ( p.ParameterInfo.Guid == FieldKeys.EndDate || p.ParameterInfo.Guid == FieldKeys.StartDate )
      {
        // An extra change notice is raised for the start or end date only when there was a
        // previous value, so a first assignment does not raise it.
        if ( oldValue != null )
          this.RaiseParameterChanged( p );
      }
    }

    public override void CorrectStartEndTime( ParameterInfo parameterInfo )
    {
      // The work time manager is looked up for this particular usage; without one the dates stay
      // as they are.
      var workTimeManager = this.ResourceManager?.GetWMByRU( this );

      if ( workTimeManager == null )
        return;

      if ( parameterInfo.Guid == FieldKeys.StartDate )
      {
        var dateTimeStart = this.StartDate.GetDateTime();
        var correctedDateTimeStart = workTimeManager.GetWorkDayStart( dateTimeStart );
          
        // The start snaps to the start of its work day; it is written only when it differs, so no
        // change is raised needlessly, and the end date is left untouched.
        if ( correctedDateTimeStart != this.StartDate.Value )
          this.StartDate.Value = correctedDateTimeStart;

        return;
      }

      if ( parameterInfo.Guid == FieldKeys.EndDate )
      {
        var endDate = this.EndDate.GetDateTime();
        var correctedEndDate = workTimeManager.GetWorkDayEnd( endDate );
          
        // The end snaps to the end of its work day by the same rule.
        if ( correctedEndDate != this.EndDate.Value )
          this.EndDate.Value = correctedEndDate;
      }
    }

    /// <summary>
    /// Создает и возвращает объект "Использование ресурса"
    /// </summary>
    /// <param name="reference">Справочник</param>
    /// <param name="resource">Ресурс</param>
    /// <param name="start">Начало интервала использования</param>
    /// <param name="end">Конец интервала использования</param>
    /// <param name="value">Значение</param>
    /// <param name="isActual">Запланирован ли материал или использован фактически</param>
    /// <param name="unit">Объект единицы, используемой при работе ресурса</param>
    [Obsolete( "Use CreateNewResourcesUsedObject(.., PlanningCategory category)" )]
    public static ReferenceObject CreateNewResourcesUsedObject( Reference reference, ReferenceObject project, ReferenceObject resource, ReferenceObject unit, DateTime start, DateTime end, double value, bool isActual )
    {
      // The flag is turned into a system planning category for the reference's storage; the
      // resource is cast to a project resource, which throws if it is of another type.
      var category = PlanningCategoriesHelper.GetSystemCategory( isActual, reference.Connection, reference.FindStorageInReference() );

      return CreateNewResourcesUsedObject( reference, project, ( ProjectResourcesReferenceObject )resource, unit, start, end, value, category );
    }

    public static ReferenceObject CreateNewResourcesUsedObject( Reference reference, ReferenceObject project, ProjectResourcesReferenceObject resource, ReferenceObject unit, DateTime start, DateTime end, double value, PlanningCategory category )
    {
      // The class is looked up by a fixed Guid; if the created object is not of this type, an
      // exception is thrown.
      var classe = reference.Classes.Find( new Guid( "556ce914-6c1c-4e31-afb7-406b354127af" ) );
      var newObject = reference.CreateReferenceObject( classe ) as ExpendableResourcesUsedReferenceObject;

      if ( newObject == null )
        throw new Exception( "newObject not created" );

      newObject.StartDate.Value = start;
      newObject.EndDate.Value = end;
      newObject.StoragePlanningCategory = category;

      newObject.ProjectElementResLinks = project;
      newObject.Resource = resource;
      newObject.UnitLink = unit;
      // The amount is set after the unit link, and the object is returned with its changes still
      // open; the static CreateCopy below ends them.
      newObject.Number.Value = value;

      return newObject;
    }

    internal static ReferenceObject CreateCopy( ExpendableResourcesUsedReferenceObject resourceUsed )
    {
      if ( resourceUsed == null )
        throw new ArgumentNullException( nameof( resourceUsed ) );

      // Builds a fresh object with the same project, resource, unit, dates, amount and category,
      // instead of using the reference copy mechanism.
      var copy = CreateNewResourcesUsedObject(
        (Reference)resourceUsed.Reference,
        resourceUsed.ProjectElementResLinks,
        resourceUsed.Resource,
        resourceUsed.UnitLink,
        resourceUsed.StartDate.Value,
        resourceUsed.EndDate.Value,
        resourceUsed.Number.Value,
        resourceUsed.StoragePlanningCategory );

      copy.EndChanges();

      return copy;
    }

    private static bool IsTimeIntersects( DateTime start1, DateTime end1, DateTime start2, DateTime end2 )
    {
      // Strict overlap: an interval ending at 10:00 does not intersect one starting at 10:00.
      return (end1 > start2 && start1 < end2);
    }

    private double GetIntersection( DateTime start1, DateTime end1, DateTime start2, DateTime end2 )
    {
      if ( !IsTimeIntersects( start1, end1, start2, end2 ) )
        return 0.0;

      // The overlap runs from the later start to the earlier end and is measured in working hours,
      // not calendar hours.
      var start = start1 > start2 ? start1 : start2;
      var end = end1 < end2 ? end1 : end2;

      return this.ResourceTimeManager?.CalcTaskDuration( start, end ).TotalHours ?? 0.0;
    }
  }
}
