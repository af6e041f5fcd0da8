/*
 * Holds one shortcut button's profile, image, caption and colours, which are read from and written
 * to a button element inside tab elements. The id attribute ties the object to its element. Save,
 * Remove and Move each reload the file, act on the first button whose id matches, and save only
 * when they acted on one. When no id matches, Save instead appends a new button.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace CPTester
{
    public  class ShortCutButtonInfo
    {
        public ShortCutButtonInfo() { profile = "";  image = ""; caption = ""; colour = SystemColors.Control; selectedColour = Color.WhiteSmoke; id = -1; tab = -1; first = last = false; }
        /// <summary>
        /// Starts from the same defaults as the empty constructor and overrides a field only when
        /// its child element exists. id and tab stay at -1.
        /// </summary>
        public ShortCutButtonInfo(XmlNode xdef)
        {
            profile = "";  image = ""; caption = ""; colour = SystemColors.Control; selectedColour = Color.WhiteSmoke; id = -1; tab = -1; first = last = false;

            XmlNode x = xdef.SelectSingleNode("profile");
            if (x != null) profile = x.InnerText;

            x = xdef.SelectSingleNode("profileimage");
            if (x != null) image = x.InnerText;

            x = xdef.SelectSingleNode("profilecaption");
            if (x != null) caption = x.InnerText;

            x = xdef.SelectSingleNode("colour");
            if (x != null) colour = FormMain.GetColorFromText(x.InnerText);

            x = xdef.SelectSingleNode("scolour");
            if (x != null) selectedColour = FormMain.GetColorFromText(x.InnerText);
        }
        /// <summary>
        /// Replaces all of the element's children. Text is escaped so that &lt; or &amp; in a
        /// caption stay literal, and colours are written as "R G B" decimals without alpha, so red
        /// is stored as "255 0 0".
        /// </summary>
        public void SaveInfo(XmlNode sn) 
        {
            string text = "<profileimage>" + System.Security.SecurityElement.Escape(image) + "</profileimage>\n";
            text += "<profile>" + System.Security.SecurityElement.Escape(profile) + "</profile>\n";
            text += "<profilecaption>" + System.Security.SecurityElement.Escape(caption) + "</profilecaption>\n";
            text += "<colour>" + colour.R.ToString() + " " + colour.G.ToString() + " " + colour.B.ToString() + "</colour>\n";
            text += "<scolour>" + selectedColour.R.ToString() + " " + selectedColour.G.ToString() + " " + selectedColour.B.ToString() + "</scolour>\n";

            sn.InnerXml = text;
        }
        /// <summary>
        /// While searching, keeps one more than the highest id seen on other buttons. If no button
        /// matches, that number becomes the id of a new button under the tab whose title equals the
        /// current button tab, so ids 0, 3 and 7 give 8. If no tab title matches, nothing is
        /// written.
        /// </summary>
        public void Save(string xmlFile)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlFile);
            XmlNodeList xtabs = xdoc.DocumentElement.SelectNodes("tab");

            XmlNode xa;
            XmlNodeList xbuts;
            int usedNum = 0;
            int thisNum;
            bool ok = false;
            for(int i =0; i < xtabs.Count && !ok; i++)
            {
                xbuts = xtabs[i].SelectNodes("button");
                for (int j = 0; j < xbuts.Count && !ok; j++)
                {
                    thisNum = -1;
                    xa = xbuts[j].Attributes.GetNamedItem("id");
                    // A missing id attribute leaves thisNum at -1, which matches an object still
                    // at the default id. A non-numeric id becomes 0, because TryParse sets its
                    // output to 0 on failure.
                    if (xa != null)
                        int.TryParse(xa.InnerText, out thisNum);
                    
                    if (thisNum == id)
                    {
                        SaveInfo(xbuts[j]);
                        ok = true;
                    }
                    else
                        usedNum = System.Math.Max(usedNum, thisNum + 1);
                }
            }

            if (!ok)
            {
                // need to create a new one
                XmlAttribute newAtt;
                foreach (XmlNode xt in xtabs)
                {
                    xa = xt.Attributes.GetNamedItem("title");
                    if (xa != null && xa.InnerText == FormMain.currentInstance.GetButtonTabTitle())
                    {
                        xa = xdoc.CreateNode(XmlNodeType.Element, "button", "");
                        newAtt = xdoc.CreateAttribute("id");
                        newAtt.InnerText = usedNum.ToString();
                        xa.Attributes.Append(newAtt);
                        xt.AppendChild(xa);
                        SaveInfo(xa);
                        ok = true;
                        break;
                    }
                }
            }

            if (ok)
                xdoc.Save(xmlFile);
        }
        /// <summary>
        /// Deletes the first button whose id matches and saves, or writes nothing when none
        /// matches.
        /// </summary>
        public void Remove(string xmlFile)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlFile);
            XmlNodeList xtabs = xdoc.DocumentElement.SelectNodes("tab");

            XmlNode xa;
            XmlNodeList xbuts;
            int thisNum;
            bool ok = false;
            for (int i = 0; i < xtabs.Count && !ok; i++)
            {
                xbuts = xtabs[i].SelectNodes("button");
                for (int j = 0; j < xbuts.Count && !ok; j++)
                {
                    thisNum = -1;
                    xa = xbuts[j].Attributes.GetNamedItem("id");
                    if (xa != null)
                        int.TryParse(xa.InnerText, out thisNum);

                    if (thisNum == id)
                    {
                        xtabs[i].RemoveChild(xbuts[j]);
                        ok = true;
                    }
                }
            }

            if (ok)
                xdoc.Save(xmlFile);

        }
        /// <summary>
        /// Moves the matching button one place within its tab by detaching it and reinserting it
        /// before the previous button or after the next one. The neighbour must exist: moving up
        /// needs an earlier button and moving down needs a later one.
        /// </summary>
        public void Move(string xmlFile, bool up)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlFile);
            XmlNodeList xtabs = xdoc.DocumentElement.SelectNodes("tab");

            XmlNode xa;
            XmlNodeList xbuts;
            int thisNum;
            bool ok = false;
            for (int i = 0; i < xtabs.Count && !ok; i++)
            {
                xbuts = xtabs[i].SelectNodes("button");
                for (int j = 0; j < xbuts.Count && !ok; j++)
                {
                    thisNum = -1;
                    xa = xbuts[j].Attributes.GetNamedItem("id");
                    if (xa != null)
                        int.TryParse(xa.InnerText, out thisNum);

                    if (thisNum == id)
                    {
                        XmlNode back = xbuts[j];
                        xtabs[i].RemoveChild(xbuts[j]);
                        if (up)
                            xtabs[i].InsertBefore(back, xbuts[j-1]);
                        else
                            xtabs[i].InsertAfter(back, xbuts[j +1]);
                        ok = true;
                    }
                }
            }

            if (ok)
                xdoc.Save(xmlFile);
        }
        /// <summary>
        /// Resolves a bare file name against the default image directory, so "a.png" becomes that
        /// directory plus "\a.png". A path that includes a folder, or an empty image, is returned
        /// as it is.
        /// </summary>
        public string GetImageFile()
        {
            if (image.Length > 0 && System.IO.Path.GetDirectoryName(image).Length == 0)
                return FormMain.mGenSetAccess.GetDefaultImageDir() + "\\" + image;

            return image;
        }
        public string profile;
        public string image;
        public string caption;
        public Color colour;
        public Color selectedColour;
        public int id;
        public int tab;
        public bool first;
        public bool last;
    }
}
