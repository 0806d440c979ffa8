// Stand-in for Unity IAP (UnityEngine.Purchasing), the billing behind MyInApp and OneStoreIapManager: no store is
// reached and nothing is paid, so every purchase fails ("purchase <id> failed: unpaid"), unless a test's own
// code has set Pays (Engine.Reset sets it back to false).

using System;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        public static bool Pays { get; set; }

        static UnityPurchasing()
        {
            Engine.Resetting += () => Pays = false;
        }

        // onPurchased(productId) when paid; otherwise onFailed(productId, reason)
        public static void Purchase(string productId, Action<string> onPurchased, Action<string, string> onFailed)
        {
            if (!Pays)
            {
                Engine.Output("purchase " + productId + " failed: unpaid");
                if (onFailed != null)
                    onFailed(productId, "unpaid");
                return;
            }
            Engine.Output("purchase " + productId + " paid");
            if (onPurchased != null)
                onPurchased(productId);
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    // imported by the game, never used: the namespace needs a type to exist
    internal static class Placeholder
    {
    }
}
