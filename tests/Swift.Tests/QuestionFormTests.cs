/*
 * Tests how the question form handles events and how the calling job is found. ZpracujUdalost
 * takes an event table and a message table and returns whether the form closes, passing out any
 * follow-up form; a clicked button stores its name, without the BUT_ prefix, as the answer.
 * Caller.Cowley reads the session user data on every access, so a value set later shows at once.
 */
using Noris.Srv;
using Swift;
using Xunit;

namespace Swift.Tests
{
    public class QuestionFormTests
    {
        private static Datastore Event(string type, string objectId)
        {
            Datastore input = Datastore.CreateDatastore("CID,int,event_type,string,event_object_id,string");
            // A single row carries client id 1, the event type and the id of the object that
            // raised it.
            input.Rows.Add(1, type, objectId);
            return input;
        }

        [Fact]
        public void ClickedButtonClosesTheFormWithItsNameAsAnswer()
        {
            QuestionForm form = new QuestionForm(1, 2, "Smazat?", "smazat", false);

            bool closed = form.ZpracujUdalost(Event("button_clicked", "BUT_no"), Datastore.CreateDatastore("object_id,string,text,string"), out SwiftForm newForm);

            Assert.True(closed);
            Assert.Null(newForm);
            Assert.Equal("no", form.FlowParams.GetString("answer", null));
            // The default given to GetBoolean is true, so reading false shows that canceled was
            // actually stored.
            Assert.False(form.FlowParams.GetBoolean("canceled", true));
        }

        [Fact]
        public void NewMessageToAFormWithoutMessagesShowsNoNewForm()
        {
            QuestionForm form = new QuestionForm(1, 2, "Smazat?", "smazat", false);

            bool closed = form.ZpracujUdalost(Event("new_message", ""), Datastore.CreateDatastore("object_id,string,text,string"), out SwiftForm newForm);

            Assert.False(closed);
            Assert.Null(newForm);
        }

        [Fact]
        public void CallerIsTheCowleyOfTheCurrentRequest()
        {
            KeyValueList session = (KeyValueList)Noris.Current.Session.UserData;
            object first = new object(), second = new object();

            session.Reset("SwiftCallerCowley", first);
            Assert.Same(first, Caller.Cowley);
            session.Reset("SwiftCallerCowley", second);
            Assert.Same(second, Caller.Cowley);
        }
    }
}
