using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using OBBELOR.Libs;

using Tortalor.Aquilon2.Core;



using Newtonsoft.Json;

using DRADELIN.Base;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Observers;
using DRADELIN.Base.Utils;
using DRADELIN.Base.UtilsContainer;
using DRADELIN.Base.WPF.Utils.Annotations;

using DRADELIN.Common.CircleCheck;
using DRADELIN.Common.Tarifs;
using DRADELIN.Common;


namespace RennoLio
{
    #region Class Contract

    public partial class Dogovor
    {
        #region Inner Classes

        #region DogovorInfo
        public partial class DogovorInfo : BaseDogovor
        {
#region <OtherFields>
            public void SetOtherOtherFields(XLContractOtherFields otherFields)
            {
                var json = "";
                if (otherFields != null)
                {
                    json = JsonConvert.SerializeObject(otherFields, DRADELIN.Base.Config.JsonDateFormatSettings);
                }

                ContractOtherFieldsString = json;
            }

            #endregion <OtherFields>

            #region <Observer>

            public DateTime ObserverStateLastChangeTime
            {
                get { return GetDateTimePropertyValue("ObserverStateLastChangeTime"); }
                set { SetProperty("ObserverStateLastChangeTime", value); }
            }

            public DateTime ObserverOnStateLastChangeTime
            {
                get { return GetDateTimePropertyValue("ObserverOnStateLastChangeTime"); }
                set { SetProperty("ObserverOnStateLastChangeTime", value); }
            }

            public DateTime ObserverOffStateLastChangeTime
            {
                get { return GetDateTimePropertyValue("ObserverOffStateLastChangeTime"); }
                set { SetProperty("ObserverOffStateLastChangeTime", value); }
            }

            public ObserverTotalStates ObserverTotalState
            {
                get { return (ObserverTotalStates) GetLongPropertyValue("ObserverTotalState"); }
                set { SetProperty("ObserverTotalState", (long) value); }
            }

            public bool ObserverExistsOnState
            {
                get { return GetBoolPropertyValue("ObserverExistsOnState"); }
                set { SetProperty("ObserverExistsOnState", value); }
            }

            public DateTime ObserverLastActiveTime
            {
                get { return GetDateTimePropertyValue("ObserverLastActiveTime"); }
                private set { SetProperty("ObserverLastActiveTime", value); }
            }

            public List<ObserverState> ObserverStates
            {
                get
                {
                    string value = GetStringPropertyValue("ObserverStates");

                    if (_observerStates == null)
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            _observerStates = JsonConvert.DeserializeObject(value, typeof(List<ObserverState>), DRADELIN.Base.Config.JsonDateFormatSettings)
                                                     as List<ObserverState>;
                        }
                        else
                        {
                            _observerStates = new List<ObserverState>();
                        }
                    }

                    return _observerStates;
                }
            }

            public void SetObserverStates(List<ObserverState> states)
            {
                string json = "";
                ObserverLastActiveTime = DateTime2.MinSystemDate;

                if (states != null && states.Count > 0)
                {
                    json = JsonConvert.SerializeObject(states, DRADELIN.Base.Config.JsonDateFormatSettings);

                    ObserverLastActiveTime = states.Max(x => x.LastActiveTime);

                    if (ObserverLastActiveTime < DateTime2.MinSystemDate)
                        ObserverLastActiveTime = DateTime2.MinSystemDate;
                    else if (ObserverLastActiveTime > DateTime2.MaxSystemDate)
                        ObserverLastActiveTime = DateTime2.MaxSystemDate;
                }

                SetProperty("ObserverStates", json);
                _observerStates = null;
            }
            #endregion <Observer>


            #region replay

            

            public XLContractAddServicePrices XLAddServices
            {
                get
                {
                    var xlString = GetStringPropertyValue("XLContractAddServices");
                    if (!string.IsNullOrEmpty(xlString))
                    {
                        return JsonConvert.DeserializeObject(xlString, typeof(XLContractAddServicePrices)) as XLContractAddServicePrices;
                    }

                    return new XLContractAddServicePrices();
                }
                set
                {
                    string jsonString = "";
                    if(value != null)
                    {
                        jsonString = JsonConvert.SerializeObject(value);
                    }
                    SetProperty("XLContractAddServices", jsonString);
                }
            }

            #endregion replay

            #region - autoExpensesSt -

            public decimal AutoExpensesSt
            {
                get { return GetDecimalPropertyValue("AutoExpensesSt"); }
                set { SetProperty("AutoExpensesSt", value); }
            }

            #endregion - autoExpensesSt -

