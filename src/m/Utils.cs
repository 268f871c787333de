/*
 * Static helpers for Manhattan distance, timed recharge counters on tick timestamps, and a
 * hot-update store for JSON data under persistentDataPath/HotUpdate. Data is stored as
 * name_version, and a separate name_ver file holds the current version. ReadJsonFile uses that
 * version to prefer the hot-update file and falls back to JsonDataReader when the file is absent
 * or throws while loading. Unless unenc is set, the bytes are decrypted and unzipped before
 * parsing.
 */
using System;
using System.IO;
using UnityEngine;
using SimpleJSON;

namespace m {
    public class Utils {

        public static float GetManhattanDist(Vector3 a, Vector3 b)
        {
            Vector3 c = a - b;

            // For example, (1,2,3) and (4,0,3) give 3 + 2 + 0 = 5.
            return Mathf.Abs(c.x) + Mathf.Abs(c.y) + Mathf.Abs(c.z);
        }

        /// <summary>
        /// 充值计算
        /// </summary>
        /// <param name="nextRechargeTime">下次充值时间</param>
        /// <param name="curTimes">当前充值次数</param>
        /// <param name="maxRecoverableTimes">可充值的最大次数</param>
        /// <param name="duration">充值间隔</param>
        /// <returns>true 已经充值false没有充值</returns>
        public static bool Recharge(ref long nextRechargeTime, ref int curTimes, int maxRecoverableTimes,
            int duration) {
            // A negative diff means the due time has passed, and its size is the overdue time in
            // ticks.
            long diff = nextRechargeTime - MyTime.UtcNow.Ticks;
            
            if (diff < 0) {
                if (curTimes < maxRecoverableTimes) {
                    // At the cap the count stays put, but the timer still moves on.
                    curTimes += 1;
                }

                // Adding the negative diff keeps the schedule tied to the old due time. If a
                // charge was due 2 s ago with a 10 s duration, the next is due in 8 s. Only one
                // charge is granted per call, so after several missed periods each call adds one
                // until the timer catches up.
                nextRechargeTime = MyTime.UtcNow.AddSeconds(duration).Ticks + diff;

                return true;
            }

            return false;
        }

        public static bool Recharge(ref long nextRechargeTime, ref float curTimes, int maxRecoverableTimes,
            int duration) {
            long diff = nextRechargeTime - MyTime.UtcNow.Ticks;
            if (diff < 0) {
                if (curTimes < maxRecoverableTimes) {
                    curTimes += 1f;
                }

                nextRechargeTime = MyTime.UtcNow.AddSeconds(duration).Ticks + diff;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same timing rule, for callers that keep no counter.
        /// </summary>
        public static bool Recharge(ref long nextRechargeTime, int duration) {
            long diff = nextRechargeTime - MyTime.UtcNow.Ticks;
            if (diff < 0) {
                nextRechargeTime = MyTime.UtcNow.AddSeconds(duration).Ticks + diff;

                return true;
            }

            return false;
        }

        private static string ReadJsonVersion(string name) {
            string strJsonPath = Path.Combine(BuildEnv.persistentDataPath, kHotUpdate);
            strJsonPath = Path.Combine(strJsonPath, name + "_ver");
            
            // A missing or unreadable version file gives an empty version, and lookups then use
            // the file name "name_".
            if (File.Exists(strJsonPath)) {
                try {
                    return File.ReadAllText(strJsonPath);
                } catch (Exception) {
                }
            }

            return string.Empty;
        }

        private static void WriteJsonVersion(string name, string version) {
            string strJsonPath = Path.Combine(BuildEnv.persistentDataPath, kHotUpdate);
            strJsonPath = Path.Combine(strJsonPath, name + "_ver");
            // Any error is swallowed, so the version may stay unrecorded.
            try {
                string dir = Path.GetDirectoryName(strJsonPath);
                if (!Directory.Exists(dir)) {
                    Directory.CreateDirectory(dir);
                }

                File.WriteAllText(strJsonPath, version);
            } catch (Exception) {
            }
        }

        const string kHotUpdate = "HotUpdate";
        public static JSONClass ReadJsonFile(string name, bool unenc = false) {
            string version = ReadJsonVersion(name);
            string strJsonPath;
            if (HotUpdateJsonFileExists(name, version, out strJsonPath)) {
                try {
                    byte[] bytes = File.ReadAllBytes(strJsonPath);

                    if (!unenc) {
                        ResCrypt.Decrypt(ref bytes);
                        ResCrypt.UnzipIfNeeded(ref bytes);
                    }

                    // An exception in reading, decrypting or parsing falls through to the bundled
                    // copy. A root that is not a JSON object returns null with no fallback.
                    return SimpleJSON.JSON.ParseFromBytes(bytes) as JSONClass;
                } catch (System.Exception) {
                }
            }

            return JsonDataReader.ReadJsonFile(name, unenc);
        }

        public static bool WriteJsonFile(string name, string version, byte[] data) {

            try {
                string strJsonPath = Path.Combine(BuildEnv.persistentDataPath, kHotUpdate);
                strJsonPath = Path.Combine(strJsonPath, name + "_" + version);
                // Forward slashes in the name or version become the native separator, and the
                // directory is created for nested names.
                if (Path.DirectorySeparatorChar != '/') {
                    strJsonPath = strJsonPath.Replace('/', Path.DirectorySeparatorChar);
                }
                string dir = Path.GetDirectoryName(strJsonPath);
                if (!Directory.Exists(dir)) {
                    Directory.CreateDirectory(dir);
                }

                File.WriteAllBytes(strJsonPath, data);
                // The version marker is written only after the data is saved, so a failed data
                // write leaves the old version in use. A failed marker write is swallowed and
                // still returns true.
                WriteJsonVersion(name, version);

                return true;
            } catch (Exception) {
                return false;
            }
        }

        public static bool HotUpdateJsonFileExists(string name, string version, out string path) {
            path = Path.Combine(BuildEnv.persistentDataPath, kHotUpdate);
            path = Path.Combine(path, name + "_" + version);
            return File.Exists(path);
        }

        public static bool HotUpdateJsonFileExists(string name, string version) {
            string filePath = Path.Combine(BuildEnv.persistentDataPath, kHotUpdate);
            filePath = Path.Combine(filePath, name + "_" + version);
            return File.Exists(filePath);
        }

        /// <summary>
        /// Only the version marker is deleted, not the data files. ReadJsonFile then looks for
        /// "name_" and otherwise uses the bundled copy. Returns false when there was no marker or
        /// deletion failed.
        /// </summary>
        public static bool HotUpdateRemoveJsonFile(string name) {
            string strJsonPath = Path.Combine(BuildEnv.persistentDataPath, kHotUpdate);
            strJsonPath = Path.Combine(strJsonPath, name + "_ver");
            try {
                if (File.Exists(strJsonPath)) {
                    File.Delete(strJsonPath);
                    return true;
                }
            } catch (Exception) {
            }

            return false;
        }

        public static string StringFormat(string s, params object[] list) {
            // Thin wrapper around string.Format with the same rules for placeholders.
            return string.Format(s, list);
        }
    }
}
