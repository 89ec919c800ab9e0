/*
 * Takes its values from e104_DoneByAction through casts, so the two enums stay numerically aligned
 * at 1, 2 and 3.
 */
namespace EZCommon
{
    public enum eRoomReceptionState_t
    {
        MarkCleanRoom = (int)e104_DoneByAction.MarkedClean,
        BlockRoomNoCleaning = (int)e104_DoneByAction.RoomClosed,
        uBlockRoomNoCleaning = (int)e104_DoneByAction.RoomMarkedDirty
    }
}
