using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.UserProfile
{
	/// <summary>
	/// Результат запроса на авторизацию.
	/// </summary>
	public class LoginDtoOutput
	{
		/// <summary>
		/// Профиль текущего пользователя.
		/// </summary>
		public UserProfileDto UserProfile { get; set; }
	}
}
