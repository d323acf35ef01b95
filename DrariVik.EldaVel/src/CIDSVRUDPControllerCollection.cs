/*
 * Holds CIDSVRController_UDP instances. Clear disposes each non-null item before removing them
 * all; Remove and RemoveAt do not dispose.
 */
using System.Collections.ObjectModel;

namespace DrariVik.EldaVel
{
    public class CIDSVRUDPControllerCollection : Collection<CIDSVRController_UDP>
    {
        protected override void ClearItems()
        {
            foreach (CIDSVRController_UDP cidCon in base.Items)
            {
                if (cidCon != null)
                    cidCon.Dispose();
            }

            base.ClearItems();
        }
    }
}
