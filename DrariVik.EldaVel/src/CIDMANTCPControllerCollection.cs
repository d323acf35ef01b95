/*
 * Holds CIDMANController_TCP instances. Clear disposes each non-null item before removing them
 * all; Remove and RemoveAt do not dispose.
 */
using System.Collections.ObjectModel;

namespace DrariVik.EldaVel
{
    public class CIDMANTCPControllerCollection : Collection<CIDMANController_TCP>
    {
        protected override void ClearItems()
        {
            foreach (CIDMANController_TCP cidCon in base.Items)
            {
                if (cidCon != null)
                    cidCon.Dispose();
            }

            base.ClearItems();
        }
    }
}
