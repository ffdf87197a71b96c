/*
 * Keeps lists of income and expense names in an XML file, grpconfig.xml, in a Trustee folder under
 * the user's application data. The file has a single configuration root. Its child elements are
 * named after the list, and each holds one name as text. CreateConfigFile must run before
 * AddValueToConfigFile, which does nothing when the file is absent. Every member except the file
 * name is obsolete with error set, so only other obsolete members compile against them.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Data;

namespace sellenor.Utilities
{
    public class ConfigurationTool
    {
        public static readonly string CONFIG_FILE_NAME = "grpconfig.xml";

        [Obsolete("Används EJ i ver 2009.X", true)]
        public static string GetConfigurationPath()
        {
            // The path ends with a backslash, so callers append CONFIG_FILE_NAME directly.
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Trustee\\";
        }

        [Obsolete("Används EJ i ver 2009.X", true)]
        public static void CreateConfigFile()
        {
            // Builds an XML declaration for version 1.0 in utf-8, followed by an empty
            // configuration element.
            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration xDec = xDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement xeRoot = xDoc.CreateElement("configuration");
            xDoc.InsertBefore(xDec, xDoc.DocumentElement);
            xDoc.AppendChild(xeRoot);

            try
            {
                // Only XmlException is wrapped, so a missing folder or other IO error propagates
                // as thrown. The wrapper keeps e.InnerException, not e.
                xDoc.Save(GetConfigurationPath() + CONFIG_FILE_NAME);
            }
            catch (XmlException e)
            {
                throw new Exception("Konfigurationsfil kunde inte skapas\r\n\r\n", e.InnerException);
            }
        }

        [Obsolete("Används EJ i ver 2009.X", true)]
        public static void AddValueToConfigFile(string nodeName, string nodeValue)
        {
            if (File.Exists(GetConfigurationPath() + CONFIG_FILE_NAME))
            {
                XmlDocument xDoc = new XmlDocument();

                try
                {
                    xDoc.Load(GetConfigurationPath() + CONFIG_FILE_NAME);

                    XmlElement xeRoot = xDoc.DocumentElement;
                    // Example: ("income", "Rent") appends an income element with the text Rent as
                    // the last child of the root. LastChild below is therefore the node just
                    // appended.
                    XmlNode xnNode = xDoc.CreateNode(XmlNodeType.Element, nodeName, null);
                    XmlText xtValue = xDoc.CreateTextNode(nodeValue);
                    xeRoot.AppendChild(xnNode);
                    xeRoot.LastChild.AppendChild(xtValue);

                    xDoc.Save(GetConfigurationPath() + CONFIG_FILE_NAME);
                }
                catch (XmlException e)
                {
                    throw new Exception("Värde kunde inte sparas i konfigurationsfilen\r\n\r\n", e.InnerException);
                }
            }
        }

        [Obsolete("Används EJ i ver 2009.X", true)]
        public static void DeleteValueFromConfigFile(string nodeName, string nodeValue)
        {
            if (File.Exists(GetConfigurationPath() + CONFIG_FILE_NAME))
            {
                XmlDocument xDoc = new XmlDocument();

                xDoc.Load(GetConfigurationPath() + CONFIG_FILE_NAME);

                XPathNavigator xNav = xDoc.CreateNavigator();
                // Selects every child of the root named nodeName. Each one is removed when its
                // text equals nodeValue exactly, letter case included, and the file is then saved
                // once.
                XPathExpression xPath = xNav.Compile("/configuration/" + nodeName);

                XPathNodeIterator xIter = xNav.Select(xPath);

                try
                {
                    while (xIter.MoveNext())
                    {
                        XPathNavigator xNavItem = xIter.Current.Clone();

                        if (xNavItem.Value == nodeValue) xNavItem.DeleteSelf();
                    }

                    xDoc.Save(GetConfigurationPath() + CONFIG_FILE_NAME);
                }
                catch (Exception e)
                {
                    throw new Exception("Värde kunde inte raderas i konfigurationsfilen\r\n\r\n", e.InnerException);
                }
            }
        }

        [Obsolete("Används EJ i ver 2009.X", true)]
        public static void DeleteConfigFile()
        {
            // A missing file is left as it is; only an existing file is deleted.
            if (File.Exists(GetConfigurationPath() + CONFIG_FILE_NAME))
            {
                try
                {
                    File.Delete(GetConfigurationPath() + CONFIG_FILE_NAME);
                }
                catch (Exception e)
                {
                    throw new Exception("Konfigurationsfil kunde inte återställas\r\n\r\n", e.InnerException);
                }
            }
        }

        [Obsolete("Används EJ i ver 2009.X", true)]
        public static DataRowCollection GetIncomeNameValues()
        {
            return GetConfigValues("income");
        }

        [Obsolete("Används EJ i ver 2009.X", true)]
        public static DataRowCollection GetExpenseNameValues()
        {
            return GetConfigValues("expense");
        }

        [Obsolete("Används EJ i ver 2009.X", true)]
        private static DataRowCollection GetConfigValues(string nodeName)
        {
            // The table has one string column, "name", which ApplicationUpdater reads as column 0.
            // A missing or unreadable file surfaces as the wrapped exception.
            DataTable allNames = new DataTable();
            DataColumn nameCol = new DataColumn("name", System.Type.GetType("System.String"));

            allNames.Columns.Add(nameCol);

            try
            {
                XPathDocument xPDoc = new System.Xml.XPath.XPathDocument(GetConfigurationPath() + CONFIG_FILE_NAME);
                XPathNavigator xNav = xPDoc.CreateNavigator();
                XPathExpression xPath = xNav.Compile("/configuration/" + nodeName);
                XPathNodeIterator xIter = xNav.Select(xPath);

                while (xIter.MoveNext())
                {
                    XPathNavigator xNavItem = xIter.Current.Clone();

                    DataRow dr = allNames.NewRow();

                    dr["name"] = xNavItem.Value;
                    allNames.Rows.Add(dr);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Konfigurationsfilen kan inte läsas\r\n\r\n", e.InnerException);
            }

            return allNames.Rows;
        }
    }
}
