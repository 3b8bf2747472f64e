using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CoreUtil
{
    // some constants and helper functions for the save files
    public static class SQLiteStorageHelpers
    {
        // these numbers dictate the history. After these maximum saves have accumulated,
        // older saves will be rolled (and deleted)
        public static readonly int c_MAX_BACKUPS_DAILY = 5; 
        /// <summary>
        /// Hourly backups are capped at 23, so together with the daily set they cover roughly a day
        /// of hourly history.
        /// </summary>
        public static readonly int c_MAX_BACKUPS_HOURLY = 23; 
        public static readonly int c_MAX_BACKUPS_INCREMENTAL = 12;

        // folder path for backups
        public static readonly string c_BACKUP_PATH = "./backups";

        // The names of the save file(s) are based on the local unix epoch and suffixed
        // with the save type. This means incremental saves are periodic (every x minutes)
        // hourly, and daily saves. This allows us to backup in a phased manner over time both saving space
        // and safeguarding us.
        // example: "2340234.main.inc.save"
        public enum SaveType
        {
            Incremental,
            Hourly,
            Daily,
        }

        /// <summary>
        /// Returns the full paths of this base name's saves of one type, newest first. The order is
        /// ordinal string order on the path, so it follows time only while every tag has the same
        /// number of digits.
        /// </summary>
        public static IEnumerable<string> GetAllSaveFiles( string baseFileName, SaveType _saveType = SaveType.Incremental )
        {
            string typeFilter = "";

            switch( _saveType )
            {
                case SaveType.Incremental:
                    typeFilter = "*." + baseFileName + ".inc.save";
                break;

                case SaveType.Daily:
                    typeFilter = "*." + baseFileName + ".daily.save";
                break;

                case SaveType.Hourly:
                    typeFilter = "*." + baseFileName + ".hourly.save";
                break;
            }

            // Descending order is what lets RollBackups keep the first N entries and delete the
            // rest.
            IEnumerable<string> saveFile =
                Directory.GetFiles( c_BACKUP_PATH, typeFilter )
                    .OrderByDescending( s => s );

            return saveFile;               
        }

        /// <summary>
        /// Returns the file name, not the path, of the newest save of any type whose tag is at or
        /// below _maxAge. A _maxAge of zero returns null without touching the disk.
        /// </summary>
        public static string GetLatestSave( string baseFileName, UInt64 _maxAge, string _logScope )
        {
            if( _maxAge == 0 )
            {
                return null;
            }

            // grabs all save files in order...
            IEnumerable<string> saveFile =
                Directory.GetFiles( c_BACKUP_PATH, "*." + baseFileName + ".*.save" )
                    .OrderByDescending( s => s );

            if( saveFile.Any() )
            {
                List<string> sortedList = saveFile.ToList();

                for( int i = 0; i < sortedList.Count; ++i )
                {
                    // strip file from path       
                    string fileName = Path.GetFileName( sortedList[ i ] );

                    // convert filename into tag
                    string fileTag = ParseBackupTag( fileName );

                    // convert tag to unixTimestamp
                    UInt64 fileTimestamp = 0;
                    // A tag that does not parse leaves the timestamp at zero, so that file counts
                    // as old enough and can be returned.
                    UInt64.TryParse( fileTag, out fileTimestamp );

                    // Files are walked newest first, so the first one at or below the limit is the
                    // latest usable save.
                    if( fileTimestamp > _maxAge )
                    {
                        using( new DebugLogScope( _logScope ) )
                        {
                            ShardEngineDebug.DebugLog( System.Diagnostics.TraceEventType.Information, "Skipping backup file: " + fileName + " file is newer than target timestamp of: " + _maxAge );
                        }
                    }
                    else
                    {
                        return Path.GetFileName( sortedList[ i ] );
                    }
                }
            }

            // not found
            return null;
        }

        /// <summary>
        /// The tag is everything before the first dot. For example, "2340234.main.inc.save" gives
        /// "2340234". A null name gives null.
        /// </summary>
        public static string ParseBackupTag( string _saveFile )
        {
            if( _saveFile != null )
            {
                string[] parts = _saveFile.Split( '.' );

                return parts.FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// An incremental name looks like "2340234.main.inc.save". It must match the pattern in
        /// GetAllSaveFiles, or rolling will never find the file.
        /// </summary>
        public static string BuildSaveFileName( string baseFileName, string _backupTag, SaveType _saveType = SaveType.Incremental )
        {
            string saveFileName = "";

            switch( _saveType )
            {
                case SaveType.Incremental:
                    saveFileName = _backupTag + "." + baseFileName + ".inc.save";
                break;

                case SaveType.Daily:
                    saveFileName = _backupTag + "." + baseFileName + ".daily.save";
                break;

                case SaveType.Hourly:
                    saveFileName = _backupTag + "." + baseFileName + ".hourly.save";
                break;
            }

            return saveFileName;
        }

        /// <summary>
        /// Each type is pruned on its own. Only the newest 12 incremental, 23 hourly and 5 daily
        /// saves are kept.
        /// </summary>
        public static void RollBackups( string baseFileName )
        {
            // if we have over c_MAX_BACKUPS_INCREMENTAL incremental saves, delete the oldest ones
            IEnumerable<string> incSaveFiles =
                GetAllSaveFiles( baseFileName, SaveType.Incremental ).Skip( c_MAX_BACKUPS_INCREMENTAL );

            foreach( string sf in incSaveFiles )
            {
                File.Delete( sf ); 
            }

            IEnumerable<string> hourSaveFiles = GetAllSaveFiles( baseFileName, SaveType.Hourly ).Skip( c_MAX_BACKUPS_HOURLY );

            foreach( string sf in hourSaveFiles )
            {
                File.Delete( sf );
            }

            IEnumerable<string> daySaveFiles =
                GetAllSaveFiles( baseFileName, SaveType.Daily ).Skip( c_MAX_BACKUPS_DAILY );

            foreach( string sf in daySaveFiles )
            {
                File.Delete( sf );
            }
        }
    }
}
