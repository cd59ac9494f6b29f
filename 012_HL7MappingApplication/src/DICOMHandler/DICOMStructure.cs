using System;
using System.Xml;
using System.Runtime.InteropServices;
using System.IO;
using System.Web;
using System.Windows.Forms;

namespace DICOMHandler
{
    public class DICOMStructure
    {
        public static XmlDocument LoadStructure(string PathToDICOM, bool StructureOnly, bool MainLevelOnly, string FileID)//can be ID of file in DB or 0 for first
        {
            if (!File.Exists(PathToDICOM))
                throw new Exception("File '" + PathToDICOM + "' doesn't exist");
            XmlDocument doc = new XmlDocument();
            XmlElement RootNode = (XmlElement)doc.AppendChild(doc.CreateElement("DICOM"));
            if (!MainLevelOnly)
            {
                XmlNode NewElement = doc.CreateNode(XmlNodeType.Element, "file_id", "");
                XmlAttribute xa = doc.CreateAttribute("tag");
                xa.Value = "-1001";
                NewElement.Attributes.Append(xa);
                xa = doc.CreateAttribute("type");
                xa.Value = "ID";
                NewElement.Attributes.Append(xa);
                NewElement.InnerText = FileID;
                RootNode.AppendChild(NewElement);
            }
            rzdcxLib.DCXOBJ dcxFile = new rzdcxLib.DCXOBJ();
            try
            {
                dcxFile.openFile(PathToDICOM);
            }
            catch (Exception)
            {
                throw new Exception("Not valid DICOM file");
            }
            rzdcxLib.DCXELMIterator elIt = dcxFile.iterator();
            LoadFromIterator(elIt, doc, RootNode, StructureOnly, MainLevelOnly);
            if (elIt != null)
                Marshal.ReleaseComObject(elIt);
            return doc;
        }
        private static void LoadFromIterator(rzdcxLib.DCXELMIterator elIt, XmlDocument doc, XmlNode Alias, bool StructureOnly, bool MainLevelOnly)
        {
            rzdcxLib.DCXELM dcxTag = null;
            XmlNode alias;
            string sTag;
            string sVal;
            int TransSyntInsPos = -1;
            while (!elIt.AtEnd())
            {
                //we have dcxpdu->dcxobj->dcxelm
                dcxTag = elIt.Get();
                try
                {
                    sTag = ((rzdcxLib.DICOM_TAGS_ENUM)dcxTag.Tag).ToString();
                    if (Char.IsDigit(sTag[0]))
                        sTag = "Tag_" + dcxTag.Tag;
                }
                catch (Exception)
                {
                    sTag = "Tag_" + dcxTag.Tag.ToString();
                }
                try
                {
                    sVal = dcxTag.Value.ToString();
                }
                catch (Exception)
                {
                    sVal = "";
                }

                alias = doc.CreateNode(XmlNodeType.Element, sTag, "");
                XmlAttribute xa = doc.CreateAttribute("tag");
                xa.Value = dcxTag.Tag.ToString();
                alias.Attributes.Append(xa);
                if (dcxTag.ValueRepresentation != rzdcxLib.VR_CODE.VR_CODE_SQ)
                {
                    xa = doc.CreateAttribute("type");
                    xa.Value = dcxTag.ValueRepresentation.ToString().Replace("VR_CODE_", "");
                    alias.Attributes.Append(xa);
                    alias.InnerText = sVal;
                    if (TransSyntInsPos == -1)
                        Alias.AppendChild(alias);
                    else
                    {
                        Alias.InsertBefore(alias, Alias.ChildNodes[TransSyntInsPos]);
                        TransSyntInsPos++;
                    }
                }
                else
                    if (!MainLevelOnly)
                {
                    Alias.AppendChild(alias);
                    LoadSequence(dcxTag, doc, alias, StructureOnly);
                    if (TransSyntInsPos == -1)
                        TransSyntInsPos = Alias.ChildNodes.Count-1;
                } 
                elIt.Next();
            }
        }
        private static void LoadSequence(rzdcxLib.DCXELM elAlias, XmlDocument doc, XmlNode Alias, bool StructureOnly)
        {
            rzdcxLib.DCXOBJIterator objIt = elAlias.Value as rzdcxLib.DCXOBJIterator;
            if (objIt == null)
                return;
            XmlNode alias = Alias;
            rzdcxLib.DCXELMIterator elIt;
            bool FirstInsert = true;
            while (!objIt.AtEnd())
            {
                if (!FirstInsert)
                    alias = doc.CreateNode(XmlNodeType.Element, Alias.Name, "");
                elIt = objIt.Get().iterator();
                LoadFromIterator(elIt, doc, alias, StructureOnly, false);
                if (elIt != null)
                    Marshal.ReleaseComObject(elIt);
                if (!FirstInsert)
                {
                    //check for copies
                    bool isDublicate = false;
                    if (StructureOnly)
                    {
                        isDublicate = false;
                        foreach (XmlNode node in Alias.ParentNode.ChildNodes)
                        {
                            if (node.ChildNodes.Count == alias.ChildNodes.Count)
                            {
                                bool isHere = true;
                                foreach (XmlNode currNode in alias.ChildNodes)
                                    try
                                    {
                                        if (node.SelectSingleNode(currNode.Name) == null)
                                        {
                                            isHere = false;
                                            break;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        isHere = false;
                                        break;
                                    }
                                if (isHere)
                                {
                                    isDublicate = true;
                                    break;
                                }
                            }
                        }//foreach
                    }
                    if (!isDublicate)
                        Alias.ParentNode.AppendChild(alias);
                }
                FirstInsert = false;
                objIt.Next();
            }
        }
    }
}
