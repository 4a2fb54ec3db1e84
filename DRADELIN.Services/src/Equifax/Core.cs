using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml.Serialization;
using DRADELIN.Base.Common.Utils.Streaming;
using DRADELIN.Services.Equifax.DataModel;

namespace DRADELIN.Services.Equifax
{
    /// <summary>
    /// Builds the bureau file: XML in Windows-1251, then zipped. The class keeps no state, so each
    /// caller creates its own instance.
    /// </summary>
    public class Core
    {
        /// <summary>
        /// Serializes the given <see cref="CreditReport"/> to <see cref="byte"/> collection
        /// and returns it.
        /// </summary>
        /// <param name="report">
        /// The <see cref="CreditReport"/> instance to serialize.
        /// </param>
        /// <returns>
        /// <see cref="byte"/> collection.
        /// </returns>
        public byte[] SerializeReportToBytesArray(CreditReport report)
        {
            if (report == null)
            {
                throw new System.ArgumentNullException(nameof(report));
            }

            // Both streams are disposed here, and ToArray copies the bytes out before that
            // happens.
            using (var reportStream = SerializeReport(report))
            using (var memoryStream = reportStream.GetOrCreateMemoryStreamFromStream())
            {
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Serializes the given <see cref="CreditReport"/> to <see cref="byte"/> collection 
        /// asynchronously and returns it.
        /// </summary>
        /// <param name="report">
        /// The <see cref="CreditReport"/> instance to serialize.
        /// </param>
        /// <returns>
        /// <see cref="byte"/> collection.
        /// </returns>
        public async System.Threading.Tasks.Task<byte[]> SerializeReportToBytesArrayAsync(CreditReport report, System.Threading.CancellationToken ct)
        {
            if (report == null)
            {
                throw new System.ArgumentNullException(nameof(report));
            }

            using (var reportStream = SerializeReport(report))
            using (var memoryStream = await reportStream.GetOrCreateMemoryStreamFromStreamAsync(ct))
            {
                // ToArray copies the buffer, so the returned array stays valid after the stream is
                // disposed.
                return await System.Threading.Tasks.Task.Run(() => memoryStream.ToArray(), ct);
            }
        }

        /// <summary>
        /// Serializes the given <see cref="CreditReport"/> to the serialized bytes stream
        /// and returns it.
        /// </summary>
        /// <param name="report">
        /// The <see cref="CreditReport"/> instance to serialize.
        /// </param>
        /// <returns>
        /// The <see cref="Stream"/> instance with serialized data.
        /// </returns>
        /// <remarks>
        /// The resulting <see cref="Stream"/> must be disposed after usage. The
        /// property <see cref="Stream.Position"/> is reset to the zero (beginning of
        /// the stream) after serialization.
        /// </remarks>
        public Stream SerializeReport(CreditReport report)
        {
            if (report == null) throw new System.ArgumentNullException(nameof(report));

            // The namespace set with a single empty prefix stops XmlSerializer from writing its
            // default xsi and xsd declarations on the root element.
            XmlSerializer serializer = new XmlSerializer(typeof(CreditReport));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            MemoryStream dataStream = null;

            try
            {
                dataStream = new MemoryStream();

                // Code page 1251 is the encoding required for the bureau file. The last argument,
                // leaveOpen set to true, keeps dataStream usable after the writer is disposed.
                // Disposing the writer flushes its 80 KB buffer into the stream.
                using (StreamWriter tw = new StreamWriter(dataStream, Encoding.GetEncoding(1251), 1024 * 80, true))
                {
                    serializer.Serialize(tw, report, ns);
                }

                // The stream is rewound so that the caller can read it from the start without
                // seeking.
                dataStream.Position = 0;

                return dataStream;
            }
            catch
            {
                // The stream is disposed only on failure. On success, ownership passes to the
                // caller, who must dispose it.
                dataStream?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Serializes the given <see cref="CreditReport"/> to the serialized bytes stream
        /// asynchronously and returns it.
        /// </summary>
        /// <param name="report">
        /// The <see cref="CreditReport"/> instance to serialize.
        /// </param>
        /// <param name="ct">
        /// The <see cref="System.Threading.CancellationToken"/> cancellation token.
        /// </param>
        /// <returns>
        /// <see cref="Stream"/>
        /// The <see cref="Stream"/> instance with serialized data.
        /// </returns>
        /// <remarks>
        /// The resulting <see cref="Stream"/> must be disposed after usage. The
        /// property <see cref="Stream.Position"/> is reset to the zero (beginning of
        /// the stream) after serialization.
        /// </remarks>
        public async System.Threading.Tasks.Task<Stream> SerializeReportAsync(CreditReport report, System.Threading.CancellationToken ct)
        {
            if (report == null) throw new System.ArgumentNullException(nameof(report));

            XmlSerializer serializer = new XmlSerializer(typeof(CreditReport));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            MemoryStream dataStream = null;

            try
            {
                dataStream = new MemoryStream();

                using (StreamWriter tw = new StreamWriter(dataStream, Encoding.GetEncoding(1251), 1024 * 80, true))
                {
                    // Cancellation is only checked before the work starts. Once Serialize is
                    // running, it runs to completion.
                    await System.Threading.Tasks.Task.Run(() => 
                    { 
                        serializer.Serialize(tw, report, ns); 
                    }, ct);
                }

                // Rewinding only after the writer's using block has finished ensures that the
                // flushed bytes are already in the stream.
                dataStream.Position = 0;

                return dataStream;
            }
            catch
            {
                dataStream?.Dispose();
                throw;
            }
        }
        
        /// <summary>
        /// Compresses the given <see cref="Stream"/> to the file with given name inside
        /// archive and returns resulting stream.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> instance to compress.
        /// </param>
        /// <param name="fileName">
        /// The file name inside the archived data.
        /// </param>
        /// <returns>
        /// The compressed <see cref="Stream"/> instance.
        /// </returns>
        public Stream ZipData(Stream stream, string fileName)
        {
            // Reading starts at the stream's current position. A stream that has not been rewound
            // would produce an empty or partial archive entry.
            if (stream == null) throw new System.ArgumentNullException(nameof(stream));
            if (!stream.CanRead) throw new System.ArgumentException(nameof(stream));
            if (string.IsNullOrEmpty(fileName)) throw new System.ArgumentNullException(nameof(fileName));

            MemoryStream compressedFileStream = null;

            try
            {
                compressedFileStream = new MemoryStream();

                // leaveOpen is set to true so that compressedFileStream survives the disposal of
                // the archive and can be returned.
                using (var zipArchive = new ZipArchive(compressedFileStream, ZipArchiveMode.Update, true))
                {
                    // The entry is created with the name exactly as given. The caller decides the
                    // extension.
                    var zipArchiveEntry = zipArchive.CreateEntry(fileName);

                    using (var zipEntryStream = zipArchiveEntry.Open())
                    {
                        stream.CopyTo(zipEntryStream);
                    }

                    compressedFileStream.Position = 0;

                    return compressedFileStream;
                }
            }
            catch
            {
                compressedFileStream?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Compresses the given <see cref="Stream"/> to the file with given name inside
        /// archive and returns resulting stream asynchronously.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> instance to compress.
        /// </param>
        /// <param name="fileName">
        /// The file name inside the archived data.
        /// </param>
        /// <returns>
        /// The compressed <see cref="Stream"/> instance.
        /// </returns>
        public async System.Threading.Tasks.Task<Stream> ZipData(Stream stream, string fileName, System.Threading.CancellationToken ct)
        {
            // The same rules apply as in the synchronous overload: the stream must be readable and
            // fileName must not be empty.
            if (stream == null) throw new System.ArgumentNullException(nameof(stream));
            if (!stream.CanRead) throw new System.ArgumentException(nameof(stream));
            if (string.IsNullOrEmpty(fileName)) throw new System.ArgumentNullException(nameof(fileName));

            MemoryStream compressedFileStream = null;

            try
            {
                compressedFileStream = new MemoryStream();

                using (var zipArchive = new ZipArchive(compressedFileStream, ZipArchiveMode.Update, true))
                {
                    var zipArchiveEntry = zipArchive.CreateEntry(fileName);

                    using (var zipEntryStream = zipArchiveEntry.Open())
                    {
                        // The token is passed to CopyToAsync, so cancelling stops the copy and the
                        // catch block below disposes the partial archive.
                        await stream.CopyToAsync(zipEntryStream, ct);
                    }

                    compressedFileStream.Position = 0;

                    return compressedFileStream;
                }
            }
            catch
            {
                compressedFileStream?.Dispose();
                throw;
            }
        }

        public byte[] SignData(byte[] data)
        {
            return data;
        }

        public async System.Threading.Tasks.Task<byte[]> SignDataAsync(byte[] data, System.Threading.CancellationToken ct)
        {
            return data;
        }

        public byte[] CipherData(byte[] data)
        {
            return data;
        }

        public async System.Threading.Tasks.Task<byte[]> CipherDataAsync(byte[] data, System.Threading.CancellationToken ct)
        {
            return data;
        }
    }
}
