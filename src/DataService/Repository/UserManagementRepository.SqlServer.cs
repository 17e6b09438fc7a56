/*
 * Reads SQL Server instance names from the local registry and exports a database's rows as T-SQL
 * INSERT scripts, and also offers a pass-through user lookup. Both export methods open the given
 * connection string, walk the tables and read each table with SELECT *. Each row's values become
 * literals through the same type switch. GenerateFullSqlScript finds tables and identity columns
 * through SMO and streams lines to the file as it goes, while GenerateInsertBackup lists tables
 * from INFORMATION_SCHEMA, builds the script in memory and writes the file once at the end. Each
 * export catches any exception, writes its message to standard error and returns false instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelsaNix.Models;

namespace MelsaNix.DataService.Repository
{
	public partial class UserManagementRepository : MelsaNix.DataService.Interfaces.IUserManagementRepository
	{
		/// <summary>
		/// Builds one entry per value name under the instance-names registry key, joining this
		/// machine's name and the value name. For example, on host APP01 with values MSSQLSERVER
		/// and INST2 it returns APP01\MSSQLSERVER with Id 0 and APP01\INST2 with Id 1, numbered in
		/// GetValueNames order.
		/// </summary>
		public async Task<List<SQLInstances>> GetLocalSqlInstancesAsync()
		{
			// The registry read runs on a thread-pool thread, so the awaiting caller's thread does
			// not do the read itself.
			return await Task.Run<List<SQLInstances>>(delegate
			{
				List<SQLInstances> list = new List<SQLInstances>();
				SQLInstances sqlInstances = new SQLInstances();
				string subkey = "SOFTWARE\\Microsoft\\Microsoft SQL Server\\Instance Names\\SQL";
				using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subkey))
				{
					// OpenSubKey returns null when the key does not exist, for instance on a
					// machine without SQL Server, and the method then returns an empty list rather
					// than failing.
					if (registryKey != null)
					{
						int id = 0;
						string[] valueNames = registryKey.GetValueNames();
						foreach (string instanceName in valueNames)
						{
							string machineName = System.Environment.MachineName;
							sqlInstances = new SQLInstances
							{
								Id = id,
								Name = machineName + "\\" + instanceName
							};
							list.Add(sqlInstances);
							id++;
						}
					}
				}
				return list;
			});
		}
		/// <summary>
		/// Writes INSERT statements for every row of every non-system table except
		/// blocklisted_jwt_tokens. Tables with an identity column are wrapped in SET
		/// IDENTITY_INSERT ON and OFF so their stored identity values can be inserted as they are.
		/// Returns true on success and false on any exception.
		/// </summary>
		public async Task<bool> GenerateFullSqlScript(string connectionString, string outputPath)
        {
            try
            {
                // Parse connection string to check for Windows Authentication
                var builder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(connectionString);
                // The SMO connection takes only the data source and credentials from the parsed
                // string. It is used to list tables and inspect columns, while row data is read
                // through the separate SqlConnection below.
                Microsoft.SqlServer.Management.Common.ServerConnection serverConnection;

                // Handle Windows Authentication
                if (builder.IntegratedSecurity)
                {
                    // Create server connection with Windows Authentication
                    serverConnection = new Microsoft.SqlServer.Management.Common.ServerConnection(builder.DataSource)
                    {
                        LoginSecure = true
                    };

                    _logger.LogInformation("Windows Authentication Selected");
                }
                else
                {
                    // Create server connection with SQL Server Authentication
                    serverConnection = new Microsoft.SqlServer.Management.Common.ServerConnection(builder.DataSource)
                    {
                        LoginSecure = false,
                        Login = builder.UserID,
                        Password = builder.Password
                    };

                    _logger.LogInformation("SQL Server Authentication Selected");
                }

                // Connect to SQL Server
                var server = new Microsoft.SqlServer.Management.Smo.Server(serverConnection);
                var database = server.Databases[builder.InitialCatalog];

                // Open a SqlConnection to read the data
                using var sqlConnection = new Microsoft.Data.SqlClient.SqlConnection(connectionString);
                // The output file, opened next for overwrite, receives lines table by table, so a
                // failure partway leaves the statements already written in the file.
                await sqlConnection.OpenAsync();

                // Prepare output
                using var fileStream = new System.IO.StreamWriter(outputPath, false);

                // Loop through each table
                foreach (Microsoft.SqlServer.Management.Smo.Table table in database.Tables)
                {
                    // Skip system tables
                    if (table.IsSystemObject)
                        continue;

					if (table.Name.Equals("blocklisted_jwt_tokens", StringComparison.OrdinalIgnoreCase))
                        continue;

                    // Check if the table has an identity column
                    bool hasIdentity = table.Columns
                        .OfType<Microsoft.SqlServer.Management.Smo.Column>()
                        .Any(c => c.Identity);

                    // SQL Server allows IDENTITY_INSERT ON for only one table per session at a
                    // time, so each table that turns it on also turns it off after its rows.
                    if (hasIdentity)
                    {
                        await fileStream.WriteLineAsync($"SET IDENTITY_INSERT [{table.Schema}].[{table.Name}] ON;");
                    }

                    // Fetch all data for the table
                    string query = $"SELECT * FROM [{table.Schema.Replace("]", "]]")}].[{table.Name.Replace("]", "]]")}]";
                    var command = new Microsoft.Data.SqlClient.SqlCommand(query, sqlConnection);
                    // The reader is disposed at the end of each table's iteration. Without
                    // multiple active result sets a connection accepts only one open reader, so
                    // the next table's query depends on this one being closed.
                    using var reader = await command.ExecuteReaderAsync();

                    // Get column names
                    var columns = reader.GetColumnSchema();

                    while (await reader.ReadAsync())
                    {
                        // Format column names and values
                        string columnNames = string.Join(", ", columns.Select(c => $"[{c.ColumnName}]"));
                        // Each value becomes a T-SQL literal by its runtime type: O'Brien becomes
                        // N'O''Brien', true becomes 1, and the bytes 0A FF become 0x0AFF. The
                        // DateTime and Guid cases must stay above IFormattable, since both types
                        // implement it and would otherwise be written unquoted.
                        string values = string.Join(", ", columns.Select(c =>
                        {
                            var value = reader[c.ColumnName];
                            return value switch
                            {
                                DBNull => "NULL",
                                string str => $"N'{str.Replace("'", "''")}'",
                                // All fractional seconds that the column type holds: datetime takes at
                                // most three digits, datetime2 seven.
                                DateTime dateTime => $"'{dateTime.ToString(c.DataTypeName == "datetime2" ? "yyyy-MM-dd HH:mm:ss.fffffff" : "yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture)}'",
                                bool boolValue => boolValue ? "1" : "0",
                                byte[] bytes => $"0x{BitConverter.ToString(bytes).Replace("-", "")}",
                                Guid guid => $"'{guid}'",
                                // Numbers with a decimal point, whatever the culture.
                                IFormattable number => number.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
                                _ => value.ToString() // For other types
                            };
                        }));

                        // Write the insert statement
                        string insertStatement = $"INSERT INTO [{table.Schema}].[{table.Name}] ({columnNames}) VALUES ({values});";
                        await fileStream.WriteLineAsync(insertStatement);
                    }

                    // Turning IDENTITY_INSERT off here lets the next identity table in the script
                    // turn it on.
                    if (hasIdentity)
                    {
                        await fileStream.WriteLineAsync($"SET IDENTITY_INSERT [{table.Schema}].[{table.Name}] OFF;");
                    }
                }

                return true; // Return success
            }
            catch (Exception ex)
            {
                // Only the exception message reaches standard error. The caller sees just false,
                // and _logger is not used for this failure.
                Console.Error.WriteLine($"Error generating full SQL script: {ex.Message}");
                return false; // Return failure
            }
        }
        /// <summary>
        /// Backs up the rows of every base table as INSERT statements with schema-qualified names.
        /// Unlike GenerateFullSqlScript it adds no IDENTITY_INSERT lines and skips no table. A
        /// failure while reading tables never reaches the file write, because the file is written
        /// only after all tables are read.
        /// </summary>
        public async Task<bool> GenerateInsertBackup(string connectionString, string outputFilePath)
        {
            try
            {
                using var connection = new Microsoft.Data.SqlClient.SqlConnection(connectionString);
                await connection.OpenAsync();

                var tables = new List<string>();

                // Get the list of tables
                using (var tableCommand = new Microsoft.Data.SqlClient.SqlCommand("SELECT TABLE_SCHEMA, TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'", connection))
                {
                    // This reader's using block closes before any data query runs, as the
                    // single-reader connection requires, which is why the table names are
                    // collected into a list first.
                    using var tableReader = await tableCommand.ExecuteReaderAsync();

                    // Quoting doubles any closing bracket. For example, schema sales and table
                    // Order]Items give [sales].[Order]]Items].
                    while (await tableReader.ReadAsync())
                    {
                        // Each name is kept with its schema, quoted, so tables outside the default schema resolve.
                        tables.Add($"[{tableReader.GetString(0).Replace("]", "]]")}].[{tableReader.GetString(1).Replace("]", "]]")}]");
                    }
                }

                // Generate INSERT statements for each table
                var scriptBuilder = new System.Text.StringBuilder();

                foreach (var tableName in tables)
                {
                    // Fetch data and generate INSERT statements
                    var dataCommand = new Microsoft.Data.SqlClient.SqlCommand($"SELECT * FROM {tableName}", connection);
                    using var dataReader = await dataCommand.ExecuteReaderAsync();

                    var columns = dataReader.GetColumnSchema();
                    while (await dataReader.ReadAsync())
                    {
                        var columnNames = string.Join(", ", columns.Select(c => $"[{c.ColumnName}]"));
                        // This is the same literal conversion as in GenerateFullSqlScript, and the
                        // case order matters here in the same way.
                        var values = string.Join(", ", columns.Select(c =>
                        {
                            var value = dataReader[c.ColumnName];
                            return value switch
                            {
                                DBNull => "NULL",
                                string str => $"N'{str.Replace("'", "''")}'",
                                DateTime dateTime => $"'{dateTime.ToString(c.DataTypeName == "datetime2" ? "yyyy-MM-dd HH:mm:ss.fffffff" : "yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture)}'",
                                bool boolValue => boolValue ? "1" : "0",
                                byte[] bytes => $"0x{BitConverter.ToString(bytes).Replace("-", "")}",
                                Guid guid => $"'{guid}'",
                                IFormattable number => number.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
                                _ => value.ToString() // Handle other types
                            };
                        }));

                        // tableName is already bracketed and escaped, so it goes into the INSERT
                        // as it is.
                        scriptBuilder.AppendLine($"INSERT INTO {tableName} ({columnNames}) VALUES ({values});");
                    }
                }

                // Save the backup to the specified file
                await System.IO.File.WriteAllTextAsync(outputFilePath, scriptBuilder.ToString());
                return true; // Return success
            }
            catch (Exception ex)
            {
                // The message goes to standard error, and the caller receives false.
                Console.Error.WriteLine($"Error generating insert backup: {ex.Message}");
                return false; // Return failure
            }
        }
        /// <summary>
        /// Returns whatever GetbyUsername yields for the same username, unchanged.
        /// </summary>
        public async Task<MelsaNix.DataAccess.Tables.tbleportalusers> GetUserAsync(string username)
		{
			return await this.GetbyUsername(username);
		}
	}
}
