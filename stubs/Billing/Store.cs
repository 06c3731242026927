// Stand-in for the app store's billing service (Google Play billing behind IAPScript): there is no store here,
// so every purchase answers not bought and a restore returns nothing.
using System;
using UnityEngine;

namespace Billing
{
    public static class Store
    {
        /// <summary>Asks the store to buy a product; the answer is always: not bought.</summary>
        public static void Purchase(string productId, Action<string, bool> result)
        {
            Debug.Log("[Store] purchase " + productId + ": not bought");
            result(productId, false);
        }

        /// <summary>Asks the store for the products bought before; the answer is always: none.</summary>
        public static void Restore(Action<string[]> result)
        {
            Debug.Log("[Store] restore: nothing");
            result(new string[0]);
        }
    }
}
