/*
 * A DELETE request that adds no message attributes of its own.
 */
using System.Xml;

namespace XmlCommunicator
{
    public class XmlDelete :XmlRequest
    {
       internal 
        override string MessageName()
        {
            return "DELETE";
        }

        internal
        override void WriteMessageAttributes(XmlWriter writer)
        {
            //Write nothing
        }
    }
}
