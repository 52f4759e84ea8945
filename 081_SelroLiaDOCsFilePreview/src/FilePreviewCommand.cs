/*
 * Defines the serializable commands and payloads that the preview and its plugins exchange as byte
 * arrays made by BinaryFormatter. FilePreviewCommandSet bundles commands under an ID and converts
 * the whole set to and from bytes. Each command class reports a fixed FilePreviewCommandType so a
 * receiver can tell them apart. The two helper classes at the end turn viewer events into such
 * payloads. ObjectChangeCmd sends changed fragments as a FragmentEditCommand, and
 * FilePreviewDragDropCommand sends drop coordinates and then runs any command bytes the plugin
 * returns. Callbacks are NonSerialized, so they never cross the byte boundary and must be set on
 * the receiving side.
 */
namespace SelroLia.DOCsFilePreview
{
    using Drawing;
    using DOCs.Model.FilePreview.Contract;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;
    using Matrix = Drawing.Matrix;

    /// <summary>
    /// Payload for a drop: X and Y are client coordinates of the preview control, and ModelX and
    /// ModelY are the matching model coordinates, filled in after construction.
    /// </summary>
    [Serializable]
    public class DropParameters
    {
        public DropParameters(int x, int y)
        {
            X = x;
            Y = y;

            ModelX = 0;
            ModelY = 0;
        }

        public int X;
        public int Y;

        public double ModelX;
        public double ModelY;

        /// <summary>
        /// Starts empty, but DragDrop replaces it with the result of an as cast, which is null when
        /// the dragged data holds no List&lt;string&gt; under GuidList.
        /// </summary>
        public List<string> Guids = new List<string>();
    }

