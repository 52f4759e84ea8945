/*
 * Extends ActiveActionData with a list of transition Guids and an optional maximum transition
 * count, and carries both through copying and XML persistence. The list is created on first read
 * and copied on assignment and on copy. The XML read and write overrides store the count as an
 * attribute and the list as a child element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.References.ActiveActions
{
    public class ActiveActionAndBlockData : ActiveActionData
    {
        private int? _maxCount;
        private List<Guid> _transitions;


        public ActiveActionAndBlockData()
        {
        }

        public ActiveActionAndBlockData(ServerConnection connection)
            : base(connection)
        {
        }

        /// <summary>
        /// The transitions list is copied from the source, so changes through either copy do not
        /// affect the other.
        /// </summary>
        protected ActiveActionAndBlockData(EventContext context, ActiveActionAndBlockData data)
            : this((ActiveActionData)data)
        {
            // The cast in the chained call selects the ActiveActionData constructor, so base state
            // is taken from data before these two fields are copied.
            _maxCount = data._maxCount;
            _transitions = data._transitions?.ToList();
        }

        protected ActiveActionAndBlockData(ActiveActionData data)
            : base(data)
        {
        }


        public List<Guid> Transitions
        {
            // Never returns null: a null assignment leaves the field empty, and the next read
            // creates a fresh empty list.
            get { return _transitions ?? (_transitions = new List<Guid>()); }
            set { _transitions = value?.ToList(); }
        }

        public int TransitionsMaxCount
        {
            // An unset count reads as -1.
            get { return _maxCount ?? -1; }
            set { _maxCount = value; }
        }

        public override ActiveActionData CopyNew(EventContext context, Procedures.StateObject state)
        {
            return new ActiveActionAndBlockData(context, this);
        }

        public new static ActiveActionAndBlockData CreateFrom(ActiveActionData data)
        {
            // Neither the transitions nor the maximum count are copied here, so the result starts
            // with an empty list and a count of -1.
            return new ActiveActionAndBlockData(data);
        }

        protected override void ReadInnerAttributesXml(XmlReader reader)
        {
            TransitionsMaxCount = reader.GetIntAttribute("TransitionsMaxCount");
        }

        protected override void ReadInnerElementsXml(XmlReader reader)
        {
            if (reader.Name == "Transitions")
                Transitions.AddRange(reader.ReadGuidList());
        }

        protected override void WriteInnerAttributesXml(XmlWriter writer)
        {
            // Written even when unset, as -1.
            writer.WriteAttribute("TransitionsMaxCount", TransitionsMaxCount);
        }

        protected override void WriteInnerElementsXml(XmlWriter writer)
        {
            writer.WriteList("Transitions", Transitions);
        }
    }
}
