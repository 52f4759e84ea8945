/*
 * Accumulates validation messages, each with optional related objects. Results can be merged with
 * + and converted into an exception when any message exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Optimization
{
	public class ValidationResult
	{
		private class ValidationRecord
		{
			public readonly string Message;
			public readonly object[] Objects;

			public ValidationRecord(string message, object[] objects)
			{
				Message = message;
				Objects = objects;
			}
		}

        public class ValidationException : Exception
        {
            public readonly ValidationResult ValidationResult;

            public ValidationException(ValidationResult validationResult)
                : base(validationResult._listOfMessages.Select(l => l.Message).Join(Environment.NewLine))
            {
                ValidationResult = validationResult;
            }
        }

		public bool HasError
		{
			get { return _listOfMessages.Count > 0; }
		}

		private readonly List<ValidationRecord> _listOfMessages = new List<ValidationRecord>();

		public ValidationResult()
		{
		}

		/// <summary>
		/// Adopts the given list as its own storage. The + operator uses this constructor to build
		/// the merged result.
		/// </summary>
		private ValidationResult(List<ValidationRecord> listOfRecords)
		{
			_listOfMessages = listOfRecords;
		}

		/// <summary>
		/// Builds a new result from r1's records followed by r2's, leaving both operands unchanged.
		/// </summary>
		public static ValidationResult operator +(ValidationResult r1, ValidationResult r2)
		{
			return new ValidationResult(r1._listOfMessages.Concat(r2._listOfMessages).ToList());
		}

		public void Add(string message, params object[]objects)
		{
			_listOfMessages.Add(new ValidationRecord(message, objects));
		}


        /// <summary>
        /// Does nothing when no messages were added. Otherwise it throws an exception whose message
        /// is every message joined by newlines.
        /// </summary>
        public void ThrowError()
        {
            if(HasError)
                throw new ValidationException(this);
        }
	}
}
