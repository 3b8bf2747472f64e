/*
 * Keeps one photo database object per identifier and builds it by device version. InstancePhotoDB
 * returns the cached object; it replaces and reloads that object when its device is disconnected
 * or isReload is set. Create picks the class.
 */
using System;
using System.Collections.Generic;
using MonoMac.AppKit;
using quameVik.Device;

namespace SharePodLib.Parsers.Artwork {
    /// <summary>
    /// SqlitePhotoDB帮助类
    /// </summary>
    public class SqlitePhotoDBHelper {
        // mutex
        private static object lockObj = new object();
        /// <summary>
        /// Keyed by identifier and touched only under lockObj.
        /// </summary>
        private static Dictionary<string, ISqlitePhotoDB> actives = new Dictionary<string, ISqlitePhotoDB>();

        /// <summary>
        /// 初始化一个数据库实体.
        /// </summary>
        /// <param name="device">指定设备.</param>
        /// <param name="isReload">是否强制重新读取.</param>
        /// <returns>返回一个SqlitePhotoDB实体.</returns>
        public static ISqlitePhotoDB InstancePhotoDB(iPhoneDevice device, Boolean isReload) {
            // Uses the device's own identifier as the cache key.
            return InstancePhotoDB(device, isReload, device.Identifier);
        }
        public static ISqlitePhotoDB InstancePhotoDB(iPhoneDevice device,
                                                     Boolean isReload,
                                                     string tempIndentifier) {
            lock (lockObj) {
                if (actives.ContainsKey(tempIndentifier)) {
                    ISqlitePhotoDB ipfd = actives[tempIndentifier];
                    // The old object is disposed and removed before the new one is added, because
                    // Add throws on a duplicate key.
                    if ((!ipfd.Device.IsConnected) || (isReload)) {
                        ipfd.Dispose();
                        actives.Remove(tempIndentifier);
                        ISqlitePhotoDB ipfdNew = Create(device);
                        actives.Add(tempIndentifier, ipfdNew);
                        // Reload runs inside the lock, so concurrent callers wait until the new
                        // database is loaded.
                        ipfdNew.Reload();
                    }
                }
                else {
                    ISqlitePhotoDB ipfd = Create(device);
                    actives.Add(tempIndentifier, ipfd);
                    ipfd.Reload();
                }
                return actives[tempIndentifier];
            }
        }

        public static ISqlitePhotoDB Create(iPhoneDevice device) {
            ISqlitePhotoDB photoDB = null;
            // Thresholds are checked from highest down: version 750 gets the 7X class, and 450
            // gets the 4X class.
            if (device.VersionNumber >= 800) {
                photoDB = new SqlitePhotoDB_8X(device);
            }
            else if (device.VersionNumber >= 700) {
                photoDB = new SqlitePhotoDB_7X(device);
            }
            else if (device.VersionNumber >= 600) {
                photoDB = new SqlitePhotoDB_6X(device);
            }
            else if (device.VersionNumber >= 500) {
                photoDB = new SqlitePhotoDB_5X(device);
            }
            else {
                photoDB = new SqlitePhotoDB_4X(device);
            }
            return photoDB;
        }
    }
}