            #region - otherExpensesSt -

            public decimal OtherExpensesSt
            {
                get { return GetDecimalPropertyValue("OtherExpensesSt"); }
                set { SetProperty("OtherExpensesSt", value); }
            }

            #endregion - otherExpensesSt -

            #region ContractCreditorId
            public long ContractCreditorId
            {
                get { return GetLongPropertyValue("ContractCreditorId"); }
                set { SetProperty("ContractCreditorId", value); }
            }
            #endregion ContractCreditorId

            #region leasingSellerId
            public long LeasingSellerId
            {
                get { return GetLongPropertyValue("LeasingSeller"); }
                set { SetProperty("LeasingSeller", value); }
            }
            #endregion leasingSellerId


            #region <LeasingSellerSignInfo>
            public ContractSignInfo LeasingSellerSignInfo
            {
                get
                {
                    ContractSignInfo value = null;
                    var valueS = GetStringPropertyValue("LeasingSellerSignInfo");
                    if (!string.IsNullOrEmpty(valueS))
                    {
                        try
                        {
                            value = JsonConvert.DeserializeObject(valueS, typeof(ContractSignInfo)) as ContractSignInfo;
                        }
                        catch
                        {
                            value = null;
                        }
                    }
                    return value;
                }
                set
                {
                    if (value != null)
                    {
                        SetProperty("LeasingSellerSignInfo", JsonConvert.SerializeObject(value));
                    }
                    else
                    {
                        SetProperty("LeasingSellerSignInfo", "");
                    }
                }
            }
            #endregion <LeasingSellerSignInfo>


            #region leasingDKPSum
            public long LeasingDKPSum
            {
                get { return GetLongPropertyValue("LeasingDKPSum"); }
                set { SetProperty("LeasingDKPSum", value); }
            }
            #endregion leasingDKPSum

            #region leasingDKPDate
            public DateTime LeasingDKPDate
            {
                get { return GetDatePropertyValue("LeasingDKPDate"); }
                set { SetProperty("LeasingDKPDate", value); }
            }
            #endregion leasingDKPDate

            #region <leasingDKPActDate>
            public DateTime LeasingDKPActDate
            {
                get { return GetDatePropertyValue("LeasingDKPActDate"); }
                set { SetProperty("LeasingDKPActDate", value); }
            }
            #endregion <leasingDKPActDate>

            #region leasingAvansesSum
            public long LeasingAvansesSum
            {
                get { return GetLongPropertyValue("LeasingAvansesSum"); }
                set { SetProperty("LeasingAvansesSum", value); }
            }
            #endregion leasingAvansesSum

            #region leasingAvansesFirstPay
            public long LeasingAvansesFirstPay
            {
                get { return GetLongPropertyValue("LeasingAvansesFirstPay"); }
                set { SetProperty("LeasingAvansesFirstPay", value); }
            }
            #endregion leasingAvansesFirstPay

            #region leasingAvansesCountMonth
            public long LeasingAvansesCountMonth
            {
                get { return GetLongPropertyValue("LeasingAvansesCountMonth"); }
                set { SetProperty("LeasingAvansesCountMonth", value); }
            }
            #endregion leasingAvansesCountMonth

            #region leasingOwnCompanyId
            public long LeasingOwnCompanyId
            {
                get { return GetLongPropertyValue("LeasingOwnCompanyId"); }
                set { SetProperty("LeasingOwnCompanyId", value); }
            }
            #endregion leasingOwnCompanyId

            #region leasingMarketSum
            public long LeasingMarketSum
            {
                get { return GetLongPropertyValue("LeasingMarketSum"); }
                set { SetProperty("LeasingMarketSum", value); }
            }
            #endregion leasingMarketSum

            #region leasingActDate
            public DateTime LeasingActDate
            {
                get { return GetDatePropertyValue("LeasingActDate"); }
                set { SetProperty("LeasingActDate", value); }
            }
            #endregion leasingActDate

            #region lastGraphPayment
            public string LastGraphPaymentString
            {
                get { return GetStringPropertyValue("LastGraphPayment"); }
                set { SetProperty("LastGraphPayment", value); }
            }
            #endregion lastGraphPayment

            #region TotalCloseSumSt
            public decimal TotalCloseSumSt
            {
                get { return GetDecimalPropertyValue("TotalCloseSumSt"); }
                set { SetProperty("TotalCloseSumSt", value); }
            }
            #endregion

            #region <RealisationDocumentType>
            public long RealisationDocumentType
            {
                get { return GetLongPropertyValue("RealisationDocumentType"); }
                set { SetProperty("RealisationDocumentType", value); }
            }
            #endregion <RealisationDocumentType>

