using MelsaNix.Helper;
using MelsaNix.Models;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Npgsql;
using System.Data.Common;

namespace MelsaNix.DataService.Repository
{
    public partial class UtilitiesRepository
    {
        /// <summary>
        /// inputJson is InputData JSON naming a stored credential (authenticationID) and the database
        /// that holds it (connectionString, selectedDatabase). The reply is the same InputData whose
        /// authenticationID carries the credential's password, AES-encrypted with the key kept for
        /// that credential.
        /// </summary>
        public async Task<string?> GetEncryptedPassword(string inputJson)
        {
            var input = JsonConvert.DeserializeObject<InputData>(inputJson)!;
            await using DbConnection connection = input.selectedDatabase == "mssql" ? new SqlConnection(input.connectionString) : new NpgsqlConnection(input.connectionString);
            await connection.OpenAsync();
            await using var query = connection.CreateCommand();
            query.CommandText = "select password from dash_authentication where authentication_id = @id";
            var id = query.CreateParameter();
            id.ParameterName = "@id";
            id.Value = int.Parse(input.authenticationID);
            query.Parameters.Add(id);
            var password = await query.ExecuteScalarAsync() as string;
            input.authenticationID = AesEncryptionService.EncryptString(input.authenticationID, password ?? string.Empty);
            return JsonConvert.SerializeObject(input);
        }
    }
}
