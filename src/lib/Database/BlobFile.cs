/*
 * Stores one binary large object as its own file, named by a GUID, in the store's folder. One
 * constructor refers to an existing file by id; the other copies a source stream into a new file.
 * OpenStream opens that file for shared read and write and registers the stream with the engine.
 * Delete releases the id in the engine before removing the file.
 */
using System;
using System.IO;
using Resources;

namespace Database
{
    class BlobFile
    {
        private StorageEngine engine;
        private String id;

        internal BlobFile(StorageEngine engine, String id)
        {
            this.engine = engine;
            this.id = id;
        }

        internal BlobFile(StorageEngine engine, Stream source)
        {
            this.engine = engine;
            id = Guid.NewGuid().ToString();
            // CreateNew fails when a file of that name already exists, so an existing blob is
            // never overwritten.
            Stream target = File.Open(GetPath(), FileMode.CreateNew, FileAccess.ReadWrite);
            try
            {
                // A MemoryStream is written out whole with WriteTo, whatever its current position.
                // The early return still runs the finally block.
                if (source is MemoryStream)
                {
                    ((MemoryStream)source).WriteTo(target);
                    return;
                }
                if (source.CanSeek)
                {
                    // Other streams are rewound when they can seek, then copied in 16 KB chunks
                    // until Read returns 0.
                    source.Seek(0, SeekOrigin.Begin);
                }
                const int bufferSize = 16384;
                byte[] buffer = new byte[bufferSize];
                while (true)
                {
                    int read = source.Read(buffer, 0, bufferSize);
                    if (read == 0)
                    {
                        return;
                    }
                    target.Write(buffer, 0, read);
                }
            }
            finally
            {
                // Both the target and the caller's source stream are closed, on success or
                // failure.
                source.Close();
                target.Close();
            }
        }

        internal void Delete()
        {
            engine.ReleaseBlob(id);
            // Any error from deleting the file is swallowed. Once the engine release succeeds,
            // Delete does not throw.
            try
            {
                File.Delete(GetPath());
            }
            catch (Exception)
            {
            }
        }

        internal String GetId()
        {
            return id;
        }

        private String GetPath()
        {
            // Example: folder data and id abc give data/abc.blob, which the *.blob pattern in
            // DatabaseFiles.DeleteAll also removes.
            return Path.Combine(engine.GetStore().GetFolder(), id) + ".blob";
        }

        public Stream OpenStream()
        {
            Stream stream = File.Open
                (GetPath(), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            engine.TrackStream(id, stream);
            return stream;
        }
    }
}
