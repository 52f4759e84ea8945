/*
 * Collects validation messages, each with a severity level and optional arguments, and reports
 * whether any errors, warnings or infos are present. ThrowError turns a result that has errors
 * into a ValidationException, whose message joins all the stored messages. The + operator merges
 * two results into a new one and leaves both operands unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SelroLia.DOCs.Common.Helpers
{
    public class ValidationResult
    {
        private readonly List<ValidationRecord> _listOfMessages = new List<ValidationRecord>();

        public ValidationResult()
        {
        }

        /// <summary>
        /// Used by operator + to wrap an already combined list.
        /// </summary>
        private ValidationResult(List<ValidationRecord> listOfRecords)
        {
            _listOfMessages = listOfRecords;
        }

        public bool HasError => _listOfMessages.Any(x => x.Level == ValidationItemLevel.Error);
        public bool HasWarning => _listOfMessages.Any(x => x.Level == ValidationItemLevel.Warning);
        public bool HasInfo => _listOfMessages.Any(x => x.Level == ValidationItemLevel.Info);

        public bool HasItems => _listOfMessages.Count > 0;

        public ReadOnlyCollection<ValidationRecord> Messages => _listOfMessages.AsReadOnly();

        /// <summary>
        /// Without an explicit level the message is recorded as an Error, so it makes HasError
        /// true.
        /// </summary>
        public void Add(string message, params object[] objects)
        {
            _listOfMessages.Add(new ValidationRecord(message, ValidationItemLevel.Error, objects));
        }

        public void Add(string message, ValidationItemLevel level, params object[] objects)
        {
            _listOfMessages.Add(new ValidationRecord(message, level, objects));
        }

        /// <summary>
        /// Throws only when at least one Error is present; warnings and infos alone pass.
        /// </summary>
        public void ThrowError()
        {
            if (HasError)
                throw new ValidationException(this);
        }

        /// <summary>
        /// Joins every message regardless of level, one per line.
        /// </summary>
        public string GetErrorText()
        {
            return string.Join(Environment.NewLine,
                _listOfMessages
                    .Select(l => l.Message));
        }

        /// <summary>
        /// Builds a fresh list, so later Adds to r1 or r2 do not affect the sum, though the records
        /// themselves are shared.
        /// </summary>
        public static ValidationResult operator +(ValidationResult r1, ValidationResult r2)
        {
            return new ValidationResult(
                r1._listOfMessages
                    .Concat(r2._listOfMessages)
                    .ToList());
        }

        public override string ToString()
        {
            // Reports "Valid" whenever no Error is present, even if warnings or infos exist;
            // otherwise it gives the count of all messages.
            return HasError ? $"Count = {Messages.Count}" : "Valid";
        }

        public class ValidationRecord
        {
            public readonly string Message;
            public readonly ValidationItemLevel Level;
            public readonly object[] Objects;

            internal ValidationRecord(string message, ValidationItemLevel level, object[] objects)
            {
                Message = message;
                Level = level;
                Objects = objects;
            }

            public override string ToString()
            {
                return Message;
            }
        }

        public class ValidationException : Exception
        {
            public readonly ValidationResult ValidationResult;

            public ValidationException(ValidationResult validationResult) : base(validationResult.GetErrorText())
            {
                ValidationResult = validationResult;
            }
        }

        public enum ValidationItemLevel
        {
            Info,
            Warning,
            Error
        }
    }
}
