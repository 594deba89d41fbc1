/*
 * Wraps one XmlDocument together with a cursor node, so callers can load XML from a file, a string
 * or an HTTP response, move the cursor, read child text, search for records, build elements and
 * save to disk. Navigation comes in two forms: methods that return a new wrapper sharing the same
 * document but pointing at another node, and the methods ending in 2, which move this instance's
 * own cursor and report success with a bool. Because wrappers share the document, a load or
 * CreateRoot through any of them replaces the content all of them see, while each keeps its own
 * cursor. Before saving, the document is serialized in memory and its size is compared with the
 * free space on the target drive.
 */
using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace XmlUtilities
{
	public class Xml
	{
		/// <summary>
		/// Passed by reference to each wrapper created by FirstChild, NextSibling, CreateRoot or
		/// NewChild.
		/// </summary>
		private XmlDocument xmlDoc;
		/// <summary>
		/// Cursor that most reads and moves start from; it stays null if loading the placeholder in
		/// the constructor failed.
		/// </summary>
		private XmlNode xmlCurrentNode;
		/// <summary>
		/// Copied into each derived wrapper; SaveXml inserts it ahead of the root element when it
		/// is not null.
		/// </summary>
		private XmlDeclaration xmlDecl;
        /// <summary>
        /// Byte length of the last in-memory serialization made by IsRemainingSpaceEnough.
        /// </summary>
        private ulong xmlSize;
        

        [DllImport("kernel32.dll")]
        private static extern bool GetDiskFreeSpaceEx(string lpDirectoryName,
            out ulong lpFreeBytesAvailable,
            out ulong lpTotalNumberOfBytes,
            out ulong lpTotalNumberOfFreeBytes);
		
		/// <summary>
		/// Loads an empty placeholder root element, so the cursor points at a node before any real
		/// load.
		/// </summary>
		public Xml()
        {
			xmlDoc = new XmlDocument();
			try {
				xmlDoc.LoadXml("<unnamed/>");
				xmlCurrentNode = xmlDoc.DocumentElement;
			}
            catch (Exception){
			}
		}
         
        /// <summary>
        /// Any exception from File.Exists is swallowed and reported as false.
        /// </summary>
        static private bool FileExists(string sPathName)
        {
            try
            {
                return File.Exists(sPathName);
            }
            catch (Exception)
            {
                return false;
            }
        }
		
		
		/// <summary>
		/// On success the cursor moves to the new root element; a null or empty name or a failed
		/// load returns false and leaves the cursor as it was.
		/// </summary>
		public bool LoadXmlFile(string fileName)
		{
			bool retVal = false;
			if (!string.IsNullOrEmpty(fileName)) {
				try {
					xmlDoc.Load(fileName);
					xmlCurrentNode = xmlDoc.DocumentElement;
					retVal = true;
				}
                catch (Exception){
					return retVal;
				}
			}
			return retVal;
		}

        /// <summary>
        /// Same contract as LoadXmlFile, but parses the markup from a string.
        /// </summary>
        public bool LoadXml(string xmlData)
		{
			bool retVal = false;
			if (!string.IsNullOrEmpty(xmlData)) {
				try {
					xmlDoc.LoadXml(xmlData);
					xmlCurrentNode = xmlDoc.DocumentElement;
					retVal = true;
				}
                catch (Exception){
					return retVal;
				}
			}
			return retVal;
		}
		
		/// <summary>
		/// Returns null when the cursor has no children; the returned cursor can be any node type,
		/// such as a text node.
		/// </summary>
		public Xml FirstChild()
		{
			Xml xml = null;
			if(xmlCurrentNode != null && xmlCurrentNode.HasChildNodes) {
				xml = new Xml();
				xml.xmlDoc = xmlDoc;
				xml.xmlDecl = xmlDecl;
				xml.xmlCurrentNode = xmlCurrentNode.FirstChild;
			}
			return xml;
		}
		
		/// <summary>
		/// Moves in place; returns false and keeps the cursor when there is no first child.
		/// </summary>
		public bool FirstChild2()
		{
			bool retVal = false;
			if(xmlCurrentNode != null && (xmlCurrentNode.FirstChild != null)) {
				xmlCurrentNode = xmlCurrentNode.FirstChild;
				retVal = true;
			}
			return retVal;
		}
		
		/// <summary>
		/// Matches tag case-sensitively against direct children, stops at the first match, and
		/// returns that child's first text or CDATA value. For example, with the cursor on
		/// &lt;r&gt;&lt;a&gt;&lt;!--x--&gt;hi&lt;/a&gt;&lt;a&gt;yo&lt;/a&gt;&lt;/r&gt;,
		/// GetChildContent("a") skips the comment and returns "hi"; the second a is never read.
		/// Returns an empty string when nothing matches or the match holds no text.
		/// </summary>
		public string GetChildContent(string tag)
		{
			string retVal = string.Empty;
			if(xmlCurrentNode != null && xmlCurrentNode.HasChildNodes) {
				XmlNode node = xmlCurrentNode.FirstChild;
				while(node != null) {
					if(node.Name == tag) {
						if(node.HasChildNodes) {
							XmlNode node2 = node.FirstChild;
							while(node2 != null)
                            {
								if(node2.NodeType == XmlNodeType.Text || node2.NodeType == XmlNodeType.CDATA)
                                {
									retVal = node2.Value;
									break;
								}
								node2 = node2.NextSibling;
							}
						}
						break;
					}
					node = node.NextSibling;
				}
			}
			return retVal;
		}
		
       
		    
		/// <summary>
		/// Returns null at the last sibling; this wrapper's cursor is unchanged.
		/// </summary>
		public Xml NextSibling()
		{
			Xml xml = null;
			if(xmlCurrentNode != null && xmlCurrentNode.NextSibling != null) {
				xml = new Xml();
				xml.xmlDoc = xmlDoc;
				xml.xmlDecl = xmlDecl;
				xml.xmlCurrentNode = xmlCurrentNode.NextSibling;
			}
			return xml;
		}
        		
		public bool LastChild2()
		{
			bool retVal = false;
			if(xmlCurrentNode != null && xmlCurrentNode.HasChildNodes) {
				xmlCurrentNode = xmlCurrentNode.LastChild;
				retVal = true;
			}
			return retVal;
		}
        		
		/// <summary>
		/// Walks the nodes in document order, starting at the cursor and comparing names
		/// case-insensitively. For a matching element whose first child is text equal to
		/// contentPattern, the cursor is left on the element's parent (the record). A mismatch
		/// jumps to the record's next sibling, or returns null if there is none. Example: for
		/// &lt;list&gt;&lt;rec&gt;&lt;id&gt;1&lt;/id&gt;&lt;/rec&gt;&lt;rec&gt;&lt;id&gt;2&lt;/id&gt;&lt;/rec&gt;&lt;/list&gt;
		/// with tag "id", pattern "2" and the cursor on list, "1" fails, the walk moves to the
		/// second rec, and the cursor ends there. Returns this.
		/// </summary>
		public Xml FindNextRecord(string tag, string contentPattern)
        {
            if (xmlCurrentNode != null)
            {
                for (; ; )
                {
                    if (xmlCurrentNode.Name.ToLower() == tag.ToLower() && xmlCurrentNode.HasChildNodes)
                    {
                        // Only a matching element with children is entered; an empty element is
                        // passed over by the walk below.
                        xmlCurrentNode = xmlCurrentNode.FirstChild;
                        // If the first child is not text or CDATA, the cursor stays on it and the
                        // next pass walks inside it.
                        if ((xmlCurrentNode.NodeType == XmlNodeType.Text) ||
                            (xmlCurrentNode.NodeType == XmlNodeType.CDATA))
                        {
                            if (xmlCurrentNode.Value == contentPattern)
                            {
                                // Climbs from the text node past the matched element to the record
                                // that contains it.
                                xmlCurrentNode = xmlCurrentNode.ParentNode.ParentNode;
                                break;
                            }
                            else
                            {
                                // A mismatch skips the rest of this record, including any later
                                // matching elements inside it.
                                xmlCurrentNode = xmlCurrentNode.ParentNode.ParentNode;
                                if (xmlCurrentNode.NextSibling != null)
                                {
                                    xmlCurrentNode = xmlCurrentNode.NextSibling;
                                    continue;
                                }
                                else
                                    return null;
                            }
                        }
                        continue;
                    }

                    if (xmlCurrentNode.HasChildNodes == true)
                        xmlCurrentNode = xmlCurrentNode.FirstChild;
                    else if (xmlCurrentNode.NextSibling != null)
                        xmlCurrentNode = xmlCurrentNode.NextSibling;
                    else
                    {
                        // Climb to the nearest ancestor that has a next sibling.
                        XmlNode ancestor = xmlCurrentNode.ParentNode;
                        // When no ancestor has a next sibling the walk is finished, and the cursor
                        // stays on the last leaf it reached.
                        while (ancestor != null && ancestor.NextSibling == null)
                            ancestor = ancestor.ParentNode;
                        if (ancestor != null)
                            xmlCurrentNode = ancestor.NextSibling;
                        else
                            break;
                    }
                }
            }
            return this;
        }
		
		 
		/// <summary>
		/// Evaluates tag as an XPath expression over the whole document of after, not from its
		/// cursor. For each selected node whose first child is text or CDATA equal to
		/// contentPattern, it sets after's cursor to that text node, so the last match in the list
		/// wins. An invalid expression is caught and returns false.
		/// </summary>
		public bool SearchForContent2(Xml after,
			string tag, string contentPattern)
		{
			bool retVal = false;
			
			if(after == null)
				throw new ArgumentNullException("after parameter null");
			if(after.xmlDoc == null) {
				return false;
			}
			
			XmlNodeList nodes;
			try {
				nodes = after.xmlDoc.SelectNodes (tag);
				foreach (XmlNode node in nodes) {
					// we will select an XML tag as long as it has more than 
					// an empty CDATA. Otherwise we would be selecting the
					// outer tags!
					if(node.FirstChild != null &&
						(node.FirstChild.NodeType == XmlNodeType.CDATA || node.FirstChild.NodeType ==XmlNodeType.Text)) {
						if(contentPattern == node.FirstChild.Value) {
							after.xmlCurrentNode = node.FirstChild;
							retVal = true;
						}
					}
				}
			}
			catch {
				return false;
			}
			return retVal;
		}
		
		/// <summary>
		/// From the root element the parent is the document node itself, so this still succeeds; it
		/// returns false only at the document node.
		/// </summary>
		public bool GetParent2()
		{
			bool retVal = false;
			if(xmlCurrentNode != null && xmlCurrentNode.ParentNode != null) {
				xmlCurrentNode = xmlCurrentNode.ParentNode;
				retVal = true;
			}
			return retVal;
		}
		
		
		/// <summary>
		/// Does not depend on this instance; it returns null on an empty link or a failed request.
		/// </summary>
		public Xml HttpGet(string link)
		{
			Xml data = null;
			if(!string.IsNullOrEmpty(link)) {
				try {
					WebRequest request = WebRequest.Create (link);
					WebResponse response = request.GetResponse ();
					// The response and reader are not closed here; a failed download returns
					// null, while invalid XML or an empty body yields an instance with the
					// placeholder root.
					StreamReader sr = new StreamReader (response.GetResponseStream ());
					string result = sr.ReadToEnd();
					data = new Xml();
					data.LoadXml(result);
				}
				catch (Exception){
					return null;
				}
			}
			return data;
		}
		
		
		/// <summary>
		/// Replaces the shared document with a single empty root named sRootName; this instance's
		/// cursor still refers to a node from the old content. An invalid name makes LoadXml throw
		/// out of this method.
		/// </summary>
		public Xml CreateRoot(string sRootName)
		{
			Xml xml = null;
			if(xmlDoc != null && sRootName != null) {
				xmlDoc.LoadXml("<" + sRootName + "/>");
				xml = new Xml();
				xml.xmlDoc = xmlDoc;
				xml.xmlDecl = xmlDecl;
				xml.xmlCurrentNode = xmlDoc.DocumentElement;
			}
			return xml;
		}
		
		
		/// <summary>
		/// Setting InnerText stores content as escaped text, not parsed markup. Returns a wrapper
		/// on the new element, or null when the cursor or tag is null.
		/// </summary>
		public Xml NewChild(string tag, string content)
		{
			Xml xml = null;
			if(xmlDoc != null && xmlCurrentNode != null && tag != null) {
        		XmlNode node = xmlDoc.CreateElement(tag);
        		node.InnerText = content;
        		xmlCurrentNode.AppendChild(node);
        		xml = new Xml();
				xml.xmlDoc = xmlDoc;
				xml.xmlDecl = xmlDecl;
				xml.xmlCurrentNode = node;
			}
        	return xml;
		}
		
		 
		/// <summary>
		/// Unlike SaveXml, this does not insert the declaration.
		/// </summary>
		public bool SaveXmlForUpdate(string fileName)
		{
			bool retVal = false;
			if((xmlDoc != null) && !string.IsNullOrEmpty(fileName)) {
                FileInfo fi = new FileInfo(fileName);
                	// If file read only then change it to normal
                	if(fi.Attributes.ToString().IndexOf("ReadOnly") != -1)
                   		fi.Attributes = FileAttributes.Normal;
                   		
				if(xmlDoc != null) {
					try {
						// make sure we have remaining space
						if (IsRemainingSpaceEnough(fileName))
						{
							xmlDoc.Save(fileName);
							retVal = true;
						}
					} 
					catch {
					}
				}
			}
			return retVal;
		}

        public bool SaveXml(string fileName)
        {
            bool retVal = false;
            if (xmlDoc != null)
            {
                try
                {
                    // We need to append the XmlDeclaration before saving a new document
                    if (xmlDecl != null)
                    {
                        // Calling this on a later save moves the declaration instead of adding a
                        // second one, because InsertBefore first detaches a node that is already
                        // in the tree.
                        xmlDoc.InsertBefore(xmlDecl, xmlDoc.DocumentElement);
                    }
                    // make sure we have remaining space
                    if (IsRemainingSpaceEnough(fileName))
                    {
                        xmlDoc.Save(fileName);
                        retVal = true;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("---" + e.Message);
                }
            }
            return retVal;
        }

        // make sure we have remaining space before file creation
        public bool IsRemainingSpaceEnough(string path)
        {
            bool retVal = false; ulong freebytes = 0, totalbytes = 0, totalfreebytes = 0;
            string sDriveLetter = String.Empty;
            MemoryStream memStrmAvailableSize = new MemoryStream();
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    sDriveLetter = path.Substring(0, 1);
                    string pattern = @"\b[a-z]:\\.*"; // is like 'e:\File .*'
                    MatchCollection matches2 = System.Text.RegularExpressions.Regex.Matches(path, pattern, RegexOptions.IgnoreCase);
                    if (matches2.Count <= 0)
                    {
                        sDriveLetter = Environment.CurrentDirectory.Substring(0, 1);
                    }
                    sDriveLetter = sDriveLetter + ":" + @"\";
                    GetDiskFreeSpaceEx(sDriveLetter, out freebytes, out totalbytes, out totalfreebytes);
                    xmlDoc.Save(memStrmAvailableSize);
                    this.xmlSize = Convert.ToUInt64(memStrmAvailableSize.Length);
                    if (this.xmlSize > freebytes)
                        retVal = false;
                    else
                        retVal = true;
                    memStrmAvailableSize.Close();
                }
            }
            catch (Exception)
            {
                memStrmAvailableSize.Close();
            }
            return retVal;
        }
	}
}
