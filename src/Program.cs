/*
 * Reads journal lines from a file named on the command line and posts them to QuickBooks through
 * QBFC as a single journal entry. The arguments are, in order: the message-set argument, the file
 * path, the line count, the transaction date, a class name and, optionally, a company file. Each
 * line becomes a debit or credit with an account and an amount, all sharing one date and class.
 * Each checked failure shows a message box and exits with its own code from 1 to 5. Once a session
 * is open, failures also end the session and close the connection first.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using QBFC13Lib;

namespace QbookSLP
{
    class Program
    {
        static void Main(string[] args)
        {
            // check params for number of args
            if (args.Length < 5)
            {
                MessageBox.Show("ERROR: Invalid number of parameters. x86 v2", "Hmm, Something's missing...");
                Environment.Exit(1);
            }

            // assign params
            string msgset = args[0];
            string li_file = args[1];
            // A non-numeric count leaves li_count at 0, so it falls into the empty-list exit
            // below.
            Int32.TryParse(args[2], out Int32 li_count);

            // exit if journal entry list is empty
            if (li_count == 0)
            {
                MessageBox.Show("ERROR: Journal entry list is empty.", "Hmm, Something's missing...");
                Environment.Exit(2);
            }

            // Convert.ToDateTime uses the current culture and throws on bad input, which nothing
            // here catches.
            DateTime b_date = Convert.ToDateTime(args[3]);
            string cl_ref = args[4];
            // The literal "None" means no class, and null makes the posting loop skip ClassRef.
            if (cl_ref == "None")
            {
                cl_ref = null;
            }

            // declare variables
            var dr_cr = new Int16[li_count];
            var gl_amt = new double[li_count];
            var gl_acct = new string[li_count];
            // Only the first li_count lines are used, so a file with fewer lines throws here in
            // the loop.
            var lines = File.ReadAllLines(li_file, System.Text.Encoding.UTF8);
            string ln = "";
            string num = "";
            string last = "";

            // get data from file
            for (int i = 0; i < li_count; i++) // count # of journal entries
            {
                // Each line is type~amount~account. Type 2 is a credit, and any other type,
                // including an unparsable one left at 0, is a debit.
                var arr = lines[i].Split('~');
                Int16.TryParse(arr[0], out dr_cr[i]);
                ln = arr[1];
                //figure out if it's negative
                last = ln.Substring(9, 1);
                if (last == "-")
                {
                    num = last + ln.Substring(0, 7) + "." + ln.Substring(7, 2);
                }
                else
                {
                    num = ln.Substring(0, 7) + "." + ln.Substring(7, 2);
                }
                // The invariant culture keeps '.' as the decimal point, and a failed parse leaves
                // the amount at 0.
                double.TryParse(num, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out gl_amt[i]);
                gl_acct[i] = arr[2].TrimEnd();
            }

            // declare them
            QBSessionManager sessionManager;
            IMsgSetRequest requestMsgSet;
            IJournalEntryAdd journalEntryAdd;
            IORJournalLineList journalLines;

            // init QBFC
            sessionManager = new QBSessionManager();

            // open QBFC
            sessionManager.OpenConnection("1234", "Bookstore Manager Software");
            try
            {
                var connectionMode = ENOpenMode.omSingleUser;

                // A sixth argument is passed as the company file; otherwise null is passed.
                if (args.Length == 6)
                {
                    sessionManager.BeginSession(args[5], connectionMode);
                }
                else
                {
                    sessionManager.BeginSession(null, connectionMode);
                }

            }

            catch (Exception)
            {
                MessageBox.Show("ERROR: QuickBooks is not open.", "Yikes!");
                sessionManager.CloseConnection();
                Environment.Exit(3);
            }

            // request
            requestMsgSet = sessionManager.CreateMsgSetRequest(msgset, 2, 0);
            journalEntryAdd = requestMsgSet.AppendJournalEntryAddRq();
            journalLines = journalEntryAdd.ORJournalLineList;

            for (int i = 0; i < li_count; i++)
            {
                var journalLine = journalLines.Append();
                if (dr_cr[i] == 2) // credit
                {
                    var glCredit = journalLine.JournalCreditLine;
                    glCredit.TxnLineID.SetEmpty();
                    glCredit.AccountRef.FullName.SetValue(gl_acct[i]);
                    glCredit.Amount.SetValue(gl_amt[i]);
                    if (cl_ref != null)
                    {
                        glCredit.ClassRef.FullName.SetValue(cl_ref);
                    }
                }

                else // debit
                {
                    var glDebit = journalLine.JournalDebitLine;
                    glDebit.TxnLineID.SetEmpty();
                    glDebit.AccountRef.FullName.SetValue(gl_acct[i]);
                    glDebit.Amount.SetValue(gl_amt[i]);
                    if (cl_ref != null)
                    {
                        glDebit.ClassRef.FullName.SetValue(cl_ref);
                    }
                }
            }

            journalEntryAdd.TxnDate.SetValue(b_date);
            // Every entry gets the fixed reference number "SLP".
            journalEntryAdd.RefNumber.SetValue("SLP");
            try
            {
                // Only one request was appended, so only response 0 is checked, by comparing its
                // status text to "Status OK".
                string stat = sessionManager.DoRequests(requestMsgSet).ResponseList.GetAt(0).StatusMessage;
                if (stat != "Status OK")
                {
                    MessageBox.Show(stat, "Something went wrong.");
                    sessionManager.EndSession();
                    sessionManager.CloseConnection();
                    Environment.Exit(4);
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Yikes!");
                sessionManager.EndSession();
                sessionManager.CloseConnection();
                Environment.Exit(5);
            }

            // Success path: end the session and close the connection before exiting with code 0.
            sessionManager.EndSession();
            sessionManager.CloseConnection();
            Environment.Exit(0);

        }
    }
}
