/*
 * Builds the markup of an item-entry user control from the ItemList.ascx template. The base
 * class's GenerateControl loads the template and calls RenderFields, which parses the settings XML
 * and deserializes its "groups" element through
 * PropertiesGroup.DeSerializeLitePropertiesGroupsList. It then turns string, password and link
 * properties into ASP.NET markup and gathers every property ID into a comma list. Finally it fills
 * the template's <##Name##> placeholders with the catalog id, the default group id, that list and
 * the field markup. The catalog id and default group id come from the same XML and fall back to 0.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using Tortalor.Aquilon2.Core;

namespace Tortalor.Aquilon2.ClientEnvironment.ControlsCreator
{
    /// <summary>
    /// RenderFields parses the settings string it is handed directly, so the base-class
    /// Get...SettingsValue helpers play no part here.
    /// </summary>
    public class AddItemListSettingsControl: ControlsEngeen, IControlsCreatorContainer
    {
        /// <summary>
        /// Backs CatalogId. RenderFields reads the catalog id from the settings XML instead, so
        /// setting this property does not change the generated markup.
        /// </summary>
        private long _catalogId = 0;

        public AddItemListSettingsControl()
            : base()
        {
        }

        #region Свойства

        /// <summary>
        /// ControlName, ControlAutor and ControlTypeName return fixed display strings that do not
        /// depend on the settings.
        /// </summary>
        public string ControlName
        {
            get
            {
                return "Форма добавления списка элементов";
            }
        }

        public string ControlAutor
        {
            get
            {
                return "Компания Example";
            }
        }

        public string ControlTypeName
        {
            get
            {
                return "Форма добавления списка элементов (тип)";
            }
        }

        /// <summary>
        /// A constant container name; nothing in the generation path shown reads it.
        /// </summary>
        public string ControlsSettingsContainerFileName
        {
            get
            {
                return "AddItemListSettingsContainer";
            }
        }

        public long CatalogId
        {
            get
            {
                return _catalogId;
            }
            set
            {
                _catalogId = value;
            }
        }

        public bool GuiSettingsContainsTree
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// GenerateControl reads this file from the templates folder. If no file of this name
        /// exists there, the read throws and generation returns false.
        /// </summary>
        public override string TemplateFileName
        {
            get
            {
                return "ItemList.ascx";
            }
        }

        #endregion
        #region Моторные функции

        /// <summary>
        /// Returns the template with CatalogId, DefaultGroupId, PropertiesList and Fields replaced.
        /// If the XML has no groups element, or it deserializes to nothing, the template comes back
        /// untouched with its placeholders intact. Malformed settings make LoadXml throw, and
        /// GenerateControl turns that into false.
        /// </summary>
        protected override string RenderFields(ContentLanguage currentLanguage, string template, string settings)
        {
            string resultString = template;
            XmlDocument guiSettings = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities that the settings
            // XML refers to.
            guiSettings.XmlResolver = null;
            guiSettings.LoadXml(settings);
            XmlNodeList groups = guiSettings.GetElementsByTagName("groups");
            if (groups != null && groups.Count > 0)
            {
                Dictionary<long, PropertiesGroup> groupsList = Tortalor.Aquilon2.Core.PropertiesGroup.DeSerializeLitePropertiesGroupsList(currentLanguage, groups[0].OuterXml);
                if (groupsList != null && groupsList.Count > 0)
                {
                    string[] settingsString = null;

                    StringBuilder fields = new StringBuilder();
                    StringBuilder propertiesIds = new StringBuilder();
                    string fieldTemplate = "";

                    #region Добавляем поле названия элемента
                    // If titleenabled is absent, the node lookup fails and the empty catch leaves
                    // the title box out. Any value other than "1" leaves it out as well.
                    try
                    {
                        if (guiSettings.GetElementsByTagName("titleenabled")[0].InnerText == "1")
                        {
                            fieldTemplate = "<!-- Название элемента -->\r\n";
                            fieldTemplate += "<asp:TextBox runat=\"server\" id=\"txtItemTitle\"></asp:TextBox>";
                            fields.Append(fieldTemplate);
                        }
                    }
                    catch { }
                    #endregion

                    foreach (PropertiesGroup group in groupsList.Values)
                    {
                        foreach (Property property in group.Properties.Values)
                        {
                            #region строковое свойство
                            // Each string property becomes a TextBox with ID "txt_" plus the
                            // property ID, so property 42 gives txt_42. The HTML comment carrying
                            // the title only labels the markup.
                            if (property as Tortalor.Aquilon2.Core.StringProperty != null)
                            {
                                fieldTemplate = "<!-- " + property.Title + " -->\r\n";
                                fieldTemplate += "<asp:TextBox runat=\"server\" ID=\"{0}\" Text=\"\"></asp:TextBox>\r\n";
                                fieldTemplate = String.Format(fieldTemplate, "txt_" + property.ID);
                                fields.Append(fieldTemplate);
                            }
                            #endregion
                            #region Пароль
                            else if (property as Tortalor.Aquilon2.Core.PasswordProperty != null)
                            {
                                // Every password property always gets two boxes, txt_pass1_{ID}
                                // and txt_pass2_{ID}.
                                fieldTemplate = "<!-- " + property.Title + " (primary value) -->\r\n";
                                fieldTemplate += "<asp:TextBox TextMode=\"Password\" runat=\"server\" ID=\"{0}\" Text=\"\"></asp:TextBox>\r\n";
                                fieldTemplate = String.Format(fieldTemplate, "txt_pass1_" + property.ID);
                                fields.Append(fieldTemplate);
                                fieldTemplate = "<!-- " + property.Title + " (secondary value) -->\r\n";
                                fieldTemplate += "<asp:TextBox TextMode=\"Password\" runat=\"server\" ID=\"{0}\" Text=\"\"></asp:TextBox>\r\n";
                                fieldTemplate = String.Format(fieldTemplate, "txt_pass2_" + property.ID);
                                fields.Append(fieldTemplate);
                                // Buffer is read as colon-separated settings. Only when there are
                                // exactly two parts and the second is "1" (for example "x:1") is a
                                // generate-password LinkButton added; it passes the property ID to
                                // btnGeneratePassword_Click.
                                settingsString = property.Buffer.Split(new char[] { ':' });
                                if (settingsString.Length == 2)
                                {
                                    if (settingsString[1] == "1")
                                    {
                                        fields.Append("<asp:LinkButton CommandArgument=\"" + property.ID + "\" Text=\"Сформировать пароль\" runat=\"server\" ID=\"btnGeneratePassword_" + property.ID + "\" OnClick=\"btnGeneratePassword_Click\"></asp:LinkButton>");
                                    }
                                }
                            }
                            #endregion
                            #region Списковое свойство
                            else if (property as Tortalor.Aquilon2.Core.LinkProperty != null)
                            {
                                // A link property gets a label lbl_lprop_title_{ID} and a select
                                // button that passes the property ID to Command_ViewLinkedItems.
                                // Property types not matched above produce no markup.
                                fieldTemplate = "<!-- " + property.Title + " -->\r\n";
                                fieldTemplate += "<asp:Label runat=\"server\" ID=\"lbl_lprop_title_" + property.ID + "\"></asp:Label>\r\n";
                                fieldTemplate += "<asp:LinkButton runat=\"server\" Text=\"Выбрать\" CommandArgument=\"" + property.ID + "\" OnClick=\"Command_ViewLinkedItems\" ID=\"lnk_lprop_command_" + property.ID + "\"></asp:LinkButton>\r\n";
                                fields.Append(fieldTemplate);
                            }
                            #endregion
                            // Every property is listed here, including types that produced no
                            // field, so PropertiesList can name properties that have no input.
                            propertiesIds.Append(property.ID + ",");
                        }
                    }
                    if (propertiesIds.Length > 0)
                    {
                        // Drops the trailing comma, so IDs 42 and 17 give "42,17". With no
                        // properties the list stays empty.
                        propertiesIds.Remove(propertiesIds.Length - 1, 1);
                    }
                    long defaultGroupId = 0;
                    try
                    {
                        // A missing or non-numeric defaultGroupId falls back to 0; catalogId below
                        // is handled the same way.
                        defaultGroupId = Convert.ToInt64(guiSettings.GetElementsByTagName("defaultGroupId")[0].InnerText);
                    }
                    catch
                    {
                        defaultGroupId = 0;
                    }
                    long catalogId = 0;
                    try
                    {
                        catalogId = Convert.ToInt64(guiSettings.GetElementsByTagName("catalogId")[0].InnerText);
                    }
                    catch
                    {
                        catalogId = 0;
                    }
                    // Each call swaps "<##Name##>" for the value. A placeholder that the template
                    // lacks is simply not inserted.
                    resultString = ReplaceAquilonTag(resultString, "CatalogId", catalogId.ToString());
                    resultString = ReplaceAquilonTag(resultString, "DefaultGroupId", defaultGroupId.ToString());
                    resultString = ReplaceAquilonTag(resultString, "PropertiesList", propertiesIds.ToString());
                    resultString = ReplaceAquilonTag(resultString, "Fields", fields.ToString());
                }
            }
            return resultString;
        }

        #endregion
    }
}
