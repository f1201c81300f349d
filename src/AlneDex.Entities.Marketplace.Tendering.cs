using System.Configuration;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.Entities;
using Npgsql;

namespace AlneDex.Entities.Marketplace.Tendering
{
    /// <summary>
    /// A row of GetLotNameThroughtAwardSupplierReportsByContractsUI.
    /// </summary>
    public class GetLotNameThroughtAwardSupplierReportsByContractsUIQueryResultSet
    {
        public string ContractUniqueIdentifier { get; set; }

        public string LotName { get; set; }
    }

    /// <summary>
    /// Reads AwardSupplierReport rows. Each call opens its own connection, which Npgsql enlists in
    /// the ambient TransactionScope.
    /// </summary>
    public class AwardSupplierReportGenerated
    {
        public static readonly AwardSupplierReportGenerated Repository = new AwardSupplierReportGenerated();

        /// <summary>
        /// The AwardSupplierReport rows whose ContractUniqueIdentifier is in the list, in Id order,
        /// so that the oldest report of an identifier comes first.
        /// </summary>
        public PagedList<GetLotNameThroughtAwardSupplierReportsByContractsUIQueryResultSet> GetLotNameThroughtAwardSupplierReportsByContractsUI(StringListDataRecord contractUniqueIdentifiers)
        {
            var result = new PagedList<GetLotNameThroughtAwardSupplierReportsByContractsUIQueryResultSet>();
            using (var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["AlneDex"].ConnectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand("SELECT ContractUniqueIdentifier, LotName FROM AwardSupplierReport WHERE ContractUniqueIdentifier = ANY(@contractUniqueIdentifiers) ORDER BY Id", connection))
                {
                    command.Parameters.AddWithValue("contractUniqueIdentifiers", contractUniqueIdentifiers.ToArray());
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(new GetLotNameThroughtAwardSupplierReportsByContractsUIQueryResultSet { ContractUniqueIdentifier = reader.GetString(0), LotName = reader.IsDBNull(1) ? null : reader.GetString(1) });
                        }
                    }
                }
            }
            return result;
        }
    }
}
