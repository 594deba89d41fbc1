/*
 * Reads decision-tree reports from XML back into dtDtree objects. The constructor opens a reader
 * on the file, and ReadDtree walks it once, forward only, for each dttree element. For each tree
 * it reads the tree attributes, then the description, system information, statistics and node
 * elements in document order. ReadDtreeNode rebuilds the nodes recursively, and ReadHistoHeader
 * fills each node's three histogram headers. The current tree's attribute list is kept in a field
 * so node reading can build histograms from it, and a missing attribute falls back to a fixed
 * default instead of failing.
 */
namespace Analyzer
{
    using System;
    using System.Collections.Generic;

    using System.IO;
    using System.Globalization;
    using System.Xml;
    using Interval;

    class DtreeRead
    {
        /// <summary>
        /// The single forward-only reader shared by every method; ReadDtree closes it, so an
        /// instance reads its file once.
        /// </summary>
        XmlReader DtreeXmlReader;
        string FileName;
        /// <summary>
        /// Attribute list of the tree being read; it is set in ReadDtree before that tree's nodes
        /// are read and is passed to every node's histograms.
        /// </summary>
        List<dtAttrib> AttribList;
        internal DtreeRead(string __FileName)
        { 
            FileName = __FileName;
            DtreeXmlReader =  XmlReader.Create(FileName); 
        }

