/*
 * Translates the shared cash-register model enums (check operation, tax system, agent type, VAT
 * rate, payment type and VAT mode) into the driver's integer codes, through one ToValue extension
 * overload per enum. Each overload is a stateless switch that returns a named constant from
 * AtolConstantValues, so the overloads can be called in any order and share nothing. A value with
 * no explicit case, such as an integer cast to the enum type, throws NotSupportedException instead
 * of falling back to a code. A new enum member therefore needs a matching case here before it can
 * be sent.
 */
using BaseKassaInteraction.Model;
using BaseKassaInteraction.Model.Checks;
using BaseKassaInteraction.Model.Positions;
using BaseKassaInteraction.Model.Payments;
using System;

namespace AtolKassaInteraction.InteractionModel
{
    /// <summary>
    /// Расширения с универсальными значениями
    /// </summary>
    public static class AtolValuesExtension
    {
        /// <summary>
        /// В значение драйвера перевода
        /// </summary>
        public static int ToValue(this CheckOperationTypes instance)
        {
            // Covers the sell and buy families, each in four variants (plain, correction, return,
            // correction return), and every enum member is paired with its own distinct constant.
            switch (instance)
            {
                case CheckOperationTypes.Sell:
                    return AtolConstantValues.SellCheckType;
                case CheckOperationTypes.SellCorrection:
                    return AtolConstantValues.SellCorrectionCheckType;
                case CheckOperationTypes.SellReturn:
                    return AtolConstantValues.SellReturnCheckType;
                case CheckOperationTypes.SellCorrectionReturn:
                    // The enum name and the constant name put "Correction" and "Return" in
                    // different order, and this case is what pairs them. Renaming either side
                    // means checking this line.
                    return AtolConstantValues.SellReturnCorrectionCheckType;

                case CheckOperationTypes.Buy:
                    return AtolConstantValues.BuyCheckType;
                case CheckOperationTypes.BuyCorrection:
                    return AtolConstantValues.BuyCorrectionCheckType;
                case CheckOperationTypes.BuyReturn:
                    return AtolConstantValues.BuyReturnCheckType;
                case CheckOperationTypes.BuyCorrectionReturn:
                    return AtolConstantValues.BuyReturnCorrectionCheckType;
                default:
                    // Reached by any value without a case above. It throws instead of returning a
                    // default code, so an unknown operation never becomes a wrongly typed check.
                    throw new NotSupportedException();
            }
        }
        /// <summary>
        /// В значение драйвера перевода
        /// </summary>
        public static int ToValue(this TaxModels instance)
        {
            // The tax system code is taken from the named constant for each model. For example,
            // UsnIncomeOutcome is sent as TaxSystemUsnDiff, so the enum name and the constant name
            // don't match word for word.
            switch (instance)
            {
                // Unspecified maps to the driver's default tax system, not to a separate "no tax" code.
                case TaxModels.Unspecified:
                    return AtolConstantValues.TaxSystemDefault;
                case TaxModels.Osn:
                    return AtolConstantValues.TaxSystemOsn;
                case TaxModels.UsnIncome:
                    return AtolConstantValues.TaxSystemUsnIncome;
                case TaxModels.UsnIncomeOutcome:
                    return AtolConstantValues.TaxSystemUsnDiff;
                case TaxModels.Envd:
                    return AtolConstantValues.TaxSystemEnvd;
                case TaxModels.Esn:
                    return AtolConstantValues.TaxSystemEsn;
                case TaxModels.Patent:
                    return AtolConstantValues.TaxSystemPatent;
                default:
                    // An unlisted tax model throws here, so a caller can't send a tax system code
                    // that isn't mapped.
                    throw new NotSupportedException();
            }
        }
        /// <summary>
        /// В значение драйвера перевода
        /// </summary>
        public static int ToValue(this AgentTypes instance)
        {
            // None has a case of its own and returns AgentTypeNone, so "no agent" is still sent as
            // an explicit code and doesn't reach the exception.
            switch (instance)
            {
                case AgentTypes.None:
                    return AtolConstantValues.AgentTypeNone;
                case AgentTypes.BankPayingAgent:
                    return AtolConstantValues.AgentTypeBankPaying;
                case AgentTypes.BankPayingSubAgent:
                    return AtolConstantValues.AgentTypeBankPayingSub;
                case AgentTypes.PayingAgent:
                    return AtolConstantValues.AgentTypePaying;
                case AgentTypes.PayingSubAgent:
                    return AtolConstantValues.AgentTypePayingSub;
                case AgentTypes.Attorney:
                    return AtolConstantValues.AgentTypeAttorney;
                case AgentTypes.ComissionAgent:
                    return AtolConstantValues.AgentTypeComission;
                case AgentTypes.Another:
                    return AtolConstantValues.AgentTypeAnother;
                default:
                    // Any agent type not listed above, including one added to the enum later,
                    // throws here.
                    throw new NotSupportedException();
            }
        }
        /// <summary>
        /// В значение драйвера перевода
        /// </summary>
        public static int ToValue(this VatTypes instance)
        {
            // Each VAT rate member is matched to exactly one constant. The 1xx members (Vats105,
            // Vats107, Vats110, Vats120) each have their own constant separate from the plain rate
            // of the same number, so Vats10 and Vats110 give different codes.
            switch (instance)
            {
                // TaxDepartment maps to the department VAT type, so the rate comes from the
                // department setting rather than from the position.
                case VatTypes.TaxDepartment:
                    return AtolConstantValues.VatTypeDepartment;
                case VatTypes.Vats5:
                    return AtolConstantValues.VatType5;
                case VatTypes.Vats105:
                    return AtolConstantValues.VatType105;
                case VatTypes.Vats7:
                    return AtolConstantValues.VatType7;
                case VatTypes.Vats107:
                    return AtolConstantValues.VatType107;
                case VatTypes.Vats10:
                    return AtolConstantValues.VatType10;
                case VatTypes.Vats110:
                    return AtolConstantValues.VatType110;
                case VatTypes.Vats20:
                    return AtolConstantValues.VatType20;
                case VatTypes.Vats120:
                    return AtolConstantValues.VatType120;
                case VatTypes.Vats0:
                    return AtolConstantValues.VatType0;
                // NoVats (without VAT) and Vats0 (zero rate) are separate values with separate
                // constants and must not be merged.
                case VatTypes.NoVats:
                    return AtolConstantValues.VatTypeNo;
                default:
                    // An unmapped VAT value throws instead of falling back to a rate.
                    throw new NotSupportedException();
            }
        }
        /// <summary>
        /// В значение драйвера перевода
        /// </summary>
        public static int ToValue(this PaymentTypes instance)
        {
            // Cash, Electronic, Prepaid, Credit and Other map to the named payment constants. No6
            // to No10 map one-to-one, by number, to PaymentType6 to PaymentType10.
            switch (instance)
            {
                case PaymentTypes.Cash:
                    return AtolConstantValues.PaymentTypeCash;
                case PaymentTypes.Electronic:
                    return AtolConstantValues.PaymentTypeElectronic;
                case PaymentTypes.Prepaid:
                    return AtolConstantValues.PaymentTypePrepaid;
                case PaymentTypes.Credit:
                    return AtolConstantValues.PaymentTypeCredit;
                case PaymentTypes.Other:
                    return AtolConstantValues.PaymentTypeOther;
                case PaymentTypes.No6:
                    return AtolConstantValues.PaymentType6;
                case PaymentTypes.No7:
                    return AtolConstantValues.PaymentType7;
                case PaymentTypes.No8:
                    return AtolConstantValues.PaymentType8;
                case PaymentTypes.No9:
                    return AtolConstantValues.PaymentType9;
                case PaymentTypes.No10:
                    return AtolConstantValues.PaymentType10;
                default:
                    // Payment types outside these ten members throw here.
                    throw new NotSupportedException();
            }
        }
        /// <summary>
        /// В значение драйвера перевода
        /// </summary>
        public static int ToValue(this VatModes instance)
        {
            // Only Position and Unit are mapped. Any other value, such as one cast from an
            // integer, throws NotSupportedException.
            switch (instance)
            {
                case VatModes.Position:
                    return AtolConstantValues.VatModePosition;
                case VatModes.Unit:
                    return AtolConstantValues.VatModeUnit;
                default:
                    throw new NotSupportedException();
            }
        }



    }
}
