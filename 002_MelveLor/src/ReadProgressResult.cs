/*
 * Result subclass that adds a settable FullPath string.
 */
using MelveLor;

namespace MelveLor
{
	public class ReadProgressResult : Result
	{
		public ReadProgressResult ()
		{
		}

		public string FullPath { get; set; }
	}
}
