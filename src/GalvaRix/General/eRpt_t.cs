/*
 * Five report kinds numbered 0 to 4, with Kitchen as the zero default.
 */
namespace GalvaRix
{
	//	eRpt_t
	public enum eRpt_t{
		Kitchen=0,
		DininigRoom=1,
		EasyMeal=2,
		DinningRoom_ByRoom=3,
		DinningRoom_ByOrder=4
	}
}
