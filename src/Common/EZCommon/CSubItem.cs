namespace EZCommon
{
    public class CSubItem
    {
        public short iItemId;
        public int iSubItemId;
        public bool bDorm;
        public string sName = "";
    }
}
