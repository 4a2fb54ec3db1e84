/*
 * Reads the NBKI configuration values and, when the module is enabled, copies them onto every
 * company in CompaniesBuffer and saves each company. All eight values must be read without an
 * error before any company is changed. Any read error, or any failed company update, throws.
 */
using System;
using DRADELIN.Base;
using DRADELIN.Base.Utils;
namespace DRADELIN.Common.DbMigrations.Config
{
	public static partial class Actual
	{
		// company initialization:
		public static void InitNBKIForCompany(System.Data.IDbTransaction transaction = null)
		{
			string errorText = "";

			string val_ModulesNbkiEnabled = "";
			string strErrorKey_ModulesNbkiEnabled;
			// Each InitConfigurationValue call supplies a default ("0" for the enabled flag, ""
			// for the rest); on failure its error key is appended to errorText, and the error key
			// variable is reused for all eight reads.
			if (DRADELIN.Base.Config.InitConfigurationValue("ModulesNbkiEnabled", out val_ModulesNbkiEnabled, "0", out strErrorKey_ModulesNbkiEnabled))
			{
			}
			else
			{
				errorText += strErrorKey_ModulesNbkiEnabled + System.Environment.NewLine;
			}

			string val_ModulesNbkiMemberCode = "";
			if (DRADELIN.Base.Config.InitConfigurationValue("ModulesNbkiMemberCode", out val_ModulesNbkiMemberCode, "", out strErrorKey_ModulesNbkiEnabled))
			{
			}
			else
			{
				errorText += strErrorKey_ModulesNbkiEnabled + System.Environment.NewLine;
			}

			string val_ModulesNbkiSendDataPassword = "";
			if (DRADELIN.Base.Config.InitConfigurationValue("ModulesNbkiSendDataPassword", out val_ModulesNbkiSendDataPassword, "", out strErrorKey_ModulesNbkiEnabled))
			{
			}
			else
			{
				errorText += strErrorKey_ModulesNbkiEnabled + System.Environment.NewLine;
			}

			string val_ModulesNbkiMemberName = "";
			if (DRADELIN.Base.Config.InitConfigurationValue("ModulesNbkiMemberName", out val_ModulesNbkiMemberName, "", out strErrorKey_ModulesNbkiEnabled))
			{
			}
			else
			{
				errorText += strErrorKey_ModulesNbkiEnabled + System.Environment.NewLine;
			}

			string val_ModulesNbkiUserId = "";
			if (DRADELIN.Base.Config.InitConfigurationValue("ModulesNbkiUserId", out val_ModulesNbkiUserId, "", out strErrorKey_ModulesNbkiEnabled))
			{
			}
			else
			{
				errorText += strErrorKey_ModulesNbkiEnabled + System.Environment.NewLine;
			}

			string val_ModulesNbkiPassword = "";
			if (DRADELIN.Base.Config.InitConfigurationValue("ModulesNbkiPassword", out val_ModulesNbkiPassword, "", out strErrorKey_ModulesNbkiEnabled))
			{
			}
			else
			{
				errorText += strErrorKey_ModulesNbkiEnabled + System.Environment.NewLine;
			}

			string val_ModulesNbkiMainUri = "";
			if (DRADELIN.Base.Config.InitConfigurationValue("ModulesNbkiMainUri", out val_ModulesNbkiMainUri, "", out strErrorKey_ModulesNbkiEnabled))
			{
			}
			else
			{
				errorText += strErrorKey_ModulesNbkiEnabled + System.Environment.NewLine;
			}

			string val_ModulesNbkiCertSerial = "";
			if (DRADELIN.Base.Config.InitConfigurationValue("ModulesNbkiCertSerial", out val_ModulesNbkiCertSerial, "", out strErrorKey_ModulesNbkiEnabled))
			{
			}
			else
			{
				errorText += strErrorKey_ModulesNbkiEnabled + System.Environment.NewLine;
			}

			// Any read failure leaves errorText non-empty, and the method throws without updating
			// any company.
			if (String.IsNullOrEmpty(errorText))
			{
				// Only the exact value "1" enables the module; any other value leaves the
				// companies unchanged without an error.
				if (val_ModulesNbkiEnabled == "1")
				{
					var companiesToProcess = DRADELIN.Base.Companies.Config.CompaniesBuffer.Values;
					foreach (var company in companiesToProcess)
					{
						company.NbkiEnabled = true;
						company.Nbki_BaseUri = val_ModulesNbkiMainUri;
						company.Nbki_Login = val_ModulesNbkiUserId;
						company.Nbki_MemberCode = val_ModulesNbkiMemberCode;
						company.Nbki_MemberName = val_ModulesNbkiMemberName;
						// The org unit is always cleared, because there is no configuration value
						// for it.
						company.Nbki_OrgUnit = "";
						company.Nbki_Password = val_ModulesNbkiPassword;
						company.Nbki_SendDataPassword = val_ModulesNbkiSendDataPassword;
						company.Nbki_Cert_Serial = val_ModulesNbkiCertSerial;
						// A failed update throws with the company's ItemID, and companies already
						// updated earlier in the loop keep their changes.
						if (!company.Update(null))
						{
							throw new System.Exception("ошибка обновления компании: " + company.ItemID);
						}
					}
				}
			}
			else
			{
				throw new System.Exception("не удалось корректно прочитать все текущие значения НБКИ");
			}
		}
	}
}
