/*
 * Sends an e-mail built from the action's parameters through the platform SMTP client. SetParams
 * pre-fills empty fields: first the sender from the current user's e_mail attribute, then from,
 * email_to, subject and body from a "params" datastore passed in ServiceGateInputUserData. Values
 * already entered are never overwritten. OdeslatReport reads the parameters, splits the address
 * lists, checks the sender and recipients, and sends.
 */
using System;
using Noris.Srv;
using Noris.Repo;
using System.Linq;

namespace Noris.Cyvelin.WMS
{
	class OdeslatReportCwl : NrsCowley
	{
		protected override void Init(InitEventArgs e)
		{
			// Hides the body field in configuration mode.
			if (ConfigMode)
				Params.Form.ColumnInvisible("body", true);
		}

		protected override void SetParams(SetParamsEventArgs e)
		{
			if (!ConfigMode)
			{
				//doplnení odesílatele :)
				if (String.IsNullOrWhiteSpace(Params.GetItemString(0, "from", "")))
				{
					// The class of the current user's record is looked up first because the
					// attribute read needs a full record id.
					string from = SqlSelect.GetAttributeString(new RecordId(SqlSelect.GetClassNumber(gCache.GetUserNumber()), gCache.GetUserNumber()), "e_mail");
					if (!String.IsNullOrWhiteSpace(from))
						Params.SetItem(0, "from", from);
				}
			}

			//export z exportu dilenskych karet, dodavku atp.
			if (ServiceGateInputUserData != null)
			{
				var dataStores = ServiceGateInputUserData.GetDatastores();
				if (dataStores.Count > 0)
				{
					Datastore ds = null;
					// When several datastores are named "params", the last one wins.
					foreach (var d in dataStores)
					{
						if (d.TableName.Equals("params"))
							ds = d;
					}

					if (ds != null)
					{
						//oloupame, zda je definovany nejaky z potrebnych atributu a naplname mailform
						if (ds.Columns.Contains("from") && String.IsNullOrWhiteSpace(Params.GetItemString(0, "from", "")))
							Params.SetItem(0, "from", ds.GetItemString(0, "from"));

						if (ds.Columns.Contains("email_to") && String.IsNullOrWhiteSpace(Params.GetItemString(0, "email_to", "")))
							Params.SetItem(0, "email_to", ds.GetItemString(0, "email_to"));

						if (ds.Columns.Contains("subject") && String.IsNullOrWhiteSpace(Params.GetItemString(0, "subject", "")))
							Params.SetItem(0, "subject", ds.GetItemString(0, "subject"));

						if (ds.Columns.Contains("body") && String.IsNullOrWhiteSpace(Params.GetItemString(0, "body", "")))
							Params.SetItem(0, "body", ds.GetItemString(0, "body"));

					}
				}
			}
		}

		public void OdeslatReport()
		{
			using (var client = MailingSupport.GetSmtpClient())
			{
				using (var message = new System.Net.Mail.MailMessage())
				{
					message.Body = Params.GetItemString(0, "body", "");
					message.Subject = Params.GetItemString(0, "subject", "");
					// Addresses may be separated by commas or semicolons, and empty pieces are
					// skipped. Example: "a@x; ,b@x" yields two recipients.
					foreach (string e in Params.GetItemString(0, "email_to", "").Replace(",", ";").Split(';'))
						if (!String.IsNullOrWhiteSpace(e))
							message.To.Add(e.Trim());

					foreach (string e in Params.GetItemString(0, "email_cc", "").Replace(",", ";").Split(';'))
						if (!String.IsNullOrWhiteSpace(e))
							message.CC.Add(e.Trim());

					foreach (string e in Params.GetItemString(0, "email_bcc", "").Replace(",", ";").Split(';'))
						if (!String.IsNullOrWhiteSpace(e))
							message.Bcc.Add(e.Trim());

					var sender = Params.GetItemString(0, "from", "");
					try
					{
						// MailAddress throws on a malformed or empty sender; the exception becomes
						// message GatWMS022928 with the value and the error text.
						message.From = new System.Net.Mail.MailAddress(sender);
					}
					catch (Exception ex)
					{
						Message.Error(Message.GetMessage("GatWMS022928", sender, Message.BuildExceptionString(ex))); // Nevalidní odesílatel {0}: {1}
					}
					 
					if (message.To.Count == 0)
						Message.Error("GatWMS022929"); // Není zadán žádný cílový email.

					// The body is sent as HTML only when, after trimming and lowercasing, it
					// starts with "<html>"; any other start goes as plain text.
					if (message.Body.Trim().ToLower().StartsWith("<html>"))
						message.IsBodyHtml = true;
					else
						message.IsBodyHtml = false;

					// Body and subject both use the encoding from system configuration.
					message.BodyEncoding = SystemConfig.CurrentInfo.EmailEncoding;
					message.SubjectEncoding = SystemConfig.CurrentInfo.EmailEncoding;
					try
					{
						// Send errors reach the user as an error carrying the exception text.
						MailingSupport.SendMail(client, message, false);
					}
					catch (Exception ex)
					{
						Message.Error(Message.BuildExceptionString(ex));
					}
				}
			}
		}
	}
}
