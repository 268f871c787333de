/*
 * Bridges Lua scripts to PointcutMgr: Lua passes a pointcut id, optional current values and
 * callbacks, and reads back state, configured limits and rewards as Lua tables. EnterPoint and
 * TriggerPointcut keep the Lua callbacks alive past the call. They mute music through SoundMgr
 * when the manager signals, and restore it when the trigger callback runs. Each Lua function is
 * released right after it is invoked. The getters look the pointcut up again on every call and
 * copy plain values into a new table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using lua;
using common.pointcut;


class PointcutMgr_Lua
{
    public static void EnterPoint(string id, LuaTable parameter, LuaFunction triggerCallback, LuaFunction complete)
    {
        // The id "Play" is ignored: no values are set and the manager is never entered.
        if (!"Play".Equals(id))
        {
            Dictionary<string, ILimitation> currentValues = InstanceTemplate<PointcutMgr>.instance.GetPointcut(id)?.limitations;
            if (parameter != null)
            {  //  获取Lua穿过来的值  该参数数据带有currentValue值  如累计分享  ->  设置当前分享次数值
                lua.Api.lua_pushnil(Init.luaVm);
                // Standard Lua table walk: nil is pushed as the first key, and lua_next replaces
                // the key with the next key and value until it returns 0.
                while (lua.Api.lua_next(Init.luaVm, 3) != 0)
                {
                    string key = lua.Api.lua_tostring(Init.luaVm, -2);
                    var value = Init.luaVm.ValueAt(-1);
                    // Each key names one of the pointcut's limitations; each value must be a whole
                    // number: a fraction arrives as a double and the (int) unboxing throws.
                    currentValues[key].currentValue = (int)value;
                    // Pops the value and leaves the key on the stack for the next lua_next call.
                    lua.Api.lua_pop(Init.luaVm, 1);
                }
                lua.Api.lua_pop(Init.luaVm, 1);
            }

            LuaFunction localComplete = null;  //  结束的回调  lua方法
            if (complete != null)
            {
                // Retained because the callback may run after this method returns; the matching
                // Dispose follows its invocation below.
                localComplete = complete.Retain();
            }

            LuaFunction localTriggerCallback = null;  //  触发广告的回调
            if (triggerCallback != null)
            {
                localTriggerCallback = triggerCallback.Retain();
            }

            InstanceTemplate<PointcutMgr>.instance.EnterPoint(id,
                (values) =>
                {
                    // currentValues already is the pointcut's own limitations, the object passed
                    // here, so the values set above have reached the manager.
                    values = currentValues;
                }, () =>
                {
                    // Music is muted here and set back to 1 in the trigger callback, so it stays
                    // silent between those two calls.
                    InstanceTemplate<SoundMgr>.instance.SetVolumeWithoutSave(SoundMgr.Mixer.Music, 0);
                }, (triggerState) =>
                {
                    if (localTriggerCallback != null)
                    {
                        localTriggerCallback.Invoke(triggerState);
                        localTriggerCallback.Dispose();
                    }

                    InstanceTemplate<SoundMgr>.instance.SetVolumeWithoutSave(SoundMgr.Mixer.Music, 1);
                }, (rewardType, rewardCount) =>
                {
                    if (localComplete != null)
                    {
                        localComplete.Invoke(rewardType, rewardCount);
                        localComplete.Dispose();
                    }
                });
            Debug.Log("广告id到底是什么:" + id);
        }
    }


    /// <summary>
    /// Same callback wiring as EnterPoint, without the id check or any values passed in from Lua.
    /// </summary>
    public static void TriggerPointcut(string id, LuaFunction triggerCallback, LuaFunction complete)
    {
        LuaFunction localComplete = null;  //  结束的回调  lua方法
        if (complete != null)
        {
            localComplete = complete.Retain();
        }

        LuaFunction localTriggerCallback = null;  //  触发广告的回调
        if (triggerCallback != null)
        {
            localTriggerCallback = triggerCallback.Retain();
        }

        InstanceTemplate<PointcutMgr>.instance.TriggerPointcut(id, () =>
        {
            InstanceTemplate<SoundMgr>.instance.SetVolumeWithoutSave(SoundMgr.Mixer.Music, 0);
        }, (triggerState) =>
        {
            if (localTriggerCallback != null)
            {
                localTriggerCallback.Invoke(triggerState);
                localTriggerCallback.Dispose();
            }

            InstanceTemplate<SoundMgr>.instance.SetVolumeWithoutSave(SoundMgr.Mixer.Music, 1);
        }, (rewardType, rewardCount) =>
        {
            if (localComplete != null)
            {
                localComplete.Invoke(rewardType, rewardCount);
                localComplete.Dispose();
            }
        });
    }

    //  获取当前值状态
    public static LuaTable GetPointCutCurValue(string id)
    {
        LuaTable ltable = new LuaTable(Init.luaVm);
        Pointcut pointcut = InstanceTemplate<PointcutMgr>.instance.GetPointcut(id);
        //  必有
        ltable["reach"] = pointcut.reach;  //  触发当前的值
        ltable["triggerReach"] = pointcut.triggerReach;  //  当前累计触发的次数

        // Only the first limitation in dictionary order is copied; with one entry whose
        // currentValue is 2, the table holds reach, triggerReach and limitation = 2.
        if (pointcut.limitations != null && pointcut.limitations.Count > 0)  //  额外有的临时数据
        {
            ltable["limitation"] = pointcut.limitations.First().Value.currentValue;  //  获取第一个目标值 一般用于累计分享
        }

        return ltable;
    }

    //  该数据存储表里面的数据
    public static LuaTable GetPointCutLimition(string id)
    {
        LuaTable ltable = new LuaTable(Init.luaVm);
        Pointcut pointcut = InstanceTemplate<PointcutMgr>.instance.GetPointcut(id);

        // Unlike GetPointCutCurValue, these values come from the pointcut's definition, the
        // configured targets, not the running counts.
        ltable["reach"] = pointcut.definition.reach;  //  触发当前的值
        ltable["triggerReach"] = pointcut.definition.triggerReach;  //  当前累计触发的次数
        if (pointcut.definition.limitations != null && pointcut.definition.limitations.Count > 0)
        {
            ltable["limitation"] = pointcut.definition.limitations.First().Value;  //  累计分享目标值  如  做累计分享需要达到3次  这里的值放的是3
        }

        return ltable;
    }

    //  返回配置中的奖励
    public static LuaTable GetPointCutReward(string id)
    {
        LuaTable ltable = new LuaTable(Init.luaVm);
        Pointcut pointcut = InstanceTemplate<PointcutMgr>.instance.GetPointcut(id);
        // Keys are capitalized here, unlike the lowercase keys of the other getters.
        ltable["RewardType"] = pointcut.definition.rewardType;
        ltable["RewardCount"] = pointcut.definition.rewardCount;
        return ltable;
    }

    public static bool CouldShow(string id)
    {
        Pointcut pointcut = InstanceTemplate<PointcutMgr>.instance.GetPointcut(id);
        return pointcut.CouldShow();
    }

}
