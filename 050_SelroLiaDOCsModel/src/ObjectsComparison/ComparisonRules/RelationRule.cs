/*
 * Compares the objects that two object nodes reach through ReferencePath and records the
 * differences as states on the right node's relation objects. Run checks both sides for the
 * relation first. When both sides have it, Run matches the objects with Equals and attaches them
 * under one RelationNode. FindParameterGroup and AddToLoadSettings resolve the parameter group for
 * the rule by Guid and register it for loading. Rules count as equal when their ReferencePath
 * values are equal. SwappedRelationRule searches only the swapped links.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules
{
	[Serializable]
	public class RelationRule : ComparisonRuleBase
	{
		[XmlAttribute]
		public Guid Guid { get; set; }

		internal RelationRule()
		{
		}

		public override void Add(ComparisonRuleBase comparisonRule)
		{
		}

		public override void Remove(ComparisonRuleBase comparisonRule)
		{
		}

		public override IObjectsComparisonNode Run(IObjectNode left, IObjectNode right)
		{
			// Both flags are read before any relation is added to the right node, so the additions
			// below cannot change them.
			bool leftHasRelation = left.HasRelation(ReferencePath);
			bool rightHasRelation = right.HasRelation(ReferencePath);

            if (!leftHasRelation)
            {
                right.AddRelation(new RelationNode(this, Name) { State = State.Deleted });
            }

            if (!rightHasRelation)
            {
                right.AddRelation(new RelationNode(this, Name) { State = State.Deleted });
            }

            if (leftHasRelation && rightHasRelation)
			{
                RelationNode relationNode = new RelationNode(this, Name);
                IObjectNode[] leftRelationObjects = left.GetRelationObjects(ReferencePath).ToArray();
				IObjectNode[] rightRelationObjects = right.GetRelationObjects(ReferencePath).ToArray();

				// Each left object with no equal object on the right is marked Deleted and
				// attached to the right node. This also flags the node and relationNode as
				// Changed.
				foreach (IObjectNode leftRelation in leftRelationObjects)
				{
                    bool foundMatch = false;

					foreach (IObjectNode rightRelation in rightRelationObjects)
					{
						if (rightRelation.Equals(leftRelation))
						{
							foundMatch = true;
							break;
						}
					}

					if (!foundMatch)
					{
						leftRelation.State = State.Deleted;
                        relationNode.State = State.Changed;
                        right.State = State.Changed;
                        right.AddRelationObject(relationNode, leftRelation);
					}
				}
                
				// Every right object is attached, and those with no equal object on the left are
				// marked Added. Example: left {A,B} and right {B,C} gives A Deleted, B unchanged
				// and C Added, with relationNode and right both Changed.
				foreach (IObjectNode rightRelation in rightRelationObjects)
				{
                    right.AddRelationObject(relationNode, rightRelation);
                    bool foundMatch = false;

					foreach (IObjectNode leftRelation in leftRelationObjects)
					{
						if (rightRelation.Equals(leftRelation))
						{
							foundMatch = true;
							break;
						}
					}

					if (!foundMatch)
					{
						rightRelation.State = State.Added;
                        right.State = State.Changed;
                        relationNode.State = State.Changed;
                    }
				}
			}

			return null;
		}

		/// <summary>
		/// The rule looks in the links first and falls back to the one-to-many tables. It returns
		/// null when neither has the Guid.
		/// </summary>
		public virtual ParameterGroup FindParameterGroup(ParameterGroup mainGroup)
		{
			ParameterGroup parameterGroup = mainGroup.GetLinks().Find(Guid);

			if (parameterGroup == null)
			{
				parameterGroup = mainGroup.OneToManyTables.Find(Guid);
			}

			return parameterGroup;
		}

		internal virtual void AddToLoadSettings(LoadSettings loadSettings, ParameterGroup parameterGroup)
		{
			ReferencePath path = Search.Path.ReferencePath.Parse(ReferencePath, parameterGroup);

			// Only a path whose current item is a group adds a relation to the load settings.
			if (path.CurrentItem is GroupPathItem groupPathItem)
			{
                loadSettings.AddRelation(groupPathItem.Group);
			}
        }

		protected bool Equals(RelationRule other)
		{
			return ReferencePath.Equals(other.ReferencePath);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			if (obj.GetType() != this.GetType())
			{
				return false;
			}
			return Equals((RelationRule)obj);
		}

		/// <summary>
		/// The hash uses only ReferencePath, which matches what Equals compares.
		/// </summary>
		public override int GetHashCode()
		{
			return ReferencePath.GetHashCode() * 397;
		}

		public static bool operator ==(RelationRule left, RelationRule right)
		{
			// The static object.Equals handles null operands before calling the override.
			return Equals(left, right);
		}

		public static bool operator !=(RelationRule left, RelationRule right)
		{
			return !Equals(left, right);
		}
	}

	public class SwappedRelationRule : RelationRule
	{
        public override ParameterGroup FindParameterGroup(ParameterGroup mainGroup)
		{
			// Unlike the base method, this has no fallback to the one-to-many tables.
			return mainGroup.GetSwappedLinks().Find(Guid);
		}
	}
}
