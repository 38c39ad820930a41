/*
 * Writes the generator's non-page output files and queues table page scripts. CreateConfigFile
 * builds an XML configuration that lists the project and each loaded table with its user-level
 * string. CreateLangFile reads a language template and rebuilds its project section from attribute
 * names listed in the registry. It takes phrases from Project.Language or from reflected property
 * values, then saves XML or passes the document to SaveLangToJson, which walks the tree through
 * LangPhraseToJson and SaveLangNodeToJson. The locale, copy and table-script methods share one
 * pattern: a test run only registers an item in a control list, and a real run generates only
 * where that item's ItemGen allows it.
 */
#pragma warning disable 1591

namespace ProjectGeneration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.Xml;
    using Newtonsoft.Json;

    public partial class ProjectGenerator
    {
#region CreateConfigFile generate the config.xml	file

        /// <summary>
        /// Builds the configuration XML and saves it to outfile. Returns false only when outfile is
        /// null or empty. On a non-empty path it returns true after doc.Save, and exceptions from
        /// Save are not caught here.
        /// </summary>
        private bool CreateConfigFile(string outfile)
        {
            if (!string.IsNullOrEmpty(outfile)) {
                // xml document
                XmlDocument doc = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                XmlElement root = doc.DocumentElement;
                // The new document has no root yet, so root is null and InsertBefore with a null
                // reference node appends the declaration as the first child. The configuration
                // element appended next then follows it.
                doc.InsertBefore(xmldecl, root);
                // configuration root element
                XmlElement e = doc.CreateElement(string.Empty, "configuration", string.Empty);
                // The date attribute is built from separate DateTime.Now reads of year, month and
                // day, passed through common.ZeroPad with widths 4, 2 and 2 and joined with
                // slashes.
                e.SetAttribute("date", common.ZeroPad(System.DateTime.Now.Year, 4) + "/" + common.ZeroPad(System.DateTime.Now.Month, 2) + "/" + common.ZeroPad(System.DateTime.Now.Day, 2));
                e.SetAttribute("author", "Example Software Inc.");
                doc.AppendChild(e);
                // project attribute
                string prjid = Project.ProjID;
                string relProj = Project.AppRelatedProject;
                string relPrjid = string.Empty;
                // The related project id is read only when the path is set, the file exists, it
                // loads, and its root element is named project in any letter case. Any load or
                // parse exception is swallowed, relPrjid stays empty and the relatedid attribute
                // below is left off.
                if (!string.IsNullOrEmpty(relProj)) {
                    if (File.Exists(relProj)) {
                        XmlDocument xmldocRelated = new XmlDocument();
                        try {
                            xmldocRelated.Load(relProj);
                            XmlElement rootRelated = xmldocRelated.DocumentElement;
                            if (rootRelated.Name?.ToLowerInvariant() == "project")
                                relPrjid = common.GetNodeAtt(rootRelated, "ProjID");
                        } catch (Exception) {
                        }
                    }
                }

                XmlElement prj = doc.CreateElement(string.Empty, "project", string.Empty);
                prj.SetAttribute("id", prjid);
                prj.SetAttribute("file", AGPVars.ProjectFileName);
                prj.SetAttribute("name", Project.ProjVar);
                prj.SetAttribute("product", AGPVars.ProductName);
                prj.SetAttribute("version", AGPVars.ProductVersion);
                // get time (e.g. 2007/8/29 11:27:55)
                string datetime = common.ZeroPad(System.DateTime.Now.Year, 4) + "/" + common.ZeroPad(System.DateTime.Now.Month, 2) + "/" + common.ZeroPad(System.DateTime.Now.Day, 2) + " " + common.ZeroPad(System.DateTime.Now.Hour, 2) + ":" + common.ZeroPad(System.DateTime.Now.Minute, 2) + ":" + common.ZeroPad(System.DateTime.Now.Second, 2);
                prj.SetAttribute("datetime", datetime);
                // languagefolder holds the folder that GetFolderByID resolves for the "_language"
                // id, the same lookup used for other folder ids in this class.
                prj.SetAttribute("languagefolder", GetFolderByID("_language", null, null));
                // search user security string
                string usersec = Project.DB.SecDefault;
                // userlevel is a semicolon-separated list of entries. An anonymous entry with id
                // -2 and value 0 is put in front of the project's default security string, so an
                // empty SecDefault yields just that entry followed by a trailing semicolon.
                usersec = "-2,\"Anonymous\",0;" + usersec; // add anonymous
                prj.SetAttribute("userlevel", usersec);
                if (!string.IsNullOrEmpty(relPrjid))
                    prj.SetAttribute("relatedid", relPrjid);
                e.AppendChild(prj);
                // Writes one table element per table with TblLoaded set, in _Tables order, nested
                // under the project element. Unloaded tables leave no trace in the file.
                foreach (AGPTable dbTbl in Project.DB._Tables) {
                    if (dbTbl.TblLoaded) {
                        XmlElement x = doc.CreateElement(string.Empty, "table", string.Empty);
                        x.SetAttribute("id", dbTbl.TblVar);
                        x.SetAttribute("name", dbTbl.TblName);
                        x.SetAttribute("caption", dbTbl.TblCaption);
                        string tblsec = dbTbl.TblSecurity;
                        // Uses the same anonymous prefix as the project, but the third value is
                        // the table's own TblAnonymous as Convert.ToString renders it, so each
                        // table can give anonymous users a different level.
                        tblsec = "-2,\"Anonymous\"," + Convert.ToString(dbTbl.TblAnonymous) + ";" + tblsec; // add anonymous
                        x.SetAttribute("userlevel", tblsec);
                        x.SetAttribute("priv", dbTbl.TblUserLevelPriv ? "1" : "0");
                        prj.AppendChild(x);
                    }
                }

                // save doc
                doc.Save(outfile);
                return true;
            }

            return false;
        }

#endregion CreateConfigFile generate the config.xml	file

#region CreateLangFile generate the project language file

        /// <summary>
        /// Rebuilds a language template into a per-project language file. Returns false when infile
        /// is missing, when the control list item has ItemGen off, or when building or saving
        /// throws; a test run only registers the item. Phrases come from Project.Language when
        /// IsMultiLanguage is set. Otherwise, or when it has none, they come from a public property
        /// of the same name on the project, menu, table, chart or field object.
        /// </summary>
        private bool CreateLangFile(string ItemId, string ItemMsg, string ItemRemark, string infile, string outfolder, string outfile, bool testrun, bool IsMultiLanguage, bool UseJson)
        {
            if (string.IsNullOrEmpty(infile))
                return false;
            if (!File.Exists(infile))
                return false;
            string fileName = outfile;
            // dest is worked out before the test-run branch but only used by the real run; OutDSN
            // also receives testrun.
            string dest = OutDSN(outfolder, fileName, testrun);
            if (testrun) {
                // In a test run the item is registered under fileName with header/footer off, and
                // nothing is read or written. The later real run looks this item up by ItemId.
                Project.ControlList.Add(ItemId, fileName, true, ItemRemark);
                Project.ControlList.Item(ItemId).ItemHasHeaderFooter = false;
                return true;
            }

            bool success = true;
            // An item absent from the control list counts as selected. A present item generates
            // only when its ItemGen is true; otherwise the method returns false without touching
            // the output.
            if (Project.ControlList.ItemExist(ItemId))
                success = Project.ControlList.Item(ItemId).ItemGen;
            if (success) {
                AGPVars.STATUS.SendMessage(ItemMsg + "\r\n");
                XmlDocument xmldoc = null;
                try {
                    #region load the template and remove unnecessary elements/tags
                    xmldoc = new XmlDocument();
                    xmldoc.Load(infile);
                    XmlElement root = xmldoc.DocumentElement;
                    // isoLCID is the language id that Project.Language maps from the template's
                    // file name. Every later phrase lookup passes it, so the template file name
                    // selects which translation is pulled in.
                    string isoLCID = Project.Language.GetFileId(common.GetFileName(infile));
                    // Unlike the config file, the date parts here are not zero-padded.
                    root.SetAttribute("date", System.DateTime.Now.Year.ToString() + "/" + System.DateTime.Now.Month.ToString() + "/" + System.DateTime.Now.Day.ToString());
                    // Global locale and phrase ids are lowercased in place. Phrase imageurl values
                    // also have their {category} placeholders resolved by ConvertImageUrl.
                    XmlNodeList globallocale = xmldoc.SelectNodes("//global/locale");
                    foreach (XmlNode xn1 in globallocale) {
                        var id = common.GetNodeAtt(xn1, "id");
                        ((XmlElement)xn1).SetAttribute("id", id.ToLowerInvariant());
                    }

                    XmlNodeList globalphrase = xmldoc.SelectNodes("//global/phrase");
                    foreach (XmlNode xn1 in globalphrase) {
                        var id = common.GetNodeAtt(xn1, "id");
                        ((XmlElement)xn1).SetAttribute("id", id.ToLowerInvariant());
                        var imageurl = common.GetNodeAtt(xn1, "imageurl");
                        if (!string.IsNullOrEmpty(imageurl)) {
                            imageurl = ConvertImageUrl(imageurl);
                            ((XmlElement)xn1).SetAttribute("imageurl", imageurl);
                        }
                    }

                    // Every project element anywhere in the template is dropped, and one empty
                    // project element is appended to the root. All project, menu and table phrases
                    // below are generated fresh into it.
                    XmlNodeList projectphrase = xmldoc.SelectNodes("//project");
                    foreach (XmlNode xn1 in projectphrase) // remove phrases under project
                        xn1.ParentNode.RemoveChild(xn1);
                    XmlNode rootProject = xmldoc.CreateElement("project");
                    root.AppendChild(rootProject);
                    #endregion load the template and remove unnecessary elements/tags
                    #region generate project section
                    // The attribute names to emit are a comma-separated list in the current user's
                    // registry settings, and an empty or missing value skips the whole project
                    // section. Each name is trimmed, so "A, B" yields A and B, and each is written
                    // as a phrase id in lower case.
                    string attlist = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "LanguageProjectAttributes");
                    if (!string.IsNullOrEmpty(attlist)) {
#pragma warning disable SA1011 // Closing square brackets should be spaced correctly
                        string[] attarr = attlist.Split(new char[] { ',' });
#pragma warning restore SA1011 // Closing square brackets should be spaced correctly
                        foreach (string attname in attarr) {
                            string attstr = attname.Trim();
                            string attvalue = string.Empty;
                            if (IsMultiLanguage)
                                attvalue = Project.Language.GetProjectPhrase(isoLCID, attstr);
                            if (string.IsNullOrEmpty(attvalue)) { // no phrase define in xml, retrieve from project
                                // GetProperty matches the name exactly, as a public instance
                                // property. A name with no matching property, or a property whose
                                // value is null or renders empty, produces no phrase element.
                                System.Reflection.PropertyInfo p = AGPVars.PROJ.GetType().GetProperty(attstr);
                                if (p != null)
                                    attvalue = p.GetValue(AGPVars.PROJ, null)?.ToString() ?? string.Empty;
                            }

                            if (!string.IsNullOrEmpty(attvalue)) {
                                XmlNode xn_item = xmldoc.CreateElement("phrase"); // phrase
                                rootProject.AppendChild(xn_item);
                                ((XmlElement)xn_item).SetAttribute("id", attstr.ToLowerInvariant()); // convert to lower case
                                ((XmlElement)xn_item).SetAttribute("value", attvalue);
                            }
                        }
                    }

                    #endregion generate project section

                    #region generate menu section
                    attlist = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "LanguageMenuAttributes");
                    if (!string.IsNullOrEmpty(attlist)) {
#pragma warning disable SA1011 // Closing square brackets should be spaced correctly
                        string[] attarr = attlist.Split(new char[] { ',' });
#pragma warning restore SA1011 // Closing square brackets should be spaced correctly
                        // Menus are indexed from 1 to MenuCount. Each menu gets a menu element
                        // even when none of its attributes produce a value, so empty menu elements
                        // can appear.
                        for (int i = 1; i <= Project.MenuCount; i++) {
                            AGPMenu objMenu = Project.MenuItem(i);
                            XmlNode xn_menu = xmldoc.CreateElement("menu");
                            ((XmlElement)xn_menu).SetAttribute("id", objMenu.MenuId.ToString());
                            rootProject.AppendChild(xn_menu);
                            foreach (string attname in attarr) {
                                string attstr = attname.Trim();
                                string attvalue = string.Empty;
                                if (IsMultiLanguage)
                                    attvalue = Project.Language.GetMenuPhrase(isoLCID, objMenu.MenuId.ToString(), attstr);
                                if (string.IsNullOrEmpty(attvalue)) { // no phrase define in xml, retrieve from menu
                                    System.Reflection.PropertyInfo p = objMenu.GetType().GetProperty(attstr);
                                    if (p != null)
                                        attvalue = p.GetValue(objMenu, null)?.ToString() ?? string.Empty;
                                }

                                if (!string.IsNullOrEmpty(attvalue)) {
                                    XmlNode xn_item = xmldoc.CreateElement("phrase"); // phrase
                                    xn_menu.AppendChild(xn_item);
                                    ((XmlElement)xn_item).SetAttribute("id", attstr.ToLowerInvariant()); // convert to lower case
                                    ((XmlElement)xn_item).SetAttribute("value", attvalue);
                                }
                            }
                        }
                    }

                    #endregion generate menu section

                    #region generate table section
                    attlist = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "LanguageTableAttributes");
                    string attlistField = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "LanguageFieldAttributes");
                    string attlistChart = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "LanguageChartAttributes");
                    // The table attribute list gates the whole table section. When
                    // LanguageTableAttributes is empty, no table, chart or field phrases are
                    // written, even if the chart and field lists are set.
                    if (!string.IsNullOrEmpty(attlist)) {
#pragma warning disable SA1011 // Closing square brackets should be spaced correctly
                        string[] attarr = attlist.Split(new char[] { ',' });
#pragma warning restore SA1011 // Closing square brackets should be spaced correctly
                        foreach (AGPTable objTbl in Project.DB._Tables) {
                            if (!objTbl.TblLoaded) // table not generated
                                continue;
                            XmlNode xn_tbl = xmldoc.CreateElement("table");
                            ((XmlElement)xn_tbl).SetAttribute("id", objTbl.TblVar.ToLowerInvariant());
                            rootProject.AppendChild(xn_tbl);
                            foreach (string attname in attarr) {
                                string attstr = attname.Trim();
                                string attvalue = string.Empty;
                                // The name tblpagecaptions is matched case-insensitively and
                                // expands into numbered phrases instead of reading a property.
                                // TblPageCaptions "A||B" splits, dropping the empty entry, into
                                // two captions that become tblpagecaption1 = A and tblpagecaption2
                                // = B.
                                if (attstr.ToLowerInvariant() == "tblpagecaptions") {
                                    if (!string.IsNullOrEmpty(objTbl.TblPageCaptions)) {
                                        string[] captions = objTbl.TblPageCaptions.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                                        for (int i = 0; i < captions.Length; i++) {
                                            string cap_att = "TblPageCaption" + Convert.ToString(i + 1);
                                            attvalue = string.Empty;
                                            if (IsMultiLanguage)
                                                attvalue = Project.Language.GetTablePhrase(isoLCID, objTbl.TblName, cap_att);
                                            if (string.IsNullOrEmpty(attvalue)) { // no phrase define in xml, retrieve from table
                                                attvalue = AGPVars.doublequote(captions[i]);
                                            }

                                            if (!string.IsNullOrEmpty(attvalue)) {
                                                XmlNode xn_item = xmldoc.CreateElement("phrase"); // phrase
                                                xn_tbl.AppendChild(xn_item);
                                                ((XmlElement)xn_item).SetAttribute("id", cap_att.ToLowerInvariant()); // convert to lower case
                                                ((XmlElement)xn_item).SetAttribute("value", attvalue);
                                            }
                                        }
                                    }
                                } else {
                                    if (IsMultiLanguage)
                                        attvalue = Project.Language.GetTablePhrase(isoLCID, objTbl.TblName, attstr);
                                    if (string.IsNullOrEmpty(attvalue)) { // no phrase define in xml, retrieve from table
                                        System.Reflection.PropertyInfo p = objTbl.GetType().GetProperty(attstr);
                                        if (p != null)
                                            attvalue = p.GetValue(objTbl, null)?.ToString() ?? string.Empty;
                                    }

                                    if (!string.IsNullOrEmpty(attvalue)) {
                                        XmlNode xn_item = xmldoc.CreateElement("phrase"); // phrase
                                        xn_tbl.AppendChild(xn_item);
                                        ((XmlElement)xn_item).SetAttribute("id", attstr.ToLowerInvariant()); // convert to lower case
                                        ((XmlElement)xn_item).SetAttribute("value", attvalue);
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(attlistChart)) { // generate chart phrase
                                string[] attcharts = attlistChart.Split(new char[] { ',' });
                                // Every chart in _Charts gets a chart element whose id is its
                                // lowercased ChartVar. Chart phrases are looked up by table name,
                                // chart name and attribute name, and charts are appended to the
                                // table element before its fields.
                                foreach (AGPChart objChart in objTbl._Charts) {
                                    XmlNode xn_chart = xmldoc.CreateElement("chart");
                                    ((XmlElement)xn_chart).SetAttribute("id", objChart.ChartVar.ToLowerInvariant());
                                    xn_tbl.AppendChild(xn_chart);
                                    foreach (string attname in attcharts) {
                                        string attstr = attname.Trim();
                                        string attvalue = string.Empty;
                                        if (IsMultiLanguage)
                                            attvalue = Project.Language.GetChartPhrase(isoLCID, objTbl.TblName, objChart.ChartName, attstr);
                                        if (string.IsNullOrEmpty(attvalue)) { // no phrase define in xml, retrieve from table
                                            System.Reflection.PropertyInfo p = objChart.GetType().GetProperty(attstr);
                                            if (p != null)
                                                attvalue = p.GetValue(objChart, null)?.ToString() ?? string.Empty;
                                        }

                                        if (!string.IsNullOrEmpty(attvalue)) {
                                            XmlNode xn_item2 = xmldoc.CreateElement("phrase"); // phrase
                                            xn_chart.AppendChild(xn_item2);
                                            ((XmlElement)xn_item2).SetAttribute("id", attstr.ToLowerInvariant()); // convert to lower case
                                            ((XmlElement)xn_item2).SetAttribute("value", attvalue);
                                        }
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(attlistField)) {
#pragma warning disable SA1011 // Closing square brackets should be spaced correctly
                                string[] attarrField = attlistField.Split(new char[] { ',' });
#pragma warning restore SA1011 // Closing square brackets should be spaced correctly
                                foreach (AGPField objField in objTbl._Fields) {
                                    XmlNode xn_field = xmldoc.CreateElement("field");
                                    ((XmlElement)xn_field).SetAttribute("id", objField.FldParm.ToLowerInvariant()); // convert to lower case
                                    xn_tbl.AppendChild(xn_field);
                                    foreach (string attname in attarrField) {
                                        string attstr = attname.Trim();
                                        string attvalue = string.Empty;
                                        string attvalueTagValues = string.Empty;
                                        // fldtagvalues expands the field's pipe-separated
                                        // value,caption pairs: "1,Yes|2,No" gives pairs (1, Yes)
                                        // and (2, No). An entry with fewer than two comma parts is
                                        // skipped but still uses up its index, so numbers can have
                                        // gaps, and parts after the second are ignored.
                                        if (attstr.ToLowerInvariant() == "fldtagvalues") { // fldTagValues (pairs)
                                            if (!string.IsNullOrEmpty(objField.FldTagValues)) {
                                                string[] TagValueArr = objField.FldTagValues.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                                                for (int i = 0; i < TagValueArr.Length; i++) {
                                                    string[] TagValues = TagValueArr[i].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                                    if (TagValues.Length < 2)
                                                        continue;
                                                    // JSON mode collects all pairs into one array
                                                    // string. The example gives [["1","Yes"],["2","No"]]
                                                    // after AGPVars.doublequote on each part, with each
                                                    // caption replaced by any FldTagCaption{n}
                                                    // translation. XML mode instead writes separate
                                                    // fldtagvalue{n} and fldtagcaption{n} phrases.
                                                    if (UseJson) { // use JSON
                                                        string attname2 = "FldTagCaption" + Convert.ToString(i + 1);
                                                        if (!string.IsNullOrEmpty(attvalueTagValues))
                                                            attvalueTagValues += ",";
                                                        string attvalue0 = AGPVars.doublequote(TagValues[0]);
                                                        attvalue = string.Empty;
                                                        if (IsMultiLanguage)
                                                            attvalue = Project.Language.GetFieldPhrase(isoLCID, objTbl.TblName, objField.FldName, attname2);
                                                        if (string.IsNullOrEmpty(attvalue))
                                                            attvalue = AGPVars.doublequote(TagValues[1]);
                                                        attvalueTagValues += "[\"" + attvalue0 + "\",\"" + attvalue + "\"]";
                                                    } else { // use XMl
                                                        string attname2 = "FldTagValue" + Convert.ToString(i + 1);
                                                        attvalue = AGPVars.doublequote(TagValues[0]);
                                                        XmlNode xn_value = xmldoc.CreateElement("phrase"); // phrase
                                                        xn_field.AppendChild(xn_value);
                                                        ((XmlElement)xn_value).SetAttribute("id", attname2.ToLowerInvariant()); // convert to lower case
                                                        ((XmlElement)xn_value).SetAttribute("value", attvalue);
                                                        attname2 = "FldTagCaption" + Convert.ToString(i + 1);
                                                        attvalue = string.Empty;
                                                        if (IsMultiLanguage)
                                                            attvalue = Project.Language.GetFieldPhrase(isoLCID, objTbl.TblName, objField.FldName, attname2);
                                                        if (string.IsNullOrEmpty(attvalue))
                                                            attvalue = AGPVars.doublequote(TagValues[1]);
                                                        XmlNode xn_caption = xmldoc.CreateElement("phrase"); // phrase
                                                        xn_field.AppendChild(xn_caption);
                                                        ((XmlElement)xn_caption).SetAttribute("id", attname2.ToLowerInvariant()); // convert to lower case
                                                        ((XmlElement)xn_caption).SetAttribute("value", attvalue);
                                                    }
                                                } // end for

                                                // The combined array is stored as one phrase whose
                                                // id, FldTagValues, SaveLangToJson later turns into
                                                // the tagValues key.
                                                if (UseJson && !string.IsNullOrEmpty(attvalueTagValues)) {
                                                    attvalueTagValues = "[" + attvalueTagValues + "]";
                                                    XmlNode xn_tagvalues = xmldoc.CreateElement("phrase"); // phrase
                                                    xn_field.AppendChild(xn_tagvalues);
                                                    ((XmlElement)xn_tagvalues).SetAttribute("id", "FldTagValues");
                                                    ((XmlElement)xn_tagvalues).SetAttribute("value", attvalueTagValues);
                                                }
                                            }
                                        } else {
                                            if (IsMultiLanguage)
                                                attvalue = Project.Language.GetFieldPhrase(isoLCID, objTbl.TblName, objField.FldName, attstr);
                                            if (string.IsNullOrEmpty(attvalue)) { // no phrase define in xml, retrieve from table
                                                System.Reflection.PropertyInfo p = objField.GetType().GetProperty(attstr);
                                                if (p != null)
                                                    attvalue = p.GetValue(objField, null)?.ToString() ?? string.Empty;
                                            }

                                            if (!string.IsNullOrEmpty(attvalue)) {
                                                XmlNode xn_item2 = xmldoc.CreateElement("phrase"); // phrase
                                                xn_field.AppendChild(xn_item2);
                                                ((XmlElement)xn_item2).SetAttribute("id", attstr.ToLowerInvariant()); // convert to lower case
                                                ((XmlElement)xn_item2).SetAttribute("value", attvalue);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    #endregion generate table section

                    #region save

                    // force create folders before save
                    common.ForceFolder(Path.GetDirectoryName(dest));
                    // The destination folder is created first. The JSON branch writes its own text
                    // file from the built document and reports failures through Project.ProjErr
                    // instead of throwing, so this method still returns true in that case.
                    if (UseJson) {
                        SaveLangToJson(dest, xmldoc);
                    } else {
                        xmldoc.Save(dest);
                    }

                    // Progress advances only after a successful save. The catch below reports the
                    // error to the status window with its flag set and returns false, skipping the
                    // progress step.
                    UpdateProgress();
                } // end of try
                  #endregion save

                catch (Exception e) {
                    AGPVars.STATUS.SendMessage("Create language file " + outfile + " failed: " + e.Message + "\r\n", true);
                    return false;
                } finally {
                    xmldoc = null;
                }
            } // end of if success
            return success;
        }

        /// <summary>
        /// Writes the language document as one JSON object, but only when the root element is named
        /// ew-language in any letter case; any other root writes nothing. Fragments are collected
        /// in objStream and joined once, so nothing reaches the file until the whole tree has been
        /// walked. The layout is: root attributes with "__" names, global phrases as top-level
        /// keys, then the "project", "__menu" and "__tables" objects.
        /// </summary>
        private void SaveLangToJson(string langFile, XmlDocument xmldoc)
        {
            try {
                var objStream = new List<string>();
                XmlElement xmlRoot = xmldoc.DocumentElement;
                if (xmlRoot.Name.ToLowerInvariant() == "ew-language") {
                    objStream.Add("{ ");
                    // Root attributes open the object, so each global phrase is written after a ",
                    // " separator.
                    SaveLangNodeToJson(ref objStream, xmlRoot, true);
                    XmlNodeList xn = xmlRoot.SelectNodes("global/phrase");
                    int i = 0;
                    foreach (XmlNode phrase in xn) {
                        string txt = LangPhraseToJson(phrase);
                        if (!string.IsNullOrEmpty(txt)) {
                            objStream.Add(", ");
                            objStream.Add(txt);
                        }
                    } // end foreach

                    // Only phrase children of project go into the project object. A separator
                    // precedes each written phrase except the first, and LangPhraseToJson skips
                    // phrases with an empty id or value.
                    xn = xmlRoot.SelectNodes("project/phrase");
                    objStream.Add(",\r\n");
                    objStream.Add("\"project\": {");
                    i = 0;
                    foreach (XmlNode phrase in xn) {
                        string txt = LangPhraseToJson(phrase);
                        if (!string.IsNullOrEmpty(txt)) {
                            if (i > 0)
                                objStream.Add(", ");
                            i++;
                            objStream.Add(txt);
                        }
                    } // end foreach
                    objStream.Add("},\r\n");
                    xn = xmlRoot.SelectNodes("project/menu");
                    objStream.Add("\"__menu\": {"); // append an "_" to avoid reserved keyword
                    i = 0;
                    // Each menu contributes one key: its id mapped to the value of its first
                    // phrase child, which is the first listed menu attribute that produced a
                    // value. A menu id starting with a digit gets a leading underscore, so 12
                    // becomes _12; menus without a phrase or id are left out.
                    foreach (XmlNode menu in xn) {
                        var id = common.GetNodeAtt(menu, "id");
                        XmlNode menuphrase = menu.SelectSingleNode("phrase"); // src phrase
                        if (menuphrase != null) {
                            var value = common.GetNodeAtt(menuphrase, "value");
                            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(value)) {
                                if (Regex.IsMatch(id.Substring(0, 1), "[0-9]")) // begin with a digit
                                    id = "_" + id;
                                if (i > 0)
                                    objStream.Add(", ");
                                i++;
                                objStream.Add("\"" + AGPVars.JsEncode2(id) + "\": \"" + AGPVars.JsEncode2(value) + "\"");
                            }
                        }
                    } // end foreach
                    objStream.Add("},\r\n");
                    xn = xmlRoot.SelectNodes("project/table");
                    objStream.Add("\"__tables\": {"); // append an "_" to avoid reserved keyword
                    i = 0;
                    // Every table element is written, even one with no phrases. i is incremented
                    // before the closing line below, so i < xn.Count is false only for the last
                    // table, which is left without a trailing comma.
                    foreach (XmlNode t in xn) {
                        var id = common.GetNodeAtt(t, "id");
                        i++;
                        objStream.Add("\"" + AGPVars.JsEncode2(id) + "\": {");
                        // The caption comes from the table's first phrase child, which is the
                        // first table attribute or page caption generated for it. Chart elements
                        // are not written to JSON.
                        XmlNode xsrc = t.SelectSingleNode("phrase"); // src phrase
                        if (xsrc != null) {
                            var value = common.GetNodeAtt(xsrc, "value");
                            if (!string.IsNullOrEmpty(value))
                                objStream.Add("\"caption\": \"" + AGPVars.JsEncode2(value) + "\", ");
                        }

                        // Each table object always has a fields member, which is empty when no
                        // field phrase qualifies.
                        objStream.Add("\"fields\": {");
                        XmlNodeList xsrcF = t.SelectNodes("field");
                        int j = 0;
                        foreach (XmlNode f in xsrcF) {
                            var name = common.GetNodeAtt(f, "id");
                            XmlNodeList phraseList = f.SelectNodes("phrase");
                            string phrases = string.Empty;
                            foreach (XmlNode xsrcPhrase in phraseList) {
                                string phraseId = common.GetNodeAtt(xsrcPhrase, "id");
                                string phraseValue = common.GetNodeAtt(xsrcPhrase, "value");
                                string phraseName = string.Empty;
                                if (!string.IsNullOrEmpty(phraseId) && !string.IsNullOrEmpty(phraseValue)) {
                                    // Only phrase ids longer than three characters that start with
                                    // fld are kept. The prefix is cut and the next letter
                                    // lowercased, so fldcaption becomes caption and FldTagValues
                                    // becomes tagValues. The value is JS-encoded, and the
                                    // shortened name is written as is.
                                    if (phraseId.Length > 3 && phraseId.ToLowerInvariant().StartsWith("fld")) {
                                        phraseName = phraseId.Substring(3);
                                        phraseName = phraseName.Substring(0, 1).ToLowerInvariant() + phraseName.Substring(1);
                                    }

                                    if (!string.IsNullOrEmpty(phraseName)) {
                                        if (!string.IsNullOrEmpty(phrases))
                                            phrases += ", ";
                                        phrases += "\"" + phraseName + "\": \"" + AGPVars.JsEncode2(phraseValue) + "\"";
                                    }
                                }
                            }

                            // A field without phrases is left out, so the separator comes before
                            // each written field but the first.
                            if (!(string.IsNullOrEmpty(phrases)))
                                objStream.Add((j++ > 0 ? ", " : string.Empty) + "\"" + AGPVars.JsEncode2(name) + "\": {" + phrases + "}");
                        }

                        objStream.Add("}"); // end of fields
                        objStream.Add("}" + (i < xn.Count ? "," : string.Empty) + "\r\n");
                    } // end foreach
                    objStream.Add("}\r\n"); // end of __tables
                    objStream.Add("}\r\n");

                    // save to file
                    using (var sfile = new StreamWriter(langFile, false, System.Text.Encoding.UTF8)) {
                        // The StreamWriter overwrites langFile, since append is false, and writes
                        // UTF-8 as Encoding.UTF8 defines it, which includes a byte order mark.
                        sfile.Write(string.Join(string.Empty, objStream.ToArray()));
                    }
                } // end if
            } catch (Exception e) {
                // Any exception while walking or writing is stored in Project.ProjErr and not
                // rethrown, so the caller sees no failure directly.
                Project.ProjErr = e.Message;
            }
        }

        /// <summary>
        /// Writes each attribute of node as a JSON member, with a trailing comma on every one but
        /// the last. count is taken first so the last attribute can be told apart. With isRoot set,
        /// names get a "__" prefix, so a root date attribute becomes "__date".
        /// </summary>
        private void SaveLangNodeToJson(ref List<string> objStream, XmlNode node, bool isRoot = false)
        {
            // output node attributes
            int count = node.Attributes.Count;
            int k = 0;
            foreach (XmlAttribute attr in node.Attributes) {
                k += 1;
                bool isLast = k == count;
                SaveAttributeToJson(ref objStream, attr, isLast, false, isRoot);
            }
        }

        /// <summary>
        /// Values that are exactly "true" or "false" are written unquoted, as JSON booleans. Any
        /// other value, including "True", is JS-encoded and quoted. With valueOnly only the value
        /// is written; otherwise the member is "name":value.
        /// </summary>
        private void SaveAttributeToJson(ref List<string> objStream, XmlAttribute attr, bool isLast, bool valueOnly, bool isRoot = false)
        {
            string attrValue = attr.Value;
            if (attrValue == "true" || attrValue == "false") {
                // no double quote
            } else {
                attrValue = "\"" + AGPVars.JsEncode2(attrValue) + "\"";
            }

            if (valueOnly) {
                objStream.Add(attrValue + (isLast ? string.Empty : ","));
            } else {
                string attrName = attr.Name;
                if (isRoot)
                    attrName = "__" + attrName;
                objStream.Add("\"" + AGPVars.JsEncode2(attrName) + "\":" + attrValue + (isLast ? string.Empty : ","));
            }
        }

        /// <summary>
        /// Returns a "key": "value" member for a phrase node, or an empty string when either the id
        /// or the value is empty, which callers use to skip the phrase. An id starting with a digit
        /// gets a leading underscore, so 3d becomes _3d.
        /// </summary>
        private string LangPhraseToJson(XmlNode node)
        {
            string key = common.GetNodeAtt(node, "id");
            if (!string.IsNullOrEmpty(key) && Regex.IsMatch(key.Substring(0, 1), "[0-9]")) // begin with a digit
                key = "_" + key;
            string value = common.GetNodeAtt(node, "value");
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                return "\"" + AGPVars.JsEncode2(key) + "\": \"" + AGPVars.JsEncode2(value) + "\"";
            else
                return string.Empty;
        }

        /// <summary>
        /// Copies the named locale's JSON from the registry-configured LocaleFolder to the locale
        /// output folder, reformatted. Returns false when locale is empty or the source file is
        /// missing. The output folder is outfolder when given, otherwise the folder for the
        /// "_locale" id.
        /// </summary>
        private bool CreateLocaleFile(string locale, bool testrun, string outfolder = "")
        {
            if (string.IsNullOrEmpty(locale))
                return false;
            string srcFolder = common.LoadRegDefault("LocaleFolder");
            string basename = locale + ".json";
            string src = common.CombinePath(srcFolder, basename);
            if (!File.Exists(src))
                return false;
            string loc_folder = string.IsNullOrEmpty(outfolder) ? GetFolderByID("_locale", null, null) : outfolder;
            string dest = OutDSN(loc_folder, basename, testrun);

            // force folder
            common.ForceFolder(Path.GetDirectoryName(dest));

            // add to control list
            string ItemId = "@@locale_" + locale;
            string ItemTitle = "Create locale file";
            string ItemMsg = "Creating locale file " + basename + "...";

            // test
            if (testrun) {
                // The item is tracked as "@@locale_" plus the locale, so locale fr becomes
                // @@locale_fr, with basename as its file. A test run registers it with
                // header/footer off and writes nothing.
                Project.ControlList.Add(ItemId, basename, true, ItemTitle);
                Project.ControlList.Item(ItemId).ItemHasHeaderFooter = false;
                return true;
            }

            // run
            bool success = true;
            if (Project.ControlList.ItemExist(ItemId))
                success = Project.ControlList.Item(ItemId).ItemGen;
            if (success) {
                AGPVars.STATUS.SendMessage(ItemMsg + "\r\n");
                // The text comes from LoadLocale, not from reading src here. An existing
                // destination is deleted before File.CreateText writes the new one, and errors
                // from deleting, parsing or writing go to Project.ProjErr.
                string txtJs = LoadLocale(locale);
                try {
                    if (File.Exists(dest))
                        File.Delete(dest);
                    using (var sw = File.CreateText(dest)) {
                        // only convert to JSON format
                        // Parsing and re-serializing turns the loaded text into indented JSON. A
                        // parse failure is recorded in Project.ProjErr and not rethrown.
                        string txtJson = JsonConvert.SerializeObject(JsonConvert.DeserializeObject(txtJs), Newtonsoft.Json.Formatting.Indented); // stringify output
                        sw.Write(txtJson);
                    }
                } catch (Exception e) {
                    Project.ProjErr = e.Message;
                }
            } // end if success
            return true;
        }

#endregion CreateLangFile generate the project language file

#region ConvertImageUrl Convert the ImageUrl category to physical path

        /// <summary>
        /// Replaces each {category} placeholder in url with the folder that GetFolderByID returns
        /// for the trimmed category, so in "{incs_style}/x.png" the whole "{incs_style}" text is
        /// swapped for that folder. Replace changes every occurrence of the matched text, so a
        /// repeated placeholder is resolved at its first match and later matches find nothing left.
        /// A null or empty url is returned unchanged.
        /// </summary>
        private string ConvertImageUrl(string url)
        {
            string rurl = url;
            if (!string.IsNullOrEmpty(url)) {
                string re = @"{([^}]*)}";
                foreach (Match m in Regex.Matches(url, re)) { // replace each (e.g. {incs_style})
                    string category = m.Groups[1].Value.Trim(); // category within {}
                    category = GetFolderByID(category, null, null);
                    rurl = rurl.Replace(m.Groups[0].Value, category); // replace the category in original string
                } // end foreach
            }

            return rurl;
        }

#endregion ConvertImageUrl Convert the ImageUrl category to physical path

#region CopyFileToDest copy external javascript to dest folder

        /// <summary>
        /// Copies infile into outfolder under its own file name. Returns false when infile is empty
        /// or missing, or when its control item has ItemGen off; a test run only registers the
        /// item. The destination folder is not created here, and File.Copy exceptions are not
        /// caught.
        /// </summary>
        private bool CopyFileToDest(string ItemId, string ItemMsg, string ItemRemark, string infile, string outfolder, bool testrun)
        {
            bool success = false;
            if (!string.IsNullOrEmpty(infile)) {
                if (File.Exists(infile)) {
                    string basename = common.GetFileName(infile);
                    string dest = OutDSN(outfolder, basename, testrun);
                    if (testrun) {
                        Project.ControlList.Add(ItemId, basename, true, ItemRemark);
                        Project.ControlList.Item(ItemId).ItemHasHeaderFooter = false;
                        success = true;
                    } else {
                        success = true;
                        if (Project.ControlList.ItemExist(ItemId))
                            success = Project.ControlList.Item(ItemId).ItemGen;
                        if (success) {
                            AGPVars.STATUS.SendMessage(ItemMsg + "\r\n");
                            // With overwrite set to true, any existing file at dest is replaced.
                            // UpdateProgress runs only after the copy returns.
                            File.Copy(infile, dest, /*overwrite*/ true);
                            UpdateProgress();
                        } // end of success
                    } // end of else
                } // end of if
            } // end of if

            return success;
        }

#endregion CopyFileToDest copy external javascript to dest folder

        /// <summary>
        /// Decides which control pages to produce for one table and counts them. The first pass
        /// over the project's controls only records whether any control is selected for the table
        /// (exp_all) and whether grid is (isExportGrid). The second pass uses those flags for the
        /// info and gridcls pages, which need not be in the table's control list.
        /// </summary>
        private int GenTableScript(AGPTable Tbl, bool testrun)
        {
            int genCount = 0;
            if (!testrun)
                return genCount; // skip script before testrun

            bool exp_all = false;
            bool isExportGrid = false;
            // A control counts as selected when GenTableUnit accepts it for the table and the
            // table's control list has an item under CtrlID with ItemGen on. Controls missing from
            // that list set neither flag.
            for (int i = 1; i <= Project.ControlCount; i++) {
                AGPControl ctrl = Project.ControlItem(i);
                bool success = GenTableUnit(Tbl, ctrl.CtrlID, ctrl.CtrlType, ctrl.CtrlCond);
                if (success) {
                    if (Tbl.ControlList.ItemExist(ctrl.CtrlID)) { // support multi-define control option
                        success = Tbl.ControlList.Item(ctrl.CtrlID).ItemGen;
                        if (success) {
                            if (ctrl.CtrlID == "grid")
                                isExportGrid = true;
                            exp_all = true;
                        }
                    }
                } // end of success
            }

            for (int i = 1; i <= Project.ControlCount; i++) {
                AGPControl ctrl = Project.ControlItem(i);
                bool success = GenTableUnit(Tbl, ctrl.CtrlID, ctrl.CtrlType, ctrl.CtrlCond);
                if (success) {
                    // ctrl is a project-wide control shared by all tables, so its
                    // CtrlSkipHeaderFooter is reset for each table before the control list item,
                    // when present, supplies its value.
                    ctrl.CtrlSkipHeaderFooter = false;
                    string ItemId = CtrlItemId(ctrl);
                    // The item id may differ from CtrlID for multi-page items.
                    if (Tbl.ControlList.ItemExist(ItemId)) { // support multi-pages item Id (e.g. view_tab, grid_tab)
                        success = Tbl.ControlList.Item(ItemId).ItemGen;
                        bool auditTrail = this.GetVBoolean("AuditTrailToDB");
                        // When audit trail to database is on, the table named by AuditTrailTable
                        // is generated even if its item has ItemGen off, provided the table itself
                        // is not marked TblGen.
                        if (auditTrail && Tbl.TblName == System.Convert.ToString(this.GetV("AuditTrailTable")) && !Tbl.TblGen) // for audit trail
                            success = true;
                        ctrl.CtrlSkipHeaderFooter = Tbl.ControlList.Item(ItemId).ItemSkipHeaderFooter;
                    } else if (ctrl.CtrlID == "info") { // export info page for export all
                        // The info page has no item of its own and follows exp_all, so it is
                        // produced when any control was selected in the first pass. The gridcls
                        // page likewise follows isExportGrid.
                        success = exp_all;
                    } else if (ctrl.CtrlID == "gridcls") { // export grid closed only works for export grid with close button
                        success = isExportGrid;
                    }
                } // end of success
                if (success) {
                    string ctrl_ofolder_id = ctrl.CtrlOFolderID;
                    string ctrl_ofolder = ctrl.CtrlOFolder; // include seq
                    if (testrun) { // run without gen script
                        string destination = GetFileNameByCtrl(ctrl, Tbl.TblVar, string.Empty);
                        string dest_folder = GetFolder(ctrl_ofolder_id, ctrl_ofolder);
                        string dest = OutDSN(dest_folder, destination, testrun);
                        // The test run resolves the file name and folder as the run branch does,
                        // and counts the page only when OutputFile accepts the destination.
                        if (OutputFile(dest, true, true, testrun))
                            genCount++;
                    } else { // run
                        string destination = GetFileNameByCtrl(ctrl, Tbl.TblVar, string.Empty);

                        // Only the template's base name without extension is used, written
                        // unquoted into the generateFile call. Before that, the branch stops and
                        // returns the count so far if a project error is already set or the status
                        // window reports cancellation.
                        string srcScript = GetTmpFileName(ctrl);

                        // block fail stop
                        if (!(string.IsNullOrEmpty(Project.ProjErr) && AGPVars.STATUS.StatusIsCancelled() == false))
                            return genCount;

                        // start generation
                        AGPVars.STATUS.SendMessage("Preparing generation for file " + destination + " (" + ctrl.CtrlID + ")...\r\n");
                        string dest_folder = GetFolder(ctrl_ofolder_id, ctrl_ofolder);
                        string dest = OutDSN(dest_folder, destination, testrun);
                        WriteGenLog(dest);
                        string script_bas = common.GetFileNameWithoutExtension(srcScript);
                        string dest_file = common.GetFileName(dest);
                        // Instead of writing the page here, a generateFile(...) line is appended
                        // to objNodeJsScript. It carries the JS-encoded destination, file name,
                        // control id and table name, the script base name as a bare identifier,
                        // null, and the skip header/footer flag as true or false.
                        this.objNodeJsScript.Add("generateFile('" + AGPVars.JsEncode(dest) + "', '" + AGPVars.JsEncode(dest_file) + "', " + script_bas + ", '" + AGPVars.JsEncode(ctrl.CtrlID) + "', '" + AGPVars.JsEncode(Tbl.TblName) + "', null, " + (ctrl.CtrlSkipHeaderFooter ? "true" : "false") + ");\r\n");
                        // gen_file_count counts the queued calls. The destination is then stored
                        // on the control list item keyed by CtrlID, which for multi-page items may
                        // differ from the ItemId checked above.
                        this.gen_file_count += 1;

                        // assign page destination to table control list
                        if (Tbl.ControlList.ItemExist(ctrl.CtrlID))
                            Tbl.ControlList.Item(ctrl.CtrlID).ItemDest = dest;

                        // Check any error
                        if (!string.IsNullOrEmpty(Project.ProjErr)) {
                            // A project error set during this step is prefixed with the product
                            // name, table and control, and the method stops with the count so far.
                            Project.ProjErr = AGPVars.ProductDispName + ": Generate Table " + Tbl.TblName + " " + ctrl.CtrlID + " page error\r\n" + Project.ProjErr;
                            return genCount;
                        }
                    } // end of run
                } // end of success
            } // end of control list
            // genCount is incremented only in the test-run branch, once for each page that
            // OutputFile accepted.
            return genCount;
        }
    }
}

#pragma warning restore 1591
