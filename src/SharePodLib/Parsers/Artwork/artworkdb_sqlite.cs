/*
 * Declares the album sub-kinds of a device photo library and the contract for a photo database
 * bound to an iPhoneDevice. An implementation adds and removes folders and photos, lists the items
 * of an album, returns thumbnails as NSImage, reloads, saves and syncs, with three events for
 * sync.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Windows.Forms;
using quameVik.Device;
using MonoMac.AppKit;

namespace SharePodLib.Parsers.Artwork
{
    public enum pItemTypeSub
    {
        Hidden = -2, //隐藏
        Delete = -1, //已经删除的相册
        Normal = 0, //最近打开
        Panoramic = 1, //全景照片
        AlbumPhone = 2, //手机照片
        ScreenShot = 10, //屏幕快照
        SlowMotion = 101, //慢动作
        TimeLap = 102, //定时拍摄
        Selfie = 103, //自拍
        ContinuousShots = 104, //连拍快照
    }

    public interface ISqlitePhotoDB : IDisposable
    {
        event EventHandler SyncStart;
        event EventHandler SyncEnd;
        event EventHandler<SyncPhotoEventArgs> SyncProgress;

        AlbumItem AddFolder(string strTitle);
        PhotoItem AddPhoto(string imgFile, AlbumItem pFolder, Size thumbnailSize);

        List<PhotoItem> GetItems(AlbumItem album);
        NSImage GetThumbnailOfNSImage(string strPathOnPhone);
        bool Reload();
        void RemoveFolder(AlbumItem folder);
        void RemovePhoto(PhotoItem item);
        bool Save();
        bool Sync();

        List<AlbumItem> Albums { get; }

        /// <summary>
        /// Keyed by sub-kind, so a special album is reached directly, and the dictionary holds at
        /// most one album per kind.
        /// </summary>
        Dictionary<pItemTypeSub, AlbumItem> SpecialAlbums { get; }

        iPhoneDevice Device { get; }
    }

}
