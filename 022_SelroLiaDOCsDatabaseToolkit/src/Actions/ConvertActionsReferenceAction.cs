/*
 * Converts the actions reference in several steps. First it writes a direction value (1 or 2) onto
 * records owned by six action classes. Next it deletes six obsolete parameter groups and the
 * classes they served. Finally it moves the reference into the CRM data sets resource. The
 * direction updates must come before the class deletions, because SetClassDirection looks up each
 * class's tree, and that tree would no longer exist after DeleteClass runs. Each deletion and the
 * final move run as child setup actions through RunAction. If the reference group is missing, none
 * of these steps happen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Properties;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class ConvertActionsReferenceAction : SetupAction
  {
    private static readonly Guid ActionsReference = new Guid( "423839f0-4705-4252-b8c1-011a938ef21f" );
    private static readonly Guid DirectionGuid = new Guid( "77901d7e-43ea-46fa-8f78-8eb9ac2ca595" );

    private static readonly Guid ServiceCallClass = new Guid( "5c646d85-0f7c-4378-88b1-d9abfccba13f" );
    private static readonly Guid ProcessCallClass = new Guid( "3e2c24bf-d6db-46f9-b883-2f12873e0444" );
    private static readonly Guid DecisionDirectionClass = new Guid( "b834dc76-b59e-4fda-9b69-412cb8a169f3" );
    private static readonly Guid DecisionTreeDirectionClass = new Guid( "db019a5c-6922-4041-a7e7-d310dd08b748" );
    private static readonly Guid ParametersListenerClass = new Guid( "64a95411-2170-436d-b3e0-1dc322fb6847" );
    private static readonly Guid DataSourceListenerClass = new Guid( "7450ab8e-a5ec-4730-967a-daa4d78cf82c" );

    private static readonly Guid SendCommandParameters = new Guid( "16e76970-7022-45b2-8282-bcc7fba1eb8a" );
    private static readonly Guid CreateTaskParameters = new Guid( "a4db6fd0-a4d1-4c5e-9972-895da45c288c" );
    private static readonly Guid ExecuteServiceParameters = new Guid( "ca7ffbc2-c6f8-474e-bb3e-6bf38c89f102" );
    private static readonly Guid CompleteTaskParameters = new Guid( "260b2c40-5902-43ec-a83f-1474619447a8" );
    private static readonly Guid CancelTaskParameters = new Guid( "5a413bbb-5583-4eb6-ba9d-e4a19fd6074f" );
    private static readonly Guid ProcessCallParameters = new Guid( "7ff69f8c-8e8c-41bf-8ea3-fec2dd199a02" );

    private static readonly Guid WorkflowSettingsClass = new Guid( "2230bdc9-a6f7-4d4e-b5ef-f649db91b484" );
    private static readonly Guid DecisionDirectionsSettingsClass = new Guid( "2908c3ab-7f86-4f9f-bb38-c3896e8c2c60" );
    private static readonly Guid ExternalDataSourceSettingsClass = new Guid( "f58f7b30-0321-4ba3-aa81-327ea19600cd" );

    public ConvertActionsReferenceAction()
    {
    }

    protected override void Run( DatabaseSession session )
		{
			var parameterGroupsGateway = new ParameterGroupsGateway( Database, DefaultSession );
			ParameterGroup actionsParameterGroup = parameterGroupsGateway.GetParameterGroup( ActionsReference, true, true );
			if (actionsParameterGroup == null)
				return;

			ParameterInfo directionParameter = actionsParameterGroup.Parameters.Find(DirectionGuid);
			// Without the direction parameter, no directions are written, but the deletions and
			// the move still go ahead.
			if (directionParameter != null)
			{
				// The classes come in pairs: the first class of each pair gets direction 1 and the
				// second gets 2.
				SetClassDirection(actionsParameterGroup, directionParameter, ServiceCallClass, 1);
                SetClassDirection(actionsParameterGroup, directionParameter, ProcessCallClass, 2);

                SetClassDirection(actionsParameterGroup, directionParameter, DecisionDirectionClass, 1);
                SetClassDirection(actionsParameterGroup, directionParameter, DecisionTreeDirectionClass, 2);

                SetClassDirection(actionsParameterGroup, directionParameter, ParametersListenerClass, 1);
                SetClassDirection(actionsParameterGroup, directionParameter, DataSourceListenerClass, 2);
            }

			RunAction( DeleteSystemObjectAction.DeleteParameterGroup( SendCommandParameters ) );
			RunAction( DeleteSystemObjectAction.DeleteParameterGroup( CreateTaskParameters ) );
			RunAction( DeleteSystemObjectAction.DeleteParameterGroup( ExecuteServiceParameters ) );
			RunAction( DeleteSystemObjectAction.DeleteParameterGroup( CompleteTaskParameters ) );
			RunAction( DeleteSystemObjectAction.DeleteParameterGroup( CancelTaskParameters ) );
			RunAction( DeleteSystemObjectAction.DeleteParameterGroup( ProcessCallParameters ) );

            // The extra class delete is skipped only when the ServerSetup settings key holds
            // SkipDeleteProcessActions with a value equal to the boxed int 1. A string "1" or a
            // missing key still lets the delete run.
            using (RegistryKey skipKey = RegistrySettingsHelper.OpenSettingsKey(null, "ServerSetup"))
            {
	            if (skipKey == null || !Equals(skipKey.GetValue("SkipDeleteProcessActions", null), 1))
		            RunAction(DeleteSystemObjectAction.DeleteClass(SendCommandParameters, Guid.Empty));
            }

            // The second argument pairs each deleted class with the settings class it belongs
            // under.
            RunAction( DeleteSystemObjectAction.DeleteClass( ProcessCallClass, WorkflowSettingsClass ) );
			RunAction( DeleteSystemObjectAction.DeleteClass( ServiceCallClass, WorkflowSettingsClass ) );

            RunAction(DeleteSystemObjectAction.DeleteClass(DecisionTreeDirectionClass, DecisionDirectionsSettingsClass));
            RunAction(DeleteSystemObjectAction.DeleteClass(DecisionDirectionClass, DecisionDirectionsSettingsClass));

            RunAction(DeleteSystemObjectAction.DeleteClass(DataSourceListenerClass, ExternalDataSourceSettingsClass));
            RunAction(DeleteSystemObjectAction.DeleteClass(ParametersListenerClass, ExternalDataSourceSettingsClass));

            RunAction( new MoveReferenceAction( ActionsReference, Properties.Resources.CRMDataSets ) );
		}

	  /// <summary>
	  /// Gets the ids of the class and its subclasses within the reference. It then sets the
	  /// direction field on every record whose IdOwner is one of them, all in one update. For
	  /// example, a tree of [10, 11, 12] with direction 2 updates every row owned by 10, 11 or 12.
	  /// An empty or null tree leaves the data unchanged.
	  /// </summary>
	  private void SetClassDirection(ParameterGroup actionsReference, ParameterInfo directionParameter, Guid classGuid, int direction)
	  {
	    List<int> classTree = new ClassesGateway(Database, DefaultSession).GetClassTree(new GuidKey(classGuid), actionsReference.Key.Id);

	    if (classTree == null || classTree.Count <= 0)
	      return;

	    UpdateQueryBuilder.Create(actionsReference, Database).SetFieldValue(directionParameter, direction).WithOneOfTerm(SystemFields.IdOwner, (IEnumerable<int>) classTree).ExecuteNonQuery(false);
	  }

	  /// <summary>
	  /// Makes this action the child's Parent before calling its parameterless Run.
	  /// </summary>
	  private void RunAction( SetupAction action )
		{
			action.Parent = this;
			action.Run();
		}

    public override string ToString()
    {
      return Properties.Resources.ActionsDataSetConverting;
    }
  }
}
