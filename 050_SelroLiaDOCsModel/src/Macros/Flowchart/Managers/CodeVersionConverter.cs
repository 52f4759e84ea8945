/*
 * Upgrades flowchart markup text saved under older format versions to the layout expected by
 * version 10. The markup is treated as plain lines, not parsed as XML. IsNeedConvert and Convert
 * read an optional first-line header of the form <!--...--> through CodeInfo.TryParse to get the
 * stored version, and a missing or unparsable header counts as version 0. Convert then applies
 * every upgrade step newer than that version, in ascending order, so each step sees the output of
 * the earlier ones. Steps 3 to 5 are hand-written string edits. Steps 6 to 10 are lazily built
 * lists of ActivityUpdate entries applied by ActivityUpdate.Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Managers
{
	public static class CodeVersionConverter
	{
		/// <summary>
		/// Current format version. IsNeedConvert compares the stored version against it, and
		/// Convert's last step runs for any stored version below it.
		/// </summary>
		public const int Version = 10;

		#region Version3

		/// <summary>
		/// Cache behind ActivitiesName_Version3. It is filled on first access and reused after
		/// that.
		/// </summary>
		private static List<string> _activitiesName_Version3;

		/// <summary>
		/// Each attribute pattern starts with a space and ends with =" so that it matches a whole
		/// attribute name rather than the tail of a longer one.
		/// </summary>
		private const string TypeAttribute = " x:TypeArguments=\"";
		private const string UserAttribute = " User=\"";
		private const string UserProperty = ".User>";
		private const string SecondVariableAttribute = " SecondVariable=\"";
		/// <summary>
		/// In step 3 this opening-tag prefix is replaced by FindObjectsActivity_Version3, which
		/// keeps the rest of the tag and inserts IsOne and SearchMode attributes right after the
		/// element name.
		/// </summary>
		private const string FindPrototypeActivity_Version3 = "<FindPrototypeActivity";
		private const string FindObjectsActivity_Version3 = "<FindObjectsActivity IsOne=\"True\" SearchMode=\"Prototypes\"";

		/// <summary>
		/// Opening-tag prefixes of the activities whose type arguments and User attribute step 3
		/// rewrites.
		/// </summary>
		private static List<string> ActivitiesName_Version3
		{
			get
			{
				if (_activitiesName_Version3 == null)
					_activitiesName_Version3 = new List<string>
					{
						"<AddSignatureActivity",
						"<SetSignatureActivity"
					};
				return _activitiesName_Version3;
			}
		}

		#endregion Version3

		#region Version4

		private const string RaiseEventActivity_Version4 = "<RaiseEventActivity";
		/// <summary>
		/// Replacement for RaiseEventActivity_Version4 in step 4. Step 6 later strips its
		/// x:TypeArguments and renames Variable to Object, so an old tag ends up as
		/// &lt;RaiseObjectEventActivity Object="Context.CurrentObject" followed by its original
		/// attributes.
		/// </summary>
		private const string RaiseEventNewActivity_Version4 = "<RaiseObjectEventActivity x:TypeArguments=\"tdmmo:Объект\" Variable=\"Context.CurrentObject\"";

		#endregion Version4

		#region Version5

		/// <summary>
		/// Step 5 edits only lines that contain this prefix. On those lines the Message attribute
		/// and the .Message property element are renamed to Exception.
		/// </summary>
		private const string ExceptionActivity = "<ExceptionActivity";
		private const string MessageAttribute = " Message=\"";
		private const string MessageProperty = ".Message>";
		private const string ExceptionAttribute = " Exception=\"";
		private const string ExceptionProperty = ".Exception>";

		#endregion Version5

		#region Version6

		/// <summary>
		/// Cache behind Activities_Version6. It is built on the first step-6 conversion and reused
		/// after that.
		/// </summary>
		private static List<ActivityUpdate> _activities_Version6;

		private static List<ActivityUpdate> Activities_Version6
		{
			get
			{
				if (_activities_Version6 == null)
				{
					// Each entry matches lines that open the named element, with its namespace
					// prefix. Update removes the element's x:TypeArguments attribute, because no
					// entry sets Types, and then applies the listed attribute renames. Entries
					// with no PropertyUpdates, such as DesktopActivity, only lose their type
					// arguments.
					var activities = new List<ActivityUpdate>();
					activities.Add(new ActivityUpdate { Name = "IsInheritClassObjectActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "DesktopActivity" });
					activities.Add(new ActivityUpdate { Name = "EditActivity" });
					activities.Add(new ActivityUpdate { Name = "CreateHierarchyLinkActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "ParentObject"},
						new PropertyUpdate {OldName = "SecondVariable", NewName = "ChildObject"}
					}});
					activities.Add(new ActivityUpdate { Name = "HierarchyLinkActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "HierarchyLink"}
					}});
					activities.Add(new ActivityUpdate { Name = "HierarchyLinkPropertyActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "HierarchyLink"}
					}});
					activities.Add(new ActivityUpdate { Name = "AssignValueInputDialogActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "InputDialog"}
					}});
					activities.Add(new ActivityUpdate { Name = "ChangeInputDialogActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "InputDialog"}
					}});
					activities.Add(new ActivityUpdate { Name = "PictureFieldInputDialog", Namespace = NamespaceUpdate.Field, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "ChangePictureFieldInputDialog", Namespace = NamespaceUpdate.Field, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "ShowInputDialogActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "InputDialog"}
					}});
					activities.Add(new ActivityUpdate { Name = "ValueInputDialogActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "InputDialog"}
					}});
					activities.Add(new ActivityUpdate { Name = "AssignParameterActivity" });
					activities.Add(new ActivityUpdate { Name = "ParameterActivity" });
					activities.Add(new ActivityUpdate { Name = "ParameterValueListNameActivity" });
					activities.Add(new ActivityUpdate { Name = "ReferencePropertyActivity" });
					activities.Add(new ActivityUpdate { Name = "CreateNomenclatureObjectActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"},
						new PropertyUpdate {OldName = "SecondVariable", NewName = "ParentObject"}
					}});
					activities.Add(new ActivityUpdate { Name = "AddLinkedObjectActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"},
						new PropertyUpdate {OldName = "SecondVariable", NewName = "LinkedObject"}
					}});
					activities.Add(new ActivityUpdate { Name = "RemoveLinkedObjectActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"},
						new PropertyUpdate {OldName = "SecondVariable", NewName = "LinkedObject"}
					}});
					activities.Add(new ActivityUpdate { Name = "AssignObjectPropertyActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "ChangeStageActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "CopyObjectActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"},
						new PropertyUpdate {OldName = "SecondVariable", NewName = "ParentObject"}
					}});
					activities.Add(new ActivityUpdate { Name = "CreateObjectActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "ParentObject"}
					}});
					activities.Add(new ActivityUpdate { Name = "CreateObjectListActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "FullCopyObjectActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "ObjectActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "ObjectPropertyActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "RaiseObjectEventActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "ShowPropertyDialogActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					// The step-3 edits renamed User to SecondVariable and added a second type
					// argument on this element. This entry strips the type arguments and renames
					// SecondVariable back to User.
					activities.Add(new ActivityUpdate { Name = "AddSignatureActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"},
						new PropertyUpdate {OldName = "SecondVariable", NewName = "User"}
					}});
					activities.Add(new ActivityUpdate { Name = "DeleteSignatureActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Signature"}
					}});
					activities.Add(new ActivityUpdate { Name = "ObjectSignaturesActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "SetSignatureActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"},
						new PropertyUpdate {OldName = "SecondVariable", NewName = "User"}
					}});
					activities.Add(new ActivityUpdate { Name = "SignaturePropertyActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Signature"}
					}});
					activities.Add(new ActivityUpdate { Name = "AssignVariableActivity" });
					activities.Add(new ActivityUpdate { Name = "AssignPieceSelectionPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "AttachPieceDrawingToDocumentActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"},
						new PropertyUpdate {OldName = "SecondVariable", NewName = "Document"}
					}});
					activities.Add(new ActivityUpdate { Name = "CreateParameterInPieceSelectionActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"},
						new PropertyUpdate {OldName = "SecondVariable", NewName = "PrototypeObject"}
					}});
					activities.Add(new ActivityUpdate { Name = "CreatePieceParameterInPieceSelectionActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"},
						new PropertyUpdate {OldName = "SecondVariable", NewName = "PrototypeObject"}
					}});
					activities.Add(new ActivityUpdate { Name = "PieceSelectionPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "AssignProcessingModePropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "ProcessingModePropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "AssignTechnologicalEquipmentPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "TechnologicalEquipmentPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "AssignCaptionTechnologicalInputDialogActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "InputDialog"}
					}});
					activities.Add(new ActivityUpdate { Name = "CaptionTechnologicalInputDialogActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "InputDialog"}
					}});
					activities.Add(new ActivityUpdate { Name = "ShowTechnologicalInputDialogActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "InputDialog"}
					}});
					activities.Add(new ActivityUpdate { Name = "AssignTechnologicalInstructionPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "TechnologicalInstructionPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "AssignTechnologicalMaterialPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "TechnologicalMaterialPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "AssignTechnologicalOperationPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "TechnologicalOperationPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "CreateEquipmentInTechnologicalOperationActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
					new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "CreateStepInTechnologicalOperationActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"},
						new PropertyUpdate {OldName = "SecondVariable", NewName = "PrototypeObject"}
					}});
					activities.Add(new ActivityUpdate { Name = "AssignTechnologicalParameterPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "TechnologicalParameterPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "AssignTechnologicalProcessPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "TechnologicalProcessPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "CreateOperationInTechnologicalProcessActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"},
						new PropertyUpdate {OldName = "SecondVariable", NewName = "PrototypeObject"}
					}});
					activities.Add(new ActivityUpdate { Name = "AssignTechnologicalStepPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "TechnologicalStepPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "CreateEquipmentInTechnologicalStepActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "CreateParameterInTechnologicalStepActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"},
						new PropertyUpdate {OldName = "SecondVariable", NewName = "PrototypeObject"}
					}});
					activities.Add(new ActivityUpdate { Name = "CreateProcessingModeInTechnologicalStepActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "AssignTechnologicalWorkerPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});
					activities.Add(new ActivityUpdate { Name = "TechnologicalWorkerPropertyActivity", Namespace = NamespaceUpdate.Technology, PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});

					_activities_Version6 = activities;
				}
				return _activities_Version6;
			}
		}

		#endregion Version6

		#region Version7

		/// <summary>
		/// Cache behind Activities_Version7, filled on first access.
		/// </summary>
		private static List<ActivityUpdate> _activities_Version7;

		private static List<ActivityUpdate> Activities_Version7
		{
			get
			{
				if (_activities_Version7 == null)
				{
					var activities = new List<ActivityUpdate>();

					// The step-6 entry for DesktopActivity renamed nothing, so the Variable to
					// Object rename for it happens only here.
					activities.Add(new ActivityUpdate { Name = "DesktopActivity", PropertyUpdates = new[]
					{
						new PropertyUpdate {OldName = "Variable", NewName = "Object"}
					}});

					_activities_Version7 = activities;
				}
				return _activities_Version7;
			}
		}

		#endregion Version7

		#region Version8

		/// <summary>
		/// Cache behind Activities_Version8, filled on first access.
		/// </summary>
		private static List<ActivityUpdate> _activities_Version8;

		private static List<ActivityUpdate> Activities_Version8
		{
			get
			{
				if (_activities_Version8 == null)
				{
					var activities = new List<ActivityUpdate>();

					// Inserts Action="Filter" into the element's opening tag unless the line
					// already has an Action attribute. Like every matched entry, the element also
					// loses x:TypeArguments.
					activities.Add(new ActivityUpdate { Name = "CreateEquipmentInTechnologicalOperationActivity", Namespace = NamespaceUpdate.Technology, PropertyAdds = new[]
					{
						new PropertyAdd {Name = "Action", Value = "Filter"}
					}});
					activities.Add(new ActivityUpdate { Name = "CreateEquipmentInTechnologicalStepActivity", Namespace = NamespaceUpdate.Technology, PropertyAdds = new[]
					{
						new PropertyAdd {Name = "Action", Value = "Filter"}
					}});

					_activities_Version8 = activities;
				}
				return _activities_Version8;
			}
		}

		#endregion Version8

		#region Version9

		/// <summary>
		/// Cache behind Activities_Version9, filled on first access.
		/// </summary>
		private static List<ActivityUpdate> _activities_Version9;

		private static List<ActivityUpdate> Activities_Version9
		{
			get
			{
				if (_activities_Version9 == null)
				{
					// NewName makes Update rewrite opening, closing and property-element tags. For
					// example, <MacroActivity  becomes <SequenceActivity  and </MacroActivity>
					// becomes </SequenceActivity>.
					_activities_Version9 = new List<ActivityUpdate>()
					{
						new ActivityUpdate
						{
							Name = "MacroActivity",
							NewName = "SequenceActivity"
						}
					};
				}
				return _activities_Version9;
			}
		}

		#endregion Version9

		#region Version10

		/// <summary>
		/// Cache behind Activities_Version10, filled on first access.
		/// </summary>
		private static List<ActivityUpdate> _activities_Version10;

		private static List<ActivityUpdate> Activities_Version10
		{
			get
			{
				if (_activities_Version10 == null)
				{
					// NewNamespace is left at its default of Base, which has no prefix. The rename
					// therefore also drops the prefix: <tmtmfa:FormulaTechnologyActivity  becomes
					// <FormulaActivity .
					_activities_Version10 = new List<ActivityUpdate>()
					{
						new ActivityUpdate
						{
							Name = "FormulaTechnologyActivity",
							Namespace = NamespaceUpdate.Technology,
							NewName = "FormulaActivity"
						}
					};
				}
				return _activities_Version10;
			}
		}

		#endregion Version10

		/// <summary>
		/// Template for an attribute name with its leading space and opening quote. For example,
		/// Variable formats to  Variable=" and so cannot match inside  SecondVariable=".
		/// </summary>
		private const string PropertyFormat = " {0}=\"";

		/// <summary>
		/// Describes one activity element to upgrade: how to find it, which attributes to rename or
		/// add, and an optional new element name and namespace. Update applies a whole list of
		/// these to the markup lines.
		/// </summary>
		private class ActivityUpdate
		{
			/// <summary>
			/// Cache for ActivityName, computed once from Name and Namespace.
			/// </summary>
			string _activityName;

			public string Name { get; set; }
			public string NewName { get; set; }
			/// <summary>
			/// Namespace of the element as matched in old markup. NewNamespace is the namespace
			/// used when NewName is set, and when left unset it defaults to Base, which has no
			/// prefix.
			/// </summary>
			public NamespaceUpdate Namespace { get; set; }
			public NamespaceUpdate NewNamespace { get; set; }

			/// <summary>
			/// Search key for the element's opening tag: the prefix and name followed by a space,
			/// for example &lt;tmtmfa:TechnologicalStepPropertyActivity . A Base entry has a null
			/// prefix, which string.Format writes as empty. The trailing space means a tag written
			/// as &lt;Name&gt; or &lt;Name. does not match.
			/// </summary>
			public string ActivityName
			{
				get
				{
					if (_activityName == null)
						_activityName = string.Format("<{0}{1} ", GetNamespacePrefix(Namespace), Name);
					return _activityName;
				}
			}

			private Dictionary<string, string> _activityNewNameDictionary;
			/// <summary>
			/// Maps the four old tag forms to their renamed forms: opening tag with attributes,
			/// closing tag, property-element start and property-element close. It is null when
			/// NewName is null, so it must only be read after that check.
			/// </summary>
			public Dictionary<string, string> ActivityNewNameDictionary
			{
				get
				{
					if (_activityNewNameDictionary == null && NewName != null)
					{
						var oldName = GetNamespacePrefix(Namespace) + Name;
						var newName = GetNamespacePrefix(NewNamespace) + NewName;
						_activityNewNameDictionary = new Dictionary<string, string>
						{
							{ string.Format("<{0} ", oldName), string.Format("<{0} ", newName) },
							{ string.Format("</{0}>", oldName), string.Format("</{0}>", newName) },

							{ string.Format("<{0}.", oldName), string.Format("<{0}.", newName) },
							{ string.Format("</{0}.", oldName), string.Format("</{0}.", newName) }
						};
					}
					return _activityNewNameDictionary;
				}
			}

			/// <summary>
			/// Update only tests whether Types is null or empty. No list here sets it, so every
			/// matched element has its type arguments removed.
			/// </summary>
			public IEnumerable<string> Types { get; set; }
			public IEnumerable<PropertyAdd> PropertyAdds { get; set; }
			public IEnumerable<PropertyUpdate> PropertyUpdates { get; set; }

			/// <summary>
			/// Maps a namespace to the XML prefix, including the colon, that is written before
			/// element names. Base and Processes return null, which concatenates and formats as no
			/// prefix.
			/// </summary>
			static string GetNamespacePrefix(NamespaceUpdate @namespace)
			{
				switch (@namespace)
				{
					case NamespaceUpdate.Field:
						return "tdmmfai:";

					case NamespaceUpdate.Technology:
						return "tmtmfa:";

					default:
						return null;
				}
			}

			/// <summary>
			/// Rewrites lines in place from startLine to the end. Empty lines are skipped. For each
			/// line, every entry is tried in list order. On a match, the first x:TypeArguments
			/// after the tag is removed, the listed attributes are renamed, and missing properties
			/// are inserted. Renaming by NewName is checked on every line, whether or not the
			/// opening tag matched. After each edit the local line is refreshed, so later searches
			/// see the current text.
			/// </summary>
			public static void Update(List<string> lines, int startLine, List<ActivityUpdate> updateList)
			{
				for (int i = startLine; i < lines.Count; i++)
				{
					var line = lines[i];
					if (string.IsNullOrEmpty(line))
						continue;

					foreach (var item in updateList)
					{
						// Only the first occurrence of the tag on the line is handled. Later
						// searches start from activityIndex so that attributes of the element, not
						// text before it, are found. Every edit happens at or after that index, so
						// the index stays valid.
						var activityIndex = line.IndexOf(item.ActivityName);
						if (activityIndex != -1)
						{
							if (item.Types == null || !item.Types.Any())
							{
								// The type-argument attribute is removed together with its leading
								// space and closing quote. For example, <X x:TypeArguments="T"
								// A="1" becomes <X A="1".
								var typeIndex = line.IndexOf(TypeAttribute, activityIndex);
								if (typeIndex != -1)
								{
									var closeIndex = line.IndexOf('"', typeIndex + TypeAttribute.Length);
									lines[i] = line = line.Substring(0, typeIndex) + line.Substring(closeIndex + 1, line.Length - (closeIndex + 1));
								}
							}

							if (item.PropertyUpdates != null)
							{
								foreach (var property in item.PropertyUpdates)
								{
									var propertyOld = string.Format(PropertyFormat, property.OldName);

									// Only the attribute name changes and the value is kept. For
									// example,  Variable="v" becomes  Object="v".
									var propertyIndex = line.IndexOf(propertyOld, activityIndex);
									if (propertyIndex != -1)
									{
										var propertyNew = string.Format(PropertyFormat, property.NewName);
										var startValueIndex = propertyIndex + propertyOld.Length;
										lines[i] = line = line.Substring(0, propertyIndex) + propertyNew + line.Substring(startValueIndex, line.Length - startValueIndex);
									}
								}
							}

							if (item.PropertyAdds != null && item.PropertyAdds.Any())
							{
								// Builds the text to insert from the properties whose name, with a
								// leading space and trailing =, appears nowhere on the line. Each
								// one is written as Name="Value" followed by a space, so running
								// the conversion twice adds nothing the second time.
								var properties = string.Join(string.Empty, item.PropertyAdds.Where(p => !line.Contains(string.Format(" {0}=", p.Name))).Select(p => string.Format("{0}=\"{1}\" ", p.Name, p.Value)));
								// ActivityName already ends with a space, so the new attributes go
								// straight after the element name and keep the spacing valid.
								var startIndex = activityIndex + item.ActivityName.Length;
								lines[i] = line = line.Substring(0, startIndex) + properties + line.Substring(startIndex, line.Length - startIndex);
							}
						}

						if (item.NewName != null)
						{
							// Each tag form is replaced everywhere on the line, so one line
							// holding both an opening and a closing tag is fully renamed.
							foreach (var pair in item.ActivityNewNameDictionary)
							{
								if (line.Contains(pair.Key))
									lines[i] = line = line.Replace(pair.Key, pair.Value);
							}
						}
					}
				}
			}

			public override string ToString()
			{
				return Name;
			}
		}

		/// <summary>
		/// An attribute to insert, by name and literal value, when an element lacks it.
		/// </summary>
		private class PropertyAdd
		{
			public string Name { get; set; }
			public string Value { get; set; }
		}

		/// <summary>
		/// An attribute rename. Only the name changes and the quoted value is kept.
		/// </summary>
		private class PropertyUpdate
		{
			public string OldName { get; set; }
			public string NewName { get; set; }
		}

		/// <summary>
		/// Selects the XML prefix through GetNamespacePrefix. Base is the first member, so it is
		/// the default for unset Namespace and NewNamespace values.
		/// </summary>
		private enum NamespaceUpdate
		{
			Base,
			Field,
			Technology,
			Processes
		}

		/// <summary>
		/// Returns true when the stored version is below Version. Blank or whitespace text returns
		/// false. Text with no Environment.NewLine gets an empty first line, so it reads as version
		/// 0 and returns true.
		/// </summary>
		public static bool IsNeedConvert(string code)
		{
			if (string.IsNullOrWhiteSpace(code))
				return false;

			var codeVersion = 0;

			var index = code.IndexOf(Environment.NewLine);
			var firstLine = index == -1 ? string.Empty : code.Substring(0, index);
			// The header is the first line without its four leading and three trailing characters.
			// For example, <!--abc--> has length 10, and Substring(4, 3) gives abc for
			// CodeInfo.TryParse. If parsing fails, the version stays 0.
			if (firstLine.StartsWith("<!--") &&
				firstLine.EndsWith("-->") &&
				CodeInfo.TryParse(firstLine.Substring(4, firstLine.Length - 7), out var codeInfo))
			{
				codeVersion = codeInfo.Version;
			}

			return codeVersion < Version;
		}

		/// <summary>
		/// Returns the input itself when no conversion is needed. Otherwise it returns Convert's
		/// rebuilt text.
		/// </summary>
		public static string TryConvert(string code)
		{
			if (!IsNeedConvert(code))
				return code;

			return Convert(code);
		}

		/// <summary>
		/// Splits on \n and trims \r, so both CRLF and LF input are handled. The result is always
		/// rejoined with Environment.NewLine and with every empty line dropped. That drop is also
		/// how lines blanked by steps 3 and 5 are removed. A stored version above Version runs no
		/// step, so only blank lines and line endings change.
		/// </summary>
		public static string Convert(string code)
		{
			var lines = code
				.Split('\n')
				.Select(l => l.TrimEnd('\r'))
				.ToList();

			// Text of a single line is returned as given, even without a header.
			if (lines.Count < 2)
				return code;

			var codeVersion = 0;

			if (lines[0].StartsWith("<!--") &&
				lines[0].EndsWith("-->") &&
				CodeInfo.TryParse(lines[0].Substring(4, lines[0].Length - 7), out var codeInfo))
			{
				codeVersion = codeInfo.Version;
			}

			// A header equal to Version returns the original text without normalizing line
			// endings.
			if (codeVersion == Version)
				return code;

			// When a positive version header is present, the step loops begin past it so the
			// header line itself is not rewritten.
			var startLine = codeVersion > 0 ? 1 : 0;

			if (codeVersion < 3)
			{
				for (int i = startLine + 1; i < lines.Count; i++)
				{
					var line = lines[i];
					if (string.IsNullOrEmpty(line))
						continue;

					// A FindPrototypeActivity line gets only this replacement. The continue skips
					// the signature edits for that line.
					if (line.Contains(FindPrototypeActivity_Version3))
					{
						lines[i] = line.Replace(FindPrototypeActivity_Version3, FindObjectsActivity_Version3);
						continue;
					}

					foreach (var item in ActivitiesName_Version3)
					{
						var typeAttribute = item + TypeAttribute;
						var typeIndex = line.IndexOf(typeAttribute);
						if (typeIndex != -1)
						{
							typeIndex += typeAttribute.Length;
							var closeIndex = line.IndexOf('"', typeIndex);
							if (closeIndex != -1)
							{
								var substring = line.Substring(typeIndex, closeIndex - typeIndex);
								// A comma means the type arguments already list two types, so the
								// second type is added only once. For example, x:TypeArguments="A"
								// becomes x:TypeArguments="A, tdmmo:Объект".
								if (!substring.Contains(','))
								{
									substring += ", tdmmo:Объект";

									lines[i] = line = line.Substring(0, typeIndex) + substring + line.Substring(closeIndex, line.Length - closeIndex);
								}
							}

							// Square brackets are stripped from the User value and the attribute
							// is renamed. For example, User="[u]" becomes SecondVariable="u".
							var userIndex = line.IndexOf(UserAttribute);
							if (userIndex != -1)
							{
								userIndex += UserAttribute.Length;
								var userCloseIndex = line.IndexOf('"', userIndex);
								var substring = line.Substring(userIndex, userCloseIndex - userIndex);
								substring = substring.TrimStart('[').TrimEnd(']');
								lines[i] = line = line.Substring(0, userIndex) + substring + line.Substring(userCloseIndex, line.Length - userCloseIndex);
								lines[i] = line = line.Replace(UserAttribute, SecondVariableAttribute);
							}
						}

						var userProperty = item + UserProperty;
						// A User property element is taken to span three lines: its opening tag,
						// its content and its closing tag. All three are blanked and then dropped
						// by the final join.
						if (line.Contains(userProperty))
						{
							lines[i] = string.Empty;
							lines[i + 1] = string.Empty;
							lines[i + 2] = string.Empty;
						}
					}
				}
			}

			if (codeVersion < 4)
			{
				for (int i = startLine + 1; i < lines.Count; i++)
				{
					var line = lines[i];
					if (string.IsNullOrEmpty(line))
						continue;

					// Every occurrence on the line is replaced, and the added Variable and type
					// attributes come from RaiseEventNewActivity_Version4.
					if (line.Contains(RaiseEventActivity_Version4))
						lines[i] = line.Replace(RaiseEventActivity_Version4, RaiseEventNewActivity_Version4);
				}
			}

			if (codeVersion < 5)
			{
				for (int i = startLine + 1; i < lines.Count; i++)
				{
					var line = lines[i];

					if (line.IndexOf(ExceptionActivity) == -1)
						continue;

					if (line.IndexOf(MessageAttribute) != -1)
						lines[i] = line.Replace(MessageAttribute, ExceptionAttribute);

					// The property element's closing tag is expected two lines below its opening
					// tag, so that line is renamed as well.
					if (line.Contains(MessageProperty))
					{
						lines[i] = line.Replace(MessageProperty, ExceptionProperty);
						lines[i + 2] = lines[i + 2].Replace(MessageProperty, ExceptionProperty);
					}
				}
			}

			// Steps 6 to 10 run in ascending order. Later lists match names produced by earlier
			// steps, such as RaiseObjectEventActivity from step 4 or attributes renamed in step 6.
			if (codeVersion < 6)
			{
				ActivityUpdate.Update(lines, startLine, Activities_Version6);
			}

			if (codeVersion < 7)
			{
				ActivityUpdate.Update(lines, startLine, Activities_Version7);
			}

			if (codeVersion < 8)
			{
				ActivityUpdate.Update(lines, startLine, Activities_Version8);
			}

			if (codeVersion < 9)
			{
				ActivityUpdate.Update(lines, startLine, Activities_Version9);
			}

			if (codeVersion < Version)
			{
				ActivityUpdate.Update(lines, startLine, Activities_Version10);
			}

			// Dropping empty lines removes both the lines blanked by earlier steps and any blank
			// lines that were in the input.
			return string.Join(Environment.NewLine, lines.Where(l => !string.IsNullOrEmpty(l)));
		}
	}
}
