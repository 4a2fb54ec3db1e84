using System.IO;
using System.Threading.Tasks;
using DRADELIN.Base.Common.Utils.Streaming;
using DRADELIN.Services.Equifax.DataModel;

namespace DRADELIN.Services.Equifax
{
    /// <summary>
    /// Represents an Equifax service.
    /// </summary>
    public class Service : IService
    {
        /// <summary>
        /// Создаёт отчет в формате МИКР.
        /// </summary>
        /// <param name="report">
        /// Объект МИКР отчёта.
        /// </param>
        /// <returns>
        /// Байтовый поток МИКР отчёта.
        /// </returns>
        public byte[] CreateReportXml(CreditReport report)
        {
            // Each call creates a new Core. Core holds no state, so nothing is shared between
            // calls.
            var core = new Core();

            return core.SerializeReportToBytesArray(report);
        }

        /// <summary>
        /// Создаёт отчет в формате МИКР асинхронно.
        /// </summary>
        /// <param name="report">
        /// The МИКР Report object.
        /// </param>
        /// <returns>
        /// Байтовый поток МИКР отчёта.
        /// </returns>
        public async Task<byte[]> CreateReportXmlAsync(CreditReport report, System.Threading.CancellationToken ct)
        {
            var core = new Core();            

            return await core.SerializeReportToBytesArrayAsync(report, ct);
        }

        /// <summary>
        /// Создаёт архив МИКР отчёта.
        /// </summary>
        /// <param name="report">
        /// The МИКР Report object.
        /// </param>
        /// <param name="fileName"></param>
        /// <returns>
        /// Байтовый поток МИКР архива.
        /// </returns>
        public byte[] CreateReport(CreditReport report, string fileName)
        {
            var core = new Core();            

            // Path.ChangeExtension forces the archive entry to end in .xml whatever extension
            // fileName has, for example "r.zip" becomes "r.xml". A null fileName gives a null
            // entry name, which ZipData rejects with ArgumentNullException.
            using (var dataStream = core.SerializeReport(report))
            using (var compressedStream = core.ZipData(dataStream, Path.ChangeExtension(fileName, "xml")))
            using (var memoryStream = compressedStream.GetOrCreateMemoryStreamFromStream())
            {
                compressedStream.CopyTo(memoryStream);

                var bytes = memoryStream.ToArray();

                // The order is fixed: the archive bytes pass through SignData first and then
                // CipherData.
                bytes = core.SignData(bytes);
                bytes = core.CipherData(bytes);

                return bytes;
            }
        }

        /// <summary>
        /// Создаёт архив МИКР отчёта.
        /// </summary>
        /// <param name="report">
        /// The МИКР Report object.
        /// </param>
        /// <param name="fileName"></param>
        /// <returns>
        /// Байтовый поток МИКР архива.
        /// </returns>
        public async Task<byte[]> CreateReportAsync(CreditReport report, string fileName, System.Threading.CancellationToken ct)
        {
            var core = new Core();

            // The streams are disposed in reverse order: the output stream first, then the
            // archive, then the XML stream.
            using (var dataStream = await core.SerializeReportAsync(report, ct))
            using (var compressedStream = await core.ZipData(dataStream, Path.ChangeExtension(fileName, "xml"), ct))
            using (var outStream = await compressedStream.GetOrCreateMemoryStreamFromStreamAsync(ct))
            {
                await compressedStream.CopyToAsync(outStream, ct);

                var bytes = await System.Threading.Tasks.Task.Run(() => outStream.ToArray(), ct);

                bytes = await core.SignDataAsync(bytes, ct);
                bytes = await core.CipherDataAsync(bytes, ct);

                return bytes;
            }
        }
    }
}
