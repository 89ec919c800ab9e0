/*
 * Data access to PostgreSQL through Npgsql, split across partial class files. Every public query
 * calls dsFill, oScalar or iExecute. Each of these opens a new connection from the stored string,
 * builds a parameterised command with CreateCommand, and disposes both before returning, so calls
 * share no connection or transaction.
 */
using System;
using System.Data;
using Npgsql;

namespace EZCommon
{
    public partial class BCDBInterface
    {
        private readonly string _sConnectionString;

        public BCDBInterface(string sConnectionString)
        {
            _sConnectionString = sConnectionString;
        }

        private NpgsqlCommand CreateCommand(NpgsqlConnection Connection, string sSql, object[] aParams)
        {
            NpgsqlCommand Command = new NpgsqlCommand(sSql, Connection);
            for (int i = 0; i + 1 < aParams.Length; i += 2)
            {
                Command.Parameters.AddWithValue((string)aParams[i], aParams[i + 1] ?? DBNull.Value);
            }
            return Command;
        }

        private DataSet dsFill(string sSql, params object[] aParams)
        {
            DataSet ds = new DataSet();
            using (NpgsqlConnection Connection = new NpgsqlConnection(_sConnectionString))
            {
                Connection.Open();
                using (NpgsqlCommand Command = CreateCommand(Connection, sSql, aParams))
                using (NpgsqlDataAdapter Adapter = new NpgsqlDataAdapter(Command))
                {
                    Adapter.Fill(ds);
                }
            }
            return ds;
        }

        /// <summary>
        /// ExecuteScalar gives the first column of the first row, or null when there are no rows,
        /// so callers check for both null and DBNull.
        /// </summary>
        private object oScalar(string sSql, params object[] aParams)
        {
            using (NpgsqlConnection Connection = new NpgsqlConnection(_sConnectionString))
            {
                Connection.Open();
                using (NpgsqlCommand Command = CreateCommand(Connection, sSql, aParams))
                {
                    return Command.ExecuteScalar();
                }
            }
        }