    [Serializable]
    public class VariableValue
    {
        public VariableValue(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// The attribute constructor leaves X and Y at 0; the coordinate constructor leaves AttrValue
    /// as Guid.Empty and NodeName null.
    /// </summary>
    [Serializable]
    public class FragmentPoint
    {
        public FragmentPoint(int index, Guid attr, string nodename)
        {
            Index = index;
            X = 0;
            Y = 0;
            AttrValue = attr;
            NodeName = nodename;
        }

        public FragmentPoint(int index, double x, double y)
        {
            Index = index;
            X = x;
            Y = y;
        }

        public Guid AttrValue { get; set; }
        public string NodeName { get; set; }
        public int Index { get; set; }

        public double X { get; set; }

        public double Y { get; set; }
    }

    [Serializable]
    public class ObjectAttribute
    {
        public ObjectAttribute(string name, string val)
        {
            Name = name;
            Value = val;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// Describes one fragment to insert or edit. A new instance sits at 0,0 with angle 0, is fixed
    /// by vector, and is neither existing nor inserted; Path and KeyValue are null and Generate3D
    /// is false.
    /// </summary>
    [Serializable]
    public class FragmentDescription
    {
        public List<ObjectAttribute> Attributes = new List<ObjectAttribute>();

        public List<VariableValue> Variables = new List<VariableValue>();

        public List<FragmentPoint> Points = new List<FragmentPoint>();

        public bool AssignAssemblyVariables = true;

        public FragmentDescription()
        {
            AlreadyExists = false;
            FixByVector = true;
            SuccessfullyInserted = false;
            X = 0;
            Y = 0;
            Angle = 0;
        }

        /// <summary>
        /// Stays 0 until whoever creates the fragment stores its identifier.
        /// </summary>
        public uint CreatedID { get; set; }

        public string Path { get; set; }

        public bool FixByVector { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Angle { get; set; }

        public bool AlreadyExists { get; set; }

        public bool SuccessfullyInserted { get; set; }

        public bool Generate3D { get; set; }

        public string KeyValue { get; set; }
    }

    /// <summary>
    /// Every concrete command repeats [Serializable] because the attribute is not inherited and
    /// BinaryFormatter checks each runtime type in the graph.
    /// </summary>
    [Serializable]
    public abstract class FilePreviewCommand
    {
        public abstract FilePreviewCommandType Type { get; }
    }

    [Serializable]
    public class DeleteSelectionCommand : FilePreviewCommand
    {
        public override FilePreviewCommandType Type { get { return FilePreviewCommandType.DeleteSelection; } }

        public bool Silent = true;
    }

    [Serializable]
    public class RedrawCommand : FilePreviewCommand
    {
        public override FilePreviewCommandType Type { get { return FilePreviewCommandType.Redraw; } }
    }

    [Serializable]
    public class EnableFragmentEditingCommand : FilePreviewCommand
    {
        public override FilePreviewCommandType Type { get { return FilePreviewCommandType.EnableFragmentEditing; } }

        public bool Enable = true;
    }

    [Serializable]
    public class DropActionCommand : FilePreviewCommand
    {
        public DropActionCommand(string assembly, string type)
        {
            PluginAssembly = assembly;
            PluginType = type;
        }

        public override FilePreviewCommandType Type { get { return FilePreviewCommandType.DropAction; } }

        public string PluginAssembly;

        public string PluginType;

        /// <summary>
        /// NonSerialized keeps the callback out of the bytes; after deserialization it is null and
        /// must be assigned before use, since both helper classes dereference it with no check.
        /// </summary>
        [NonSerialized]
        public IFilePreviewPluginCallback? Callback;
    }

    [Serializable]
    public class ObjectChangeCommand : FilePreviewCommand
    {
        public ObjectChangeCommand(string assembly, string type)
        {
            PluginAssembly = assembly;
            PluginType = type;
        }

        public override FilePreviewCommandType Type { get { return FilePreviewCommandType.ObjectChangeAction; } }

        public string PluginAssembly;

        public string PluginType;

        [NonSerialized]
        public IFilePreviewPluginCallback? Callback;
    }

    [Serializable]
    public class OpenFile: FilePreviewCommand
    {
        /// <summary>
        /// This form leaves FilePath null; the binary formatter does not need it, since it restores
        /// fields without calling constructors.
        /// </summary>
        public OpenFile() 
            : base() { }

        public OpenFile(string path) 
            : base() 
        {
            FilePath = path;
        }
        public override FilePreviewCommandType Type { get { return FilePreviewCommandType.OpenFile; } }
        public string FilePath { get; set; } 
    }

    [Serializable]
    public class SaveFile : FilePreviewCommand
    {
        public override FilePreviewCommandType Type { get { return FilePreviewCommandType.SaveFile; } }
    }

    [Serializable]
    public class SaveFileAs : FilePreviewCommand
    {
        public SaveFileAs() 
            : base() { }

        public SaveFileAs(string path) 
            : base() 
        {
            FilePath = path;
        }

        public override FilePreviewCommandType Type { get { return FilePreviewCommandType.SaveFileAs; } }
        
        public string FilePath { get; set; }
    }

    /// <summary>
    /// Flags default to keeping existing fragments, not selecting and no key attribute. Generate3D
    /// here is separate from each fragment's own Generate3D, and the back-call names stay null
    /// unless set.
    /// </summary>
    [Serializable]
    public class AutoInsertFragment : FilePreviewCommand
    {
        public override FilePreviewCommandType Type { get { return FilePreviewCommandType.AutoInsertFragment; } }

        public List<FragmentDescription> Fragments = new List<FragmentDescription>();

        public bool DeleteNotExisting = false;

        public string? KeyAttributeName = null;

        public bool SelectAfterInsertion = false;

        public bool Generate3D;

        public string? BackCallAssemblyName = null;

        public string? BackCallClassName = null;

        [NonSerialized]
        public IFilePreviewPluginCallback? Callback;
    }

    [Serializable]
    public class UserInsertFragment : FilePreviewCommand
    {
        public override FilePreviewCommandType Type { get { return FilePreviewCommandType.UserInsertFragment; } }

        public List<FragmentDescription> Fragments = new List<FragmentDescription>();
    }

    [Serializable]
    public class FragmentEditCommand : FilePreviewCommand
    {
        public override FilePreviewCommandType Type { get { return FilePreviewCommandType.FragmentEdit; } }
        
        public List<FragmentDescription> Fragments = new List<FragmentDescription>();
    }

    [Serializable]
    public class Create3DLayoutCommand : FilePreviewCommand
    {
        public override FilePreviewCommandType Type { get { return FilePreviewCommandType.Create3DLayout; } }
    }

    [Serializable]
    public class ChangeVariablesCommand : FilePreviewCommand
    {
        public override FilePreviewCommandType Type { get { return FilePreviewCommandType.ChangeVariables; } }

        public List<VariableValue> Variables = new List<VariableValue>();
    }

    [Serializable]
    public class SelectObjectCommand : FilePreviewCommand
    {
        /// <summary>
        /// All four identifiers start at zero or null; this class does not decide which one a
        /// receiver uses.
        /// </summary>
        public override FilePreviewCommandType Type { get { return FilePreviewCommandType.SelectObject; } }

        public uint ObjectID { get; set; }

        public string? ObjectName { get; set; }

        public string? AttributeName { get; set; }
        
        public string? AttributeValue { get; set; }
    }

    [Serializable]
    public class DeselectAllCommand : FilePreviewCommand
    {
        public override FilePreviewCommandType Type { get { return FilePreviewCommandType.DeselectAll; } }
    }

    /// <summary>
    /// Root object of the byte exchange: ID labels the set, and Commands keeps the order in which
    /// commands were added.
    /// </summary>
    [Serializable]
    public class FilePreviewCommandSet
    {
        public int ID { get; set; }

        public List<FilePreviewCommand> Commands = new List<FilePreviewCommand>();

        public byte[] Serialize()
        {
            // 10000 is only the initial capacity; the stream grows as needed, and ToArray copies
            // just the written bytes.
            using (MemoryStream memStream = new MemoryStream(10000))
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                binaryFormatter.Serialize(memStream, this);
                return memStream.ToArray();
            }
        }

        public static FilePreviewCommandSet Deserialize(byte[] data)
        {
            using (MemoryStream memStream = new MemoryStream(data))
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // Throws SerializationException on malformed bytes and InvalidCastException when
                // the root object is not a FilePreviewCommandSet.
                return (FilePreviewCommandSet)binaryFormatter.Deserialize(memStream);
            }
        }
    }

    //-----------------------------------------------------------------------------//
    // ВНИМАНИЕ: Далее идет описание вспомогательных классов.                      //
    // Каждый из них реализует какой-нибудь интерфейс и выполняет роль "посыльного" //
    //-----------------------------------------------------------------------------//

    // Вспомогательный класс, который должен обработать событие изменения объекта
    public class ObjectChangeCmd : IFilePreviewObjectChange
    {
        /// <summary>
        /// Supplies the plugin names and callback used when sending; it is set once by the
        /// constructor.
        /// </summary>
        private ObjectChangeCommand Command;

        public ObjectChangeCmd(ObjectChangeCommand command)
        {
            Command = command;
        }

        /// <summary>
        /// Only Fragment objects are described, and other model objects are skipped. A list with no
        /// fragments still sends a FragmentEditCommand with an empty Fragments list.
        /// </summary>
        public void ObjectChange(List<SelroLia.Model.ModelObject> objs)
        {
            FragmentEditCommand cmd = new FragmentEditCommand();

            foreach (SelroLia.Model.ModelObject obj in objs)
            {
                SelroLia.Model.Model2D.Fragment? fragment = obj as SelroLia.Model.Model2D.Fragment;

                if (fragment != null)
                {
                    FragmentDescription fragmentDescription = new FragmentDescription();
                    fragmentDescription.X = fragment.StartX;
                    fragmentDescription.Y = fragment.StartY;
                    // Position, angle, file path and the DOCsID text attribute are copied;
                    // variables, attributes and points stay empty.
                    fragmentDescription.Angle = fragment.Angle.Value;
                    fragmentDescription.Path = fragment.FilePath;
                    fragmentDescription.KeyValue = fragment.SafeGetTextAttribute("DOCsID");
                    cmd.Fragments.Add(fragmentDescription);
                }
            }

            // The bare FragmentEditCommand is serialized, not wrapped in a FilePreviewCommandSet,
            // and handed to the plugin named by PluginAssembly and PluginType.
            using (MemoryStream memStream = new MemoryStream())
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                binaryFormatter.Serialize(memStream, cmd);
                Command.Callback!.BackwardExchangeData(Command.PluginAssembly, Command.PluginType, memStream.ToArray());
            }
        }
    }

    // Вспомогательный класс, который должен обработать событие перетаскивания объекта на окно просмотра
    public class FilePreviewDragDropCommand : IFilePreviewDragDrop
    {
        private readonly DropActionCommand _command;

        public FilePreviewDragDropCommand(DropActionCommand command)
        {
            _command = command;
        }

        /// <summary>
        /// Accepts every drag as a copy without inspecting its data.
        /// </summary>
        public void DragEnter(FilePreviewControlBase control, object? sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Copy;
        }

        // Требуется передать список объектов в модуль плагина, а в модуле произвести обработку.
        // Делается это следующим образом - произвести сериализацию необходимого списка объектов в массив байт,
        // вызвать у ранее сохраненной ссылки на обратный интерфейс метод BackwardExchangeData и передать
        // плагину массив (может быть любой длины), а так же имя плагина
        public void DragDrop(FilePreviewControlBase control, object? sender, DragEventArgs e)
        {
            IDataObject dataObject = e.Data;

            using (MemoryStream memStream = new MemoryStream())
            {
                // DragEventArgs gives screen coordinates, so they are converted to client
                // coordinates first and then through the viewer into model coordinates.
                System.Drawing.Point controlPoint = control.PointToClient(new System.Drawing.Point(e.X, e.Y));

                DropParameters dropParameters = new DropParameters(controlPoint.X, controlPoint.Y)
                {
                    Guids = dataObject.GetData("GuidList") as List<string>
                };

                Point modelPoint = control.InternalControl.GetModelPoint(controlPoint);
                dropParameters.ModelX = modelPoint.X;
                dropParameters.ModelY = modelPoint.Y;

                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                binaryFormatter.Serialize(memStream, dropParameters);

                // When the plugin finishes, t.Result yields any command bytes it queued; reading
                // Result rethrows as AggregateException if the exchange task faulted.
                _command.Callback!.BackwardExchangeData(_command.PluginAssembly, _command.PluginType, memStream.ToArray()).ContinueWith(t =>
                {
                    // Запросить выполнение команд из буфера
                    byte[]? commands = t.Result;

                    // Если имеются команды, которые были помещены в буфер во время фоновой обработки, обработать их
                    if (commands != null)
                    {
                        // Returned commands run against FilePreviewCommands.CurrentControl, not
                        // the control passed to DragDrop, and that viewer is redrawn afterwards; a
                        // null result runs nothing.
                        FilePreviewCommands cmds = new FilePreviewCommands();
                        cmds.ExchangeData(FilePreviewCommands.CurrentControl, commands, _command.Callback);
                        FilePreviewCommands.CurrentControl.InternalControl.Redraw();
                    }
                });
            }
        }
    }
}
