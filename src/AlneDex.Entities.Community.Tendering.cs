using System.Configuration;
using Fenlalio.CommonLibrary.Entities;
using Npgsql;

namespace AlneDex.Entities.Community.Tendering
{
    /// <summary>
    /// A row of the AwardContractDetail table.
    /// </summary>
    public class AwardContractDetail
    {
        public int Id { get; set; }

        public string ContractUniqueIdentifier { get; set; }

        public string LotName { get; set; }
    }

    /// <summary>
    /// Reads and writes AwardContractDetail rows. Each call opens its own connection, which Npgsql
    /// enlists in the ambient TransactionScope.
    /// </summary>
    public class AwardContractDetailGenerated
    {
        public static readonly AwardContractDetailGenerated Repository = new AwardContractDetailGenerated();

        /// <summary>
        /// Numbers the whole table from 1 in Id order and returns, in Id order, the rows numbered
        /// from fromRow up to but not including toRow whose LotName is NULL or empty. Rows named
        /// by an earlier chunk keep their numbers, so the later chunks do not shift.
        /// </summary>
        public EntityList<AwardContractDetail> GetAwardContractDetailContractUIWhereLotNameNotDefined(int fromRow, int toRow)
        {
            var result = new EntityList<AwardContractDetail>();
            using (var connection = Open())
            {
                using (var command = new NpgsqlCommand("SELECT Id, ContractUniqueIdentifier, LotName FROM (SELECT *, ROW_NUMBER() OVER (ORDER BY Id) AS RowNumber FROM AwardContractDetail) numbered WHERE RowNumber >= @fromRow AND RowNumber < @toRow AND (LotName IS NULL OR LotName = '') ORDER BY Id", connection))
                {
                    command.Parameters.AddWithValue("fromRow", fromRow);
                    command.Parameters.AddWithValue("toRow", toRow);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(new AwardContractDetail { Id = reader.GetInt32(0), ContractUniqueIdentifier = reader.IsDBNull(1) ? null : reader.GetString(1), LotName = reader.IsDBNull(2) ? null : reader.GetString(2) });
                        }
                    }
                }
                using (var command = new NpgsqlCommand("SELECT COUNT(*) FROM AwardContractDetail", connection))
                {
                    result.HasMoreEntities = (long)command.ExecuteScalar() >= toRow;
                }
            }
            result.TotalCount = result.Count;
            return result;
        }

        /// <summary>
        /// Writes each entity's ContractUniqueIdentifier and LotName to its row, by Id.
        /// </summary>
        public void Save(EntityList<AwardContractDetail> entities)
        {
            using (var connection = Open())
            {
                foreach (var entity in entities)
                {
                    using (var command = new NpgsqlCommand("UPDATE AwardContractDetail SET ContractUniqueIdentifier = @contractUniqueIdentifier, LotName = @lotName WHERE Id = @id", connection))
                    {
                        command.Parameters.AddWithValue("contractUniqueIdentifier", (object)entity.ContractUniqueIdentifier ?? System.DBNull.Value);
                        command.Parameters.AddWithValue("lotName", (object)entity.LotName ?? System.DBNull.Value);
                        command.Parameters.AddWithValue("id", entity.Id);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        static NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["AlneDex"].ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
