/*
 * Runs the SQL query from the "sql" parameter and returns its rows as the output parameters.
 * Handlers of GetSqlEvent may rewrite the query, then placeholders are filled, and handlers of
 * CheckResultEvent see the result before it is published. When the first result column is Int32,
 * the first row's value in that column goes into ResultSet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Noris.Srv;
using Noris.Repo;

namespace Noris.Cyvelin.General
{
	/// <summary>Cowley vracející data zadaného SQL dotazu</summary>
	public class SelectDataCwl : NrsCowley
	{
		public delegate void GetSqlHandler(object sender, string code, ref string sql);
		public event GetSqlHandler GetSqlEvent;
		public delegate void CheckResultHandler(object sender, string code, Datastore result);
		public event CheckResultHandler CheckResultEvent;


		public void SelectData()
		{
			string code = Params.GetItemString(0, "code", string.Empty);
			Message.Info("Code: %0", code);
			string sql = Params.GetItemString(0, "sql", string.Empty);

			// The query is passed by ref, so handlers can replace it based on the code. It runs
			// before substitution, so placeholders in their SQL are filled as well.
			if (GetSqlEvent != null) GetSqlEvent(this, code, ref sql);

			// Without gate user data, only ":code" is replaced, with the code as an SQL literal.
			if (ServiceGateInputUserData != null)
			{
				List<Datastore> datastores = ServiceGateInputUserData.GetDatastores();
				if (datastores.Count > 0)
				{
					foreach (Datastore ds in datastores)
					{
						// Each column of the "params" datastore replaces every ":name:" with that
						// column's value in the first row, formatted for SQL.
						if (ds.TableName.Equals("params"))
						{
							Datastore dsParams = ds;
							foreach (DataColumn column in dsParams.Columns)
							{
								sql = sql.Replace(":" + column.ColumnName + ":", Format.ToSql(dsParams.Rows[0][column.ColumnName]));
							}
						}
					}
				}
			}
			else sql = sql.Replace(":code", Format.ToSql(code));
			Message.Info("SQL: %0", sql);
			Noris.Srv.SqlSelectObject SelectObj = new Noris.Srv.SqlSelectObject(Noris.Srv.DbConnectionType.NrsTransaction);
			Datastore resultDataStore = VD.VD.SqlSelect_RetrieveDatastore(SelectObj, sql);
			if (CheckResultEvent != null) CheckResultEvent(this, code, resultDataStore);
			OutputParams = resultDataStore;
			if (resultDataStore.Columns[0].DataType == typeof(Int32))
			{
				// For any other column name, ResultSetClass stays unchanged, but the value is
				// still added.
				switch (resultDataStore.Columns[0].ColumnName)
				{
					case "operace":
					case "poo_id":
						ResultSetClass = 1190;
						break;
					case "komponenta":
						ResultSetClass = 1189;
						break;
					case "action_code":
						ResultSetClass = 1520;
						break;
				}
				ResultSet.Add(resultDataStore.GetItemInt32(0, 0, 0));
			}
		}
	}
}
