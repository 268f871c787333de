/*
 * Tests PurchaseMgr together with the Lua IAP modules. Boot resets the manager, starts the scene's
 * server, boots, and swaps MenuIAPShop.PurchaseComplete for a recorder, so each reported (Result,
 * payload) lands in results in order. Ready also steps until initialization completes. The tests
 * cover building products from the server's package list, retrying after a failed list,
 * RequestPurchase's error codes, and how receipts and the pay request decide the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iap;
using lua;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    public class IapTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so results starts empty every time.
        /// </summary>
        readonly List<(Result, object)> results = new List<(Result, object)>();
        PurchaseMgr mgr;
        LuaTable iapMgr;

        void Boot()
        {
            InstanceTemplate<PurchaseMgr>.DestroyInstance();
            Scene.StartServer();
            Scene.Boot();
            mgr = PurchaseMgr.instance;
            iapMgr = (LuaTable)Init.luaVm.Require("IAP.IAPMgr");
            var shop = (LuaTable)Init.luaVm.Require("IAP.MenuIAPShop");
            shop["PurchaseComplete"] = new Action<Result, object>((r, p) => results.Add((r, p)));
        }

        void Ready()
        {
            Boot();
            mgr.Initialize();
            Assert.True(Scene.StepUntil(() => mgr.isInitialized));
        }

        /// <summary>
        /// Finds the loading overlay by its clone name among untagged objects.
        /// </summary>
        static bool Overlay() => GameObject.FindGameObjectsWithTag("Untagged").Any(g => g.name == "P_InstantLoading(Clone)");

        void Buy()
        {
            var p = mgr.ProductFromId("coins_small");
            // The Payload is itself JSON whose json field is order-1, and Pending means the
            // purchase is not finished yet.
            p.receipt = """{"Payload":"{\"json\":\"order-1\"}"}""";
            Assert.Equal(PurchaseProcessingResult.Pending, mgr.ProcessPurchase(new PurchaseEventArgs(p)));
        }

        [Fact]
        public void InitializeAddsTheServerPackages()
        {
            Boot();
            // Two calls in a row leave the manager uninitialized until steps finish it, and a
            // later call keeps the same product objects.
            mgr.Initialize();
            mgr.Initialize();
            Assert.False(mgr.isInitialized);
            Assert.True(Scene.StepUntil(() => mgr.isInitialized));
            Assert.True((bool)iapMgr.Invoke1("CheckPackages"));
            var noAds = mgr.ProductFromId("no_ads");
            Assert.Equal(ProductType.NonConsumable, noAds.definition.type);
            Assert.Equal(ProductType.Consumable, mgr.ProductFromId("coins_large").definition.type);
            Assert.True(Scene.StepUntil(() => iapMgr["records"] != null));
            mgr.Initialize();
            Assert.Same(noAds, mgr.ProductFromId("no_ads"));
        }

        [Fact]
        public void InitializeRetriesAfterFailureAndAddsEachIdOnce()
        {
            Boot();
            // A null package list makes the first try fail, and a further step still leaves the
            // manager uninitialized.
            iapMgr["GetPackages"] = new Func<object, object>(_ => null);
            mgr.Initialize();
            Assert.True(Scene.StepUntil(() => (bool)iapMgr.Invoke1("CheckPackages")));
            EngineHost.Step();
            Assert.False(mgr.isInitialized);
            // The same first package sits at both indexes, and initialization then completes
            // within the call, knowing coins_small but not no_ads.
            var twice = new LuaTable(Init.luaVm);
            twice[1] = twice[2] = ((LuaTable)iapMgr["packages"])[1];
            iapMgr["GetPackages"] = new Func<object, object>(_ => twice);
            mgr.Initialize();
            Assert.True(mgr.isInitialized);
            Assert.NotNull(mgr.ProductFromId("coins_small"));
            Assert.Null(mgr.ProductFromId("no_ads"));
        }

        [Fact]
        public void RequestPurchaseIsDeclinedUnpaid()
        {
            Boot();
            // Before initialization the answer is NotInitialize, and an unknown id gives
            // ProductNotAvailable. An accepted request shows the overlay until the next step,
            // which brings a ClientSideError with PaymentDeclined.
            Assert.Equal(Error.NotInitialize, mgr.RequestPurchase("coins_small"));
            mgr.Initialize();
            Assert.True(Scene.StepUntil(() => mgr.isInitialized));
            Assert.Equal(Error.ProductNotAvailable, mgr.RequestPurchase("gems"));
            Assert.Null(mgr.ProductFromId("gems"));
            Assert.Equal(Error.OK, mgr.RequestPurchase("coins_small"));
            Assert.True(Overlay());
            EngineHost.Step();
            Assert.False(Overlay());
            Assert.Equal((Result.ClientSideError, (object)(int)PurchaseFailureReason.PaymentDeclined), results.Single());
            // A failure reported while nothing is pending adds no result.
            mgr.OnPurchaseFailed(mgr.ProductFromId("coins_small"), PurchaseFailureReason.UserCancelled);
            Assert.Single(results);
        }

        [Fact]
        public void ReceiptsFailWithoutPayloadOrServerPayment()
        {
            Ready();
            // A Payload without the json field ends the purchase at once with SignatureInvalid.
            var p = mgr.ProductFromId("coins_small");
            p.receipt = """{"Payload":"{}"}""";
            Assert.Equal(PurchaseProcessingResult.Complete, mgr.ProcessPurchase(new PurchaseEventArgs(p)));
            Assert.Equal((Result.ClientSideError, (object)(int)PurchaseFailureReason.SignatureInvalid), results.Last());
            Buy();
            // While Buy's purchase is pending, a new request gets Purchasing. Without a confirmed
            // payment, the purchase ends with a VerificationError for the product.
            Assert.Equal(Error.Purchasing, mgr.RequestPurchase("coins_small"));
            Assert.True(Scene.StepUntil(() => results.Count == 2));
            Assert.Equal((Result.VerificationError, (object)"coins_small"), results.Last());
            Assert.False(mgr.isPurchasing);
        }

        [Fact]
        public void PaidPurchaseSucceeds()
        {
            Ready();
            // The pay request reports success only when rc is order-1, the value Buy put in the
            // payload, and Success then arrives without stepping.
            iapMgr["SendPayRequest"] = new Action<object, string, string, string, string, Action<bool>>((t, id, tr, rc, st, done) => done(rc == "order-1"));
            Buy();
            Assert.Equal((Result.Success, (object)"coins_small"), results.Single());
            Assert.False(mgr.isPurchasing);
        }
    }
}
