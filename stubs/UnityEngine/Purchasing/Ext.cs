// Stand-in for Unity IAP, a billing service (not Unity IAP): the extension module of the other app
// stores; its SKU delegate is kept and never called.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing.Ext
{
    public class Sku
    {
    }

    public delegate void SkuRetrieveDelegate(Action<List<Sku>> complete);

    public static class CNStoreImpl
    {
        public static SkuRetrieveDelegate skuRetrieveDelegate;
    }

    public class PurchasingModule : AbstractPurchasingModule
    {
        private static PurchasingModule instance;

        private PurchasingModule()
        {
        }

        public static PurchasingModule Instance()
        {
            if (instance == null)
            {
                instance = new PurchasingModule();
            }
            return instance;
        }
    }
}
