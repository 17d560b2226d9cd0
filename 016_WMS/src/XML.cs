/*
 * Sends requests to the server over the shared connector XC and turns the replies into return
 * values and user messages. Connect builds XC. RunFunction, InsertUpdate, Delete and Print go
 * through _ProcessMessage, while ProcessBrowse and GetActiveServer repeat the same loop. Every
 * call keeps the WinCE idle timer reset, retries recognised connection errors while the Progress
 * allows another step, and rethrows anything else. InsertUpdate and Delete send their data as user
 * data of fixed server functions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Base;
using Base.Progresses;
using Base.Trace;
using XmlCommunicator;

namespace WMS
{
    static class XML
    {
        #region "Static"
        /// <summary>
        /// Passed to each Progress created for a request.
        /// </summary>
        private static int _ConnectionTimeout = 30; // sekundy
        /// <summary>
        /// Passed to progress.NextStep before each retry of a connection error.
        /// </summary>
        private static int _ConnectionDelay = 5; // sekundy

        /// <summary>
        /// Shared by every request and replaced only by Connect, so requests depend on Connect
        /// having run first.
        /// </summary>
        public static XmlConnector XC;

        public static bool RunFunction(XMLRunArgs args, out XmlResult result)
        {
            XmlRun msg = new XmlRun(args);
            // The flags in args decide whether success and warning messages are shown.
            return _ProcessMessage(msg, out result, args.SupressSuccessMsg, args.SupressWarningMsg);
        }

        public static bool InsertUpdate(Record record, out ArrayList zaznamy)
           => InsertUpdate(ToList(record), null, out zaznamy);

        /// <summary>
        /// Needs at least one record, because the class id is read from the first record; an empty
        /// list throws.
        /// </summary>
        public static bool InsertUpdate(IEnumerable<Record> records, DataTable serialNumbers, out ArrayList zaznamy)
        {
            XmlInsertUpdate msg = new XmlInsertUpdate();
            msg.Records.AddRange(records);
            // Serialising the XML text as a string wraps it in a string element with its markup
            // escaped, so it travels as one value in "message".
            XmlSerializer ser = new XmlSerializer(typeof(string));
            StringBuilder builder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(builder, XmlRequest.GetXmlWriterSettings()))
            {
                ser.Serialize(writer, msg.GetXML());
            }

            XMLRunArgs xmlRunArgs = new XMLRunArgs(22809, 13);
            UserDataParams param = new UserDataParams();
            param.AddParameter("trida", msg.Records[0].ClassID);
            param.AddParameter("message", builder.ToString());
            xmlRunArgs.UserData.Add(param);
            if (serialNumbers != null)
                xmlRunArgs.UserData.Add(serialNumbers);

            XmlResult result;
            // Uses the default flags (success message suppressed, warnings shown). If the call
            // throws, zaznamy is never assigned and the exception propagates.
            bool retVal = _ProcessMessage(new XmlRun(xmlRunArgs), out result);
            zaznamy = result.ResultedRecords;
            return retVal;
        }

        /// <summary>
        /// Any exception is reported and turned into false, whereas RunFunction lets exceptions
        /// propagate.
        /// </summary>
        public static bool Print(XmlPrintArgs args)
        {
            XmlPrint p = new XmlPrint(args);
            try
            {
                XmlResult r;
                return _ProcessMessage(p, out r);
            }
            catch (Exception err)
            {
                Globals.CatchEx(err, null);
                return false;
            }
        }

        public static bool Delete(Record record)
        {
            return Delete(ToList(record));
        }

        public static bool Delete(IEnumerable<Record> records) {
            bool retVal = false;
            using (Others.Trace.CreateScope("Delete", nameof(XML)))
            {
                try
                {
                    XmlResult r;
                    // The table gets one row per record, holding its class and id; an empty list
                    // sends an empty table.
                    DataTable t = new DataTable("delete");
                    t.TableName = "delete"; // Pojmenuju tabulku, aby se na serveru vedelo co delat
                    t.Columns.Add(new DataColumn("trida", typeof(int)));
                    t.Columns.Add(new DataColumn("zaznam", typeof(int)));

                    foreach (Record record in records) {
                        DataRow row = t.NewRow();
                        row["trida"] = record.ClassID;
                        row["zaznam"] = record.SubjectID;
                        t.Rows.Add(row);
                    }

                    retVal = _ProcessMessage(new XmlRun(new XMLRunArgs(22812, 13) {
                        UserData = { t }
                    }), out r);
                }
                catch (Exception err)
                {
                    // Errors are reported here, so callers see only false.
                    Globals.CatchEx(err, null);
                    retVal = false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Default flags: the success message is suppressed and warnings are shown.
        /// </summary>
        static bool _ProcessMessage(XmlRequest Message, out XmlResult result)
        {
            return _ProcessMessage(Message, out result, true, false);
        }

        public static List<Record> ToList(Record record)
            => new List<Record>() { record };

        /// <summary>
        /// The timer calls this every 30 seconds during a request. On other platforms it does
        /// nothing, and failures of the native call are ignored.
        /// </summary>
        private static void _SystemIdleTimerReset(object stateInfo) {
            // Refreshing Timer
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                try
                {
                    Base.ExternalFunctions.Coredll.SystemIdleTimerReset();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Sends the request, retrying connection errors, and then maps the result. A STATE other
        /// than DataOK throws UnsuccessfulXmlDataException. With DataOK, Information, Warning and
        /// Question return true, while Error and any unlisted state return false. Example: a
        /// Warning with supressWarningMsg false shows the detail dialog and still returns true.
        /// </summary>
        static bool _ProcessMessage(XmlRequest Message, out XmlResult r, bool supressSuccessMsg, bool supressWarningMsg)
        {
            // Timer for reseting SystemIdle
            using (System.Threading.Timer systemIdleTimer = new System.Threading.Timer(_SystemIdleTimerReset, null, 0, 30 * 1000))
            {
                // The timer's due time of 0 fires it at once, then every 30 000 ms until the using
                // block disposes it.
                using (TraceScope ts = Others.Trace.CreateScope(nameof(_ProcessMessage), Message))
                {
                    using (IProgress progress = new Progress(_ConnectionTimeout, "Vykonání XML zprávy"))
                    {
                        while (true)
                        {
                            try
                            {
                                r = Message.Process(XC);
                                ts.SetEndInfo("Result State: {0}", r.STATE);
                                break;
                            }
                            catch (Exception err)
                            {
                                // Only connection errors are retried, each time after
                                // progress.NextStep with _ConnectionDelay. When NextStep returns
                                // false, or for any other error, the exception is rethrown.
                                if (_IsConnectError(err))
                                {
                                    if (progress.NextStep(err.Message, _ConnectionDelay))
                                        continue;
                                    throw err;
                                }
                                throw err;
                            }
                        }
                    }
                }
            }
            bool retVal = false;
            if (r.STATE == XmlResult.ResultState.DataOK)
            {
                switch (r.State)
                {
                    case XmlResult.AuditlogState.Information:
                        retVal = true;

                        if (!supressSuccessMsg)
                            Base.Message.Info("Funkce proběhla úspěšně.");
                        break;
                    case XmlResult.AuditlogState.Warning:
                    case XmlResult.AuditlogState.Question:
                        retVal = true;
                        if (!supressWarningMsg)
                            Base.Message.DetailWarning(r.Messages.message, r.Messages.Detail);
                        break;
                    case XmlResult.AuditlogState.Error:
                        Base.Message.DetailError(r.Messages.message, r.Messages.Detail);
                        break;
                }
            }
            else
                throw new XmlCommunicator.XmlCommunicator.UnsuccessfulXmlDataException(r.Messages.message, r.Messages.Detail, null);
            return retVal;
        }

        /// <summary>
        /// Walks the exception and then its InnerException chain, returning true at the first
        /// exception of exactly type WebException whose message starts with one of the four texts.
        /// It returns false once the chain ends, so an outer exception wrapping such a WebException
        /// still counts.
        /// </summary>
        static bool _IsConnectError(Exception exc)
        {
            Exception ex = exc;
            while (true)
            {
                string str = ex.Message;
                if (ex.GetType() == typeof(System.Net.WebException) &&
                    (str.StartsWith("Unable to connect to the remote server") ||
                    str.StartsWith("Unable to read data from the transport connection") ||
                    str.StartsWith("The remote name could not be resolved") ||
                    str.StartsWith("Could not establish connection to network")))
                    return true;
                if (ex.InnerException != null)
                    ex = ex.InnerException;
                else
                    return false;
            }
        }

        public static BrowseResponse ProcessBrowse(BrowseRequest browseRequest)
        {
            BrowseResponse res = new BrowseResponse();

            // Timer for reseting SystemIdle
            using (System.Threading.Timer systemIdleTimer = new System.Threading.Timer(_SystemIdleTimerReset, null, 0, 30 * 1000))
            {
                using (TraceScope ts = Others.Trace.CreateScope(nameof(ProcessBrowse), nameof(XML)))
                {
                    using (IProgress progress = new Progress(_ConnectionTimeout, "Získávání dat přes XML Browse."))
                    {
                        while (true)
                        {
                            try
                            {
                                // The reply's raw XML is loaded into the response; a failed read
                                // that is not a connection error propagates.
                                res.ReadXml(browseRequest.Process(XC).RawXML);
                                break;
                            }
                            catch (Exception err)
                            {
                                if (_IsConnectError(err))
                                {
                                    if (progress.NextStep(err.Message, _ConnectionDelay))
                                        continue;
                                    throw err;
                                }
                                throw err;
                            }
                        }
                    }
                }
            }
            return res;
        }

        public static string GetActiveServer(string url)
        {
            string ret = "";
            // Timer for reseting SystemIdle
            using (System.Threading.Timer systemIdleTimer = new System.Threading.Timer(_SystemIdleTimerReset, null, 0, 30 * 1000))
            {
                using (TraceScope ts = Others.Trace.CreateScope(nameof(GetActiveServer), nameof(XML)))
                {
                    using (IProgress progress = new Progress(_ConnectionTimeout, "Zjišťování aktivního serveru"))
                    {
                        while (true)
                        {
                            try
                            {
                                using (Others.Trace.CreateScope(nameof(GetActiveServer), nameof(XmlConnector)))
                                {
                                    // ret is set only by a successful call, and every failure
                                    // leaves by an exception, so the returned value always comes
                                    // from XmlConnector.GetActiveServer.
                                    ret = XmlConnector.GetActiveServer(url);
                                }
                                break;
                            }
                            catch (Exception err)
                            {
                                if (_IsConnectError(err))
                                {
                                    if (progress.NextStep(err.Message, _ConnectionDelay))
                                        continue;
                                    throw err;
                                }
                                throw err;
                            }
                        }
                    }
                }
            }
            return ret;
        }

        public static void Connect(string login, string password, string language)
        {
            // Timer for reseting SystemIdle
            using (System.Threading.Timer systemIdleTimer = new System.Threading.Timer(_SystemIdleTimerReset, null, 0, 30 * 1000))
            {
                using (TraceScope ts = Others.Trace.CreateScope(nameof(Connect), nameof(XML)))
                {
                    using (IProgress progress = new Progress(_ConnectionTimeout, "Pokus o připojení"))
                    {
                        while (true)
                        {
                            try
                            {
                                // Every attempt, retries included, first disconnects and drops the
                                // previous connector.
                                if (XC != null)
                                {
                                    XC.Disconnect();
                                    XC = null;
                                }
                                // The server address and profile come from Cache; only the
                                // credentials and language come from the caller.
                                XC = new XmlConnector(Cache.Config_UrlWs, Cache.Config_Profil, login, password, language);
                                XC.Connect();
                                break;
                            }
                            catch (Exception err)
                            {
                                if (_IsConnectError(err))
                                {
                                    if (progress.NextStep(err.Message, _ConnectionDelay))
                                        continue;
                                    throw err;
                                }
                                throw err;
                            }
                        }
                    }

                }
            }
        }

        public static FilterCondition Convert2FilterCondition(ColumnFilterItem cInfo)
        {
            return Convert2FilterCondition(cInfo.Operator, cInfo.FilterValue);
        }

        /// <summary>
        /// Maps each listed operator to a compare or like condition with the same value; any other
        /// operator returns null.
        /// </summary>
        public static FilterCondition Convert2FilterCondition(FilterOperator Operator, object FilterValue)
        {
            FilterCondition cond = null;
            switch (Operator)
            {
                case FilterOperator.EkvivalentniOperator:
                    cond = new CompareFilterCondition(CompareOperator.Equal, FilterValue);
                    break;
                case FilterOperator.NaprostoNeEkvivalentniOperator:
                    cond = new CompareFilterCondition(CompareOperator.NotEqual, FilterValue);
                    break;
                case FilterOperator.MenoSiRovnoOperator:
                    cond = new CompareFilterCondition(CompareOperator.LesserOrEqual, FilterValue);
                    break;
                case FilterOperator.MenoOperator:
                    cond = new CompareFilterCondition(CompareOperator.Lesser, FilterValue);
                    break;
                case FilterOperator.VetsiSiRovnoOperator:
                    cond = new CompareFilterCondition(CompareOperator.GreaterOrEqual, FilterValue);
                    break;
                case FilterOperator.VetsiOperator:
                    cond = new CompareFilterCondition(CompareOperator.Greater, FilterValue);
                    break;
                case FilterOperator.ObsahujeOperator:
                    cond = new LikeFilterCondition(LikeOperator.Contains, FilterValue);
                    break;
                case FilterOperator.NeobsahujeOperator:
                    cond = new LikeFilterCondition(LikeOperator.NotContains, FilterValue);
                    break;
                case FilterOperator.ZacinaOperator:
                    cond = new LikeFilterCondition(LikeOperator.Begin, FilterValue);
                    break;
                case FilterOperator.NezacinaOperator:
                    cond = new LikeFilterCondition(LikeOperator.NotBegin, FilterValue);
                    break;
            }
            return cond;
        }

        #endregion
    }
}
