/*
 * Models revision naming rules. Each rule object holds a template with <level> markers and a
 * linked set of level rules, and it generates, sorts and renames revision names from them. Every
 * generated name comes from GetRevisionName, which replaces each marker with a level value. That
 * value is either the level's next value or one carried over from an earlier name. Renaming
 * fetches the affected revisions from the server, maps old names to new ones separately for each
 * logical object, and sends the result back. The reference lazily finds a default rule and falls
 * back to it whenever a requested rule guid is not found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.RPC.Client;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.References.Revisions
{
	public class RevisionNamingRuleObject : SpecialReferenceObject<RevisionNamingRulesReference>
	{
		/// <summary>
		/// Cached level order. It stays null until first read and is recomputed after the rule is
		/// saved.
		/// </summary>
		private List<RevisionLevelObject> _sortedRevisionLevels;
		internal List<RevisionLevelObject> SortedRevisionLevels
		{
			// сортированный по порядку в шаблоне уровневых правил
			get {  if ( _sortedRevisionLevels == null ) CalculateSortedRevisionLevels(); return _sortedRevisionLevels; }
		}
		/// <summary>
		/// Puts the levels in template order and appends levels with no marker after them in
		/// collection order. It takes markers from left to right by cutting out the first
		/// &lt;...&gt; span each time. For example, "&lt;A&gt;.&lt;B&gt;" yields A and then leaves
		/// ".&lt;B&gt;", which yields B. With levels B, A and C this gives the order A, B, C.
		/// </summary>
		internal void CalculateSortedRevisionLevels()
		{
			List<RevisionLevelObject> l_sortedLevels = new List<RevisionLevelObject>();
			string l_Template = Template.Value;
			List<string> l_templateLevels = new List<string>();
			int l_startMarkerLocation = l_Template.IndexOf('<');
			int l_endMarketLocation = l_Template.IndexOf('>');
			while ( l_startMarkerLocation >= 0 && l_endMarketLocation >= 0 )
			{
				// A '>' that comes before the first '<', as in "x>y<z", is rejected. A template
				// with only one kind of bracket simply ends the loop.
				if ( l_startMarkerLocation >= l_endMarketLocation )
					throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.RevisionNamingRuleTemplateError);
				// The substring includes both brackets, and the trims strip them to leave the bare
				// level name.
				string l_levelName = l_Template.Substring(l_startMarkerLocation, l_endMarketLocation - l_startMarkerLocation + 1).TrimStart('<').TrimEnd('>');
				l_templateLevels.Add(l_levelName);
				l_Template = l_Template.Remove(l_startMarkerLocation, l_endMarketLocation - l_startMarkerLocation + 1);
				l_startMarkerLocation = l_Template.IndexOf('<');
				l_endMarketLocation = l_Template.IndexOf('>');
			}
			foreach ( string l_templateLevel in l_templateLevels )
			{
				// Marker names that match no level are skipped. When several levels share a name,
				// the first one is used.
				RevisionLevelObject l_levelFromTemplate = RevisionLevels.AsList.FirstOrDefault(l => l.Name.Value == l_templateLevel);
				if ( l_levelFromTemplate != null )
					l_sortedLevels.Add(l_levelFromTemplate);
			}
			foreach ( RevisionLevelObject noTemplateLevel in RevisionLevels.AsList.Where(l => !l_templateLevels.Contains(l.Name.Value)) )
				l_sortedLevels.Add(noTemplateLevel);
			_sortedRevisionLevels = l_sortedLevels;
		}
		public string GetFirstRevisionName()
		{
			return GetRevisionName();
		}
		/// <summary>
		/// A null or empty list gives the first name. With no base name, the greatest existing name
		/// is used as the base. If the base does not parse under this rule, the level order stays
		/// 1. Otherwise it becomes forLevel's number, or null when forLevel is null, and null makes
		/// GetRevisionName emit a first name. The last name is searched only among names that share
		/// the base's value at the level before forLevel.
		/// </summary>
		public string GetNewRevisionName(List<string> existingRevisionNames, string baseRevisionName, RevisionLevelObject forLevel)
		{
			if ( existingRevisionNames.IsNullOrEmpty() )
				return GetRevisionName();
			if ( string.IsNullOrEmpty(baseRevisionName) )
				baseRevisionName = GetLastRevisionName(existingRevisionNames);

			List<RevisionName> l_existingNames = existingRevisionNames.Select(name => new RevisionName(name, this)).ToList();
			RevisionName l_baseName = new RevisionName(baseRevisionName, this);
			RevisionName l_currentLastName = GetLastRevisionName(l_existingNames, l_baseName, forLevel);
			int? l_forLevelOrder = 1;
			if ( l_baseName.IsValid )
				l_forLevelOrder = forLevel?.NumberInRule;
			return GetRevisionName(l_currentLastName, l_forLevelOrder);
		}
		/// <summary>
		/// Replaces each level's marker in sorted order. Levels numbered after forLevelOrder, or
		/// all levels when either argument is null, get GetNextValue(null). The level at
		/// forLevelOrder gets the value that follows its value in lastRevisionName, and earlier
		/// levels copy that value unchanged. For example, with levels 1 and 2, last values "A" and
		/// "3" and order 2, level 2 advances from "3" while level 1 stays "A".
		/// </summary>
		private string GetRevisionName(RevisionName lastRevisionName = null, int? forLevelOrder = null)
		{
			string l_revisionName = Template;
			foreach ( RevisionLevelObject level in SortedRevisionLevels )
			{
				string s1 = "<" + level.Name + ">";
				string s2;
				if ( lastRevisionName == null || forLevelOrder == null || level.NumberInRule > forLevelOrder )
					s2 = level.GetNextValue(null);
				else if ( level.NumberInRule == forLevelOrder )
					s2 = level.GetNextValue(lastRevisionName.LevelValues[level]);
				else
					s2 = lastRevisionName.LevelValues[level];

				l_revisionName = l_revisionName.Replace(s1, s2);
			}
			return l_revisionName;
		}
		/// <summary>
		/// Returns null when no name parses under this rule.
		/// </summary>
		public string GetLastRevisionName(List<string> existingNames)
		{
			return GetLastRevisionName(existingNames.Select(name => new RevisionName(name, this)).ToList())?.ToString();
		}
		/// <summary>
		/// Every name must parse under this rule, otherwise an ArgumentException is thrown. The
		/// result holds the same strings in RevisionNameComparer order.
		/// </summary>
		public List<string> SortRevisionNames(List<string> revisionNames)
		{
			if ( revisionNames == null )
				throw new ArgumentNullException(nameof(revisionNames));
			List<RevisionName> names = revisionNames.Select(name => new RevisionName(name, this)).ToList();
			if ( names.Any(n => !n.IsValid) )
				throw new ArgumentException(SelroLia.DOCs.Resources.Strings.Messages.RevisionNamesDoesNotMatchRevisionNamingRuleError);
			names.Sort(new RevisionNameComparer());
			return names.Select(n => n.StringValue).ToList();
		}
		/// <summary>
		/// Levels are loaded before renaming so that CountLoaded reflects them. Changes are grouped
		/// by logical object, so each object's revisions are renumbered on their own. Each computed
		/// pair is written into the first change that has the old name, and then the whole list is
		/// sent to the server.
		/// </summary>
		public void RenameExistingRevisions(RevisionNamingRuleObject oldRule, int referenceId, int classObjectId)
		{
			List<RevisionNameChange> revisionsToRename = Reference.Connection.Server.GetRevisionsToRename(referenceId, classObjectId);
			RevisionLevels.Load();
			foreach ( var revisionsByLogicalObject in revisionsToRename.GroupBy(n => n.LogicalObjectGuid) )
			{
				IEnumerable<string> oldNamesToRename = revisionsByLogicalObject.Select(change => change.OldRevisionName).Distinct();
				var renamedRevisions = RenameRevisions(oldNamesToRename, oldRule);
				foreach ( var namesPair in renamedRevisions )
					revisionsByLogicalObject.First(change => change.OldRevisionName == namesPair.Key).NewRevisionName = namesPair.Value;
			}
			Class.MainGroup.Connection.Server.RenameRevisions(referenceId, revisionsToRename);
		}
		/// <summary>
		/// Asynchronous counterpart of RenameExistingRevisions with the same steps and the same
		/// order.
		/// </summary>
		public async Task RenameExistingRevisionsAsync(
			RevisionNamingRuleObject oldRule,
			int referenceId,
			int classObjectId,
			CancellationToken token = default
		)
		{
			var revisionsToRename = await Reference.Connection.Server.GetRevisionsToRenameAsync(referenceId, classObjectId, token).ConfigureAwait( false );
			await RevisionLevels.LoadAsync(token).ConfigureAwait( false );
			foreach ( var revisionsByLogicalObject in revisionsToRename.GroupBy(n => n.LogicalObjectGuid) )
			{
				IEnumerable<string> oldNamesToRename = revisionsByLogicalObject.Select(change => change.OldRevisionName).Distinct();
				var renamedRevisions = RenameRevisions(oldNamesToRename, oldRule);
				foreach ( var namesPair in renamedRevisions )
					revisionsByLogicalObject.First(change => change.OldRevisionName == namesPair.Key).NewRevisionName = namesPair.Value;
			}
			await Class.MainGroup.Connection.Server.RenameRevisionsAsync(referenceId, revisionsToRename, token).ConfigureAwait( false );
		}

		/// <summary>
		/// Old names are parsed under the old rule, and names that do not parse get no entry. The
		/// smallest name maps to this rule's first name. Each following name is built from the
		/// previous new name, advancing at the position where its old name first differs from the
		/// previous old name.
		/// </summary>
		private Dictionary<string, string> RenameRevisions(IEnumerable<string> oldNames, RevisionNamingRuleObject oldRule)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			List<RevisionName> names = oldNames.Select(n => new RevisionName(n, oldRule)).Where(n => n.IsValid).ToList();
			if ( names.Count == 0 )
				return result;
			names.Sort(new RevisionNameComparer());
			RevisionName revisionNameToRename = names[0];
			string newRevisionName = GetFirstRevisionName();
			result.Add(revisionNameToRename.StringValue, newRevisionName);
			for ( int i = 1; i < names.Count; i++ )
			{
				revisionNameToRename = names[i];
				RevisionName previousOldName = names[i - 1];
				string previousNewName = result[previousOldName.StringValue];
				int levelOfDifference = GetLevelOfDifference(previousOldName, revisionNameToRename);
				// Keeps the order passed to GetRevisionName no larger than the number of loaded
				// levels.
				if ( levelOfDifference > RevisionLevels.CountLoaded )
					levelOfDifference = RevisionLevels.CountLoaded;
				newRevisionName = GetRevisionName(new RevisionName(previousNewName, this), levelOfDifference);
				result.Add(revisionNameToRename.StringValue, newRevisionName);
			}
			return result;
		}
		/// <summary>
		/// Compares the names level by level in the first name's rule order and returns the index
		/// of the first differing level. Equal names give 1.
		/// </summary>
		private int GetLevelOfDifference(RevisionName first, RevisionName second)
		{
			foreach ( RevisionLevelObject level in first.NamingRule.SortedRevisionLevels )
			{
				if ( first.LevelValues[level] != second.LevelValues[level] )
					return first.NamingRule.SortedRevisionLevels.IndexOf(level);
			}
			return 1;
		}

		/// <summary>
		/// Sorts the candidates in ascending order and takes the last one, so the result is the
		/// greatest name, or null if no candidate remains.
		/// </summary>
		internal RevisionName GetLastRevisionName(List<RevisionName> existingNames, RevisionName baseName = null, RevisionLevelObject forLevel = null)
		{
			if ( existingNames == null )
				throw new ArgumentNullException(nameof(existingNames));
			List<RevisionName> namesToFindLast = GetNamesToFindLast(existingNames, baseName, forLevel);
			namesToFindLast.Sort(new RevisionNameComparer());
			return namesToFindLast.LastOrDefault();
		}
		/// <summary>
		/// Narrows the names to those sharing the base's value at the level numbered just below
		/// forLevel. For example, with forLevel 2 and a base whose level-1 value is "B", only names
		/// in B's series remain. It falls back to all valid names when no such level exists or
		/// nothing matches.
		/// </summary>
		private List<RevisionName> GetNamesToFindLast(List<RevisionName> existingNames, RevisionName baseName = null, RevisionLevelObject forLevel = null)
		{
			List<RevisionName> l_result = existingNames.Where(n => n.IsValid).ToList();
			if ( baseName == null || !baseName.IsValid || forLevel == null )
				return l_result;

			RevisionLevelObject previousLevel = RevisionLevels.AsList.FirstOrDefault(l => l.NumberInRule == forLevel.NumberInRule - 1);
			if ( previousLevel == null )
				return l_result;

			string previousLevelNameValue = baseName.LevelValues[previousLevel];
			List<RevisionName> previousLevelNamesWithSameValue = l_result.Where(n => n.LevelValues[previousLevel] == previousLevelNameValue).ToList();
			if ( previousLevelNamesWithSameValue.Any() )
				return previousLevelNamesWithSameValue;
			return l_result;
		}

		/// <summary>
		/// The template is checked first because the first name is built from it. The computed
		/// first name is stored and must not be empty before the base logic runs.
		/// </summary>
		protected override bool OnApplyingChanges(bool endChanges)
		{
			ValidateTemplate();
			FirstRevisionName.Value = GetFirstRevisionName();
			ValidateFirstRevisionName();
			return base.OnApplyingChanges(endChanges);
		}
		/// <summary>
		/// After a save, the edited rule's cached level order is rebuilt so later names follow the
		/// saved template and levels.
		/// </summary>
		protected override void OnSave(bool isAdded)
		{
			base.OnSave(isAdded);
			// далее, если редактируется объект СНП, пересчитываем отсортированные уровневые правила
			if ( ChangingObject is RevisionNamingRuleObject namingRuleObject )
				namingRuleObject.CalculateSortedRevisionLevels();
		}
		/// <summary>
		/// Asks the server which references use this rule. Each one is named through the catalog,
		/// or by a fallback text with its id, and deletion is refused with a list of the quoted
		/// names.
		/// </summary>
		protected override bool OnDeleting()
		{
			// проверка на использование правила
			List<string> referencesWithRule = Reference.Connection.Server.CheckUsingRevisionNamingRule(Guid).Select(id =>
					Reference.Connection.ReferenceCatalog.Find(id)?.Name ??
					$"{SelroLia.DOCs.Resources.Strings.Texts.UnknownReferenceText} (Id = {id})"
				).ToList();
			if ( referencesWithRule.Count > 0 )
				throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.CannotDeleteUsedRevisionNamingRuleError + ": " + string.Join(", ", referencesWithRule.Select(n => ('\'' + n + '\''))));

			return base.OnDeleting();
		}

		private void ValidateTemplate()
		{
			if ( string.IsNullOrEmpty(Template.Value) )
				throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.RevisionNameTemplateCanNotBeEmptyError);
		}
		private void ValidateFirstRevisionName()
		{
			if ( string.IsNullOrEmpty(FirstRevisionName.Value) )
				throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.FirstRevisionNameCanNotBeEmptyError);
		}

		internal RevisionNamingRuleObject( RevisionNamingRulesReference reference )
			: base( reference )
		{
		}

		public new class FieldKeys
		{
			public static readonly Guid Name = new Guid("4f800282-86bc-4da7-8283-dc0b77ed252a");
			public static readonly Guid Template = new Guid("581ff14b-93b8-44e2-b72b-8b5daec1a91e");
			public static readonly Guid FirstRevisionName = new Guid("586bd370-ee5a-49de-a588-9a878138ca5b");
		}
		public new class RelationKeys
		{
			public static readonly Guid RevisionLevels = new Guid("4b230a6d-351d-4144-adf4-f70572d392ae");
		}

		#region Реализованные свойства

		/// <summary>
		/// Класс объекта
		/// </summary>
		public new RevisionNamingRulesType Class
		{
			get
			{
				return (RevisionNamingRulesType) base.Class;
			}
		}

		#endregion

		#region Реализованные параметры

		/// <summary>
		/// Имя
		/// </summary>
		public StringParameter Name
		{
			get
			{
				return (StringParameter) this[FieldKeys.Name];
			}
		}
		/// <summary>
		/// Шаблон
		/// </summary>
		public StringParameter Template
		{
			get
			{
				return (StringParameter) this[FieldKeys.Template];
			}
		}
		/// <summary>
		/// Первая ревизия
		/// </summary>
		public StringParameter FirstRevisionName
		{
			get
			{
				return (StringParameter) this[FieldKeys.FirstRevisionName];
			}
		}

		#endregion

		#region Реализованные методы

		#endregion

		#region Реализованные коллекции связей

		/// <summary>
		/// Уровневые правила
		/// </summary>
		public ReferenceObjectCollection<RevisionLevelObject> RevisionLevels
		{
			get
			{
				return Links.ToMany[RelationKeys.RevisionLevels].Objects as ReferenceObjectCollection<RevisionLevelObject>;
			}
		}

		/// <summary>
		/// Создает объект "Уровневое правило"
		/// </summary>
		/// <param name="listObjectClass">Класс создаваемого объекта</param>
		/// <returns>Созданный объект</returns>
		public RevisionLevelObject CreateRevisionLevel(Guid listObjectClass)
		{
			return CreateListObject(RelationKeys.RevisionLevels, listObjectClass) as RevisionLevelObject;
		}

		/// <summary>
		/// Создает объект "Уровневое правило"
		/// </summary>
		/// <param name="listObjectClass">Класс создаваемого объекта</param>
		/// <returns>Созданный объект</returns>
		public RevisionLevelObject CreateRevisionLevel(ClassObject listObjectClass)
		{
			return Links.ToMany[RelationKeys.RevisionLevels].LinkReference.CreateReferenceObject(listObjectClass) as RevisionLevelObject;
		}

		#endregion
	}

	/// <summary>
	/// Справочник "Правила присвоения СНП"
	/// </summary>
	public class RevisionNamingRulesReference : SpecialReference<RevisionNamingRuleObject>
	{
		private static readonly Guid _defaultRevisionNamingRuleGuid = new Guid( "fa985c24-7438-4f64-a3cb-970b21f283cb" );
		/// <summary>
		/// The lookup starts on first access, and every later call shares the same task.
		/// DefaultRevisionNamingRule waits on that task synchronously.
		/// </summary>
		private readonly Lazy<Task<RevisionNamingRuleObject>> _defaultRevisionNamingRule;
		public RevisionNamingRuleObject DefaultRevisionNamingRule =>
			TaskSyncCall.Execute(_defaultRevisionNamingRule.Value);

		public Task<RevisionNamingRuleObject> GetDefaultRevisionNamingRuleAsync(CancellationToken token = default)
			=> _defaultRevisionNamingRule.Value;

		public static readonly Guid ReferenceId = SystemParameterGroups.RevisionNamingRules;

		public class Factory : SpecialReferenceFactory<RevisionNamingRulesReference, RevisionNamingRulesTypes>
		{
			public override bool IsStatic => true;

			internal Factory()
			{
			}

			public override RevisionNamingRulesReference CreateReference(ParameterGroup masterGroup)
			{
				return new RevisionNamingRulesReference( masterGroup );
			}

			public override RevisionNamingRulesTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new RevisionNamingRulesTypes( masterGroup );
			}
		}

		/// <summary>
		/// Falls back to the default rule when the guid is not found.
		/// </summary>
		internal RevisionNamingRuleObject GetRevisionNamingRule( Guid guid )
		{
			var namingRule = Find( guid );
			return namingRule ?? DefaultRevisionNamingRule;
		}

		internal async ValueTask<RevisionNamingRuleObject> GetRevisionNamingRuleAsync( Guid guid, CancellationToken token = default )
		{
			var namingRule = await FindAsync( guid, token ).ConfigureAwait( false );
			return namingRule ?? await GetDefaultRevisionNamingRuleAsync(token).ConfigureAwait( false );
		}

		private RevisionNamingRulesReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
			_defaultRevisionNamingRule = new Lazy<Task<RevisionNamingRuleObject>>(
				async () => await FindAsync( _defaultRevisionNamingRuleGuid ).ConfigureAwait( false )
			);
		}

		#region Реализованные свойства

		/// <summary>
		/// Дерево классов объектов типизированного справочника
		/// </summary>
		public new RevisionNamingRulesTypes Classes
		{
			get
			{
				return (RevisionNamingRulesTypes) base.Classes;
			}
		}

		#endregion

		#region Вспомогательные методы

		/// <summary>
		/// Classes of any other type get null, and every RevisionNamingRulesType gets a new
		/// RevisionNamingRuleObject.
		/// </summary>
		protected override RevisionNamingRuleObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			if (!(classObject is RevisionNamingRulesType classType))
				return null;

			return new RevisionNamingRuleObject(this);
		}

		#endregion
	}

	public class RevisionNamingRulesType : ClassObject
	{
		internal RevisionNamingRulesType( RevisionNamingRulesTypes owner )
			: base( owner )
		{
		}

		#region Реализованные свойства

		/// <summary>
		/// Типизированный справочник, из которого создан список типов объектов данного типизированного справочника
		/// </summary>
		public new RevisionNamingRulesTypes Classes
		{
			get
			{
				return (RevisionNamingRulesTypes) base.Classes;
			}
		}
		/// <summary>
		/// Правило
		/// </summary>
		public bool IsRule
		{
			get
			{
				return IsInherit( RevisionNamingRulesTypes.Keys.Rule );
			}
		}

		#endregion
	}

	/// <summary>
	/// Дерево классов объектов справочника "Правила присвоения СНП"
	/// </summary>
	public class RevisionNamingRulesTypes : SpecialClassTree<RevisionNamingRulesType>
	{
		internal RevisionNamingRulesTypes( ParameterGroup group )
			: base( group )
		{
		}

		#region Реализованные типы классов

		public class Keys
		{
			public static readonly Guid Rule = new Guid("aa5edf40-51e7-424c-ba1f-b9a2d73e313a");
		}

		#endregion

		#region Реализованные свойства

		/// <summary>
		/// Класс "Правило"
		/// </summary>
		public RevisionNamingRulesType Rule
		{
			get
			{
				return (RevisionNamingRulesType) Find( Keys.Rule );
			}
		}

		#endregion

		#region Вспомогательные методы

		/// <summary>
		/// The class guid is ignored, and every class becomes a RevisionNamingRulesType.
		/// </summary>
		protected override RevisionNamingRulesType CreateClassObject( Guid classGuid )
		{
			return new RevisionNamingRulesType( this );
		}

		#endregion
	}
}
