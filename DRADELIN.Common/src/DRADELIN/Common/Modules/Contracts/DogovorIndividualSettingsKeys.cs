/*
 * Supplies a fixed set of string constants, each a GUID written as text, that name the columns of
 * the common contract settings. Other code uses them to label cells and to find a column by its
 * id. The class has no state and needs no order of calls; it only provides values.
 */
namespace DRADELIN.Common.Modules.Contracts
{
    /// <summary>
    /// Идентификаторы столбцов общих настроек договора (CommonContractsBaseFactory.GetLastCommonSettings):
    /// ячейки RenderCommonTableRowLast ставят их как ColumnId, поэтому каждое значение равно id
    /// своего столбца.
    /// </summary>
    public static class DogovorIndividualSettingsKeys
    {
        /// <summary>
        /// Every value is a const, so it is copied into each calling assembly when that assembly
        /// compiles. A change here reaches those assemblies only after they are rebuilt. The text
        /// must also stay equal to its column's id, or lookups by that id stop matching.
        /// </summary>
        public const string CircleCheck = "6f537f83-043d-4bf9-b1af-d06ca751bbb6";
        public const string CircleCheckDelta = "52a5eaa7-3369-47b6-98e7-46432c32900f";
        public const string CircleCheckChangedDateTime = "d4472f8d-2d78-4c28-9d9a-0a33d8e8ae72";
        public const string CircleCheckLastDateTime = "c2572bd1-dd8f-42aa-9ff7-8d3631ec84f3";
        public const string EndContractDatePlanned = "80635f68-da59-4f94-8c93-7fd723cab464";
        public const string ContractRejectDate = "48e6c322-0bce-4808-8560-b4a36cbe6ad6";
        public const string ContractCarExludeDate = "972e7f26-f23c-4e60-8dba-36bce61937f1";
        public const string ContractCourtBeginDate = "822fa604-d17d-4048-ad4a-f8ead4118a20";
        public const string CbCode = "f51b440a-0b7d-402e-b4f9-c3c2b70afb76";
        public const string LastChangeTimeBeforeActualizationContract = "06de8189-8c3e-4538-9ad4-0170dc1f202b";
        public const string IsEmptyAttorney = "f6a99f3e-9c51-4e3b-a2a0-d304d2b0358f";
        public const string ProductList = "a73c17da-ffd4-4886-b9f1-591158075f25";
        public const string TarifLen = "cfa1a5a1-3634-41d5-9fbc-cde1778c6a07";
        public const string TotalMonth = "b7dd03f3-f4bb-4743-971a-69b526af6b3f";
        public const string ParentId = "033bdfdc-8dd1-4faf-899d-ac3e5040e647";
        public const string PropertyOwner = "2a2a924b-8f1c-4750-b736-6b1e9a6161ed";
        public const string GuarantorsList = "16380efd-9862-40b9-bca8-e015836b601e";
        public const string TotalMonthsLong = "73a8142a-fb0d-48fd-bcc2-f01a4272a5c6";
        /// <summary>
        /// This value and a few below are written in upper case. C# string equality with == is
        /// ordinal and case-sensitive, so such a key equals only an id spelled in the same case. A
        /// Guid parsed from either form compares equal.
        /// </summary>
        public const string TarifPercent = "20BD3833-1ED6-4F13-AEE6-F3244AE10762";
        public const string DiscountRate = "16471b3d-eba9-47c7-811c-60468a8779cc";
        public const string DRCurrentActivBeginSum = "90c9d330-1751-4806-b75f-7e7a5851a333";
        public const string DRCurrentActivEndSum = "a3d5dd48-dd24-42d9-82ad-549622f3c419";
        public const string DRCurrentPercentProfitSum = "676a56c9-bbb7-4ed6-bf30-18fd889cf845";
        public const string OpenedContractManager = "9f768c98-21f4-4740-a5cb-7bf9ce672ef8";
        public const string SignOpenContractManager = "b460a5ed-672a-40cb-810e-35961e8da378";
        /// <summary>
        /// The three KPIManager keys are separate columns with distinct ids, so each numbered slot
        /// is looked up on its own.
        /// </summary>
        public const string KPIManager1 = "696ebf47-d29b-418f-98a5-c6741c22c5ef";
        public const string KPIManager2 = "faeed192-9f7e-4e91-89fb-ccf8a1853651";
        public const string KPIManager3 = "315e6f7a-3f38-47c4-b222-70504b520487";
        public const string WorkingState = "60e7af27-0bad-4fb4-9fe2-2aaa3d3b0273";
        public const string RefuseState = "6a4bc2ae-03e9-47e6-a505-de72c169cf5d";
        /// <summary>
        /// State sits beside WorkingState and RefuseState but has its own id. The three are
        /// distinct keys, not aliases of one column.
        /// </summary>
        public const string State = "71CD97E0-D3DC-479B-8F1D-48480875A8AB";
        public const string FlagsContract = "CF53B358-5EB3-4E91-93ED-93AA8FE784A1";
        public const string ClientLegalStatus = "9EDE25F2-562F-4A2F-874E-21D38192FEF7";
        public const string ClientLoyalStatus = "3E8121D5-3B51-497B-A46D-D9E0E043D654";
        /// <summary>
        /// The Client keys form one contiguous group, and each has a distinct id. A new key needs a
        /// fresh GUID, because two constants with the same text would name the same column.
        /// </summary>
        public const string ClientGender = "87814a6e-ed03-44e4-b505-7ca0986cfd38";
        public const string ClientBirthday = "b6f38258-6ae5-4309-ba12-d9421729d5dd";
        public const string ClientINN = "433be0c1-3ae1-426a-a9e9-63ff3809074f";
        public const string ClientDocument = "7189c7e1-a152-4996-ab7b-7e3f6fa92fbe";
        public const string ClientPassport = "0aa9a767-204d-4dbd-bfe3-43d28eedf6f9";
        public const string ClientPasportRegAddress = "e07a7917-570e-4ae9-86da-90e2ca97321e";
        public const string ClientRegisterCity = "42599130-0c02-429f-9d6f-09e965ea561f";
        public const string ClientPasportLeavingAddress = "c4a4accb-476a-4d50-9c1f-c73c0755c948";
        public const string ClientLeavingCity = "56716e2a-f363-405a-89d0-1b956db64b9b";
        public const string ClientBirthdayPlace = "5e9011f8-9a6c-44ca-af89-a21a305959aa";
        public const string ClientAge = "7222cc61-8ba4-434c-8d34-67c394656487";
        public const string ClientAccount = "05bdf5d6-6207-4846-95ce-086dbb696c9e";
        public const string EventTapeZeroLevel = "1c401042-731b-4ea3-83a0-60b98731ab1e";
        public const string EventTapeZeroLevelType = "27c64f88-a8b3-4127-8722-458c58367986";
        /// <summary>
        /// Observer, ObserverList and the four time keys after them are independent columns.
        /// Nothing in this class links them, so any relation between them lives in the code that
        /// fills the cells.
        /// </summary>
        public const string Observer = "e7fcf352-c27b-466f-a85e-8b7dae4057c2";
        public const string ObserverList = "ec1762be-76f6-468d-97e2-d057b3a2a0fb";
        public const string ObserverLastActiveTime = "3b4c0ead-4f6a-4955-b5d2-439d00ee852c";
        public const string ObserverStateLastChangeTime = "d908fe81-c96f-4bfa-b86c-ba636c93f18f";
        public const string ObserverOnStateLastChangeTime = "83b43139-c113-452e-89f9-fbb9fcd831ce";
        public const string ObserverOffStateLastChangeTime = "297b9ffd-a289-458d-bba8-40f3210c76e7";
        public const string OutOfUsingTerritory = "9ae9891f-8d3d-4b67-b721-cba240e372df";
        public const string AccountsReceivableId = "d7c07e58-6220-488e-adc3-702a763ba2a8";
        public const string ContractCurrentPaymentSt = "85beeca3-4799-41b5-a226-e92b79ac421e";
        /// <summary>
        /// UpdateContractStateDate is also upper case, so the case rule given for TarifPercent
        /// applies to it as well.
        /// </summary>
        public const string UpdateContractStateDate = "D086E573-B220-4CEA-80D3-8929EDD5DAB5";
    }
}