            #region <ReestZalogovExternalId >
            public string ReestZalogovExternalId
            {
                get { return GetStringPropertyValue("ReestZalogovExternalId"); }
                set { SetProperty("ReestZalogovExternalId", value); }
            }
            #endregion <ReestZalogovExternalId >

            #region <FedresursExternalId>
            public string FedresursExternalId
            {
                get { return GetStringPropertyValue("FedresursExternalId"); }
                set
                {
                    SetProperty("FedresursExternalId", value);
                }
            }
            #endregion <FedresursExternalId>


            #region RfmRiskFactoryManual
            public string RfmRiskFactorManual
            {
                get { return GetStringPropertyValue("RfmRiskFactorManual"); }
                set { SetProperty("RfmRiskFactorManual", value); }
            }
            #endregion RfmRiskFactoryManual

            public DateTime EndContractDateSt
            {
                get { return GetDateTimePropertyValue("EndContractDateSt"); }
                set { SetProperty("EndContractDateSt", value); }
            }

            #region повторный займ (встречный вопрос - ?)

            public DateTime SecondLoanDate
            {
                get { return GetDateTimePropertyValue("SecondLoanDate"); }
                set { SetProperty("SecondLoanDate", value); }
            }

            public string SecondLoanCompanies
            {
                get { return GetStringPropertyValue("SecondLoanCompanies"); }
                set { SetProperty("SecondLoanCompanies", value); }
            }

            public string SecondLoanClient
            {
                get { return GetStringPropertyValue("SecondLoanClient"); }
                set { SetProperty("SecondLoanClient", value); }
            }

            public DateTime SecondLoanDate2
            {
                get { return GetDateTimePropertyValue("SecondLoanDate2"); }
                set { SetProperty("SecondLoanDate2", value); }
            }

            public string SecondLoanCompanies2
            {
                get { return GetStringPropertyValue("SecondLoanCompanies2"); }
                set { SetProperty("SecondLoanCompanies2", value); }
            }

            public string SecondLoanClient2
            {
                get { return GetStringPropertyValue("SecondLoanClient2"); }
                set { SetProperty("SecondLoanClient2", value); }
            }

            #endregion

            #region <CircleCheck >
            public DateTime CircleCheckLastDate
            {
                get { return GetDatePropertyValue("CircleCheckLastDate"); }
                set { SetProperty("CircleCheckLastDate", value.Date); }
            }

            public bool CircleCheckFlag
            {
                get { return GetBoolPropertyValue("CircleCheckFlag"); }
                private set { SetProperty("CircleCheckFlag", value); }
            }

            public long CircleCheckWarningLevel
            {
                get { return GetLongPropertyValue("CircleCheckWarningLevel"); }
                private set { SetProperty("CircleCheckWarningLevel", value); }
            }

            public long CircleCheckDeltaWarningLevel
            {
                get { return GetLongPropertyValue("CircleCheckDeltaWarningLevel"); }
                private set { SetProperty("CircleCheckDeltaWarningLevel", value); }
            }

            public DateTime CircleCheckChangedDate
            {
                get { return GetDatePropertyValue("CircleCheckChangedDate"); }
                private set { SetProperty("CircleCheckChangedDate", value); }
            }

            public CircleCheckErrors CircleCheckLastErrors
            {
                get
                {
                    var lastErrJson = GetStringPropertyValue("CircleCheckLastErrors");
                    if (!string.IsNullOrEmpty(lastErrJson))
                    {
                        return JsonConvert.DeserializeObject(lastErrJson, typeof(CircleCheckErrors)) as CircleCheckErrors;
                    }

                    return null;
                }
                set
                {
                    if (value != null)
                    {
                        var lastErrJson = JsonConvert.SerializeObject(value);
                        SetProperty("CircleCheckLastErrors", lastErrJson);
                    }
                    else
                    {
                        SetProperty("CircleCheckLastErrors", "");
                    }
                }
            }


            #region <CircleCheckInfo>

            private CircleCheckInfo RestoreCircleCheckInfo(string json)
            {
                var res = json != null?json.Deserialize((CircleCheckInfo) null) : null;
                if (res == null)
                    res = new CircleCheckInfo();
                return res;
            }

            private string StoreCircleCheckInfo(CircleCheckInfo value)
            {
                if (value != null)
                {
                    return value.Serialize();
                }
                return "";
            }


