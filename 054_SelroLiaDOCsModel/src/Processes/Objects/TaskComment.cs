/*
 * Records one comment on a task: text, author, Guid and UTC creation time, with the author
 * serialized to XML as UserGuid. The user object is cached and reloaded through Connection when it
 * is missing or no longer actual, and the setters of UserGuid and User keep the two in step. The
 * parameterless constructor serves deserialization, after which Connection must be set before User
 * is read for a non-empty UserGuid.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Objects
{
    [Serializable]
    public class TaskComment
    {
        private Guid _userGuid;
        private UserReferenceObject _user;
        private string _text;

        public TaskComment()
        {
        }

        private TaskComment(ServerConnection connection, string text, Guid guid, DateTime creationDate)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            Text = !string.IsNullOrEmpty(text) ? text : throw new ArgumentNullException(nameof(text));
            Guid = guid != Guid.Empty ? guid : throw new ArgumentOutOfRangeException(nameof(guid));
            // Local times are converted to UTC; Utc, Unspecified and default values are kept as
            // given.
            CreationDate = (creationDate != default) && (creationDate.Kind == DateTimeKind.Local) ? creationDate.ToUniversalTime() : creationDate;
        }

        public TaskComment(UserReferenceObject user, string text) :
            this(user, text, Guid.NewGuid(), DateTime.UtcNow)
        {
        }

        /// <summary>
        /// A null user gives a null connection, so the chained constructor throws
        /// ArgumentNullException for connection before the user check below runs.
        /// </summary>
        public TaskComment(UserReferenceObject user, string text, Guid guid, DateTime creationDate) :
            this(user?.Reference.Connection, text, guid, creationDate)
        {
            User = user ?? throw new ArgumentNullException(nameof(user));
        }

        [XmlIgnore]
        public ServerConnection Connection { get; internal set; }

        [XmlAttribute]
        public Guid Guid { get; set; }

        [XmlAttribute]
        public Guid UserGuid
        {
            get
            {
                // When only the user object was set, the Guid is taken from it and stored.
                if (_userGuid == Guid.Empty && _user != null)
                {
                    _userGuid = _user.Guid;
                }
                return _userGuid;
            }
            set
            {
                if (_userGuid == value)
                {
                    return;
                }
                _userGuid = value;
                // This drops the cached user, so User looks up the new Guid on the next read.
                _user = null;
            }
        }

        [XmlIgnore]
        public UserReferenceObject User
        {
            get
            {
                if (_user == null || _user.IsNotActual)
                {
                    if (_userGuid != Guid.Empty)
                    {
                        _user = Connection.References.Users.Find(_userGuid);
                        // A Guid with no matching user is cleared, so UserGuid then reads as
                        // empty.
                        if (_user == null)
                            _userGuid = Guid.Empty;
                    }
                }

                return _user;
            }
            set
            {
                if (_user == value)
                {
                    return;
                }
                _user = value;
                _userGuid = value != null ? value.Guid : Guid.Empty;
            }
        }

        [XmlAttribute]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Text reads as empty rather than null, and with DefaultValue set to empty, XmlSerializer
        /// leaves out the attribute when the text is empty.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string Text
        {
            get
            {
                return _text ?? (_text = string.Empty);
            }
            set
            {
                _text = value;
            }
        }

        public override string ToString()
        {
            return Text;
        }
    }

}
