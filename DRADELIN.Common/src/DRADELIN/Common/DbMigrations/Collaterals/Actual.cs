/*
 * Migrates vehicle data stored as flat columns on existing contracts into separate auto collateral
 * records linked back to those contracts. IntroduceCollaterals selects the root contracts and runs
 * MigrateContract on each inside one transaction. MigrateContract walks each contract tree
 * depth-first, creating or reusing a collateral and linking every contract to it. FillCollateral
 * copies the contract item's columns into the collateral and persists it, using GetModInfo to
 * rebuild the make, model and modification details.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using OBBELOR.Libs;
using RennoLio;
using static RennoLio.Dogovor;
using static LANBEREX.InterOp.Api;
using Newtonsoft.Json;
using DRADELIN.ARP.InterOp;
using DRADELIN.Base;
using DRADELIN.Base.Auto;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Classes.Documents;
using DRADELIN.Base.Classes.Vehicle;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Collaterals.Common;
using DRADELIN.Base.Collaterals.CollateralContractLinks;
using DRADELIN.Base.Collaterals.Vehicle;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.UtilsContainer;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Common.Utils.String;
using DRADELIN.Base.WPF.Utils.Annotations;
using DRADELIN.Images.Dom;
using DRADELIN.Spec.Classes;
using Tortalor.Aquilon2.Core;

namespace DRADELIN.Common.DbMigrations.Collaterals
{			
    public class Actual
    {		
		/// <summary>
		/// Builds the make/model/modification details from the "spec" JSON when present, otherwise
		/// from individual columns; modInfo starts as null and is only set inside the CallDefault
		/// delegate, which is why FillCollateral reads the result with ?. access.
		/// </summary>
		static ModificationInfo GetModInfo(Tortalor.Aquilon2.Core.Item contract)
		{
			if (contract == null)
				throw new ArgumentNullException(nameof(contract));

			ModificationInfo modInfo = null;

			ExceptionsEater.CallDefault(() =>
			{
				string specJson = contract.GetItemPropertyString("spec");
				if (string.IsNullOrEmpty(specJson))
				{
					modInfo = new ModificationInfo();

					modInfo.Year = CommonTools.GetInt(contract.GetItemPropertyString(CommonBaseDogovorColumns.ProdYear), false);
					// A negative parsed year is clamped to 0, so the year is never below zero.
					if (modInfo.Year < 0)
						modInfo.Year = 0;

					modInfo.Marka = new XMarka();
					modInfo.Model = new XModel();
					modInfo.Modification = new XModification();

					string wMark = contract.GetItemPropertyString(XDogovorColumns.Mark);
					string markTitle = "";
					string modelTitle = "";
					// Everything before the first space is the make and the rest is the model:
					// "Alpha Beta Gamma" gives make "Alpha" and model "Beta Gamma"; with no space
					// the whole text is the make and the model stays "".
					int j = wMark.IndexOf(" ");
					if (j > -1)
					{
						markTitle = wMark.Substring(0, j).Trim();
						modelTitle = wMark.Substring(j + 1, wMark.Length - (j + 1)).Trim();
					}
					else
					{
						markTitle = wMark;
					}
					modInfo.Marka.title = markTitle;
					modInfo.Model.title = modelTitle;
					modInfo.Color = contract.GetItemPropertyString(DogovorAutoColumns.Color);

					string wModification = contract.GetItemPropertyString(DogovorAutoColumns.Volume);
					// A forward slash is looked for first and a backslash only if there is none;
					// without either separator the power and volume filter values are left unset.
					j = wModification.IndexOf("/");
					if (j < 0) j = wModification.IndexOf("\\");
					if (j > -1)
					{
						string powerLS = wModification.Substring(0, j).Replace("л.с.", "").Trim();
						if (CommonTools.GetInt(powerLS, false) > 0)
						{
							powerLS += " л.с.";
						}
						string v3 = wModification.Substring(j + 1, wModification.Length - (j + 1)).Trim();
						// Only a positive numeric volume gets a unit suffix: "2" is under 50 and
						// takes the first suffix, "2000" takes the second, and non-numeric text is
						// kept as is.
						if (CommonTools.GetInt(v3, false) > 0)
						{
							if (CommonTools.GetInt(v3, false) < 50)
							{
								v3 += " л.";
							}
							else
							{
								v3 += " куб.см.";
							}
						}

						modInfo.ModificationFilterValue.PowerLS = powerLS;
						modInfo.ModificationFilterValue.V3 = v3;
					}
				}
				else
				{
					modInfo = ModificationInfo.GetObject(specJson);
					// If the spec JSON does not produce an object, empty make, model and
					// modification objects are used instead, so this branch never returns null.
					if (modInfo == null)
					{
						modInfo = new ModificationInfo()
						{
							Marka = new XMarka(),
							Model = new XModel(),
							Modification = new XModification()
						};
					}
				}
			});

			return modInfo;
		}

        /// <summary>
        /// Copies all vehicle, document, insurance and image data from the contract's item into the
        /// collateral and saves it through CollateralItemsFactory.Modify. A null transaction
        /// throws, while a null contract or item returns without touching the collateral.
        /// </summary>
        static void FillCollateral(CollateralAuto collateral, DRADELIN.Base.Dogovors.BaseDogovor contract, [NotNull] IDbTransaction transaction)
        {
	        if (transaction == null)
		        throw new ArgumentNullException(nameof(transaction));

	        Tortalor.Aquilon2.Core.Item item = contract?.DBItem;
			if(item == null)
				return;

			CollateralAutoData collData;

			CollateralItemsFactory collateralItemsFactory = new CollateralItemsFactory();


			ModificationInfo modInfo = GetModInfo(item);

			Sts sts = null;
			// Missing string columns become "" and a missing issue date becomes
			// DateTime2.MaxSystemDate, so every Pts field has a value; the year falls back to the
			// MaxSystemDate year only when modInfo is null.
			Pts pts = new Pts()
			{
				Number = item.GetItemPropertyString(CommonBaseDogovorColumns.Pts) ?? "",
				IssueDate = item.GetItemPropertyDate(CommonBaseDogovorColumns.PtsDate) ?? DateTime2.MaxSystemDate,
				IssueName = item.GetItemPropertyString(CommonBaseDogovorColumns.PtsWho) ?? "",
				Vin = item.GetItemPropertyString(CommonBaseDogovorColumns.VIN) ?? "",
				MarkaModel = modInfo?.MarkaModelString ?? "",
				Year = modInfo?.Year ?? DateTime2.MaxSystemDate.Year,
				EngineNumber = item.GetItemPropertyString(CommonBaseDogovorColumns.Motor) ?? "",
				ChassisNumber = item.GetItemPropertyString(CommonBaseDogovorColumns.Ssh) ?? "",
				BodyNumber = item.GetItemPropertyString(CommonBaseDogovorColumns.Fuzov) ?? "",
				Color = modInfo?.Color ?? "",
			};
			bool? isNoSts = item.GetItemPropertyBool("noSts");
			// Sts is built unless "noSts" is exactly true, so both a missing flag and false
			// produce an Sts.
			if(isNoSts != true)
			{
				sts = new Sts()
				{
					Number = item.GetItemPropertyString(CommonBaseDogovorColumns.RegNum) ?? "",
					Date = item.GetItemPropertyDate(CommonBaseDogovorColumns.RegDate) ?? DateTime2.MaxSystemDate,
					Organization = item.GetItemPropertyString(CommonBaseDogovorColumns.RegOrg) ?? ""
				};
			}


			long keysCount;
			// A missing or non-numeric keys count becomes 0.
			if (!Int64.TryParse(item.GetItemPropertyString(CommonBaseDogovorColumns.KeysCount) ?? "", out keysCount))
				keysCount = 0;

			ConcreteVehicleData car = new ConcreteVehicleData()
			{
				DistanceType = item.GetItemPropertyLong(XDogovorColumns.DistanceType) == (long)DistanceTypes.Kilometers ? DistanceTypes.Kilometers : DistanceTypes.MIles,
				FuelCount = item.GetItemPropertyString("fuelCount") ?? "",
				KeysCount = keysCount,
				DisableDescription = item.GetItemPropertyString(CommonBaseDogovorColumns.DisableDescription) ?? "",
				DamagesList = item.GetItemPropertyString(XDogovorColumns.Damages) ?? "",
				IsRemovedFromAccounting = item.GetItemPropertyBool(XDogovorColumns.RemovedFromAccounting) ?? false,
				EkoClass = item.GetItemPropertyString(DogovorAutoColumns.EkoClass) ?? "",
				AutoType = CarTypes.GetCarTypeByStringIndex(item.GetItemPropertyString("auto_type") ?? ""),
				CreatorCompany = item.GetItemPropertyString(DogovorAutoColumns.CreatorCompany) ?? "",
				AutoCategory = item.GetItemPropertyString(CommonBaseDogovorColumns.AutoType) ?? "",
				OtherAutoInfo = item.GetItemPropertyString(CommonBaseDogovorColumns.DopSved) ?? "",
				AutoWearOut = item.GetItemPropertyString(CommonBaseDogovorColumns.AutoWearOut) ?? "",
				Mileage = item.GetItemPropertyDouble(CommonBaseDogovorColumns.Probeg) ?? 0,
			};
		 
			 SaleContract saleContract = null;
			 ExceptionsEater.CallDefault(() =>
			 {
				 string xdkpinfoStr = item.GetItemPropertyString("xdkpinfo") ?? "";
				 JsonSerializerSettings set = new JsonSerializerSettings();
				 set.Culture = System.Globalization.CultureInfo.InvariantCulture;
				 // The sale-contract JSON is read with the invariant culture and a "dd.MM.yyyy
				 // HH:mm:ss" date format, and a SaleContract is created only when its Exists flag
				 // is set.
				 set.DateFormatString = "dd.MM.yyyy HH:mm:ss";
				 dynamic xdpkInfoObj = JsonConvert.DeserializeObject(xdkpinfoStr, set);
				 if (xdpkInfoObj != null && xdpkInfoObj.Exists)
				 {
					 string docNum = (string)xdpkInfoObj.DogovorNumber;
					 DateTime docDate = xdpkInfoObj.DogovorDate;
					 string docName = (string)xdpkInfoObj.DogovorName;
					 saleContract = new SaleContract
					 {
						 Number = docNum ?? "",
						 DateFrom = docDate,
						 DocumentTitle = String.IsNullOrEmpty(docName) ? null : docName
					 };
				 }
			 });

			 OSAGO osago = null;
			 ExceptionsEater.CallDefault(() =>
			 {
				 // "polisOsago" is expected as number|dateFrom|dateTo; with fewer than three parts
				 // the indexing throws inside the delegate before osago is assigned.
				 string[] osagoTypeInfo = item.GetItemPropertyString("polisOsago").Split(new []{'|'});
				 osago = new OSAGO()
				 {
					 Number = osagoTypeInfo[0] ?? "",
					 DateFrom =  CommonTools.GetDate(osagoTypeInfo[1], false),
					 DateTo = CommonTools.GetDate(osagoTypeInfo[2], false)
				 };
			 });
			 
			 collData = new CollateralAutoData()
            {
                GosNumber =item.GetItemPropertyString(CommonBaseDogovorColumns.Tracktor),
                ModInfo = modInfo,
                ActInfo = item.GetItemPropertyString("act").Deserialize<ActInfo>(),
                Pts = pts,
                Sts = sts,
                ConcreteVehicleData = car,
	            SaleContract = saleContract,
	            Osago = osago
			};

            

            collateral.FixStateFromContract(contract);
            collateral.FixClientsAndFilialFromContract(contract, transaction);


            collateral.CommonDescription = "";
            collateral.CreatedDateTime = contract.CreationDate;

            //Migrate collateral images
            var regKey = DRADELIN.Base.Config.RegKey;
            var images = new List<XImage>();
            var annex = item.GetItemPropertyString(XDogovorColumns.Annex);
            if (annex != null)
            {
                // Image URLs are built from the registration key, the "Dogovor" segment and the
                // contract ID, with small and medium variants in the "s" and "m" subfolders.
                var imageContainerUrl = UriUtils.UriCombine("http://i04.images.example/" + regKey, "Dogovor", contract.ID.ToString());
                // The annex is a comma-separated id list with blanks dropped: "12, 34," gives "12"
                // and "34".
                var imageIds = annex
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim())
                    .Where(s => !String.IsNullOrWhiteSpace(s));
                foreach (var imageId in imageIds)
                {
                    images.Add(new XImage
                    {
                        FileError = "",
                        FileId = imageId,
                        MimeType = "image/jpeg",
                        OriginalName = imageId + ".jpg",
                        Url = UriUtils.UriCombine(imageContainerUrl, imageId + ".jpg"),
                        Surl = UriUtils.UriCombine(imageContainerUrl, "s", imageId + "_small.jpg"),
                        Murl = UriUtils.UriCombine(imageContainerUrl, "m", imageId + "_medium.jpg")
                    });
                }
            }
            
            // New images are added to a clone, skipping any FileId the collateral already has, and
            // the clone is then assigned back; this keeps repeated runs from duplicating images.
            var collImages = collateral.Images.Clone;
            foreach (var image in images)
            {
                if (collImages.Images.All(i => i.FileId != image.FileId))
                    collImages.AddImage(image);
            }
            collateral.Images = collImages;

            // A missing assessed cost is stored as 0.
            collateral.EvaluationValue = (double)(item.GetItemPropertyLong("assessedCost") ?? 0);
            collateral.ConcreteData = collData;

            collateral.InContractName = contract.BaseObjectName ?? "";

            collateralItemsFactory.Modify(collateral, transaction);
        }

        /// <summary>
        /// Links one contract, and then its child contracts recursively, to an auto collateral.
        /// Contracts that already have links are skipped, so the migration can be rerun. A root
        /// call with a null parent creates a new collateral, and all children then share it.
        /// </summary>
        static void MigrateContract(DogovorInfo contract, CollateralAuto parentCollateral, bool isMain, [NotNull]IDbTransaction transaction)
        {
	        if (transaction == null)
		        throw new ArgumentNullException(nameof(transaction));

	        Tortalor.Aquilon2.Core.Item contractItem = contract?.DBItem;
			if(contractItem == null)
				return;

	        // Migration mode is switched on before the already-migrated check, so it is set even
	        // on contracts that are then skipped.
	        contract.IsMigrationMode = true;

			
		 
			CollateralContractLinkItemsFactory contractLinks = new CollateralContractLinkItemsFactory();
			CollateralItemsFactory collateralItemsFactory = new CollateralItemsFactory();

			//if we already migrated this contract - exit
			if (contractLinks.GetForContract(contract.ID, transaction).Any())
				return;

			CollateralAuto coll = parentCollateral ?? collateralItemsFactory.CreateAndAdd<CollateralAuto>(transaction);
			
			// Data is copied only into a new collateral or for the main contract; a non-main child
			// is only linked to its parent's collateral.
			if (isMain || parentCollateral == null)
				FillCollateral(coll, contract, transaction);

			coll.LinkToContractAsIn(contract, transaction);
            contract.FixCollateralRedundancy(coll);
			// A failed contract update throws, which stops the whole migration run.
			if (!contract.Update(transaction))
				throw new Exception("ошибка обновления договора");

            //recursively for child contracts
            var children = contract.GetChildrenContracts(transaction).ToList();
			for(int i = 0; i < children.Count; i++)
				MigrateContract((DogovorInfo)children[i], coll, (isMain && (children.Count - 1 == i)), transaction);
        }
		
        /// <summary>
        /// Introduce new collaterals for exists contract
        /// </summary>
        public static void IntroduceCollaterals(IDbTransaction transaction = null)
        {
			TransactionHelper.InTransaction((dbTrans) =>
			{
				ContractItemsFactory contractItemsFactory = new ContractItemsFactory();
				int oldDocId = 0;

				// Contracts with both OldDocumentId and BaseDogovorId equal to 0 are treated as
				// roots; their children are reached through the recursion in MigrateContract.
				var newDocumentsFilter = contractItemsFactory
					.CreateNewFilter()
					.Condition(XDogovorColumns.OldDocumentId, Tortalor.Aquilon2.Core.SearchSign.Equal, oldDocId)
					.Condition("BaseDogovorId", Tortalor.Aquilon2.Core.SearchSign.Equal, oldDocId);

				var contractsToProcess = contractItemsFactory.GetByFilter(newDocumentsFilter, dbTrans);
				foreach (BaseDogovor contract in contractsToProcess)
				{
					MigrateContract((DogovorInfo)contract, null, true, dbTrans);
				}
			}, transaction);
        }
    }
}
