/*
 * Wraps a parameterized server retrieval: FSelectRetrieve packs a code with the current warehouse
 * and user ids into a run request. Retrieve adds one parameter table, to which callers append
 * named values before RetrieveDT runs the request and returns its output parameters as a
 * DataTable.
 */
using System.Collections.Generic;

using System.Windows.Forms;

using Base;
using Base.Trace;
using XmlCommunicator;
using BarCodeScanner;
using System.Data;
using System.Data.SqlTypes;
using WMS;

namespace WMS
{
    internal class FSelectRetrieve
    {
        XMLRunArgs _Args;
        /// <summary>
        /// The constructor reads this, so an override decides the function number of the request.
        /// </summary>
        protected virtual int FuncNumber { get { return 22684; } }

        // *****************************************
        private bool _Success = false;
        //===================================================================//
        // název: FSelectRetrieve
        // popis: konstruktor

        public FSelectRetrieve(string code)
        {
            _Args = new XMLRunArgs(FuncNumber, 22264);
            // předání parametru code
            _Args.Parametry.Add("code", code);
            // Warehouse and user are taken from Cache when the object is constructed.
            _Args.Parametry.Add("sklad", Cache.Sklad.ToString());
            _Args.Parametry.Add("userid", Cache.UserId.ToString());
        }

        
        public List<DataTable> UserData
        {
            get { return _Args.UserData; }
        }

        /// <summary>
        /// Reflects only the last call to Retrieve and stays false until it has run.
        /// </summary>
        public bool IsSuccess { get { return _Success; } }


        public XmlResult Retrieve()
        {
            XmlResult result;
            _Success = XML.RunFunction(_Args, out result);
            return result;
        }
    }

    internal sealed class Retrieve : FSelectRetrieve
    {
        UserDataParams _Parametry;

        public Retrieve(string code) : base(code)
        {
            _Parametry = new UserDataParams();
            this.UserData.Add(_Parametry);
        }

        public Retrieve(string code, UserDataParams parametry) : base(code)
        {
            _Parametry = parametry;
            // A null table is replaced so that AddParameter always has a target.
            if (_Parametry == null) _Parametry = new UserDataParams();
            this.UserData.Add(_Parametry);
        }

        protected override int FuncNumber
        {
            get { return 22684; }
        }

        public void AddParameter(string name, object value)
        {
            _Parametry.AddParameter(name, value);
        }

        public bool RetrieveDT(out DataTable data)
        {
            data = null;
            XmlResult result = base.Retrieve();
            // On failure the out table is empty rather than null, so callers can read it, yet they
            // must check the return value before indexing rows.
            data = base.IsSuccess ? result.OutputParams : new DataTable();
            return base.IsSuccess;
        }

        public DataTable RetrieveDT()
        {
            DataTable result;
            // Callers of this overload cannot tell failure from an empty result, since both come
            // back as an empty table.
            if (!this.RetrieveDT(out result)) result = new DataTable();
            return result;
        }
    }
}
