/*
 * Fills in empty LotName values on AwardContractDetail records from lot names that an
 * AwardSupplierReport query returns for the same ContractUniqueIdentifier. Main builds a writer
 * that echoes to the console and a log file, reads the chunk size and calls
 * UpdateContractUniqueIdentifiers. That method pages through records with no lot name, runs one
 * lookup per chunk, copies matching lot names and saves the changed records. All chunks share one
 * TransactionScope, and log output moves to a new file as the loaded total grows.
 */
using AlneDex.Entities.Community.Tendering;
using AlneDex.Entities.Marketplace.Tendering;

using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Transactions;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Entities;

namespace AlneDex.Database.Marketplace.Migration.LotName.Updater
{
    public class LotNameUpdater
    {


        static void Main(string[] args)
        {
            TextWriter tw = null;
            try
            {
                // The log file is LotNameUpdaterLog.txt in the folder chosen by
                // CreateWriterInWorkingDirectory, and a file left by an earlier run is
                // overwritten.
                tw = new CustomTextWriter(new TextWriter[] { Console.Out, CreateWriterInWorkingDirectory("LotNameUpdaterLog") });
                DateTime initDate = DateTime.Now;
                // A missing CHUNK_SIZE setting gives 1000. A value that is not an integer makes
                // int.Parse throw, and the catch below reports it and rethrows.
                var chunkSize = ConfigurationManager.AppSettings["CHUNK_SIZE"] != null ? int.Parse(ConfigurationManager.AppSettings["CHUNK_SIZE"]) : 1000;

                tw.WriteLine(string.Format("Started AwardContractDetail LotName Updater - {0} \n", initDate));
                UpdateContractUniqueIdentifiers(chunkSize, tw);
                tw.WriteLine(string.Format("Finished AwardContractDetail LotName Updater - {0}", DateTime.Now.Subtract(initDate)));
                tw.Flush();
            }
            catch (Exception ex)
            {
                // Prints the full exception chain to the console only, flushes what the log
                // file holds so far, then rethrows so the process still ends in failure.
                Console.WriteLine(ex.GetAllMessagesAndStackTrace());
                tw?.Flush();
                throw;
            }
        }



