/*
 * Wraps one shared project for COM callers, as the AutoDual class interface exposes its public
 * members. It offers settings, extension attributes, master–detail links, custom scripts and
 * database loading. No state is kept on the instance: every member reads and writes AGPVars.PROJ.
 * AddProj or a Project assignment swaps the project for all of them. GetV and SetV try a real
 * property first, then the Properties list, then stored settings. Extension attributes come from
 * each extension's XML file; the SetExt...Att methods create missing records lazily through
 * AddExtendedTable, AddExtendedChart and AddExtendedField. Most failures are reported through
 * ProjErr or a return value, not an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

namespace ProjectGeneration
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public partial class ProjectGenerator
    {
        /// <summary>
        /// Reads and writes AGPVars.PROJ directly, so assigning it changes the project seen by
        /// every other member. It can be null until AddProj runs or a caller assigns one.
        /// </summary>
        public AGPProject Project
        {
            get
            {
                return AGPVars.PROJ;
            }
            set
            {
                AGPVars.PROJ = value;
            }
        }
        /// <summary>
        /// Reports the main database as 0 or 1. It is 1 only when a project exists and its DB has
        /// both a non-empty DBName and a non-empty DBType. LoadDB uses this to refuse a second
        /// load, and clears DBName after a failed load so the count returns to 0.
        /// </summary>
        public int DBCnt
        {
            get
            {
                int count = 0;
                if (this.Project != null)
                {
                    AGPDatabase db = this.Project.DB;
                    if (!string.IsNullOrEmpty(db.DBName) && !string.IsNullOrEmpty(db.DBType))
                    {
                        count = 1;
                    }
                }
                return count;
            }
        }
        /// <summary>
        /// True only when a project exists and its database holds at least one table. A database
        /// that loaded with zero tables still reads as not initialised.
        /// </summary>
        public bool ProjInit
        {
            get
            {
                return this.Project != null && this.Project.DB.TableCount > 0;
            }
        }
        /// <summary>
        /// Returns null instead of throwing when no project is set; Extensions below follows the
        /// same rule.
        /// </summary>
        public AGPMenus MenuList
        {
            get
            {
                AGPProject project = this.Project;
                if (project == null)
                {
                    return null;
                }
                return project.Menus;
            }
        }
        public AGPExtensions Extensions
        {
            get
            {
                AGPProject project = this.Project;
                if (project == null)
                {
                    return null;
                }
                return project.Extensions;
            }
        }
        /// <summary>
        /// COM-facing alias for WindowHandle; both names read and write the same value.
        /// </summary>
        public int hwnd
        {
            get
            {
                return this.WindowHandle;
            }
            set
            {
                this.WindowHandle = value;
            }
        }
        /// <summary>
        /// ProjErr, Cancelled and ProjErrDb dereference Project without a null check, so a project
        /// must be set before they are used. ProjErr is the main error channel here: LoadDB and
        /// LoadLinkDB clear it at success or reset, and fill it on failure.
        /// </summary>
        public string ProjErr
        {
            get
            {
                return this.Project.ProjErr;
            }
            set
            {
                this.Project.ProjErr = value;
            }
        }
        public bool Cancelled
        {
            get
            {
                return this.Project.Cancelled;
            }
            set
            {
                this.Project.Cancelled = value;
            }
        }
        public string ProjErrDb
        {
            get
            {
                return this.Project.ProjErrDb;
            }
            set
            {
                this.Project.ProjErrDb = value;
            }
        }
        /// <summary>
        /// Converts whatever GetV returns into a bool. A string counts as true only when it is
        /// exactly "1": "1" gives true, but "True" and "0" give false. Any other value goes through
        /// Convert.ToString and bool.TryParse. A boxed int 1 becomes "1", which TryParse rejects,
        /// so it gives false. A failed parse leaves returnValue false.
        /// </summary>
        internal bool GetVBoolean(string Name)
        {
            object v = this.GetV(Name);
            bool returnValue = false;
            if (v is bool)
            {
                returnValue = (bool)v;
            }
            else if (v is string)
            {
                returnValue = (Convert.ToString(v) == "1");
            }
            else
            {
                bool.TryParse(Convert.ToString(v), out returnValue);
            }
            return returnValue;
        }
        /// <summary>
        /// Looks a name up in three places, in order: a public property of the project's runtime
        /// type, read by reflection; the project's Properties list; and stored settings. It returns
        /// the first hit. When nothing is found it returns an empty string, not null.
        /// </summary>
        public object GetV(string Name)
        {
            PropertyInfo property = this.Project.GetType().GetProperty(Name);
            if (property != null)
            {
                return property.GetValue(this.Project, null);
            }
            // Second lookup: the in-memory list, matched by exact Id. It also holds settings
            // cached by an earlier call below.
            AGPProject.AGProperty entry = this.Project.Properties.Find(p => p.Id == Name);
            if (entry != null)
            {
                return entry.Value;
            }
            // Names that begin with "theme", in any case, take their type and value from the
            // "Theme" section. Every other name, including an empty or null one, uses "Project".
            string category = string.IsNullOrEmpty(Name) || !Name.ToLowerInvariant().StartsWith("theme") ? "Project" : "Theme";
            // A missing stored type is recorded as "String". The type only affects the cached
            // entry, since the value returned is the raw setting text either way.
            string strType = this.Project.Settings.LoadSettingType(category, Name);
            if (string.IsNullOrEmpty(strType))
            {
                strType = "String";
            }
            string settingValue = this.Project.Settings.LoadSettingValue(category, Name);
            // Only a non-empty setting is cached into Properties, so the next GetV for this name
            // stops at the list lookup. An empty or missing setting is read from Settings again on
            // every call and yields an empty string.
            if (!string.IsNullOrEmpty(settingValue))
            {
                entry = new AGPProject.AGProperty();
                entry.Id = Name;
                entry.Type = strType;
                entry.Value = settingValue;
                this.Project.Properties.Add(entry);
                return settingValue;
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns false only when a real project property rejects the value. A name that is not a
        /// property always succeeds, because SetProperty creates or updates a list entry for it.
        /// </summary>
        public bool SetV(string Name, object Value)
        {
            PropertyInfo property = this.Project.GetType().GetProperty(Name);
            if (property != null)
            {
                try
                {
                    // Convert.ChangeType converts to the property's declared type, so "5" becomes
                    // 5 for an int property. A value it cannot convert, such as "abc", throws, and
                    // the catch turns that into false with the property left unchanged. A property
                    // without a setter fails the same way.
                    property.SetValue(this.Project, Convert.ChangeType(Value, property.PropertyType), null);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                this.SetProperty(Name, Value);
            }
            return true;
        }
        /// <summary>
        /// Checks the same two places GetV tries first, but not stored settings. A name known only
        /// to Settings therefore reports false until GetV has cached it.
        /// </summary>
        private bool PropertyExists(string Name)
        {
            PropertyInfo property = this.Project.GetType().GetProperty(Name);
            if (property != null)
            {
                return true;
            }
            return this.Project.Properties.Find(p => p.Id == Name) != null;
        }
        /// <summary>
        /// Matches exact boxed types only. A short, a decimal or a null value all map to "String",
        /// and int and long stay distinct.
        /// </summary>
        private string GetValueType(object Value)
        {
            if (Value is bool)
            {
                return "Boolean";
            }
            if (Value is int)
            {
                return "Integer";
            }
            if (Value is long)
            {
                return "Long";
            }
            if (Value is float)
            {
                return "Single";
            }
            if (Value is double)
            {
                return "Double";
            }
            return "String";
        }
        /// <summary>
        /// Writes a name that is not a real property into the project's Properties list. The entry
        /// is created on first use, and the value is stored through common.cData2 with the chosen
        /// type.
        /// </summary>
        private void SetProperty(string Name, object Value)
        {
            AGPProject.AGProperty entry = this.Project.Properties.Find(p => p.Id == Name);
            string category = string.IsNullOrEmpty(Name) || !Name.ToLowerInvariant().StartsWith("theme") ? "Project" : "Theme";
            // The stored setting type wins over the value's own type. GetValueType is used only
            // when Settings has none: SetProperty("X", true) with no stored type records
            // "Boolean".
            string propType = this.Project.Settings.LoadSettingType(category, Name);
            if (string.IsNullOrEmpty(propType))
            {
                propType = this.GetValueType(Value);
            }
            // Type is written only when the entry is created. An existing entry keeps its earlier
            // Type, even though the value below is converted with the type worked out on this
            // call.
            if (entry == null)
            {
                entry = new AGPProject.AGProperty();
                entry.Id = Name;
                entry.Type = propType;
                this.Project.Properties.Add(entry);
            }
            entry.Value = common.cData2(Value, propType);
        }
        /// <summary>
        /// Same steps as SetProperty, but on the AGPVars.Properties_Loaded list instead of the
        /// project's own Properties.
        /// </summary>
        private void SetProperty_Loaded(string Name, object Value)
        {
            AGPProject.AGProperty entry = AGPVars.Properties_Loaded.Find(p => p.Id == Name);
            string category = string.IsNullOrEmpty(Name) || !Name.ToLowerInvariant().StartsWith("theme") ? "Project" : "Theme";
            string propType = this.Project.Settings.LoadSettingType(category, Name);
            if (string.IsNullOrEmpty(propType))
            {
                propType = this.GetValueType(Value);
            }
            if (entry == null)
            {
                entry = new AGPProject.AGProperty();
                entry.Id = Name;
                entry.Type = propType;
                AGPVars.Properties_Loaded.Add(entry);
            }
            entry.Value = common.cData2(Value, propType);
        }
        public string ReadRegValue(string sClass, string sSection, string sKey)
        {
            return common.LoadRegValue(sClass, sSection, sKey);
        }
        /// <summary>
        /// Joins trace lines with Environment.NewLine, adding the separator only when the trace
        /// already has text. Adding "a" then "b" to an empty trace gives "a", a newline, then "b",
        /// with no leading newline.
        /// </summary>
        public void AddTrace(string str)
        {
            if (AGPVars.p_projtrace != "")
            {
                AGPVars.p_projtrace += Environment.NewLine;
            }
            AGPVars.p_projtrace += str;
        }
        /// <summary>
        /// Replaces the shared project with a new one, so everything held by the previous project
        /// is dropped. The name is set only when non-empty, and LoadDefault then runs on the new
        /// project.
        /// </summary>
        public void AddProj(string strProjName)
        {
            AGPVars.PROJ = new AGPProject();
            if (!string.IsNullOrEmpty(strProjName))
            {
                AGPVars.PROJ.ProjName = strProjName;
            }
            this.LoadDefault();
        }
        /// <summary>
        /// Leaves a fresh empty project rather than null, so members that dereference Project
        /// without a check still work afterwards.
        /// </summary>
        public void DeleteProj()
        {
            AGPVars.PROJ = null;
            AGPVars.PROJ = new AGPProject();
        }
        /// <summary>
        /// Resolves the wildcard "*" to a source-file extension: "cs" when ProgramLanguage is
        /// exactly "C#", otherwise "vb". Any other value, including an empty one, is returned
        /// unchanged.
        /// </summary>
        private string LoadExt(string Ext)
        {
            string result = "";
            if (Ext == "*")
            {
                if (this.Project.ProgramLanguage == "C#")
                {
                    result = "cs";
                }
                else
                {
                    result = "vb";
                }
            }
            else
            {
                result = Ext;
            }
            return result;
        }
        /// <summary>
        /// Registers a view-template extension whose folder is found from the XML file name. If no
        /// folder is found, nothing is added and false is returned. The template file name is read
        /// from that folder's XML.
        /// </summary>
        public bool AddViewTemplateExtension(string sName, string sXmlFile)
        {
            string customViewTagFolder = common.GetCustomViewTagFolder(sXmlFile);
            if (string.IsNullOrEmpty(customViewTagFolder))
            {
                return false;
            }
            // Fields are filled in only when Extensions.Add returns true; otherwise the method
            // reports false.
            if (this.Extensions.Add(sName))
            {
                AGPExtension ext = this.Extensions.Item(sName);
                ext.XmlFile = sXmlFile;
                ext.Template = this.ExtensionTemplateFile(customViewTagFolder, sXmlFile);
                ext.Enabled = true;
                ext.IsViewTemplate = true;
                ext.Folder = customViewTagFolder;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the text of the XML file's file element, or an empty string in every other case:
        /// an empty argument, a missing file, a load or parse error (the catch swallows it), or an
        /// empty or absent element.
        /// </summary>
        private string ExtensionTemplateFile(string ExtFolder, string XmlFile)
        {
            if (!string.IsNullOrEmpty(ExtFolder) && !string.IsNullOrEmpty(XmlFile))
            {
                string pathName = common.CombinePath(ExtFolder, XmlFile);
                if (File.Exists(pathName))
                {
                    try
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.Load(pathName);
                        XmlElement documentElement = xmlDocument.DocumentElement;
                        // XPath //file takes the first file element anywhere in the document, not
                        // only one directly under the root.
                        XmlNode fileNode = documentElement.SelectSingleNode("//file");
                        if (fileNode != null && !string.IsNullOrEmpty(fileNode.InnerText))
                        {
                            return fileNode.InnerText;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Edit-template counterpart of AddViewTemplateExtension: it uses the edit-tag folder and
        /// sets IsEditTemplate instead of IsViewTemplate.
        /// </summary>
        public bool AddEditTemplateExtension(string sName, string sXmlFile)
        {
            string customEditTagFolder = common.GetCustomEditTagFolder(sXmlFile);
            if (string.IsNullOrEmpty(customEditTagFolder))
            {
                return false;
            }
            if (this.Extensions.Add(sName))
            {
                AGPExtension ext = this.Extensions.Item(sName);
                ext.XmlFile = sXmlFile;
                ext.Template = this.ExtensionTemplateFile(customEditTagFolder, sXmlFile);
                ext.Enabled = true;
                ext.IsEditTemplate = true;
                ext.Folder = customEditTagFolder;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Registers an extension and, when its folder and XML are available, loads the extension's
        /// default attributes for the project, the database and each loaded table, chart and field.
        /// The result is true only when a folder was found and AddExtension accepted the name.
        /// </summary>
        public bool AddExtension(string sName, string sTemplate, string sXmlFile)
        {
            string extensionFolder = common.GetExtensionFolder(sXmlFile, false);
            // No folder found: the extension may still be registered with the given template and
            // XML name, but with no Folder and no attributes, and false is returned in both cases.
            if (string.IsNullOrEmpty(extensionFolder))
            {
                if (this.Project.AddExtension(sName))
                {
                    AGPExtension ext = this.Project.ExtensionItem(sName);
                    ext.Template = sTemplate;
                    ext.XmlFile = sXmlFile;
                    ext.Enabled = true;
                }
                return false;
            }
            if (this.Project.AddExtension(sName))
            {
                AGPExtension ext = this.Project.ExtensionItem(sName);
                ext.Template = sTemplate;
                ext.Folder = extensionFolder;
                ext.XmlFile = sXmlFile;
                ext.Enabled = true;
                // Without an XML file name the extension keeps the template passed in, and no
                // attributes are loaded.
                if (!string.IsNullOrEmpty(sXmlFile))
                {
                    string pathName = common.CombinePath(ext.Folder, sXmlFile);
                    try
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.Load(pathName);
                        XmlElement documentElement = xmlDocument.DocumentElement;
                        XmlNode xmlNode = documentElement.SelectSingleNode("//file");
                        // A non-empty file element in the XML replaces the template passed in.
                        if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.InnerText))
                        {
                            ext.Template = xmlNode.InnerText;
                        }
                        AGPExtProj extProj = ext.PROJ;
                        xmlNode = documentElement.SelectSingleNode("//Project");
                        string condStr = common.LoadNodeCondition(xmlNode);
                        // Project-level attributes load only when the Project node exists and
                        // CheckCond accepts the condition read from that node.
                        if (xmlNode != null && this.CheckCond(condStr, null, null))
                        {
                            extProj.ExtProperties.Load(documentElement, "//Project/Attribute", ref extProj.Properties, true);
                        }
                        // Database, table, chart and field attributes are skipped entirely unless
                        // a main database is loaded, that is when DBCnt is 1.
                        if (this.DBCnt != 0)
                        {
                            AGPExtDb db = extProj.DB;
                            xmlNode = documentElement.SelectSingleNode("//Project/Database");
                            condStr = common.LoadNodeCondition(xmlNode);
                            if (xmlNode != null && this.CheckCond(condStr, null, null))
                            {
                                db.ExtProperties.Load(documentElement, "//Project/Database/Attribute", ref db.Properties, true);
                            }
                            xmlNode = documentElement.SelectSingleNode("//Project/Database/Table");
                            if (xmlNode != null)
                            {
                                foreach (AGPTable tbl in this.Project.DB._Tables)
                                {
                                    // Tables that are not loaded get no extension data.
                                    if (!tbl.TblLoaded)
                                    {
                                        continue;
                                    }
                                    // When the XML defines table attributes, a table whose
                                    // condition fails, or which AddExtendedTable cannot add, is
                                    // skipped together with its charts and fields.
                                    if (documentElement.SelectNodes("//Project/Database/Table/Attribute").Count > 0)
                                    {
                                        if (!this.AddExtendedTable(sName, tbl.TblName, documentElement))
                                        {
                                            continue;
                                        }
                                        db.TableItem(tbl.TblName);
                                    }
                                    // Charts and fields go through AddExtendedChart and
                                    // AddExtendedField, which check their own conditions and call
                                    // AddTable themselves. This part therefore also runs when the
                                    // XML has no table attributes.
                                    xmlNode = documentElement.SelectSingleNode("//Project/Database/Table/Chart");
                                    if (xmlNode != null)
                                    {
                                        foreach (AGPChart chart in tbl._Charts)
                                        {
                                            this.AddExtendedChart(sName, tbl.TblName, chart.ChartName, documentElement);
                                        }
                                    }
                                    xmlNode = documentElement.SelectSingleNode("//Project/Database/Table/Field");
                                    if (xmlNode != null)
                                    {
                                        foreach (AGPField fld in tbl._Fields)
                                        {
                                            this.AddExtendedField(sName, tbl.TblName, fld.FldName, documentElement);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // Any XML load or parse failure above stops the loading without a message, yet the
                // extension stays registered and true is returned.
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads the default value of one attribute from the extension's XML without touching
        /// stored attribute values. It returns null when the extension is unknown or the file
        /// cannot be loaded or parsed.
        /// </summary>
        public object GetExtDefault(string sExtName, string sNodeType, string sAttName)
        {
            string xPath = string.Empty;
            // Node type is matched case-insensitively, and any unrecognised type falls back to the
            // project attributes.
            switch (sNodeType.ToLowerInvariant())
            {
                case "project":
                    xPath = "//Project/Attribute";
                    break;
                case "database":
                    xPath = "//Project/Database/Attribute";
                    break;
                case "table":
                    xPath = "//Project/Database/Table/Attribute";
                    break;
                case "chart":
                    xPath = "//Project/Database/Table/Chart/Attribute";
                    break;
                case "field":
                    xPath = "//Project/Database/Table/Field/Attribute";
                    break;
                default:
                    xPath = "//Project/Attribute";
                    break;
            }
            string attName = string.Empty;
            string attType = string.Empty;
            string value = string.Empty;
            AGPExtension ext = this.Project.ExtensionItem(sExtName);
            if (ext != null)
            {
                string pathName = common.CombinePath(ext.Folder, ext.XmlFile);
                try
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.Load(pathName);
                    foreach (XmlNode node in xmlDocument.DocumentElement.SelectNodes(xPath))
                    {
                        attName = common.GetNodeAtt(node, "name");
                        // Name comparison is exact and case-sensitive, and only the first matching
                        // Attribute node is used.
                        if (attName == sAttName)
                        {
                            attType = common.GetNodeAtt(node, "type");
                            if (string.IsNullOrEmpty(attType))
                            {
                                attType = "String";
                            }
                            value = common.GetNodeAtt(node, "default");
                            break;
                        }
                    }
                    // If no attribute matched, both the value and the type are still empty strings
                    // when they reach common.cData.
                    return common.cData(value, attType, false);
                }
                catch
                {
                }
            }
            return null;
        }
        /// <summary>
        /// Returns false only when the extension or its property holders are missing. Whether the
        /// attribute name is known is left to SetProperty.
        /// </summary>
        public bool SetExtProjAtt(string sExtName, string sAttName, object val)
        {
            AGPExtension ext = this.Project.ExtensionItem(sExtName);
            if (ext != null && ext.PROJ != null && ext.PROJ.ExtProperties != null)
            {
                ext.PROJ.ExtProperties.SetProperty(ref ext.PROJ.Properties, sAttName, val);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns null both when the extension is missing and when it has no attribute of this
        /// name, so the result alone cannot tell the two apart.
        /// </summary>
        public object GetExtProjAtt(string sExtName, string sAttName)
        {
            AGPExtension ext = this.Project.ExtensionItem(sExtName);
            if (ext != null && ext.PROJ.ExtProperties.PropertyExists(ext.PROJ.Properties, sAttName))
            {
                return ext.PROJ.ExtProperties.GetProperty(ext.PROJ.Properties, sAttName);
            }
            return null;
        }
        /// <summary>
        /// Database-level counterpart of SetExtProjAtt; here the value is typed as a string.
        /// </summary>
        public bool SetExtDbAtt(string sExtName, string sAttName, string val)
        {
            AGPExtension ext = this.Project.ExtensionItem(sExtName);
            if (ext != null && ext.PROJ != null && ext.PROJ.DB != null && ext.PROJ.DB.ExtProperties != null)
            {
                ext.PROJ.DB.ExtProperties.SetProperty(ref ext.PROJ.DB.Properties, sAttName, val);
                return true;
            }
            return false;
        }
        public object GetExtDbAtt(string sExtName, string sAttName)
        {
            AGPExtension ext = this.Project.ExtensionItem(sExtName);
            if (ext != null && ext.PROJ.DB.ExtProperties.PropertyExists(ext.PROJ.DB.Properties, sAttName))
            {
                return ext.PROJ.DB.ExtProperties.GetProperty(ext.PROJ.DB.Properties, sAttName);
            }
            return null;
        }
        /// <summary>
        /// The table must exist in the project. The extension's table record is created from the
        /// XML on the first set, so the attribute defaults are loaded before this value overwrites
        /// one of them.
        /// </summary>
        public bool SetExtTblAtt(string sExtName, string sTblName, string sAttName, object val)
        {
            AGPTable tbl = this.Project.DB.TableItem(sTblName);
            if (tbl == null)
            {
                return false;
            }
            AGPExtension ext = this.Project.ExtensionItem(sExtName);
            if (ext != null)
            {
                AGPExtDb db = ext.PROJ.DB;
                // Creation runs only when the extension has no record for the table yet. A load or
                // parse error is swallowed and shows up below as a missing record.
                if (!db.TableExist(sTblName))
                {
                    string pathName = common.CombinePath(ext.Folder, ext.XmlFile);
                    try
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.Load(pathName);
                        XmlNode root = xmlDocument.DocumentElement;
                        this.AddExtendedTable(sExtName, sTblName, root);
                    }
                    catch
                    {
                    }
                }
                // TableItem gives null when creation failed, for example because the table
                // condition in the XML is false, and the method then returns false.
                AGPExtTable extTbl = db.TableItem(sTblName);
                if (extTbl != null)
                {
                    extTbl.ExtProperties.SetProperty(ref extTbl.Properties, sAttName, val);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Unlike the setter, reading never creates the extension table: an attribute on a table
        /// not yet extended yields null.
        /// </summary>
        public object GetExtTblAtt(string sExtName, string sTblName, string sAttName)
        {
            AGPTable tbl = this.Project.DB.TableItem(sTblName);
            if (tbl == null)
            {
                return null;
            }
            AGPExtension ext = this.Project.ExtensionItem(sExtName);
            if (ext != null && ext.PROJ.DB.TableExist(sTblName))
            {
                return ext.PROJ.DB.TableItem(sTblName).ExtProperties.GetProperty(ext.PROJ.DB.TableItem(sTblName).Properties, sAttName);
            }
            return null;
        }
        /// <summary>
        /// Chart version of SetExtTblAtt. The project table and chart must exist. The extension
        /// table and then the extension chart are created from the XML when missing, in that order,
        /// since the chart record lives under the table record.
        /// </summary>
        public bool SetExtChartAtt(string sExtName, string sTblName, string sChartName, string sAttName, object val)
        {
            AGPTable tbl = this.Project.DB.TableItem(sTblName);
            if (tbl == null)
            {
                return false;
            }
            AGPChart chart = tbl.ChartItem(sChartName);
            if (chart == null)
            {
                return false;
            }
            AGPExtension ext = this.Project.ExtensionItem(sExtName);
            if (ext != null)
            {
                AGPExtDb db = ext.PROJ.DB;
                if (!db.TableExist(sTblName))
                {
                    string pathName = common.CombinePath(ext.Folder, ext.XmlFile);
                    try
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.Load(pathName);
                        XmlNode root = xmlDocument.DocumentElement;
                        this.AddExtendedTable(sExtName, sTblName, root);
                    }
                    catch
                    {
                    }
                }
                AGPExtTable extTbl = db.TableItem(sTblName);
                if (extTbl != null)
                {
                    if (!extTbl.ChartExist(sChartName))
                    {
                        string pathName = common.CombinePath(ext.Folder, ext.XmlFile);
                        try
                        {
                            XmlDocument xmlDocument = new XmlDocument();
                            xmlDocument.Load(pathName);
                            XmlNode root = xmlDocument.DocumentElement;
                            this.AddExtendedChart(sExtName, sTblName, sChartName, root);
                        }
                        catch
                        {
                        }
                    }
                    AGPExtChart extChart = extTbl.ChartItem(sChartName);
                    if (extChart != null)
                    {
                        extChart.ExtProperties.SetProperty(ref extChart.Properties, sAttName, val);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Read-only path with no lazy creation. It returns null when the table, the chart, the
        /// extension or either extension record is missing.
        /// </summary>
        public object GetExtChartAtt(string sExtName, string sTblName, string sChartName, string sAttName)
        {
            AGPTable tbl = this.Project.DB.TableItem(sTblName);
            if (tbl == null)
            {
                return null;
            }
            AGPChart chart = tbl.ChartItem(sChartName);
            if (chart == null)
            {
                return null;
            }
            AGPExtension ext = this.Project.ExtensionItem(sExtName);
            if (ext != null && ext.PROJ.DB.TableExist(sTblName))
            {
                AGPExtTable extTbl = ext.PROJ.DB.TableItem(sTblName);
                if (extTbl.ChartExist(sChartName))
                {
                    AGPExtChart extChart = extTbl.ChartItem(sChartName);
                    return extChart.ExtProperties.GetProperty(extChart.Properties, sAttName);
                }
            }
            return null;
        }
        /// <summary>
        /// Field version of the same lazy pattern: the extension table first, then the extension
        /// field, each loaded from the XML only when absent.
        /// </summary>
        public bool SetExtFldAtt(string sExtName, string sTblName, string sFldName, string sAttName, object val)
        {
            AGPTable tbl = this.Project.DB.TableItem(sTblName);
            if (tbl == null)
            {
                return false;
            }
            AGPField fld = tbl.FieldItem(sFldName);
            if (fld == null)
            {
                return false;
            }
            AGPExtension ext = this.Project.ExtensionItem(sExtName);
            if (ext != null)
            {
                AGPExtDb db = ext.PROJ.DB;
                if (!db.TableExist(sTblName))
                {
                    string pathName = common.CombinePath(ext.Folder, ext.XmlFile);
                    try
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.Load(pathName);
                        XmlNode root = xmlDocument.DocumentElement;
                        this.AddExtendedTable(sExtName, sTblName, root);
                    }
                    catch
                    {
                    }
                }
                AGPExtTable extTbl = db.TableItem(sTblName);
                if (extTbl != null)
                {
                    if (!extTbl.FieldExist(sFldName))
                    {
                        string pathName = common.CombinePath(ext.Folder, ext.XmlFile);
                        try
                        {
                            XmlDocument xmlDocument = new XmlDocument();
                            xmlDocument.Load(pathName);
                            XmlNode root = xmlDocument.DocumentElement;
                            this.AddExtendedField(sExtName, sTblName, sFldName, root);
                        }
                        catch
                        {
                        }
                    }
                    AGPExtField extFld = extTbl.FieldItem(sFldName);
                    if (extFld != null)
                    {
                        extFld.ExtProperties.SetProperty(ref extFld.Properties, sAttName, val);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns null unless the project table and field exist and the extension already holds
        /// both the table record and the field record.
        /// </summary>
        public object GetExtFldAtt(string sExtName, string sTblName, string sFldName, string sAttName)
        {
            AGPTable tbl = this.Project.DB.TableItem(sTblName);
            if (tbl == null)
            {
                return null;
            }
            AGPField fld = tbl.FieldItem(sFldName);
            if (fld == null)
            {
                return null;
            }
            AGPExtension ext = this.Project.ExtensionItem(sExtName);
            if (ext != null && ext.PROJ.DB.TableExist(sTblName) && ext.PROJ.DB.TableItem(sTblName).FieldExist(sFldName))
            {
                return ext.PROJ.DB.TableItem(sTblName).FieldItem(sFldName).ExtProperties.GetProperty(ext.PROJ.DB.TableItem(sTblName).FieldItem(sFldName).Properties, sAttName);
            }
            return null;
        }
        /// <summary>
        /// Creates the extension's record for one project table and loads its default attributes
        /// from the XML. It returns false when the extension or table is unknown, the condition
        /// fails, or AddTable returns false.
        /// </summary>
        private bool AddExtendedTable(string sExtName, string sTblName, XmlNode root)
        {
            AGPExtension ext = this.Project.ExtensionItem(sExtName);
            if (ext == null)
            {
                return false;
            }
            AGPTable tbl = this.Project.DB.TableItem(sTblName);
            if (tbl == null)
            {
                return false;
            }
            XmlNode tableNode = root.SelectSingleNode("//Project/Database/Table");
            string condStr = common.LoadNodeCondition(tableNode);
            // Selecting the table first matters: CheckCond gets null for its last two arguments
            // here, so the current table selection is the only table context this method gives it.
            this.Project.DB.SetTableItem(tbl.TblName);
            if (!this.CheckCond(condStr, null, null))
            {
                return false;
            }
            if (!ext.PROJ.DB.AddTable(sTblName))
            {
                return false;
            }
            AGPExtTable extTbl = ext.PROJ.DB.TableItem(tbl.TblName);
            extTbl.ExtProperties.Load(root, "//Project/Database/Table/Attribute", ref extTbl.Properties, true);
            return true;
        }
        /// <summary>
        /// Like AddExtendedTable, but selects both the table and the chart before the condition
        /// check. AddTable and AddChart must both return true before the chart attributes are
        /// loaded from the XML.
        /// </summary>
        private bool AddExtendedChart(string sExtName, string sTblName, string sChartName, XmlNode root)
        {
            AGPExtension ext = this.Project.ExtensionItem(sExtName);
            if (ext == null)
            {
                return false;
            }
            AGPTable tbl = this.Project.DB.TableItem(sTblName);
            if (tbl == null)
            {
                return false;
            }
            AGPChart chart = tbl.ChartItem(sChartName);
            if (chart == null)
            {
                return false;
            }
            XmlNode chartNode = root.SelectSingleNode("//Project/Database/Table/Chart");
            string condStr = common.LoadNodeCondition(chartNode);
            this.Project.DB.SetTableItem(tbl.TblName);
            tbl.SetChartItem(chart.ChartName);
            if (!this.CheckCond(condStr, null, null))
            {
                return false;
            }
            if (ext.PROJ.DB.AddTable(sTblName))
            {
                AGPExtTable extTbl = ext.PROJ.DB.TableItem(sTblName);
                if (extTbl.AddChart(sChartName))
                {
                    AGPExtChart extChart = extTbl.ChartItem(sChartName);
                    extChart.ExtProperties.Load(root, "//Project/Database/Table/Chart/Attribute", ref extChart.Properties, true);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Like AddExtendedChart for a field: it selects the table and the field before CheckCond.
        /// AddTable and AddField must both return true before the field attributes load.
        /// </summary>
        private bool AddExtendedField(string sExtName, string sTblName, string sFldName, XmlNode root)
        {
            AGPExtension ext = this.Project.ExtensionItem(sExtName);
            if (ext == null)
            {
                return false;
            }
            AGPTable tbl = this.Project.DB.TableItem(sTblName);
            if (tbl == null)
            {
                return false;
            }
            AGPField fld = tbl.FieldItem(sFldName);
            if (fld == null)
            {
                return false;
            }
            XmlNode fieldNode = root.SelectSingleNode("//Project/Database/Table/Field");
            string condStr = common.LoadNodeCondition(fieldNode);
            this.Project.DB.SetTableItem(tbl.TblName);
            tbl.SetFieldItem(fld.FldName);
            if (!this.CheckCond(condStr, null, null))
            {
                return false;
            }
            if (ext.PROJ.DB.AddTable(sTblName))
            {
                AGPExtTable extTbl = ext.PROJ.DB.TableItem(sTblName);
                if (extTbl.AddField(sFldName))
                {
                    AGPExtField extFld = extTbl.FieldItem(sFldName);
                    extFld.ExtProperties.Load(root, "//Project/Database/Table/Field/Attribute", ref extFld.Properties, true);
                    return true;
                }
            }
            return false;
        }
        public bool DeleteExtension(string sName)
        {
            return this.Project.DeleteExtension(sName);
        }
        /// <summary>
        /// All four master–detail methods always return true. Empty names are ignored without any
        /// error, so the result does not show whether anything changed.
        /// </summary>
        public bool AddMasterDetail(string sMasterTable, string sDetailTable)
        {
            if (!string.IsNullOrEmpty(sMasterTable) && !string.IsNullOrEmpty(sDetailTable))
            {
                this.Project.AddMasterDetail(sMasterTable, sDetailTable);
            }
            return true;
        }
        /// <summary>
        /// A relation is added only when all four names are non-empty and the master–detail pair
        /// already exists; otherwise the call does nothing.
        /// </summary>
        public bool AddMasterDetailRelation(string sMasterTable, string sDetailTable, string sMasterField, string sDetailField)
        {
            if (!string.IsNullOrEmpty(sMasterTable) && !string.IsNullOrEmpty(sDetailTable) && !string.IsNullOrEmpty(sMasterField) && !string.IsNullOrEmpty(sDetailField) && this.Project.MasterDetailExist(sMasterTable, sDetailTable))
            {
                this.Project.MasterDetailItem(sMasterTable, sDetailTable).AddRelation(sMasterField, sDetailField);
            }
            return true;
        }
        public bool DeleteMasterDetail(string sMasterTable, string sDetailTable)
        {
            if (!string.IsNullOrEmpty(sMasterTable) && !string.IsNullOrEmpty(sDetailTable))
            {
                this.Project.DeleteMasterDetail(sMasterTable, sDetailTable);
            }
            return true;
        }
        public bool DeleteMasterDetailRelation(string sMasterTable, string sDetailTable, string sMasterField, string sDetailField)
        {
            if (!string.IsNullOrEmpty(sMasterTable) && !string.IsNullOrEmpty(sDetailTable) && !string.IsNullOrEmpty(sMasterField) && !string.IsNullOrEmpty(sDetailField) && this.Project.MasterDetailExist(sMasterTable, sDetailTable))
            {
                this.Project.MasterDetailItem(sMasterTable, sDetailTable).DeleteRelation(sMasterField, sDetailField);
            }
            return true;
        }
        /// <summary>
        /// Scripts are keyed by all six strings together. The code is stored only when AddScript
        /// returns true; otherwise nothing is stored and false is returned.
        /// </summary>
        public bool AddCustomScript(string sScriptType, string sCodeType, string sName, string sCtrlID, string sL1Key, string sL2Key, string sCode)
        {
            if (this.Project.AddScript(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key))
            {
                AGPCustomScript script = this.Project.ScriptItem(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key);
                script.ScriptCode = sCode;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns an empty string, not null, when no script has this key.
        /// </summary>
        public string GetCustomScript(string sScriptType, string sCodeType, string sName, string sCtrlID, string sL1Key, string sL2Key)
        {
            if (this.Project.ScriptExist(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key))
            {
                AGPCustomScript script = this.Project.ScriptItem(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key);
                return script.ScriptCode;
            }
            return string.Empty;
        }
        /// <summary>
        /// Changes only existing scripts and never creates one, unlike AddCustomScript.
        /// </summary>
        public bool UpdateCustomScript(string sScriptType, string sCodeType, string sName, string sCtrlID, string sL1Key, string sL2Key, string sCode)
        {
            if (this.Project.ScriptExist(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key))
            {
                AGPCustomScript script = this.Project.ScriptItem(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key);
                script.ScriptCode = sCode;
                return true;
            }
            return false;
        }
        public bool DeleteCustomScript(string sScriptType, string sCodeType, string sName, string sCtrlID, string sL1Key, string sL2Key)
        {
            return this.Project.DeleteScript(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key);
        }
        /// <summary>
        /// Reads code from the project's CodeBase, which is separate from the custom scripts above.
        /// </summary>
        public string LoadCodeBase(string sScriptType, string sCodeType, string sName)
        {
            return this.Project.CodeBase.CodeSource(sScriptType, sCodeType, sName);
        }
        public bool CodeBaseExist(string sScriptType, string sCodeType, string sName)
        {
            return this.Project.CodeBase.CodeExist(sScriptType, sCodeType, sName);
        }
        /// <summary>
        /// Same result as GetCustomScript, but it checks ScriptItem's result for null instead of
        /// calling ScriptExist first.
        /// </summary>
        public string LoadCustomScriptCode(string sScriptType, string sCodeType, string sName, string sCtrlID, string sL1Key, string sL2Key)
        {
            AGPCustomScript script = this.Project.ScriptItem(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key);
            if (script != null)
            {
                return script.ScriptCode;
            }
            return string.Empty;
        }
        /// <summary>
        /// Loads the single main database. Problems are reported through ProjErr and an early
        /// return, not through exceptions. Default extensions, menus and table checks run only
        /// after the load succeeds.
        /// </summary>
        public void LoadDB(string sDbName, string sDbType, string sPath, string sPhyPath, bool bUseServerMapPath, string sConnStr, string sSchema, string sHost, string sPort, string sUID, string sPwd, string sSID, string sMethod, string sUrl, string sEncoding, string sSslCaCert, string sSslCert, string sSslCipherList, string sSslKey, string sSslMode)
        {
            if (this.DBCnt != 0)
            {
                this.Project.ProjErr = "Database already loaded.";
                return;
            }
            string dbName = string.Empty;
            // Type names are compared case-insensitively. MySQL, PostgreSQL and Oracle require
            // sDbName, while Access and SQLite require the physical path instead.
            switch (sDbType.ToUpperInvariant())
            {
                case "MYSQL":
                case "POSTGRESQL":
                case "ORACLE":
                    if (string.IsNullOrEmpty(sDbName))
                    {
                        this.Project.ProjErr = "Invalid DBName specified.";
                        return;
                    }
                    break;
                case "ACCESS":
                    if (string.IsNullOrEmpty(sPhyPath))
                    {
                        this.Project.ProjErr = "Invalid database path.";
                        return;
                    }
                    // Access and SQLite take their database name from the physical file path, not
                    // from sDbName.
                    dbName = common.GetFileNameWithoutExtension(sPhyPath);
                    break;
                case "SQLITE":
                    if (string.IsNullOrEmpty(sPhyPath))
                    {
                        this.Project.ProjErr = "Invalid database path.";
                        return;
                    }
                    dbName = common.GetFileNameWithoutExtension(sPhyPath);
                    break;
                case "ODBC":
                    {
                        dbName = string.IsNullOrEmpty(sDbName) ? "ODBC" : sDbName;
                        if (string.IsNullOrEmpty(sConnStr))
                        {
                            // A connection string the caller supplies is kept. Otherwise one is
                            // built from the DSN name, user ID and password.
                            sConnStr = "dsn=" + sDbName + ";uid=" + sUID + ";pwd=" + sPwd;
                        }
                        break;
                    }
                default:
                    {
                        // Any other type uses sDbName, or "DB" when that is empty.
                        dbName = string.IsNullOrEmpty(sDbName) ? "DB" : sDbName;
                        break;
                    }
            }
            // Bootstrap settings load before the database fields are set and before LoadDb runs.
            this.LoadBootstrapSettings();
            this.Project.DB.DBID = "DB";
            this.Project.DB.DBName = dbName;
            this.Project.DB.DBType = sDbType;
            this.Project.XMLEncoding = sEncoding;
            int loadResult = this.Project.DB.LoadDb(sDbName, sDbType, sPath, sPhyPath, bUseServerMapPath, sConnStr, sSchema, sHost, sPort, sUID, sPwd, sSID, sMethod, sUrl, sEncoding, "", "", sSslCaCert, sSslCert, sSslCipherList, sSslKey, sSslMode);
            // LoadDb returns 0 on success. On failure DBID and DBName are cleared, so DBCnt is 0
            // again and another LoadDB call is accepted. Any error LoadDb already wrote to ProjErr
            // is kept in place of the generic message.
            if (loadResult != 0)
            {
                this.Project.DB.DBID = "";
                this.Project.DB.DBName = "";
                if (string.IsNullOrEmpty(this.Project.ProjErr))
                {
                    this.Project.ProjErr = "Load Database failed.";
                }
                return;
            }
            // These run only after a successful load: default extensions, then the menu sync, then
            // the table check. ProjErr is cleared last to mark success.
            this.LoadDefaultExtensions();
            this.SyncMenu();
            this.CheckTblVar(false);
            this.Project.ProjErr = string.Empty;
        }
        /// <summary>
        /// Adds a linked database under a variable name derived from sDbName and returns that name,
        /// or an empty string on any failure. The details are left in ProjErr.
        /// </summary>
        public string LoadLinkDB(string sDbName, string sDbType, string sPath, string sPhyPath, bool bDBUseServerMapPath, string sConnStr, string sSchema, string sHost, string sPort, string sUID, string sPwd, string sSID, string sMethod, string sUrl, string sEncoding, string sSslCaCert = "", string sSslCert = "", string sSslCipherList = "", string sSslKey = "", string sSslMode = "")
        {
            this.Project.ProjErr = string.Empty;
            string dbVar = sDbName;
            // Everything from the first dot on is dropped: "sales.db" gives "sales" and "a.b.c"
            // gives "a". The result then passes through strfieldName and GetDBID.
            if (dbVar.IndexOf(".") >= 0)
            {
                dbVar = dbVar.Substring(0, dbVar.IndexOf("."));
            }
            dbVar = AGPVars.strfieldName(dbVar, string.Empty);
            dbVar = this.GetDBID(dbVar);
            this.Project.AddLinkDb(dbVar);
            // ProjErr was cleared at the start, so any text here came from AddLinkDb. It is
            // replaced with a message naming the link variable.
            if (!string.IsNullOrEmpty(this.Project.ProjErr))
            {
                this.Project.ProjErr = "Add link database " + dbVar + " failed";
                return string.Empty;
            }
            AGPLinkDatabase linkDb = this.Project.LinkDBItem(dbVar);
            linkDb.DBName = sDbName;
            linkDb.DBVar = dbVar;
            // Only the exact string "ODBC" matches here, whereas LoadDB compares
            // case-insensitively. The connection string is always rebuilt, even when one was
            // passed in. DBName was already stored above, so with an empty sDbName the link's
            // DBName stays empty while the DSN used is "ODBC".
            if (sDbType == "ODBC")
            {
                if (string.IsNullOrEmpty(sDbName))
                {
                    sDbName = "ODBC";
                }
                sConnStr = "dsn=" + sDbName + ";uid=" + sUID + ";pwd=" + sPwd;
            }
            // Loads into a temporary AGPDatabase and copies its properties into the link entry
            // only on success. On failure the link entry added above is deleted, so a failed call
            // leaves no linked database behind.
            AGPDatabase tempDb = new AGPDatabase();
            int loadResult = tempDb.LoadDb(sDbName, sDbType, sPath, sPhyPath, bDBUseServerMapPath, sConnStr, sSchema, sHost, sPort, sUID, sPwd, sSID, sMethod, sUrl, sEncoding, "@", "@", sSslCaCert, sSslCert, sSslCipherList, sSslKey, sSslMode);
            if (loadResult == 0)
            {
                this.CopyLinkDBPrps(tempDb, ref linkDb);
            }
            else
            {
                if (string.IsNullOrEmpty(this.Project.ProjErr))
                {
                    this.Project.ProjErr = "Load link database " + dbVar + " failed";
                }
                this.Project.DeleteLinkDb(dbVar);
            }
            // Success is judged only by LoadDb's result: 0 returns the link variable name,
            // anything else returns an empty string.
            return (loadResult == 0) ? dbVar : string.Empty;
        }
    }
}
