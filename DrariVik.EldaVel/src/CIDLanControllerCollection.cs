/*
 * Holds CIDLanController instances. Clear disposes each non-null item before removing them all;
 * Remove and RemoveAt do not dispose.
 */
using System.Collections.ObjectModel;

namespace DrariVik.EldaVel
{
    public class CIDLanControllerCollection : Collection<CIDLanController>
    {
        protected override void ClearItems()
        {
            foreach (CIDLanController cidCon in base.Items)
            {
                if (cidCon != null)
                    cidCon.Dispose();
            }

            base.ClearItems();
        }
    }
}
