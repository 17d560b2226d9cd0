/*
 * Feeds result XML strings to XmlResult and checks what it exposes. These cover typed output
 * parameter rows from a RUNRESULT, error texts and record ids from failed DETAIL elements, and the
 * audit log state and its ordered messages from an INSERTUPDATERESULT.
 */
using XmlCommunicator;
using Xunit;

public class XmlResultTests
{
    [Fact]
    public void SuccessReadsOutputParams()
    {
        // The _x0020_ in the column name reads back as a space and the #1 suffix is dropped from
        // the table name. Values take their declared types, and IsNull="True" gives a null cell.
        var result = new XmlResult(
            "<RUNRESULT STATE=\"SUCCESS\"><OUTPUTPARAMS><Datastores><Datastore TableName=\"Params#1\">" +
            "<Definition><Columns><Column Name=\"cislo_x0020_subjektu\" DataType=\"int\"/><Column Name=\"cena\" DataType=\"decimal\"/>" +
            "<Column Name=\"nazev\" DataType=\"string\"/></Columns></Definition>" +
            "<DataRows><DataRow><cislo_x0020_subjektu>42</cislo_x0020_subjektu><cena>1.5</cena><nazev IsNull=\"True\"/></DataRow></DataRows>" +
            "</Datastore></Datastores></OUTPUTPARAMS></RUNRESULT>");

        Assert.Equal(XmlResult.ResultState.SUCCESS, result.STATE);
        Assert.Equal("Params", result.OutputParams.TableName);
        // The row count comes back as a string.
        Assert.Equal("1", result.OuputParamsRowCount);
        Assert.Equal(42, result.OutputParams.Rows[0]["cislo subjektu"]);
        Assert.Equal(1.5m, result.OutputParams.Rows[0]["cena"]);
        Assert.True(result.OutputParams.Rows[0].IsNull("nazev"));
        // A success with no detail leaves the message empty, not null.
        Assert.Equal("", result.Messages.message);
    }

    [Fact]
    public void ErrorReadsApplicationDetail()
    {
        // Each DETAIL level goes to its own text ending in CRLF. The application error message
        // also becomes Messages.message, while the system one does not.
        var result = new XmlResult(
            "<RUNRESULT STATE=\"FAIL\"><DETAIL LEVEL=\"APPLICATION\" errorMessage=\"Neznámý kód\">" +
            "<TEXT>kód 123</TEXT><RECORD SUBJECTID=\"42\"/></DETAIL>" +
            "<DETAIL LEVEL=\"SYSTEM\" errorMessage=\"sql\"/></RUNRESULT>");

        Assert.Equal(XmlResult.ResultState.FAIL, result.STATE);
        Assert.Equal("Neznámý kód\r\n", result.FailTextApp);
        Assert.Equal("kód 123\r\n", result.FailTextAppDetail);
        Assert.Equal("sql\r\n", result.FailTextSys);
        Assert.Equal("Neznámý kód\r\n", result.Messages.message);
        // Record ids are kept as strings, taken from SUBJECTID.
        Assert.Equal(new object[] { "42" }, result.Records.ToArray());
    }

    [Fact]
    public void AuditlogMessageShowsErrorsBeforeWarningsAndNoInfo()
    {
        // The audit log's state attribute feeds State, which is separate from STATE.
        var result = new XmlResult(
            "<INSERTUPDATERESULT STATE=\"SUCCESS\"><RESULTEDRECORDS><RECORD SUBJECTID=\"7\"/></RESULTEDRECORDS>" +
            "<auditlog id=\"3\" state=\"successWithWarning\">" +
            "<entry level=\"application\" severity=\"warning\"><text>W</text></entry>" +
            "<entry level=\"application\" severity=\"info\"><text>I</text></entry>" +
            "<entry level=\"application\" severity=\"error\"><text>E</text></entry></auditlog></INSERTUPDATERESULT>");

        Assert.Equal(XmlResult.AuditlogState.SuccessWithWarning, result.State);
        Assert.Equal(new object[] { "7" }, result.ResultedRecords.ToArray());
        // The error is listed before the warning even though the XML has the warning first. Each
        // line starts with a space, and the info entry is left out.
        Assert.Equal(" E\r\n W\r\n", result.Messages.message);
    }
}
