using System;
using System.Xml;


namespace XmlCommunicator
{
    /// <summary>
    /// The request for one page of a list (browse). It carries paging bounds, filters and sort
    /// order, and never carries records.
    /// </summary>
    public sealed class BrowseRequest : XmlRequest
   {
       internal static string ClassName = "BROWSE";

       bool _IncludeColumnInfo = false;
       /// <summary>
       /// Parametr udávající zda se mají v odpovědi zahrnout popisné informace o sloupcích browsu.
       /// </summary>
       public bool IncludeColumnInfo
       {
           get { return _IncludeColumnInfo; }
           set { _IncludeColumnInfo = value; }
       }

       /// <summary>
       /// On by default, so replies include rowsInfo with the total count and ranges unless the
       /// caller turns it off.
       /// </summary>
       bool _includeTotalRowCount = true;
       /// <summary>
       /// Parametr udávající zda se má v odpovědi zahrnout podrobné rozpis řádků vrácených v odpovědi
       /// </summary>
       public bool includeTotalRowCount
       {
           get { return _includeTotalRowCount; }
           set { _includeTotalRowCount = value; }
       }


       private int _FolderID;

       private BrowseID _BrowseID = new BrowseID();
       private BrowseRetrievalBounds _Bounds = new BrowseRetrievalBounds();
       private BigFilter _Filter;
       private SortOrder _SortOrder;

       /// <summary>
       /// Údaje o oblasti zobrazovaných indexů seznamu
       /// </summary>
       public BrowseRetrievalBounds Bounds
       {
           get { return _Bounds; }
           set { _Bounds = value; }
       }

       /// <summary>
       /// userDefault lets the server choose the list from user settings. IdDefined requires ID.
       /// </summary>
       private BrowseLookUp _look_up = BrowseLookUp.userDefault;
       /// <summary>
       /// Nastaví pokud se na evidenci dohleduje přehled z definovaného browsu nebo dle uživatelského nastavení
       /// </summary>
       public BrowseLookUp BrowseLookUp
       {
           get { return _look_up; }
           set { _look_up = value; }
       }

       public int FolderID
       {
           get { return _FolderID; }
           set { _FolderID = value; }
       }


       /// <summary>
       /// Definuje typ a číslo browsu
       /// </summary>
       public BrowseID ID
       {
           get
           {
               return _BrowseID;
           }
       }

       /// <summary>
       /// Filter definovaný v nadřazeném browsu do kterého se má zavřtat tento subbrowse.
       /// </summary>
       public BigFilter Filter
       {
           get { return _Filter; }
           set { _Filter = value; }
       }

       private RowFilter _Rowfilter = new RowFilter();
       public RowFilter RowFilter
       {
           get { return _Rowfilter; }
           set { _Rowfilter = value; }
       }


       public SortOrder SortOrder
       {
           get { return _SortOrder; }
           set { _SortOrder = value; }
       }





       /// <summary>
       /// browseID may be null only when the lookup is userDefault, otherwise writing throws.
       /// </summary>
       public BrowseRequest(int folderID, BrowseID browseID)
       {
           _FolderID = folderID;
           _BrowseID = browseID;

       }
       public BrowseRequest(int folder, BrowseLookUp lookUp, BrowseID browseID)
           : this(folder, browseID)
       {
           _look_up = lookUp;
       }


       internal
       override string MessageName()
       {
           return "BROWSE";
       }

       /// <summary>
       /// Booleans are lowercased to give "true"/"false".
       /// </summary>
       internal
       override void WriteMessageAttributes(XmlWriter writer)
        {
            writer.WriteAttributeString("includeColumnInfo", _IncludeColumnInfo.ToString().ToLower());
            writer.WriteAttributeString("includeTotalRowCount",_includeTotalRowCount.ToString().ToLower());
            writer.WriteAttributeString("folderId", _FolderID.ToString());
            
            
           // Every value other than IdDefined is sent as userDefault.
           writer.WriteAttributeString("browseLookup", ((_look_up == BrowseLookUp.IdDefined)? "idDefined" : "userDefault"));

           // This check runs after the attributes are written, so the throw happens partway
           // through the output.
           if(_look_up == BrowseLookUp.IdDefined && _BrowseID == null) 
               throw new XmlCommunicator.UnsuccessfulXmlDataException("Není definován typ a číslo přehledu pro XML zprávu BROWSE.","",null);
           // Child elements follow in this order: browseId, bounds, FILTER, rowFilter, sortOrder.
           // Each null part is skipped.
           if(_BrowseID != null) _BrowseID.Write(writer);
           if(_Bounds != null ) _Bounds.Write(writer);
           if(_Filter != null) _Filter.writeFilter(writer);

           // An empty row filter is skipped here. WriteRowFilterItems checks the same condition
           // again.
           if(_Rowfilter != null && _Rowfilter.RowFilterItems.Count > 0 ) _Rowfilter.WriteRowFilterItems(writer);

           if(_SortOrder != null) _SortOrder.writeXML(writer);
           
       }

       protected override void WriteRecords(XmlWriter writer)
       {
          // No records are written to browse request
       }
   }
}
