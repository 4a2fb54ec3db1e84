/*
 * Describes the contact data a client exposes. It covers personal fields (name, living place,
 * birthday) and company fields (type, name, head's position and name, legal status). It also
 * covers channels and consent flags, category and group codes, contact persons, custom codes and
 * messenger accounts. Every member is a read-write property.
 */
using System;
using DRADELIN.Base.Classes;

namespace DRADELIN.Base.Contacts
{
	public interface IContact
	{
		Fio FIO { get; set; } 

		Address LeavingPlaceValue { get; set; }

		DateTime Birthday { get; set; }

		/// <summary>
		/// CompanyType is a free string, separate from the enum-typed LegalClientType.
		/// </summary>
		string CompanyType { get; set; }

		String CompanyName { get; set; }

		String CeoPositionName { get; set; }

		Fio CeoName { get; set; }

		/// <summary>Тип юридического лица, юр. лицом как в разговорной речи называют либо ООО, либо ИП</summary>
		ClientLegalStatusTypes? LegalClientType { get; set; }

		String Comment { get; set; }

		String MessageDeliveryType { get; set; }

		Phones Phones { get; set; }

		String Email { get; set; }

		Boolean AgreeReklamaMessages { get; set; }

		Boolean AgreeDogovorMessages { get; set; }

		String ClientCategory { get; set; }

		System.Collections.Generic.IEnumerable<string> ClientGroupCodes { get; set; }

		ContactPersons ContactPersons { get; set; }

        string CustomCode1 { get; set; }

        string CustomCode2 { get; set; }

        string TelegramAccount { get; set; }

        string AvitoAccount { get; set; }
    }
}
