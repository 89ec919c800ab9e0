namespace EZCommon
{
    public class CSubItem
    {
        public short iItemId;
        public int iSubItemId;
        public short iItemBranchId;
        public bool bDorm;
        public string sName = "";

        public string sDesc
        {
            get
            {
                return sName;
            }
        }
    }
}
