/*
 * Receives a serialized batch of preview commands from the host and replays them in order against
 * a CAD document. It then returns the same batch re-serialized, so fields the handlers wrote
 * travel back to the caller (created IDs, reuse flags, captured positions). The current control
 * and document live in static fields and persist between calls; each call that passes a preview
 * control resets them, and OpenFile can switch the document mid-batch. Interactive fragment
 * insertion spans several calls: DoUserInsertFragment opens a change session and subscribes mouse
 * handlers, and the mouse-down handler places the fragments, closes the session and unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using SelroLia.Model;
using SelroLia.Model.Model2D;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.FilePreview;
using SelroLia.DOCs.Model.FilePreview.DocumentSharing;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.Metadata;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCsFilePreview
{
	/// <summary>
	/// Registers this control as the default previewer for files with the grb extension on x86
	/// hosts; the two texts describe the module and an initialization failure.
	/// </summary>
	[FilePreviewerDescription( "T-FLEX CAD format preview Module", "Error occurred during initialization of T-FLEX CAD.\nDownload the program from <http://www.cad-vendor.example/download/>", Extensions = "grb;", Platform = SelroLia.DOCs.Common.CPUDigitCapacity.x86, IsDefault = true )]
	public class FilePreviewControl : FilePreviewControlBase
    {
        protected override Control CreateCadControl()
        {
            return new Control();
		}

        protected override void TrySetCanEditDocuments(bool canEdit)
        {
            
        }
    }
	public class FilePreviewCommands : IFilePreviewPlugin
	{
        /// <summary>
        /// A static constructor runs once, before the first instance is created or static member is
        /// used, so the API loader is initialized before ExchangeData can run.
        /// </summary>
        static FilePreviewCommands()
        {
            APILoader.Initialize(false, false, true);
        }

        /// <summary>
        /// Pairs a description taken from a UserInsertFragment command with the fragment created
        /// for it, so the mouse handlers can move each new fragment while the description stays at
        /// hand.
        /// </summary>
        internal class FragmentInsertDescriprion
        {
            public FragmentInsertDescriprion(FragmentDescription descr, SelroLia.Model.Model2D.Fragment fr)
            {
                Descr = descr;
                Fr = fr;
            }
            public FragmentDescription Descr { get; set; }
            public SelroLia.Model.Model2D.Fragment Fr { get; set; }
        }


        /// <summary>
        /// Static, so every plugin instance shares it; it keeps the document from the previous call
        /// when ExchangeData is given a control of another type.
        /// </summary>
        private static Document CurrentDoc;
        public static FilePreviewControl CurrentControl;

        private FilePreviewDragDropCommand dragdropcommand = null;
        private ObjectChangeCmd objectchangecommand = null;
        /// <summary>
        /// Non-null only while an interactive insertion waits for a click; DoUserInsertFragment
        /// uses that to refuse a second start until the mouse-down handler clears it.
        /// </summary>
        private static List<FragmentInsertDescriprion> FragmentsToInsert;

		/// <summary>
		/// Commands run in list order, so a command sees the document chosen by an earlier OpenFile
		/// in the same batch. The returned bytes are the same command objects serialized again,
		/// which is how results written into them reach the caller.
		/// </summary>
		public byte[] ExchangeData( object control, byte[] data, IFilePreviewPluginCallback callback )
		{
			FilePreviewCommandSet commandSet = FilePreviewCommandSet.Deserialize( data );
            SelroLiaSharedDocument sharedDocument = null;

			// For any other control type, CurrentControl and CurrentDoc keep whatever an earlier
			// call left in them.
			if ( control is FilePreviewControl )
			{
				FilePreviewCommands.CurrentControl = control as FilePreviewControl;
                CurrentDoc = FilePreviewCommands.CurrentControl.InternalControl.Document;
            }

			try
			{
                foreach ( FilePreviewCommand command in commandSet.Commands )
				{
					FilePreviewCommandType type = command.Type;

					switch ( type )
					{
						case FilePreviewCommandType.Redraw:
                            CurrentControl.InternalControl.Redraw();
                            break;
                        case FilePreviewCommandType.DeleteSelection:
                            // The selection is copied into its own array so all selected objects
                            // reach DeleteObjects in one call; the command's Silent flag becomes
                            // the delete option.
                            ObjectArray arrayToDelete = new ObjectArray();
                            SelectionContainer s = CurrentDoc.Selection;

                            for (int i = 0; i < s.GetSize(); i++)
                            {
                                arrayToDelete.Add(s.GetAt(i));
                            }

                            DeleteSelectionCommand c = command as DeleteSelectionCommand;
                            CurrentDoc.DeleteObjects(arrayToDelete, new DeleteOptions(c.Silent));
                            break;
                        case FilePreviewCommandType.EnableFragmentEditing:
                            EnableFragmentEditingCommand enableFragmentEditingCommand = command as EnableFragmentEditingCommand;
                            CurrentControl.InternalControl.EnableFragmentEditing = enableFragmentEditingCommand.Enable;
                            break;
                        case FilePreviewCommandType.AutoInsertFragment:
                            AutoInsertFragment autoInsertFragmentCommand = command as AutoInsertFragment;
                            // Descriptions in the command are filled in place during insertion,
                            // and that command object is inside commandSet, so the results are
                            // serialized into the reply.
                            DoAutoInsertFragment(CurrentDoc, ref autoInsertFragmentCommand);
                            break;
                        case FilePreviewCommandType.UserInsertFragment:
                            UserInsertFragment userInsertFragmentCommand = command as UserInsertFragment;
                            DoUserInsertFragment(CurrentDoc, userInsertFragmentCommand);
                            break;
                        case FilePreviewCommandType.SaveFile:
                            CurrentDoc.Save();
                            break;
                        case FilePreviewCommandType.SaveFileAs:
                            SaveFileAs saveAsCmd = command as SaveFileAs;
                            CurrentDoc.SaveAs(saveAsCmd.FilePath);
                            break;
                        case FilePreviewCommandType.OpenFile:
                            OpenFile openCommand = command as OpenFile;
                            // With a preview control, the file is shown in it and its document
                            // becomes current. Otherwise the file is opened as a shared document
                            // without UI and stays current for the rest of the batch until the
                            // finally block closes it.
                            FilePreviewControl ctl = control as FilePreviewControl;
                            if (ctl != null)
                            {
                                ctl.ShowFile(openCommand.FilePath);
                                CurrentDoc = ctl.InternalControl.Document;
                            }
                            else
                            {
                                var fileContext = new SelroLiaFileContext { PathName = openCommand.FilePath };
                                sharedDocument = SharedDocument.OpenDocument<SelroLiaSharedDocument>(fileContext) as SelroLiaSharedDocument;

                                if (sharedDocument == null)
                                    throw new InvalidOperationException("sharedDocument is null");

                                CurrentDoc = sharedDocument.Document;
                            }
                            break;
                        case FilePreviewCommandType.ChangeVariables:
                            ChangeVariablesCommand changevariablescmd = command as ChangeVariablesCommand;
                            DoChangeVariables(changevariablescmd);
                            break;
                        case FilePreviewCommandType.SelectObject:
                            DoSelectObjectCommand(CurrentDoc, command as SelectObjectCommand);
                            break;
                        case FilePreviewCommandType.DeselectAll:
                            DoDeselectAllCommand(CurrentDoc);
                            break;
                        case FilePreviewCommandType.DropAction:
                            DropActionCommand dropActionCommand = command as DropActionCommand;
                            // The host callback is attached before the handler object is built, so
                            // that object can report drops back to the caller.
                            dropActionCommand.Callback = callback;
                            DoDropAction(dropActionCommand);
                            break;
                        case FilePreviewCommandType.ObjectChangeAction:
                            ObjectChangeCommand objectChangeCommand = command as ObjectChangeCommand;
                            objectChangeCommand.Callback = callback;
                            DoObjectChangeAction(objectChangeCommand);
                            break;
                        case FilePreviewCommandType.Create3DLayout:
                            DoCreate3DLayout(CurrentDoc);
                            break;
                    }
				}
			}
			finally
			{
                // Runs even when a command throws, so a document opened by OpenFile without a
                // control is always closed at the end of the batch.
                if (sharedDocument != null)
                    SharedDocument.CloseDocument(sharedDocument);
			}
			return commandSet.Serialize();
		}

        /// <summary>
        /// Lookup precedence is a nonzero ID first, then a non-empty name, then the first fragment
        /// whose text attribute equals AttributeValue. When nothing matches, the selection is left
        /// untouched; the existing selection is not cleared here either.
        /// </summary>
        public void DoSelectObjectCommand(SelroLia.Model.Document document, SelectObjectCommand command)
		{
			ModelObject obj = null;

			if (command.ObjectID != 0)
			{
				obj = document.SafeGetObjectByID( command.ObjectID );
			}
			else if (command.ObjectName != null && command.ObjectName.Length > 0)
			{
				obj = document.GetObjectByName( command.ObjectName );
			}
			else if (command.AttributeName != null && command.AttributeName.Length > 0 && command.AttributeValue != null)
			{
				var fragments = document.SafeGetFragments();
				foreach (ModelObject fr in fragments)
				{
					if (fr.SafeGetTextAttribute(command.AttributeName) == command.AttributeValue)
					{
						obj = fr;
						break;
					}
				}
			}

			if (obj != null)
				document.Selection.Select( obj );
		}

		public void DoDeselectAllCommand(SelroLia.Model.Document document)
		{
			document.Selection.DeselectAll();
		}

		/// <summary>
		/// Works in two change sessions. The first pass matches existing fragments to descriptions
		/// by the key attribute: a match updates the fragment's path, marks the description
		/// AlreadyExists and copies the fragment's placement back into it. The second pass creates
		/// fragments only for unmatched descriptions. For example, with fragments keyed A and B,
		/// descriptions A and C, and DeleteNotExisting set, A is reused, C is created and B is
		/// deleted.
		/// </summary>
		public void DoAutoInsertFragment(SelroLia.Model.Document document, ref AutoInsertFragment command)
		{
			int delet = 0;
			ObjectArray toDelete = new ObjectArray();

            if (command.SelectAfterInsertion)
            {
                document.Selection.DeselectAll();
            }

			document.BeginChanges( Strings.Texts.FragmentsInserting );

            foreach (SelroLia.Model.Model2D.Fragment fr in document.SafeGetFragments() )
            {
                string keyVal = fr.SafeGetTextAttribute(command.KeyAttributeName);
                // A fragment with an empty key is skipped entirely, so it is never matched and
                // never deleted.
                if ( keyVal.Length == 0 )
                    continue;

                bool exists = false;

                foreach ( FragmentDescription descr in command.Fragments )
                {
					if (descr.KeyValue == keyVal)
					{
						fr.FilePath = descr.Path;
						exists = true;

						descr.AlreadyExists = true;

						if ( command.SelectAfterInsertion )
						{
							document.Selection.Select( fr );
						}

						// Reports the existing fragment's placement back to the caller. Fixing
						// indices on the fragment start at 1 while Points starts at 0, so
						// Points[0] receives fixing point 1.
						if ( descr.FixByVector )
						{
							descr.X = fr.StartX;
							descr.Y = fr.StartY;
							descr.Angle = fr.Angle.Value;
						}
						else
						{
							int i = 0;
							foreach ( FragmentPoint point in descr.Points )
							{
								descr.Points[ i ].X = fr.GetFixingX( i + 1 );
								descr.Points[ i ].Y = fr.GetFixingY( i + 1 );
								++i;
							}
						}

						// Only the first description with this key is matched; a later description
						// with the same key is left unmarked and is created in the second pass.
						break;
					}
                }

                if ( !exists && command.DeleteNotExisting )
                {
                    toDelete.Add( fr );
                    ++delet;
                }

            }

            document.EndChanges();

            int reused = 0;
            int created = 0;

            document.BeginChanges(Strings.Texts.FragmentsInserting);
            // Second pass: each description not matched above yields a new fragment built from its
            // Path.
            foreach ( FragmentDescription descr in command.Fragments )
            {
                if ( descr.AlreadyExists )
                {
                    ++reused; continue;
                }

                SelroLia.Model.Model2D.Fragment fragment = new SelroLia.Model.Model2D.Fragment(document, descr.Path);
                // The new fragment's ID is stored right after construction so the caller can
                // locate it.
                descr.CreatedID = fragment.SafeGetId();

                if ( descr.AssignAssemblyVariables )
                {
                    fragment.AssignAssemblyVariables();
                }

                ++created;

                // Values are assigned by name as text; a name the fragment does not have is
                // ignored.
                foreach ( VariableValue var in descr.Variables )
                {
                    foreach ( FragmentVariableValue src in fragment.SafeGetVariables() )
                    {
                        if ( src.Name == var.Name )
                        {
                            src.TextValue = var.Value;
                        }
                    }
                }

                if ( descr.FixByVector )
                {
                    fragment.StartX = descr.X;
                    fragment.StartY = descr.Y;
                    fragment.Angle = new Parameter( descr.Angle );
                }
                else
                {
                    // A point with a NodeName is tied to a named node of another fragment, found
                    // by its key attribute equal to AttrValue.ToString(). The search covers
                    // fragments created earlier in this pass. If no fragment matches, a message
                    // box appears, that point stays unfixed and insertion goes on.
                    foreach (FragmentPoint point in descr.Points)
                    {
                        if (point.NodeName != null && point.NodeName.Length > 0)
                        {
                            SelroLia.Model.Model2D.Fragment fr = null;
                            foreach (SelroLia.Model.Model2D.Fragment curFr in document.SafeGetFragments())
                            {
                                if (curFr.SafeGetTextAttribute(command.KeyAttributeName) == point.AttrValue.ToString())
                                {
                                    fr = curFr;
                                    break;
                                }
                            }

                            if (fr == null)
                            {
                                MessageBox.Show(Strings.Messages.FragmentNotFound);
                            }
                            else
                            {
                                NamedFragmentNode namedFragmentNode = new NamedFragmentNode(document, fr, point.NodeName);

                                fragment.SetFixingNode(point.Index, namedFragmentNode);
                            }
                        }
                        else
                        {
                            fragment.SetFixingPoint(point.Index, point.X, point.Y);
                        }
                    }
                }

				// The key is written only when both the attribute name and the value are
				// non-empty, so that a later auto-insert can match this fragment.
				if (command.KeyAttributeName != null && command.KeyAttributeName.Length > 0
					&& descr.KeyValue != null && descr.KeyValue.Length > 0)
				{
					fragment.SafeSetTextAttribute( command.KeyAttributeName, descr.KeyValue );
                }

                // Set even when a node lookup above failed and a fixing point was left unset.
                descr.SuccessfullyInserted = true;

                if (command.SelectAfterInsertion)
                {
                    document.Selection.Select(fragment);
                }
            }

            document.EndChanges();

            // Deletion happens after both sessions close, with a delete option of true, and only
            // when the first pass queued something.
            if (delet > 0)
                document.DeleteObjects( toDelete, new DeleteOptions( true ) );
		}
        /// <summary>
        /// Creates a 3D fragment for every 2D fragment of the document within one change session.
        /// </summary>
        public void DoCreate3DLayout(SelroLia.Model.Document document )
        {
            document.BeginChanges(Strings.Texts.Generation3D);
            foreach ( Fragment fr in document.SafeGetFragments() )
            {
                fr.Create3DFragment();
            }

            document.EndChanges();
        }
        /// <summary>
        /// Starts an insertion that a later mouse click finishes. The fragments are created inside
        /// a change session that stays open across calls until ControlMouseDownHandler ends it.
        /// </summary>
        public void DoUserInsertFragment(SelroLia.Model.Document document, UserInsertFragment command)
        {
            if ( CurrentControl == null ) return;

            if ( FragmentsToInsert != null ) return;

            FragmentsToInsert = new List<FragmentInsertDescriprion>();

            // ExchangeData passes CurrentDoc as document, so the session and the new fragments
            // belong to the same document.
            CurrentDoc.BeginChanges( Strings.Texts.FragmentInserting );

            foreach ( FragmentDescription descr in command.Fragments )
            {
                SelroLia.Model.Model2D.Fragment fr = new SelroLia.Model.Model2D.Fragment(document, descr.Path);
                FragmentsToInsert.Add(new FragmentInsertDescriprion(descr, fr));
            }
            // With no descriptions there is nothing to place, so the session is cancelled and the
            // pending list cleared, letting the next call start afresh.
            if ( FragmentsToInsert.Count == 0 )
            {
                FragmentsToInsert = null; CurrentDoc.CancelChanges(); return;
            }
            // From here on, mouse events in the control drive the insertion until the first click.
            CurrentControl.InternalControl.MouseDown += new ControlMouseDown(this.ControlMouseDownHandler);
            CurrentControl.InternalControl.MouseMoved += new ControlMouseMoved(this.ControlMouseMovedHandler);
        }
        /// <summary>
        /// Puts fixing point 1 of every pending fragment at the click's model coordinates, so
        /// several fragments land on one point. It then commits the session and detaches both
        /// handlers.
        /// </summary>
        public void ControlMouseDownHandler(object sender, ControlEventArgs e)
        {
            foreach ( FragmentInsertDescriprion fr in FragmentsToInsert )
            {
                fr.Fr.SetFixingPoint(1, e.ModelX, e.ModelY);
            }
            CurrentDoc.ApplyChanges();
            CurrentControl.InternalControl.Redraw();
            // Cleared before the session ends and the handlers detach, which allows a new
            // insertion to start.
            FragmentsToInsert = null;
            CurrentDoc.EndChanges();
            // Removing with a fresh delegate works because delegates compare equal when their
            // target and method match.
            CurrentControl.InternalControl.MouseDown -= new ControlMouseDown(this.ControlMouseDownHandler);
            CurrentControl.InternalControl.MouseMoved -= new ControlMouseMoved(this.ControlMouseMovedHandler);
        }
        /// <summary>
        /// Moves the pending fragments with the cursor. ApplyChanges updates the model without
        /// ending the session, so the fragments follow the mouse until the click.
        /// </summary>
        public void ControlMouseMovedHandler(object sender, ControlEventArgs e)
        {
            foreach (FragmentInsertDescriprion fr in FragmentsToInsert)
            {
                fr.Fr.SetFixingPoint(1, e.ModelX, e.ModelY);
            }
            CurrentDoc.ApplyChanges();
            CurrentControl.InternalControl.Redraw();
        }

        /// <summary>
        /// Each call replaces the previous drag-drop handler. Without a current control the handler
        /// is only kept in the field.
        /// </summary>
        public void DoDropAction(DropActionCommand command)
        {
            dragdropcommand = new FilePreviewDragDropCommand(command);
            if (CurrentControl != null) CurrentControl.DragDropInterface = dragdropcommand;
        }

        /// <summary>
        /// Same pattern as DoDropAction: a new handler replaces the old one and is attached only
        /// when a control exists.
        /// </summary>
        public void DoObjectChangeAction(ObjectChangeCommand command)
        {
            objectchangecommand = new ObjectChangeCmd(command);
            if (CurrentControl != null) CurrentControl.ObjectChangeInterface = objectchangecommand;
        }

        /// <summary>
        /// Variables are looked up by name in the current document and get the value as their
        /// expression. Unknown names are skipped, and all changes share one change session.
        /// </summary>
        public void DoChangeVariables(ChangeVariablesCommand command)
        {
            CurrentDoc.BeginChanges( Strings.Texts.VariablesChanging );
            foreach ( VariableValue varValue in command.Variables )
            {
                Variable var = CurrentDoc.FindVariable( varValue.Name );
                if ( var != null )
                {
                    var.Expression = varValue.Value;
                }
            }
            CurrentDoc.EndChanges();
        }
    }
}