        private int iExecute(string sSql, params object[] aParams)
        {
            using (NpgsqlConnection Connection = new NpgsqlConnection(_sConnectionString))
            {
                Connection.Open();
                using (NpgsqlCommand Command = CreateCommand(Connection, sSql, aParams))
                {
                    return Command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Replaces each named column of the first table with a byte-typed copy at the same
        /// position and under the same name. It adds a temporary _byte column, copies values
        /// through Convert.ToByte while keeping DBNull, removes the old column, then renames and
        /// reorders the new one. Names not in the table are skipped. A value outside 0 to 255
        /// throws OverflowException.
        /// </summary>
        private static DataSet ToByteColumns(DataSet ds, params string[] aColumns)
        {
            DataTable dtbl = ds.Tables[0];
            foreach (string sColumn in aColumns)
            {
                if (!dtbl.Columns.Contains(sColumn))
                {
                    continue;
                }
                DataColumn Old = dtbl.Columns[sColumn];
                DataColumn New = new DataColumn(sColumn + "_byte", typeof(byte));
                dtbl.Columns.Add(New);
                foreach (DataRow dr in dtbl.Rows)
                {
                    dr[New] = dr.IsNull(Old) ? (object)DBNull.Value : Convert.ToByte(dr[Old]);
                }
                int iOrdinal = Old.Ordinal;
                dtbl.Columns.Remove(Old);
                New.ColumnName = sColumn;
                New.SetOrdinal(iOrdinal);
            }
            return ds;
        }

        /// <summary>
        /// Returns null both when the row is missing and when its value is DBNull.
        /// </summary>
        public string GetParam(short iItemId, string sKey)
        {
            object oValue = oScalar(@"SELECT ""sValue"" FROM ""tblParams"" WHERE ""iItemId"" = @iItemId AND ""sKey"" = @sKey",
                "@iItemId", iItemId, "@sKey", sKey);
            return oValue == null || oValue == DBNull.Value ? null : oValue.ToString();
        }

        public string GetParamLong(short iItemId, string sKey)
        {
            return GetParam(iItemId, sKey);
        }

        /// <summary>
        /// Every related item id starts as iItemId and stays that way when tblItems has no row for
        /// it; a found row overrides all four.
        /// </summary>
        public CWhoAmI WhoAmI(short iItemId)
        {
            CWhoAmI WhoAmI = new CWhoAmI();
            WhoAmI.iItemId = iItemId;
            WhoAmI.iParentItemId = iItemId;
            WhoAmI.iRealParentItemId = iItemId;
            WhoAmI.iClientsItemId = iItemId;
            WhoAmI.iInvoiceItemId = iItemId;
            DataTable dtbl = dsFill(@"SELECT * FROM ""tblItems"" WHERE ""iItemId"" = @iItemId", "@iItemId", iItemId).Tables[0];
            if (dtbl.Rows.Count > 0)
            {
                DataRow dr = dtbl.Rows[0];
                WhoAmI.iParentItemId = Convert.ToInt16(dr["iParentItemId"]);
                WhoAmI.iRealParentItemId = Convert.ToInt16(dr["iRealParentItemId"]);
                WhoAmI.iClientsItemId = Convert.ToInt16(dr["iClientsItemId"]);
                WhoAmI.iInvoiceItemId = Convert.ToInt16(dr["iInvoiceItemId"]);
            }
            return WhoAmI;
        }

        /// <summary>
        /// Returns an empty string when the currency row is missing or its symbol is null.
        /// </summary>
        public string GetCurrencySymbol(short iCurrency)
        {
            object oSymbol = oScalar(@"SELECT ""sCurrencySymbol"" FROM ""tblCurrency"" WHERE ""iCurrencyId"" = @iCurrency",
                "@iCurrency", iCurrency);
            return oSymbol == null || oSymbol == DBNull.Value ? "" : oSymbol.ToString();
        }

        public string Translate(string sKey, eLang_t eLang)
        {
            return Translate(sKey, (short)eLang);
        }

        /// <summary>
        /// Falls back to the key itself when no text exists for that key and language.
        /// </summary>
        public string Translate(string sKey, short iLang)
        {
            object oText = oScalar(@"SELECT ""sText"" FROM ""tblTranslate"" WHERE ""sKey"" = @sKey AND ""iLang"" = @iLang",
                "@sKey", sKey, "@iLang", iLang);
            return oText == null || oText == DBNull.Value ? sKey : oText.ToString();
        }

        /// <summary>
        /// A zero branch id or zero sub item id turns off that filter, so 0, 0 returns every sub
        /// item of the item.
        /// </summary>
        public DataSet dsSubItems(short iItemId, short iItemBranchId, int iSubItemId)
        {
            return dsFill(@"SELECT * FROM ""tblSubItems""
                WHERE ""iItemId"" = @iItemId
                  AND (@iItemBranchId = 0 OR ""iItemBranchId"" = @iItemBranchId)
                  AND (@iSubItemId = 0 OR ""iSubItemId"" = @iSubItemId)
                ORDER BY ""iSort"", ""iSubItemId""",
                "@iItemId", iItemId, "@iItemBranchId", iItemBranchId, "@iSubItemId", iSubItemId);
        }

        /// <summary>
        /// Missing orders read as status 1 and iOTH_HU 0. A line is kept when it starts before
        /// dtEnd and ends at or after dtStart, so a line ending exactly at dtStart is included but
        /// one starting exactly at dtEnd is not. With a non-zero branch, lines that have no sub
        /// item row drop out.
        /// </summary>
        public DataSet dsReservations_2(short iItemId, short iItemBranchId, DateTime dtStart, DateTime dtEnd)
        {
            return dsFill(@"SELECT L.""iReservationsLineId"", L.""iOrderId"", L.""iSubItemId"", L.""iRoomId"",
                    L.""dtStart"", L.""dtEnd"", COALESCE(O.""iStatus"", 1) AS ""iStatus"",
                    COALESCE(O.""iOTH_HU"", 0) AS ""iOTH_HU"", L.""iAdults"" + L.""iChilds"" AS ""iBeds""
                FROM ""tblResLines"" L
                LEFT JOIN ""tblOrders"" O ON O.""iItemId"" = L.""iItemId"" AND O.""iOrderId"" = L.""iOrderId"" AND O.""iLineType"" = L.""iLineType""
                LEFT JOIN ""tblSubItems"" S ON S.""iItemId"" = L.""iItemId"" AND S.""iSubItemId"" = L.""iSubItemId""
                WHERE L.""iItemId"" = @iItemId
                  AND (@iItemBranchId = 0 OR S.""iItemBranchId"" = @iItemBranchId)
                  AND L.""dtStart"" < @dtEnd AND L.""dtEnd"" >= @dtStart",
                "@iItemId", iItemId, "@iItemBranchId", iItemBranchId, "@dtStart", dtStart, "@dtEnd", dtEnd);
        }
    }
}
