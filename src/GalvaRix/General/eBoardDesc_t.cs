/*
 * Three description modes, numbered from 1 rather than 0.
 */
namespace GalvaRix
{
	//	eBoardDesc_t
	public enum eBoardDesc_t{
		LongDesc=1,
		ShortDesc=2,
		Concatenated=3
	}
}
