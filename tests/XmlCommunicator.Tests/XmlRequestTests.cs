/*
 * Tests of the XmlCommunicator request builders serialize each request through GetXML, load the
 * result into an XmlDocument and check it with XPath. Xml does the loading and At reads one node;
 * At returns null when nothing matches, so absent parts can be asserted as null. The cases cover
 * run, browse with filters, insert/update, delete and print requests. They also cover the refusal
 * of a browse by id without an id, and the removal of characters that XML cannot carry.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Xml;
using XmlCommunicator;
using Xunit;
using Record = XmlCommunicator.Record;
using Attribute = XmlCommunicator.Attribute;

public class XmlRequestTests
{
    static XmlDocument Xml(XmlRequest request)
    {
        var doc = new XmlDocument();
        doc.LoadXml(request.GetXML());
        return doc;
    }

    /// <summary>
    /// The ?. operator turns a missing node into null instead of a NullReferenceException.
    /// </summary>
    static string At(XmlDocument doc, string xpath) => doc.SelectSingleNode(xpath)?.InnerText;

    [Fact]
    public void RunCarriesFunctionParametersRecordsAndUserDataInvariantOfCulture()
    {
        var culture = Thread.CurrentThread.CurrentCulture;
        // cs-CZ uses a comma as its decimal separator, so the '12.5' and '3.25' checks prove that
        // numbers are written culture-invariantly. The finally block restores the culture.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("cs-CZ");
        try
        {
            var args = new XMLRunArgs(22684, 22264) { FunctionName = "GetData" };
            args.SubjectID.Add(42);
            args.Parametry.Add("code", "userinfo");
            args.Parametry.Add("mnozstvi", 12.5m);
            var table = new DataTable("polozky");
            table.Columns.Add("kod", typeof(string));
            table.Columns.Add("cena", typeof(decimal));
            table.Columns.Add("datum", typeof(DateTime));
            // The kod value holds U+0001 and datum is DBNull. The first must come out as 'AB', and
            // the second as no element at all.
            table.Rows.Add("A\u0001B", 3.25m, DBNull.Value);
            args.UserData.Add(table);
            var doc = Xml(new XmlRun(args));

            // The constructor takes the function id first and the class id second, so 22684 lands
            // in FUNCTIONID and 22264 in CLASSID.
            Assert.Equal("22264", At(doc, "/RUN/@CLASSID"));
            Assert.Equal("22684", At(doc, "/RUN/@FUNCTIONID"));
            Assert.Equal("GetData", At(doc, "/RUN/@FUNCTIONNAME"));
            // Each Parametry entry becomes an attribute of RUN named by its key.
            Assert.Equal("userinfo", At(doc, "/RUN/@code"));
            Assert.Equal("12.5", At(doc, "/RUN/@mnozstvi"));
            // Each SubjectID entry becomes a RECORD child that carries the run's class id.
            Assert.Equal("42", At(doc, "/RUN/RECORD[@CLASSID='22264']/@SUBJECTID"));
            var store = "/RUN/USERDATA/Datastores/Datastore[@TableName='polozky']";
            Assert.Equal("AB", At(doc, store + "/DataRows/DataRow/kod"));
            Assert.Equal("3.25", At(doc, store + "/DataRows/DataRow/cena"));
            Assert.Null(doc.SelectSingleNode(store + "/DataRows/DataRow/datum"));
        }
        finally { Thread.CurrentThread.CurrentCulture = culture; }
    }

    [Fact]
    public void RunLeavesOutAParameterWithoutValue()
    {
        var args = new XMLRunArgs(22684, 22264);
        args.Parametry.Add("poznamka", null);
        args.Parametry.Add("code", "userinfo");
        var doc = Xml(new XmlRun(args));

        // A null-valued parameter leaves no attribute at all, while the other parameters are still
        // written.
        Assert.Null(doc.SelectSingleNode("/RUN/@poznamka"));
        Assert.Equal("userinfo", At(doc, "/RUN/@code"));
    }

    [Fact]
    public void BrowseCarriesListBoundsFiltersAndSortButNoRecords()
    {
        var browse = new BrowseRequest(100, BrowseLookUp.IdDefined, new BrowseID(BrowseType.Template, 7));
        browse.Filter = new BigFilter(5);
        browse.RowFilter.RowFilterItems.Add(new RowFilterItem("nazev", new LikeFilterCondition(LikeOperator.StartsWith, "AB")));
        // Two row-filter items are added but Assert.Single expects one, so the default
        // CompareFilterCondition on kod must not be written.
        browse.RowFilter.RowFilterItems.Add(new RowFilterItem("kod", new CompareFilterCondition()));
        browse.SortOrder = new SortOrder();
        browse.SortOrder.BrowseSortColumns.Add(new SortColumn("nazev", SortDirection.Ascending));
        browse.AHFilter = new AdHocFilter(100, 211);
        browse.AHFilter.NewRelation(1, 12, 1467, RelationSide.Left);
        browse.AHFilter.AddFilterAttribute(1, 12, AHRowType.Master, "cislo_subjektu", AHOperator.equal, 9, null);
        // This record must not be written, because browse output carries no RECORD element.
        browse.Records.Add(new Record(211, 1));
        var doc = Xml(browse);

        Assert.Equal("100", At(doc, "/BROWSE/@folderId"));
        // Enum values are written in lower case: IdDefined becomes idDefined, Template becomes
        // template and Ascending becomes asc.
        Assert.Equal("idDefined", At(doc, "/BROWSE/@browseLookup"));
        Assert.Equal("template", At(doc, "/BROWSE/browseId/@type"));
        Assert.Equal("5", At(doc, "/BROWSE/FILTER/@FILTERID"));
        Assert.Single(doc.SelectNodes("/BROWSE/rowFilter/items/item"));
        Assert.Equal("StartsWith", At(doc, "/BROWSE/rowFilter/items/item[column/@name='nazev']/likeCondition/@operator"));
        Assert.Equal("asc", At(doc, "/BROWSE/sortOrder/sortColumns/sortColumn[@columnName='nazev']/@direction"));
        // The ad hoc filter is written as a FILTER for folder 100 whose definition carries class
        // 211. Relation 1467 of entity 1 (class 12) and the cislo_subjektu comparison with 9 are
        // nested under it.
        var definition = "/BROWSE/FILTER[@FOLDERID='100']/definition[@classId='211']";
        Assert.Equal("left", At(doc, definition + "/entities/entity[@id='1'][@classId='12']/relation[@id='1467']/@side"));
        Assert.Equal("9", At(doc, definition + "/items/item[@entityId='1'][attribute/@name='cislo_subjektu']/compareCondition[@operator='equal']/valueToCompare"));
        Assert.Null(doc.SelectSingleNode("//RECORD"));
    }

    [Fact]
    public void InsertUpdateCarriesRecordAttributesRelationsAndSlaves()
    {
        var record = new Record(22264, 42) { FolderID = 3 };
        record.Attributes.Add(new Attribute("poznamka", "text", true));
        record.Relations.Add(new Relation(1467, RelationSide.Right, false, 12, 0, 9));
        var slaves = new Slaves(SlavesAction.Insert);
        var slave = new Slave();
        slave.Attributes.Add(new Attribute("mnozstvi", "2", false));
        slaves.Entries.Add(slave);
        var request = new XmlInsertUpdate();
        // AddSlavesToRecord takes the record by ref and attaches the slaves before the record is
        // added to Records.
        request.AddSlavesToRecord(ref record, slaves);
        request.Records.Add(record);
        var doc = Xml(request);

        var rec = "/INSERTUPDATE/RECORD[@CLASSID='22264'][@SUBJECTID='42'][@FOLDERID='3']";
        Assert.Equal("text", At(doc, rec + "/ATTRIBUTE[@name='poznamka'][@triggerItemChangeEvents='true']"));
        // RelationSide.Right is written as ORIENTATION='R', and the related record (class 12,
        // subject 9) is nested inside RELATION.
        Assert.Equal("9", At(doc, rec + "/RELATION[@RELID='1467'][@ORIENTATION='R']/RECORD[@CLASSID='12']/@SUBJECTID"));
        Assert.Equal("2", At(doc, rec + "/SLAVES[@action='insert']/SLAVE/ATTRIBUTE[@name='mnozstvi']"));
    }

    [Fact]
    public void DeleteCarriesTheRecordsOnly()
    {
        var request = new XmlDelete();
        request.Records.Add(new Record(22264, 42));
        var doc = Xml(request);
        Assert.Equal("42", At(doc, "/DELETE/RECORD[@CLASSID='22264']/@SUBJECTID"));
    }

    [Fact]
    public void PrintCarriesReportTargetCopiesAndRecords()
    {
        var args = new XmlPrintArgs { Sablona = 77, PrintTo = Print.File, Copies = 2 };
        // AddRecords writes two RECORD elements for class 211, and that class also becomes the
        // PRINT element's CLASSID.
        args.AddRecords(211, new[] { 5, 6 });
        var doc = Xml(new XmlPrint(args));
        Assert.Equal("211", At(doc, "/PRINT/@CLASSID"));
        Assert.Equal("77", At(doc, "/PRINT/@reportId"));
        Assert.Equal("file", At(doc, "/PRINT/@target"));
        Assert.Equal("2", At(doc, "/PRINT/@copies"));
        Assert.Equal(2, doc.SelectNodes("/PRINT/RECORDS/RECORD[@CLASSID='211']").Count);
    }

    [Fact]
    public void BrowseByIdWithoutIdIsRefused()
    {
        var browse = new BrowseRequest(100, BrowseLookUp.IdDefined, null);
        // An IdDefined lookup with a null BrowseID is accepted by the constructor and fails only
        // when GetXML builds the XML.
        Assert.Throws<XmlCommunicator.XmlCommunicator.UnsuccessfulXmlDataException>(() => browse.GetXML());
    }

    [Fact]
    public void AdHocRangeAndRequiredConditions()
    {
        var filter = new AdHocFilter(0, 211);
        // The between operator with 1 and 9 becomes a rangeCondition whose minValue is 1.
        filter.AddFilterAttribute(0, 0, AHRowType.Slave, "mnozstvi", AHOperator.between, 1, 9);
        // The first argument, 2, becomes the item's entityId, and notNull becomes a
        // requiredFieldCondition.
        filter.AddFilterRelation(2, 1467, RelationSide.Right, AHOperator.notNull, null, null);
        var browse = new BrowseRequest(100, null) { AHFilter = filter };
        var doc = Xml(browse);
        var items = "/BROWSE/FILTER/definition/items/";
        Assert.Equal("slave", At(doc, items + "item[1]/attribute/@rowType"));
        Assert.Equal("1", At(doc, items + "item[1]/rangeCondition[@operator='between']/minValue"));
        Assert.Equal("right", At(doc, items + "item[@entityId='2']/relation[@id='1467']/@side"));
        Assert.NotNull(doc.SelectSingleNode(items + "item[2]/requiredFieldCondition[@operator='notNull']"));
    }

    [Fact]
    public void CleanInvalidXmlCharsDropsControlCharactersAndKeepsSupplementaryOnes()
    {
        // From the input, U+0001, the noncharacter U+FFFE and the lone surrogate U+D800 are
        // dropped. The tab and the surrogate pair for U+1F600 are kept.
        Assert.Equal("a\tb\U0001F600c", XmlRequest.CleanInvalidXmlChars("a\u0001\tb\U0001F600\uFFFE\uD800c"));
    }
}
