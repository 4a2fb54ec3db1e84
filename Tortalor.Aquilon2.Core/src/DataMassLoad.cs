using System;
using System.Collections.Generic;
#if NET_2_8
#else
using System.Data;
#endif
using System.IO;
using System.Text;
using Tortalor.KORM;
using XmlSerializerPlus;

namespace Tortalor.Aquilon2.Core
{
    public static class DataMassLoad
    {
        public static bool SaveStructureToFile(string fileName)
        {
            StreamWriter srw = new StreamWriter(new FileInfo(fileName).Create());
            srw.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            List<DbInfoValue> dbInfo = DbInfoValue.SelectAll<DbInfoValue>();
            foreach (DbInfoValue dbi in dbInfo)
            {
                XMLIO.SaveObjectsToXML(dbi, srw);
            }

            foreach (ContentLanguage currentLanguage in BaseInfo.ContentLanguages.Values)
            {
                XMLIO.SaveObjectsToXML(currentLanguage, srw);

                Dictionary<long, Catalog> catalogs = Catalog.GetAllCatalogs(currentLanguage);
                foreach (Catalog ca in catalogs.Values)
                {
                    XMLIO.SaveObjectsToXML(ca, srw);
                    Dictionary<long, PropertiesGroup> globalPropertiesGroups = PropertiesGroup.GetGlobalPropertiesGroups(ca.ID, currentLanguage, true);
                    // только геополя
                    foreach (PropertiesGroup pg in globalPropertiesGroups.Values)
                    {
                        ProcessPropertiesGroups(pg, srw);
                    }
                    // только не геополя
                    globalPropertiesGroups = PropertiesGroup.GetGlobalPropertiesGroups(ca.ID, currentLanguage, false);
                    foreach (PropertiesGroup pg in globalPropertiesGroups.Values)
                    {
                        ProcessPropertiesGroups(pg, srw);
                    }
                    foreach (Group g in ca.Groups.Values)
                    {
                        ProcessGroups(g, srw);
                    }
                }
            }
            srw.Close();
            return true;
        }

        public static void ProcessGroups(Group group, StreamWriter srw)
        {
            XMLIO.SaveObjectsToXML(group, srw);

            // сначала обработаем все локальные группы ПХ
            foreach (PropertiesGroup localPropertiesGroup in group.LocalPropertiesGroups.Values)
            {
                ProcessPropertiesGroups(localPropertiesGroup, srw);
            }

            foreach (Group subGroup in group.SubGroups.Values)
            {
                ProcessGroups(subGroup, srw);
            }
        }

        public static void ProcessPropertiesGroups(PropertiesGroup propertiesGroup, StreamWriter srw)
        {
            XMLIO.SaveObjectsToXML(propertiesGroup, srw);

            // к этому моменту у ПХ должны быть и Properties
            foreach (Property property in propertiesGroup.Properties.Values)
            {
                property.Select();
                XMLIO.SaveObjectsToXML(property, srw);
            }
        }

