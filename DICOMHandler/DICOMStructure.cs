/*
 * Turns a DICOM file read through the rzdcxLib COM library into an XmlDocument whose root element
 * is DICOM. LoadStructure checks and opens the file, may add a file_id node, and then hands the
 * top-level element iterator to LoadFromIterator. LoadFromIterator writes one XML element per data
 * element and calls LoadSequence for each sequence (SQ) element. LoadSequence walks the items of
 * that sequence and calls LoadFromIterator again for each one, so the two methods recurse through
 * nested sequences. On each level, simple elements are kept ahead of that level's sequence
 * elements. With StructureOnly set, later sequence items that repeat the shape of an existing
 * sibling are dropped.
 */
using System;
using System.Xml;
using System.IO;

namespace DICOMHandler
{
    /// <summary>
    /// Works with DICOM file structure
    /// </summary>
    public class DICOMStructure
    {
        /// <summary>
        /// Loads DICOM file structure into XML File
        /// </summary>
        /// <param name="PathToDICOM">Full relative path to DICOM file</param>
        /// <returns>XmlDocument loaded</returns>
        public static XmlDocument LoadStructure(string PathToDICOM, bool StructureOnly, bool MainLevelOnly, string FileID)
        {
            // A missing file is reported before any COM object is created.
            if (!File.Exists(PathToDICOM))
                throw new Exception("File '" + PathToDICOM + "' doesn't exist");

            XmlDocument doc = new XmlDocument();

            // Every element built below hangs under this single DICOM root, which LoadFromIterator
            // receives as its parent node.
            XmlElement DICOMElem = (XmlElement)doc.AppendChild(doc.CreateElement("DICOM"));

            // Add File ID if not main level only
            if (!MainLevelOnly)
            {
                // With MainLevelOnly false, the caller's FileID is stored first under the root,
                // with tag -1001 and type ID, so it comes ahead of every tag element.
                XmlNode FileIDNode = doc.CreateNode(XmlNodeType.Element, "file_id", "");
                XmlAttribute Attr = doc.CreateAttribute("tag");
                Attr.Value = "-1001";
                FileIDNode.Attributes.Append(Attr);
                Attr = doc.CreateAttribute("type");
                Attr.Value = "ID";
                FileIDNode.Attributes.Append(Attr);
                FileIDNode.InnerText = FileID;
                DICOMElem.AppendChild(FileIDNode);
            }


            rzdcxLib.DCXOBJ obj = new rzdcxLib.DCXOBJ();

            // load data from dcxLib to obj
            try
            {
                // Any exception from openFile is replaced with a generic message, so its original
                // cause is not passed on.
                obj.openFile(PathToDICOM);
            }
            catch (Exception)
            {
                throw new Exception("Not valid DICOM file");
            }

            rzdcxLib.DCXELMIterator elIt = obj.iterator();

            LoadFromIterator(elIt, doc, DICOMElem, StructureOnly, MainLevelOnly);

            // The iterator's COM reference is released after the whole tree has been built, and
            // only if it really is a COM object.
            if (elIt != null && System.Runtime.InteropServices.Marshal.IsComObject(elIt))
                System.Runtime.InteropServices.Marshal.ReleaseComObject(elIt);
            return doc;
        }

