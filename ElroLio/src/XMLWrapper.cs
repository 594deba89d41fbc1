using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// This class implements a simple wrapper for the XML classes. The methods in this
    /// class are accessing and manipulating XML data maintained in a document of type
    /// XmlDocument.
    /// 
    /// It maintains a current node in the XML tree, that is, one created by opening an
    /// XML document with class XmlDocument. The methods operate on the current node
    /// (unless otherwise noted).
    /// 
    /// The methods are named so as to present an abstraction layer above the facilities
    /// given by the DotNet classes, so that the methods are as simple as possible to
    /// use. The names for the methods mimic the corresponding name in the MFC library
    /// wrapper for XML called XLL, though they might or might not use the same approach to
    /// performing the tasks.
    /// </summary>

    public class XMLWrapper
    {
        private XmlDocument xmlDoc = null;       // DOM tree for the module
        private XmlNode xmlCurrentNode = null;   // current node
        private XmlDeclaration xmlDecl = null;   // definition of XML version value
        private UInt64 xmlSize = 0;
        public XMLWrapper()
        {
            // Create a trivial document.

            xmlDoc = new XmlDocument();
            // Clearing the resolver stops Load and LoadXml from fetching external DTDs or
            // entities.
            xmlDoc.XmlResolver = null;
            try
            {
                // The document starts with a placeholder root, so navigation and NewChild work
                // before any load.
                xmlDoc.LoadXml("<unnamed/>");
                xmlCurrentNode = xmlDoc.DocumentElement;
            }
            catch (Exception /* ex */)
            {
            }
        }

        /// <summary>
        /// Loads an XML file into a new DOM tree while maintaining the current
        /// node as the root of the new tree.  If successful,
        /// returns true. If not, returns false.
        /// </summary>
        /// <param name = "fileName"></param>
        /// <returns></returns>
        public bool LoadXmlFile(string fileName)
        {
            bool bSuccess = false;

            if (!String.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                try
                {
                    // On a parse failure the previous document and position are kept, and false is
                    // returned.
                    xmlDoc.Load(fileName);
                    xmlCurrentNode = xmlDoc.DocumentElement;
                    xmlDecl = (xmlDoc.FirstChild as XmlDeclaration) ?? xmlDecl;
                    bSuccess = true;
                }
                catch (Exception /* ex */)
                {
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Loads XML data (from a passed-in string) into a new DOM tree while maintaining
        /// the current node as the root of the new tree.  If
        /// successful, returns true. If not, returns false.
        /// </summary>
        /// <param name = "xmlData"></param>
        /// <returns></returns>
        public bool LoadXml(string xmlData)
        {
            bool bSuccess = false;

            if (!String.IsNullOrEmpty(xmlData))
            {
                try
                {
                    xmlDoc.LoadXml(xmlData);
                    xmlCurrentNode = xmlDoc.DocumentElement;
                    xmlDecl = (xmlDoc.FirstChild as XmlDeclaration) ?? xmlDecl;
                    bSuccess = true;
                }
                catch (Exception /* ex */)
                {
                }
            }

            return bSuccess;
        }

        //
        // Gets the Tag of the current node.
        //
        public string Tag
        {
            get
            {
                string strTag = String.Empty;

                if (xmlCurrentNode != null)
                {
                    strTag = xmlCurrentNode.Name;
                }

                return strTag;
            }
            set
            {
                // There can be occasions where the caller wants to set the tag of the
                // root node. However, the DotNet implementation does not provide direct
                // ability to do this. So, what we do is way costly as it involves pretty
                // much copying everything from the old node to a new node.
                if (xmlCurrentNode != null)
                {
                    // An invalid tag name makes CreateElement throw. The exception is swallowed,
                    // and the node and its name stay unchanged.
                    try
                    {
                        // First create a new element mimicking the current in data.
                        //
                        XmlElement newRoot = xmlDoc.CreateElement(value);

                        // Attributes are cloned rather than moved. SetAttributeNode refuses a node
                        // that already belongs to another element.
                        for (int i = 0; i < xmlCurrentNode.Attributes.Count; i++)
                            newRoot.SetAttributeNode((XmlAttribute)xmlCurrentNode.Attributes[i].CloneNode(true));
                        for (int i = 0; i < xmlCurrentNode.ChildNodes.Count; i++)
                            newRoot.AppendChild(xmlCurrentNode.ChildNodes[i].CloneNode(true));

                        // The document element is swapped in place, so the document's
                        // declaration, comments and doctype stay.
                        if (xmlCurrentNode == xmlDoc.DocumentElement)
                        {
                            xmlDoc.ReplaceChild(newRoot, xmlCurrentNode);
                            xmlCurrentNode = xmlDoc.DocumentElement;
                        }
                        else
                        {
                            xmlCurrentNode.ParentNode.ReplaceChild(newRoot, xmlCurrentNode);
                            xmlCurrentNode = newRoot;
                        }
                    }
                    catch (Exception /* ex */)
                    {
                    }
                }
            }
        }

        //
        // Gets the Encoding value assigned to the XML document.
        //
        public string Encoding
        {
            get
            {
                string strEncoding = String.Empty;

                if (xmlDecl != null)
                {
                    strEncoding = xmlDecl.Encoding;
                }

                return strEncoding;
            }
            set
            {
                if (xmlDecl != null)
                {
                    xmlDecl.Encoding = value;
                }
                else
                {
                    if (xmlDoc != null)
                    {
                        // The declaration is only held here. It reaches the document when SaveXml
                        // or SaveXmlToString inserts it.
                        xmlDecl = xmlDoc.CreateXmlDeclaration("1.0", value, null);
                    }
                }
            }
        }

        //
        // Gets the value of Standalone from the XML declaration for the document.
        //
        public bool Standalone
        {
            get
            {
                bool bStandalone = false;

                if (xmlDecl != null)
                {
                    // Standalone is an empty string when the declaration omits it, so this reads
                    // as false.
                    bStandalone = (xmlDecl.Standalone.ToLowerInvariant() == "yes" ? true : false);
                }

                return bStandalone;
            }
            set
            {
                string strStandalone = value ? "yes" : "no";

                if (xmlDecl != null)
                {
                    xmlDecl.Standalone = strStandalone;
                }
                else
                {
                    if (xmlDoc != null)
                    {
                        xmlDecl = xmlDoc.CreateXmlDeclaration("1.0", null, strStandalone);
                    }
                }
            }
        }

        //
        // Gets the number of children of the current node.
        //
        public int NumChildren
        {
            get
            {
                int iNum = 0;

                if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
                {
                    iNum = xmlCurrentNode.ChildNodes.Count;
                }

                return iNum;
            }
        }

        //
        // Gets the XML content for the current node. Sets the XML content
        // for the current node.
        //
        public string Content
        {
            //
            // Gets the XML content for the current node. This will typically be the
            // data element for the element. But, for safety's sake and in tune with the
            // equivalent concept in the XLL wrapper, we will also take care in the event
            // the element node is empty (which is an unusual scenario that may or may
            // not be encountered).
            //
            get
            {
                string strContent = String.Empty;

                if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
                {
                    XmlNode grandChildNode = xmlCurrentNode.FirstChild;

                    do
                    {
                        // Only Text nodes count here. CDATA content is skipped, unlike
                        // GetChildContent, and the first text node wins.
                        if (grandChildNode.NodeType == XmlNodeType.Text)
                        {
                            strContent = grandChildNode.Value;
                            break;
                        }

                        grandChildNode = grandChildNode.NextSibling;
                    } while (grandChildNode != null);
                }

                return strContent;
            }
            // Sets the XML content for the current node. This will typically be the
            // data element for the element.
            //
            set
            {
                if (xmlCurrentNode != null)
                {
                    // Setting InnerText replaces all child nodes, including child elements, with a
                    // single text node.
                    xmlCurrentNode.InnerText = value;
                }
            }
        }

        //
        // Positions Current pointer to the root of the XML document.
        //
        public void GetRoot2()
        {
            if (xmlDoc != null)
            {
                xmlCurrentNode = xmlDoc.DocumentElement;
            }
        }

        //
        // Gets first child of node. Uses the current node itself for navigation.
        //
        public bool FirstChild2()
        {
            bool bSuccess = false;

            if (xmlCurrentNode != null && xmlCurrentNode.FirstChild != null)
            {
                xmlCurrentNode = xmlCurrentNode.FirstChild;
                bSuccess = true;
            }

            return bSuccess;
        }

        //
        // Gets the string content of the specified attribute for the current node.
        //
        public string GetAttrValue(string name)
        {
            string strValue = String.Empty;

            if (xmlCurrentNode != null && xmlCurrentNode.Attributes != null)
            {
                XmlAttribute xmlAttr = xmlCurrentNode.Attributes[name];

                if (xmlAttr != null)
                {
                    strValue = xmlAttr.Value;
                }
            }

            return strValue;
        }

        //
        // Gets next sibling of node. Uses the current node itself for navigation.
        //
        public bool NextSibling2()
        {
            bool bSuccess = false;

            if (xmlCurrentNode != null && xmlCurrentNode.NextSibling != null)
            {
                xmlCurrentNode = xmlCurrentNode.NextSibling;
                bSuccess = true;
            }

            return bSuccess;
        }

        //
        // Gets the child node with the specified tag.
        //
        public bool FindChild2(string tag)
        {
            bool bSuccess = false;

            if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
            {
                XmlNode childNode = xmlCurrentNode.FirstChild;
                do
                {
                    // The first child with the exact, case-sensitive name is chosen. Later
                    // duplicates are ignored.
                    if (childNode.Name == tag)
                    {
                        xmlCurrentNode = childNode;
                        bSuccess = true;
                        break;
                    }

                    childNode = childNode.NextSibling;
                } while (childNode != null);
            }

            return bSuccess;
        }

        //
        // Gets the XML content for child node of the specified tag.
        //
        public string GetChildContent(string tag)
        {
            string strContent = String.Empty;

            if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
            {
                XmlNode childNode = xmlCurrentNode.FirstChild;
                do
                {
                    if (childNode.Name == tag)
                    {
                        if (childNode.HasChildNodes)
                        {
                            XmlNode grandChildNode = childNode.FirstChild;

                            do
                            {
                                if (grandChildNode.NodeType == XmlNodeType.Text ||
                                    grandChildNode.NodeType == XmlNodeType.CDATA)
                                {
                                    strContent = grandChildNode.Value;
                                    break;
                                }

                                grandChildNode = grandChildNode.NextSibling;
                            } while (grandChildNode != null);
                        }

                        break;
                    }

                    childNode = childNode.NextSibling;
                } while (childNode != null);
            }

            return strContent;
        }

        //
        // Gets the XML content for child node of the specified tag.
        //
        public string GetChildContent(string tag, ref bool bUpdate)
        {
            string strContent = String.Empty;
            bool bFind = false;
            // bUpdate starts true. When a matching child has text, bUpdate stays true and the text
            // is returned.
            bUpdate = true;
            if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
            {
                XmlNode childNode = xmlCurrentNode.FirstChild;
                do
                {
                    if (childNode.Name == tag)
                    {
                        bFind = true;
                        if (childNode.HasChildNodes)
                        {
                            XmlNode grandChildNode = childNode.FirstChild;

                            do
                            {
                                if (grandChildNode.NodeType == XmlNodeType.Text ||
                                    grandChildNode.NodeType == XmlNodeType.CDATA)
                                {
                                    strContent = grandChildNode.Value;
                                    break;
                                }

                                grandChildNode = grandChildNode.NextSibling;
                            } while (grandChildNode != null);
                        }
                        else
                        {
                            // With no text child, "<tag />" and "<tag></tag>" are told apart. A
                            // self-closed element sets bUpdate to false and an explicitly closed
                            // empty element sets it to true.
                            if ((childNode as XmlElement)?.IsEmpty == true)
                            {
                                bUpdate = false;
                            }
                            else if (childNode.OuterXml.Contains("/" + tag))
                            {
                                bUpdate = true;
                            }
                        }
                        break;
                    }
                    childNode = childNode.NextSibling;
                } while (childNode != null);
                // bUpdate is also false when no child has the tag. It stays true when the current
                // node has no children at all, because the initial true is never cleared in that
                // case.
                if (!bFind)
                {
                    bUpdate = false;
                }
            }

            return strContent;
        }

        //
        // Gets the XML content for child node of the specified index.
        //
        public string GetChildContentByIndex(int index)
        {
            string strContent = String.Empty;

            if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
            {
                // Item returns null for an out-of-range index, so a bad index gives an empty
                // string instead of throwing.
                XmlNode childNode = xmlCurrentNode.ChildNodes.Item(index);

                if (childNode != null && childNode.HasChildNodes)
                {
                    XmlNode grandChildNode = childNode.FirstChild;

                    do
                    {
                        if (grandChildNode.NodeType == XmlNodeType.Text)
                        {
                            strContent = grandChildNode.Value;
                            break;
                        }

                        grandChildNode = grandChildNode.NextSibling;
                    } while (grandChildNode != null);
                }
            }

            return strContent;
        }

        //
        // Updates the specifed attribute for the current node.
        //
        public bool UpdateAttribute(string name, string value)
        {
            bool bSuccess = false;

            if (xmlDoc != null && xmlCurrentNode != null && name != null)
            {
                XmlAttribute newAttr = xmlDoc.CreateAttribute(name);

                newAttr.Value = value;
                // Append on an attribute collection replaces any existing attribute with the same
                // name, so this both adds and updates. A null value becomes an empty attribute
                // value.
                xmlCurrentNode.Attributes.Append(newAttr);
                bSuccess = true;
            }

            return bSuccess;
        }

        //
        // Add the specifed attribute for the current node.
        //
        public bool AddAttribute(string name, string value)
        {
            bool bSuccess = false;

            if (xmlDoc != null && xmlCurrentNode != null && name != null)
            {
                XmlAttribute tmpAttr = xmlCurrentNode.Attributes[name];

                // AddAttribute leaves an existing attribute untouched and returns false for it.
                if (tmpAttr == null)
                {
                    XmlAttribute newAttr = xmlDoc.CreateAttribute(name);
                    newAttr.Value = value;
                    xmlCurrentNode.Attributes.Append(newAttr);
                    bSuccess = true;
                }
            }

            return bSuccess;
        }

        //
        // Clears the content of the current Node.
        // NOTE: The content of the Node and all of its children nodes are removed.
        // Only the Node itself as such will remain. For practically all applications,
        // this is the desired action.
        //
        public void Clear()
        {
            if (xmlCurrentNode != null)
            {
                xmlCurrentNode.RemoveAll();
            }
        }

        //
        // Gets the XML content, including tags, for the current view of the XML tree.
        //
        public string GetXml()
        {
            string strXml = String.Empty;

            if (xmlCurrentNode != null)
            {
                strXml = xmlCurrentNode.OuterXml;
            }

            return strXml;
        }

        //
        // Saves the XML content to an XML file.
        //
        public bool SaveXml(string fileName)
        {
            bool bSuccess = false;

            if (xmlDoc != null)
            {
                try
                {
                    if (xmlDecl != null)
                    {
                        // The declaration is inserted only if the serialized document has none
                        // yet. Repeated saves therefore do not add a second declaration.
                        string xml = xmlDoc.InnerXml.ToString();
                        if (!xml.Contains("<?xml"))
                        {
                            xmlDoc.InsertBefore(xmlDecl, xmlDoc.DocumentElement);
                        }
                    }

                    string path = System.IO.Path.GetDirectoryName(fileName);
                    // GetDirectoryName returns an empty string for a bare file name, which is
                    // saved in the working directory.
                    if (!String.IsNullOrEmpty(path) && !Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    if (IsRemainingSpaceEnough(fileName))
                    {
                        xmlDoc.Save(fileName);
                        bSuccess = true;
                    }

                }
                catch (Exception /* ex */)
                {
                }
            }

            return bSuccess;
        }

        //
        // Saves the XML content to an XML file for update
        //
        public bool SaveXmlForUpdate(string fileName)
        {
            bool bSuccess = false;
            if (xmlDoc != null)
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    System.IO.FileInfo fInfo = new System.IO.FileInfo(fileName);
                    // The read-only flag is cleared by replacing all attributes with Normal. Other
                    // flags such as Hidden are dropped as well. FileInfo.Attributes throws if the
                    // file does not exist, and that exception is outside the try block.
                    if (fInfo.Attributes.ToString().IndexOf("ReadOnly") != -1)
                    {
                        fInfo.Attributes = System.IO.FileAttributes.Normal;
                    }
                    if (xmlDoc != null)
                    {
                        try
                        {
                            if (IsRemainingSpaceEnough(fileName))
                            {
                                xmlDoc.Save(fileName);
                                bSuccess = true;
                            }

                        }
                        catch
                        {
                        }
                    }
                }
            }
            return bSuccess;
        }

        //
        // Save XML to a string
        //
        public string SaveXmlToString()
        {
            string strXml = "";
            if (xmlDoc != null)
            {
                try
                {
                    // As in SaveXml, the declaration is inserted only if the document has none
                    // yet.
                    if (xmlDecl != null && !xmlDoc.InnerXml.Contains("<?xml"))
                    {
                        xmlDoc.InsertBefore(xmlDecl, xmlDoc.DocumentElement);
                    }

                    System.IO.StringWriter stringWriter = new System.IO.StringWriter();
                    // The writer is not flushed before ToString. Output that is still buffered
                    // would be missing from the result.
                    XmlTextWriter output = new XmlTextWriter(stringWriter);
                    xmlDoc.WriteTo(output);
                    strXml = stringWriter.ToString();
                }
                catch
                {
                }
            }

            return strXml;
        }

        //
        // Set current node to the specific child
        //
        public bool GetChild2(int index)
        {
            bool bSuccess = false;
            XmlNode currentNode;
            if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
            {
                currentNode = xmlCurrentNode.ChildNodes.Item(index);

                if (currentNode != null)
                {
                    xmlCurrentNode = currentNode;
                    bSuccess = true;
                }
            }

            return bSuccess;
        }
        //
        // Set current node to the last child of the current node
        //
        public bool LastChild2()
        {
            bool bSuccess = false;

            if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
            {
                // The position moves to any kind of last node, including text. Tag and Content
                // then act on that node.
                xmlCurrentNode = xmlCurrentNode.LastChild;
                bSuccess = true;
            }

            return bSuccess;
        }

        //
        // Creates a cloned copy of the current XMLWrapper, positioning the cloned
        // copy's current node to point to the root of the XML document.
        //
        public XMLWrapper GetRoot()
        {
            XMLWrapper xmlRoot = new XMLWrapper();

            if (xmlDoc != null)
            {
                // All wrappers built from one another share one XmlDocument and one declaration.
                // Edits through any of them are visible to all, and only the current node is
                // private to each.
                xmlRoot.xmlDoc = xmlDoc;
                xmlRoot.xmlDecl = xmlDecl;
                xmlRoot.xmlCurrentNode = xmlRoot.xmlDoc.DocumentElement;
            }

            return xmlRoot;
        }

        //
        // Creates a cloned copy of the current XMLWrapper positioning the cloned copy's
        // current node to the defined first child of the current node. Uses the current
        // node itself for navigation.
        //
        public XMLWrapper FirstChild()
        {
            XMLWrapper xmlChild = null;

            if (xmlCurrentNode != null && xmlCurrentNode.FirstChild != null)
            {
                xmlChild = new XMLWrapper();
                xmlChild.xmlDoc = xmlDoc;
                xmlChild.xmlDecl = xmlDecl;
                xmlChild.xmlCurrentNode = xmlCurrentNode.FirstChild;
            }

            return xmlChild;
        }

        //
        // Creates a cloned copy of the current XMLWrapper, positioning the cloned copy's
        // current node to the child node with the specified tag.
        //
        public XMLWrapper FindChild(string tag)
        {
            XMLWrapper xmlChild = null;

            if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
            {
                XmlNode childNode = xmlCurrentNode.FirstChild;
                do
                {
                    if (childNode.Name == tag)
                    {
                        xmlChild = new XMLWrapper();
                        xmlChild.xmlDoc = xmlDoc;
                        xmlChild.xmlDecl = xmlDecl;
                        xmlChild.xmlCurrentNode = childNode;
                        break;
                    }

                    childNode = childNode.NextSibling;
                } while (childNode != null);
            }

            return xmlChild;
        }

        //
        // Creates a cloned copy of the current XMLWrapper, positioning the cloned
        // copy's current node to the child with the specified integer index (first child
        // would have the index 0, second 1, etc.)
        //
        public XMLWrapper GetChild(int index)
        {
            XMLWrapper xmlChild = null;

            if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
            {
                XmlNode childNode = xmlCurrentNode.ChildNodes.Item(index);

                if (childNode != null)
                {
                    xmlChild = new XMLWrapper();
                    xmlChild.xmlDoc = xmlDoc;
                    xmlChild.xmlDecl = xmlDecl;
                    xmlChild.xmlCurrentNode = childNode;
                }
            }

            return xmlChild;
        }

        //
        // Creates a cloned copy of the current XMLWrapper, positioning the cloned
        // copy's current node to the last child node.
        // NOTE: In the event there is only one child node, it will position the
        // clone's "current node" to the single child node under consideration.
        //
        public XMLWrapper LastChild()
        {
            XMLWrapper xmlChild = null;

            if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
            {
                xmlChild = new XMLWrapper();
                xmlChild.xmlDoc = xmlDoc;
                xmlChild.xmlDecl = xmlDecl;
                xmlChild.xmlCurrentNode = xmlCurrentNode.LastChild;
            }

            return xmlChild;
        }

        //
        // Creates a cloned copy of the current XMLWrapper, positioning the cloned copy's
        // current node to the passed-in tag. Does not update current node's position.
        //
        public XMLWrapper GetChildWithTag(string tag)
        {
            XMLWrapper xmlChild = null;

            if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
            {
                XmlNode childNode = xmlCurrentNode.FirstChild;
                do
                {
                    if (childNode.Name == tag)
                    {
                        xmlChild = new XMLWrapper();
                        xmlChild.xmlDoc = xmlDoc;
                        xmlChild.xmlDecl = xmlDecl;
                        xmlChild.xmlCurrentNode = childNode;
                        break;
                    }

                    childNode = childNode.NextSibling;
                } while (childNode != null);
            }

            return xmlChild;
        }

        //
        // Creates a cloned copy of the current XMLWrapper, positioning the cloned copy's
        // current node to the nth child of the current node that has the specified tag
        // (starting from index 0!).
        // E.g. for the XMLWrapper for a root node <CONTAINER>, call it myContainer. To get
        // a reference to the third <ITEM> child (if any), we can call
        // myContainer.GetNthChildWithTag("ITEM", 2).
        //
        public XMLWrapper GetNthChildWithTag(string tag, int n)
        {
            XMLWrapper xmlChild = null;

            if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
            {
                int j = 0;
                XmlNode childNode = xmlCurrentNode.FirstChild;
                do
                {
                    // j advances only on tag matches, so n counts among same-named siblings. For
                    // example, with children ITEM, X, ITEM and n = 1, the third child is returned.
                    if (childNode.Name == tag && n == j++)
                    {
                        xmlChild = new XMLWrapper();
                        xmlChild.xmlDoc = xmlDoc;
                        xmlChild.xmlDecl = xmlDecl;
                        xmlChild.xmlCurrentNode = childNode;
                        break;
                    }

                    childNode = childNode.NextSibling;
                } while (childNode != null);
            }

            return xmlChild;
        }

        //
        // Creates a cloned copy of the current XMLWrapper, positioning the cloned copy's
        // current node to the next sibling of the current node.
        //
        public XMLWrapper NextSibling()
        {
            XMLWrapper xmlSibling = null;

            if (xmlCurrentNode != null && xmlCurrentNode.NextSibling != null)
            {
                xmlSibling = new XMLWrapper();
                xmlSibling.xmlDoc = xmlDoc;
                xmlSibling.xmlDecl = xmlDecl;
                xmlSibling.xmlCurrentNode = xmlCurrentNode.NextSibling;
            }

            return xmlSibling;
        }

        //
        // Creates a cloned copy of the current XMLWrapper, positioning the cloned copy's
        // current node to the parent of the current node.
        //
        public XMLWrapper GetParent()
        {
            XMLWrapper xmlParent = null;

            if (xmlCurrentNode != null && xmlCurrentNode.ParentNode != null)
            {
                xmlParent = new XMLWrapper();
                xmlParent.xmlDoc = xmlDoc;
                xmlParent.xmlDecl = xmlDecl;
                xmlParent.xmlCurrentNode = xmlCurrentNode.ParentNode;
            }

            return xmlParent;
        }

        //
        // Creates a new child node with the specified name and content, appends it to
        // the current node's existing children (if there are any) and returns the created
        // child as another XML wrapper.
        //
        public XMLWrapper NewChild(string tag, string content)
        {
            XMLWrapper xmlChild = null;

            if (xmlDoc != null && xmlCurrentNode != null && tag != null)
            {
                XmlNode newChild = xmlDoc.CreateElement(tag);
                newChild.InnerText = content;
                xmlCurrentNode.AppendChild(newChild);

                xmlChild = new XMLWrapper();
                xmlChild.xmlDoc = xmlDoc;
                xmlChild.xmlDecl = xmlDecl;
                xmlChild.xmlCurrentNode = newChild;
            }

            return xmlChild;
        }

        //
        // Creates a new child node with the specified name and content, appends it at
        // the beginning to the current node's existing children (if there are any) and
        // returns the created child as another XML wrapper.
        //
        public XMLWrapper NewChildToFirst(string tag, string content)
        {
            XMLWrapper xmlChild = null;

            if (xmlDoc != null && xmlCurrentNode != null && tag != null)
            {
                XmlNode newChild = xmlDoc.CreateElement(tag);
                newChild.InnerText = content;
                xmlCurrentNode.PrependChild(newChild);

                xmlChild = new XMLWrapper();
                xmlChild.xmlDoc = xmlDoc;
                xmlChild.xmlDecl = xmlDecl;
                xmlChild.xmlCurrentNode = newChild;
            }

            return xmlChild;
        }

        //
        // Clears the content of the last child of the root node.
        //
        public bool DeleteLastChild()
        {
            // RemoveAll empties the node but leaves it in place.
            bool result = false;
            if (xmlDoc != null)
            {
                int count = xmlDoc.DocumentElement.ChildNodes.Count;
                if (count > 0)
                {
                    XmlNode node = xmlDoc.DocumentElement.ChildNodes.Item(count - 1);
                    node.RemoveAll();
                    result = true;
                }
            }
            return result;
        }

        //
        // Deletes the last child of the current node.
        //
        public bool DeleteCurrentNodeLastChild()
        {
            bool result = false;
            if (xmlDoc != null)
            {
                // Only xmlDoc is checked, so a null current node throws here.
                int count = xmlCurrentNode.ChildNodes.Count;
                if (count > 0)
                {
                    XmlNode node = xmlCurrentNode.ChildNodes.Item(count - 1);
                    xmlCurrentNode.RemoveChild(node);
                }
            }
            return result;
        }

        //
        // Deletes the child ( parameters: name, value, visited child counter)
        // If success, return true, else return false.
        //
        public bool DeleteChild(string name, string value, ref int index)
        {
            bool result = false;
            if (xmlDoc != null)
            {
                // This overload always works on the document root and ignores the current node.
                XmlNode rootNode = xmlDoc.DocumentElement;
                if (rootNode.ChildNodes.Count > 0)
                {
                    XmlNodeList childNodes = rootNode.ChildNodes;
                    // The children are copied first: removing one from the live list would skip the next.
                    foreach (XmlNode node in childNodes.Cast<XmlNode>().ToList())
                    {
                        // index counts every child visited in the root, matched or not. It
                        // accumulates onto the caller's value, so callers must reset it.
                        index = index + 1;
                        XmlElement rootChild = node as XmlElement;
                        if (rootChild == null)
                            continue;
                        // GetAttribute returns an empty string for a missing attribute. An empty
                        // value therefore matches every child that lacks the attribute.
                        if (rootChild.GetAttribute(name).Equals(value))
                        {
                            rootNode.RemoveChild(rootChild);
                            result = true;
                        }
                        else
                        {
                            XmlNodeList grandChildNodes = rootChild.ChildNodes;
                            foreach (XmlNode grandChildNode in grandChildNodes)
                            {
                                XmlElement grandChild = grandChildNode as XmlElement;
                                if (grandChild != null && grandChild.Name.Equals(name) && grandChild.InnerText.Equals(value))
                                {
                                    rootNode.RemoveChild(rootChild);
                                    result = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        //
        // Deletes the child ( parameters: name, value )
        // If success, return true, else return false.
        //
        public bool DeleteChild(string name, string value)
        {
            bool result = false;
            if (xmlDoc != null)
            {
                // Same as the overload above but relative to the current node. xmlCurrentNode must
                // be non-null, because only xmlDoc is checked.
                XmlNode rootNode = xmlCurrentNode;
                if (rootNode.ChildNodes.Count > 0)
                {
                    XmlNodeList childNodes = rootNode.ChildNodes;
                    foreach (XmlNode node in childNodes.Cast<XmlNode>().ToList())
                    {
                        XmlElement rootChild = node as XmlElement;
                        if (rootChild == null)
                            continue;
                        if (rootChild.GetAttribute(name).Equals(value))
                        {
                            rootNode.RemoveChild(rootChild);
                            result = true;
                        }
                        else
                        {
                            XmlNodeList grandChildNodes = rootChild.ChildNodes;
                            foreach (XmlNode grandChildNode in grandChildNodes)
                            {
                                XmlElement grandChild = grandChildNode as XmlElement;
                                if (grandChild != null && grandChild.Name.Equals(name) && grandChild.InnerText.Equals(value))
                                {
                                    rootNode.RemoveChild(rootChild);
                                    result = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        //
        // Adds to the current node a tree of nodes defined by the passed-in XMLWrapper
        // (must be an interior node in a tree of which other nodes may already exist).
        // Returns success if appended OK, false otherwise.
        //
        public bool AddChildTree(XMLWrapper tree)
        {
            bool bSuccess = false;

            if (tree != null && tree.xmlCurrentNode != null && xmlCurrentNode != null)
            {
                // Importing copies the subtree into this document, so the source tree is left
                // unchanged. xmlDoc must be non-null, because only the two current nodes are
                // checked.
                XmlNode importedNode = xmlDoc.ImportNode(tree.xmlCurrentNode, true);
                xmlCurrentNode.AppendChild(importedNode);
                bSuccess = true;
            }

            return bSuccess;
        }

        //
        // Looks for the first node, starting at the current node of the passed-in XML
        // wrapper (or at this wrapper's current node if none is passed), with the
        // specified tag, attribute name and attribute value. Updating the current node
        // accordingly if the search was successful.
        //
        public bool SearchForAttribute2(
            XMLWrapper after, string tag, string attr, string valuePattern)
        {
            bool bSuccess = false;

            // The search begins at the other wrapper's node but sets this wrapper's current node
            // on success. Both wrappers must share the same document for the result to be
            // meaningful.
            XmlNode rootNode = (after == null ? xmlCurrentNode : after.xmlCurrentNode);

            if (rootNode != null)
            {
                XmlNode currentChild = rootNode;
                while (true)
                {
                    // A node that lacks the attribute doesn't match. Tag matching ignores case, but the
                    // value comparison is exact.
                    if (currentChild.Name.ToLowerInvariant() == tag.ToLowerInvariant() &&
                        currentChild.Attributes?[attr]?.Value == valuePattern)
                    {
                        xmlCurrentNode = currentChild;
                        bSuccess = true;
                        break;
                    }

                    // Go depth first, then breath, then parent's breath.
                    if (currentChild.HasChildNodes)
                        currentChild = currentChild.FirstChild;
                    else if (currentChild.NextSibling != null)
                        currentChild = currentChild.NextSibling;
                    else
                    {
                        // Climb to the nearest ancestor that has a next sibling.
                        while (currentChild.ParentNode != null && currentChild.ParentNode.NextSibling == null)
                            currentChild = currentChild.ParentNode;
                        if (currentChild.ParentNode == null)
                            break;
                        currentChild = currentChild.ParentNode.NextSibling;
                    }
                }
            }

            return bSuccess;
        }

        public UInt64 getXmlSize()
        {
            // Converts the last measured byte count to kilobytes, rounded up by adding one. For
            // example, 2048 bytes gives 3 and 0 bytes gives 1. The value is 0-based only until
            // IsRemainingSpaceEnough has run once.
            return xmlSize / 1024 + 1;
        }
        /// <summary>
        /// Returns true only when the serialized document fits in the free bytes available to the
        /// caller on the drive (the mounted volume) of the path. Any exception, or a null or empty
        /// path, yields false, so SaveXml and SaveXmlForUpdate then write nothing and report failure.
        /// </summary>
        public bool IsRemainingSpaceEnough(string path)
        {
            bool ret = false;
            long freespace = 0;
            MemoryStream xmlStream = new MemoryStream();
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    // The drive is the one whose root is the longest start of the full path, as
                    // "D:\" for "D:\logs\a.xml" or the mount point of a Unix path. A relative path
                    // is taken from the current directory.
                    string fullPath = Path.GetFullPath(path);
                    DriveInfo drive = null;
                    foreach (DriveInfo candidate in DriveInfo.GetDrives())
                    {
                        string root = candidate.RootDirectory.FullName;
                        if (fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                            && (drive == null || root.Length > drive.RootDirectory.FullName.Length))
                        {
                            drive = candidate;
                        }
                    }
                    freespace = drive.AvailableFreeSpace;
                    // The size is measured by serializing the whole document into memory. A large
                    // document is therefore built twice per save, once here and once by the real
                    // Save.
                    xmlDoc.Save(xmlStream);
                    // The byte count is kept in xmlSize so that getXmlSize can report it after the
                    // check.
                    xmlSize = Convert.ToUInt64(xmlStream.Length);
                    if (xmlStream.Length > freespace)
                    {
                        ret = false;
                    }
                    else
                    {
                        ret = true;
                    }
                    xmlStream.Close();
                }
            }
            catch (Exception)
            {
                xmlStream.Close();
            }
            return ret;
        }

        //Clear current child
        public bool ClearCurrentChild()
        {
            bool result = true;
            try
            {
                // RemoveChild throws if the current node is not a direct child of the root. This
                // is reported as false. On success the position moves back to the root.
                xmlDoc.DocumentElement.RemoveChild(xmlCurrentNode);
                xmlCurrentNode = xmlDoc.DocumentElement;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        //Clear current child
        public bool ClearCurrentChild(string parentNode)
        {
            bool result = true;
            try
            {
                // The parent is the first element in the document with that tag name. An unknown
                // tag throws, and this returns false.
                xmlDoc.GetElementsByTagName(parentNode)[0].RemoveChild(xmlCurrentNode);
                xmlCurrentNode = xmlDoc.DocumentElement;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        public string GetChildContentsByAttribute(string childName, string childAttributeName,
            string childAttributeValue)
        {
            string content = "";
            if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
            {
                XmlNode childNode = xmlCurrentNode.FirstChild;
                do
                {
                    if (childNode.Name == childName)
                    {
                        if (childNode != null && childNode.Attributes != null)
                        {
                            XmlAttribute childAttr = childNode.Attributes[childAttributeName];
                            if (childAttr != null && childAttr.Value == childAttributeValue)
                            {
                                if (childNode.HasChildNodes)
                                {
                                    XmlNode grandChildNode = childNode.FirstChild;

                                    do
                                    {
                                        if (grandChildNode.NodeType == XmlNodeType.Text ||
                                            grandChildNode.NodeType == XmlNodeType.CDATA)
                                        {
                                            content = grandChildNode.Value;
                                            break;
                                        }

                                        grandChildNode = grandChildNode.NextSibling;
                                    } while (grandChildNode != null);
                                }

                                break;
                            }
                        }
                    }

                    childNode = childNode.NextSibling;
                } while (childNode != null);
            }

            return content;
        }

        public string GetChildContentsByAttribute(string childName, string childAttributeName,
                string childAttributeValue, ref bool bUpdate)
        {
            string content = "";
            bool find = false;
            bUpdate = true;
            if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
            {
                XmlNode childNode = xmlCurrentNode.FirstChild;
                do
                {
                    if (childNode.Name == childName)
                    {
                        if (childNode != null && childNode.Attributes != null)
                        {
                            XmlAttribute childAttr = childNode.Attributes[childAttributeName];
                            if (childAttr != null && childAttr.Value == childAttributeValue)
                            {
                                if (childNode.HasChildNodes)
                                {
                                    XmlNode grandChildNode = childNode.FirstChild;

                                    do
                                    {
                                        if (grandChildNode.NodeType == XmlNodeType.Text ||
                                            grandChildNode.NodeType == XmlNodeType.CDATA)
                                        {
                                            content = grandChildNode.Value;
                                            find = true;
                                            break;
                                        }

                                        grandChildNode = grandChildNode.NextSibling;
                                    } while (grandChildNode != null);
                                }
                                else
                                {
                                    // Same self-closed versus explicitly closed test as in
                                    // GetChildContent; an explicitly closed element counts as
                                    // found, so its true survives the final check.
                                    if ((childNode as XmlElement)?.IsEmpty == true)
                                    {
                                        bUpdate = false;
                                    }
                                    else if (childNode.OuterXml.Contains("/" + childName))
                                    {
                                        bUpdate = true;
                                        find = true;
                                    }
                                }

                                break;
                            }
                        }
                    }

                    childNode = childNode.NextSibling;
                } while (childNode != null);
                if (!find)
                {
                    bUpdate = false;
                }
            }

            return content;
        }

        public string GetChildAttriValueByAttributesOne(string childName,
                                                        string childAttriOne)
        {
            string content = "";
            if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
            {
                XmlNode childNode = xmlCurrentNode.FirstChild;
                do
                {
                    if (childNode.Name == childName)
                    {
                        if (childNode != null && childNode.Attributes != null)
                        {
                            XmlAttribute childAttri = childNode.Attributes[childAttriOne];
                            if (childAttri != null)
                            {
                                content = childAttri.Value;
                                break;
                            }
                        }
                    }
                    childNode = childNode.NextSibling;
                } while (childNode != null);
            }

            return content;
        }

        public string GetChildAttriValueByDeffAttributes(string childName,
                                                         string childAttriOne,
                                                         string childAttriOneValue,
                                                         string childAttriTow)
        {
            string content = "";
            if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
            {
                XmlNode childNode = xmlCurrentNode.FirstChild;
                do
                {
                    if (childNode.Name == childName)
                    {
                        if (childNode != null && childNode.Attributes != null)
                        {
                            XmlAttribute childAttri = childNode.Attributes[childAttriOne];
                            if (childAttri != null && childAttri.Value == childAttriOneValue)
                            {
                                XmlAttribute childAttriTmp = childNode.Attributes[childAttriTow];
                                if (childAttriTmp != null)
                                {
                                    content = childAttriTmp.Value;
                                    break;
                                }
                            }
                        }
                    }
                    childNode = childNode.NextSibling;
                } while (childNode != null);
            }

            return content;
        }

        public string GetChildAttriValueByDeffAttributes(string childName,
                                                        string childAttriOne,
                                                        string childAttriOneValue,
                                                        string childAttriTow,
                                                        ref bool bUpdate)
        {
            string content = "";
            bool find = false;
            // Unlike the other bUpdate overloads, this one starts false. It becomes true only when
            // the second attribute is found on a child that matches the first attribute.
            bUpdate = false;
            if (xmlCurrentNode != null && xmlCurrentNode.HasChildNodes)
            {
                XmlNode childNode = xmlCurrentNode.FirstChild;
                do
                {
                    if (childNode.Name == childName)
                    {
                        if (childNode != null && childNode.Attributes != null)
                        {
                            XmlAttribute childAttri = childNode.Attributes[childAttriOne];
                            if (childAttri != null && childAttri.Value == childAttriOneValue)
                            {
                                XmlAttribute childAttriTmp = childNode.Attributes[childAttriTow];
                                if (childAttriTmp != null)
                                {
                                    content = childAttriTmp.Value;
                                    bUpdate = true;
                                    find = true;
                                    break;
                                }
                            }
                        }
                    }
                    childNode = childNode.NextSibling;
                } while (childNode != null);
                if (!find)
                {
                    bUpdate = false;
                }
            }
            return content;
        }
    }
}
