/*
 * Channel that reports tracking events to the TalkingData analytics SDK. Every event ends in
 * CustomEvent, which sends the id name with parameters flattened to strings. Session start,
 * session end and login also call the SDK's session and account setup before forwarding.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace tracking
{
    class TalkingData : EventsInterface
    {
        private TDGAAccount account;

        protected override void CustomEvent(ID id, JSONClass parameters)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            foreach (KeyValuePair<string, JSONNode> e in parameters)
            {
                dic.Add(e.Key, e.Value.Value);
            }

            // An event with no parameters still sends one placeholder entry rather than an empty
            // dictionary.
            if (dic.Count == 0)
            {
                dic.Add("_fake_parameter", 0);
            }

            TalkingDataGA.OnEvent(id.ToString(), dic);
        }

        protected override void GameStart(JSONClass parameters)
        {
            TalkingDataGA.OnStart(BuildEnv.talkingDataAppId, BuildEnv.appStoreChannelId.ToString());
            base.GameStart(parameters);
        }

        protected override void GameEnd(JSONClass parameters)
        {
            TalkingDataGA.OnEnd();
            base.GameEnd(parameters);
        }

        protected override void LoginSuccess(JSONClass parameters)
        {
            // Registers an anonymous account keyed by the device uuid, which also serves as its
            // name.
            this.account = TDGAAccount.SetAccount(common.Device.uuid);

            //*1. 设置账户类型
            account.SetAccountType(AccountType.ANONYMOUS);

            //*2. 设置账户名称
            account.SetAccountName(common.Device.uuid);

            //*3. 设置账户等级（一级）
            account.SetLevel(1);

            //*4. 设置游戏服务器（本地服务器）
            account.SetGameServer("local_server");
            base.LoginSuccess(parameters);
        }

        /// <summary>
        /// Ignores the incoming parameters and sends the device uuid plus the current UTC time in
        /// seconds since 1970.
        /// </summary>
        protected override void CustomTest(JSONClass parameters)
        {
            JSONClass p = new JSONClass();
            p.Add("uuid", common.Device.uuid);
            p.Add("time", new JSONData(MyTime.UtcNowInSecondsSince1970));
            CustomEvent(ID.CustomTest, p);
        }
    }
}