        /// <summary>
        /// Recursive call for loading data from dcx library to XMLDocument
        /// </summary>
        /// <param name="elIt"></param>
        /// <param name="doc"></param>
        /// <param name="Alias"></param>
        /// <param name="StructureOnly"></param>
        private static void LoadFromIterator(rzdcxLib.DCXELMIterator elIt, XmlDocument doc,
            XmlNode Alias, bool StructureOnly, bool MainLevelOnly)
        {
            // Consumes the iterator up to its end and appends one element per data element to
            // Alias; the caller keeps ownership of the iterator and releases it.
            rzdcxLib.DCXELM el = null;
            // position to insert simple elements before the first sequence element
            int InsertIndex = -1;
            while (!elIt.AtEnd())
            {
                el = elIt.Get();
                string TagName, TagText;
                try
                {
                    // Casting to the tag enum gives the tag's name when the value is defined. For
                    // an undefined value, ToString returns the number, which starts with a digit
                    // and is not a valid XML name. That case and any exception both fall back to
                    // Tag_ followed by the number.
                    TagName = ((rzdcxLib.DICOM_TAGS_ENUM)el.Tag).ToString();
                    if (Char.IsDigit(TagName[0]))
                        TagName = "Tag_" + el.Tag.ToString();
                }
                catch (Exception)
                {
                    TagName = "Tag_" + el.Tag.ToString();
                }

                try
                {
                    // A value that cannot be read or turned into text becomes an empty string
                    // instead of stopping the load.
                    TagText = el.Value.ToString();
                }
                catch (Exception)
                {
                    TagText = "";
                }

                XmlNode tagNode = doc.CreateNode(XmlNodeType.Element, TagName, "");
                XmlAttribute tagAttr = doc.CreateAttribute("tag");
                // The numeric tag is kept as an attribute on every element, sequence elements
                // included.
                tagAttr.Value = el.Tag.ToString();
                tagNode.Attributes.Append(tagAttr);


                if (el.ValueRepresentation != rzdcxLib.VR_CODE.VR_CODE_SQ)
                {
                    tagAttr = doc.CreateAttribute("type");
                    // The type attribute is the VR enum name without its prefix; for example,
                    // VR_CODE_PN becomes PN.
                    tagAttr.Value = el.ValueRepresentation.ToString().Replace("VR_CODE_", "");
                    tagNode.Attributes.Append(tagAttr);
                    tagNode.InnerText = TagText;
                    // InsertIndex stays -1 until the first sequence element is appended. After
                    // that, each simple element goes just before that sequence. Example: children
                    // A and B followed by sequence S give InsertIndex 2. A later simple element C
                    // is inserted at index 2, which gives A, B, C, S, and InsertIndex becomes 3.
                    if (InsertIndex == -1)
                    {
                        Alias.AppendChild(tagNode);
                    }
                    else
                    {
                        Alias.InsertBefore(tagNode, Alias.ChildNodes[InsertIndex]);
                        InsertIndex++;
                    }
                }
                else
                {
                    // With MainLevelOnly set, sequence elements are skipped entirely: they are
                    // neither added nor walked.
                    if (!MainLevelOnly)
                    {
                        // The sequence element is appended before its items are loaded, so
                        // LoadSequence can reach the level above through ParentNode.
                        Alias.AppendChild(tagNode);
                        if (InsertIndex == -1)
                            InsertIndex = Alias.ChildNodes.Count - 1;
                        LoadSequence(el, doc, tagNode, StructureOnly);
                    }
                }
                elIt.Next();
            }

        }


        /// <summary>
        /// Recursive call for Sequence elemet
        /// </summary>
        /// <param name="elAlias"></param>
        /// <param name="doc"></param>
        /// <param name="Alias"></param>
        /// <param name="StructureOnly"></param>
        private static void LoadSequence(rzdcxLib.DCXELM elAlias, XmlDocument doc, XmlNode Alias, bool StructureOnly)
        {

            // A sequence whose value is not an item iterator adds nothing. The first item's
            // elements are written into the sequence element itself. Each later item gets a new
            // element of the same name, without a tag attribute, which is added at the end of the
            // sequence element's parent.
            rzdcxLib.DCXOBJIterator obIt = elAlias.Value as rzdcxLib.DCXOBJIterator;

            if (obIt == null)
                return;

            XmlNode newAlias = Alias;
            bool isFirst = true;
            while (!obIt.AtEnd())
            {
                if (!isFirst)
                {
                    newAlias = doc.CreateNode(XmlNodeType.Element, Alias.Name, "");
                }


                rzdcxLib.DCXELMIterator elIt = obIt.Get().iterator();
                // Nested levels always pass MainLevelOnly false, so deeper sequences are walked as
                // well.
                LoadFromIterator(elIt, doc, newAlias, StructureOnly, false);

                if (elIt != null && System.Runtime.InteropServices.Marshal.IsComObject(elIt)) System.Runtime.InteropServices.Marshal.ReleaseComObject(elIt);
                if (!isFirst)
                {
                    // Without StructureOnly, every later item is kept.
                    bool Append = !StructureOnly;

                    // if parent node element equals by tags and child tags count, mace it Structure only
                    if (StructureOnly)
                    {
                        Append = true;
                        // With StructureOnly, the new item is dropped when an existing sibling has
                        // the same child count and has a child matching each child name of the new
                        // item. An XPath lookup that throws counts as a mismatch.
                        foreach (XmlNode nd in Alias.ParentNode.ChildNodes)
                        {
                            if (nd.ChildNodes.Count == newAlias.ChildNodes.Count)
                            {
                                bool Equals = true;
                                foreach (XmlNode ndSub in newAlias.ChildNodes)
                                {
                                    try
                                    {
                                        if (nd.SelectSingleNode(ndSub.Name) == null)
                                        {
                                            Equals = false;
                                            break;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        Equals = false;
                                        break;
                                    }
                                }
                                if (Equals)
                                {
                                    Append = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (Append)
                        Alias.ParentNode.AppendChild(newAlias);
                }
                isFirst = false;
                obIt.Next();
            }

        }
    }

}
