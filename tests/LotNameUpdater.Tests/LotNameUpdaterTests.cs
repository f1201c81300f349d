/*
 * Drives the built LotNameUpdater program as a child process against the PostgreSQL database named
 * in its config file. The constructor empties both tables, and each test then seeds rows with
 * Execute and calls Run. Run rewrites CHUNK_SIZE and LogsDirectory in the config before starting
 * the program. Each test then checks the exit code, the combined output, the log files and the
 * LotName column that LotNames reads back. Open reads its connection string from that same config
 * file, so the tests and the program share one database.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Npgsql;
using Xunit;

namespace AlneDex.Database.Marketplace.Migration.LotName.Updater.Tests
{
    /// <summary>
    /// Runs the built program as a user does, with its LotNameUpdater.dll.config, against the
    /// database that db/start.sh sets up. The tests share the tables, so they stay in one class
    /// and run one at a time.
    /// </summary>
    public class LotNameUpdaterTests
    {
        /// <summary>
        /// Run edits this file in place and Open reads it, so the settings of the last Run stay on
        /// disk.
        /// </summary>
        static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "LotNameUpdater.dll.config");

        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes its logs into its own
        /// fresh temp directory.
        /// </summary>
        readonly string logsDirectory = Path.Combine(Path.GetTempPath(), "LotNameUpdaterTests-" + Guid.NewGuid().ToString("N"));

        public LotNameUpdaterTests()
        {
            // Drops a trigger that an interrupted failure test may have left behind, which would
            // otherwise refuse updates in the next test.
            Execute("DROP TRIGGER IF EXISTS RefuseTestRow ON AwardContractDetail");
            // RESTART IDENTITY gives the seeded rows Ids 1, 2, 3 and so on, which the id:1 and
            // id:2 assertions and the row numbering of chunks rely on.
            Execute("TRUNCATE AwardContractDetail, AwardSupplierReport RESTART IDENTITY");
        }

        [Fact]
        public void FillsEmptyLotNamesChunkByChunkAndLogsEachRow()
        {
            Execute("INSERT INTO AwardSupplierReport (ContractUniqueIdentifier, LotName) VALUES ('C-1', 'Lot A'), ('C-2', 'Lot B first'), ('C-2', 'Lot B second'), ('C-5', 'Lot E')");
            // With chunk size 2, the seven rows fall into chunks 1-2, 3-4, 5-6 and 7. Row 5 has an
            // empty LotName and takes 'Lot B first', the first C-2 report by Id. Row 3 keeps
            // 'Kept', and rows 2 and 4 find no report and stay NULL.
            Execute("INSERT INTO AwardContractDetail (ContractUniqueIdentifier, LotName) VALUES ('C-1', NULL), ('C-9', NULL), ('C-2', 'Kept'), ('', NULL), ('C-2', ''), ('C-5', NULL), ('C-1', NULL)");

            var (exitCode, output) = Run(2);

            Assert.True(exitCode == 0, output);
            Assert.Contains("Finished AwardContractDetail LotName Updater", output);
            Assert.Equal(new[] { "Lot A", null, "Kept", null, "Lot B first", "Lot E", "Lot A" }, LotNames());
            var rowLine = "AwardContractDetail id:1 - ACD_ContractUniqueIdentifier:C-1 - Returned_ContractUniqueIdentifier:C-1 - LotName:Lot A | 2";
            Assert.Contains(rowLine, output);
            Assert.Contains("AwardContractDetail id:2 - not affected | 2", output);
            var firstLog = File.ReadAllText(Path.Combine(logsDirectory, "LotNameUpdaterLog.txt"));
            Assert.Contains(rowLine, firstLog);
            Assert.Contains("AwardContractDetail id:2 - not affected | 2", firstLog);
            // The expected file name is matched exactly, leading space included.
            Assert.True(File.Exists(Path.Combine(logsDirectory, " AwardContractDetail LotName Updater Log2.txt")));
        }

        [Fact]
        public void FailedSaveInALaterChunkRollsBackTheEarlierChunks()
        {
            Execute("INSERT INTO AwardSupplierReport (ContractUniqueIdentifier, LotName) VALUES ('C-1', 'Lot A'), ('C-2', 'Lot B'), ('C-FAIL', 'Lot F')");
            Execute("INSERT INTO AwardContractDetail (ContractUniqueIdentifier, LotName) VALUES ('C-1', NULL), ('C-2', NULL), ('C-FAIL', NULL)");
            Execute("CREATE OR REPLACE FUNCTION RefuseTestRow() RETURNS trigger AS $$ BEGIN RAISE EXCEPTION 'row refused by the test'; END $$ LANGUAGE plpgsql");
            // The trigger fires only for the C-FAIL row, the third row, so the failure lands in
            // the second chunk after the first chunk's two updates have run.
            Execute("CREATE TRIGGER RefuseTestRow BEFORE UPDATE ON AwardContractDetail FOR EACH ROW WHEN (NEW.ContractUniqueIdentifier = 'C-FAIL') EXECUTE FUNCTION RefuseTestRow()");

            var (exitCode, output) = Run(2);
            // Dropped before the assertions, so a failing assertion cannot leave it in place for
            // the next test.
            Execute("DROP TRIGGER RefuseTestRow ON AwardContractDetail");

            Assert.NotEqual(0, exitCode);
            Assert.Contains("Npgsql.PostgresException: P0001: row refused by the test", output);
            Assert.DoesNotContain("Finished AwardContractDetail LotName Updater", output);
            // All three LotNames still being NULL shows that the first chunk's updates were rolled
            // back together with the failing one.
            Assert.Equal(new string[] { null, null, null }, LotNames());
        }

        (int, string) Run(int chunkSize)
        {
            var config = XDocument.Load(ConfigPath);
            var settings = config.Root.Element("appSettings").Elements("add");
            // Single throws if the key is missing or appears twice.
            settings.Single(x => (string)x.Attribute("key") == "CHUNK_SIZE").SetAttributeValue("value", chunkSize);
            settings.Single(x => (string)x.Attribute("key") == "LogsDirectory").SetAttributeValue("value", logsDirectory);
            config.Save(ConfigPath);

            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "LotNameUpdater.dll") + "\"") { RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(start))
            {
                // Standard error is read asynchronously while standard output is read to the end,
                // so neither pipe can fill up and block the child.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output + error.Result);
            }
        }

        static string[] LotNames()
        {
            using (var connection = Open())
            using (var command = new NpgsqlCommand("SELECT LotName FROM AwardContractDetail ORDER BY Id", connection))
            using (var reader = command.ExecuteReader())
            {
                var lotNames = new System.Collections.Generic.List<string>();
                while (reader.Read())
                {
                    // Keeps NULL apart from the empty string, so assertions can tell an untouched
                    // NULL row from one holding ''.
                    lotNames.Add(reader.IsDBNull(0) ? null : reader.GetString(0));
                }
                return lotNames.ToArray();
            }
        }

        static void Execute(string sql)
        {
            using (var connection = Open())
            using (var command = new NpgsqlCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        static NpgsqlConnection Open()
        {
            var connectionString = XDocument.Load(ConfigPath).Root.Element("connectionStrings").Element("add").Attribute("connectionString").Value;
            var connection = new NpgsqlConnection(connectionString);
            connection.Open();
            return connection;
        }
    }
}
