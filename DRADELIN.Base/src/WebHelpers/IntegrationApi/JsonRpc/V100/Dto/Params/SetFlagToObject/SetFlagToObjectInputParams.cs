using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.SetFlagToObject
{
	/// <summary>
	/// Входные параметры запроса на проставление метки к объекту
	/// </summary>
	public class SetFlagToObjectInputParams : ICurrentUser
	{
		/// <summary>
		/// Id объекта для проставления метки
		/// </summary>
		public long ObjectId { get; set; }
		/// <summary>
		/// Тип базового объекта
		/// </summary>
		public BaseObjectTypes BaseObjectType { get; set; }
		/// <summary>
		/// Код шаблона метки
		/// </summary>
		public long TemplateId { get; set; }
		/// <summary>
		/// Текст встраиваемый в метку
		/// </summary>
		public string Description { get; set; } = "";

		#region ICurrentUser
		/// <inheritdoc cref="ICurrentUser"/>
		[JsonIgnore]
		public string ModuleId { get; set; }
		/// <inheritdoc cref="ICurrentUser"/>
		[JsonIgnore]
		public User CurrentUser { get; set; }
		#endregion ICurrentUser
	}
}
