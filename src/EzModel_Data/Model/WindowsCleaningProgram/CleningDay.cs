/*
 * Holds one date; CleningReport keeps a list of these.
 */
using System;

namespace GalvaRix
{
	public class CleningDay
	{
		public DateTime Date { get; set; }
	}
}
