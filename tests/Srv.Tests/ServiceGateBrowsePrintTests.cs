/*
 * Feeds BROWSE and PRINT request XML straight into ServiceGateServer.Process, with no network, and
 * reads the answers with the client's response classes. The constructor resets Host and clears the
 * static Printed list, which would otherwise keep entries from earlier tests.
 */
using System.Data;
using System.Linq;
using NorisHost;
using XmlCommunicator;
using Xunit;

namespace Srv.Tests
{
    /// <summary>The BROWSE and PRINT requests of the client library 002 through the host stand-in's ServiceGate.</summary>
    public class ServiceGateBrowsePrintTests
    {
        public ServiceGateBrowsePrintTests()
        {
            Host.Reset();
            ServiceGateServer.Printed.Clear();
        }

        [Fact]
        public void BrowseOfATemplateAnswersItsRegisteredRowsThatTheRowFilterKeeps()
        {
            // Template 22318 in folder 22264 has three rows. Only row 1 has uzivatel 7 and stav N,
            // so both filter items together keep exactly one row.
            Registration.ReadLines(new[] { "sql browse template 22318 folder 22264", "columns cislo,int,uzivatel,int,stav,string,wms_zprava,string",
                "row 1|7|N|Doplňte pozici A", "row 2|8|N|Jiný uživatel", "row 3|7|A|Přečtená" });
            BrowseRequest request = new BrowseRequest(22264, BrowseLookUp.Browse, new BrowseID(BrowseType.Table, 22318));
            request.RowFilter.RowFilterItems.Add(new RowFilterItem("uzivatel", new CompareFilterCondition(CompareOperator.Equal, 7)));
            request.RowFilter.RowFilterItems.Add(new RowFilterItem("stav", new CompareFilterCondition(CompareOperator.Equal, "N")));

            BrowseResponse response = new BrowseResponse();
            response.ReadXml(ServiceGateServer.Process(request.GetXML()));

            Assert.Equal(1, response.rowsInfo.RowCount);
            Assert.Equal("Doplňte pozici A", Assert.Single(response.Table.Rows.Cast<DataRow>())["wms_zprava"]);
        }

        [Fact]
        public void PrintIsRecordedAndAnsweredAsPrinted()
        {
            XmlPrintArgs args = new XmlPrintArgs { Sablona = 22600, PrinterName = "LBL1", Copies = 2 };
            // One record, 6101, of class 161. The expected Printed line below spells out template,
            // class, records, printer and the copy count as x2.
            args.AddRecords(161, new[] { 6101 });

            XmlResult result = new XmlResult(ServiceGateServer.Process(new XmlPrint(args).GetXML()));

            Assert.Equal(XmlResult.ResultState.SUCCESS, result.STATE);
            Assert.Equal("report 22600 of class 161 records 6101 to printer LBL1 x2", Assert.Single(ServiceGateServer.Printed));
        }
    }
}
