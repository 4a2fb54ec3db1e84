using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Security;
using System.Xml.Serialization;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Services.Nbki.DataModel;
using DRADELIN.Services.Nbki.DataModel.SimpleModel;
using Model = DRADELIN.Services.Nbki.DataModel.SimpleModel.ModelsQBCH;
using Out = DRADELIN.Services.Nbki.DataModel.SimpleModel.Out;

namespace DRADELIN.Services.Nbki
{
	/// <summary>
	/// The request, deserialize, serialize and result-building calls each come in a synchronous and
	/// an async form.
	/// </summary>
	public interface IService
	{
		/// <summary>
		/// Обработчик запроса
		/// </summary>
		/// <param name="request">Модель запроса</param>
		/// <returns>Ответ по запросу</returns>
		byte[] MakeRequest(Request request);

		/// <summary>
		/// The async overloads also take a certificate serial, which the synchronous MakeRequest
		/// does not.
		/// </summary>
		Task<byte[]> MakeRequestAsync(Request request, string certSerial, CancellationToken ct);

		Task<byte[]> MakeRequestAsync(Model.Request request, string certSerial, CancellationToken ct);

		/// <summary>
		/// Десериализовать ответ из НБКИ
		/// </summary>
		/// <param name="product">Ответ из НБКИ</param>
		/// <returns>Экземпляр выбранной модели</returns>
		Object Deserialize(byte[] product);
		/// <summary>
		/// The generic parameter T does not appear in the return type, which stays object.
		/// </summary>
		Task<object> DeserializeAsync<T>(byte[] product, CancellationToken ct);

		/// <summary>
		/// Сериализовать модель данных в массив байтов для отправки запроса
		/// </summary>
		/// <param name="product">Экземпляр класса запроса</param>
		/// <returns>Массив байтов для отправки запроса в НБКИ</returns>
		byte[] Serialize(ProductType product);
		Task<byte[]> SerializeAsync(ProductType product, CancellationToken ct);

		/// <summary>
		/// Turns raw response bytes into the simplified credit history result.
		/// </summary>
		Out.CreditHistory MakeCreditHistoryResult(byte[] data);
		Task<Out.CreditHistory> MakeCreditHistoryResultAsync(byte[] data, CancellationToken ct);

		Out.QBCHData MakeQBCHResult(byte[] data);
		Task<Out.QBCHData> MakeQBCHResultAsync(byte[] data, CancellationToken ct);
	}
}