            public CircleCheckInfo GetCircleCheckInfo(IDbTransaction transaction = null, Dictionary<long, ContractBigDataItem> buffer = null)
            {
                string json;
                if(BigDataId > 0 || _needUpdateBigData)
                {
                    InitBigDataItem(transaction, buffer);
                    json =  _bigDataItem.CircleCheckInfo;
                }
                else
                {
                    json = GetStringPropertyValue("CircleCheckInfo");
                }
                return RestoreCircleCheckInfo(json);
            }

            public void SetCircleCheckInfo(CircleCheckInfo value)
            {
                var json = StoreCircleCheckInfo(value);

                InitBigDataItem();
                if (_bigDataItem.CircleCheckInfo != json || BigDataId <= 0)
                {
                    _bigDataItem.CircleCheckInfo = json;
                    _needUpdateBigData = true;
                }


                if (value == null) return;
                CircleCheckFlag = value.Sections.Any(x => x.OverDateResult > 0);
                CircleCheckChangedDate = value.Sections.Count > 0 ? value.Sections.Max(x => x.ChangedDate) : DateTime2.MinSystemDate;
                var delta = value.GetDelta();
                SetCircleCheckInfoDelta(delta);
                CircleCheckWarningLevel = value.WarningLevel;
                CircleCheckDeltaWarningLevel = delta.WarningLevel;

                CircleCheckInfo_Codes = value.Sections.Where(x => x.OverDateResult > 0).Select(x => x.Code).JoinSeparator("|");
                CircleCheckInfo_Titles = value.Sections.Where(x => x.OverDateResult > 0).Select(x => x.Title).JoinSeparator(",");
                CircleCheckInfo_StopFlag = value.RegStopFlag;

                CircleCheckInfoDelta_Codes = delta.Sections.Where(x => x.OverDateResult > 0).Select(x => x.Code).JoinSeparator("|");
                CircleCheckInfoDelta_Titles = delta.Sections.Where(x => x.OverDateResult > 0).Select(x => x.Title).JoinSeparator(",");
                CircleCheckInfoDelta_StopFlag = delta.RegStopFlag;
            }


            public CircleCheckInfo GetCircleCheckInfoDelta(IDbTransaction transaction = null, Dictionary<long, ContractBigDataItem> buffer = null)
            {
                string json;
                if (BigDataId > 0 || _needUpdateBigData)
                {
                    InitBigDataItem(transaction, buffer);
                    json = _bigDataItem.CircleCheckInfoDelta;
                }
                else
                {
                    json = GetStringPropertyValue("CircleCheckDeltaInfo");
                }
                return RestoreCircleCheckInfo(json);
            }

            private void SetCircleCheckInfoDelta(CircleCheckInfo value)
            {
                var json = StoreCircleCheckInfo(value);

                InitBigDataItem();
                if (_bigDataItem.CircleCheckInfoDelta != json || BigDataId <= 0)
                {
                    _bigDataItem.CircleCheckInfoDelta = json;
                    _needUpdateBigData = true;
                }
            }

            public string CircleCheckInfo_Codes
            {
                get { return GetStringPropertyValue("CircleCheckInfo_Codes"); }
                set { SetProperty("CircleCheckInfo_Codes", value); }
            }

            public string CircleCheckInfo_Titles
            {
                get { return GetStringPropertyValue("CircleCheckInfo_Titles"); }
                set { SetProperty("CircleCheckInfo_Titles", value); }
            }

            public bool CircleCheckInfo_StopFlag
            {
                get { return GetBoolPropertyValue("CircleCheckInfo_StopFlag"); }
                set { SetProperty("CircleCheckInfo_StopFlag", value); }
            }

            public string CircleCheckInfoDelta_Codes
            {
                get { return GetStringPropertyValue("CircleCheckInfoDelta_Codes"); }
                set { SetProperty("CircleCheckInfoDelta_Codes", value); }
            }

            public string CircleCheckInfoDelta_Titles
            {
                get { return GetStringPropertyValue("CircleCheckInfoDelta_Titles"); }
                set { SetProperty("CircleCheckInfoDelta_Titles", value); }
            }

            public bool CircleCheckInfoDelta_StopFlag
            {
                get { return GetBoolPropertyValue("CircleCheckInfoDelta_StopFlag"); }
                set { SetProperty("CircleCheckInfoDelta_StopFlag", value); }
            }

            #endregion <CircleCheckInfo>

            #endregion <CircleCheck >


            public double LegalPeriodDayPercent
            {
                get { return GetDoublePropertyValue("LegalPeriodDayPercent"); }
            }

            protected override void SetCustomFields([NotNull] IDbTransaction tran)
            {
                if (tran == null)
                    throw new ArgumentNullException("tran");
                
                base.SetCustomFields(tran);
            }


