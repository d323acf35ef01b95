/*
 * Holds CIDSVRController_TCP instances. Clear disposes each non-null item before removing them
 * all; Remove and RemoveAt do not dispose.
 */
using System.Collections.ObjectModel;

namespace DrariVik.EldaVel
{
    public class CIDSVRTCPControllerCollection : Collection<CIDSVRController_TCP>
    {
        protected override void ClearItems()
        {
            foreach (CIDSVRController_TCP cidCon in base.Items)
            {
                if (cidCon != null)
                    cidCon.Dispose();
            }

            base.ClearItems();
        }
    }
}
