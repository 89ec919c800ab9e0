/*
 * Action codes 1 to 3 with no zero member; eRoomReceptionState_t reuses these values.
 */
namespace EZCommon
{
    public enum e104_DoneByAction
    {
        MarkedClean = 1,
        RoomClosed = 2,
        RoomMarkedDirty = 3
    }
}
