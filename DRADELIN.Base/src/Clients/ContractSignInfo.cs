using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Classes;

namespace DRADELIN.Base.Clients
{
	/// <summary>
	/// Подписант документов со стороны клиента: руководитель, подписант по умолчанию или представитель
	/// </summary>
	public class ContractSignInfo
	{
		public ContractSignInfoTypes ContractSignInfoType { get; set; } = ContractSignInfoTypes.Untyped;

		/// <summary>
		/// Клиент-физлицо, являющийся подписантом (если известен), иначе 0
		/// </summary>
		public long ClientId { get; set; }

		public Fio SignerFio { get; set; } = new Fio();

		/// <summary>
		/// Должность в именительном падеже ("генеральный директор")
		/// </summary>
		public string SignerPositionNominative { get; set; } = "";

		/// <summary>
		/// Должность в родительном падеже ("генерального директора"); пустая - берется именительный
		/// </summary>
		public string SignerPositionGenetive { get; set; } = "";

		/// <summary>
		/// Основание полномочий в родительном падеже ("Устава", "доверенности № 1")
		/// </summary>
		public string SignerLawBase { get; set; } = "";

		public string SignerPosition => !string.IsNullOrWhiteSpace(SignerPositionNominative) ? SignerPositionNominative : SignerPositionGenetive ?? "";

		/// <summary>
		/// Текст "{prefix} должности ФИО, действующего на основании ..." в родительном падеже;
		/// части текста возвращаются через out-параметры
		/// </summary>
		public string RenderSignText(string prefix, out string signerNameGenitive, out string signerPositionGenitive, out string signerLawBaseGenitive)
		{
			signerNameGenitive = SignerFio?.ResultGenitiveForce ?? "";
			signerPositionGenitive = !string.IsNullOrWhiteSpace(SignerPositionGenetive) ? SignerPositionGenetive : SignerPositionNominative ?? "";
			signerLawBaseGenitive = SignerLawBase ?? "";

			var parts = new List<string> { prefix, signerPositionGenitive, signerNameGenitive }
				.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim());
			var text = string.Join(" ", parts);
			if (!string.IsNullOrWhiteSpace(signerLawBaseGenitive))
			{
				var acting = SignerFio?.Gender == Gender.Female ? "действующей" : "действующего";
				text += ", " + acting + " на основании " + signerLawBaseGenitive.Trim();
			}
			return text;
		}
	}
}
