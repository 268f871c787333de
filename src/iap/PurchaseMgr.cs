/*
 * Connects Unity IAP to the Lua module IAP.IAPMgr, which supplies the package list, the package
 * check and the server calls. Initialize asks Lua for the store list, waits each frame until
 * CheckPackages is true and requests past purchase records. It then registers each Lua package
 * with a store-specific builder and starts UnityPurchasing. OnInitialized keeps the controller and
 * indexes available products by store id, which RequestPurchase needs. A purchase shows a loading
 * screen, is verified through Lua in ProcessPurchase and is confirmed only after that succeeds,
 * with results passed through purchasingComplete to IAP.MenuIAPShop in Lua.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using lua;
using SimpleJSON;

namespace iap {

    public class PurchaseMgr : InstanceTemplate<PurchaseMgr>, IStoreListener
    {
        private LuaTable luaIapMgr;
        public bool isInitializing { get; private set; }
        public bool isInitialized { get; private set; }
        public bool isPurchasing { get; private set; }

        IStoreController controller;
        IExtensionProvider exProvider;
        PurchaseComplete purchasingComplete;

        Dictionary<string, Product> allProducts = new Dictionary<string, Product>();

        GameObject loading;
        /// <summary>
        /// Constructing the manager needs Init.luaVm, so Init must have woken first.
        /// </summary>
        public PurchaseMgr()
        {
            isInitializing = false;
            isInitialized = false;
            isPurchasing = false;

            var lua = Init.luaVm;

            luaIapMgr = lua.Require("IAP.IAPMgr") as LuaTable;
        }


        public Product ProductFromId(string id)
        {
            Product p;
            // Returns null for an id not in allProducts, which holds only products that were
            // available at initialization.
            allProducts.TryGetValue(id, out p);
            return p;
        }

        protected override void OnDestroy()
        {
            if (luaIapMgr != null)
            {
                // Releases the C# handle to the Lua table when the singleton is destroyed.
                luaIapMgr.Dispose();
            }

            luaIapMgr = null;
        }

        /// <summary>
        /// 启动初始化
        /// </summary>
        public void Initialize()
        {
            // DoInitialize stores this callback as purchasingComplete, so every purchase result
            // ends in HandleComplete.
            common.CommonApplication.StartCoroutine(DoInitialize(delegate (Result r, object p) 
            {
                HandleComplete(r, p);
            }), null);
        }

        IEnumerator DoInitialize(PurchaseComplete complete)
        {
            ConfigureProducts(true);
            // Polls Lua CheckPackages once per frame, and nothing below runs until it returns
            // true.
            while (!hasAllProducts)
            {
                yield return null;
            }

            GetPurchaseRecord();//从服务器拉去所有的购买记录

            // The flags are checked only after the wait, so a second Initialize still repeats both
            // Lua requests before stopping here; a finished setup skips configuration.
            if(isInitialized)
            {
            }
            else if (isInitializing)
            {
                yield break;
            }
            else
            {
                isInitializing = true;
                purchasingComplete = complete;
                ConfigurationBuilder builder;

                // The ios and GooglePlay stores use the standard module, and GooglePlay also gets
                // the public key from PurchaseConfig; every other store uses the Ext module with
                // its SKU delegate.
                if (PurchaseConfig.store == "ios" || PurchaseConfig.store == "GooglePlay")
                {
                    var module = StandardPurchasingModule.Instance();
                    builder = ConfigurationBuilder.Instance(module);

                    //为google play设置RSA公钥
                    if (PurchaseConfig.store == "GooglePlay")
                    {
                        builder.Configure<IGooglePlayConfiguration>().SetPublicKey(common.ScriptableConfig<PurchaseConfig>.instance.googlePlayPublicKey);
                    }
                }
                else
                {
                    var module1 = UnityEngine.Purchasing.Ext.PurchasingModule.Instance();
                    UnityEngine.Purchasing.Ext.CNStoreImpl.skuRetrieveDelegate =
                       new UnityEngine.Purchasing.Ext.SkuRetrieveDelegate(RetrieveDelegate);
                    builder = ConfigurationBuilder.Instance(module1);
                }

                HashSet<string> added = new HashSet<string>();
                LuaTable xls = luaIapMgr.Invoke1("GetPackages") as LuaTable;
                if (xls != null)
                {
                    // Lua arrays are 1-based, so the loop runs from 1 to Length; productType "0"
                    // gives Consumable, any other number NonConsumable, and a non-numeric value
                    // makes int.Parse throw.
                    for (int i = 1; i <= xls.Length; i++)
                    {
                        LuaTable entry = xls[i] as LuaTable;
                        string id = (string)entry["packageID"];
                        int tp = int.Parse((string)entry["productType"]);
                        // A packageID listed twice is registered once, with the type of its first
                        // entry.
                        if (!added.Contains(id))
                        {
                            builder.AddProduct(id, (tp == 0) ? ProductType.Consumable : ProductType.NonConsumable);
                            added.Add(id);
                        }
                    }
                }
                // The outcome arrives later through OnInitialized or OnInitializeFailed, and
                // isInitializing stays true until then.
                UnityPurchasing.Initialize(this, builder);
            }
        }

        void UpdateProducts()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Available items:");

            // Rebuilt from scratch; only products the store marks available are kept, keyed by
            // store-specific id, and Add throws if two of them share an id.
            allProducts.Clear();

            foreach (var p in controller.products.all)
            {
                if (p.availableToPurchase)
                {
                    sb.AppendLine(string.Join(" - ",
                        new[]{
                        p.definition.storeSpecificId,
                        p.metadata.localizedTitle,
                        p.metadata.localizedDescription,
                        p.metadata.isoCurrencyCode,
                        p.metadata.localizedPrice.ToString(),
                        p.metadata.localizedPriceString
                        }));

                    allProducts.Add(p.definition.storeSpecificId, p);
                }
            }
        }

        bool hasAllProducts
        {

            get
            {
                return (bool)luaIapMgr.Invoke1("CheckPackages");
            }
        }

        void RetrieveDelegate(System.Action<List<UnityEngine.Purchasing.Ext.Sku>> complete)
        {
        }

        public Error RequestPurchase(string packageID)
        {

            // Checks run in this order: not initialized, purchase already being processed, unknown
            // id.
            if (!isInitialized)
            {
                return Error.NotInitialize;
            }
            else if(isPurchasing)
            {
                return Error.Purchasing;
            }
            else
            {
                if (allProducts.ContainsKey(packageID))
                {
                    return DoPurchase(allProducts[packageID]);
                }
                else
                {
                    return Error.ProductNotAvailable;
                }
            }
        }

        Error DoPurchase(Product product, string storeName = null)
        {
            // isPurchasing is not set here but only once ProcessPurchase runs; OK means only that
            // the store request started, and the result comes through ProcessPurchase or
            // OnPurchaseFailed.
            loading = MenuLoading.ShowLoading();

            controller.InitiatePurchase(product);
            return Error.OK;
        }

        // interface
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // The controller is kept for the later InitiatePurchase and ConfirmPendingPurchase
            // calls.
            this.controller = controller;
            exProvider = extensions;

            UpdateProducts();

            isInitialized = true;

            isInitializing = false;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // isInitialized stays false, so a later Initialize reaches configuration again; no
            // result is reported.
            isInitializing = false;
        }

        // 返回 处理结果，
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            return ProcessPurchase(e.purchasedProduct, e.purchasedProduct.definition.storeSpecificId, e.purchasedProduct.transactionID, e.purchasedProduct.hasReceipt, e.purchasedProduct.receipt);
        }

        private PurchaseProcessingResult ProcessPurchase(Product purchasedProduct, string storeSpecificId, string transactionID, bool hasReceipt, string rawReceipt)
        {
            isPurchasing = true;

            JSONClass entry = JSON.Parse(rawReceipt) as JSONClass;
            string payload = string.Empty;
            string googlePlaySignature = string.Empty;
            if (PurchaseConfig.store == "ios")
            {
                payload = entry["Payload"];
            }

            if (PurchaseConfig.store == "GooglePlay")
            {
                // For Google Play, Payload is itself a JSON string, and its json field becomes the
                // payload that is sent for verification.
                var x = entry["Payload"];
                var json = JSONNode.Parse(x);
                payload = json["json"];
                googlePlaySignature = json["signature"];

            }


            if (PurchaseConfig.store == "ios" || PurchaseConfig.store == "GooglePlay")
            {
                // A purchase with no receipt or payload is reported as ClientSideError with
                // SignatureInvalid and returned as Complete, so the store ends the transaction
                // without verification.
                if (!hasReceipt || string.IsNullOrEmpty(payload))
                {
                    isPurchasing = false;
                    if (loading != null)
                    {
                        MonoBehaviour.Destroy(loading);
                        loading = null;
                    }

                    if (purchasingComplete != null)
                    {
                        purchasingComplete(Result.ClientSideError, PurchaseFailureReason.SignatureInvalid);
                    }
                    return PurchaseProcessingResult.Complete;
                }

                // The server check runs through Lua; returning Pending keeps the transaction open
                // until the callback confirms it.
                VerifyPurchaseFromSvr(storeSpecificId, transactionID, payload, delegate (bool suc)
                {
                    isPurchasing = false;
                    if (loading != null)
                    {
                        MonoBehaviour.Destroy(loading);
                        loading = null;
                    }

                    if (suc)
                    {

                        if (purchasedProduct != null)
                        {
                            // Confirming only after the server succeeds completes the pending
                            // transaction with the store.
                            controller.ConfirmPendingPurchase(purchasedProduct);
                        }
                        if (purchasingComplete != null)
                        {
                            purchasingComplete(Result.Success, storeSpecificId);
                        }

                    }
                    else
                    {
                        // On failure the purchase is not confirmed and stays pending with the
                        // store.
                        purchasingComplete(Result.VerificationError, storeSpecificId);
                    }
                }
                );

                return PurchaseProcessingResult.Pending;
            }

            // Other stores skip verification: the loading screen is closed and Complete is
            // returned with no result callback.
            isPurchasing = false;
            if (loading != null)
            {
                MonoBehaviour.Destroy(loading);
                loading = null;
            }

            return PurchaseProcessingResult.Complete;
        }


        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            isPurchasing = false;
            if (loading != null)
            {
                MonoBehaviour.Destroy(loading);
                loading = null;
            }
            // A user cancel closes the loading screen but reports nothing; other failures are
            // reported as ClientSideError with the reason.
            if (p == PurchaseFailureReason.UserCancelled)
            {
                 return;
            }
       
            if(purchasingComplete != null)
            {
                purchasingComplete(Result.ClientSideError, p);
            }
        }

        public void RestorePurchases()
        {
            if (!isInitialized)
            {
                return;
            }
        }

        void ConfigureProducts(bool init)
        {
           luaIapMgr.Invoke("SendGetStoreList", PurchaseConfig.store);
        }

        void GetPurchaseRecord()
        {
            luaIapMgr.Invoke("SendGetPayRecords");
        }

        void VerifyPurchaseFromSvr(string storeSpecificId, string transactionID, string receipt, System.Action<bool> complete)
        {
            // complete is handed to Lua, which must call it with true or false to end the pending
            // purchase flow.
            luaIapMgr.Invoke("SendPayRequest", storeSpecificId, transactionID, receipt, PurchaseConfig.store, complete);
        }

        private void HandleComplete(Result result, object product)
        {
            var lua = Init.luaVm;
            LuaTable luaIAP = lua.Require("IAP.MenuIAPShop") as LuaTable;
            // product is the store id for success and verification failure, and a
            // PurchaseFailureReason for client-side errors; it is passed to Lua unchanged.
            luaIAP.InvokeStatic1("PurchaseComplete", result, product);
        }
    }
}
