/*
 * Five grouping modes numbered 0 to 4; ByOrder shares ByDate's value 0.
 */
namespace GalvaRix
{
	//	eDinningRoomGroupBy_t
	public enum eDinningRoomGroupBy_t{
		ByDate=0,
        ByRoom=1,
        ByRes=2,
        ByRoomSingleMeal=3,
        BySalesSegment=4,
        ByOrder=ByDate
	}
}
