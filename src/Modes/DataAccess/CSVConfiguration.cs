/*
 * Keeps a set of settings (a folder path, three flags, three integer offsets and an index) in an
 * XML file in a Modes subfolder of the user's roaming application-data folder. The constructor
 * creates that subfolder if it is missing, fixes the file path and loads the settings straight
 * away. Callers then change the properties and call writeXML to save them. readXML and writeXML
 * share xmlFilePath and have to agree on element and attribute names. IdArea is neither loaded nor
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

namespace Modes.DataAccess
{
    public class CSVConfiguration
    {
        /// <summary>
        /// Set in the constructor before readXML runs; both readXML and writeXML use it.
        /// </summary>
        string xmlFilePath = "";

        public CSVConfiguration()
        {
            string fileName = "csvConfigurations.xml";
            // The path is built with backslash separators, so it assumes a Windows file system.
            DirectoryInfo modesFolder = new DirectoryInfo(string.Format("{0}\\Modes\\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)));
            if (!modesFolder.Exists)
            {
                modesFolder.Create();
            }
            xmlFilePath = string.Format("{0}\\Modes\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), fileName);
            // Must come after xmlFilePath is set, because readXML opens that path.
            readXML();
        }

        /// <summary>
        /// Not stored in the XML file, so it stays 0 unless a caller sets it.
        /// </summary>
        public Int32 IdArea { get; set; }
        public String FolderPath { get; set; }
        public bool isCheck_num1 { get; set; }
        public Int32 Const_IDODU_RGEEKO_minus { get; set; }
        public Int32 Const_IDODU_ES_minus { get; set; }
        public Int32 Const_IDODU_EGO_minus { get; set; }
        public bool isCheck_num2 { get; set; }
        public bool isCheck_num3 { get; set; }
        public Int32 EGO_num7_index { get; set; }

       
        /// <summary>
        /// Fills the properties from the file, or sets defaults when there is no file. If the file
        /// exists but lacks an element, the matching property keeps its type default: false, 0, or
        /// null for FolderPath.
        /// </summary>
        private void readXML()
        {
            FileInfo fileXML = new FileInfo(xmlFilePath);
            if (fileXML.Exists)
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, Load does not fetch any external resources the document refers
                // to.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(xmlFilePath);

                List<XmlNode> NodeList = new List<XmlNode>();
                foreach (XmlNode X in xmlDoc.ChildNodes)
                {
                    NodeList.Add(X);
                }
                // Flattens the whole tree breadth-first. Count is re-read on each pass, so
                // children appended during the loop are visited in turn. Example: the document
                // node's children (declaration, ConectionConfig) add Directory, RuleDecriment,
                // RuleVSVGO and MinStateOn. RuleDecriment then adds RGE, Station and EGO, and
                // MinStateOn adds Item.
                for (int i = 0; i < NodeList.Count; i++)
                {
                    if (NodeList[i].ChildNodes.Count > 0)
                    {
                        foreach (XmlNode X in NodeList[i].ChildNodes)
                        {
                            NodeList.Add(X);
                        }
                    }
                }
                // Elements are matched by name at any depth. If a name appears more than once, the
                // last one in breadth-first order wins.
                foreach (XmlNode X in NodeList)
                {
                    if (X.Name == "Directory")
                    {
                        // Unlike the other settings, this read has no catch. A Directory element
                        // without Patch throws out of readXML and out of the constructor.
                        FolderPath = X.Attributes.GetNamedItem("Patch").Value;
                        // An empty Patch value falls back to the root of drive C.
                        if (FolderPath == "")
                        {
                            FolderPath = "C:\\";
                        }
                    }
                    if (X.Name == "RuleDecriment")
                    {
                        try
                        {
                            // Convert.ToBoolean accepts "True" or "False" in any case, which
                            // matches what writeXML writes. Any other text, or a missing
                            // attribute, ends in the catch and gives false.
                            isCheck_num1 = Convert.ToBoolean(X.Attributes.GetNamedItem("isChecked").Value);
                        }
                        catch
                        {
                            isCheck_num1 = false;
                        }
                    }
                    if (X.Name == "RGE")
                    {
                        try
                        {
                            // A missing attribute, non-numeric text or an out-of-range number all
                            // give 0.
                            Const_IDODU_RGEEKO_minus = Convert.ToInt32(X.Attributes.GetNamedItem("value").Value);
                        }
                        catch
                        {
                            Const_IDODU_RGEEKO_minus = 0;
                        }
                    }
                    if (X.Name == "Station")
                    {
                        try
                        {
                            Const_IDODU_ES_minus = Convert.ToInt32(X.Attributes.GetNamedItem("value").Value);
                        }
                        catch
                        {
                            Const_IDODU_ES_minus = 0;
                        }
                    }
                    if (X.Name == "EGO")
                    {
                        try
                        {
                            Const_IDODU_EGO_minus = Convert.ToInt32(X.Attributes.GetNamedItem("value").Value);
                        }
                        catch
                        {
                            Const_IDODU_EGO_minus = 0;
                        }
                    }
                    if (X.Name == "RuleVSVGO")
                    {
                        try
                        {
                            isCheck_num2 = Convert.ToBoolean(X.Attributes.GetNamedItem("isChecked").Value);
                        }
                        catch
                        {
                            isCheck_num2 = false;
                        }
                    }
                    if (X.Name == "MinStateOn")
                    {
                        try
                        {
                            isCheck_num3 = Convert.ToBoolean(X.Attributes.GetNamedItem("isChecked").Value);
                        }
                        catch
                        {
                            isCheck_num3 = false;
                        }
                    }
                    if (X.Name == "Item")
                    {
                        try
                        {
                            EGO_num7_index = Convert.ToInt32(X.Attributes.GetNamedItem("variant").Value);
                        }
                        catch
                        {
                            EGO_num7_index = 0;
                        }
                    }
                }
            }
            else
            {
                // With no file, every setting takes the same value the catch blocks use as a
                // fallback.
                FolderPath = "C:\\";
                isCheck_num1 = false;
                isCheck_num2 = false;
                isCheck_num3 = false;
                Const_IDODU_EGO_minus = 0;
                Const_IDODU_ES_minus = 0;
                Const_IDODU_RGEEKO_minus = 0;
                EGO_num7_index = 0;
            }

        }

        /// <summary>
        /// Rebuilds the whole document from the current property values and replaces the file. The
        /// root ConectionConfig holds Directory, RuleDecriment (with RGE, Station and EGO inside),
        /// RuleVSVGO and MinStateOn (with Item inside). readXML searches every depth, so this
        /// nesting does not affect loading.
        /// </summary>
        public void writeXML()
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // The xsi namespace declaration is added to the root as an ordinary attribute.
            XmlAttribute ans = doc.CreateAttribute(@"xmlns:xsi");
            ans.Value = @"http://www.w3.org/2001/XMLSchema-instance";

            XmlNode parent_node = doc.CreateElement("ConectionConfig");
            parent_node.Attributes.Append(ans);
            //Директория
            XmlNode directory_node = doc.CreateElement("Directory");
            XmlAttribute pathAttribute = doc.CreateAttribute("Patch");
            pathAttribute.Value = FolderPath;
            directory_node.Attributes.Append(pathAttribute);
            parent_node.AppendChild(directory_node);
            // Правило 1
            XmlNode rule1 = doc.CreateElement("RuleDecriment");
            XmlAttribute ischeck1 = doc.CreateAttribute("isChecked");
            // bool.ToString gives "True" or "False", which readXML parses back.
            ischeck1.Value = this.isCheck_num1.ToString();
            rule1.Attributes.Append(ischeck1);
                // РГЕ
                XmlNode rge = doc.CreateElement("RGE");
                XmlAttribute rge_minus= doc.CreateAttribute("value");
                // Integers are written with ToString and read back with Convert.ToInt32.
                rge_minus.Value = this.Const_IDODU_RGEEKO_minus.ToString();
                rge.Attributes.Append(rge_minus);
                rule1.AppendChild(rge);
                // ЭС
                XmlNode Station = doc.CreateElement("Station");
                XmlAttribute station_minus = doc.CreateAttribute("value");
                station_minus.Value = this.Const_IDODU_ES_minus.ToString();
                Station.Attributes.Append(station_minus);
                rule1.AppendChild(Station);
                // ЕГО
                XmlNode ego = doc.CreateElement("EGO");
                XmlAttribute ego_minus = doc.CreateAttribute("value");
                ego_minus.Value = this.Const_IDODU_EGO_minus.ToString();
                ego.Attributes.Append(ego_minus);
                rule1.AppendChild(ego);

            parent_node.AppendChild(rule1);
            // Правило 2
            XmlNode rule2 = doc.CreateElement("RuleVSVGO");
            XmlAttribute ischeck2 = doc.CreateAttribute("isChecked");
            ischeck2.Value = this.isCheck_num2.ToString();
            rule2.Attributes.Append(ischeck2);
            parent_node.AppendChild(rule2);
            // Правило 3
            XmlNode rule3 = doc.CreateElement("MinStateOn");
            XmlAttribute ischeck3 = doc.CreateAttribute("isChecked");
            ischeck3.Value = this.isCheck_num3.ToString();
            rule3.Attributes.Append(ischeck3);
                XmlNode item = doc.CreateElement("Item");
                XmlAttribute item_var = doc.CreateAttribute("variant");
                item_var.Value = this.EGO_num7_index.ToString();
                item.Attributes.Append(item_var);
                rule3.AppendChild(item);
            parent_node.AppendChild(rule3);
            // The document holds only elements, so the declaration is added as text in front of
            // the root's OuterXml.
            string xmlDeclaration = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?> ";
            // Passing false overwrites any existing file. This constructor writes UTF-8 without a
            // byte-order mark, matching the declaration.
            StreamWriter sw = new StreamWriter(xmlFilePath, false);
            sw.WriteLine(xmlDeclaration + parent_node.OuterXml);
            sw.Close();
        }

        

        
    }
}
