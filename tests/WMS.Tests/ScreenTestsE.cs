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
        [Fact]
        public void F22101_ChosenIssueAndDispatchPositionStartPickingInTheFollowUpFunction()
        {
            string shown = null;
            Open(201, issue => Click(issue, "_BtnOK"), position => Click(position, "_BtnOK"), f => { shown = Texts(f); Answer(f, "OK"); });

            Assert.Contains("Doklad:\nVY-0012\nPozice:\nEXP-1", shown);
            Assert.Equal("110 5112 4201 7", Values(Saved(22264), "wms_funkce", "podklad", "umisteni_2", "operator"));
        }
    }
}
