/*
 * Holds task GUIDs in order, serialized as a TasksOrder XML array of Guid elements; each new
 * instance starts with an empty list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.References.Projects
{
    public class ProjectTasksOrder
    {
        public ProjectTasksOrder()
        {
            Tasks = new List<Guid>();
        }

        [XmlArray("TasksOrder")]
        [XmlArrayItem("Guid")]
        public List<Guid> Tasks { get; set; }
    }
}
