/*
 * Builds the on-disk file names of a database and opens or deletes those files. Every database
 * file name starts with Path.Combine(folder, name) and ends in .nidb. DeleteAll relies on that
 * extension, and on .blob, to clear a folder.
 */
using System;
using System.IO;

namespace Database
{
    public static class DatabaseFiles
    {
        public const string FileExtension = ".nidb";

        public static String BuildStructurePath(String folder, String name)
        {
            // Example: folder data and name db give data/db.database.struct.nidb, with the
            // platform's path separator.
            return Path.Combine(folder, name) + ".database.struct.nidb";
        }

        private static void DeleteMatching(String folder, String pattern)
        {
            String[] files = Directory.GetFiles(folder, pattern);
            for (int i = 0; i < files.Length; i++)
            {
                File.Delete(files[i]);
            }
        }

        /// <summary>
        /// Deletes every .nidb and .blob file in the folder, whichever database it belongs to. A
        /// folder that does not exist is left alone.
        /// </summary>
        public static void DeleteAll(String folder)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            try
            {
                DeleteMatching(folder, "*" + FileExtension);
                DeleteMatching(folder, "*.blob");
            }
            catch (Exception ex)
            {
                // A failure is registered with the application's error log and then thrown again.
                Application.Game2.Errors.registerException(ex, "");
                throw ex;
            }
        }

        public static String BuildTablePath(String folder, String name, String table)
        {
            return Path.Combine(folder, name) + "." + table + ".table.nidb";
        }

        public static String BuildIndexPath(String folder, String name, String table, String index)
        {
            // Example: data, db, table orders and index idx give data/db.orders.idx.index.nidb.
            return Path.Combine(folder, name) + "." + table + "." + index +
                ".index.nidb";
        }

        public static bool Exists(String folder, String name)
        {
            FileInfo info = new FileInfo(BuildStructurePath(folder, name));
            return info.Exists;
        }

        public static void OpenBuffered(String path, FileMode mode, out FileStream fileStream,
            out BufferedStream bufferedStream)
        {
            fileStream = File.Open(path, mode, FileAccess.ReadWrite);
            // The caller gets and owns both streams. Buffered writes reach the file only when the
            // BufferedStream is flushed or closed.
            bufferedStream = new BufferedStream(fileStream, 16 * 1024);
        }

        public static void OpenReadWrite(String path, FileMode mode, out FileStream fileStream,
            out BinaryReader reader, out BinaryWriter writer)
        {
            fileStream = File.Open(path, mode, FileAccess.ReadWrite);
            // Reader and writer share one FileStream and therefore one position.
            reader = new BinaryReader(fileStream);
            writer = new BinaryWriter(fileStream);
        }
    }
}
