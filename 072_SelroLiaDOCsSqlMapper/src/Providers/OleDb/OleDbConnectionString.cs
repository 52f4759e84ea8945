/*
 * Converts between OLE DB connection strings and ConnectionParameters for file-based sources such
 * as Excel, Access, dBase and CSV or text files. Parse reads the connection string keys into
 * parameters, keeping the delimiter, header-row and encoding keys as separate properties. Build
 * reverses this: it strips those keys, turns them into OLE DB Extended Properties and points Data
 * Source at a folder for text files. For a new Access file Build first copies an embedded
 * prototype database to disk. For CSV or text with a non-default delimiter it rewrites the file
 * into a temporary directory, returned through tempDirectory.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb
{
	internal static class OleDbConnectionString
	{
		public static ConnectionParameters Parse(DatabaseProviders databaseProvider, DbConnectionStringBuilder dbBuilder)
		{
			// The Provider value is read as a file extension and lowercased; it is null when the
			// key is absent.
			string fileExtension = DatabaseFactory.GetBuilderValue(dbBuilder, "Provider")?.ToLower();

			if (fileExtension == "csv" || fileExtension == "txt")
			{
				// Workaround for bug in OLEDB provider:
				// If "csv;" or "txt;" are passed in the Provider parameter, provider checks the file which doesn't exist.
				dbBuilder.Remove("Provider");
			}

			// Built after the removal so a "csv" or "txt" provider value never reaches the OLE DB
			// builder. Reading the keys needs no OLE DB: a plain builder (Mono has no
			// OleDbConnectionStringBuilder; Build, for the OLE DB driver, makes one).
			var builder = new DbConnectionStringBuilder { ConnectionString = dbBuilder.ConnectionString };
			var dataSource = DatabaseFactory.GetBuilderValue(builder, "Data Source");

			// For the SelroLia.DOCs Tables Editor's convenience as well as for other cases:
			// if the dataSource is not specified (in connection string file extension is not set),
			// turn a name of the current provider into a virtual name of a data source.
			// The Tables Editor uses this file name as the default name of an exported file.

			string databaseAlias = Path.GetFileNameWithoutExtension(dataSource);
			string userName = DatabaseFactory.GetBuilderValue(builder, "User ID");
			string password = DatabaseFactory.GetBuilderValue(builder, "Password");

			// With no Data Source and Provider "csv", the alias becomes "#csv"; with no Provider
			// either, it is just "#".
			bool noDataSource = string.IsNullOrEmpty(databaseAlias);

			if (noDataSource)
			{
				databaseAlias = "#" + fileExtension;
			}

			// The connection string comes from the rebuilt builder, so a removed "csv" or "txt"
			// provider is not stored in it.
			var parameters = ConnectionStringParameters.Create(databaseProvider, databaseAlias, dataSource, userName, password, builder.ConnectionString, false, 0, 0, null);
			parameters.Provider = DatabaseFactory.GetBuilderValue(builder, "Provider");

			if (DatabaseFactory.TryGetBuilderValue(builder, "ColumnNamesInFirstRow", out bool columnNamesInFirstRow))
			{
				parameters.ColumnNamesInFirstRow = columnNamesInFirstRow;
			}

			if (DatabaseFactory.TryGetBuilderValue(builder, "Delimiter", out string delimiter))
			{
				parameters.Delimiter = delimiter;
			}

			if (DatabaseFactory.TryGetBuilderValue(builder, "Encoding", out string encodingName))
			{
				parameters.Encoding = ParseEncoding(encodingName);
			}

			// FileExtension is set here only when the alias was made from the provider value
			// above.
			if (noDataSource)
			{
				parameters.FileExtension = fileExtension;
			}

			return parameters;
		}

		private static Encoding ParseEncoding(string encodingName)
		{
			Encoding encoding;

			// A numeric name is taken as a code page, for example "1251".
			if (int.TryParse(encodingName, out int codePage))
			{
				encoding = Encoding.GetEncoding(codePage);
			}
			else
			{
				// Blank or whitespace names fall back to UTF-8.
				encoding = string.IsNullOrWhiteSpace(encodingName) ? null : Encoding.GetEncoding(encodingName);

				if (encoding == null)
				{
					return Encoding.UTF8;
				}
			}

			return encoding;
		}

		public static string Build(ConnectionParameters parameters, out string tempDirectory)
		{
			tempDirectory = null;
			string dataSource = parameters.ServerName;

			// The text and dBase drivers treat a folder as the database and its files as tables,
			// so Data Source becomes the file's directory.
			if (parameters.CreateNewDatabase)
			{
				if (parameters.FileExtension == "dbf" || parameters.FileExtension == "csv" || parameters.FileExtension == "txt")
				{
					dataSource = Path.GetDirectoryName(dataSource);
				}
				else if (parameters.FileExtension == "accdb" || parameters.FileExtension == "mdb")
				{
					CreateAccessDatabase(parameters, dataSource);
				}
			}
			else if (parameters.FileExtension == "csv" || parameters.FileExtension == "txt")
			{
				dataSource = Path.GetDirectoryName(dataSource);
			}

			var builder = new OleDbConnectionStringBuilder(parameters.ConnectionString)
			{
				Provider = parameters.Provider,
				DataSource = dataSource,
			};

			// These keys belong to this library, not OLE DB. Their values reach the driver through
			// Extended Properties instead.
			builder.Remove("ColumnNamesInFirstRow");
			builder.Remove("Delimiter");
			builder.Remove("Encoding");

			// Credentials are only written when non-empty, so values already in the connection
			// string are otherwise kept.
			if (!string.IsNullOrEmpty(parameters.UserName))
			{
				builder["User ID"] = parameters.UserName;
			}

			if (!string.IsNullOrEmpty(parameters.Password))
			{
				builder["Password"] = parameters.Password;
			}

			switch (parameters.FileExtension)
			{
				case "xlsx":
				case "xls":
					BuildExcelExtendedProperties(parameters, builder);
					break;

				case "csv":
					BuildCsvExtendedProperties(parameters, builder);
					BuildCsvDelimiter(parameters, builder, ",", out tempDirectory);
					break;

				case "txt":
					BuildCsvExtendedProperties(parameters, builder);
					BuildCsvDelimiter(parameters, builder, "\t", out tempDirectory);
					break;

				case "accdb":
					builder.PersistSecurityInfo = false;
					break;
			}

			return builder.ToString();
		}

		private static void CreateAccessDatabase(ConnectionParameters parameters, string dataSource)
		{
			// An existing file is kept as is and is never overwritten with the prototype.
			if (File.Exists(dataSource))
			{
				return;
			}

			// The resource name follows the extension, for example
			// "SelroLia.DOCs.SqlMapper.Prototypes.accdb".
			using (Stream prototype = Assembly.GetExecutingAssembly()
				.GetManifestResourceStream("SelroLia.DOCs.SqlMapper.Prototypes." + parameters.FileExtension))
				{
				using (var file = new FileStream(dataSource, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					prototype.CopyTo(file);
				}	
			}
		}

		private static void BuildExcelExtendedProperties(ConnectionParameters parameters, OleDbConnectionStringBuilder builder)
		{
			// Extended Properties supplied by the caller take precedence over the generated ones.
			if (builder.ContainsKey("Extended Properties"))
			{
				return;
			}

			// The Jet 4.0 provider gets "Excel 8.0"; every other provider gets "Excel 12.0 Xml".
			string properties = builder.Provider == "Microsoft.Jet.OLEDB.4.0" ? "Excel 8.0" : "Excel 12.0 Xml";
			// A newly created workbook always gets a header row.
			string firstRow = parameters.ColumnNamesInFirstRow || parameters.CreateNewDatabase ? "Yes" : "No";

			builder["Extended Properties"] = string.Format("{0};HDR={1}", properties, firstRow);
		}

		private static void BuildCsvExtendedProperties(ConnectionParameters parameters, OleDbConnectionStringBuilder builder)
		{
			if (builder.ContainsKey("Extended Properties"))
			{
				return;
			}

			string firstRow = parameters.ColumnNamesInFirstRow ? "Yes" : "No";

			// Example: UTF-8 (code page 65001) with column names gives
			// "Text;CharacterSet=65001;HDR=Yes;FMT=Delimited". Encoding must be non-null here.
			builder["Extended Properties"] = string.Format("Text;CharacterSet={0};HDR={1};FMT=Delimited", parameters.Encoding.CodePage, firstRow);
		}

		[SuppressMessage("Ошибка коммуникаций", "CA1031:Перехватывать серьезные исключения", MessageId = "<Сбросить>")]
		private static void BuildCsvDelimiter(ConnectionParameters parameters, OleDbConnectionStringBuilder builder, string defaultDelimiter, out string tempDirectory)
		{
			// With no delimiter or the default one, the driver reads the file directly and no copy
			// is made.
			if (parameters.Delimiter == null || parameters.Delimiter == defaultDelimiter)
			{
				tempDirectory = null;
				return;
			}

			using (StreamReader reader = new StreamReader(parameters.ServerName, parameters.Encoding))
			{
				// A new GUID gives each call its own folder, so concurrent rewrites do not
				// collide.
				tempDirectory = Path.Combine(Path.GetTempPath(), "SelroLiaDOCsDataExchange." + Guid.NewGuid().ToString());
				Directory.CreateDirectory(tempDirectory);

				using (StreamWriter writer = new StreamWriter(Path.Combine(tempDirectory, Path.GetFileName(parameters.ServerName)),
					false, parameters.Encoding))
				{
					string line;

					while ((line = reader.ReadLine()) != null)
					{
						// Excluding quotes from the strings

						if (line.IndexOf('"') > -1)
						{
							// Quotes are doubled so they survive once the field is wrapped in
							// quotes below.
							line = line.Replace("\"", "\"\"");
						}

						// Correct using the delimiter other than comma ",", for example, dot, semicolon, tab or whitespace.

						if (line.Contains(',') || line.Contains('"'))
						{
							string[] rawFields = line.Split(new string[] { parameters.Delimiter }, StringSplitOptions.None);
							StringBuilder fields = CacheStringBuilder.GetBuilder();

							string field = rawFields[0];

							if (field.IndexOf(',') > -1 || field.IndexOf('"') > -1)
							{
								fields.Append('"').Append(field).Append('"');
							}
							else
							{
								fields.Append(field);
							}

							for (int i = 1; i < rawFields.Length; i++)
							{
								fields.Append(',');
								field = rawFields[i];

								if (field.IndexOf(',') > -1 || field.IndexOf('"') > -1)
								{
									fields.Append('"').Append(field).Append('"');
								}
								else
								{
									fields.Append(field);
								}
							}

							line = CacheStringBuilder.GetString(fields);
						}
						else
						{
							// A line with no comma or quote only needs the delimiter swapped, so
							// with delimiter ";" the line a;b becomes a,b.
							line = line.Replace(parameters.Delimiter, ",");
						}

						writer.WriteLine(line);
					}

					writer.Flush();
					// The copy keeps the original file name, so the table name the driver sees is
					// unchanged; only the folder moves.
					builder.DataSource = tempDirectory;
				}
			}
		}
	}
}
