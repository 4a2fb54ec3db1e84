/*
 * Turns a contract into a credit history file. A CreditReportModelParser builds the report model,
 * and the wrapped UEquifax.Service renders it under the given target file name, either
 * synchronously or asynchronously with a cancellation token. Instances come only from the nested
 * ServiceFactory, because the constructor is private.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UEquifax = DRADELIN.Services.Equifax;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Services.Interaction.Equifax.Parsers;

namespace DRADELIN.Base.Services.Interaction.Equifax
{
    public class Service : IService
	{
		public byte[] CreateCreditHistoryFile(BaseDogovor contract, string targetFileName)
		{
			var parser = new CreditReportModelParser();
			var report = parser.CreateCreditReportModel(contract);
			return _service.CreateReport(report, targetFileName);
		}

		/// <summary>
		/// Model building runs before the await inside an async method, so a null contract faults
		/// the returned task rather than throwing at the call site.
		/// </summary>
		public async Task<byte[]> CreateCreditHistoryFileAsync(BaseDogovor contract, string targetFileName, CancellationToken ct)
		{
			var parser = new CreditReportModelParser();
			var report = parser.CreateCreditReportModel(contract);
			return await _service.CreateReportAsync(report, targetFileName, ct);
		}
		
		public static class ServiceFactory
		{
			public static IService CreateService(IConfig config)
			{
				if (config == null)
					throw new ArgumentNullException(nameof(config));
				
				var service = new UEquifax.Service();
				return new Service(service);
			}
		}
		
		#region [Constructors]
		/// <summary>
		/// Private, so ServiceFactory, nested inside this class, is the only way to get an
		/// instance; a null inner service is rejected.
		/// </summary>
		private Service(UEquifax.Service service)
		{
			_service = service ?? throw new ArgumentNullException(nameof(service));
		}
		#endregion // Constructors


		#region [Member data]

		private readonly UEquifax.Service _service;
		#endregion // Member data
	}
}
