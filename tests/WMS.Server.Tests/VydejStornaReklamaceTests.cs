/*
 * Checks that reversing a complaint issue writes a new record of the same class whose line holds
 * the negated quantity, fraction included.
 */
using System.Linq;
using NorisHost;
using Noris.Srv;
using Xunit;

namespace WMS.Server.Tests
{
    /// <summary>012's reversal of a complaint issue whose lines hold parts of a unit.</summary>
    public class VydejStornaReklamaceTests
    {
        [Fact]
        public void VydejStornaReklamace_ReversesAFractionalQuantityWhole()
        {
            Host.Load(typeof(Noris.Cyvelin.WMS.GetDataCwl).Assembly);
            Host.Reset();
            Datastore master = Datastore.CreateDatastore("korekce,string,sklad,int");
            master.TableName = "master";
            master.Rows.Add("A", 40);
            Datastore polozky = Datastore.CreateDatastore("zdroj,int,pocet,decimal");
            polozky.Rows.Add(1, 2.5m);
            Database.Save(211, 90, 300, master, polozky, false);

            Host.Call("VydejStornaReklamaceCwl", "VydejStornaReklamace", new[] { 90 }, folderNumber: 300);

            // Assert.Single fails if the reversal wrote no record, or more than one, besides the
            // source record 90.
            Database.StoredRecord storno = Assert.Single(Database.Records, r => r.ClassNumber == 211 && r.RecordNumber != 90);
            // The 2.5 on the source line must come back as exactly -2.5.
            Assert.Equal(-2.5m, storno.Entries.Rows[0]["pocet"]);
        }
    }
}
