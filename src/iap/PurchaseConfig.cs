/*
 * Config asset that holds a store public key and exposes fixed store and payment type strings.
 */
using UnityEngine;

namespace iap
{
    public class PurchaseConfig : common.ScriptableConfig<PurchaseConfig>
    {
        public string googlePlayPublicKey;

        /// <summary>
        /// Both properties are static constants and do not depend on any config instance.
        /// </summary>
        public static string store
        {
            get
            {
                return "GooglePlay";
            }
        }

        public static string payType
        {
            get
            {
                return "GooglePlay_yh";
            }
        }
    }
}
