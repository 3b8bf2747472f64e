/*
 * Builds the web-service addresses the client calls, mostly as string.Format templates whose {n}
 * slots take values such as softId, uuid or clientType. WebUrl fills its templates once in a
 * static constructor by appending each path to one base URL, and exposes some of them through
 * read-only properties. WebUrls reads further addresses from numbered slots of its urls array, or
 * concatenates them from its own productUrl on every read, and forwards its settings address to
 * WebUrl. Callers must pass string.Format at least as many arguments as the highest slot number
 * plus one, even where a number is skipped.
 */
namespace quameVik.CoreFoundation
{
    public class WebUrl
    {
        private static byte[] Key;
        /// <summary>
        /// Built on each read and has no placeholder, so it needs no formatting.
        /// </summary>
        public static string ScreenShotShellUrl
        {
            get { return productUrl + @"api4/service/tui"; }
        }
        public static string ServerAuthorizeReset
        {
            get { return serverAuthorizeReset; }
        }
        public static string ServerAuthorize
        {
            get { return serverAuthorize; }
        }
        public static string ServerAuthorizeSecond
        {
            get { return serverAuthorizeSecond; }
        }
        static string productUrl;
        static string serverAuthorizeReset;
        static string serverAuthorize;
        static string serverAuthorizeSecond;
        static string serverGetCosigned;
        static string serverSettingsUrl;
        static string serverChkAppVersionUrl;
        static string serverCodeUrl;
        public static string ServerSettingsUrl
        {
            get { return serverSettingsUrl; }
        }
        /// <summary>
        /// Runs before any static member of WebUrl is first read, so no property here returns null.
        /// Each template reuses productUrl, so the host is set in this one place.
        /// </summary>
        static WebUrl()
        {
            Key = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
            productUrl = @"http://service.vendor.example/";
            // The three authorize templates differ only in their authtype value (5, 1, 2), and
            // each takes the softId as {0}.
            serverAuthorizeReset = productUrl + @"api4/resources/versionauth/softId/{0}/authtype/5";
            serverAuthorize = productUrl + @"api4/resources/versionauth/softId/{0}/authtype/1";
            serverAuthorizeSecond = productUrl + @"api4/resources/versionauth/softId/{0}/authtype/2";
            serverGetCosigned = productUrl + @"api4/service/cosigned/softId/{0}/uuid/{1}";
            // Has two slots, {0} softId and {1} clientType; for example, Format(ServerSettingsUrl,
            // 12, 3) ends in softId/12/clientType/3.
            serverSettingsUrl = productUrl + @"api4/settings/versionsettings/softId/{0}/clientType/{1}";
            serverChkAppVersionUrl = productUrl + @"api4/resources/statementsettings/softId/{0}";
            serverCodeUrl = "http://www.vendor.example/index.php?m=User&yw=MsgPc&taask=SoftUserStatus";
        }
    }

    public partial class WebUrls
    {
        /// <summary>
        /// Properties that return urls[n] depend entirely on how that array is filled, and the
        /// index alone ties each name to its address.
        /// </summary>
        public static string GetChinaRubbishUnClearApp
        {
            get
            {
                return WebUrls.urls[36];
            }
        }

        public static string GetDownloadMobileConfigUrl
        {
            get
            {
                return WebUrls.urls[41];
            }
        }

        public static string GetDownloadNewZbUrl
        {
            get
            {
                return WebUrls.urls[42];
            }
        }

        public static string ServerGetCosigned
        {
            get
            {
                return WebUrls.urls[35];
            }
        }

        public static string GetDownloadSoftTypeUrl
        {
            get
            {
                return WebUrls.urls[43];
            }
        }

        public static string GetAuthorHelperUrl
        {
            get
            {
                return WebUrls.urls[44];
            }
        }

        public static string GetShareToSinaUrl
        {
            get
            {
                return WebUrls.urls[46];
            }
        }

        public static string GetChinaTuiDownloadStoreUrl
        {
            get
            {
                // Ends in ? and has no slots, so any query parameters have to be appended to it.
                return WebUrls.productUrl + "api4/service/ZbDownloadtermsStatisticsNew?";
            }
        }

        public static string GetTuiPersonalDownloadUrl
        {
            get
            {
                return WebUrls.urls[53];
            }
        }

