namespace XmlCommunicator
{
    /// <summary>
    /// Implementation of the XmlRequest class. Sends "Create new subject" or "Edits the subject" requests to the server. Before sending, it is neccessary to call Process() method. 
    /// </summary>
    public class XmlInsertUpdate : XmlRequest
    {
        /// <summary>
        /// Adds Slave class records to the Master class record.
        /// </summary>
        /// <param name="record">Master Record.</param>
        /// <param name="polozky">Slave Record.</param>
        public void AddSlavesToRecord(ref Record record, Slaves polozky)
        {
            // This replaces the record's whole slave collection instead of merging with it; the
            // ref is not needed to set it.
            record.Entries = polozky;
        }

        internal override string MessageName()
        {
            // This is the root element name the server reads as an insert or update request.
            return "INSERTUPDATE";
        }

        /// <summary>
        /// The INSERTUPDATE element carries no attributes of its own.
        /// </summary>
        internal override void WriteMessageAttributes(System.Xml.XmlWriter writer) { }
    }
}
