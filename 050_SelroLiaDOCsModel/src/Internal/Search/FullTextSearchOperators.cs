/*
 * Defines four full-text search comparison operators that only work on the server. Each maps to
 * its own server OperationType and gives its display text through ToString. Compare always throws
 * LocalFullTextSearchNotSupportedException, so a filter using them cannot be checked against
 * objects in memory. The exception derives from NotSupportedException, so a handler for either
 * type catches it.
 */
using System;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	class FullTextSearchByExactPhraseOperator : ComparisonOperator
	{
		public override ComparisonOperatorType Type
		{
			get { return ComparisonOperatorType.FullTextSearchByExactPhrase; }
		}

		/// <summary>
		/// This operation is what the term becomes in a server query.
		/// </summary>
		internal override OperationType ServerOperationType { get { return OperationType.FullTextSearchByExactPhrase; } }

		/// <summary>
		/// Any local evaluation that reaches this term ends in the exception. Only the server
		/// operation gives the term a meaning.
		/// </summary>
		public override bool Compare(object firstOperand, object secondOperand)
		{
			throw new LocalFullTextSearchNotSupportedException(Messages.LocallyComparisonForFullTextSearchNotSupportedMessage);
		}

		public override string ToString()
		{
			return Texts.FullTextSearchByExactPhrase;
		}
	}

	/// <summary>
	/// Same pattern, mapped to the phrase search operation.
	/// </summary>
	class FullTextSearchByPhraseOperator : ComparisonOperator
	{
		public override ComparisonOperatorType Type
		{
			get { return ComparisonOperatorType.FullTextSearchByPhrase; }
		}

		internal override OperationType ServerOperationType { get { return OperationType.FullTextSearchByPhrase; } }

		public override bool Compare(object firstOperand, object secondOperand)
		{
			throw new LocalFullTextSearchNotSupportedException(Messages.LocallyComparisonForFullTextSearchNotSupportedMessage);
		}

		public override string ToString()
		{
			return Texts.FullTextSearchByPhrase;
		}
	}

	/// <summary>
	/// Same pattern, mapped to the word search operation.
	/// </summary>
	class FullTextSearchByWordOperator : ComparisonOperator
	{
		public override ComparisonOperatorType Type
		{
			get { return ComparisonOperatorType.FullTextSearchByWord; }
		}

		internal override OperationType ServerOperationType { get { return OperationType.FullTextSearchByWord; } }

		public override bool Compare(object firstOperand, object secondOperand)
		{
			throw new LocalFullTextSearchNotSupportedException(Messages.LocallyComparisonForFullTextSearchNotSupportedMessage);
		}

		public override string ToString()
		{
			return Texts.FullTextSearchByWord;
		}
	}

	/// <summary>
	/// Same pattern, mapped to the match operation.
	/// </summary>
	class FullTextSearchMatchOperator : ComparisonOperator
	{
		public override ComparisonOperatorType Type
		{
			get { return ComparisonOperatorType.FullTextSearchMatch; }
		}

		internal override OperationType ServerOperationType { get { return OperationType.FullTextSearchMatch; } }

		public override bool Compare(object firstOperand, object secondOperand)
		{
			throw new LocalFullTextSearchNotSupportedException(Messages.LocallyComparisonForFullTextSearchNotSupportedMessage);
		}

		public override string ToString()
		{
			return Texts.FullTextSearchOperationText;
		}
	}

	/// <summary>
	/// Carries the three standard exception constructors and is marked serializable. Every Compare
	/// in this file throws it with the same message.
	/// </summary>
	[Serializable]
	public class LocalFullTextSearchNotSupportedException : NotSupportedException
	{
		#region Constructors

		public LocalFullTextSearchNotSupportedException()
		{
		}

		public LocalFullTextSearchNotSupportedException(string message) : base(message)
		{
		}

		public LocalFullTextSearchNotSupportedException(string message, Exception innerException) : base(message, innerException)
		{
		}

		#endregion
	}
}
