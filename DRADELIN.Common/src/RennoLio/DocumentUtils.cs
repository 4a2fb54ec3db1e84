/*
 * Turns integer document type codes into display titles and builds lists of enabled document
 * packs, all from static settings in Config and lookups in DocumentsFactory. GetDocumentTitle
 * first asks the factory whether a code is valid, then picks a title by case. A case may use fixed
 * text, copy a setting, copy a setting only when it is non-empty, add a suffix, or ask the factory
 * for a custom type's name. GetZalogTypes and GetAviablePacks check the same eight string flags in
 * the same order and look up a pack by a fixed alias for each one that is on. No state is kept
 * between calls, so any method can be called at any time and reflects the settings as they are at
 * that moment.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Dogovors;

namespace RennoLio
{
    /// <summary>
    /// Has only static methods and no fields, so nothing here caches a title or a pack. Each call
    /// reads Config and DocumentsFactory again, and a changed setting shows up on the next call
    /// without any reset step.
    /// </summary>
    public class DocumentUtils
    {
        /// <summary>
        /// Returns the display title for a document type code, or an empty string when the code
        /// fails DocumentsFactory.IsValidDocumentType or when a case leaves the title unset.
        /// Callers should treat an empty result as "no title to show", not as an error.
        /// </summary>
        public static string GetDocumentTitle(int docType)
        {
            // Starting from "" means an invalid code, and any case whose check skips the
            // assignment, returns an empty string. Cases that copy a setting without a check
            // return whatever that setting holds, so their result can only be as non-empty as the
            // setting is.
            string title = "";

            // The factory check comes before the switch. A code that has its own case below but is
            // rejected here still returns "". The default branch is reached only by codes the
            // factory accepts.
            if (DocumentsFactory.IsValidDocumentType(docType))
            {
                // Every label casts a DocumentType member to int, so docType is matched against
                // the enum's underlying values. If two members ever shared a value, the duplicate
                // case labels would stop this from compiling, so the enum values must stay
                // distinct.
                switch (docType)
                {
                    // All custom pre-contract and restructuring variants share one fixed title.
                    // The variant number is not visible in the title.
                    case (int)DocumentType.PreContractDKP: { title = "Предварительный договор"; break; }
                    case (int)DocumentType.PreContractDKP_Custom1: { title = "Предварительный договор"; break; }
                    case (int)DocumentType.PreContractDKP_Custom2: { title = "Предварительный договор"; break; }
                    case (int)DocumentType.PreContractDKP_Custom3: { title = "Предварительный договор"; break; }
                    case (int)DocumentType.PreContractDKP_Custom4: { title = "Предварительный договор"; break; }
                    case (int)DocumentType.PreContractDKP_Custom5: { title = "Предварительный договор"; break; }
                    case (int)DocumentType.PreContractDKP_Custom6: { title = "Предварительный договор"; break; }
                    case (int)DocumentType.PreContractDKP_Custom7: { title = "Предварительный договор"; break; }
                    // The restructuring group has the same shape as the pre-contract group above
                    // it. Eight codes, the base type and Custom1 to Custom7, all get one fixed
                    // text.
                    case (int)DocumentType.Restructurization: { title = "Реструктуризация"; break; }
                    case (int)DocumentType.Restructurization_Custom1: { title = "Реструктуризация"; break; }
                    case (int)DocumentType.Restructurization_Custom2: { title = "Реструктуризация"; break; }
                    case (int)DocumentType.Restructurization_Custom3: { title = "Реструктуризация"; break; }
                    case (int)DocumentType.Restructurization_Custom4: { title = "Реструктуризация"; break; }
                    case (int)DocumentType.Restructurization_Custom5: { title = "Реструктуризация"; break; }
                    case (int)DocumentType.Restructurization_Custom6: { title = "Реструктуризация"; break; }
                    case (int)DocumentType.Restructurization_Custom7: { title = "Реструктуризация"; break; }
                    
                    // These cases assign the setting directly with no empty check, so whatever the
                    // setting holds is returned as the title.
                    case (int)DocumentType.Zaim: { title = Config.ZaimDocumentName; break; }
                    // ZaimDocumentName and ZaimOpenedDocsName are also read by DKP_Zaim and
                    // DKP_ZaimOpenedDocs further down. Renaming either setting therefore changes
                    // two titles, one of them with the " (под ПТС)" suffix.
                    case (int)DocumentType.ZaimOpenedDocs: { title = Config.ZaimOpenedDocsName; break; }
                    // Bill is the only type in this group with fixed text. Its title does not
                    // depend on any setting.
                    case (int)DocumentType.Bill: { title = "Залоговый билет"; break; }
                    // ActRaschetov reads ActVozvrataDocumentName, the same setting DKP_ActVozvrata
                    // reads. The two titles differ only by the PTS suffix.
                    case (int)DocumentType.ActRaschetov: { title = Config.ActVozvrataDocumentName; break; }

                    // ProlongationDocumentName is shared with DKP_ZaimProlongation, which adds the
                    // " (под ПТС)" suffix to the same value.
                    case (int)DocumentType.Prolongation: { title = Config.ProlongationDocumentName; break; }
                    // Only the exact string "1" hides the power-of-attorney title. Any other
                    // value, including "true", " 1" or an unset one, shows the fixed text.
                    case (int)DocumentType.Doverennost:
                        {
                            if (Config.DontUseDoverennost == "1") title = "";
                            else title = "Доверенность";
                            // Either branch assigns title, so for this type the result is always
                            // the fixed text or an empty string, never a configured value.
                            break;
                        }

                    // From here to Komissia_3, each setting is copied with no null or empty check.
                    // An unset setting passes straight through as the title.
                    case (int)DocumentType.Vykup: { title = Config.VikupDocumentName; break; }
                    case (int)DocumentType.Komissia: { title = Config.KomissiaDocumentName; break; }
                    case (int)DocumentType.KomissiaLowCostAct: { title = Config.KomissiaLowCostActDocumentName; break; }
                    case (int)DocumentType.KomissiaActVozvrata: { title = Config.KomissiaActVozvrataDocumentName; break; }
                    case (int)DocumentType.KomissiaActFinish: { title = Config.KomissiaActFinishDocumentName; break; }
                    // Komissia_1, _2 and _3 read the settings ending in _2, _3 and _4, one step
                    // above the type's own number. Komissia itself reads the unsuffixed
                    // KomissiaDocumentName. Keep this shift when adding Komissia_4.
                    case (int)DocumentType.Komissia_1: { title = Config.KomissiaDocumentName_2; break; }
                    case (int)DocumentType.Komissia_2: { title = Config.KomissiaDocumentName_3; break; }
                    case (int)DocumentType.Komissia_3: { title = Config.KomissiaDocumentName_4; break; }
                    
                    // A null or empty setting falls back to the fixed text, so this type always
                    // gets a non-empty title.
                    case (int)DocumentType.Realisation: { if (String.IsNullOrEmpty(Config.RealisationDocumentName)) title = "Договор купли-продажи"; else title = Config.RealisationDocumentName; break; }
                    // Bank realisation and auction realisation have fixed text. Changing
                    // RealisationDocumentName does not affect them.
                    case (int)DocumentType.RealisationBank: { title = "Договор купли-продажи банк"; break; }
                    case (int)DocumentType.RealisationBankKommersant: { title = "Торги по залогу"; break; }
                    // Presale follows the same fallback rule as Realisation. A null or empty
                    // PresaleDocumentName gives the fixed text, and any other value is returned as
                    // it is.
                    case (int)DocumentType.Presale: { if (String.IsNullOrEmpty(Config.PresaleDocumentName)) title = "Организация продажи"; else title = Config.PresaleDocumentName; break; }
                    case (int)DocumentType.RealisationBackToOwner: { title = "Договор перевыкупа ТС"; break; }
                    // The numbered Presale variants have no fallback and no check.
                    // PresaleDocumentName_1 and _2 are returned exactly as configured.
                    case (int)DocumentType.Presale_1: { title = Config.PresaleDocumentName_1; break; }
                    case (int)DocumentType.Presale_2: { title = Config.PresaleDocumentName_2; break; }
                    // Here the type number and the setting suffix match, so Realisation_1 reads
                    // RealisationDocumentName_1. This is unlike the Komissia_n cases above, which
                    // are shifted by one.
                    case (int)DocumentType.Realisation_1: { title = Config.RealisationDocumentName_1; break; }
                    case (int)DocumentType.Realisation_2: { title = Config.RealisationDocumentName_2; break; }
                    case (int)DocumentType.Realisation_3: { title = Config.RealisationDocumentName_3; break; }
                    // A null or empty KomissiaRealisationDocumentName gives the fixed text. This
                    // same setting also feeds KomissiaRealisation_YUR below.
                    case (int)DocumentType.KomissiaRealisation: { if (String.IsNullOrEmpty(Config.KomissiaRealisationDocumentName)) title = "Реализация комиссии"; else title = Config.KomissiaRealisationDocumentName; break; }
                    // Unlike the unnumbered KomissiaRealisation case, the numbered variants have
                    // no fixed fallback. A null or empty setting leaves the title empty.
                    case (int)DocumentType.KomissiaRealisation_1: { if (!String.IsNullOrEmpty(Config.KomissiaRealisationDocumentName_1)) title = Config.KomissiaRealisationDocumentName_1; break; }
                    // The check uses IsNullOrEmpty and assigns nothing when it fails. With
                    // KomissiaRealisationDocumentName_2 unset, the method returns the initial "".
                    case (int)DocumentType.KomissiaRealisation_2: { if (!String.IsNullOrEmpty(Config.KomissiaRealisationDocumentName_2)) title = Config.KomissiaRealisationDocumentName_2; break; }
                    case (int)DocumentType.KomissiaRealisation_3: { if (!String.IsNullOrEmpty(Config.KomissiaRealisationDocumentName_3)) title = Config.KomissiaRealisationDocumentName_3; break; }

                    // Only this legal-entity variant has a fixed fallback text. The numbered _YUR
                    // variants below stay empty when their base name is unset. For example, a base
                    // name of "Реализация" gives "Реализация ЮР".
                    case (int)DocumentType.KomissiaRealisation_YUR: { if (String.IsNullOrEmpty(Config.KomissiaRealisationDocumentName)) title = "Реализация комиссии ЮР"; else title = Config.KomissiaRealisationDocumentName + " ЮР"; break; }
                    // Each numbered _YUR case reads the same setting as its plain counterpart. For
                    // example, KomissiaRealisationDocumentName_1 set to "Реализация" titles
                    // KomissiaRealisation_1 as "Реализация" and KomissiaRealisation_1_YUR as
                    // "Реализация ЮР".
                    case (int)DocumentType.KomissiaRealisation_1_YUR: { if (!String.IsNullOrEmpty(Config.KomissiaRealisationDocumentName_1)) title = Config.KomissiaRealisationDocumentName_1 + " ЮР"; break; }
                    case (int)DocumentType.KomissiaRealisation_2_YUR: { if (!String.IsNullOrEmpty(Config.KomissiaRealisationDocumentName_2)) title = Config.KomissiaRealisationDocumentName_2 + " ЮР"; break; }
                    case (int)DocumentType.KomissiaRealisation_3_YUR: { if (!String.IsNullOrEmpty(Config.KomissiaRealisationDocumentName_3)) title = Config.KomissiaRealisationDocumentName_3 + " ЮР"; break; }

                    // The four cash order types have fixed titles. The internal variants differ
                    // from the plain ones only by the parenthesised suffix.
                    case (int)DocumentType.PayOrder_Out: { title = "Расходный ордер"; break; }
                    case (int)DocumentType.PayOrder_In: { title = "Приходный ордер"; break; }
                    case (int)DocumentType.PayOrderInternal_Out: { title = "Расходный ордер (внутренний)"; break; }
                    case (int)DocumentType.PayOrderInternal_In: { title = "Приходный ордер (внутренний)"; break; }

                    // The bank payment order has a fixed title and reads no setting.
                    case (int)DocumentType.BankPayment: { title = "Платежное поручение"; break; }

                    // The suffix is added only when the base name is not empty, so a blank setting
                    // never produces a bare " (под ПТС)" title. For example, a ZaimDocumentName of
                    // "Займ" gives "Займ (под ПТС)". This check compares against "" only, unlike
                    // the IsNullOrEmpty checks further down.
                    case (int)DocumentType.DKP_Zaim: { if (Config.ZaimDocumentName != "") title = Config.ZaimDocumentName + " (под ПТС)"; break; }
                    // Because the check is != "" and not IsNullOrEmpty, a null ZaimOpenedDocsName
                    // passes it. C# string concatenation treats null as empty, so the title then
                    // becomes just " (под ПТС)".
                    case (int)DocumentType.DKP_ZaimOpenedDocs: { if (Config.ZaimOpenedDocsName != "") title = Config.ZaimOpenedDocsName + " (под ПТС)"; break; }
                    // DKP_ZaimProlongation is the suffixed form of the Prolongation title above.
                    // For example, a ProlongationDocumentName of "Пролонгация" gives "Пролонгация
                    // (под ПТС)".
                    case (int)DocumentType.DKP_ZaimProlongation: { if (Config.ProlongationDocumentName != "") title = Config.ProlongationDocumentName + " (под ПТС)"; break; }
                    // DKP_ActVozvrata reads the same ActVozvrataDocumentName as ActRaschetov. An
                    // empty setting leaves this title "" instead of a bare suffix.
                    case (int)DocumentType.DKP_ActVozvrata: { if (Config.ActVozvrataDocumentName != "") title = Config.ActVozvrataDocumentName + " (под ПТС)"; break; }

                    // Plain DKP types copy their configured names directly, with no fallback.
                    case (int)DocumentType.DKP: { title = Config.DKP.DKP_DocumentName; break; }
                    case (int)DocumentType.DKP_OpenedDocs: { title = Config.DKP.DKP_OpenedDocsName; break; }
                    // For the plain DKP types, the type number and the Custom number are the same:
                    // DKP_OpenedDocs_1 reads Custom1, up to DKP_OpenedDocs_8 reading Custom8.
                    // There is no _9 here.
                    case (int)DocumentType.DKP_OpenedDocs_1: { title = Config.DKP.DKP_OpenedDocsName_Custom1; break; }
                    case (int)DocumentType.DKP_OpenedDocs_2: { title = Config.DKP.DKP_OpenedDocsName_Custom2; break; }
                    case (int)DocumentType.DKP_OpenedDocs_3: { title = Config.DKP.DKP_OpenedDocsName_Custom3; break; }
                    case (int)DocumentType.DKP_OpenedDocs_4: { title = Config.DKP.DKP_OpenedDocsName_Custom4; break; }
                    case (int)DocumentType.DKP_OpenedDocs_5: { title = Config.DKP.DKP_OpenedDocsName_Custom5; break; }
                    case (int)DocumentType.DKP_OpenedDocs_6: { title = Config.DKP.DKP_OpenedDocsName_Custom6; break; }
                    case (int)DocumentType.DKP_OpenedDocs_7: { title = Config.DKP.DKP_OpenedDocsName_Custom7; break; }
                    case (int)DocumentType.DKP_OpenedDocs_8: { title = Config.DKP.DKP_OpenedDocsName_Custom8; break; }
                    case (int)DocumentType.DKP_Prolongation: { title = Config.DKP.DKP_ProlongationDocumentName; break; }
                    // DKP_Closed reads DKP_ClosedDocumentName. DKP_PTS_Closed below reads the same
                    // setting, so both show one title when it is set.
                    case (int)DocumentType.DKP_Closed: { title = Config.DKP.DKP_ClosedDocumentName; break; }
                    // ClosedDocs_1 to _8 read ClosedDocsName_Custom1 to Custom8 in step, with no
                    // shift and no empty check.
                    case (int)DocumentType.DKP_ClosedDocs_1: { title = Config.DKP.DKP_ClosedDocsName_Custom1; break; }
                    case (int)DocumentType.DKP_ClosedDocs_2: { title = Config.DKP.DKP_ClosedDocsName_Custom2; break; }
                    case (int)DocumentType.DKP_ClosedDocs_3: { title = Config.DKP.DKP_ClosedDocsName_Custom3; break; }
                    case (int)DocumentType.DKP_ClosedDocs_4: { title = Config.DKP.DKP_ClosedDocsName_Custom4; break; }
                    case (int)DocumentType.DKP_ClosedDocs_5: { title = Config.DKP.DKP_ClosedDocsName_Custom5; break; }
                    case (int)DocumentType.DKP_ClosedDocs_6: { title = Config.DKP.DKP_ClosedDocsName_Custom6; break; }
                    case (int)DocumentType.DKP_ClosedDocs_7: { title = Config.DKP.DKP_ClosedDocsName_Custom7; break; }
                    case (int)DocumentType.DKP_ClosedDocs_8: { title = Config.DKP.DKP_ClosedDocsName_Custom8; break; }

                    // The DKP_PTS cases are offset by one against the plain DKP cases.
                    // DKP_PTS_OpenedDocs takes the main DKP_DocumentName, _1 takes
                    // DKP_OpenedDocsName, _2 takes Custom1, and so on up to _9, which takes
                    // Custom8. Keep this shift in mind when adding a slot. An unset setting leaves
                    // the title empty instead of assigning it.
                    case (int)DocumentType.DKP_PTS_OpenedDocs: { if (!String.IsNullOrEmpty(Config.DKP.DKP_DocumentName)) title = Config.DKP.DKP_DocumentName; break; }
                    case (int)DocumentType.DKP_PTS_OpenedDocs_1: { if (!String.IsNullOrEmpty(Config.DKP.DKP_OpenedDocsName)) title = Config.DKP.DKP_OpenedDocsName; break; }
                    case (int)DocumentType.DKP_PTS_OpenedDocs_2: { if (!String.IsNullOrEmpty(Config.DKP.DKP_OpenedDocsName_Custom1)) title = Config.DKP.DKP_OpenedDocsName_Custom1; break; }
                    case (int)DocumentType.DKP_PTS_OpenedDocs_3: { if (!String.IsNullOrEmpty(Config.DKP.DKP_OpenedDocsName_Custom2)) title = Config.DKP.DKP_OpenedDocsName_Custom2; break; }
                    case (int)DocumentType.DKP_PTS_OpenedDocs_4: { if (!String.IsNullOrEmpty(Config.DKP.DKP_OpenedDocsName_Custom3)) title = Config.DKP.DKP_OpenedDocsName_Custom3; break; }
                    case (int)DocumentType.DKP_PTS_OpenedDocs_5: { if (!String.IsNullOrEmpty(Config.DKP.DKP_OpenedDocsName_Custom4)) title = Config.DKP.DKP_OpenedDocsName_Custom4; break; }
                    case (int)DocumentType.DKP_PTS_OpenedDocs_6: { if (!String.IsNullOrEmpty(Config.DKP.DKP_OpenedDocsName_Custom5)) title = Config.DKP.DKP_OpenedDocsName_Custom5; break; }
                    case (int)DocumentType.DKP_PTS_OpenedDocs_7: { if (!String.IsNullOrEmpty(Config.DKP.DKP_OpenedDocsName_Custom6)) title = Config.DKP.DKP_OpenedDocsName_Custom6; break; }
                    case (int)DocumentType.DKP_PTS_OpenedDocs_8: { if (!String.IsNullOrEmpty(Config.DKP.DKP_OpenedDocsName_Custom7)) title = Config.DKP.DKP_OpenedDocsName_Custom7; break; }
                    case (int)DocumentType.DKP_PTS_OpenedDocs_9: { if (!String.IsNullOrEmpty(Config.DKP.DKP_OpenedDocsName_Custom8)) title = Config.DKP.DKP_OpenedDocsName_Custom8; break; }
                    // Only the OpenedDocs slots are shifted. DKP_PTS_Prolongation reads the same
                    // DKP_ProlongationDocumentName as DKP_Prolongation, but returns "" when it is
                    // null or empty.
                    case (int)DocumentType.DKP_PTS_Prolongation: { if (!String.IsNullOrEmpty(Config.DKP.DKP_ProlongationDocumentName)) title = Config.DKP.DKP_ProlongationDocumentName; break; }
                    case (int)DocumentType.DKP_PTS_Closed: { if (!String.IsNullOrEmpty(Config.DKP.DKP_ClosedDocumentName)) title = Config.DKP.DKP_ClosedDocumentName; break; }
                    // The ClosedDocs slots are not shifted either. DKP_PTS_ClosedDocs_1 reads
                    // Custom1, the same as DKP_ClosedDocs_1, and the two titles match whenever the
                    // setting is non-empty.
                    case (int)DocumentType.DKP_PTS_ClosedDocs_1: { if (!String.IsNullOrEmpty(Config.DKP.DKP_ClosedDocsName_Custom1)) title = Config.DKP.DKP_ClosedDocsName_Custom1; break; }
                    case (int)DocumentType.DKP_PTS_ClosedDocs_2: { if (!String.IsNullOrEmpty(Config.DKP.DKP_ClosedDocsName_Custom2)) title = Config.DKP.DKP_ClosedDocsName_Custom2; break; }
                    case (int)DocumentType.DKP_PTS_ClosedDocs_3: { if (!String.IsNullOrEmpty(Config.DKP.DKP_ClosedDocsName_Custom3)) title = Config.DKP.DKP_ClosedDocsName_Custom3; break; }
                    case (int)DocumentType.DKP_PTS_ClosedDocs_4: { if (!String.IsNullOrEmpty(Config.DKP.DKP_ClosedDocsName_Custom4)) title = Config.DKP.DKP_ClosedDocsName_Custom4; break; }
                    case (int)DocumentType.DKP_PTS_ClosedDocs_5: { if (!String.IsNullOrEmpty(Config.DKP.DKP_ClosedDocsName_Custom5)) title = Config.DKP.DKP_ClosedDocsName_Custom5; break; }
                    case (int)DocumentType.DKP_PTS_ClosedDocs_6: { if (!String.IsNullOrEmpty(Config.DKP.DKP_ClosedDocsName_Custom6)) title = Config.DKP.DKP_ClosedDocsName_Custom6; break; }
                    case (int)DocumentType.DKP_PTS_ClosedDocs_7: { if (!String.IsNullOrEmpty(Config.DKP.DKP_ClosedDocsName_Custom7)) title = Config.DKP.DKP_ClosedDocsName_Custom7; break; }
                    case (int)DocumentType.DKP_PTS_ClosedDocs_8: { if (!String.IsNullOrEmpty(Config.DKP.DKP_ClosedDocsName_Custom8)) title = Config.DKP.DKP_ClosedDocsName_Custom8; break; }

                    // Plain Zalog types copy their configured names directly, with no fallback and
                    // no empty check.
                    case (int)DocumentType.Zalog: { title = Config.Zalog.Zalog_DocumentName; break; }
                    case (int)DocumentType.Zalog_OpenedDocs: { title = Config.Zalog.Zalog_OpenedDocsName; break; }
                    // Zalog_OpenedDocs_1 to _8 read Custom1 to Custom8 in step. This mirrors the
                    // plain DKP cases but reads the Config.Zalog group.
                    case (int)DocumentType.Zalog_OpenedDocs_1: { title = Config.Zalog.Zalog_OpenedDocsName_Custom1; break; }
                    case (int)DocumentType.Zalog_OpenedDocs_2: { title = Config.Zalog.Zalog_OpenedDocsName_Custom2; break; }
                    case (int)DocumentType.Zalog_OpenedDocs_3: { title = Config.Zalog.Zalog_OpenedDocsName_Custom3; break; }
                    case (int)DocumentType.Zalog_OpenedDocs_4: { title = Config.Zalog.Zalog_OpenedDocsName_Custom4; break; }
                    case (int)DocumentType.Zalog_OpenedDocs_5: { title = Config.Zalog.Zalog_OpenedDocsName_Custom5; break; }
                    case (int)DocumentType.Zalog_OpenedDocs_6: { title = Config.Zalog.Zalog_OpenedDocsName_Custom6; break; }
                    case (int)DocumentType.Zalog_OpenedDocs_7: { title = Config.Zalog.Zalog_OpenedDocsName_Custom7; break; }
                    case (int)DocumentType.Zalog_OpenedDocs_8: { title = Config.Zalog.Zalog_OpenedDocsName_Custom8; break; }
                    // Prolongation and Closed are copied as they are. Their PTS counterparts
                    // further down read the same two settings.
                    case (int)DocumentType.Zalog_Prolongation: { title = Config.Zalog.Zalog_ProlongationDocumentName; break; }
                    case (int)DocumentType.Zalog_Closed: { title = Config.Zalog.Zalog_ClosedDocumentName; break; }
                    // ClosedDocs_n reads ClosedDocsName_Custom n, with no shift between the type
                    // number and the setting.
                    case (int)DocumentType.Zalog_ClosedDocs_1: { title = Config.Zalog.Zalog_ClosedDocsName_Custom1; break; }
                    case (int)DocumentType.Zalog_ClosedDocs_2: { title = Config.Zalog.Zalog_ClosedDocsName_Custom2; break; }
                    case (int)DocumentType.Zalog_ClosedDocs_3: { title = Config.Zalog.Zalog_ClosedDocsName_Custom3; break; }
                    case (int)DocumentType.Zalog_ClosedDocs_4: { title = Config.Zalog.Zalog_ClosedDocsName_Custom4; break; }
                    case (int)DocumentType.Zalog_ClosedDocs_5: { title = Config.Zalog.Zalog_ClosedDocsName_Custom5; break; }
                    case (int)DocumentType.Zalog_ClosedDocs_6: { title = Config.Zalog.Zalog_ClosedDocsName_Custom6; break; }
                    case (int)DocumentType.Zalog_ClosedDocs_7: { title = Config.Zalog.Zalog_ClosedDocsName_Custom7; break; }
                    case (int)DocumentType.Zalog_ClosedDocs_8: { title = Config.Zalog.Zalog_ClosedDocsName_Custom8; break; }
                    // A title is given only when the micro-loan scheme flag is exactly "1".
                    // Otherwise this type returns an empty title.
                    case (int)DocumentType.Closed: { if (Config.Zalog.Zalog_UseMicroZaimScheme == "1") title = "Договор микрозайма"; break; }    
                        
                    // Same offset-by-one mapping as the DKP_PTS cases. PTS_OpenedDocs uses
                    // Zalog_DocumentName, _1 uses Zalog_OpenedDocsName, and _2 through _9 use
                    // Custom1 through Custom8. A null or empty setting keeps the title as an empty
                    // string.
                    case (int)DocumentType.PTS_OpenedDocs: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_DocumentName)) title = Config.Zalog.Zalog_DocumentName; break; }
                    case (int)DocumentType.PTS_OpenedDocs_1: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_OpenedDocsName)) title = Config.Zalog.Zalog_OpenedDocsName; break; }
                    case (int)DocumentType.PTS_OpenedDocs_2: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_OpenedDocsName_Custom1)) title = Config.Zalog.Zalog_OpenedDocsName_Custom1; break; }
                    case (int)DocumentType.PTS_OpenedDocs_3: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_OpenedDocsName_Custom2)) title = Config.Zalog.Zalog_OpenedDocsName_Custom2; break; }
                    case (int)DocumentType.PTS_OpenedDocs_4: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_OpenedDocsName_Custom3)) title = Config.Zalog.Zalog_OpenedDocsName_Custom3; break; }
                    case (int)DocumentType.PTS_OpenedDocs_5: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_OpenedDocsName_Custom4)) title = Config.Zalog.Zalog_OpenedDocsName_Custom4; break; }
                    case (int)DocumentType.PTS_OpenedDocs_6: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_OpenedDocsName_Custom5)) title = Config.Zalog.Zalog_OpenedDocsName_Custom5; break; }
                    case (int)DocumentType.PTS_OpenedDocs_7: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_OpenedDocsName_Custom6)) title = Config.Zalog.Zalog_OpenedDocsName_Custom6; break; }
                    case (int)DocumentType.PTS_OpenedDocs_8: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_OpenedDocsName_Custom7)) title = Config.Zalog.Zalog_OpenedDocsName_Custom7; break; }
                    case (int)DocumentType.PTS_OpenedDocs_9: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_OpenedDocsName_Custom8)) title = Config.Zalog.Zalog_OpenedDocsName_Custom8; break; }
                    // As in the DKP_PTS group, only OpenedDocs is shifted. PTS_Prolongation and
                    // PTS_Closed read the same settings as Zalog_Prolongation and Zalog_Closed,
                    // with an empty check added.
                    case (int)DocumentType.PTS_Prolongation: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_ProlongationDocumentName)) title = Config.Zalog.Zalog_ProlongationDocumentName; break; }
                    case (int)DocumentType.PTS_Closed: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_ClosedDocumentName)) title = Config.Zalog.Zalog_ClosedDocumentName; break; }
                    // PTS_ClosedDocs_1 to _8 read Custom1 to Custom8 in step, so a closed-document
                    // title is shared with the matching Zalog_ClosedDocs type when it is set.
                    case (int)DocumentType.PTS_ClosedDocs_1: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_ClosedDocsName_Custom1)) title = Config.Zalog.Zalog_ClosedDocsName_Custom1; break; }
                    case (int)DocumentType.PTS_ClosedDocs_2: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_ClosedDocsName_Custom2)) title = Config.Zalog.Zalog_ClosedDocsName_Custom2; break; }
                    case (int)DocumentType.PTS_ClosedDocs_3: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_ClosedDocsName_Custom3)) title = Config.Zalog.Zalog_ClosedDocsName_Custom3; break; }
                    case (int)DocumentType.PTS_ClosedDocs_4: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_ClosedDocsName_Custom4)) title = Config.Zalog.Zalog_ClosedDocsName_Custom4; break; }
                    case (int)DocumentType.PTS_ClosedDocs_5: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_ClosedDocsName_Custom5)) title = Config.Zalog.Zalog_ClosedDocsName_Custom5; break; }
                    case (int)DocumentType.PTS_ClosedDocs_6: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_ClosedDocsName_Custom6)) title = Config.Zalog.Zalog_ClosedDocsName_Custom6; break; }
                    case (int)DocumentType.PTS_ClosedDocs_7: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_ClosedDocsName_Custom7)) title = Config.Zalog.Zalog_ClosedDocsName_Custom7; break; }
                    case (int)DocumentType.PTS_ClosedDocs_8: { if (!string.IsNullOrEmpty(Config.Zalog.Zalog_ClosedDocsName_Custom8)) title = Config.Zalog.Zalog_ClosedDocsName_Custom8; break; }
                    // Same rule as DocumentType.Closed: the fixed micro-loan title appears only
                    // when Zalog_UseMicroZaimScheme is "1".
                    case (int)DocumentType.PTS_MicroZaim: { if (Config.Zalog.Zalog_UseMicroZaimScheme == "1") title = "Договор микрозайма"; break; }    

                    // Each Bilet type shares one case with its PTS counterpart, so both always
                    // show the same configured title. Bilet_2 types read from Config.Bilet2
                    // instead of Config.Bilet. Only one setting has to change to rename the pair.
                    case (int)DocumentType.Bilet:
                    // Unlike the DKP_PTS and PTS groups, the Bilet PTS variants have no shift and
                    // no empty check. They get exactly the same value as the non-PTS type on the
                    // line above.
                    case (int)DocumentType.Bilet_PTS: { title = Config.Bilet.Bilet_DocumentName; break; }
                    case (int)DocumentType.Bilet_2:
                    // Config.Bilet2 has the same member names as Config.Bilet. Only the group
                    // object differs, so copying a Bilet line to make a Bilet_2 one means changing
                    // Bilet to Bilet2 in the Config access.
                    case (int)DocumentType.Bilet_2_PTS: { title = Config.Bilet2.Bilet_DocumentName; break; }
                    // Bilet_OpenedDocs reads Bilet_OpenedDocsName directly, and _1 to _8 read
                    // Custom1 to Custom8 in step. Unlike the DKP_PTS and PTS groups, there is no
                    // _9 slot.
                    case (int)DocumentType.Bilet_OpenedDocs:
                    case (int)DocumentType.Bilet_PTS_OpenedDocs: { title = Config.Bilet.Bilet_OpenedDocsName; break; }
                    case (int)DocumentType.Bilet_OpenedDocs_1:
                    case (int)DocumentType.Bilet_PTS_OpenedDocs_1: { title = Config.Bilet.Bilet_OpenedDocsName_Custom1; break; }
                    case (int)DocumentType.Bilet_OpenedDocs_2:
                    case (int)DocumentType.Bilet_PTS_OpenedDocs_2: { title = Config.Bilet.Bilet_OpenedDocsName_Custom2; break; }
                    case (int)DocumentType.Bilet_OpenedDocs_3:
                    case (int)DocumentType.Bilet_PTS_OpenedDocs_3: { title = Config.Bilet.Bilet_OpenedDocsName_Custom3; break; }
                    case (int)DocumentType.Bilet_OpenedDocs_4:
                    case (int)DocumentType.Bilet_PTS_OpenedDocs_4: { title = Config.Bilet.Bilet_OpenedDocsName_Custom4; break; }
                    case (int)DocumentType.Bilet_OpenedDocs_5:
                    case (int)DocumentType.Bilet_PTS_OpenedDocs_5: { title = Config.Bilet.Bilet_OpenedDocsName_Custom5; break; }
                    case (int)DocumentType.Bilet_OpenedDocs_6:
                    case (int)DocumentType.Bilet_PTS_OpenedDocs_6: { title = Config.Bilet.Bilet_OpenedDocsName_Custom6; break; }
                    case (int)DocumentType.Bilet_OpenedDocs_7:
                    case (int)DocumentType.Bilet_PTS_OpenedDocs_7: { title = Config.Bilet.Bilet_OpenedDocsName_Custom7; break; }
                    case (int)DocumentType.Bilet_OpenedDocs_8:
                    case (int)DocumentType.Bilet_PTS_OpenedDocs_8: { title = Config.Bilet.Bilet_OpenedDocsName_Custom8; break; }                    
                    // The Bilet_2 opened-documents group repeats the Bilet mapping slot for slot,
                    // but reads from Config.Bilet2.
                    case (int)DocumentType.Bilet_2_OpenedDocs:
                    case (int)DocumentType.Bilet_2_PTS_OpenedDocs: { title = Config.Bilet2.Bilet_OpenedDocsName; break; }
                    case (int)DocumentType.Bilet_2_OpenedDocs_1:
                    case (int)DocumentType.Bilet_2_PTS_OpenedDocs_1: { title = Config.Bilet2.Bilet_OpenedDocsName_Custom1; break; }
                    case (int)DocumentType.Bilet_2_OpenedDocs_2:
                    case (int)DocumentType.Bilet_2_PTS_OpenedDocs_2: { title = Config.Bilet2.Bilet_OpenedDocsName_Custom2; break; }
                    case (int)DocumentType.Bilet_2_OpenedDocs_3:
                    case (int)DocumentType.Bilet_2_PTS_OpenedDocs_3: { title = Config.Bilet2.Bilet_OpenedDocsName_Custom3; break; }
                    case (int)DocumentType.Bilet_2_OpenedDocs_4:
                    case (int)DocumentType.Bilet_2_PTS_OpenedDocs_4: { title = Config.Bilet2.Bilet_OpenedDocsName_Custom4; break; }
                    case (int)DocumentType.Bilet_2_OpenedDocs_5:
                    case (int)DocumentType.Bilet_2_PTS_OpenedDocs_5: { title = Config.Bilet2.Bilet_OpenedDocsName_Custom5; break; }
                    case (int)DocumentType.Bilet_2_OpenedDocs_6:
                    case (int)DocumentType.Bilet_2_PTS_OpenedDocs_6: { title = Config.Bilet2.Bilet_OpenedDocsName_Custom6; break; }
                    case (int)DocumentType.Bilet_2_OpenedDocs_7:
                    case (int)DocumentType.Bilet_2_PTS_OpenedDocs_7: { title = Config.Bilet2.Bilet_OpenedDocsName_Custom7; break; }
                    case (int)DocumentType.Bilet_2_OpenedDocs_8:
                    case (int)DocumentType.Bilet_2_PTS_OpenedDocs_8: { title = Config.Bilet2.Bilet_OpenedDocsName_Custom8; break; }

                    // Each prolongation pair reads one setting from its own group: Bilet types
                    // from Config.Bilet and Bilet_2 types from Config.Bilet2.
                    case (int)DocumentType.Bilet_Prolongation:
                    case (int)DocumentType.Bilet_PTS_Prolongation: { title = Config.Bilet.Bilet_ProlongationDocumentName; break; }
                    case (int)DocumentType.Bilet_2_Prolongation:
                    case (int)DocumentType.Bilet_2_PTS_Prolongation: { title = Config.Bilet2.Bilet_ProlongationDocumentName; break; }

                    // Bilet_Closed and Bilet_PTS_Closed share Bilet_ClosedDocumentName.
                    // ClosedDocs_1 to _8 then map to Custom1 to Custom8 with no shift.
                    case (int)DocumentType.Bilet_Closed:
                    case (int)DocumentType.Bilet_PTS_Closed: { title = Config.Bilet.Bilet_ClosedDocumentName; break; }
                    case (int)DocumentType.Bilet_ClosedDocs_1:
                    case (int)DocumentType.Bilet_PTS_ClosedDocs_1: { title = Config.Bilet.Bilet_ClosedDocsName_Custom1; break; }
                    case (int)DocumentType.Bilet_ClosedDocs_2:
                    case (int)DocumentType.Bilet_PTS_ClosedDocs_2: { title = Config.Bilet.Bilet_ClosedDocsName_Custom2; break; }
                    case (int)DocumentType.Bilet_ClosedDocs_3:
                    case (int)DocumentType.Bilet_PTS_ClosedDocs_3: { title = Config.Bilet.Bilet_ClosedDocsName_Custom3; break; }
                    case (int)DocumentType.Bilet_ClosedDocs_4:
                    case (int)DocumentType.Bilet_PTS_ClosedDocs_4: { title = Config.Bilet.Bilet_ClosedDocsName_Custom4; break; }
                    case (int)DocumentType.Bilet_ClosedDocs_5:
                    case (int)DocumentType.Bilet_PTS_ClosedDocs_5: { title = Config.Bilet.Bilet_ClosedDocsName_Custom5; break; }
                    case (int)DocumentType.Bilet_ClosedDocs_6:
                    case (int)DocumentType.Bilet_PTS_ClosedDocs_6: { title = Config.Bilet.Bilet_ClosedDocsName_Custom6; break; }
                    case (int)DocumentType.Bilet_ClosedDocs_7:
                    case (int)DocumentType.Bilet_PTS_ClosedDocs_7: { title = Config.Bilet.Bilet_ClosedDocsName_Custom7; break; }
                    case (int)DocumentType.Bilet_ClosedDocs_8:
                    case (int)DocumentType.Bilet_PTS_ClosedDocs_8: { title = Config.Bilet.Bilet_ClosedDocsName_Custom8; break; }

                    // Same closed-document mapping as above, read from Config.Bilet2 for the
                    // Bilet_2 types and their PTS forms.
                    case (int)DocumentType.Bilet_2_Closed:
                    case (int)DocumentType.Bilet_2_PTS_Closed: { title = Config.Bilet2.Bilet_ClosedDocumentName; break; }
                    case (int)DocumentType.Bilet_2_ClosedDocs_1:
                    case (int)DocumentType.Bilet_2_PTS_ClosedDocs_1: { title = Config.Bilet2.Bilet_ClosedDocsName_Custom1; break; }
                    case (int)DocumentType.Bilet_2_ClosedDocs_2:
                    case (int)DocumentType.Bilet_2_PTS_ClosedDocs_2: { title = Config.Bilet2.Bilet_ClosedDocsName_Custom2; break; }
                    case (int)DocumentType.Bilet_2_ClosedDocs_3:
                    case (int)DocumentType.Bilet_2_PTS_ClosedDocs_3: { title = Config.Bilet2.Bilet_ClosedDocsName_Custom3; break; }
                    case (int)DocumentType.Bilet_2_ClosedDocs_4:
                    case (int)DocumentType.Bilet_2_PTS_ClosedDocs_4: { title = Config.Bilet2.Bilet_ClosedDocsName_Custom4; break; }
                    case (int)DocumentType.Bilet_2_ClosedDocs_5:
                    case (int)DocumentType.Bilet_2_PTS_ClosedDocs_5: { title = Config.Bilet2.Bilet_ClosedDocsName_Custom5; break; }
                    case (int)DocumentType.Bilet_2_ClosedDocs_6:
                    case (int)DocumentType.Bilet_2_PTS_ClosedDocs_6: { title = Config.Bilet2.Bilet_ClosedDocsName_Custom6; break; }
                    case (int)DocumentType.Bilet_2_ClosedDocs_7:
                    case (int)DocumentType.Bilet_2_PTS_ClosedDocs_7: { title = Config.Bilet2.Bilet_ClosedDocsName_Custom7; break; }
                    case (int)DocumentType.Bilet_2_ClosedDocs_8:
                    case (int)DocumentType.Bilet_2_PTS_ClosedDocs_8: { title = Config.Bilet2.Bilet_ClosedDocsName_Custom8; break; }

                    // The ClosedOther and ProlongationOther pairs each have a setting of their own
                    // and do not reuse the Closed or Prolongation names.
                    case (int)DocumentType.Bilet_ClosedOther:
                    case (int)DocumentType.Bilet_PTS_ClosedOther: { title = Config.Bilet.Bilet_ClosedOtherDocumentName; break; }
                    case (int)DocumentType.Bilet_2_ClosedOther:
                    case (int)DocumentType.Bilet_2_PTS_ClosedOther: { title = Config.Bilet2.Bilet_ClosedOtherDocumentName; break; }

                    // Four codes map to two settings here, one in Config.Bilet and one in
                    // Config.Bilet2. Each is copied with no check.
                    case (int)DocumentType.Bilet_ProlongationOther:
                    case (int)DocumentType.Bilet_PTS_ProlongationOther: { title = Config.Bilet.Bilet_ProlongationOtherDocumentName; break; }
                    case (int)DocumentType.Bilet_2_ProlongationOther:
                    case (int)DocumentType.Bilet_2_PTS_ProlongationOther: { title = Config.Bilet2.Bilet_ProlongationOtherDocumentName; break; }

                    // The RFM types have fixed titles only. None of them can be renamed through
                    // configuration.
                    case (int)DocumentType.RFM_Notification: { title = "РФМ: сообщение - обязательный контроль"; break; }
                    case (int)DocumentType.RFM_Notification_Rare: { title = "РФМ: сообщение - необычная сделка"; break; }

                    // The three client-information titles are the same except for the trailing
                    // number, so a user tells them apart only by that number.
                    case (int)DocumentType.RFM_ClientInformation: { title = "РФМ: Анкета клиента"; break; }
                    case (int)DocumentType.RFM_ClientInformation_Company: { title = "РФМ: Анкета клиента 2"; break; }
                    case (int)DocumentType.RFM_ClientInformation_IP: { title = "РФМ: Анкета клиента 3"; break; }

                    // The three check-act titles share one prefix and differ in the last word.
                    case (int)DocumentType.RFM_TerroristCheck: { title = "РФМ: Акт проверки - терроризм"; break; }
                    case (int)DocumentType.RFM_BlockCheck: { title = "РФМ: Акт проверки - блокировка"; break; }
                    case (int)DocumentType.RFM_WeaponCheck: { title = "РФМ: Акт проверки - оружие"; break; }
                    // The three payment-schedule codes have fixed titles that differ only by the
                    // trailing "-1" or "-2".
                    case (int)DocumentType.PlatezhGraphik: { title = "График платежей"; break; }
                    case (int)DocumentType.PlatezhGraphikVich: { title = "График платежей-1"; break; }
                    case (int)DocumentType.PlatezhGraphikVich1: { title = "График платежей-2"; break; }

                    // The penalty reconciliation report and the cash book have fixed titles and
                    // read no setting.
                    case (int)DocumentType.PENIreconciliation: { title = "Отчет по сверки пени"; break; }
                    case (int)DocumentType.CashBook: { title = "Кассовая книга"; break; }

                    default:
                        {
                            // Custom types are numbered 90000 to 90199. For example, 90000 and
                            // 90199 get a name from DocumentsFactory, and 90200 does not. Any
                            // other valid code with no case of its own returns an empty title.
                            if (docType >= 90000 && docType < 90200) // кастомная 
                            {
                                // This runs only for codes that IsValidDocumentType accepted, so a
                                // custom number also has to be registered with the factory, not
                                // just be in range.
                                title = DocumentsFactory.GetDocumentTypeName(docType);
                            }

                            // This break also ends the path for valid codes outside the custom
                            // range, which leave the default branch with the initial "".
                            break;
                        }
                }
            }

            // There is a single exit point. Every path ends here with whatever the chosen case
            // assigned, or with the initial "" when no case assigned anything.
            return title;
        }

        /// <summary>
        /// Builds the list of enabled contract packs from configuration, in a fixed order: dkpo,
        /// dkpo_pts, bilet, bilet_pts, bilet2, bilet2_pts, zalog, zalog_pts. Each flag is checked
        /// on its own and must be exactly "1". When every flag is off, the list is empty.
        /// </summary>
        public static List<DocumentsPack> GetZalogTypes()
        {
            // A new list is created on each call, so a caller can add or remove entries without
            // changing what later calls return.
            List<DocumentsPack> result = new List<DocumentsPack>();

            // Flags are compared with "1" as strings, so a value such as "true" or "01" counts as
            // disabled.
            if (Config.DKP.DKP_Use == "1")
            {
                // The value returned by GetPackByAlias is added as it is. Unlike GetAviablePacks,
                // this method does not check the result before adding it.
                result.Add(DocumentsFactory.GetPackByAlias("dkpo"));
            }

            // Each PTS flag is independent of its base flag. For example, DKP_Use "0" with
            // DKP_ZaymPts_Enable "1" gives a list holding only the "dkpo_pts" lookup.
            if (Config.DKP.DKP_ZaymPts_Enable == "1")
            {
                result.Add(DocumentsFactory.GetPackByAlias("dkpo_pts"));
            }

            // The Bilet flags are read from Config.Bilet. Bilet2 below has members with the same
            // names in a separate group, so the two bilet families are switched on and off
            // separately.
            if (Config.Bilet.Bilet_Use == "1")
            {
                result.Add(DocumentsFactory.GetPackByAlias("bilet"));
            }

            // Bilet_BiletPts_Enable is the PTS flag for this group. It uses a different member
            // name from the DKP and Zalog groups, which use ZaymPts_Enable.
            if (Config.Bilet.Bilet_BiletPts_Enable == "1")
            {
                result.Add(DocumentsFactory.GetPackByAlias("bilet_pts"));
            }

            // Config.Bilet2.Bilet_Use switches on "bilet2" with no dependence on
            // Config.Bilet.Bilet_Use, so "bilet2" can appear while "bilet" does not.
            if (Config.Bilet2.Bilet_Use == "1")
            {
                result.Add(DocumentsFactory.GetPackByAlias("bilet2"));
            }

            if (Config.Bilet2.Bilet_BiletPts_Enable == "1")
            {
                result.Add(DocumentsFactory.GetPackByAlias("bilet2_pts"));
            }

            // The Zalog pair comes last, so its packs always follow every enabled DKP and bilet
            // pack in the list.
            if (Config.Zalog.Zalog_Use == "1")
            {
                result.Add(DocumentsFactory.GetPackByAlias("zalog"));
            }

            if (Config.Zalog.Zalog_ZaymPts_Enable == "1")
            {
                // Every alias passed here is a fixed literal, so renaming a pack alias in the
                // factory means changing the matching string here and in GetAviablePacks.
                result.Add(DocumentsFactory.GetPackByAlias("zalog_pts"));
            }

            // The list holds at most eight entries, one per flag. For example, with only Bilet_Use
            // and Zalog_Use set to "1", the result is the "bilet" lookup followed by the "zalog"
            // lookup.
            return result;
        }

        /// <summary>
        /// Lists the document packs a contract of the given family may use. Loan, Bilet and Zalog
        /// families all get the same config-driven set, in the same order as GetZalogTypes.
        /// Komissia and Probeg each get one pack whatever the configuration says. Any other family
        /// gets an empty list.
        /// </summary>
        public static List<DocumentsPack> GetAviablePacks(DogovorFamily dogFamily)
        {
            // The list is new on each call and is returned even when no case matches, so callers
            // get an empty list, not null, for an unhandled family.
            List<DocumentsPack> result = new List<DocumentsPack>();
            // This variable is reused for every lookup and overwritten before each null check, so
            // a pack from an earlier step is never added twice.
            DocumentsPack docPack = null;

            // Only Loan, Bilet, Commission and Purchase have cases. Any other DogovorFamily value
            // matches nothing and returns the empty list built above.
            switch (dogFamily)
            {
                // The three families fall through to one shared block. Changing the pack list here
                // changes it for all three.
                case DogovorFamily.Loan:
                // Loan and Bilet are stacked labels over one block, so both families get exactly
                // the same packs in the same order.
                case DogovorFamily.Bilet:
                    {
                        // This block checks the same eight flags in the same order as
                        // GetZalogTypes. When every alias resolves, both methods return the same
                        // packs for these two families.
                        if (Config.DKP.DKP_Use == "1")
                        {
                            docPack = DocumentsFactory.GetPackByAlias("dkpo");
                            // An alias the factory does not resolve is skipped, so the result
                            // never holds null even when a flag is "1".
                            if (docPack != null)
                            {
                                result.Add(docPack);
                            }
                        }

                        // As in GetZalogTypes, dkpo_pts depends only on its own flag, so it can be
                        // listed while dkpo is switched off.
                        if (Config.DKP.DKP_ZaymPts_Enable == "1")
                        {
                            docPack = DocumentsFactory.GetPackByAlias("dkpo_pts");
                            if (docPack != null)
                            {
                                result.Add(docPack);
                            }
                        }

                        // From here on, each block follows the same pattern: check the flag, look
                        // up the alias, and add the pack only if it is not null.
                        if (Config.Bilet.Bilet_Use == "1")
                        {
                            docPack = DocumentsFactory.GetPackByAlias("bilet");
                            if (docPack != null)
                            {
                                result.Add(docPack);
                            }
                        }

                        if (Config.Bilet.Bilet_BiletPts_Enable == "1")
                        {
                            docPack = DocumentsFactory.GetPackByAlias("bilet_pts");
                            if (docPack != null)
                            {
                                result.Add(docPack);
                            }
                        }

                        // The bilet2 flags come from Config.Bilet2, so this pair is gated
                        // separately from the Config.Bilet pair above.
                        if (Config.Bilet2.Bilet_Use == "1")
                        {
                            docPack = DocumentsFactory.GetPackByAlias("bilet2");
                            if (docPack != null)
                            {
                                result.Add(docPack);
                            }
                        }

                        if (Config.Bilet2.Bilet_BiletPts_Enable == "1")
                        {
                            docPack = DocumentsFactory.GetPackByAlias("bilet2_pts");
                            if (docPack != null)
                            {
                                result.Add(docPack);
                            }
                        }

                        // The Zalog packs are checked last and so always come after any DKP and
                        // bilet packs in the result.
                        if (Config.Zalog.Zalog_Use == "1")
                        {
                            docPack = DocumentsFactory.GetPackByAlias("zalog");
                            if (docPack != null)
                            {
                                result.Add(docPack);
                            }
                        }

                        if (Config.Zalog.Zalog_ZaymPts_Enable == "1")
                        {
                            docPack = DocumentsFactory.GetPackByAlias("zalog_pts");
                            if (docPack != null)
                            {
                                result.Add(docPack);
                            }
                        }

                        // After this break the list holds between zero and eight packs, in flag
                        // order, with any unresolved alias left out.
                        break;
                    }

                // Commission has its own block with a single lookup, so at most one pack is
                // returned for this family.
                case DogovorFamily.Commission:
                    {
                        // The commission pack is not gated by any setting. It is listed whenever
                        // the factory resolves the alias.
                        docPack = DocumentsFactory.GetPackByAlias("komissia");
                        if (docPack != null)
                        {
                            result.Add(docPack);
                        }
                        break;
                    }

                // Purchase also returns at most one pack. If the "buyauto" alias does not resolve,
                // the list stays empty.
                case DogovorFamily.Purchase:
                    {
                        // The same rule applies to Probeg: the "buyauto" pack depends only on the
                        // factory lookup, not on configuration.
                        docPack = DocumentsFactory.GetPackByAlias("buyauto");
                        if (docPack != null)
                        {
                            result.Add(docPack);
                        }
                        break;
                    }
            }
            
            // The result has at most eight packs for Loan or Bilet, at most one for Commission or
            // Purchase, and none for any other family.
            return result;
        }
    }
}
