using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
	public partial class ClassExtender825
	{
		// The item-change handler Register hooks: it changes nothing.
		private void ItemChangedAfter(object sender, ItemChangedEventArgs e)
		{
		}
	}
}