        public static string GetResourceScreenShotDeviceUrl
        {
            get
            {
                // The slots appear out of order in the path ({8} first, then {9}, {0} and so on).
                // Format binds them by number, so callers pass ten arguments in index order from 0
                // to 9.
                return WebUrls.productUrl + "api4/resources/screens/clientType/{8}/clientBit/{9}/softId/{0}/authType/{1}/uuid/{2}/res-screen/{6}/devices/{3}/os/{4}/screens/{7}/model/{5}";
            }
        }

        public static string GetUpdateLogUrl
        {
            get
            {
                return WebUrls.urls[58];
            }
        }

        public static string GetCheckUpdateUrl
        {
            get
            {
                return WebUrls.urls[47];
            }
        }

        public static string GetMounterIniSettingUrl
        {
            get
            {
                return WebUrls.urls[11];
            }
        }

        public static string GetPostSoftDataUrl
        {
            get
            {
                // Takes six arguments, {0} to {5}, in path order.
                return WebUrls.productUrl + "api4/service/changeSoftData/softId/{0}/temp/{1}/type/{2}/clientType/{3}/data/{4}/uuid/{5}";
            }
        }

        public static string GetSiteSettingUrl
        {
            get
            {
                return WebUrls.urls[59];
            }
        }

        /// <summary>
        /// Same template as WebUrl.ServerSettingsUrl: {0} is softId and {1} is clientType.
        /// </summary>
        public static string GetSettingUrl
        {
            get
            {
                return WebUrl.ServerSettingsUrl;
            }
        }

        public static string GetUnableToIdentifyEquipmentUrl
        {
            get
            {
                // Only slot {7} appears, yet string.Format still needs eight arguments, and the
                // first seven are ignored.
                return WebUrls.productUrl + "api4/resources/getbr/clientType/{7}";
            }
        }

        public static string GetServerSoftInfo
        {
            get
            {
                // Takes five arguments. {4} clientType comes first in the path, while {0} is uuid
                // and {1} is softId.
                return WebUrls.productUrl + "api4/resources/version/clientType/{4}/uuid/{0}/softId/{1}/authtype/{2}/temp/{3}";
            }
        }

        public static string GetAppSyncUrl
        {
            get
            {
                // Takes four arguments. {3} clientType leads the path, followed by {0} softId, {1}
                // softVer and {2} devices.
                return WebUrls.productUrl + "api4/biz/update/clientType/{3}/softId/{0}/softVer/{1}/devices/{2}";
            }
        }

        public static string GetHomePageAdvertisingUrl
        {
            get
            {
                return WebUrls.urls[60];
            }
        }

        public static string GetFeedbackUrl
        {
            get
            {
                // Has nine slots, {0} to {8}. Free-text values such as remark or email go into the
                // path as given, because Format does no URL escaping.
                return WebUrls.productUrl + "api4/database/feedback/softId/{0}/softVer/{1}/productVer/{2}/productType/{3}/phoneModel/{4}/language/{5}/remark/{6}/email/{7}/osVer/{8}";
            }
        }

        public static string GetAuthroizeResultUrl
        {
            get
            {
                return WebUrls.urls[51];
            }
        }

        public static string GetSoftUpdateUrl
        {
            get
            {
                // Has eight slots, from {0} softId through {7} clientType, in path order.
                return WebUrls.productUrl + "api4/resources/version/softId/{0}/softVer/{1}/deviceGm/{2}/deviceSn/{3}/deviceFirmware/{4}/language/{5}/deviceName/{6}/clientType/{7}";
            }
        }

        public static string GetJailBreakUrl
        {
            get
            {
                return WebUrls.urls[40];
            }
        }

        public static string GetAboutHomeUrl
        {
            get
            {
                return WebUrls.urls[48];
            }
        }

        public static string GetFirmWireChnUrl
        {
            get
            {
                return WebUrls.urls[54];
            }
        }

        public static string GetFirmWireEnUrl
        {
            get
            {
                return WebUrls.urls[55];
            }
        }

        public static string ServerSoftUpdateUrl
        {
            get
            {
                // Slot {2} is never used and {5} and {8} sit out of order. The highest slot is
                // {9}, so ten arguments are still required and the third is ignored.
                return WebUrls.productUrl + "api4/resources/version/softId/{0}/versiontype/{1}/deviceModel/{3}/deviceVer/{4}/clientType/{6}/imei/{7}/imsi/{9}/uuid/{8}/deviceName/{5}";
            }
        }
    }
}
