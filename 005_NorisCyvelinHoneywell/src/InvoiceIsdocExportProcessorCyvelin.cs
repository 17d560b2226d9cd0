/*
 * Extends the ISDOC invoice export: after the base export builds the XML, it rewrites the order
 * references and item identification in that document. One query ties each invoice item, through
 * its source stock item, to the order subject behind it. The orders found become a rebuilt
 * OrderReferences block with ids Order1, Order2 and so on, placed before DeliveryNoteReferences.
 * Each XML invoice line is then matched to its entry by line number and gets an OrderReference
 * pointing at its order. Its Description and item identifiers may also be replaced by the results
 * of SQL statements read from the custom configuration under the ISDOC key.
 */
using Noris.LCS.Base;
using Noris.LCS.Helios;
using Noris.LCS.Invoice;
using Noris.Srv;
using System;
using System.Data;
using System.Xml;
using System.Linq;
using Noris.Cyvelin.VD;

namespace Noris.Cyvelin.Honeywell
{
  /// <summary>
  /// Doplní do xml, které tvoří ISDOC, informace o objednávkách a položkách faktury.
  /// </summary>
  public class InvoiceIsdocExportProcessorCyvelin :  InvoiceIsdocExportProcessor
  {
    /// <summary>
    /// Po exportu upraví řádky faktury v ISDOC.
    /// </summary>
    /// <param name="e"></param>
    public override void ExportAfter(IsdocRecordExportAfterEventArgs e)
    {
      // The base export must run first, since the rewrite edits nodes that it has already written
      // into e.RecordDocument.
      base.ExportAfter(e);
      //V ISDOC soubor se dodatečně doplní informace o dodacím listu a objednávce, každý řádek má podle objednávky owner/sub_owner a nebo podle dodacího listu cislo_objektu (subjekty)
      _ModifyInvoiceLineItem(e);
    }
    /// <summary>
    /// Doplní nebo změní řádky faktur v ISDOC.
    /// </summary>
    /// <param name="e"></param>
    private void _ModifyInvoiceLineItem(IsdocRecordExportAfterEventArgs e)
    {
      // ISDOC elements sit in the root's default namespace, so XPath needs a prefix bound to that
      // URI; every query below uses inv: for this reason, and every created element reuses the
      // same URI so it matches its siblings.
      string namespaceUri = e.RecordDocument.DocumentElement.NamespaceURI;
      XmlNamespaceManager namespaceManager = new XmlNamespaceManager(e.RecordDocument.NameTable);
      namespaceManager.AddNamespace("inv", namespaceUri);
      // The three configurable statements are read once per invoice and reused for every line; any
      // that is not configured comes back empty and its step is skipped.
      string sqlForNameOfPosition = _GetSqlForMinorKey("Description");
      string sqlForCatalogueItemIdentification = _GetSqlForMinorKey("CatalogueItemID");
      string sqlForBuyersItemIdentification = _GetSqlForMinorKey("BuyersItemID");
      // Each row links one invoice item (cislo_objektu), through its source stock item, to the
      // subject in pohyb, which is taken as the order together with its reference, name and header
      // date; only items of this invoice are selected.
      string sql = $@"SELECT 
	                fp.cislo_objektu,

	                obj_sub.cislo_subjektu ObjID,
	                obj_sub.reference_subjektu SalesOrderID,
	                obj_sub.nazev_subjektu ExternalOrderID,
	                objh.datum IssueDate
                FROM lcs.faktura_vydana_polozka fp
	                JOIN lcs.sk_polozka sp ON sp.cislo_subjektu = fp.podklad AND sp.cislo_radky = fp.cislo_radky_podkladu
	                JOIN lcs.sk_hlavicka sh ON sh.cislo_subjektu = sp.cislo_subjektu
	                JOIN lcs.subjekty obj_sub ON obj_sub.cislo_subjektu = sp.pohyb
	                JOIN lcs.sk_hlavicka objh ON objh.cislo_subjektu = obj_sub.cislo_subjektu
                WHERE fp.cislo_subjektu = {Format.ToSql(e.RecordInstance.RecordNumber)}";
      var dt = VD.VD.SqlSelect_RetrieveDatastore(sql);

      // Keyed by order subject number, each value holds the generated id, the order fields and the
      // invoice item numbers belonging to that order. Example: rows (item 11, order 500), (item
      // 12, order 500) and (item 13, order 600) give 500 → Order1 with [11, 12] and 600 → Order2
      // with [13].
      var orderReferences = new System.Collections.Generic.Dictionary<int, (string def, string salesOrderID, string externalOrderID, string issueDate, Int32Array entries)>();
      if (dt.RowCount() > 0)
      {
        foreach (DataRow dr in dt.Rows)
        {
          var cislo = dr.GetRelation("ObjID");
          // Rows without an order subject are skipped, so their items get no order reference.
          if (cislo == 0) continue;
          if (!orderReferences.ContainsKey(cislo))
          {
            // Ids are numbered by each order's first appearance, taken from the dictionary size
            // before the add.
            orderReferences.Add(cislo, (
              $"Order{orderReferences.Count + 1}",
              dr.GetItem<string>("SalesOrderID", string.Empty),
              dr.GetItem<string>("ExternalOrderID", string.Empty),
              dr.GetItem<DateTime>("IssueDate").ToString("yyyy-MM-dd"),
              new Int32Array()
            ));
          }

          orderReferences[cislo].entries.Add(dr.GetRelation("cislo_objektu"));
        }

        // The delivery note block serves as the anchor: the rebuilt order block is inserted
        // directly before it.
        var xPath1 = @"//inv:DeliveryNoteReferences";
        XmlNode nodeDelNotRef = e.RecordDocument.SelectSingleNode(xPath1, namespaceManager);

        var xPath2 = @"//inv:OrderReferences";
        var nodeOrderRefs = e.RecordDocument.SelectSingleNode(xPath2, namespaceManager);
        // An order block already written by the base export is removed first, so the rebuilt one
        // replaces it instead of appearing twice.
        if (nodeOrderRefs != null)
        {
          var parentNode = nodeOrderRefs.ParentNode;
          parentNode.RemoveChild(nodeOrderRefs);
        }
        nodeOrderRefs = e.RecordDocument.CreateElement("OrderReferences", namespaceUri);

        for (int i = 0; i < orderReferences.Count; i++)
        {
          var orderReference = orderReferences.ElementAt(i);
          var nodeOrderRef = e.RecordDocument.CreateElement("OrderReference", namespaceUri);
          nodeOrderRef.SetAttribute("id", orderReference.Value.def);
          // SalesOrderID and ExternalOrderID are written only when non-empty, while IssueDate is
          // always written, in the yyyy-MM-dd form set when the row was read.
          if (!string.IsNullOrEmpty(orderReference.Value.salesOrderID))
          {
            var nodeSalesOrderID = e.RecordDocument.CreateElement("SalesOrderID", namespaceUri);
            nodeSalesOrderID.InnerText = orderReference.Value.salesOrderID;
            nodeOrderRef.AppendChild(nodeSalesOrderID);
          }

          if (!string.IsNullOrEmpty(orderReference.Value.externalOrderID))
          {
            var nodeExternalOrderID = e.RecordDocument.CreateElement("ExternalOrderID", namespaceUri);
            nodeExternalOrderID.InnerText = orderReference.Value.externalOrderID;
            nodeOrderRef.AppendChild(nodeExternalOrderID);
          }

          var nodeIssueDate = e.RecordDocument.CreateElement("IssueDate", namespaceUri);
          nodeIssueDate.InnerText = orderReference.Value.issueDate;
          nodeOrderRef.AppendChild(nodeIssueDate);
          nodeOrderRefs.AppendChild(nodeOrderRef);
        }

        nodeDelNotRef.ParentNode.InsertBefore(nodeOrderRefs, nodeDelNotRef);
      }
      // Lines are visited by position: entry index i becomes the XPath predicate i + 1, because
      // XPath positions start at 1; a position with no XML line is skipped.
      for (int i = 0; i < e.RecordInstance.Entries.Rows.Count; i++)
      {
        var xPath = $"//inv:InvoiceLines//inv:InvoiceLine[" + (i + 1) + "]";
        XmlNode nodeSub = e.RecordDocument.SelectSingleNode(xPath, namespaceManager);
        if (nodeSub == null) continue;
        // The path starts with //, so it is evaluated from the document root, but it repeats the
        // line's own path and therefore returns the first ID inside that same line.
        XmlNode nodeCNum = nodeSub.SelectSingleNode(xPath + "//inv:ID", namespaceManager);
        string lineNumber = nodeCNum.InnerText;
        // The XML line ID is matched against cislo_radky of the entries. This gives the item's
        // cislo_objektu, which is used both to find its order and to fill the configurable
        // statements.
        int indexInEntries = e.RecordInstance.Entries.Find("cislo_radky=" + lineNumber);
        int cislo_objektu = e.RecordInstance.Entries.GetItem<int>(indexInEntries, "cislo_objektu");

        // Per-line order references are built only when the invoice has at least one order.
        if (orderReferences.Count > 0)
        {
          // doplní info o objednávce
          var xPath4 = xPath + "//inv:DeliveryNoteReference";
          XmlNode nodeDelNotRef = nodeSub.SelectSingleNode(xPath4, namespaceManager);

          var xPath5 = xPath + "//inv:OrderReference";
          // An existing line-level OrderReference is dropped, so the line ends up with only the
          // rebuilt one.
          var nodeDelNotRefs = nodeSub.SelectSingleNode(xPath5, namespaceManager);
          if (nodeDelNotRefs != null)
          {
            var parentNode = nodeDelNotRefs.ParentNode;
            parentNode.RemoveChild(nodeDelNotRefs);
          }
          nodeDelNotRefs = e.RecordDocument.CreateElement("OrderReference", namespaceUri);
          // When no order holds this object, FirstOrDefault returns a default pair with no ref, and
          // the line gets no order reference.
          var order = orderReferences.Where(x => x.Value.entries.Contains(cislo_objektu)).FirstOrDefault();
          (nodeDelNotRefs as XmlElement).SetAttribute("ref", order.Value.def);
          var nodeDelNoteLineID = e.RecordDocument.CreateElement("LineID", namespaceUri);
          // LineID carries the entry's source line number cislo_radky_podkladu, or 0 when it is
          // empty.
          nodeDelNoteLineID.InnerText = string.Format("{0}", e.RecordInstance.Entries.GetItem<int>(indexInEntries, "cislo_radky_podkladu", 0));
          nodeDelNotRefs.AppendChild(nodeDelNoteLineID);

          // The reference is attached before the line's DeliveryNoteReference only when an order
          // containing the item was found.
          if (order.Value.def != null) nodeDelNotRef.ParentNode.InsertBefore(nodeDelNotRefs, nodeDelNotRef);
        }
        // Each statement runs per line with the invoice number and the item number substituted; an
        // empty result leaves the matching node untouched.
        var positionDesc = _GetSqlString(sqlForNameOfPosition, e.RecordInstance.RecordNumber, cislo_objektu);
        var catalogueItemIdentification = _GetSqlString(sqlForCatalogueItemIdentification, e.RecordInstance.RecordNumber, cislo_objektu);
        var buyersItemIdentification = _GetSqlString(sqlForBuyersItemIdentification, e.RecordInstance.RecordNumber, cislo_objektu);
        // Původní název položky je uveden jako název plnění
        var xPath3 = xPath + "//inv:Item";
        XmlNode nodeItem = nodeSub.SelectSingleNode(xPath3, namespaceManager);
        // Name
        XmlNode nodeItemDesc = nodeItem.SelectSingleNode(xPath3 + "//inv:Description", namespaceManager);
        if (!string.IsNullOrEmpty(positionDesc)) nodeItemDesc.InnerText = positionDesc;

        // Catalogue item
        XmlNode nodeItemCatalogueItemIdentification = nodeItem.SelectSingleNode(xPath3 + "//inv:CatalogueItemIdentification", namespaceManager);
        // A non-empty result replaces any existing CatalogueItemIdentification with a new one
        // holding a single ID; the new node stays detached until the ordering step below.
        if (!string.IsNullOrEmpty(catalogueItemIdentification))
        {
          if (nodeItemCatalogueItemIdentification != null) nodeItem.RemoveChild(nodeItemCatalogueItemIdentification);
          nodeItemCatalogueItemIdentification = e.RecordDocument.CreateElement("CatalogueItemIdentification", namespaceUri);
          nodeItemCatalogueItemIdentification.AppendChild(e.RecordDocument.CreateElement("ID", namespaceUri));
          nodeItemCatalogueItemIdentification.LastChild.InnerText = catalogueItemIdentification;
        }

        // Buyers item
        XmlNode nodeItemBuyersItemIdentification = nodeItem.SelectSingleNode(xPath3 + "//inv:BuyersItemIdentification", namespaceManager);
        // BuyersItemIdentification is replaced the same way and also stays detached until it is
        // ordered.
        if (!string.IsNullOrEmpty(buyersItemIdentification))
        {
          if (nodeItemBuyersItemIdentification != null) nodeItem.RemoveChild(nodeItemBuyersItemIdentification);
          nodeItemBuyersItemIdentification = e.RecordDocument.CreateElement("BuyersItemIdentification", namespaceUri);
          nodeItemBuyersItemIdentification.AppendChild(e.RecordDocument.CreateElement("ID", namespaceUri));
          nodeItemBuyersItemIdentification.LastChild.InnerText = buyersItemIdentification;
        }

        // Serazení nodu za description 
        if (!string.IsNullOrEmpty(catalogueItemIdentification))
          nodeItem.InsertAfter(nodeItemCatalogueItemIdentification, nodeItemDesc);
        // The catalogue identification is placed directly after Description first, so
        // Description's next sibling is then that node and the buyers identification lands after
        // it, giving Description, CatalogueItemIdentification, BuyersItemIdentification. When only
        // the buyers value exists, it goes after whatever follows Description, or after
        // Description if nothing does.
        if (!string.IsNullOrEmpty(buyersItemIdentification))
          nodeItem.InsertAfter(nodeItemBuyersItemIdentification, nodeItemDesc.NextSibling ?? nodeItemDesc);
      }
    }

    /// <summary>
    /// Returns the SQL text configured under major key ISDOC and the given minor key. When that
    /// entry does not exist, it returns an empty string and warns with both keys.
    /// </summary>
    private string _GetSqlForMinorKey(string minorKey)
    {
      string retVal = string.Empty;
      var majorKey = "ISDOC";
      if (CustomConfig.KeyExists(majorKey, minorKey))
        retVal = CustomConfig.GetStringValue(majorKey, minorKey);
      else
        Message.Warning("Nepodařilo se dohledat záznam třídy 'Konfigurace zakázková' s Major key = '%0' a Minor Key = '%1'.", majorKey, minorKey);
      return retVal;
    }

    private string _GetSqlString(string sql, int cisloSubjektu, int cisloObjektu)
    {
      string retVal = string.Empty;
      if (!string.IsNullOrEmpty(sql))
      {
        sql = sql.Replace("@cislo_subjektu", Format.ToSql(cisloSubjektu));
        sql = sql.Replace("@cislo_objektu", Format.ToSql(cisloObjektu));
        retVal = SqlSelect.GetString(sql, string.Empty);
      }
      return retVal;
    }

  }
}
