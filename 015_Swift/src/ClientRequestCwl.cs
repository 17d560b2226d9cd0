using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Noris.Srv;

namespace Swift
{
    /// <summary>
    /// Server side of a terminal request: the forms of a session are kept in the session as a stack.
    /// A request without a session form signs the user on (GetLogonInfo) and shows the start form
    /// (GetStartForm); otherwise the event (parameter datastore "inputParams", the device's values in
    /// "formValues") goes to the top form; a new form is put on the stack, a closed form comes off it and
    /// its parent handles the come-back; a new form's ChildForm (the dialog it asks for) goes on top of it. The answer (output parameter "form") is the top form as XML.
    /// </summary>
    public abstract class ClientRequestCwl : NrsCowley
    {
        private const string FormsKey = "SwiftForms";

        public abstract Datastore GetLogonInfo(string login, string domain);

        public abstract SwiftForm GetStartForm(Datastore logonInfoDs);

        /// <summary>Whether the terminal is told of stock changes.</summary>
        public virtual bool OznamovatZmenySkladu() => false;

        /// <summary>A data store the terminal sent with the request (ServiceGate user data), by its name; empty when not sent.</summary>
        private Datastore _RequestDatastore(string name)
        {
            foreach (Datastore store in ServiceGateInputUserData?.GetDatastores() ?? new List<Datastore>())
                if (store.TableName == name)
                    return store;
            return new Datastore();
        }

        private static void Push(Stack<SwiftForm> forms, SwiftForm form)
        {
            forms.Push(form);
            if (form.ChildForm != null)
                forms.Push(form.ChildForm);
        }

        public void ClientRequest()
        {
            KeyValueList session = (KeyValueList)Noris.Current.Session.UserData;
            session.Reset("SwiftCallerCowley", this);
            Stack<SwiftForm> forms = session.Get(FormsKey, null) as Stack<SwiftForm>;
            Datastore inputParams = _RequestDatastore("inputParams");
            Datastore formValues = _RequestDatastore("formValues");

            if (forms == null || forms.Count == 0)
            {
                forms = new Stack<SwiftForm>();
                session.Reset(FormsKey, forms);
                Datastore logonInfo = GetLogonInfo(inputParams.GetItemString(0, "login", ""), inputParams.GetItemString(0, "domain", ""));
                Push(forms, GetStartForm(logonInfo));
            }
            else
            {
                SwiftForm form = forms.Peek();
                bool closed = form.ZpracujUdalost(inputParams, formValues, out SwiftForm newForm);
                while (true)
                {
                    if (newForm != null)
                    {
                        Push(forms, newForm);
                        break;
                    }
                    if (!closed || forms.Count == 1)
                        break;
                    SwiftForm closedForm = forms.Pop();
                    closed = forms.Peek().ZpracujComeBack(closedForm.FlowKey, closedForm.FlowParams, out newForm);
                }
            }

            StringWriter text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                forms.Peek().WriteXmlElement(writer);
            OutputParams.SetItem(0, "form", text.ToString());
            OutputParams.SetItem(0, "oznamovat_zmeny_skladu", OznamovatZmenySkladu() ? "A" : "N");
        }
    }
}
