/*
 * Data holder pairing a room and clean id with a decimal time value.
 */
namespace GalvaRix.Model
{
    public class CleanTime
    {
        public byte RefType { get; set; }
        public short RoomId { get; set; }
        public short CleanId { get; set; }
        public decimal Time { get; set; }
    }
}
