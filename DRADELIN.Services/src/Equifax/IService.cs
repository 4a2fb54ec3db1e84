/*
 * Declares a credit-report service that turns a CreditReport into bytes. Each operation comes in a
 * synchronous form and an asynchronous form that also takes a cancellation token.
 */
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Security;
using System.Xml.Serialization;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Services.Equifax.DataModel;

namespace DRADELIN.Services.Equifax
{
	public interface IService
	{
		byte[] CreateReportXml(CreditReport report);
		Task<byte[]> CreateReportXmlAsync(CreditReport report, CancellationToken ct);

		/// <summary>
		/// Unlike CreateReportXml, this one also takes a file name along with the report.
		/// </summary>
		byte[] CreateReport(CreditReport report, string fileName);
		Task<byte[]> CreateReportAsync(CreditReport report, string fileName, CancellationToken ct);
	}
}