        /// <summary>
        /// Appends one dtDtree to DtreeList for each dttree element. System information and
        /// VersionDate are overwritten for every tree, so the last tree's values are returned, and
        /// DtreeStatistics likewise ends as the last tree's statistics. When NeedDtreeTime is
        /// false, interval and version strings are not parsed and the times are set to
        /// DateTime.Now.
        /// </summary>
        internal void ReadDtree(List<dtDtree> DtreeList, out dtSysInfo DtreeSysInfo, out DateTime VersionDate, Boolean NeedDtreeTime, ref dtDtreeStatistics DtreeStatistics)
        {
            DtreeSysInfo.Model = "unkModel";
            DtreeSysInfo.SerialNum = "unkSerialNum";
            DtreeSysInfo.Stag = "unkStag";
            DtreeSysInfo.Cpu = "unkCpu";
            DtreeSysInfo.MaxClockSpeed = "unkClock";
            DtreeSysInfo.systemFirstBootDate = DateTime.MinValue;
            VersionDate = DateTime.Now;
            try
            {
                DtreeXmlReader.MoveToContent();
                // Leaves the reader on the first dttree element, whose attributes the loop reads
                // with MoveToAttribute; each later pass starts on the dttree found by the while
                // condition.
                DtreeXmlReader.ReadToDescendant("dttree");
                do
                {
                    // Defaults to -1, the index the report builder uses for the whole-system tree.
                    Int32 processIndex = -1;
                    if (DtreeXmlReader.MoveToAttribute("processIndex"))
                    {
                        processIndex = DtreeXmlReader.ReadContentAsInt();
                    }

                    processType procType = processType.processUnknown;
                    if (DtreeXmlReader.MoveToAttribute("processType"))
                    {
                        string procTypeStr = (string)DtreeXmlReader.ReadContentAs(typeof(string), null);
                        // Enum.Parse throws for a name that is not a processType member; that
                        // exception is not an XmlException, so it leaves the method without the
                        // cleanup below.
                        procType = (processType)Enum.Parse(typeof(processType), procTypeStr);
                    }


                    string mainModuleName = "unknownModuleName";
                    if (DtreeXmlReader.MoveToAttribute("mainModuleName"))
                    {
                        mainModuleName = DtreeXmlReader.ReadContentAsString();
                    }

                    string iconId = ReadStringAttribute("iconId");

                    DateTime intervalStart = DateTime.Now;
                    if (DtreeXmlReader.MoveToAttribute("intervalStart"))
                    {
                        string intervalStartStr = DtreeXmlReader.ReadContentAsString();
                        CultureInfo provider = CultureInfo.InvariantCulture;
                        if (NeedDtreeTime == true)
                            intervalStart = DateTime.ParseExact(intervalStartStr, "MM\\/dd\\/yyyy HH\\:mm\\:ss", provider);
                        else
                            intervalStart = DateTime.Now;
                    }
 
                    DateTime intervalEnd = DateTime.Now;
                    if (DtreeXmlReader.MoveToAttribute("intervalEnd"))
                    {
                        string intervalEndStr = DtreeXmlReader.ReadContentAsString();
                        CultureInfo provider = CultureInfo.InvariantCulture;
                        if (NeedDtreeTime == true)
                            intervalEnd = DateTime.ParseExact(intervalEndStr, "MM\\/dd\\/yyyy HH\\:mm\\:ss", provider);
                        else
                            intervalEnd = DateTime.Now;
                    }

                    List<dtAttrib> attribList = new List<dtAttrib>();
                    if (DtreeXmlReader.MoveToAttribute("attribs"))
                    {
                        // Reading the content as String[] splits the value on whitespace, so "a b
                        // c" gives three names, each parsed into a dtAttrib in that order.
                        String[] attribNameList = (String[])DtreeXmlReader.ReadContentAs(typeof(String[]), null);
                        foreach (String attrName in attribNameList)
                        {
                            dtAttrib attrib = (dtAttrib)Enum.Parse(typeof(dtAttrib), attrName);
                            attribList.Add(attrib);
                        }

                    }
                    AttribList = attribList;


                    
                    /*  Read Process Description  */
                    string processDescription = "unknownDescription";
                    // ReadToFollowing only moves forward, so the children must appear as
                    // processDescription, systemInfo, statistics, settings, counters, then the
                    // first dtnode; an element out of that order is missed or taken from a later
                    // tree.
                    if (DtreeXmlReader.ReadToFollowing("processDescription"))
                    {
                        processDescription = DtreeXmlReader.ReadElementContentAsString();
                    }


                    /*  Create a root node for each process and read the rest of the tree  */
                    dtNode RootDTNode = new dtNode("T", attribList); // fictitious name
                    dtDtree MyDTreeList = new dtDtree(processIndex, procType, mainModuleName, iconId, processDescription, intervalStart, intervalEnd, attribList, RootDTNode);

                    /*  Read system information  */
                    DtreeXmlReader.ReadToFollowing("systemInfo");
                    DtreeSysInfo.Model = ReadStringAttribute("model");
                    DtreeSysInfo.SerialNum = ReadStringAttribute("serialNum");
                    DtreeSysInfo.Stag = ReadStringAttribute("stag");
                    DtreeSysInfo.Cpu = ReadStringAttribute("cpu");
                    DtreeSysInfo.MaxClockSpeed = ReadStringAttribute("maxClockSpeed");

                    string versionDateStr = ReadStringAttribute("versionDate");
                    
                    // ReadStringAttribute returns "unknownString" for a missing attribute, so this
                    // test detects an absent versionDate.
                    if (versionDateStr != ("unknownString"))
                    {
                        CultureInfo provider = CultureInfo.InvariantCulture;
                        if (NeedDtreeTime == true)
                            VersionDate = DateTime.ParseExact(versionDateStr, "MM\\/dd\\/yyyy HH\\:mm\\:ss", provider);
                        else
                            VersionDate = DateTime.Now;
                    }
                    else
                        VersionDate = DateTime.Now;


                    /*  Read Statistics  */
                    DtreeXmlReader.ReadToFollowing("statistics");
                    DtreeXmlReader.ReadToFollowing("settings");

                    MyDTreeList.DtreeStatistics = new dtDtreeStatistics();
                    MyDTreeList.DtreeStatistics.LogdtInfoGainCutOff = ReadDoubleAttribute("LogdtInfoGainCutOff");
                    MyDTreeList.DtreeStatistics.LogdtNodeCriticalMass = ReadDoubleAttribute("LogdtNodeCriticalMass");
                    MyDTreeList.DtreeStatistics.LogdtMinSplitOff = ReadDoubleAttribute("LogdtMinSplitOff");
                    MyDTreeList.DtreeStatistics.LogdtFractionInMinCluster = ReadDoubleAttribute("LogdtFractionInMinCluster");

                    DtreeXmlReader.ReadToFollowing("counters");
                    // Counters go through ReadDoubleAttribute and a cast, so a missing counter
                    // becomes -1 and a stored 12.0 becomes 12.
                    MyDTreeList.DtreeStatistics.LogDtStatNumNodes = (int)ReadDoubleAttribute("LogDtStatNumNodes");
                    MyDTreeList.DtreeStatistics.LogDtStatNotCriticalMass = (int)ReadDoubleAttribute("LogDtStatNotCriticalMass");
                    MyDTreeList.DtreeStatistics.LogDtStatNotEnoughInfoGain = (int)ReadDoubleAttribute("LogDtStatNotEnoughInfoGain");
                    MyDTreeList.DtreeStatistics.LogDtStatNotEnoughSplitOff = (int)ReadDoubleAttribute("LogDtStatNotEnoughSplitOff");
                    MyDTreeList.DtreeStatistics.LogDtStatNum3WaySplits = (int)ReadDoubleAttribute("LogDtStatNum3WaySplits");
                    // The last tree's statistics are handed back through the caller's parameter.
                    DtreeStatistics = MyDTreeList.DtreeStatistics;


                    // When no dtnode follows, the tree keeps its placeholder root named "T" with
                    // no children.
                    if (DtreeXmlReader.ReadToFollowing("dtnode") == true)
                    {
                        ReadDtreeNode(RootDTNode);
                    }
                    MyDTreeList.DtreeRoot = RootDTNode;
                    DtreeList.Add(MyDTreeList);

                } while (DtreeXmlReader.ReadToFollowing("dttree") == true);
            }

            catch (XmlException e)
            {
                // Clearing empties the caller's whole list, including trees already read from this
                // file and any entries it held before the call; the file is then deleted and the
                // exception message logged.
                DtreeList.Clear();
                DtreeXmlReader.Close();
                FileInfo MyFileInfo = new FileInfo(FileName);
                MyFileInfo.Delete();



                Interval.globalData.addmsg("Warning: Exception reading " + FileName + "(subsequently, it is deleted):");
                Interval.globalData.addmsg("   " + e.Message);
            }

            DtreeXmlReader.Close();

            return;
        }

