/*
 * Keeps the installation paths of a remote unit, read from an XML file. The constructor loads that
 * file, or first writes one holding only an empty RemoteInstallations element when it is missing.
 * Select finds the first Unit element whose name attribute matches, then copies its App and
 * MelveRel text into the path fields. It derives subfolder paths from the App path and opens
 * genset.xml as settings when that file exists. The active flag records whether that last step
 * succeeded; DeSelect clears it without resetting the paths or settings.
 */
using CardSim;
using System.IO;
using System.Text;


namespace CPTester
{
    public class RemoteDataView
    {
        public System.Xml.XmlDocument xmlDoc;

        public string m_sHtmlPath;
        public string m_sTclPath;
        public string m_sLiveriesPath;
        public string m_sLogPath;
        public string m_sBatchPath;

        public string m_sAppPath;
        public string m_sCardsPath;
        public CGeneralSettingsAccess remoteGenset;
        public bool active;

        private FormMain mf_mainForm;

        public RemoteDataView(FormMain mainForm, string xmlFilePath)
        {
            mf_mainForm = mainForm;

            xmlDoc = new System.Xml.XmlDocument();

            // With a null path the document stays empty, so Select finds no Unit and returns true.
            if (xmlFilePath != null)
            {
                if (File.Exists(xmlFilePath))
                {
                    xmlDoc.Load(xmlFilePath);
                }
                else
                {
                    ///create a default xml file
                    System.Xml.XmlTextWriter tw = new System.Xml.XmlTextWriter(xmlFilePath, System.Text.Encoding.UTF8);
                    tw.Formatting = System.Xml.Formatting.Indented;
                    tw.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

                    tw.WriteStartElement("RemoteInstallations");
                    tw.Close();

                    xmlDoc.Load(xmlFilePath);
                }
            }

            // Settings stay null until Select finds genset.xml; a later failed Select keeps the
            // previous settings object.
            remoteGenset = null;
            active = false;
        }

        /// <summary>
        /// Returns true when the unit, its App node or its MelveRel node is missing, and false when
        /// genset.xml is absent. Callers must check active, not only the return value, to know the
        /// settings were loaded.
        /// </summary>
        public bool Select(string remoteName)
        {
            // Cleared first so a failed lookup leaves the view inactive even after an earlier
            // success, while the path fields keep their earlier values.
            active = false;

            System.Xml.XmlNodeList remoteNodes = xmlDoc.GetElementsByTagName("Unit");

            System.Xml.XmlNode remoteNode = null;
            System.Xml.XmlNode remoteChild;
            foreach (System.Xml.XmlNode node in remoteNodes)
            {
                remoteChild = node.Attributes.GetNamedItem("name");
                if (remoteChild != null && remoteChild.InnerText == remoteName)
                {
                    remoteNode = node;
                    break;
                }
            }

            if (remoteNode == null)
            {
                return true;
            }

            remoteChild = remoteNode.SelectSingleNode("App");
            if (remoteChild == null)
            {
                return true;
            }
            m_sAppPath = remoteChild.InnerText;

            remoteChild = remoteNode.SelectSingleNode("MelveRel");
            if (remoteChild == null)
            {
                return true;
            }
            m_sCardsPath = remoteChild.InnerText;


            // Subfolders are joined with a backslash, so an App text of X\R gives X\R\html and
            // X\R\scripts.
            m_sHtmlPath = m_sAppPath + @"\html";
            m_sTclPath = m_sAppPath + @"\scripts";
            m_sLiveriesPath = m_sAppPath + @"\Liveries";
            m_sLogPath = m_sAppPath + @"\Log";
            m_sBatchPath = m_sAppPath + @"\batchdata";

            if (File.Exists(m_sAppPath + @"\genset.xml"))
            {
                remoteGenset = new CGeneralSettingsAccess(m_sAppPath + @"\genset.xml");
                active = true;
            }

            return active;
        }


        public void DeSelect()
        {
            active = false;

        }

    }
}
