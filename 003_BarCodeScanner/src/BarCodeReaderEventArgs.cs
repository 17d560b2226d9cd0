using System;
using System.IO;

namespace BarCodeScanner
{
    /// <summary>
    /// Událost úspěšného načtení čárového kódu
    /// </summary>
    public delegate void BarCodeHandler(object sender, BarCodeReaderEventArgs e);

    /// <summary>
    /// Událost nasnímaného obrazu (JPEG)
    /// </summary>
    public delegate void ImageHandler(object sender, MemoryStream stream);

    /// <summary>
    /// Načtený čárový kód a jeho typ
    /// </summary>
    public class BarCodeReaderEventArgs : EventArgs
    {
        private string _BarCode;
        private BarCodeTypes _CodeType;
        private bool _AllowNextScan = true;

        public BarCodeReaderEventArgs(string barCode, BarCodeTypes codeType)
        {
            _BarCode = barCode;
            _CodeType = codeType;
        }

        /// <summary>
        /// Načtený text
        /// </summary>
        public string BarCode { get { return _BarCode; } }

        /// <summary>
        /// Typ kódu
        /// </summary>
        public BarCodeTypes CodeType { get { return _CodeType; } }

        /// <summary>
        /// Handler nastaví false, pokud čtečka nemá po tomto kódu dál snímat
        /// </summary>
        public bool AllowNextScan
        {
            get { return _AllowNextScan; }
            set { _AllowNextScan = value; }
        }
    }
}