        /// <summary>
        /// Uses DateTime.Parse, which follows the current culture, unlike the fixed format in
        /// ReadDtree; returns DateTime.Now when the attribute is missing.
        /// </summary>
        DateTime ReadDateTimeAttribute(string Attribute)
        {
            DateTime AttributeDateTime = DateTime.Now;
            if (DtreeXmlReader.MoveToAttribute(Attribute))
            {
                string attrDateTimeStr = DtreeXmlReader.ReadContentAsString();
                AttributeDateTime = DateTime.Parse(attrDateTimeStr);
            }
            return AttributeDateTime;
        }

        string ReadStringAttribute(string Attribute)
        {
            String attr = "unknownString";
            if (DtreeXmlReader.MoveToAttribute(Attribute))
            {
                attr = DtreeXmlReader.ReadContentAsString();
            }
            return attr;
        }

        /// <summary>
        /// -1 marks a missing attribute to callers.
        /// </summary>
        double ReadDoubleAttribute(string Attribute)
        {
            double attrValue = -1;
            if (DtreeXmlReader.MoveToAttribute(Attribute))
            {
                attrValue = DtreeXmlReader.ReadContentAsDouble();
            }
            return attrValue;
        }

        /// <summary>
        /// Fills DtReadNode from the attributes of the dtnode element the reader is on and reads
        /// its three histogram headers. It then steps over the histogram data and, for a split
        /// node, recursively reads the left child and, when present, a right sibling dtnode. A node
        /// without an attrib attribute becomes dtLeafNode and ends the recursion there.
        /// </summary>
        void ReadDtreeNode(dtNode DtReadNode)
        {
            String nodeName = "unknownNodeName";
            if (DtreeXmlReader.MoveToAttribute("name"))
            {
                nodeName = DtreeXmlReader.ReadContentAsString();
            }
            DtReadNode.NodeName = nodeName;



            /*  Read the node decision Attribute  */
            dtAttrib attrib = dtAttrib.dtLeafNode;
            if (DtreeXmlReader.MoveToAttribute("attrib"))
            {
                string attrName = DtreeXmlReader.ReadContentAsString();
                attrib = (dtAttrib)Enum.Parse(typeof(dtAttrib), attrName);
            }
            DtReadNode.DecisionAttribute = attrib;



            /*  Read the decision criteria and value  */
            string relation = "unknownRelation";
            if (DtreeXmlReader.MoveToAttribute("relation"))
            {
                relation = DtreeXmlReader.ReadContentAsString();
            }
            DtReadNode.DecisionCriteria = relation;


            // Missing numeric values become double.MinValue, and a missing sample count becomes 0.
            double value1 = double.MinValue;
            if (DtreeXmlReader.MoveToAttribute("value"))
            {
                value1 = DtreeXmlReader.ReadContentAsDouble();
            }
            DtReadNode.DecisionValue = value1;


            double value2 = double.MinValue;
            if (DtreeXmlReader.MoveToAttribute("lowerBound"))
            {
                value2 = DtreeXmlReader.ReadContentAsDouble();
            }
            DtReadNode.LowerBound = value2;


            double value3 = double.MinValue;
            if (DtreeXmlReader.MoveToAttribute("upperBound"))
            {
                value3 = DtreeXmlReader.ReadContentAsDouble();
            }
            DtReadNode.UpperBound = value3;

            Int32 trainingSamples = 0;
            if (DtreeXmlReader.MoveToAttribute("samples"))
            {
                trainingSamples = DtreeXmlReader.ReadContentAsInt();
            }
            DtReadNode.NumberOfElements = trainingSamples;


            /*  Create the node histogram */

            dtHistograms nodeHistogram = new dtHistograms(AttribList);

            DtReadNode.Histograms = nodeHistogram;


            // The next three histo elements in document order fill slots 0, 1 and 2.
            ReadHistoHeader(DtReadNode, 0);
            ReadHistoHeader(DtReadNode, 1);
            ReadHistoHeader(DtReadNode, 2);


            /*  READ HISTOGRAM DATA  */
            DtreeXmlReader.Skip();
            DtreeXmlReader.Read();
            string tagName = DtreeXmlReader.Name;
            if (DtreeXmlReader.Name == "buckets")
            {
                DtreeXmlReader.Skip();
                DtreeXmlReader.ReadToFollowing("buckets");
                DtreeXmlReader.Skip();
                DtreeXmlReader.ReadToFollowing("buckets");
                DtreeXmlReader.Skip();
                DtreeXmlReader.Read();
            }

            if (DtReadNode.DecisionAttribute == dtAttrib.dtLeafNode)
            {
                return;
            }

            if (DtreeXmlReader.Name == "dtnode")
            {
                // Both children start with the parent's name plus ".?", and ReadDtreeNode then
                // replaces it with the child's name attribute, or with "unknownNodeName" when that
                // is absent.
                string Lchild = DtReadNode.NodeName + ".?";
                dtNode LftDtNode = new dtNode(Lchild, AttribList);
                ReadDtreeNode(LftDtNode);
                DtReadNode.LeftDT = LftDtNode;
                // Consumes the closing tag of the child just read, so ReadToNextSibling starts at
                // the child's level and can find the right-hand dtnode.
                DtreeXmlReader.ReadEndElement();



                if (DtreeXmlReader.ReadToNextSibling("dtnode") == true)
                {
                    string Rchild = DtReadNode.NodeName + ".?";
                    dtNode RhtDtNode = new dtNode(Rchild, AttribList);
                    ReadDtreeNode(RhtDtNode);
                    DtReadNode.RightDT = RhtDtNode;
                    DtreeXmlReader.ReadEndElement();
                }
            }
        }



