/*
 * Upserts a text parameter keyed by item and key, inserting it when new or overwriting the stored
 * value when that item already has the key.
 */
namespace EZCommon
{
    public partial class BCDBInterface
    {
        public bool SetParam(short iItemId, string sKey, string sValue)
        {
            // ON CONFLICT turns a repeated key into an update, so the call succeeds on first and
            // later saves alike; true means iExecute reported a positive count.
            return iExecute(@"INSERT INTO ""tblParams"" (""iItemId"", ""sKey"", ""sValue"") VALUES (@iItemId, @sKey, @sValue)
                ON CONFLICT (""iItemId"", ""sKey"") DO UPDATE SET ""sValue"" = EXCLUDED.""sValue""",
                "@iItemId", iItemId, "@sKey", sKey, "@sValue", sValue) > 0;
        }
    }
}
