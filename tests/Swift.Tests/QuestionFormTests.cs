using Noris.Srv;
using Swift;
using Xunit;

namespace Swift.Tests
{
    public class QuestionFormTests
    {
        private static Datastore Event(string type, string objectId)
        {
            // One event row: its type and the id of the object that raised it.
            Datastore input = Datastore.CreateDatastore("CID,int,event_type,string,event_object_id,string");
            input.Rows.Add(1, type, objectId);
            return input;
        }

        [Fact]
        public void ClickedButtonClosesTheFormWithItsNameAsAnswer()
        {
            QuestionForm form = new QuestionForm(1, 2, "Smazat?", "smazat", false);

            // The button id BUT_no gives the answer "no", with the BUT_ prefix dropped. The form
            // closes and opens no follow-up form.
            bool closed = form.ZpracujUdalost(Event("button_clicked", "BUT_no"), Datastore.CreateDatastore("object_id,string,text,string"), out SwiftForm newForm);

            Assert.True(closed);
            Assert.Null(newForm);
            Assert.Equal("no", form.FlowParams.GetString("answer", null));
            // The fallback value true makes this assertion prove that canceled was actually set to
            // false.
            Assert.False(form.FlowParams.GetBoolean("canceled", true));
        }
    }
}
