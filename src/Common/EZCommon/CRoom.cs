/*
 * Data record naming a room within a sub-item.
 */
namespace EZCommon
{
    public class CRoom
    {
        public short iRoomId;
        public int iSubItemId;
        public string sRoomName;
    }
}
