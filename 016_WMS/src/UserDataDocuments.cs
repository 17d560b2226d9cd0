/*
 * Holds a "documents" table with one int "subjekt" row per document id. Each Add replaces all
 * earlier rows, and a null list leaves the table empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Base;

namespace WMS {
    public class UserDataDocuments : Datastore {

        #region "Static"
        public void Add(ArrayList documents) {
            Rows.Clear();
            if (documents != null) {
                foreach (object doc in documents)
                    SetItem(NewRowGetIndex(), "subjekt", doc);
            }
        }
        public void Add<T>(IEnumerable<T> documents) {
            Rows.Clear();
            if (documents != null) {
                foreach (T doc in documents)
                    SetItem(NewRowGetIndex(), "subjekt", Convert.ToInt32(doc));
            }
        }
        #endregion

        public UserDataDocuments() : base("documents") {
            AddColumn("subjekt", typeof(int));
        }
    }
}
