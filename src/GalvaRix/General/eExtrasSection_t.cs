/*
 * Two sections; Rooms is an alias equal to RoomExtras (1).
 */
namespace GalvaRix
{
	//	eExtrasSection_t
	public enum eExtrasSection_t{
		ResExtras=0,
		RoomExtras=1,
		Rooms=RoomExtras
	}
}
