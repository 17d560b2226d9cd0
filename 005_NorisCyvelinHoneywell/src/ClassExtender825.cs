using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
	public partial class ClassExtender825
	{
		// The part of this extender that holds its item-change handler is not in the sources, and nothing
		// tells what it did; Register hooks it, so it stands here and changes nothing.
		private void ItemChangedAfter(object sender, ItemChangedEventArgs e)
		{
		}
	}
}
