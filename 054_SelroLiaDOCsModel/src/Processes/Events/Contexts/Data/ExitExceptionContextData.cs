/*
 * Carries the data recorded when an exception state exits: an exit code, free-form extended data
 * and the GUIDs of chosen solutions, on top of the user-state exit data.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
	[Serializable]
	public class ExitExceptionContextData : ExitUserStateContextData
	{
		#region Конструкторы

        public ExitExceptionContextData()
		{
		}

        public ExitExceptionContextData(ExceptionObject state, ActiveActionReferenceObject activeAction) : base(state, activeAction)
		{
		}
        #endregion

        [XmlAttribute]
        public int ExitCode { get; set; }

		public string ExtendedData { get; set; }

		public Guid[] Solutions
        {
			// Never returns null: a missing array becomes a shared empty array on first read, and
			// assigning null only defers that.
			get => this._solutions ?? (this._solutions = Array.Empty<Guid>());
			set => this._solutions = value;
        }

		private Guid[] _solutions;
	}
}
