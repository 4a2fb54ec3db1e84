/*
 * Builds the markup of an item add/edit user control from the AddItem.ascx template. RenderFields
 * reads every setting through base-class helpers that re-parse the stored settings string, so
 * GenerateControl must have stored that string first. For each property it splits the
 * colon-separated Buffer and picks markup by property type and display mode: an input, a read-only
 * expression, or both. It also collects the IDs of editable properties and sorts link properties
 * into editable ones and display-only ones. After the field placeholders are filled, those two
 * link lists produce @Register directives for nested user controls and hidden containers that hold
 * nested add forms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tortalor.Aquilon2.Core;
using System.Xml;
using System.Web.UI;

namespace Tortalor.Aquilon2.ClientEnvironment.ControlsCreator
{
    /// <summary>
    /// Settings travel from GenerateControl to RenderFields through the base-class _settings field.
    /// Each RenderFields call therefore sees the settings of the most recent GenerateControl call
    /// on this instance.
    /// </summary>
    public class AddItemSettingsControl: ControlsEngeen, IControlsCreatorContainer
    {
        /// <summary>
        /// Backs CatalogId. The rendered catalog id comes from the catalogId setting, not from this
        /// field.
        /// </summary>
        private long _catalogId = 0;

        public AddItemSettingsControl()
            : base()
        {
        }

        #region Свойства

        /// <summary>
        /// Fixed display strings that do not depend on the settings.
        /// </summary>
        public string ControlName
        {
            get
            {
                return "Форма добавления элемента";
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
                return "Форма добавления элемента (тип)";
            }
        }

        public string ControlsSettingsContainerFileName
        {
            get
            {
                return "AddItemSettingsContainer";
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
        /// RenderFields fills these placeholders in the template loaded from this file:
        /// successAddingUrl, CatalogId, DefaultGroupId, PropertiesList, Fields, ViewOnly,
        /// LinkedControlsRegister and LinkedControls.
        /// </summary>
        public override string TemplateFileName
        {
            get
            {
                return "AddItem.ascx";
            }
        }

        #endregion
        #region Моторные функции

        /// <summary>
        /// The settings parameter is not parsed here; every lookup goes through GetSettingsNodes
        /// and the Get...SettingsValue helpers, which parse _settings. If groups is absent or
        /// deserializes to nothing, the template is returned unchanged.
        /// </summary>
        protected override string RenderFields(ContentLanguage currentLanguage, string template, string settings)
        {
            string resultString = template;

            System.Xml.XmlNodeList groups = GetSettingsNodes("groups");
            if (groups != null && groups.Count > 0)
            {
                Dictionary<long, PropertiesGroup> groupsList = Tortalor.Aquilon2.Core.PropertiesGroup.DeSerializeLitePropertiesGroupsList(currentLanguage, groups[0].OuterXml);
                if (groupsList != null && groupsList.Count > 0)
                {
                    // GetLongSettingsValue returns -1 when viewonly is missing or not a number. In
                    // the string, text, number, date and dictionary branches, only 1 forces
                    // read-only output. The file and link branches show inputs only when the value
                    // is exactly 0, so there -1 also yields read-only markup.
                    long viewOnlyType = GetLongSettingsValue("viewonly");
                    string[] settingsString = null;

                    StringBuilder fields = new StringBuilder();
                    StringBuilder propertiesIds = new StringBuilder();

                    // Editable link properties, each paired with Buffer position 1, which is the
                    // file name of the nested add control registered later.
                    ArrayList linkProperties = new ArrayList();
                    // Link properties shown read-only (mode 1, viewonly 1, or any other mode); the
                    // pair's second value is an empty string.
                    ArrayList listLinkProperties = new ArrayList();

                    string fieldTemplate = "";

                    #region Добавляем поле названия элемента
                    // GetLongSettingsValue already catches conversion failures and returns -1, so
                    // a missing titleenabled simply leaves out the title box.
                    try
                    {
                        if (GetLongSettingsValue("titleenabled") == 1)
                        {
                            fieldTemplate = "<!-- Название элемента -->\r\n";
                            fieldTemplate += "<asp:TextBox runat=\"server\" id=\"txtItemTitle\"></asp:TextBox><br />\r\n";
                            fields.Append(fieldTemplate);
                        }
                    }
                    catch { }
                    #endregion

                    foreach (PropertiesGroup group in groupsList.Values)
                    {
                        foreach (Property property in group.Properties.Values)
                        {
                            // Position 0 holds the display mode for every type: "0" means input
                            // only, "1" read-only, and "2" input followed by the current value.
                            // The other positions mean different things for each type.
                            settingsString = property.Buffer.Split(new char[] { ':' });
                            #region строковое свойство
                            // Strings and e-mail addresses share one branch. Markup is produced
                            // only when Buffer has no colon, that is, when it holds a single mode
                            // value.
                            if (property is Tortalor.Aquilon2.Core.StringProperty || property is Tortalor.Aquilon2.Core.EMailProperty)
                            {
                                if (settingsString.Length == 1)
                                {
                                    // Example: Buffer "0" with viewonly -1 on property 42 gives
                                    // TextBox txt_42. The same Buffer with viewonly 1 fails this
                                    // test, matches the next one, and prints the read-only
                                    // expression.
                                    if (settingsString[0] == "0" && viewOnlyType != 1)
                                    {
                                        fieldTemplate = "<!-- " + property.Title + " -->\r\n";
                                        fieldTemplate += "<asp:TextBox runat=\"server\" ID=\"{0}\" Text=\"\"></asp:TextBox><br />\r\n";
                                        fieldTemplate = String.Format(fieldTemplate, "txt_" + property.ID);
                                        fields.Append(fieldTemplate);
                                    }
                                    else if (settingsString[0] == "1" || viewOnlyType == 1)
                                    {
                                        fieldTemplate = "<!-- " + property.Title + " -->\r\n";
                                        // The emitted expression checks _item for null and prints
                                        // an empty string when no item is loaded.
                                        fieldTemplate += "<%= _item != null ? _item.Properties[" + property.ID + "].StringValue : \"\" %><br />\r\n";
                                        fields.Append(fieldTemplate);
                                    }
                                    else if (settingsString[0] == "2" && viewOnlyType != 1)
                                    {
                                        // Mode "2" emits the edit box first and the current value
                                        // after it, and the box uses the same txt_ ID scheme.
                                        fieldTemplate = "<!-- " + property.Title + " (edit)-->\r\n";
                                        fieldTemplate += "<asp:TextBox runat=\"server\" ID=\"{0}\" Text=\"\"></asp:TextBox><br />\r\n";
                                        fieldTemplate = String.Format(fieldTemplate, "txt_" + property.ID);
                                        fields.Append(fieldTemplate);
                                        fieldTemplate = "<!-- " + property.Title + " (view)-->\r\n";
                                        fieldTemplate += "<%= _item != null ? _item.Properties[" + property.ID + "].StringValue : \"\" %><br />\r\n";
                                        fields.Append(fieldTemplate);
                                    }
                                }
                            }
                            #endregion
                            #region Текстовое свойство
                            else if (property is Tortalor.Aquilon2.Core.TextProperty)
                            {
                                // Text properties follow the string mode rules but use a
                                // multi-line TextBox.
                                if (settingsString.Length == 1)
                                {
                                    if (settingsString[0] == "0" && viewOnlyType != 1)
                                    {
                                        fieldTemplate = "<!-- " + property.Title + " -->\r\n";
                                        fieldTemplate += "<asp:TextBox runat=\"server\" ID=\"{0}\" Text=\"\" TextMode=\"MultiLine\"></asp:TextBox><br />\r\n";
                                        fieldTemplate = String.Format(fieldTemplate, "txt_" + property.ID);
                                        fields.Append(fieldTemplate);
                                    }
                                    else if (settingsString[0] == "1" || viewOnlyType == 1)
                                    {
                                        fieldTemplate = "<!-- " + property.Title + " -->\r\n";
                                        fieldTemplate += "<%= _item != null ? _item.Properties[" + property.ID + "].StringValue : \"\" %><br />\r\n";
                                        fields.Append(fieldTemplate);
                                    }
                                    else if (settingsString[0] == "2" && viewOnlyType != 1)
                                    {
                                        fieldTemplate = "<!-- " + property.Title + " (edit)-->\r\n";
                                        fieldTemplate += "<asp:TextBox runat=\"server\" ID=\"{0}\" Text=\"\" TextMode=\"MultiLine\"></asp:TextBox><br />\r\n";
                                        fieldTemplate = String.Format(fieldTemplate, "txt_" + property.ID);
                                        fields.Append(fieldTemplate);
                                        fieldTemplate = "<!-- " + property.Title + " (view)-->\r\n";
                                        fieldTemplate += "<%= _item != null ? _item.Properties[" + property.ID + "].StringValue : \"\" %><br />\r\n";
                                        fields.Append(fieldTemplate);
                                    }
                                }
                            }
                            #endregion
                            #region Пароль
                            else if (property is Tortalor.Aquilon2.Core.PasswordProperty)
                            {
                                // Password fields ignore both the mode and viewonly, so the two
                                // boxes txt_pass1_{ID} and txt_pass2_{ID} are always emitted.
                                fieldTemplate = "<!-- " + property.Title + " (primary value) -->\r\n";
                                fieldTemplate += "<asp:TextBox TextMode=\"Password\" runat=\"server\" ID=\"{0}\" Text=\"\"></asp:TextBox><br />\r\n";
                                fieldTemplate = String.Format(fieldTemplate, "txt_pass1_" + property.ID);
                                fields.Append(fieldTemplate);
                                fieldTemplate = "<!-- " + property.Title + " (secondary value) -->\r\n";
                                fieldTemplate += "<asp:TextBox TextMode=\"Password\" runat=\"server\" ID=\"{0}\" Text=\"\"></asp:TextBox><br />\r\n";
                                fieldTemplate = String.Format(fieldTemplate, "txt_pass2_" + property.ID);
                                fields.Append(fieldTemplate);
                                // Only a Buffer of exactly two parts whose second part is "1" adds
                                // the generate-password button.
                                if (settingsString.Length == 2)
                                {
                                    if (settingsString[1] == "1")
                                    {
                                        fields.Append("<asp:LinkButton CommandArgument=\"" + property.ID + "\" Text=\"Сформировать пароль\" runat=\"server\" ID=\"btnGeneratePassword_" + property.ID + "\" OnClick=\"btnGeneratePassword_Click\"></asp:LinkButton><br />\r\n");
                                    }
                                }
                            }
                            #endregion
                            #region файловое свойство
                            else if (property is Tortalor.Aquilon2.Core.FileProperty)
                            {
                                fieldTemplate = "<!-- " + property.Title + " -->\r\n";
                                // File properties in mode 0 or 2 get a FileUpload file_{ID} only
                                // when viewonly is exactly 0. In every other case the current
                                // value is printed.
                                if (settingsString[0] == "0" || settingsString[0] == "2")
                                {
                                    if (viewOnlyType == 0)
                                    {
                                        fieldTemplate += "<asp:FileUpload runat=\"server\" ID=\"file_" + property.ID + "\"></asp:FileUpload><br />\r\n";
                                    }
                                    else
                                    {
                                        fieldTemplate += "<%= _item != null ? _item.Properties[" + property.ID + "].StringValue : \"\" %><br />\r\n";
                                    }
                                }
                                else
                                {
                                    fieldTemplate += "<%= _item != null ? _item.Properties[" + property.ID + "].StringValue : \"\" %><br />\r\n";
                                }
                                fields.Append(fieldTemplate);
                            }
                            #endregion
                            #region Списковое свойство
                            else if (property is Tortalor.Aquilon2.Core.LinkProperty || property is Tortalor.Aquilon2.Core.LinkCollectionProperty)
                            {
                                fieldTemplate = "<!-- " + property.Title + " -->\r\n";
                                // Editable link rendering needs mode 0 or 2 and viewonly exactly
                                // 0. Position 7 then picks the editor: "0" gives
                                // aqu:ViewLinkedItems, "1" a DropDownList droplist_{ID}, and "2" a
                                // CheckBoxList checklist_{ID}.
                                if ((settingsString[0] == "0" || settingsString[0] == "2") && viewOnlyType == 0)
                                {
                                    if (settingsString[7] == "0")
                                    {
                                        fieldTemplate += "<aqu:ViewLinkedItems runat=\"server\" ID=\"lnkView_{0}\" {1} {2} {3} />\r\n<br />\r\n";
                                        // Positions 6, 4 and 5 feed ViewRemoveButton,
                                        // ViewAdditionalInfoButton and AdditionalInfoControlPath.
                                        // For example, Buffer "0:x:0:0:1:info.ascx:0:0:0" on
                                        // property 7 yields lnkView_7 with ViewRemoveButton False,
                                        // ViewAdditionalInfoButton True and
                                        // AdditionalInfoControlPath info.ascx.
                                        fieldTemplate = String.Format(fieldTemplate, property.ID, "ViewRemoveButton=\"" + (settingsString[6] == "1" ? "True" : "False") + "\"", "ViewAdditionalInfoButton=\"" + (settingsString[4] == "1" ? "True" : "False") + "\"", "AdditionalInfoControlPath=\"" + settingsString[5] + "\"");
                                    }
                                    else if (settingsString[7] == "1")
                                    {
                                        fieldTemplate += "<asp:DropDownList runat=\"server\" ID=\"droplist_{0}\"></asp:DropDownList>\r\n";
                                        fieldTemplate = String.Format(fieldTemplate, property.ID);
                                    }
                                    else if (settingsString[7] == "2")
                                    {
                                        fieldTemplate += "<asp:CheckBoxList runat=\"server\" ID=\"checklist_{0}\"></asp:CheckBoxList>\r\n";
                                        fieldTemplate = String.Format(fieldTemplate, property.ID);
                                    }
                                }
                                else
                                {
                                    // Read-only link rendering reads position 8: "0" gives a
                                    // Repeater over the linked items' titles, and "1" gives the
                                    // custom tag aqu:linkedList_{ID}, whose source is registered
                                    // below from position 9.
                                    if (settingsString[8] == "0")
                                    {
                                        // Argument {1} inserts the class name so the cast matches
                                        // the actual property type. The <%# %> expressions are
                                        // evaluated only when the page data-binds this Repeater.
                                        fieldTemplate += "<asp:Repeater runat=\"server\" DataSource=\"<%# (_item.Properties[" + property.ID + "] as Core.{1}).LinkedItems.Values %>\" id=\"rpt_{0}\">\r\n<ItemTemplate>\r\n<%# (Container.DataItem as Core.Item).Title %>\r\n</ItemTemplate>\r\n</asp:Repeater>\r\n";
                                        fieldTemplate = String.Format(fieldTemplate, property.ID, property is LinkCollectionProperty ? "LinkCollectionProperty" : "LinkProperty");
                                    }
                                    else if (settingsString[8] == "1")
                                    {
                                        fieldTemplate += "<aqu:linkedList_{0} runat=\"server\" ID=\"linkedList_{0}\" />\r\n";
                                        fieldTemplate = String.Format(fieldTemplate, property.ID);
                                    }
                                }
                                // Position 3 = "1" adds a select button that calls
                                // Command_SelectItem, and position 2 = "1" adds an add button that
                                // calls Command_AddNewItem. Both apply in editable and read-only
                                // rendering alike.
                                if (settingsString[3] == "1")
                                {
                                    fieldTemplate += "<asp:LinkButton runat=\"server\" Text=\"Выбрать\" CommandArgument=\"" + property.ID + "\" OnClick=\"Command_SelectItem\" ID=\"lnk_lprop_command_viewitems_" + property.ID + "\"></asp:LinkButton><br />\r\n";
                                }
                                if (settingsString[2] == "1")
                                {
                                    fieldTemplate += "<asp:LinkButton runat=\"server\" Text=\"Добавить\" CommandArgument=\"" + property.ID + "\" OnClick=\"Command_AddNewItem\" ID=\"lnk_lprop_command_add_" + property.ID + "\"></asp:LinkButton><br />\r\n";
                                }
                                fields.Append(fieldTemplate);
                            }
                            #endregion
                            #region числовое свойство
                            else if (property is Tortalor.Aquilon2.Core.IntegerProperty || property is Tortalor.Aquilon2.Core.DoubleProperty)
                            {
                                // Integer and double properties follow the string mode rules with
                                // IDs int_{ID}. Unlike strings, their Buffer may carry extra
                                // parts.
                                if (settingsString[0] == "0" && viewOnlyType != 1)
                                {
                                    fieldTemplate = "<!-- " + property.Title + " -->\r\n";
                                    fieldTemplate += "<asp:TextBox runat=\"server\" ID=\"{0}\" Text=\"\"></asp:TextBox><br />\r\n";
                                    fieldTemplate = String.Format(fieldTemplate, "int_" + property.ID);
                                    fields.Append(fieldTemplate);
                                }
                                else if (settingsString[0] == "1" || viewOnlyType == 1)
                                {
                                    fieldTemplate = "<!-- " + property.Title + " -->\r\n";
                                    fieldTemplate += "<%= _item != null ? _item.Properties[" + property.ID + "].StringValue : \"\" %><br />\r\n";
                                    fields.Append(fieldTemplate);
                                }
                                else if (settingsString[0] == "2" && viewOnlyType != 1)
                                {
                                    fieldTemplate = "<!-- " + property.Title + " (edit)-->\r\n";
                                    fieldTemplate += "<asp:TextBox runat=\"server\" ID=\"{0}\" Text=\"\"></asp:TextBox><br />\r\n";
                                    fieldTemplate = String.Format(fieldTemplate, "int_" + property.ID);
                                    fields.Append(fieldTemplate);
                                    fieldTemplate = "<!-- " + property.Title + " (view)-->\r\n";
                                    fieldTemplate += "<%= _item != null ? _item.Properties[" + property.ID + "].StringValue : \"\" %><br />\r\n";
                                    fields.Append(fieldTemplate);
                                }
                            }
                            #endregion
                            #region календарь
                            else if (property is Tortalor.Aquilon2.Core.DateProperty)
                            {
                                // Dates use an asp:Calendar named date_{ID} under the same mode
                                // rules.
                                if (settingsString[0] == "0" && viewOnlyType != 1)
                                {
                                    fieldTemplate = "<!-- " + property.Title + " -->\r\n";
                                    fieldTemplate += "<asp:Calendar runat=\"server\" ID=\"{0}\"></asp:Calendar><br />\r\n";
                                    fieldTemplate = String.Format(fieldTemplate, "date_" + property.ID);
                                    fields.Append(fieldTemplate);
                                }
                                else if (settingsString[0] == "1" || viewOnlyType == 1)
                                {
                                    fieldTemplate = "<!-- " + property.Title + " -->\r\n";
                                    fieldTemplate += "<%= _item != null ? _item.Properties[" + property.ID + "].StringValue : \"\" %><br />\r\n";
                                    fields.Append(fieldTemplate);
                                }
                                else if (settingsString[0] == "2" && viewOnlyType != 1)
                                {
                                    fieldTemplate = "<!-- " + property.Title + " (edit)-->\r\n";
                                    fieldTemplate += "<asp:Calendar runat=\"server\" ID=\"{0}\"></asp:Calendar><br />\r\n";
                                    fieldTemplate = String.Format(fieldTemplate, "date_" + property.ID);
                                    fields.Append(fieldTemplate);
                                    fieldTemplate = "<!-- " + property.Title + " (view)-->\r\n";
                                    fieldTemplate += "<%= _item != null ? _item.Properties[" + property.ID + "].StringValue : \"\" %><br />\r\n";
                                    fields.Append(fieldTemplate);
                                }
                            }
                            #endregion
                            #region Словарь
                            else if (property is Tortalor.Aquilon2.Core.DictionaryProperty)
                            {
                                // Dictionary properties get a DropDownList dict_{ID} that has no
                                // items in the generated markup.
                                if (settingsString[0] == "0" && viewOnlyType != 1)
                                {
                                    fieldTemplate = "<!-- " + property.Title + " -->\r\n";
                                    fieldTemplate += "<asp:DropDownList runat=\"server\" ID=\"{0}\"></asp:DropDownList><br />\r\n";
                                    fieldTemplate = String.Format(fieldTemplate, "dict_" + property.ID);
                                    fields.Append(fieldTemplate);
                                }
                                else if (settingsString[0] == "1" || viewOnlyType == 1)
                                {
                                    fieldTemplate = "<!-- " + property.Title + " -->\r\n";
                                    fieldTemplate += "<%= _item != null ? _item.Properties[" + property.ID + "].StringValue : \"\" %><br />\r\n";
                                    fields.Append(fieldTemplate);
                                }
                                else if (settingsString[0] == "2" && viewOnlyType != 1)
                                {
                                    fieldTemplate = "<!-- " + property.Title + " (edit)-->\r\n";
                                    fieldTemplate += "<asp:DropDownList runat=\"server\" ID=\"{0}\"></asp:DropDownList><br />\r\n";
                                    fieldTemplate = String.Format(fieldTemplate, "dict_" + property.ID);
                                    fields.Append(fieldTemplate);
                                    fieldTemplate = "<!-- " + property.Title + " (view)-->\r\n";
                                    fieldTemplate += "<%= _item != null ? _item.Properties[" + property.ID + "].StringValue : \"\" %><br />\r\n";
                                    fields.Append(fieldTemplate);
                                }
                            }
                            #endregion
                            #region Список свойств и связанные свойства
                            // This section runs for every property, whichever branch above
                            // matched. A property enters PropertiesList only in mode 0 or 2 with
                            // viewonly other than 1.
                            if (settingsString.Length > 0)
                            {
                                if (settingsString[0] == "0" || settingsString[0] == "2")
                                {
                                    if (viewOnlyType != 1)
                                    {
                                        propertiesIds.Append(property.ID + ",");
                                        if (property is LinkCollectionProperty || property is LinkProperty)
                                        {
                                            // Position 1 is kept as the file name of the nested
                                            // add control, for the @Register directive built
                                            // later.
                                            linkProperties.Add(new Pair(property, settingsString[1]));
                                        }
                                        // continue keeps editable link properties out of
                                        // listLinkProperties, so each link property sits in only
                                        // one list.
                                        continue;
                                    }
                                }
                                // Reached for mode 1, for viewonly 1, or for any other mode value.
                                if (property is LinkCollectionProperty || property is LinkProperty)
                                {
                                    listLinkProperties.Add(new Pair(property, ""));
                                }
                            }
                            #endregion
                        }
                    }
                    // Trims the trailing comma, so IDs 5 and 9 give "5,9".
                    if (propertiesIds.Length > 0)
                    {
                        propertiesIds.Remove(propertiesIds.Length - 1, 1);
                    }
                    // A missing successAddingUrl inserts an empty string.
                    resultString = ReplaceAquilonTag(resultString, "successAddingUrl", GetStringSettingsValue("successAddingUrl"));
                    // Missing or non-numeric values become -1 here, unlike the 0 that the list
                    // form uses.
                    long defaultGroupId = GetLongSettingsValue("defaultGroupId");
                    long catalogId = GetLongSettingsValue("catalogId");
                    resultString = ReplaceAquilonTag(resultString, "CatalogId", catalogId.ToString());
                    resultString = ReplaceAquilonTag(resultString, "DefaultGroupId", defaultGroupId.ToString());
                    resultString = ReplaceAquilonTag(resultString, "PropertiesList", propertiesIds.ToString());
                    resultString = ReplaceAquilonTag(resultString, "Fields", fields.ToString());
                    // The numeric viewonly value, which may be -1, is written into the template as
                    // text.
                    resultString = ReplaceAquilonTag(resultString, "ViewOnly", viewOnlyType.ToString());
                    #region создание регистрации контролов
                    // Each directive's TagName matches a tag emitted earlier: additem_{ID} for
                    // nested add forms and linkedList_{ID} for read-only lists.
                    StringBuilder registerLinkedControls = new StringBuilder();
                    foreach (Pair linkPropertyData in linkProperties)
                    {
                        settingsString = (linkPropertyData.First as Property).Buffer.Split(new char[] { ':' });
                        // Only editable link properties whose add flag (position 2) is set get a
                        // nested add control.
                        if (settingsString[2] == "1")
                        {
                            long catId = 0;
                            // A single link uses its destination catalog and a collection uses its
                            // default catalog; that catalog's Controls folder hosts the nested
                            // control.
                            if (linkPropertyData.First is LinkProperty)
                                catId = (linkPropertyData.First as LinkProperty).DestCatalogId;
                            else if (linkPropertyData.First is LinkCollectionProperty)
                                catId = (linkPropertyData.First as LinkCollectionProperty).DefaultCatalogId;
                            // Example: link property 7 pointing to catalog 3, with position 1
                            // "add.ascx", gives Src "~/Catalog_3/Controls/add.ascx" and TagName
                            // "additem_7".
                            registerLinkedControls.Append(String.Format("<%@ Register Src=\"~/Catalog_{0}/Controls/{1}\" TagName=\"{2}\" TagPrefix=\"aqu\" %>\r\n", catId, linkPropertyData.Second.ToString(), "additem_" + (linkPropertyData.First as Property).ID));
                        }
                    }
                    // Read-only link properties register a control only for view kind "1", taking
                    // the file name from position 9 to match the aqu:linkedList_{ID} tag in
                    // Fields.
                    foreach (Pair listLinkPropertyData in listLinkProperties)
                    {
                        settingsString = (listLinkPropertyData.First as Property).Buffer.Split(new char[] { ':' });
                        long catId = 0;
                        if (listLinkPropertyData.First is LinkProperty)
                            catId = (listLinkPropertyData.First as LinkProperty).DestCatalogId;
                        else if (listLinkPropertyData.First is LinkCollectionProperty)
                            catId = (listLinkPropertyData.First as LinkCollectionProperty).DefaultCatalogId;
                        if (settingsString[8] == "1")
                        {
                            registerLinkedControls.Append(String.Format("<%@ Register Src=\"~/catalog_{0}/Controls/{1}\" TagName=\"linkedList_{2}\" TagPrefix=\"aqu\" %>\r\n", catId, settingsString[9], (listLinkPropertyData.First as Property).ID));
                        }
                    }
                    resultString = ReplaceAquilonTag(resultString, "LinkedControlsRegister", registerLinkedControls.ToString());
                    #endregion
                    #region создание контролов
                    // Applies the same filter as the registration loop, so every emitted additem
                    // tag has a matching directive.
                    StringBuilder linkedControls = new StringBuilder();
                    foreach (Pair linkPropertyData in linkProperties)
                    {
                        settingsString = (linkPropertyData.First as Property).Buffer.Split(new char[] { ':' });
                        if (settingsString[2] == "1")
                        {
                            // The nested form sits in a server-side div divAddingItem_{ID} that
                            // starts hidden, and the form is given RedirectEnable=false.
                            String linkedTag = "<div runat=\"server\" id=\"divAddingItem_{0}\" visible=\"false\" >\r\n<aqu:additem_{0} RedirectEnable=\"false\" runat=\"server\" ID=\"ctrlAddNewItem_{0}\" />\r\n</div>\r\n";
                            linkedTag = String.Format(linkedTag, (linkPropertyData.First as Property).ID);
                            linkedControls.Append(linkedTag);
                        }
                    }
                    resultString = ReplaceAquilonTag(resultString, "LinkedControls", linkedControls.ToString());
                    #endregion
                }
            }
            // GenerateControl writes this string to the control file.
            return resultString;
        }

        #endregion
    }
}
