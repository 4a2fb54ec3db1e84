using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.UserProfile
{
	/// <summary>
	/// Параметры запроса на авторизацию.
	/// </summary>
	public class LoginDtoInput
	{
		/// <summary>
		/// Логин для входа.
		/// </summary>
		[JsonProperty("login")]
		public string Login { get; set; } = "";
		/// <summary>
		/// Пароль для входа.
		/// </summary>
		[JsonProperty("password")]
		public string Password { get; set; } = "";
		/// <summary>
		/// IP адрес компьютера с которого осуществляется аутентификация.
		/// </summary>
		[JsonProperty("ip")]
		public string IpAddress { get; set; } = "";		
	}
}
