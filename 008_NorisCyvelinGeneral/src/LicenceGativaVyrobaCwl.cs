/*
 * Declares a cowley class whose single public method has an empty body.
 */
using Noris.Srv;

namespace Noris.Cyvelin.General
{
	public class LicenceGativaVyrobaCwl : NrsCowley
	{
		#region Cowley code
		public void LicenceGativaVyroba()
		{
			
		}
		#endregion
	}
}
