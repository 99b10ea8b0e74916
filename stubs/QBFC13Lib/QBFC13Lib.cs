// Stand-in for Intuit's QBFC13 library and the QuickBooks Desktop behind it, which can't be had
// here. Only the members that QbookSLP calls. The "company file" is a plain text file: each journal
// line that is accepted is appended to it as date, ref number, Debit or Credit, account, amount and
// class, tab-separated.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace QBFC13Lib
{
    /// <summary>
    /// Imitates a QBFC session that adds journal entries: DoRequests rejects an entry whose lines
    /// lack an account or whose debits and credits, rounded to cents, differ, and otherwise appends
    /// each line, tab-separated, to the text file that BeginSession opened.
    /// </summary>
    public enum ENOpenMode { omSingleUser }

    public class QBSessionManager
    {
        string companyFile;

        /// <summary>
        /// Empty in this stub, whereas real QBFC opens a connection to QuickBooks here.
        /// </summary>
        public void OpenConnection(string appID, string appName) { }

        // A null path means the file QuickBooks has open, which QB_COMPANY_FILE names.
        public void BeginSession(string qbFile, ENOpenMode openMode)
        {
            var path = qbFile ?? Environment.GetEnvironmentVariable("QB_COMPANY_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new InvalidOperationException("Could not open the company file: " + path);
            companyFile = path;
        }

        /// <summary>
        /// The country and version arguments are ignored here, whereas real QBFC uses them to set
        /// the qbXML version of the request.
        /// </summary>
        public IMsgSetRequest CreateMsgSetRequest(string country, short majorVersion, short minorVersion)
        {
            return new MsgSetRequest();
        }

        public MsgSetResponse DoRequests(IMsgSetRequest request)
        {
            var response = new MsgSetResponse();
            foreach (var entry in ((MsgSetRequest)request).Entries)
                response.ResponseList.Add(new Response { StatusMessage = Add(entry) });
            return response;
        }

        string Add(JournalEntryAdd entry)
        {
            var lines = entry.ORJournalLineList.Select(l => l.Line).ToList();
            if (lines.Any(l => string.IsNullOrWhiteSpace(l.AccountRef.FullName.Value)))
                return "A journal line names no account.";
            if (lines.Sum(l => l.Cents * (l.Kind == "Debit" ? 1 : -1)) != 0)
                return "Transaction not in balance: the debits and the credits differ.";
            File.AppendAllLines(companyFile, lines.Select(l => string.Join("\t",
                entry.TxnDate.Value.ToString("yyyy-MM-dd"), entry.RefNumber.Value, l.Kind,
                l.AccountRef.FullName.Value, (l.Cents / 100m).ToString("0.00", CultureInfo.InvariantCulture),
                l.ClassRef.FullName.Value)));
            return "Status OK";
        }

        public void EndSession() { companyFile = null; }

        public void CloseConnection() { }
    }

    public interface IMsgSetRequest
    {
        IJournalEntryAdd AppendJournalEntryAddRq();
    }

    public interface IJournalEntryAdd
    {
        IORJournalLineList ORJournalLineList { get; }
        Field<DateTime> TxnDate { get; }
        Field<string> RefNumber { get; }
    }

    public interface IORJournalLineList
    {
        ORJournalLine Append();
    }

    class MsgSetRequest : IMsgSetRequest
    {
        public List<JournalEntryAdd> Entries = new List<JournalEntryAdd>();

        public IJournalEntryAdd AppendJournalEntryAddRq()
        {
            var entry = new JournalEntryAdd();
            Entries.Add(entry);
            return entry;
        }
    }

    class JournalEntryAdd : IJournalEntryAdd
    {
        public ORJournalLineList ORJournalLineList { get; } = new ORJournalLineList();
        IORJournalLineList IJournalEntryAdd.ORJournalLineList => ORJournalLineList;
        public Field<DateTime> TxnDate { get; } = new Field<DateTime>();
        public Field<string> RefNumber { get; } = new Field<string>();
    }

    class ORJournalLineList : List<ORJournalLine>, IORJournalLineList
    {
        public ORJournalLine Append()
        {
            var line = new ORJournalLine();
            Add(line);
            return line;
        }
    }

    // Reaching for the debit or the credit line makes the line that kind.
    public class ORJournalLine
    {
        internal JournalLine Line;
        public JournalLine JournalDebitLine => Line ?? (Line = new JournalLine { Kind = "Debit" });
        public JournalLine JournalCreditLine => Line ?? (Line = new JournalLine { Kind = "Credit" });
    }

    public class JournalLine
    {
        internal string Kind;
        public Field<string> TxnLineID { get; } = new Field<string>();
        public Ref AccountRef { get; } = new Ref();
        public Ref ClassRef { get; } = new Ref();
        public Field<double> Amount { get; } = new Field<double>();
        internal long Cents => (long)Math.Round(Amount.Value * 100, MidpointRounding.AwayFromZero);
    }

    public class Ref
    {
        public Field<string> FullName { get; } = new Field<string>();
    }

    public class Field<T>
    {
        public T Value { get; private set; }
        public void SetValue(T value) { Value = value; }
        public void SetEmpty() { Value = default(T); }
    }

    public class MsgSetResponse
    {
        public ResponseList ResponseList { get; } = new ResponseList();
    }

    public class ResponseList : List<Response>
    {
        public Response GetAt(int index) => this[index];
    }

    public class Response
    {
        public string StatusMessage { get; set; }
    }
}
