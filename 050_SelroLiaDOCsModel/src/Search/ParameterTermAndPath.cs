/*
 * An obsolete search condition that compares one parameter of a reference object with a stored
 * value; the parameter is reached by following a path of parameter groups that starts at a master
 * group. PathToParameter holds that path as a list whose last entry owns the parameter.
 * ParameterTerm uses the path to match objects in memory, to check itself against its owner's
 * filter, to fill server search fields and to read and write XML. After it is read from XML, a
 * term replaces itself in its owner with an equivalent ReferenceObjectTerm built from the path.
 */
namespace SelroLia.DOCs.Model.Search
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml; 
	using SelroLia.Reporting;
	using SelroLia.DOCs.Resources;
	using ParameterInfo = Model.Structure.ParameterInfo;
	using SearchTerm = Data.Search.SearchTerm;
	using Strings = SelroLia.DOCs.Resources.Strings;

	[Obsolete("Use ReferenceObjectTerm")]
	public class ParameterTerm : Term
	{
		private object _value;

		#region Инициализация и завершение работы с параметром

		public ParameterTerm()
		{
		}

		public ParameterTerm(LogicalOperator logicalOperator)
			: base(logicalOperator)
		{
		}

		/// <summary>
		/// Starts the path at the filter's main reference when the owner has a filter with one;
		/// otherwise PathToParameter stays null.
		/// </summary>
		public ParameterTerm(TermGroup owner)
			: base(owner)
		{
			if (owner.Filter != null && Owner.Filter.MainReference != null)
			{
				PathToParameter = new PathToParameter(Owner.Filter.MainReference);
			}
		}

		public ParameterTerm(TermGroup owner, LogicalOperator logicalOperator)
			: base(owner, logicalOperator)
		{
			if (owner.Filter != null && Owner.Filter.MainReference != null)
			{
				PathToParameter = new PathToParameter(Owner.Filter.MainReference);
			}
		}

		public ParameterTerm(ReferenceInfo reference)
		{
			PathToParameter = new PathToParameter(reference);
		}

		#endregion

		public PathToParameter PathToParameter
		{
			get;
			set;
		}

		public ParameterInfo Parameter
		{
			get { return PathToParameter != null ? PathToParameter.Parameter : null; }
			set
			{
				// Setting needs a path, because the path checks the parameter against its last
				// group.
				if (PathToParameter == null)
					throw new InvalidOperationException(Strings.Messages.PathToParameterNotSet);

				PathToParameter.Parameter = value;
			}
		}

		// Изменение оператора приводит к очистке значения
		public override ComparisonOperator Operator
		{
			get { return base.Operator; }
			set
			{
				// A null operator leaves the value as it is; only an operator without a second
				// operand clears it.
				if (value != null && value.SupportsSecondOperand == false)
					_value = null;

				base.Operator = value;
			}
		}

		public override string ParameterName
		{
			get
			{
				// Null when there is no path, or when the path is still just its master group with
				// no parameter chosen. Otherwise it is the path text, such as [G].[P] for a master
				// group, a group G and a parameter P.
				if (PathToParameter == null || Parameter == null && PathToParameter.Count == 1)
					return null;

				return PathToParameter.ToString();
			}
		}

		#region Реализация сравнения

		/// <summary>
		/// Throws rather than returning false when the term is invalid, because IsValid is called
		/// with throwOnError set. An object of a reference other than the path's master group never
		/// matches.
		/// </summary>
		protected override bool MatchCore(object obj, Macros.MacroContext formulaContext = null)
		{
			if (obj == null || (!(obj is References.ReferenceObject)))
				return false;

			if (!IsValid(formulaContext, true))
				return false;

			References.ReferenceObject ro = (References.ReferenceObject)obj;
			if (ro.Reference.Id != PathToParameter.MasterGroup.Id)
				return false;
			return Match(ro, 0, formulaContext);
		}

		/// <summary>
		/// Walks the path from groupIndex, with ro as the current object. Groups of the same object
		/// are passed over until the parameter owner is reached, and there the parameter value is
		/// compared. A to-one link moves ro to the linked object. A to-many group recurses from the
		/// next index for each linked object and matches if any of them does. Running past the end
		/// without reaching the owner yields false.
		/// </summary>
		private bool Match(References.ReferenceObject ro, int groupIndex, Macros.MacroContext formulaContext)
		{
			// Сравнение объекта с path-группами по маске

			for (; groupIndex < PathToParameter.Count; ++groupIndex)
			{
				Model.Structure.ParameterGroup currentGroup = PathToParameter[groupIndex];

				// The server kinds stand for the older table names: the reference's main table
				// (Reference) and its one-to-one tables (Table, CommonTableOneToOne), the table rows
				// (TableOneToMany) and links (Link).
				switch (currentGroup.Type.TypeId)
				{
					case Data.ParameterGroupType.Reference:
					case Data.ParameterGroupType.Table:
					case Data.ParameterGroupType.CommonTableOneToOne:
						if (currentGroup == PathToParameter.ParameterOwner)
						{
							// ro can be null when it was reached through a to-one link; a missing
							// object or parameter compares as null.
							Model.Parameters.Parameter parameter = ro == null ? null : ro.ParameterValues.GetParameter(Parameter);
							return Operator.Compare(parameter == null ? null : parameter.Value, GetValueForSearch(formulaContext));
						}
						break;

					case Data.ParameterGroupType.TableOneToMany:	// Строки таблиц
						// A to-many group at index 0 is the start of the path itself, so it is
						// treated like a reference's main table.
						if (groupIndex == 0)
							goto case Data.ParameterGroupType.Reference;

						if (ro == null)
							return false;

						if (ro.Links.ToMany.LinkGroups.Contains(currentGroup))
							foreach (References.ReferenceObject item in ro.Links.ToMany[currentGroup].Objects)
								if (Match(item, groupIndex + 1, formulaContext))
									return true;

						return false;

					case Data.ParameterGroupType.Link:
						// A to-many link is handled like table rows. A to-one link replaces ro,
						// and the loop goes on with the next group in the path.
						if (currentGroup.IsToManyRelation)
							goto case Data.ParameterGroupType.TableOneToMany;
						else if (currentGroup.IsLinkToOne)
							if (ro != null && ro.Links.ToOne.LinkGroups.Contains(currentGroup))
								ro = ro.Links.ToOne[currentGroup].LinkedObject;
							else
								return false;
						else return false;
						break;

					default:
						return false;
				}
			}
			return false;
		}

		#endregion

		#region Реализация значения

		public override void Clear()
		{
			// Resets the path to just its master group rather than removing it, so the term keeps
			// its reference.
			if (PathToParameter != null)
				PathToParameter.Clear();
			_value = null;

			base.Clear();
		}

		protected override object GetValue()
		{
			return _value;
		}

		protected override void SetValue(object value)
		{
			_value = value;
		}

		internal override object GetValueForSearch(Macros.MacroContext context)
		{
			object value = base.GetValueForSearch(context);

			// Only a thrown exception matters here; the bool result is discarded.
			if (Operator.SupportsSecondOperand)
				Parameter.IsValidTermValue(value, this, true); // Возможно, возникнет исключение

			return value;
		}

		#endregion

		#region Реализация проверки

		/// <summary>
		/// Checks in order: the base rules, a path master group equal to the filter's, a searchable
		/// parameter, an operator that the parameter offers, and then the value when the operator
		/// takes one. Each failure throws TermGroupItemNotValidException or returns false,
		/// according to throwOnError.
		/// </summary>
		protected override bool IsValid(Macros.MacroContext formulaContext, bool throwOnError)
		{
			if (!base.IsValid(formulaContext, throwOnError))
				return false;

			if (PathToParameter.MasterGroup != Owner.Filter.MasterGroup)
			{
                if (throwOnError)
                    throw new TermGroupItemNotValidException(String.Format(Strings.Messages.TermMasterGroupNotEqualFilterMasterGroupError, ParameterName), this);
                else
                    return false;
			}

			if (!Parameter.SupportsSearch)
			{
                if (throwOnError)
                    throw new TermGroupItemNotValidException(String.Format(Strings.Messages.ItemDoesNotSupportSearchError, ParameterName), this);
                else
                    return false;
			}

			if (!Parameter.GetComparisonOperators().Contains(Operator))
			{
                if (throwOnError)
                    throw new TermGroupItemNotValidException(String.Format(Strings.Messages.OperatorCannotBeAppliedToParameter, Operator, Parameter), this);
                else
                    return false;
			}

			if (Operator.SupportsSecondOperand && !Parameter.IsValidTermValue(_value, this, throwOnError))
				return false;

			return true;
		}

		#endregion

		#region Сериализация и десериализация

		protected override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);

			// The Value attribute is read before ReadStartElement moves the reader past the
			// element's attributes.
			string strValue = reader.GetAttribute("Value");
			bool isEmptyElement = reader.IsEmptyElement;

			reader.ReadStartElement();
			// An empty element carries no path, so the term keeps its current path and is not
			// converted.
			if (isEmptyElement)
				return;

			if (Owner.Filter.MasterGroup == null)
				PathToParameter = null;
			else
			{
				PathToParameter = new PathToParameter(Owner.Filter.MasterGroup);
				PathToParameter.Read(reader);
			}

			_value = null;

			// The value is parsed only after the path has supplied the parameter, because the
			// parameter does the parsing, and only for operators that take a second operand.
			if (strValue != null && Parameter != null && Operator != null && Operator.SupportsSecondOperand)
				_value = Parameter.ParseValue(strValue);

			reader.ReadEndElement();

			// Swaps itself in the owner for a ReferenceObjectTerm and detaches. A term that is not
			// found in its owner stays as it is.
			int index = Owner.IndexOf(this);
			if (index >= 0)
			{
				Owner[index] = ToReferenceObjectTerm();
				SetOwner(null);
			}
		}

		protected override void WriteXml(XmlWriter writer)
		{
			// Without a path nothing is written, not even the base part.
			if (PathToParameter == null)
				return;

			base.WriteXml(writer);

			// The Value attribute has to be written here, before the Path child element starts,
			// because attributes can only follow an open start tag.
			if (Operator != null && Operator.SupportsSecondOperand && Value != null)
			{
				string strValue = Parameter.SerializeValue(Value, Owner.Filter.SerializationMode);
				writer.WriteAttributeString("Value", strValue);
			}

			writer.WriteStartElement("Path");
			PathToParameter.Write(writer, Owner.Filter.SerializationMode);
			writer.WriteEndElement();
		}

		public override TermGroupItem Clone(TermGroup owner)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region Реализация для сервера

		internal override Data.Search.TermGroupItem ToServerItem(Macros.MacroContext formulaContext, ref References.ConfigurationSettings configurationSettings)
		{
			return Parameter.GetTermGroupItem(this, formulaContext);
		}

		internal override SearchTerm CreateSearchTerm()
		{
			if (PathToParameter == null)
				throw new ApplicationException();

			SearchTerm term = new SearchTerm();

			term.First = new Data.Search.SearchField();
			PathToParameter.FillServerField((Data.Search.SearchField)term.First);

			return term;
		}

		internal override object GetServerTermValue(object value)
		{
			if (PathToParameter == null)
				throw new ApplicationException();

			return Parameter.GetServerTermValue(value);
		}

		#endregion

		internal ReferenceObjectTerm ToReferenceObjectTerm()
		{
			// Owner is not set on the new term; ReadXml puts it into the owner's list itself.
			return new ReferenceObjectTerm {
				Path = PathToParameter == null ? null : PathToParameter.ToReferencePath(),
				LogicalOperator = LogicalOperator,
				Operator = Operator,
				Value = Value
			};
		}

		internal override void GetParameters(Model.DomainObjectCollection<ParameterInfo>.CreationHelper parameters)
		{
			if (Parameter != null)
				parameters.Add(Parameter);
		}
	}

	#region PathToParameter

	[Obsolete("Use SelroLia.DOCs.Model.Search.Path.ReferencePath")]
	public class PathToParameter : IEnumerable<Structure.ParameterGroup>, ICloneable
	{
		#region Инициализация путей

		public PathToParameter(ReferenceInfo reference)
		{
			if (reference == null)
				throw new ArgumentNullException("reference");

			// The reference's description group becomes both MasterGroup and the first entry.
			_path.Add(MasterGroup = reference.Description);
		}

		public PathToParameter(Model.Structure.ParameterGroup masterGroup)
		{
			if (masterGroup == null)
				throw new ArgumentNullException("masterGroups");

			_path.Add(MasterGroup = masterGroup);
			// A link master group brings its slave group along, as Add does.
			if (masterGroup.IsLinkGroup)
				_path.Add(masterGroup.SlaveGroup);
		}

		public PathToParameter(Model.Structure.ParameterInfo parameter)
		{
			if (parameter == null)
				throw new ArgumentNullException("parameter");

			MasterGroup = parameter.Group.ReferenceGroup;

			Model.Structure.ParameterGroup current = parameter.Group;
			do
			{
				_path.Add(current);
				current = current.MasterGroup;
			} while (current != MasterGroup);

			_path.Reverse();
			_parameter = parameter;
		}

		public PathToParameter(PathToParameter source)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			// Copies the list of groups, not the groups themselves, so changing the copy's path
			// leaves the source unchanged.
			MasterGroup = source.MasterGroup;
			_path.AddRange(source._path);
			_parameter = source.Parameter;
		}

		#endregion

		#region Свойства

		public Model.Structure.ParameterGroup MasterGroup
		{
			get;
			private set;
		}

		public Model.Structure.ParameterGroup ParameterOwner
		{
			// The last entry; after Clear it is the master group itself.
			get { return _path[_path.Count - 1]; }
		}

		private Model.Structure.ParameterInfo _parameter;

		public Model.Structure.ParameterInfo Parameter
		{
			get { return _parameter; }
			set
			{
				// Only parameters held directly by the owner group are accepted; null clears the
				// choice.
				if (value != null && !ParameterOwner.OneToOneParameters.Contains(value))
					throw new ArgumentException(String.Format(Strings.Messages.ParameterNotFound, ParameterOwner, value));

				_parameter = value;
			}
		}

		#endregion

		#region Методы

		private List<Model.Structure.ParameterGroup> _path = new List<Model.Structure.ParameterGroup>();

		/// <summary>
		/// A link group takes two entries: the link, then its slave group, which becomes the new
		/// owner. ToString, Write, Read and ToReferencePath skip the second entry for this reason.
		/// </summary>
		private void Add(Model.Structure.ParameterGroup slaveGroup)
		{
			_path.Add(slaveGroup);
			if (slaveGroup.IsLinkGroup)
				_path.Add(slaveGroup.SlaveGroup);
		}

		public void AddSlaveGroup(Model.Structure.ParameterGroup slaveGroup)
		{
			if (slaveGroup == null)
				throw new ArgumentNullException("slaveGroup");

			// Only a direct slave of the current last group can be appended, which keeps the path
			// connected.
			if (slaveGroup.MasterGroup != ParameterOwner)
				throw new ArgumentException(String.Format(Strings.Messages.ItemIsNotSlaveGroupError, ParameterOwner), "slaveGroup");

			if (slaveGroup.LinkType == SelroLia.DOCs.Model.Structure.LinkType.AnyReference)
				throw new ArgumentException(Strings.Messages.CanNotSearchByAnyReferenceLinkError, "slaveGroup");

			Add(slaveGroup);
			// The old parameter belonged to the previous owner group, so it is dropped.
			_parameter = null;
		}

		public void Clear()
		{
			_parameter = null;
			_path.Clear();
			_path.Add(MasterGroup);
		}

		#endregion

		#region Свойства коллекции

		public Model.Structure.ParameterGroup this[int index]
		{
			get { return _path[index]; }
		}

		public int Count
		{
			get { return _path.Count; }
		}

		#endregion

		#region Перегрузки

		/// <summary>
		/// Compares counts, master group ids and parameter ids, with a missing parameter counted as
		/// 0, and then the groups from index 1 on.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj != null && obj is PathToParameter)
			{
				PathToParameter other = (PathToParameter)obj;

				if (Object.ReferenceEquals(other, this))
					return true;

				if (other._path.Count != _path.Count || other.MasterGroup.Id != MasterGroup.Id)
					return false;

				int otherParameterId = other._parameter == null ? 0 : other._parameter.Id;
				int parameterId = _parameter == null ? 0 : _parameter.Id;

				if (otherParameterId != parameterId)
					return false;

				for (int i = 1; i < _path.Count; ++i)
				{
					if (other._path[i] != _path[i])
						return false;
				}

				return true;
			}

			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// Uses only the master id, the parameter id and the length, which Equals also
			// compares, so equal paths get equal hashes.
			if (_parameter == null)
				return MasterGroup.Id ^ _path.Count;

			return MasterGroup.Id ^ _parameter.Id ^ _path.Count;
		}

		public static bool operator ==(PathToParameter first, PathToParameter second)
		{
			return Object.Equals(first, second);
		}

		public static bool operator !=(PathToParameter first, PathToParameter second)
		{
			return !(first == second);
		}

		public override string ToString()
		{
			return ToString(null);
		}

		public string ToString(string format)
		{
			// Внимание: Если format == "P" || format == "p" - только параметр

			if ((format == "P" || format == "p"))
				return Parameter == null ? "?" : Parameter.Name;

			System.Text.StringBuilder builder = new System.Text.StringBuilder();

			// Index 0 is skipped. For a path of master M, link L, its slave S and group T with
			// parameter P, this yields [L]->[T].[P]: the link prints an arrow and its slave is
			// skipped. Without a parameter the text ends with ?.
			for (int i = 1; i < _path.Count; ++i)
			{
				Structure.ParameterGroup group = _path[i];

				builder.AppendFormat("[{0}]", group);

				if (group.IsLinkGroup)
				{
					builder.Append("->");
					++i;
				}
				else
					builder.Append(".");
			}

			if (Parameter == null)
				builder.Append("?");
			else
				builder.AppendFormat("[{0}]", Parameter.Name);

			return builder.ToString();
		}

		#endregion

		#region Реализация IEnumerable

		public IEnumerator<Model.Structure.ParameterGroup> GetEnumerator()
		{
			return _path.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region Сериализация и десериализация

		internal void Read(XmlReader reader)
		{
			// Attribute numbers follow path indexes, so after a link group one number is skipped,
			// just as Write skips it. For example, Group1 naming a link is followed by Group3.
			for (int i = 1; ; ++i)
			{
				string groupName = reader.GetAttribute("Group" + i);

				if (groupName != null)
				{
					// Each name is looked up among the relations of the current last group, so the
					// attributes must come in path order.
					Model.Structure.ParameterGroup group = ParameterOwner.GetRelations().Find(groupName);

					// An unknown group or an any-reference group ends reading without error,
					// keeping the path built so far and leaving the parameter unset.
					if (group == null || group.LinkType == SelroLia.DOCs.Model.Structure.LinkType.AnyReference)
						break;

					Add(group);
					if (group.IsLinkGroup)
						++i;
				}
				else
				{
					// Reached once no further GroupN attribute exists; the name is looked up in
					// the last group's own parameters.
					string parameterName = reader.GetAttribute("Name");
					if (parameterName == null)
						break;

					_parameter = ParameterOwner.OneToOneParameters.FindByName(parameterName);
					break;
				}
			}

			// Consumes the Path element, which Write leaves without content.
			reader.ReadStartElement();
		}

		internal void Write(XmlWriter writer, Model.Configuration.ObjectSerializationMode mode)
		{
			for (int i = 1; i < _path.Count; ++i)
			{
				writer.WriteAttributeString("Group" + i, _path[i].ToString(mode));

				if (_path[i].IsLinkGroup)
					++i;
			}

			if (Parameter != null)
				writer.WriteAttributeString("Name", Parameter.ToString(mode));
		}

		#endregion

		#region Реализация для сервера

		internal void FillServerField(Data.Search.SearchField field)
		{
			field.PathToParameter = new List<int>(_path.Select(g => g.Id));
			// The list holds every group id, the master's included. When the parameter lives in a
			// one-to-one table directly under the last group, that table's id is appended, because
			// the path stops at the table's owner.
			if (Parameter.Group.IsTableOneToOne && Parameter.Group.MasterGroup == _path.Last())
				field.PathToParameter.Add(Parameter.Group.Id);

			// System parameters are sent as the negated system type; for example, type 3 becomes
			// -3.
			if (Parameter.IsSystem)
				field.ParameterId = -(int)Parameter.SystemType;
			else
				field.ParameterId = Parameter.Id;
		}

		#endregion

		#region Реализация для ReferenceObjectTerm

		/// <summary>
		/// Converts to the newer path form, skipping each link's slave entry. If AddGroup refuses a
		/// group, the partial path is returned without a parameter.
		/// </summary>
		public Search.Path.ReferencePath ToReferencePath()
		{
			Search.Path.ReferencePath result = new Search.Path.ReferencePath(MasterGroup);

			for (int i = 1; i < _path.Count; ++i)
			{
				if (!result.AddGroup(_path[i], false))
					return result;

				if (_path[i].IsLinkGroup)
					++i;
			}

			result.AddParameter(Parameter, false);

			return result;
		}

		#endregion

		#region Реализация ICloneable

		object ICloneable.Clone()
		{
			return Clone();
		}

		public PathToParameter Clone()
		{
			return new PathToParameter(this);
		}

		#endregion
	}

	#endregion
}