        public static bool LoadStructureFromFile(string fileName)
        {
            bool result = false;
            FileStream fs = new FileInfo(fileName).OpenRead();
            StreamReader sr = new StreamReader(fs);
            char currChar = ' ';
            int xmlState = 0;
            StringBuilder sb = new StringBuilder();
            while (!sr.EndOfStream)
            {
                currChar = (char)sr.Read();
                switch (xmlState)
                {
                    case 0:
                        if (currChar == '<')
                        {
                            xmlState = 2;
                        }
                        break;
                    case 1:
                        if (currChar == '>')
                        {
                            xmlState = 99;
                            break;
                        }
                        break;
                    case 2:
                        if (currChar == '?')
                        {
                            xmlState = 1;
                            break;
                        }
                        throw new Exception("Отсутствует XML header");
                }
                sb.Append(currChar);
                if (xmlState == 99)
                    break;
            }

            ContentLanguage currLanguage = null;
            Catalog currCatalog = null;
            Group currGroup = null;
            PropertiesGroup currPropertiesGroup = null;
            bool isReload = false;
            Dictionary<long, PropertiesGroup> pgHash = null;
            bool isInvalidPg = false;

            CatalogsCache.IsUseCache = false;

            using (IDbConnection con = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction transaction = null;
                string className = "";
                try
                {
                    con.Open();
                    transaction = con.BeginTransaction();
                    // загружаем структуру классов из файла
                    bool isExit = false;
                    while (!isExit)
                    {
                        string currRecord = sb.ToString() + GetObjectFromStream(sr, ref className);
                        Stream mem = new MemoryStream(Encoding.GetEncoding(65001).GetBytes(currRecord));
                        switch (className)
                        {
                            case "DbInfoValue":
                                DbInfoValue value = XMLIO.LoadObjectsFromXML<DbInfoValue>(mem);
                                value.Insert(transaction);
                                break;
                            case "ContentLanguage":
                                if (currLanguage != null)
                                    isReload = true;
                                currLanguage = XMLIO.LoadObjectsFromXML<ContentLanguage>(mem);
                                currLanguage.CurrentLanguage = ContentLanguage.GetDefaultFromDB(transaction);
                                currLanguage.InsertIdentity(transaction, true);
                                BaseInfo.ConfigSettings.DefaultLanguage = currLanguage.CurrentLanguage;
                                BaseInfo.ConfigSettings.UserCatalog = int.Parse(DbInfo.GetValue("SystemSettings", "UserCatalogId", transaction));
                                BaseInfo.ConfigSettings.RoleCatalog = int.Parse(DbInfo.GetValue("SystemSettings", "RoleCatalogId", transaction));
                                break;
                            case "Catalog":
                                pgHash = new Dictionary<long, PropertiesGroup>();
                                currCatalog = XMLIO.LoadObjectsFromXML<Catalog>(mem);
                                currCatalog.CurrentLanguage = currLanguage; // язык у нас будет всегда идин, поэтому на него можно не загружать
                                if (isReload)
                                    currCatalog.Update(transaction);
                                else
                                    currCatalog.InsertIdentity(transaction, true);
                                break;
                            case "Group":
                                currGroup = XMLIO.LoadObjectsFromXML<Group>(mem);
                                currGroup.CurrentLanguage = currLanguage;
                                if (isReload)
                                    currGroup.Update(transaction);
                                else
                                    currGroup.InsertIdentity(transaction, true);
                                currGroup.LocalPropertiesGroups = currGroup.GetLocalPropertiesGroups(transaction);
                                break;
                            case "PropertiesGroup":
                                isInvalidPg = false;
                                currPropertiesGroup = XMLIO.LoadObjectsFromXML<PropertiesGroup>(mem);
                                currPropertiesGroup.CurrentLanguage = currLanguage;

                                if (isReload)
                                {
                                    currPropertiesGroup.Update(transaction);
                                }
                                else
                                {
                                    if (!pgHash.ContainsKey(currPropertiesGroup.ID))
                                    {
                                        pgHash.Add(currPropertiesGroup.ID, currPropertiesGroup);

                                        currPropertiesGroup.InsertIdentity(transaction, true);
                                    }
                                    else
                                        isInvalidPg = true;
                                }
                                if ((!currPropertiesGroup.IsGlobal) && (!currGroup.LocalPropertiesGroups.ContainsKey(currPropertiesGroup.ID)))
                                    currGroup.AddPropertiesGroup(currPropertiesGroup, transaction);
                                break;
                            case "Property":
                                if (isInvalidPg)
                                    break;
                                Property property = new Property();
                                property = XMLIO.LoadObjectsFromXML<Property>(mem);
                                property.CurrentLanguage = currLanguage;
                                property = property.ToProperty(Property.PropertyNameToType(property.Ptype.ToString()));
                                if (isReload)
                                {
                                    property.UpdateAsDbItem(transaction);
                                }
                                else
                                    property.InsertIdentity(transaction, true);
                                break;
                            case "":
                                isExit = true;
                                break;
                        }

                        currRecord = "";
                        className = "";

                    }
                    transaction.Commit();
                    fs.Close();
                    CatalogsCache.IsUseCache = true;

                    result = true;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut) throw ex;
                    new Logs(
                        1L,
                        "Cannot load the structure from file \"" + fileName + "\", Error: " + ex.Message,
                        ex.StackTrace
                        ).InsertIdentity();
                    CatalogsCache.IsUseCache = true;
                    result = false;

                }
                finally
                {
                    if (con.State == ConnectionState.Open)
                        con.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Конвертирует свойство. Умеет конвертировать только элементарные типы
        /// </summary>
        /// <param name="pr"></param>
        /// <returns></returns>
        private static T ConvertProperty<T>(Property pr) where T:Property
        {
            return (T)Convert.ChangeType(pr, typeof(T));
        }


        /// <summary>
        /// Процесс чтения данных
        /// </summary>
        /// <param name="sr"></param>
        /// <param name="ClassName"></param>
        private static string ProcessNodes(StreamReader sr, ref string ClassName, int iter, string tt)
        {
            StringBuilder sbProgress = new StringBuilder();
            StringBuilder sbValue = new StringBuilder();
            /* 
             * 1 - state
             * 2 - long tag
             * 3 - short tag
             * 4 - внутренний объект найден - не считывать символ
             * 5 - тип документа (full/redacted)
             * 6 - проверка наличия /перед '>' 
             */
            int[] currState = new int[5];
            // для метода StreamReader.Peek() нельзя использовать BaseStream.Position, 
            // я так и не понял почему

            char currChar = ' ';
            while (!sr.EndOfStream)
            {
                
                if ((currState[0]==2) && (currState[1]==1))
                {
                    currChar = (char)sr.Peek();

                }
                else
                {
                    currChar = (char)sr.Read();
                }
                
                switch (currState[0])
                {
                    //в этом месте мы получаем имя класса
                    case 0:
                        currState[0]=1;
                        if (currChar == '/')
                        {
                            currState[1] = 1;
                            break;
                        }
                        else
                            currState[1] = 0;
                        sbProgress.Append(currChar);
                        break;
                    //здесь длинными и короткими тэгами получаем информацию о документе
                    case 1:
                        if (currChar == '>')
                        {
                            currState[0]=2;
                        }
                        else if ((currChar == '/') && (currState[2] == 1))
                        {
                            currState[0] = 3;
                        }
                        else if ((currChar != ' ') && (currState[2] == 0))
                        {
                            sbProgress.Append(currChar);
                        }
                        if (currState[2] == 1)
                            currState[2] = 2;
                        if ((currChar == ' ') && (currState[2] == 0))
                            currState[2] = 1;
                        break;
                    //значение
                    case 2:
                        if (currState[1] == 0)
                        {
                            if (currChar == '<')
                            {
                                sbValue.Append(currChar);
                                string resultValue = ProcessNodes(sr, ref ClassName, iter + 1, sbProgress.ToString()); 
                                sbValue.Append(resultValue);

                                currState[0] = 2;

                                currState[4] = 1;

                                if (resultValue[0] == '/')
                                {
                                    currState[0] = Int32.MaxValue; // достигнут конец объекта
                                    // ничего, прервется здесь while(!sr.EndOfStream)
                                }

                            }
                        }
                        else
                        {
                            currState[4] = 1;
                            currState[0] = Int32.MaxValue; // достигнут конец объекта
                        }

                        break;
                    case 3:
                        if (currChar=='>')
                        {
                            currState[0] = Int32.MaxValue; // достигнут конец объекта
                        }
                        break;

                    default:
                        break;
                }
                if (currState[4] != 1)
                    sbValue.Append(currChar);
                else
                    currState[4] = 0;
                if (currState[0] == Int32.MaxValue)
                    break;
            }
            ClassName = sbProgress.ToString();
            return sbValue.ToString();
        }

        /// <summary>
        /// Получает объект
        /// </summary>
        /// <returns></returns>
        public static string GetObjectFromStream(StreamReader sr, ref string ClassName)
        {
            StringBuilder sb = new StringBuilder();
           
             char currChar = ' ';
             while (!sr.EndOfStream)
             {
                 currChar = (char)sr.Read();
                 if (currChar=='<')
                 {
                     sb.Append(currChar);
                     sb.Append(ProcessNodes(sr, ref ClassName, 0, ""));
                     break;
                 }
                 sb.Append(currChar);
             }
             return sb.ToString();
        }

        /// <summary>
        /// Сохраняет каталог в виде файла
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool SaveDataToFile(string fileName)
        {
            StreamWriter srw = new StreamWriter(new FileInfo(fileName).Create());
            srw.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");

            foreach (ContentLanguage currentLanguage in BaseInfo.ContentLanguages.Values)
            {
                XMLIO.SaveObjectsToXML(currentLanguage, srw, true);

                Dictionary<long, Catalog> catalogs = Catalog.GetAllCatalogs(currentLanguage);
                foreach (Catalog ca in catalogs.Values)
                {
                    XMLIO.SaveObjectsToXML(ca, srw, true);
                    ProcessItems(currentLanguage,ca.ID,0,srw);

                    foreach (Group g in ca.Groups.Values)
                    {
                        ProcessGroupsData(g, srw);
                    }
                }
            }
            srw.Close();
            return true;
        }

        private static void ProcessGroupsData(Group group, StreamWriter srw)
        {
            XMLIO.SaveObjectsToXML(group, srw, true);

            foreach (Property property in group.Properties.Values)
            {
                typeof (XMLIO).GetMethod("SaveObjectsToXML").MakeGenericMethod(property.GetType()).Invoke(null, new object[] {property, srw, true});
                if (property is LinkCollectionProperty)
                {
                    ProcessLinks(property as LinkCollectionProperty, srw);
                }
            }
            ProcessItems(group.CurrentLanguage,group.CatalogId,group.ID,srw);
            foreach (Group g in group.SubGroups.Values)
            {
                ProcessGroupsData(g, srw);
            }
        }

        private static void ProcessItems(ContentLanguage cl, long catalogId, long groupId, StreamWriter srw)
        {
            // из-за ограничения в 10 тыс. записей невозможно корректно считать данные - больше не обрабатывается
            Dictionary<long, Item> items = Item.GetItems(cl, catalogId, groupId, HolderStatus.All, LoadingType.AllProperties);
            foreach (Item item in items.Values)
            {
                XMLIO.SaveObjectsToXML(item, srw, true);
                foreach (Property property in item.Properties.Values)
                {
                    typeof(XMLIO).GetMethod("SaveObjectsToXML").MakeGenericMethod(property.GetType()).Invoke(null, new object[] { property, srw, true });
                    if (property is LinkCollectionProperty)
                    {
                        ProcessLinks(property as LinkCollectionProperty, srw);
                    }
                }
            }
        }

        private static void ProcessLinks(LinkCollectionProperty pt, StreamWriter srw)
        {
            LinkCollectionProperty lp = pt;
            lp.LinkedGroups = null;
            lp.LinkedItems = null;
            if ((lp.LinkedItems.Count > 0)||(lp.LinkedGroups.Count > 0))
            {
                srw.WriteLine("");
            }
            foreach (Group g in lp.LinkedGroups.Values)
            {
                srw.WriteLine("<LinkedGroup>");
                srw.WriteLine("  <ID>" + g.ID + "</ID>"); 
                srw.WriteLine("</LinkedGroup>");
            }
            foreach (Item item in lp.LinkedItems.Values)
            {
                srw.WriteLine("<LinkedItem>");
                srw.WriteLine("  <ID>" + item.ID + "</ID>");
                srw.WriteLine("</LinkedItem>");
            }
        }

        /// <summary>
        /// Заносит данные из XML в базу
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool LoadDataFromFile(string fileName)
        {
            bool result = false;
            FileStream fs = new FileInfo(fileName).OpenRead();
            StreamReader sr = new StreamReader(fs);
            char currChar = ' ';
            int xmlState = 0;
            StringBuilder sbHeader = new StringBuilder();
            while (!sr.EndOfStream)
            {
                currChar = (char)sr.Read();
                switch (xmlState)
                {
                    case 0:
                        if (currChar == '<')
                        {
                            xmlState = 2;
                        }
                        break;
                    case 1:
                        if (currChar == '>')
                        {
                            xmlState = 99;
                            break;
                        }
                        break;
                    case 2:
                        if (currChar == '?')
                        {
                            xmlState = 1;
                            break;
                        }
                        throw new Exception("Отсутствует XML header");
                }
                sbHeader.Append(currChar);
                if (xmlState == 99)
                    break;
            }

            ContentLanguage currLanguage = null;
            Catalog currCatalog = null;
            Item currItem = null;
            Group currGroup = null;
            Dictionary<long, Property> catGlobalGeoProperties = null;
            Dictionary<long, Property> catGlobalProperties = null;
            Dictionary<long, Property> groupProperties = null;

            bool isReload = false;
            LinkCollectionProperty lcTmp = null;

            BaseInfo.ContentLanguages = ContentLanguage.GetAllFromDB();
            BaseInfo.ConfigSettings.DefaultLanguage = BaseInfo.ConfigSettings.DefaultLanguage;

            using (IDbConnection con = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction transaction = null;
                string className = "";
                try
                {
                    con.Open();
                    // загружаем структуру классов из файла
                    transaction = con.BeginTransaction();
                    CatalogsCache.LoadCache(transaction);
                    bool isExit = false;
                    while (!isExit)
                    {
                        className = "";
                        string currRecord = sbHeader.ToString() + GetObjectFromStream(sr, ref className);
                        Stream mem = new MemoryStream(Encoding.GetEncoding(65001).GetBytes(currRecord));

                        if ((currItem != null) && (!className.Contains("Property")))
                        {
                            if (isReload)
                            {
                                currItem.Update(transaction);
                            }
                            else 
                            {
                                currItem.InsertIdentity(transaction, true);
                                currItem.Update(transaction);
                            }
                            currItem = null;
                        }
                        if ((currGroup != null) && (!className.Contains("Property")) &&
                            (!className.Contains("Linked")))
                        {
                            currGroup.Update(transaction);
                            currGroup = null;
                        }


                        switch (className)
                        {
                            case "ContentLanguage":
                                if (currLanguage != null)
                                    isReload = true;
                                currLanguage = XMLIO.LoadObjectsFromXML<ContentLanguage>(mem, true);
                                currLanguage = BaseInfo.ContentLanguages[currLanguage.ID];

                                break;
                            case "Catalog":
                                currCatalog = XMLIO.LoadObjectsFromXML<Catalog>(mem, true);
                                currCatalog.CurrentLanguage = currLanguage;
                                currCatalog.Select(transaction);
                                groupProperties = null;
                                catGlobalGeoProperties= new Dictionary<long, Property>();
                                foreach (var propertiesGroup in PropertiesGroup.GetGlobalPropertiesGroups(currCatalog.ID,currLanguage,false).Values)
                                {
                                    propertiesGroup.Properties = PropertiesGroup.GetProperties(propertiesGroup.ID, currLanguage, propertiesGroup.CatalogId,transaction);
                                    foreach (var globalProperty in propertiesGroup.Properties.Values)
                                    {
                                        catGlobalGeoProperties.Add(globalProperty.ID,globalProperty);
                                    }
                                }
                                catGlobalProperties = new Dictionary<long, Property>();
                                foreach (var propertiesGroup in PropertiesGroup.GetGlobalPropertiesGroups(currCatalog.ID, currLanguage, true).Values)
                                {
                                    propertiesGroup.Properties = PropertiesGroup.GetProperties(propertiesGroup.ID, currLanguage, propertiesGroup.CatalogId,transaction);
                                    foreach (var globalProperty in propertiesGroup.Properties.Values)
                                    {
                                        catGlobalProperties.Add(globalProperty.ID,globalProperty);
                                    }
                                }

                                break;
                            case "Item":
                                currItem = XMLIO.LoadObjectsFromXML<Item>(mem, true);

                                currItem.CurrentLanguage = currLanguage;
                                currItem.GlobalProperties = catGlobalGeoProperties.CloneDictionary();
                                // дополняем геополями
                                foreach (var item in currItem.GlobalProperties.Values)
                                {
                                    currItem.Properties.Add(item.ID,item);
                                }
                                // дополняем свойствами группы
                                if (groupProperties!=null)
                                    foreach (var item in groupProperties.Values)
                                    {
                                        Property itemPropertyClone = (Property)item.Clone();
                                        currItem.LocalProperties.Add(itemPropertyClone.ID,itemPropertyClone);
                                        currItem.Properties.Add(itemPropertyClone.ID, itemPropertyClone);
                                    }

                                foreach (var item in currItem.Properties.Values)
                                {
                                    item.HolderId = currItem.ID;
                                    item.Holder = currItem;
                                }
                                break;
                            case "Group":
                                currGroup = XMLIO.LoadObjectsFromXML<Group>(mem, true);
                                currGroup.CatalogId = currCatalog.ID;
                                currGroup.CurrentLanguage = currLanguage;
                                currGroup.Select(transaction);

                                currGroup.Properties = catGlobalProperties.CloneDictionary();
                                //придется дособирать свойства
                                groupProperties = new Dictionary<long, Property>();
                                foreach (var propertiesGroup in currGroup.GetLocalPropertiesGroups(transaction).Keys)
                                {
                                    foreach (var localProperty in PropertiesGroup.GetProperties(propertiesGroup, currLanguage, currCatalog.ID).Values)
                                    {
                                        groupProperties.Add(localProperty.ID, localProperty);
                                    }
                                }
                                foreach (var item in currGroup.Properties.Values)
                                {
                                    item.HolderId = currGroup.ID;
                                    item.Holder = currGroup;
                                }
                                break;
                            case "LinkedGroup":
                                int indexS = currRecord.IndexOf("<ID>") + 4;
                                int indexE = currRecord.IndexOf("</ID>");
                                long resId = long.Parse(currRecord.Substring(indexS,indexE-indexS));
                                if (lcTmp.LinkedGroups.ContainsKey(resId))
                                    continue;
                                Dictionary<long,Group> toLinkGroups = new Dictionary<long, Group>();
                                Group linkedGroup = new Group(currLanguage, currCatalog.ID,resId);
                                linkedGroup.CurrentLink = new CurrentLink();
                                toLinkGroups.Add(resId,linkedGroup);

                                lcTmp.LinkGroups(toLinkGroups, transaction);
                                break;
                            case "LinkedItem":
                                indexS = currRecord.IndexOf("<ID>") + 4;
                                indexE = currRecord.IndexOf("</ID>");
                                long resItId = long.Parse(currRecord.Substring(indexS, indexE - indexS));
                                if (lcTmp.LinkedItems.ContainsKey(resItId))
                                    continue;
                                Dictionary<long, Item> toLinkdItems = new Dictionary<long, Item>();
                                Item itm = new Item(currLanguage, currCatalog.ID,resItId);
                                itm.CurrentLink = new CurrentLink();
                                toLinkdItems.Add(resItId, itm);

                                lcTmp.LinkItems(toLinkdItems, transaction);
                                break;
                            // exit loop for loading
                            case "":
                                if (currItem != null)
                                {
                                    if (isReload)
                                    {
                                        currItem.Update(transaction);
                                    }
                                    else
                                    {
                                        currItem.InsertIdentity(transaction, true);
                                        currItem.Update(transaction);
                                    }
                                }
                                if (currGroup != null)
                                {
                                    currGroup.Update(transaction);
                                    currGroup = null;
                                }
                                isExit = true;
                                break;
                            // property
                            default:
                                if (!className.Contains("Property"))
                                    throw new Exception("Unrecognized object in file");
                                Property property = Property.GetPropertyObject(className);
                                property = (Property)typeof (XMLIO).GetMethod("LoadObjectsFromXML").MakeGenericMethod(property.GetType()).Invoke(null,new object[]{mem,true});

                                object tmpObj = property.ObjectValue;
                                property = (Property)Property.GetAllProperties(currCatalog.ID,currLanguage,transaction)[property.ID].Clone();
                                property.ObjectValue = tmpObj;

                                if (property is LinkCollectionProperty)
                                {
                                    if (!property.IsGroup)
                                        lcTmp = (LinkCollectionProperty)currItem.Properties[property.ID];
                                    else
                                        lcTmp = (LinkCollectionProperty)currGroup.Properties[property.ID];

                                    lcTmp.ObjectValue = property.ObjectValue;
                                    lcTmp.LinkedGroups = Group.GetLinkedGroups(currLanguage, lcTmp, HolderStatus.All, transaction);
                                    lcTmp.LinkedItems = Item.GetLinkedItems(currLanguage, lcTmp, HolderStatus.All, transaction);

                                }
                                if (!property.IsGroup)
                                {
                                    currItem.Properties[property.ID].ObjectValue = property.ObjectValue;
                                }
                                else
                                {
                                    currGroup.Properties[property.ID].ObjectValue = property.ObjectValue;
                                }
                                break;

                        }

                        currRecord = "";
                        className = "";

                    }
                    transaction.Commit();
                    fs.Close();

                    result = true;

                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut) throw ex;
                    new Logs(
                        1L,
                        "Cannot load the data from file \"" + fileName + "\", Error: " + ex.Message,
                        ex.StackTrace
                        ).InsertIdentity();
                    fs.Close();
                    result = false;
                }
                finally
                {
                    if (con.State == ConnectionState.Open)
                        con.Close();
                }
            }
            return result;
        }
    }
}
