/*
 * Builds a tree of stored groups of type 17L that hold percent settings. The tree has one node per
 * document type, under it one per filial in the filial buffer, under each filial one per car type
 * (Car, Truck, ConstructionEquipment, Moto), and under each car type one per day count (1, 3, 7,
 * 10, 14, 15, 20, 21, 30). Each level looks up its group in _cachedGroups by an alias built from
 * the document type and its keys, and inserts a new group under its parent when the alias is
 * absent. When the groups exist, constructing a DocumentTypeGroup builds the whole tree at once.
 * MergeValues walks two trees in parallel, pairing nodes by alias with the document type swapped,
 * down to the PercentItem entries.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using static DRADELIN.Base.Auto.CarTypes;

namespace RennoLio
{
    public partial class Config
    {
        public partial class PercentConfig
        {
            public partial class DaysGroup
            {
                /// <summary>
                /// Key for this day-count group; e.g. document type "X", filial 5, car type value 2
                /// and 7 days give "X+daycount_5_2_7". The MergeValues methods replace the "X+"
                /// prefix to match nodes across document types.
                /// </summary>
                public string Alias {
                    get
                    {
                        return DocumentType + "+daycount_" + FilialId + "_" + (int)CarType + "_" + DaysCount;
                    }
                }

                /// <summary>
                /// Returns the cached group for Alias, or inserts a group titled with the day count
                /// under carTypeGroup and reloads it. Null when carTypeGroup is null or the insert
                /// fails.
                /// </summary>
                protected Group InitGroupByDayCount(Group carTypeGroup)
                {
                    Group dayGroup = null;
                    if(carTypeGroup != null)
                    {
                        // A group found in the cache is reused as it is, without an insert or a
                        // reload.
                        dayGroup = _cachedGroups.ContainsKey(Alias) ? _cachedGroups[Alias] : null;
                        if (dayGroup == null)
                        {
                            dayGroup = new Group(BaseInfo.ConfigSettings.DefaultLanguage, 17L);
                            dayGroup.Title = DaysCount + "";
                            dayGroup.Alias = Alias;
                            dayGroup.ParentId = carTypeGroup.ID;
                            if (dayGroup.InsertIdentity() == null)
                            {
                                dayGroup = null;
                            }
                            else
                            {
                                dayGroup.Select(LoadingType.Full);
                            }
                        }
                    }

                    return dayGroup;
                }



                /// <summary>
                /// For each own item, finds the template item whose alias equals the item's alias
                /// once the template's document type prefix is swapped for this one. Items with no
                /// counterpart are left unchanged.
                /// </summary>
                public void MergeValues(DaysGroup templateDaysGroup)
                {
                    foreach (PercentItem item in Items)
                    {
                        PercentItem temp = templateDaysGroup.Items.Where(x => x.Alias.Replace(templateDaysGroup.DocumentType + "+", DocumentType + "+") == item.Alias).FirstOrDefault();

                        if (temp != null)
                        {
                            item.MergeValues(temp);
                        }
                    }
                }
            }

            /// <summary>
            /// Middle level of the tree for one car type within one filial and one document type;
            /// it owns the day-count groups.
            /// </summary>
            public class CarTypeGroup
            {
                public long FilialId;
                public CarType CarType;
                public Group CarTypeGroupItem;

                public string DocumentType = "";

                public string Alias {
                    get
                    {
                        return DocumentType + "+carType_" + FilialId + "_" + (int)CarType;
                    }
                }

                /// <summary>
                /// Keyed by DaysCount; stays empty when the car type group could not be found or
                /// created.
                /// </summary>
                public Dictionary<int, DaysGroup> DaysGroups;

                /// <summary>
                /// The fields must be set before InitGroupByCarType because Alias reads them. The
                /// day groups are built only once the car type group exists, since they sit under
                /// it.
                /// </summary>
                public CarTypeGroup(string docType, CarType type, Group basePercentGroup, long filialId)
                {
                    this.DocumentType = docType;
                    this.FilialId = filialId;
                    this.CarType = type;
                    this.DaysGroups = new Dictionary<int, DaysGroup>();
                    this.CarTypeGroupItem = InitGroupByCarType(basePercentGroup);

                    if (this.CarTypeGroupItem != null)
                    {
                        DaysGroup tempDayGroup = null;

                        tempDayGroup = new DaysGroup(this, 1, FilialId);
                        DaysGroups.Add(tempDayGroup.DaysCount, tempDayGroup);

                        tempDayGroup = new DaysGroup(this, 3, FilialId);
                        DaysGroups.Add(tempDayGroup.DaysCount, tempDayGroup);

                        tempDayGroup = new DaysGroup(this, 7, FilialId);
                        DaysGroups.Add(tempDayGroup.DaysCount, tempDayGroup);

                        tempDayGroup = new DaysGroup(this, 10, FilialId);
                        DaysGroups.Add(tempDayGroup.DaysCount, tempDayGroup);

                        tempDayGroup = new DaysGroup(this, 14, FilialId);
                        DaysGroups.Add(tempDayGroup.DaysCount, tempDayGroup);

                        tempDayGroup = new DaysGroup(this, 15, FilialId);
                        DaysGroups.Add(tempDayGroup.DaysCount, tempDayGroup);

                        tempDayGroup = new DaysGroup(this, 20, FilialId);
                        DaysGroups.Add(tempDayGroup.DaysCount, tempDayGroup);

                        tempDayGroup = new DaysGroup(this, 21, FilialId);
                        DaysGroups.Add(tempDayGroup.DaysCount, tempDayGroup);

                        tempDayGroup = new DaysGroup(this, 30, FilialId);
                        DaysGroups.Add(tempDayGroup.DaysCount, tempDayGroup);
                    }
                }

                /// <summary>
                /// Same find-or-insert pattern as the day level: a cache lookup by Alias, or else a
                /// new group titled with the car type name under basePercentGroup. Returns null
                /// when the parent is null or the insert fails.
                /// </summary>
                protected Group InitGroupByCarType(Group basePercentGroup)
                {
                    Group typeGroup = null;
                    if (basePercentGroup != null)
                    {
                        typeGroup = _cachedGroups.ContainsKey(Alias) ? _cachedGroups[Alias] : null;
                        if (typeGroup == null)
                        {
                            typeGroup = new Group(BaseInfo.ConfigSettings.DefaultLanguage, 17L);
                            typeGroup.Title = CarType + "";
                            typeGroup.Alias = Alias;
                            typeGroup.ParentId = basePercentGroup.ID;
                            if (typeGroup.InsertIdentity() == null)
                            {
                                typeGroup = null;
                            }
                            else
                            {
                                typeGroup.Select(LoadingType.Full);
                            }
                        }
                    }

                    return typeGroup;
                }

                public void MergeValues(CarTypeGroup templateCarTypeGroup)
                {
                    foreach (DaysGroup dayGroup in DaysGroups.Values)
                    {
                        // Alias swap example: with template type "A" and own type "B", the
                        // template's "A+daycount_5_2_7" becomes "B+daycount_5_2_7" and pairs with
                        // the own group that has this alias.
                        DaysGroup temp = templateCarTypeGroup.DaysGroups.Values.Where(x => x.Alias.Replace(templateCarTypeGroup.DocumentType + "+", DocumentType + "+") == dayGroup.Alias).FirstOrDefault();

                        if (temp != null)
                        {
                            dayGroup.MergeValues(temp);
                        }
                    }
                }
            }

            /// <summary>
            /// Per-filial level for one document type. Its stored group is created with ParentId 0,
            /// so it sits at the top level and not under the document type group.
            /// </summary>
            public class FilialGroup
            {
                public string DocumentType = "";
                public long FilialId = -1;

                public Group FilialCoreGroup;

                /// <summary>
                /// One entry per car type, added even when that car type's group could not be
                /// created; CarTypeGroupItem is then null.
                /// </summary>
                public Dictionary<CarType, CarTypeGroup> PercentValues = new Dictionary<CarType, CarTypeGroup>();

                public FilialGroup(string docType, long filialId)
                {
                    DocumentType = docType;
                    FilialId = filialId;
                    InitFilialGroup();
                }

                public string Alias {
                    get
                    {
                        return DocumentType + "+percentBaseGroup_" + FilialId;
                    }
                }

                /// <summary>
                /// Finds or inserts the filial's group; the four car type branches are built only
                /// when that group exists.
                /// </summary>
                protected void InitFilialGroup()
                {
                    FilialCoreGroup = _cachedGroups.ContainsKey(Alias) ? _cachedGroups[Alias] : null;
                    if (FilialCoreGroup == null)
                    {
                        FilialCoreGroup = new Group(BaseInfo.ConfigSettings.DefaultLanguage, 17L);
                        FilialCoreGroup.Alias = Alias;
                        FilialCoreGroup.ParentId = 0;
                        FilialCoreGroup.Title = "процентные_ставки_" + FilialId;
                        if (FilialCoreGroup.InsertIdentity() == null)
                        {
                            FilialCoreGroup = null;
                        }
                        else
                        {
                            FilialCoreGroup.Select(LoadingType.Full);                            
                        }
                    }

                    if (FilialCoreGroup != null)
                    {
                        CarTypeGroup tempCarTypeGroup = null;

                        tempCarTypeGroup = new CarTypeGroup(DocumentType, CarType.Car, FilialCoreGroup, FilialId);
                        PercentValues.Add(CarType.Car, tempCarTypeGroup);

                        tempCarTypeGroup = new CarTypeGroup(DocumentType, CarType.Truck, FilialCoreGroup, FilialId);
                        PercentValues.Add(CarType.Truck, tempCarTypeGroup);

                        tempCarTypeGroup = new CarTypeGroup(DocumentType, CarType.ConstructionEquipment, FilialCoreGroup, FilialId);
                        PercentValues.Add(CarType.ConstructionEquipment, tempCarTypeGroup);

                        tempCarTypeGroup = new CarTypeGroup(DocumentType, CarType.Moto, FilialCoreGroup, FilialId);
                        PercentValues.Add(CarType.Moto, tempCarTypeGroup);
                    }
                }

                /// <summary>
                /// Pairs each own car type branch with the template's branch by swapped alias and
                /// merges the two. Branches with no template counterpart are left unchanged.
                /// </summary>
                public void MergeValues(FilialGroup templateFilial)
                {
                    foreach (CarTypeGroup carTypeGroup in PercentValues.Values)
                    {
                        CarTypeGroup templateCarTypeGroup = templateFilial.PercentValues.Values.Where(x => x.Alias.Replace(templateFilial.DocumentType + "+", DocumentType + "+") == carTypeGroup.Alias).FirstOrDefault();
                        if(templateCarTypeGroup != null)
                        {
                            carTypeGroup.MergeValues(templateCarTypeGroup);
                        }
                    }
                }
            }

            /// <summary>
            /// Top of the tree for one document type; constructing it creates or loads every group
            /// below it.
            /// </summary>
            public class DocumentTypeGroup
            {
                /// <summary>
                /// True only when this instance inserted the document type group itself; a group
                /// found in the cache leaves it false.
                /// </summary>
                public bool Added = false;

                public string DocumentType = "";

                public Group DocumentTypeCoreGroup;

                public Dictionary<long, FilialGroup> FilialsData = new Dictionary<long, FilialGroup>();

                public DocumentTypeGroup(string docType)
                {
                    DocumentType = docType;
                    InitDocumentGroup();
                }

                /// <summary>
                /// Unlike the lower levels, this alias has no "+", e.g. "X_precents".
                /// </summary>
                public string Alias {
                    get
                    {
                        return DocumentType + "_precents";
                    }
                }

                /// <summary>
                /// Resets FilialsData, then finds or inserts the document type group. If that group
                /// exists, it builds a filial branch for every filial in the buffer and leaves out
                /// filials whose group could not be created.
                /// </summary>
                protected void InitDocumentGroup()
                {
                    FilialsData = new Dictionary<long, FilialGroup>();

                    DocumentTypeCoreGroup = _cachedGroups.ContainsKey(Alias) ? _cachedGroups[Alias] : null;
                    if (DocumentTypeCoreGroup == null)
                    {
                        DocumentTypeCoreGroup = new Group(BaseInfo.ConfigSettings.DefaultLanguage, 17L);
                        DocumentTypeCoreGroup.Alias = Alias;
                        DocumentTypeCoreGroup.ParentId = 0;
                        DocumentTypeCoreGroup.Title = Alias;
                        if (DocumentTypeCoreGroup.InsertIdentity() == null)
                        {
                            DocumentTypeCoreGroup = null;
                        }
                        else
                        {
                            DocumentTypeCoreGroup.Select(LoadingType.Full);
                            Added = true;
                        }
                    }

                    if (DocumentTypeCoreGroup != null)
                    {
                        //создаем ветку по филиалам
                        foreach (DRADELIN.Base.Filials.Filial filial in DRADELIN.Base.Filials.Config.FilialsBuffer.Values)
                        {
                            FilialGroup tempFilialGroup = new FilialGroup(DocumentType, filial.ID);
                            if (tempFilialGroup.FilialCoreGroup != null)
                            {
                                FilialsData.Add(filial.ID, tempFilialGroup);
                            }
                        }
                    }
                }

                /// <summary>
                /// Copies settings from another document type's tree: matches filials by swapped
                /// alias, then recurses through car types and day counts down to the items.
                /// </summary>
                public void MergeValues(DocumentTypeGroup templateValues)
                {
                    foreach (FilialGroup filial in FilialsData.Values)
                    {
                        FilialGroup templateFilial = templateValues.FilialsData.Values.Where(x => x.Alias.Replace(templateValues.DocumentType + "+", DocumentType + "+") == filial.Alias).FirstOrDefault();
                        if (templateFilial != null)
                        {
                            filial.MergeValues(templateFilial);
                        }
                    }
                }
            }
        }
    }
}
