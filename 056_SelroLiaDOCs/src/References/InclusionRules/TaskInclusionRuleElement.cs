/*
 * Holds the task settings of an inclusion rule element: the task class from the project management
 * reference, a path giving the number of tasks, and whether a task is made per operation. They are
 * stored as XML attributes that are written only when set. Reading leaves a property unchanged
 * when its attribute is absent or does not parse.
 */
using System;
using System.Xml;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.References.InclusionRules
{
    /// <summary>
    /// Элемент, содержащий параметры задачи.
    /// </summary>
    public class TaskInclusionRuleElement : InclusionRuleElement
    {
        /// <summary>
        /// Конструктор объекта.
        /// </summary>
        /// <param name="owner">Коллекция, содержащая текущий объект.</param>
        public TaskInclusionRuleElement(InclusionRuleElementsCollection owner) : 
            base(owner)
        {
        }

        /// <summary>
        /// Класс задачи.
        /// </summary>
        public ClassObject Type { get; set; }

        /// <summary>
        /// Путь количества задач.
        /// </summary>
        public ReferencePath Amount { get; set; }

        /// <summary>
        /// Признак того, что задачу необходимо создавать для каждой операции
        /// в составе техпроцесса.
        /// </summary>
        public bool IsSeveralTasks { get; set; }

        protected override void ReadXml(XmlReader reader)
        {
            // The reference is looked up once per read, before checking whether a TaskType
            // attribute exists.
            var referenceInfo = Owner.Connection.ReferenceCatalog.Find(ProjectManagementReference.ReferenceId);
            string attribute = null;
            Guid guid;
            attribute = reader.GetAttribute("TaskType");
            if (!string.IsNullOrEmpty(attribute))
            {
                // An empty Guid, bad text or a missing reference leaves Type unchanged.
                if (Guid.TryParse(attribute, out guid) && guid != Guid.Empty && referenceInfo != null)
                    Type = referenceInfo.Classes.Find(guid);
            }

            attribute = reader.GetAttribute("TaskCount");
            ReferencePath path;
            // Stored under TaskCount and parsed against the element's source group; text that
            // fails to parse keeps the current Amount.
            if (!string.IsNullOrEmpty(attribute) && ReferencePath.TryParse(attribute, GetSourceGroup(), out path))
                Amount = path;

            attribute = reader.GetAttribute("IsSeveralTasks");
            // Changed only when the attribute exists. Since WriteXml writes it only for true, an
            // absent attribute keeps the current value, false by default.
            if (!string.IsNullOrEmpty(attribute))
                IsSeveralTasks = attribute == true.ToString();
        }

        protected override void WriteXml(XmlWriter writer)
        {
            if (Type != null)
                writer.WriteAttributeString("TaskType", Type.Guid.ToString());

            if (Amount != null)
                writer.WriteAttributeString("TaskCount", Amount.Serialize());

            if (IsSeveralTasks)
                writer.WriteAttributeString("IsSeveralTasks", true.ToString());
        }
    }
}
