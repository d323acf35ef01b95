/*
 * Holds SKT controllers and disposes each non-null one when the collection is cleared; Remove and
 * index replacement do not dispose.
 */
namespace DrariVik.EldaVel
{
    using System.Collections.ObjectModel;

	public class CIDSKTControllerCollection : Collection<CIDSKTController>
	{
		protected override void ClearItems()
		{
			foreach (CIDSKTController item in Items)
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
