/*
 * Shared engine behind the control generators. GenerateControl stores the settings XML, reads the
 * subclass's template as windows-1251, lets the subclass's RenderFields fill its <##Name##>
 * placeholders, and writes the result into the catalog's controls folder. The settings helpers
 * re-parse the stored XML on every call, so they work only after GenerateControl has set it.
 */
using System;
using System.Text;
using Tortalor.Aquilon2.Core;
using System.Xml;
using System.IO;

namespace Tortalor.Aquilon2.ClientEnvironment.ControlsCreator
{
    public abstract class ControlsEngeen
    {

        /// <summary>
        /// The output encoding, which can be changed through ControlEncodignName; the template
        /// itself is always read as windows-1251.
        /// </summary>
        protected string _controlEncodingName = "windows-1251";
        protected string _settings = "";

        public ControlsEngeen()
        {
        }

        #region GenerateControl

        /// <summary>
        /// The default returns an empty string, so a subclass that does not override it writes a
        /// control holding only a line break.
        /// </summary>
        virtual protected string RenderFields(ContentLanguage currentLanguage, string template, string settings)
        {
            return "";
        }

        /// <summary>
        /// A plain, case-sensitive replacement of every occurrence: tag "Fields" replaces
        /// "&lt;##Fields##&gt;".
        /// </summary>
        protected string ReplaceAquilonTag(String template, String tagName, String value)
        {
            return template.Replace("<##" + tagName + "##>", value);
        }

        public abstract string TemplateFileName
        {
            get;
        }

        public string TemplateEncodingName
        {
            get
            {
                return "windows-1251";
            }
        }

        public string ControlEncodignName
        {
            get
            {
                return _controlEncodingName;
            }
            set
            {
                _controlEncodingName = value;
            }
        }

        /// <summary>
        /// Returns the text of the first matching element, or an empty string when there is none.
        /// </summary>
        public String GetStringSettingsValue(string settingName)
        {
            XmlDocument guiSettings = new XmlDocument();
            guiSettings.XmlResolver = null;
            guiSettings.LoadXml(_settings);
            XmlNodeList items = guiSettings.GetElementsByTagName(settingName);
            if (items != null && items.Count > 0)
            {
                return items[0].InnerText;
            }
            return "";
        }

        public XmlNodeList GetSettingsNodes(string settingName)
        {
            XmlDocument guiSettings = new XmlDocument();
            guiSettings.XmlResolver = null;
            guiSettings.LoadXml(_settings);
            return guiSettings.GetElementsByTagName(settingName);
        }

        /// <summary>
        /// Returns -1 both for a missing tag and for text that Convert.ToInt64 rejects, so callers
        /// cannot tell the two cases apart.
        /// </summary>
        public long GetLongSettingsValue(string settingName)
        {
            XmlDocument guiSettings = new XmlDocument();
            guiSettings.XmlResolver = null;
            guiSettings.LoadXml(_settings);
            XmlNodeList items = guiSettings.GetElementsByTagName(settingName);
            if (items != null && items.Count > 0)
            {
                try
                {
                    return Convert.ToInt64(items[0].InnerText);
                }
                catch
                {
                    return -1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns true only after the file has been written. Every failure, including thrown
        /// exceptions, gives false.
        /// </summary>
        public bool GenerateControl(ContentLanguage currentLanguage, string controlFileName, long catalogId, string settings, string siteRootFolder, string templatesRootFolder)
        {
            _settings = settings;
            if (controlFileName.Length > 0)
            {
                // The extension is added only when ".ascx" appears nowhere in the name.
                if (controlFileName.IndexOf(".ascx") == -1)
                {
                    controlFileName += ".ascx";
                }
                try
                {
                    StreamReader sr = new StreamReader(templatesRootFolder + "\\" + this.TemplateFileName, Encoding.GetEncoding(TemplateEncodingName));
                    string template = sr.ReadToEnd();
                    sr.Close();
                    if (template != "")
                    {
                        // Output goes to siteRoot\catalog_{id}\controls\, which must already
                        // exist; it is not created here.
                        string controlsDest = siteRootFolder + "\\catalog_" + catalogId + "\\controls\\";
                        DirectoryInfo catDir = new DirectoryInfo(controlsDest);
                        if (catDir.Exists)
                        {
                            string controlsBase = Path.GetFullPath(controlsDest);
                            string controlPath = Path.GetFullPath(Path.Combine(controlsBase, controlFileName));
                            // Refuses names that resolve outside the controls folder, such as
                            // "..\x.ascx". The trailing separator kept in controlsBase stops a
                            // sibling folder such as controls2 from matching.
                            if (!controlPath.StartsWith(controlsBase, StringComparison.OrdinalIgnoreCase))
                            {
                                return false;
                            }
                            template = RenderFields(currentLanguage, template, settings);
                            // append is false, so an existing control with the same name is
                            // overwritten.
                            StreamWriter sw = new StreamWriter(controlPath, false, Encoding.GetEncoding(ControlEncodignName));
                            sw.WriteLine(template);
                            sw.Close();
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
}