        /// <summary>
        /// Moves to the next histo element in document order and stores its attrib, bottom and top
        /// in slot iHisto; a missing bottom or top takes the 1.8e+301 default, and a missing attrib
        /// becomes dtLeafNode.
        /// </summary>
        void ReadHistoHeader(dtNode DtReadNode, int iHisto)
        {

            DtreeXmlReader.ReadToFollowing("histo");
            dtAttrib attrib = dtAttrib.dtLeafNode;
            if (DtreeXmlReader.MoveToAttribute("attrib"))
            {
                string attrName = DtreeXmlReader.ReadContentAsString();
                attrib = (dtAttrib)Enum.Parse(typeof(dtAttrib), attrName);
            }
            DtReadNode.Histograms.AttribList[iHisto] = attrib;


            double value4 = 1.8e+301;
            if (DtreeXmlReader.MoveToAttribute("bottom"))
            {
                value4 = DtreeXmlReader.ReadContentAsDouble();
            }
            DtReadNode.Histograms.Histograms[iHisto].Bottom = value4;


            double value5 = 1.8e+301;
            if (DtreeXmlReader.MoveToAttribute("top"))
            {
                value5 = DtreeXmlReader.ReadContentAsDouble();
            }
            DtReadNode.Histograms.Histograms[iHisto].Top = value5;
        }

    }
}
