/*
 * Two kinds, with Reg as 0 and Actv as 1.
 */
namespace GalvaRix
{
	public enum eCleanRoomType_t{
		Reg=0,
		Actv=1
	}
}