        static void UpdateContractUniqueIdentifiers(int chunkSize, TextWriter tw)
        {
            // Each loop pass asks for the rows from rowNum to rowNum plus chunkSize. With
            // chunkSize 1000 that is 1 to 1001, then 1001 to 2001, and so on.
            var rowNum = 1;
            // lineCounter holds the start of the current window, totalLoaded the running sum of
            // reported TotalCount values, and logCounter the number of the log file in use.
            var lineCounter = 1;
            var totalLoaded = 0;
            var logCounter = 1;
            EntityList<AwardContractDetail> awardContractdados = new EntityList<AwardContractDetail>();
            // Set by hand so the loop runs at least once; after that, each fetched list's own
            // HasMoreEntities decides whether to go on.
            awardContractdados.HasMoreEntities = true;

            // All chunks run inside one ambient transaction with a one hour timeout. Past that
            // hour, or if anything throws, every saved chunk is rolled back together. The
            // machine wide maximum (ten minutes by default) would cap that hour, so it is raised.
            var transactionTimeout = new TimeSpan(1, 0, 0);
            TransactionManager.MaximumTimeout = transactionTimeout;
            using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions() { IsolationLevel = IsolationLevel.ReadCommitted, Timeout = transactionTimeout }))
            {
                // PersistLog is set on the type, so it is off for every BusinessTransaction in the
                // process, not just the one opened below.
                BusinessTransaction.PersistLog = false;
                string Entity = typeof(AwardContractDetail).FullName;
                ApplicationInfo app = new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.Now };
                using (var transaction = new BusinessTransaction(Entity, app, new SessionInfo { ResponsibleUser = "SYSTEM", LoggedCompanyCode = "Fenlalio", CultureCode = System.Globalization.CultureInfo.CurrentCulture.Name }, new ProcessInfo(), false))
                {
                    while (awardContractdados.HasMoreEntities)
                    {
                        lineCounter = rowNum;
                        rowNum = lineCounter + chunkSize;

                        //Processar os dados
                        awardContractdados = AwardContractDetailGenerated.Repository.GetAwardContractDetailContractUIWhereLotNameNotDefined(lineCounter, rowNum);
                        // A list with no TotalCount adds 0, and the log line below then prints an
                        // empty value.
                        totalLoaded += awardContractdados.TotalCount.HasValue ? awardContractdados.TotalCount.Value : 0;
                        tw.WriteLine(string.Format("AwardContractDetail Loaded - {0}\n", awardContractdados.TotalCount));

                        if (awardContractdados != null && awardContractdados.Count > 0)
                        {
                            // Only non-empty identifiers go into the lookup. Records without one
                            // are still walked below, but they always end as not affected.
                            StringListDataRecord listLikes = new StringListDataRecord();

                            foreach (var item in awardContractdados)
                            {
                                if (!string.IsNullOrEmpty(item.ContractUniqueIdentifier))
                                {
                                    listLikes.Add(item.ContractUniqueIdentifier);
                                }
                            }

                            PagedList<GetLotNameThroughtAwardSupplierReportsByContractsUIQueryResultSet> AwardSupplierReportResult = AwardSupplierReportGenerated.Repository.GetLotNameThroughtAwardSupplierReportsByContractsUI(listLikes);

                            if (AwardSupplierReportResult != null && AwardSupplierReportResult.Count > 0)
                            {
                                EntityList<AwardContractDetail> chunkAwardContractDetailsDados = new EntityList<AwardContractDetail>();

                                foreach (var awardContractDetail in awardContractdados)
                                {
                                    // Matching is exact string equality. When several results
                                    // share an identifier, the first one wins, and each record
                                    // scans the full result list.
                                    GetLotNameThroughtAwardSupplierReportsByContractsUIQueryResultSet awardSupplierReportQueryResult = AwardSupplierReportResult.FirstOrDefault(x => x.ContractUniqueIdentifier == awardContractDetail.ContractUniqueIdentifier);

                                    // A record changes only when the match has both a lot name and
                                    // an identifier and the record's own LotName is still null or
                                    // empty, so a lot name already set is never overwritten.
                                    if (awardSupplierReportQueryResult != null && !string.IsNullOrEmpty(awardSupplierReportQueryResult.LotName) && !string.IsNullOrEmpty(awardSupplierReportQueryResult.ContractUniqueIdentifier) && string.IsNullOrEmpty(awardContractDetail.LotName))
                                    {
                                        tw.WriteLine(string.Format("AwardContractDetail id:{0} - ACD_ContractUniqueIdentifier:{1} - Returned_ContractUniqueIdentifier:{2} - LotName:{3} | {4}\n", awardContractDetail.Id, awardContractDetail.ContractUniqueIdentifier, awardSupplierReportQueryResult.ContractUniqueIdentifier, awardSupplierReportQueryResult.LotName, awardContractdados.TotalCount));
                                        awardContractDetail.LotName = awardSupplierReportQueryResult.LotName;

                                        //Adicionar Objeto na lista
                                        chunkAwardContractDetailsDados.Add(awardContractDetail);
                                    }
                                    else
                                    {
                                        tw.WriteLine(string.Format("AwardContractDetail id:{0} - not affected | {2}\n", awardContractDetail.Id, awardContractDetail.ContractUniqueIdentifier, awardContractdados.TotalCount));
                                    }
                                }

                                //Guardar na base de dados.
                                if (chunkAwardContractDetailsDados != null && chunkAwardContractDetailsDados.Count > 0)
                                {
                                    tw.WriteLine(string.Format("AwardContractDetail LotName Updater - Saving... - {0}\n", awardContractdados.TotalCount));
                                    // Only records changed in this chunk are saved. The writes
                                    // stay inside the ambient transaction until the scope
                                    // completes.
                                    AwardContractDetailGenerated.Repository.Save(chunkAwardContractDetailsDados);
                                }
                                else
                                {
                                    tw.WriteLine(string.Format("AwardContractDetail LotName Updater - No results to save - {0}\n", awardContractdados.TotalCount));
                                }
                            }
                            else
                            {
                                tw.WriteLine(string.Format("AwardContractDetail No Results to Update - {0}\n", awardContractdados.TotalCount));
                            }

                            // With chunkSize 1000 and logCounter 1, a totalLoaded of 1500 exceeds
                            // 1000, so logCounter becomes 2 and output moves to a file ending in
                            // Log2.txt. Only one step happens per chunk, so a jump to 3500 still
                            // reaches only 2.
                            if (totalLoaded > chunkSize * logCounter)
                            {
                                logCounter++;

                                tw.Flush();

                                // tw is a parameter, so only this method sees the new writer, and
                                // Main keeps writing to its own writer on the first log file.
                                tw = new CustomTextWriter(new TextWriter[] { Console.Out, CreateWriterInWorkingDirectory(" AwardContractDetail LotName Updater Log" + logCounter) });
                            }
                        }
                        else
                        {
                            // Reached for an empty chunk. No rotation check runs here, and the
                            // loop goes on while HasMoreEntities is true.
                            tw.WriteLine(string.Format("AwardContractDetail - No values to be updated - {0}\n", awardContractdados.TotalCount));
                        }
                    }
                    // totalLoaded is the sum of each fetched list's TotalCount, not the number of
                    // records saved.
                    tw.WriteLine(string.Format("Total Contract Notices Reference Updated - {0}\n", totalLoaded));

                    tw.Flush();
                }
                // Reached only when every chunk finished without throwing; the commit happens when
                // the scope is disposed just after.
                transactionScope.Complete();
            }
        }

        /// <summary>
        /// The folder comes from the LogsDirectory setting, with a fixed fallback path, not from
        /// the working directory.
        /// </summary>
        static TextWriter CreateWriterInWorkingDirectory(string fileName)
        {
            var migrationDirectory = ConfigurationManager.AppSettings["LogsDirectory"] != null ? ConfigurationManager.AppSettings["LogsDirectory"] : @"C:\MigrationFiles\Logs";

            if (!Directory.Exists(migrationDirectory))
            {
                Directory.CreateDirectory(migrationDirectory);
            }

            var fullFileName = Path.Combine(migrationDirectory, string.Format("{0}.txt", fileName));

            // Both branches give an empty file: CreateText creates or truncates it, and a
            // StreamWriter with append set to false overwrites an existing one.
            if (!File.Exists(fullFileName))
            {
                return File.CreateText(fullFileName);
            }

            return new StreamWriter(fullFileName, false);
        }
    }
}
