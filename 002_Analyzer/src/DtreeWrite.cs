/*
 * Serializes a list of decision trees into an indented XML report, with an optional plain-text
 * companion file. WriteDtree is the entry point: for each tree it writes tree attributes, the
 * process description, system info and build statistics, then walks the node tree depth-first
 * through WriteDtreeNode, which adds three histogram headers per node. Both writers are created in
 * the constructor and closed at the end of WriteDtree, so one instance writes exactly one report.
 * When DtreeWriteStream is set, the text file gets each tree's raw samples followed by one
 * comma-separated line per split node.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;

namespace Analyzer
{
    internal class DtreeWrite
    {
        internal XmlWriter DtreeXmlWriter;
        internal bool DtreeWriteStream = false;
        internal System.IO.StreamWriter DtreeStmWriter;

        /// <summary>
        /// Writer that uses filename as path to target file which contains decision tree.
        /// </summary>
        internal DtreeWrite(string XmlFilename)
        {
            // Four-space indentation keeps nested dtnode elements readable, since tree depth shows
            // up as nesting depth.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = ("    "); // Four spaces per indention level
            DtreeXmlWriter = XmlWriter.Create(XmlFilename, settings);
            if (DtreeWriteStream)
            {
                // Replace changes every "xml" in the path, not just the extension, so "runs.xml"
                // becomes "runs.txt".
                String StmFilename = XmlFilename.Replace("xml", "txt");
                DtreeStmWriter = System.IO.File.CreateText(StmFilename);
            }
        }

        /// <summary>
        /// Top level client side method initiates saving dtree xml.
        /// </summary>
        internal void WriteDtree(List<dtDtree> DtreeList, Interval.dtSysInfo MySysInfo, Interval.dtConfigInfo DtConfig)
        {
            // The root element is written in namespace "dt"; every tree element is nested inside
            // it and closed only after the loop.
            DtreeXmlWriter.WriteStartElement("dtTreeReport", "dt");

            foreach (dtDtree Dtree in DtreeList)
            {
                DtreeXmlWriter.WriteStartElement("dttree");

                // A process index of -1 marks the tree built over the whole system rather than
                // over one process.
                if (Dtree.DtProcIdx == -1)
                {
                    // Write system dtreeinfo
                    DtreeXmlWriter.WriteAttributeString("type", "system");
                }
                else
                {
                    // Write node info for process dtreeinfo
                    DtreeXmlWriter.WriteAttributeString("type", "process");
                }
                DtreeXmlWriter.WriteAttributeString("processIndex", Dtree.DtProcIdx.ToString());
                DtreeXmlWriter.WriteAttributeString("processType", Dtree.DtProcType.ToString());
                DtreeXmlWriter.WriteAttributeString("mainModuleName", Dtree.DtMainModuleName);
                DtreeXmlWriter.WriteAttributeString("iconId", Dtree.DtIconId);
                // The escaped slashes and colons are written literally, so the timestamp layout
                // does not follow the current culture's date and time separators.
                DtreeXmlWriter.WriteAttributeString("intervalStart", Dtree.DtIntervalStart.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
                DtreeXmlWriter.WriteAttributeString("intervalEnd", Dtree.DtIntervalEnd.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
                // Requires at least three entries in DtreeAttribs; they are joined with single
                // spaces in index order.
                DtreeXmlWriter.WriteAttributeString("attribs", Dtree.DtreeAttribs[0].ToString() + " " +
                    Dtree.DtreeAttribs[1].ToString() + " " + Dtree.DtreeAttribs[2].ToString());
                DtreeXmlWriter.WriteStartElement("processDescription");
                DtreeXmlWriter.WriteValue(Dtree.DtProcessDescription);
                DtreeXmlWriter.WriteEndElement(); // Process description

                // The same system info and config version date are repeated inside every tree
                // element.
                DtreeXmlWriter.WriteStartElement("systemInfo");
                DtreeXmlWriter.WriteAttributeString("model", MySysInfo.Model);
                DtreeXmlWriter.WriteAttributeString("serialNum", MySysInfo.SerialNum);
                DtreeXmlWriter.WriteAttributeString("stag", MySysInfo.Stag);
                DtreeXmlWriter.WriteAttributeString("cpu", MySysInfo.Cpu);
                DtreeXmlWriter.WriteAttributeString("maxClockSpeed", MySysInfo.MaxClockSpeed);
                DtreeXmlWriter.WriteAttributeString("versionDate", DtConfig.VersionDate.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
                DtreeXmlWriter.WriteEndElement(); // System info

                WriteStatistics(Dtree.DtreeStatistics);

                if (DtreeWriteStream)
                {
                    // The sample dump for a tree is written before its nodes, so in the text file
                    // each tree's raw samples precede its node lines.
                    WriteSamplesDtreeStream(Dtree);
                }
                // Writes the whole node hierarchy as nested dtnode elements under this tree.
                WriteDtreeNode(Dtree.DtreeRoot);
                // And, close out "dttree" element, which is after the attributes and description and dtree
                DtreeXmlWriter.WriteEndElement();
                // Flushing after each tree pushes completed trees to the file before the next one
                // is written.
                DtreeXmlWriter.Flush();
            }
            // And close out "Decision Tree Report"
            DtreeXmlWriter.WriteEndElement();
            DtreeXmlWriter.Flush();
            // Closing ends the document, so WriteDtree cannot be called a second time on the same
            // instance.
            DtreeXmlWriter.Close();

            if (DtreeWriteStream)
            {
                DtreeStmWriter.Close();
            }
        }

        /// <summary>
        /// Writes the xml element for a dtnode and, recursively, its children.
        /// </summary>
        /// <param name="DtWriteNode"></param>
        private void WriteDtreeNode(dtNode DtWriteNode)
        {
            // Writes the node in pre-order. Children are written inside the parent's element, left
            // before right, so the XML nesting records the tree shape.
            DtreeXmlWriter.WriteStartElement("dtnode");
            DtreeXmlWriter.WriteAttributeString("name", DtWriteNode.NodeName);
            DtreeXmlWriter.WriteAttributeString("attrib", DtWriteNode.DecisionAttribute.ToString());
            DtreeXmlWriter.WriteAttributeString("relation", DtWriteNode.DecisionCriteria);
            DtreeXmlWriter.WriteAttributeString("value", DtWriteNode.DecisionValue.ToString());
            DtreeXmlWriter.WriteAttributeString("lowerBound", DtWriteNode.LowerBound.ToString());
            DtreeXmlWriter.WriteAttributeString("upperBound", DtWriteNode.UpperBound.ToString());
            DtreeXmlWriter.WriteAttributeString("samples", DtWriteNode.NumberOfElements.ToString());

            // Indices 0 to 2 assume the node's histograms cover at least three attributes.
            WriteHistoHeader(DtWriteNode, 0);
            WriteHistoHeader(DtWriteNode, 1);
            WriteHistoHeader(DtWriteNode, 2);

            if (DtreeWriteStream)
            {
                // In the text stream, nodes appear in the same pre-order as in the XML, but leaves
                // are omitted there.
                WriteNodeDtreeStream(DtWriteNode);
            }

            if (DtWriteNode.LeftDT != null)
            { 
                WriteDtreeNode(DtWriteNode.LeftDT);
            }
            if (DtWriteNode.RightDT != null)
            { 
                WriteDtreeNode(DtWriteNode.RightDT);
            }
            // Close out "dtnode" attribute
            DtreeXmlWriter.WriteEndElement();
            DtreeXmlWriter.Flush();
        }

        private void WriteStatistics(dtDtreeStatistics DtreeStatistics)
        {
            // Produces statistics containing a settings child and a counters child. The three
            // WriteEndElement calls close settings, counters and statistics, in that order.
            DtreeXmlWriter.WriteStartElement("statistics");
            DtreeXmlWriter.WriteAttributeString("DtProcIdx", DtreeStatistics.LogDtProcIdx.ToString());
            DtreeXmlWriter.WriteStartElement("settings");
            DtreeXmlWriter.WriteAttributeString("LogdtInfoGainCutOff", DtreeStatistics.LogdtInfoGainCutOff.ToString());
            DtreeXmlWriter.WriteAttributeString("LogdtNodeCriticalMass", DtreeStatistics.LogdtNodeCriticalMass.ToString());
            DtreeXmlWriter.WriteAttributeString("LogdtMinSplitOff", DtreeStatistics.LogdtMinSplitOff.ToString());
            DtreeXmlWriter.WriteAttributeString("LogdtFractionInMinCluster", DtreeStatistics.LogdtFractionInMinCluster.ToString());
            DtreeXmlWriter.WriteEndElement();
            DtreeXmlWriter.WriteStartElement("counters");
            DtreeXmlWriter.WriteAttributeString("LogDtStatNumNodes", DtreeStatistics.LogDtStatNumNodes.ToString());
            DtreeXmlWriter.WriteAttributeString("LogDtStatNotCriticalMass", DtreeStatistics.LogDtStatNotCriticalMass.ToString());
            DtreeXmlWriter.WriteAttributeString("LogDtStatNotEnoughInfoGain", DtreeStatistics.LogDtStatNotEnoughInfoGain.ToString());
            DtreeXmlWriter.WriteAttributeString("LogDtStatNotEnoughSplitOff", DtreeStatistics.LogDtStatNotEnoughSplitOff.ToString());
            DtreeXmlWriter.WriteAttributeString("LogDtStatNum3WaySplits", DtreeStatistics.LogDtStatNum3WaySplits.ToString());
            DtreeXmlWriter.WriteEndElement();
            DtreeXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one histo element with the attribute name and the histogram's bottom and top.
        /// </summary>
        private void WriteHistoHeader(dtNode DtWriteNode, int iHisto)
        {
            // dthisto is a struct, so this is a copy, and the zeroing below never changes the
            // stored histogram.
            dtHistograms.dthisto thisHisto = DtWriteNode.Histograms.GetHistogram(iHisto);
            // Bottom still equal to BucketMax means no sample ever lowered it from its initial
            // value, so both bounds are written as 0 instead of the sentinel.
            if (thisHisto.Bottom == dtHistograms.BucketMax)
            {
                thisHisto.Bottom = 0.0;
                thisHisto.Top = 0.0;
            }
            DtreeXmlWriter.WriteStartElement("histo");
            DtreeXmlWriter.WriteAttributeString("attrib", DtWriteNode.Histograms.AttribList[iHisto].ToString());
            // "e2" gives two decimals in exponent form, for example 1234.5 is written as
            // "1.23e+003".
            DtreeXmlWriter.WriteAttributeString("bottom", thisHisto.Bottom.ToString("e2"));
            DtreeXmlWriter.WriteAttributeString("top", thisHisto.Top.ToString("e2"));
            DtreeXmlWriter.WriteEndElement(); // histo
        }

        /// <summary>
        /// Unused, generates a human-readable (not parseable) list of bucket values.
        /// </summary>
        private void WriteHistoBuckets(dtNode DtWriteNode, int iHisto)
        {
            dtHistograms.dthisto thisHisto = DtWriteNode.Histograms.GetHistogram(iHisto);
            DtreeXmlWriter.WriteStartElement("buckets");
            for (int j = 0; j < 10; ++j)
            {
                DtreeXmlWriter.WriteValue(thisHisto.Buckets[j].ToString("d3") + " ");
            }
            DtreeXmlWriter.WriteValue("+");
            for (int j = 10; j < 20; ++j)
            {
                DtreeXmlWriter.WriteValue(thisHisto.Buckets[j].ToString("d3") + " ");
            }

            DtreeXmlWriter.WriteEndElement(); // "buckets"
        }

        /// <summary>
        /// Assembles a single stream summarizing the current node, for input into analyzer
        /// (stat file) and Release.pl testing script for comparing two dtree files.
        /// </summary>
        private void WriteNodeDtreeStream(dtNode DtWriteNode)
        {
            // Leaves get no line, so every line in the stream describes a node that splits.
            if (DtWriteNode.DecisionAttribute == dtAttrib.dtLeafNode)
            {
                return;
            }
            dtHistograms.dthisto thisHisto = DtWriteNode.Histograms.GetHistogram(0);
            // Each line holds bottom,top for histograms 0, 1 and 2 followed by the node's sample
            // count, giving seven comma-separated fields.
            DtreeStmWriter.Write(thisHisto.Bottom.ToString("e3") + "," + thisHisto.Top.ToString("e3") + ",");
            thisHisto = DtWriteNode.Histograms.GetHistogram(1);
            DtreeStmWriter.Write(thisHisto.Bottom.ToString("e3") + "," + thisHisto.Top.ToString("e3") + ",");
            thisHisto = DtWriteNode.Histograms.GetHistogram(2);
            DtreeStmWriter.Write(thisHisto.Bottom.ToString("e3") + "," + thisHisto.Top.ToString("e3") + ",");
            DtreeStmWriter.WriteLine(DtWriteNode.NumberOfElements);
            // Flushed per node so the text file stays in step with the XML flushes.
            DtreeStmWriter.Flush();
        }

        private void WriteSamplesDtreeStream(dtDtree Dtree)
        {
            // Header line: the main module name, a space, then the process index.
            DtreeStmWriter.WriteLine(Dtree.DtMainModuleName + " " + Dtree.DtProcIdx.ToString());
            DtreeStmWriter.WriteLine(Dtree.DtreeAttribs[0].ToString() + "," + Dtree.DtreeAttribs[1].ToString()
                + "," + Dtree.DtreeAttribs[2].ToString());
            // One line per sample in the root node, with its values in attribute order and
            // separated by commas. A sample with an empty Value array writes nothing.
            foreach (genericSample s in Dtree.DtreeRoot.SetOfSamples)
            {
                for (int r = 0; r < s.Value.Length; r++)
                {
                    // Every value except the last is followed by a comma; the last one ends the
                    // line.
                    if (r < s.Value.Length - 1)
                    {
                        DtreeStmWriter.Write(s.Value[r].ToString("e3") + ",");
                    }
                    else
                    {
                        DtreeStmWriter.WriteLine(s.Value[r].ToString("e3"));
                    }
                }
            }
            // Trailer line repeats the attribute names and adds a NumSamples column label after
            // the samples.
            DtreeStmWriter.WriteLine(Dtree.DtreeAttribs[0].ToString() + "," + Dtree.DtreeAttribs[1].ToString()
                + "," + Dtree.DtreeAttribs[2].ToString() + ",NumSamples");
        }

    }
}
