/*
 * Prints the dw_predvychystani template from 22_wms.pbl for the class of the selected records. All
 * selected record numbers are passed as one argument named "sub".
 */
using System;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Tiskne soupisky předvychystání žádanky
    /// </summary>
    class TiskPredvychystaniCwl : NrsCowley 
    {
        public void TiskPredvychystani()
        {
            PrintPages.PrintPagesArgs ppa = new PrintPages.PrintPagesArgs(0);
            ppa.ClassNumber = RecordNumbersClassNumber;
            ppa.TemplateLibrary = "22_wms.pbl";
            ppa.TemplateName = "dw_predvychystani";
            // RecordNumbers gets a single element of 0; the selected records go through the sub
            // argument instead.
            ppa.RecordNumbers = new Int32Array(new int[1]);
            ppa.ArgList = new ArgumentList();

            Argument arg = new Argument()
            {
                Name = "sub",
                Type = "string",
                Value =  base.RecordNumbers,
            };
            ppa.ArgList.Add(arg);

            PrintPages.PrintTemplate(ppa);
        }
    }
}
