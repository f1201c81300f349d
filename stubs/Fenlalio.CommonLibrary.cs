// Stand-in for the maker's common library (Fenlalio.CommonLibrary), which no registry serves.
// It holds only the members that src/ calls. BusinessTransaction is a plain stand-in: persisting
// business transaction logs is the maker's library's work and is not done here.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;

namespace Fenlalio.CommonLibrary.Entities
{
    /// <summary>
    /// A list of entities read in one page, with what the query knows beyond that page.
    /// </summary>
    public class EntityList<T> : List<T>
    {
        public bool HasMoreEntities { get; set; }

        public int? TotalCount { get; set; }
    }

    /// <summary>
    /// A list of query result rows.
    /// </summary>
    public class PagedList<T> : List<T>
    {
    }
}

namespace Fenlalio.CommonLibrary.Collections
{
    /// <summary>
    /// A list of strings that a query takes as its argument.
    /// </summary>
    public class StringListDataRecord : List<string>
    {
    }
}

namespace Fenlalio.CommonLibrary.BusinessTransactions
{
    public class ApplicationInfo
    {
        public string ClientApplicationName { get; set; }

        public DateTime ClientApplicationDateTime { get; set; }
    }

    public class SessionInfo
    {
        public string ResponsibleUser { get; set; }

        public string LoggedCompanyCode { get; set; }

        public string CultureCode { get; set; }
    }

    public class ProcessInfo
    {
    }

    /// <summary>
    /// Marks one business operation on an entity, from its creation to Dispose. A plain stand-in:
    /// it keeps no context and persists no log.
    /// </summary>
    public class BusinessTransaction : IDisposable
    {
        /// <summary>
        /// Whether business transactions persist their log; a process wide setting.
        /// </summary>
        public static bool PersistLog { get; set; } = true;

        public BusinessTransaction(string entity, ApplicationInfo application, SessionInfo session, ProcessInfo process, bool persistTransactionLog)
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace Fenlalio.CommonLibrary.Common
{
    public static class CommonSettings
    {
        /// <summary>
        /// The ApplicationName app setting.
        /// </summary>
        public static string ApplicationName
        {
            get
            {
                return ConfigurationManager.AppSettings["ApplicationName"];
            }
        }
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// The type and message of the exception and of each inner exception, one line each, then
        /// the stack trace of the outer one.
        /// </summary>
        public static string GetAllMessagesAndStackTrace(this Exception exception)
        {
            var text = new StringBuilder();
            for (var current = exception; current != null; current = current.InnerException)
            {
                text.AppendLine(string.Format("{0}: {1}", current.GetType().FullName, current.Message));
            }
            text.Append(exception.StackTrace);
            return text.ToString();
        }
    }
}
