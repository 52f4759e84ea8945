/*
 * Base for an UPDATE that joins the target table, aliased by a generated name, to supplied data
 * rows aliased by DataAlias. Callers register match columns and column renames, then PrepareFields
 * turns the shared field list into the ON terms and a map from data column to target column, which
 * subclasses render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Databases.Compilers;
using SelroLia.DOCs.SqlMapper.Exceptions;
using SelroLia.DOCs.SqlMapper.Namings;

namespace SelroLia.DOCs.SqlMapper.Queries {
	public abstract class MultiUpdateQuery : MultiValueFieldsDMLQuery {
		protected readonly List<string> _onFields = new List<string>(8);
		protected readonly List<ReplaceField> _replaceFields = new List<ReplaceField>();

		protected MultiUpdateQuery(Database database, string tableName) : base(database, tableName, database.Naming.GetName("t")) {
			DataAlias = Database.Naming.GetName("d");
		}

		public string DataAlias { get; }

		public sealed override string Description => "UPDATE " + TableName;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void AddOnFieldCore(string field) {
			_onFields.Add(field);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void AddReplaceFieldCore(string field, string dataField) {
			_replaceFields.Add(new ReplaceField(field, dataField));
		}

		/// <summary>
		/// remove on fields and replace set.
		/// </summary>
		protected (Dictionary<string, string> Fields, TermBlock OnTerms) PrepareFields(string tableName) {
			// Key and value start equal, so each data column updates the target column of the same
			// name; duplicate names in _fields make ToDictionary throw.
			Dictionary<string, string> fields = _fields.ToDictionary(f => f.Name, f => f.Name);

			if (_onFields.Count == 0) {
				throw new InvalidOperationException("Empty on fields");
			}

			TermBlock onTerms = new TermBlock(this);
			foreach (string onField in _onFields) {
				onTerms.WithRawTerm(Naming.GetRawNameWithAlias(tableName, onField), Oper.Equal, Naming.GetRawNameWithAlias(DataAlias, onField));
				// Match columns are removed so they appear only in ON, never in SET; a replace
				// aimed at one of them then fails below.
				fields.Remove(onField);
			}

			if (_replaceFields.Count > 0) {
				foreach (ReplaceField replaceField in _replaceFields) {
					if (fields.ContainsKey(replaceField.DataField)) {
						// Example: fields Id, Name, Age with on Id and replace (FullName, Name)
						// give {Name: FullName, Age: Age}.
						fields[replaceField.DataField] = replaceField.Field;
					} else {
						throw new InvalidOperationException($"Field '{replaceField.DataField}' not found");
					}
				}
			}

			if (fields.Count == 0) {
				throw new InvalidOperationException("Empty update fields");
			}

			return (fields, onTerms);
		}

		/// <summary>
		/// Returns DataAlias, the name the ON terms use for the data side.
		/// </summary>
		protected override string GetPacketTableName() => DataAlias;
	}
}
