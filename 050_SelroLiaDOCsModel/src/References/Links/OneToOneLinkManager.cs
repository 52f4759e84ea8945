using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model.References.Links
{
    using SelroLia.DOCs.Model.Structure;

    /// <summary>
    /// Представляет диспетчер связей "1-1".
    /// </summary>
    public sealed class OneToOneLinkManager : RelationManager<OneToOneLink>
    {
        /// <summary>
        /// A manager built with swapped set to true describes links in which the owner is the child
        /// side; this flag selects which link groups LinkGroups returns.
        /// </summary>
        internal OneToOneLinkManager(DesktopObject owner, bool swapped = false)
            : base(owner)
        {
            this.Swapped = swapped;
        }

        /// <summary>
        /// Получает значение, указывающее, обратная ли связь используется, т.е. потомок является объектом для которого создаётся связь.
        /// </summary>
        public bool Swapped
        {
            get;
            private set;
        }

        /// <summary>
        /// Возвращает типы связей, определённых для диспетчера связей.
        /// </summary>
        public override ParameterGroupCollection LinkGroups
        {
            get { return this.OwnerDesktopObject.Reference.ParameterGroup.Links.GetToOneLinks(this.OwnerDesktopObject, this.Swapped); }
        }

        /// <summary>
        /// Создает список объектов <see cref="SelroLia.DOCs.Model.References.ReferenceObject" /> по списку связей <see cref="SelroLia.DOCs.Model.References.Links.OneToOneLink" />.
        /// </summary>
        /// <returns>Возвращает список объектов <see cref="SelroLia.DOCs.Model.References.ReferenceObject" />.</returns>
        public List<ReferenceObject> ToReferenceObjectList()
        {
            // Links whose linked object is not set are dropped, so the list can be shorter than
            // the number of links.
            return this.Select(link => (ReferenceObject)link.LinkedObject).Where(ro => ro != null).ToList();
        }

        /// <summary>
        /// Создает экземпляр связи для указанной группы параметров.
        /// </summary>
        /// <param name="linkGroup">
        /// <para>Тип: <see cref="SelroLia.DOCs.Model.Structure.ParameterGroup" /></para>
        /// <para>Группа параметров, для которой создается связь.</para>
        /// </param>
        protected override OneToOneLink CreateLinkInstance(ParameterGroup linkGroup, RelationManager<OneToOneLink> relationManager)
        {
            return new OneToOneLink(linkGroup, this);
        }

        internal void LightCopyTo(OneToOneLinkManager oneToOne)
        {
            ParameterGroupCollection thisGroups = this.LinkGroups;
            ParameterGroupCollection oneToOneGroups = oneToOne.LinkGroups;

            // Indexes into Links are taken to match indexes into LinkGroups one for one;
            // thisGroups[i] is the group of Links[i].
            for (int i = 0; i < this.Links.Length; i++)
            {
                // Groups the target manager does not define, and groups the owner refuses to copy,
                // leave the target's link untouched.
                if (!oneToOneGroups.Contains(thisGroups[i]) || (this.Owner != null && !this.Owner.CanCopy(thisGroups[i])))
                {
                    continue;
                }
                OneToOneLink link = this.Links[i];
                // An empty source slot clears the target slot of the same group, located by the
                // group's index in the target's own list, which may differ from i.
                if (link == null)
                {
                    oneToOne.Links[oneToOneGroups.IndexOf(thisGroups[i])] = null;
                    continue;
                }
                link.LightCopyTo(oneToOne[link.LinkGroup]);
            }
        }
    }
}
