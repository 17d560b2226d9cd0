// Stands in for the ERP application server: its communicator (the function that mails a class's records), as 005 calls it.
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;

namespace Noris.Srv
{
    /// <summary>
    /// The communicator: a mail about records of a class, with one attachment row per record (the
    /// record's print) and the attachments and recipients its caller adds. Sending makes the mail
    /// and hands it to MailingSupport, which keeps it in its Outbox (never sent). The stand-in has
    /// no print engine, so an attachment row without a file is left out with a message.
    /// </summary>
    public partial class CommunicatorCowley : NrsCowley
    {
        /// <summary>Where an attachment's file lies (both are server paths in the stand-in).</summary>
        public enum Location { Server, File }

        public partial class CommunicatorProperties
        {
            public bool CloseOnSend { get; set; }
            public bool WriteToAuditlog { get; set; }
            public bool SendCopyToSender { get; set; }
            public bool PdfExportFormat { get; set; }
        }

        public partial class CommunicatorMailMessage
        {
            public string Subject { get; set; }
            public string Text { get; set; }
            /// <summary>The sender as "Name &lt;address&gt;" (empty: the current user).</summary>
            public string SenderAddress { get; set; }
            public bool AddHegAttachments { get; set; }
            public bool DeliveryConfirmation { get; set; }
            public bool SendSeparately { get; set; }
        }

        /// <summary>An attachment: the print of a record (File empty until a caller sets it) or a file.</summary>
        public partial class AttachmentsRowFacade
        {
            public int RecordNumber { get; set; }
            public string File { get; set; }
        }

        public CommunicatorProperties Properties { get; } = new CommunicatorProperties();
        public CommunicatorMailMessage MailMessage { get; } = new CommunicatorMailMessage();
        public List<MailRecipient> Recipients { get; } = new List<MailRecipient>();

        private List<AttachmentsRowFacade> _Attachments;

        /// <summary>The attachments: one row per record the communicator was initialised with, then those added.</summary>
        public List<AttachmentsRowFacade> Attachments => _Attachments ?? (_Attachments = RecordNumbers.Select(r => new AttachmentsRowFacade { RecordNumber = r }).ToList());

        public static CommunicatorCowley GetCommunicator(int classNumber, int folderNumber) => GetCommunicator(classNumber, folderNumber, false);

        /// <summary>The communicator of the class's folder (the flag the callers pass changes nothing in the stand-in).</summary>
        public static CommunicatorCowley GetCommunicator(int classNumber, int folderNumber, bool flag) =>
            new CommunicatorCowley { ClassNumber = classNumber, FolderNumber = folderNumber, FunctionName = nameof(Send) };

        public void AddRecipients(List<MailRecipient> recipients, bool flag) => Recipients.AddRange(recipients);

        public void AddAttachment(string path, Location location) => Attachments.Add(new AttachmentsRowFacade { File = path });

        public void DeleteAttachment(int index) => Attachments.RemoveAt(index);

        /// <summary>The communicator's window: the stand-in has no user at a screen, so the mail goes as prepared, as the user would send it.</summary>
        public void RunDialog() => Run();

        public void Open() => Run();

        /// <summary>Makes the mail and hands it to MailingSupport (the Outbox).</summary>
        public void Send()
        {
            System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage();
            string address = SqlSelect.GetCurrentUserEmailAddress();
            string sender = !string.IsNullOrEmpty(MailMessage.SenderAddress) ? MailMessage.SenderAddress
                : string.IsNullOrEmpty(address) ? null : new MailRecipient(gCache.UserName, address, MailRecipientType.To).GetNameAndAddress();
            if (sender != null) mail.From = new MailAddress(sender);
            foreach (MailRecipient recipient in Recipients.Where(r => !string.IsNullOrEmpty(r.Address)))
            {
                MailAddressCollection list = recipient.Type == MailRecipientType.Bcc ? mail.Bcc : recipient.Type == MailRecipientType.Cc ? mail.CC : mail.To;
                list.Add(new MailAddress(recipient.GetNameAndAddress()));
            }
            if (Properties.SendCopyToSender && mail.From != null) mail.Bcc.Add(mail.From);
            mail.Subject = MailMessage.Subject;
            mail.Body = MailMessage.Text;
            foreach (AttachmentsRowFacade attachment in Attachments)
                if (string.IsNullOrEmpty(attachment.File))
                    NorisHost.Host.AddMessage("Mail", "no print of record " + attachment.RecordNumber + " attached (the stand-in has no print engine)");
                else
                    mail.Attachments.Add(new Attachment(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(attachment.File)), System.IO.Path.GetFileName(attachment.File)));
            MailingSupport.SendMail(MailingSupport.GetSmtpClient(), mail, false);
        }
    }

    public static partial class SqlSelect
    {
        /// <summary>The e-mail address (e_mail) of the signed-in user's record.</summary>
        public static string GetCurrentUserEmailAddress() => GetAttributeString(GetClassNumber(gCache.UserNumber), gCache.UserNumber, "e_mail");
    }
}

namespace Noris.Kernel.Browse
{
    /// <summary>The communicator under the name of the host's browse layer (Noris.Srv.CommunicatorCowley).</summary>
    public partial class CommunicatorCowley : Noris.Srv.CommunicatorCowley
    {
        public static new CommunicatorCowley GetCommunicator(int classNumber, int folderNumber) =>
            new CommunicatorCowley { ClassNumber = classNumber, FolderNumber = folderNumber, FunctionName = nameof(Send) };
    }
}
