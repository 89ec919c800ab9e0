namespace GalvaRix
{
	//	eRpt_t
	public enum eRpt_t{
		Kitchen=0,
		DininigRoom=1
	}
}