            public CustomPercent PrevCustomPercent
            {
                get
                {
                    CustomPercent res = null;

                    var valueS = GetStringPropertyValue("prevCustomPercent");
                    if (!string.IsNullOrEmpty(valueS) && CurrentPaymentGraph == null)
                    {
                        res = JsonConvert.DeserializeObject(valueS, typeof (CustomPercent)) as CustomPercent;
                    }
                    return res;
                }
                set
                {
                    if(value != null)
                    {
                        // не сохраняем пустое значение (мусор)
                        if (!value.IsEmpty)
                        {
                            SetProperty("prevCustomPercent", JsonConvert.SerializeObject(value));
                        }
                        else
                        {
                            SetProperty("prevCustomPercent", "");
                        }
                    }
                    else
                    {
                        SetProperty("prevCustomPercent", "");
                    }
                }
            }

            public CustomPercent CustomPercent
            {
                get
                {
                    CustomPercent res = null;

                    var valueS = GetStringPropertyValue("customPercent");
                    if (!string.IsNullOrEmpty(valueS) && CurrentPaymentGraph == null)
                    {
                        res = JsonConvert.DeserializeObject(valueS, typeof (CustomPercent)) as CustomPercent;
                    }
                    return res;
                }
                set
                {
                    if (value != null)
                    {
                        // не сохраняем пустое значение (мусор)
                        if (!value.IsEmpty)
                        {
                            SetProperty("customPercent", JsonConvert.SerializeObject(value));
                        }
                        else
                        {
                            SetProperty("customPercent", "");
                        }
                    }
                    else
                    {
                        SetProperty("customPercent", "");
                    }
                }
            }

            public AttorneyLetter AttorneyLetter
            {
                get
                {
                    var result = new AttorneyLetter();
                    ExceptionsEater.CallDefault(() =>
                                           {
                                               if (_item != null)
                                               {
                                                   var j = _item.Properties[31].StringValue;
                                                   result = JsonConvert.DeserializeObject<AttorneyLetter>(j) ?? new AttorneyLetter();
                                               }
                                           });
                    return result;
                }

                set
                {
                    SetAttorneyToCoreItem(DBItem, value);
                }
            }
            
            private static void SetAttorneyToCoreItem(Item dBItem, AttorneyLetter value)
            {
                if (dBItem == null)
                    return;

                dBItem.SetItemProperty(31, value == null ? "" : JsonConvert.SerializeObject(value));
            }
            
            public double ProlongationPayVal
            {
                get { return GetDoublePropertyValue("prolongationCost"); }
            }
            
            

            public string BiletNumber
            {
                get
                {
                    string sN = StringNumber;
                    int pos = sN.IndexOf("№");
                    if (pos > -1)
                    {
                        sN = sN.Substring(pos + 1, sN.Length - (pos + 1)).Trim();
                    }

                    return sN;
                }
            }

            public string BiletSeries
            {
                get
                {
                    string sS = "";
                    int pos = StringNumber.IndexOf("№");
                    if (pos > -1)
                    {
                        sS = StringNumber.Substring(0, pos).Trim();
                    }

                    return sS;
                }
            }

            public bool IsInMoneyInKassa
            {
                get
                {
                    bool bRes = false;
                    switch (State)
                    {
                        case DogovorState.Extended:
                        case DogovorState.Opened:
                        case DogovorState.CARDPLEDGE:
                        case DogovorState.OUTSTANDING:
                        case DogovorState.CLOSING:
                        case DogovorState.DEATH:
                        case DogovorState.INCOMINGTRANSFERPLEDGE:
                        case DogovorState.TRANSFERREDPLEDGE:
                            bRes = true;
                            break;
#if(!RD)
                        case DogovorState.HANDEDOVER:
                            if (Family == DogovorFamily.Loan)
                            {
                                if (CurrentPaymentGraph != null && CurrentPaymentGraph.KassaPayment != null)
                                    bRes = true;
                                else
                                    bRes = false;
                            }
                            break;
#endif
                        case DogovorState.Sold:
                            bRes = true;
                            break;
                        case DogovorState.WHS_ASTATE:
                            bRes = true;
                            break;
                        case DogovorState.BIDDER:
                            bRes = false;
                            break;
                        case DogovorState.AUCTION:
                            bRes = true;
                            break;
                    }
                    return bRes;
                }

            }



            #region IDogovor


            public override string TarifTitle
            {
                get { return Tarif.Title; }
            }
            #endregion

        }
        #endregion
    }

    #endregion

    #endregion
}
