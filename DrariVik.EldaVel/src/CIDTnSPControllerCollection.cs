/*
 * Clearing the collection calls Dispose on each non-null item before the items are removed; Remove
 * and index replacement don't call it.
 */
namespace DrariVik.EldaVel
{
    using System.Collections.ObjectModel;

	public class CIDTnSPControllerCollection : Collection<CIDTnSPController_TCP>
	{
		protected override void ClearItems()
		{
			foreach (CIDTnSPController_TCP item in Items)
			{
				if (item != null)
				{
					item.Dispose();
				}
			}

			base.ClearItems();
		}
	}
}
