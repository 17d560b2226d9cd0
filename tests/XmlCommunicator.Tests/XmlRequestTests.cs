using System.Collections.Generic;
using XmlCommunicator;
using Xunit;

public class XmlRequestTests
{
    [Fact]
    public void RunRequestCarriesFunctionAndParameters()
    {
        var run = new XmlRun { ClassID = 22264, FunctionID = 22684 };
        run.Params.Add("code", "userinfo");
        string xml = run.GetXML();
        Assert.Contains("RUN", xml);
        Assert.Contains("22684", xml);
        Assert.Contains("userinfo", xml);
    }
}
