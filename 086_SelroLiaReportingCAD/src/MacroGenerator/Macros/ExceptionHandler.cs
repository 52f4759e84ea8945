/*
 * Collects the problems found while generating a report macro and turns them into one localized
 * message. The problems are missing table cells, rows, text elements, variables and data columns,
 * plus general and critical exceptions. Callers record entries through the per-kind methods on the
 * shared Instance, then check HasWarnings and read GetWarningMessageText or call ThrowExceptions.
 * The same list lives as long as the instance, so only Clear empties it. Recording a critical
 * exception throws at once with everything gathered so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SelroLia.Reporting.CAD.MacroGenerator.Macros
{
    class ExceptionHandler
    {
        #region Internal Structures
        /// <summary>
        /// Pairs the kind of problem with the text listed under its heading, which is either a
        /// caller's tag or a full Exception.ToString().
        /// </summary>
        private struct ExceptionEntry
        {
            public ExceptionHandler.ExceptionType Type;

            public string Text;


            public ExceptionEntry(ExceptionHandler.ExceptionType type, string text)
            {
                Type = type;
                Text = text;
            }

        }
        private enum ExceptionType
        {
            CellNotFount,
            RowNotFound,
            TextNotFound,
            VariableNotFound,
            Other,
            Critical,
            DataColumnNotFound,
        };
        #endregion
        #region Fields
        /// <summary>
        /// Created on the first read of Instance and reused for every later call.
        /// </summary>
        static ExceptionHandler _instance;
        private List<ExceptionEntry> _exceptions;
        #endregion
        #region Properties
        public static ExceptionHandler Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ExceptionHandler();
                }
                return _instance;
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Private, so Instance is the only way to obtain a handler.
        /// </summary>
        ExceptionHandler()
        {
            _exceptions = new List<ExceptionEntry>();
        }
        #endregion
        #region Methods
        void CreateExceptionEntry(string text, ExceptionType type)
        {
            _exceptions.Add(new ExceptionEntry(type, text));
        }

        /// <summary>
        /// Groups entries by kind, writes a heading per kind, then that kind's distinct texts. For
        /// example, cells "A1", "A1" and row "R2" give TableCellNotFound, "A1",
        /// TableStringNotFound, "R2". An empty list yields an empty string.
        /// </summary>
        string GetAllText()
        {
            var builder = new StringBuilder();
            // GroupBy keeps the order in which each kind was first recorded, so headings appear in
            // that order, not in enum order.
            foreach (var group in _exceptions.GroupBy(e => e.Type))
            {
                // Duplicates are removed first, so the plural heading is used only when at least
                // two different texts exist for the kind.
                var strings = group.Select(e => e.Text).Distinct().ToList();
                switch (group.Key)
                {
                    case ExceptionType.CellNotFount:
                        if (strings.Count > 1)
                        {
                            builder.AppendLine(SelroLia.DOCs.Resources.Strings.Messages.TableCellsNotFound);
                        }
                        else
                        {
                            builder.AppendLine(SelroLia.DOCs.Resources.Strings.Messages.TableCellNotFound);
                        }
                        break;
                    case ExceptionType.RowNotFound:
                        if (strings.Count > 1)
                        {
                            builder.AppendLine(SelroLia.DOCs.Resources.Strings.Messages.TableStringsNotFound);
                        }
                        else
                        {
                            builder.AppendLine(SelroLia.DOCs.Resources.Strings.Messages.TableStringNotFound);
                        }
                        break;
                    case ExceptionType.TextNotFound:
                        if (strings.Count > 1)
                        {
                            builder.AppendLine(SelroLia.DOCs.Resources.Strings.Messages.TextElementsNotFound);
                        }
                        else
                        {
                            builder.AppendLine(SelroLia.DOCs.Resources.Strings.Messages.TextElementNotFound);
                        }
                        break;
                    case ExceptionType.VariableNotFound:
                        if (strings.Count > 1)
                        {
                            builder.AppendLine(SelroLia.DOCs.Resources.Strings.Messages.VariablesNotFound);
                        }
                        else
                        {
                            builder.AppendLine(SelroLia.DOCs.Resources.Strings.Messages.VariableNotFound);
                        }
                        break;
                    case ExceptionType.DataColumnNotFound:
                        if (strings.Count > 1)
                        {
                            builder.AppendLine(SelroLia.DOCs.Resources.Strings.Messages.DatabaseColumnsNotFound);
                        }
                        else
                        {
                            builder.AppendLine(SelroLia.DOCs.Resources.Strings.Messages.DatabaseColumnNotFound);
                        }
                        break;
                    // General and critical errors use one heading whatever the count.
                    case ExceptionType.Other:
                        builder.AppendLine(SelroLia.DOCs.Resources.Strings.Messages.MacroErrors);
                        break;
                    case ExceptionType.Critical:
                        builder.AppendLine(SelroLia.DOCs.Resources.Strings.Messages.MacroCriticalError);
                        break;
                    default:
                        // Reached only by a kind with no case above, so a new ExceptionType member
                        // needs its own case or building the message throws.
                        throw new NotImplementedException();
                }
                // Texts are separated by a semicolon and CRLF, and AppendLine ends each group with
                // a newline.
                builder.AppendLine(string.Join(";\r\n", strings));
            }
            return builder.ToString();
        }

        public void Clear()
        {
            _exceptions.Clear();
        }

        /// <summary>
        /// True after any recorded entry, including general and critical exceptions, not only the
        /// not-found kinds.
        /// </summary>
        public bool HasWarnings
        {
            get { return _exceptions.Count > 0; }
        }

        public string GetWarningMessageText()
        {
            // The grouped text is passed as the single argument to the localized format string.
            return String.Format(SelroLia.DOCs.Resources.Strings.Messages.ReportGenerationErrorsOccured, GetAllText());
        }

        public void ThrowExceptions()
        {
            // The message carries the grouped text without the outer heading, and the entries stay
            // recorded after the throw.
            throw new Exception(GetAllText());
        }

        /// <summary>
        /// The tag is listed as given, and reporting the same tag again shows it only once.
        /// </summary>
        public void CellNotFound(string tag)
        {
            CreateExceptionEntry(tag, ExceptionType.CellNotFount);
        }

        public void RowNotFound(string tag)
        {
            CreateExceptionEntry(tag, ExceptionType.RowNotFound);
        }

        public void TextNotFound(string tag)
        {
            CreateExceptionEntry(tag, ExceptionType.TextNotFound);
        }

        public void VariableNotFound(string tag)
        {
            CreateExceptionEntry(tag, ExceptionType.VariableNotFound);
        }

        public void DataColumnNotFound(string tag)
        {
            CreateExceptionEntry(tag, ExceptionType.DataColumnNotFound);
        }

        public void AddException(Exception e)
        {
            // ToString keeps the exception type, message and stack trace in the report text.
            CreateExceptionEntry(e.ToString(), ExceptionType.Other);
        }

        public void AddCriticalException(Exception e)
        {
            CreateExceptionEntry(e.ToString(), ExceptionType.Critical);
            // Recording comes first, so the thrown message lists the critical error together with
            // all earlier entries.
            ThrowExceptions();
        }
        #endregion
    }
}
