/*
 * Three fill sources numbered 0 to 2, with UserRequest as zero.
 */
namespace GalvaRix
{
	public enum eFillSource_t{
		UserRequest=0,
		Charts=1,
		fromLive=2
	}
}
