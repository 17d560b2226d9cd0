using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using BarCodeScanner;
using NorisHost;
using XmlCommunicator;
using Xunit;

namespace WMS.Tests
{
    public partial class ScreenTests
    {
        /// <summary>Shows the tab of the screen, as the user picks it.</summary>
        static void Tab(Form screen, int index) => ((TabControl)Field(screen, "TabControl")).SelectedIndex = index;

        [Fact]
        public void F22029_AddsTheBoxPickedInTheMultiSelectUnderThePallet()
        {
            string shown = null;
            Open(129, inProgress => Click(inProgress, "_BtnOK"), f => { shown = Texts(f); Tab(f, 1); Click(f, "_BtnEditSlaves"); },
                boxes => { Answer(boxes, "Vyber"); Click(boxes, "_BtnOk"); });

            Assert.Contains("Balení vyšší úrovně TB-0001\nTransportní balení\nBaleni:\nTB-0001", shown);
            Assert.Contains("relation 23122 1129 -> 7002", Database.Changes);
            Assert.Contains("relation 23122 1129 -> 7003", Database.Changes);
        }

        [Fact]
        public void F22035_HandsOverTheScannedShipmentWithTheExpedition()
        {
            string shown = null;
            Open(135, inProgress => Click(inProgress, "_BtnOK"), f => { shown = Texts(f); Scan(f, "ZS-0001"); });

            Assert.Contains("Předání zásilek: PPL\nInfo\nExpedice:\nEX-01", shown);
            Assert.Contains("relation 23122 1135 -> 8101", Database.Changes);
        }

        [Fact]
        public void F22035_ShipmentAlreadyHandedOverIsRefused()
        {
            Open(135, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "ZS-0002"));

            Assert.Contains(_Messages, m => m.Contains("Zásilka ZS-0002 již byla jednou přidána."));
            Assert.DoesNotContain(Database.Changes, c => c.StartsWith("relation 23122 1135"));
        }
    }
}
