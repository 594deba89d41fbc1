/*
 * Builds decision trees over marked performance samples and saves them to XML and loads them back.
 * GenerateDecisionTree marks samples from the input files and keeps about the most recent 8200. It
 * then sets the shared static tuning values and dtDtreeStatistics counters, measures each
 * attribute's root range and splits the samples recursively into dtNode children. DtreeWrite
 * writes a list of dtDtree objects as nested XML, one dttree element per tree, and can also write
 * an optional text stream. DtreeRead walks the same element order back into dtDtree objects and
 * deletes any file that raises an XmlException.
 */
using static Analyzer.Interval;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;

namespace Analyzer
{
    /// <summary>
    /// Builds one tree per construction. The inputs are stored first, and RootDTNode,
    /// SamplesInDtree and RootAttribRanges are ready once the constructor returns.
    /// </summary>
    class GenerateDecisionTree
    {
        /// <summary>
        /// Static, so every instance shares it, and RecursivelyGenerateDtNodes reads it. A node
        /// holding this many samples or fewer becomes a leaf. Each constructor overwrites it before
        /// recursion starts.
        /// </summary>
        static internal Int32 dtNodeCriticalMass = 1;
        /// <summary>
        /// Static. A node whose best information gain is at or below this becomes a leaf. Each
        /// constructor sets it to 0.3 before building, so the initializer holds only until the
        /// first tree is built.
        /// </summary>
        static internal double dtInfoGainCutOff = 0.1;
        /// <summary>
        /// Static. A split is rejected when its smallest union of two of its three parts is at or
        /// below this value; with 1, a split that leaves at most one sample outside its largest
        /// part is refused.
        /// </summary>
        static internal int dtMinSplitOff = 1;

        // inputs
        internal List<filesamples_t> filesamples;
        /// <summary>
        /// Passed to MarkDTSamplesClass to choose which samples get marked, and to
        /// dtDtreeStatistics.dtZeroDtreeStatistics to choose which statistics are reset.
        /// </summary>
        internal Int32 DtProcIdx;
        /// <summary>
        /// The position of each attribute in this list is its index into every sample's Value
        /// array, as the root range loop reads s.Value[i].
        /// </summary>
        internal List<dtAttrib> AttribList;

        // outputs
        internal dtNode RootDTNode;
        /// <summary>
        /// Sample count after the trim to the most recent 8200.
        /// </summary>
        internal Int32 SamplesInDtree;
        /// <summary>
        /// One entry per AttribList entry, in the same order: the maximum minus the minimum of that
        /// attribute over the trimmed samples. It is handed to AttributeSelection at every node.
        /// </summary>
        internal List<double> RootAttribRanges;

        /// <summary>
        /// The order matters. Samples are marked first, then trimmed, then the static tuning values
        /// are set and the statistics zeroed, then the ranges are computed. Only then does
        /// recursion start, because the recursion reads all of these.
        /// </summary>
        internal GenerateDecisionTree(List<filesamples_t> __filesamples, out DateTime StartInterval, out DateTime EndInterval, Int32 __DtProcIdx, List<dtAttrib> __AttribList)
        {
            filesamples = __filesamples;
            DtProcIdx = __DtProcIdx;
            AttribList = __AttribList;
            string RootNodeName = "T";

            // Mark samples in the input file (one or more files)
            List<genericSample> AllSamples = new List<genericSample>();
            // MarkDTSamplesClass fills AllSamples from every file in filesamples; the trim below
            // works on that list afterwards.
            MarkDTSamplesClass MarkSamples = new MarkDTSamplesClass(DtProcIdx, AttribList, AllSamples);
            MarkSamples.isamples(filesamples);

            // Trim to the max number of samples that our UI can handle correctly,
            // which is approximately 8200. Choose the MOST RECENT 8200 samples.
            int firstFile = filesamples.Count - 1;
            int samples = 0;
            // Both interval bounds stay at the current time when filesamples is empty.
            EndInterval = DateTime.Now;   // place holders
            StartInterval = DateTime.Now; // place holders
            if (firstFile >= 0 )
            {
                // Both bounds start at the newest file's end time, and StartInterval moves back
                // one whole file at a time as files are counted.
                EndInterval = filesamples[firstFile].endtime;
                StartInterval = filesamples[firstFile].endtime;
                // Walks from the last file toward the first, adding whole files until 8200 would
                // be exceeded. Example: non-summary files of 2000, 3000 and 5000 samples, newest
                // last: 5000, then 8000; adding 2000 would give 10000, so the loop stops at 8000.
                // If AllSamples then holds 10000, its first 2000 entries are removed.
                while (firstFile >= 0 && samples < 8200)
                {
                    // Summary files add no samples and do not move StartInterval, but they do not
                    // stop the walk.
                    if (filesamples[firstFile].file_is_summary)
                    {
                        firstFile--;
                        continue;
                    }

                    int newSamples = filesamples[firstFile].samples.Count;
                    // Only whole files are counted. The file that would cross 8200 is left out,
                    // unless it is the first one counted.
                    if (samples + newSamples > 8200 )
                    {
                        // The newest non-summary file alone holds more than 8200 samples: the
                        // count is capped at 8200 and the interval covers just that file.
                        if (samples == 0)
                        {
                            samples = 8200;
                            StartInterval = filesamples[firstFile].endtime - filesamples[firstFile].duration;
                        }
                        break;
                    }

                    samples += newSamples;
                    // Each earlier file must start no later than the span already covered, so
                    // files are expected oldest first with non-negative durations.
                    Debug.Assert(filesamples[firstFile].endtime - filesamples[firstFile].duration <= StartInterval);
                    StartInterval = filesamples[firstFile].endtime - filesamples[firstFile].duration;
                    firstFile--;
                }
            }

            // need to resync AllSamples if we trimmed above
            if (AllSamples.Count > 8200)
                AllSamples.RemoveRange(0, AllSamples.Count - samples);

            // Record how many samples were used in the dtree.
            SamplesInDtree = AllSamples.Count;

            // Set global dtree tuning parameters
            dtInfoGainCutOff = 0.3;
            // One twentieth of the sample count, at least 1. For example, 8000 samples give 400,
            // and 10 samples give 0, which is raised to 1.
            dtNodeCriticalMass = Math.Max((Int32)((float)AllSamples.Count / 20.0), 1);
            // Resets the counters the recursion increments and records the settings in force, so
            // the statistics written later describe this build.
            dtDtreeStatistics.dtZeroDtreeStatistics(DtProcIdx);
            dtDtreeStatistics.dtInfoGainCutOff = dtInfoGainCutOff;
            dtDtreeStatistics.dtNodeCriticalMass = dtNodeCriticalMass;
            dtDtreeStatistics.dtMinSplitOff = dtMinSplitOff;

            // Compute attribute ranges for root node of dtree
            RootAttribRanges = new List<double>();
            // For each attribute index, scans every sample for its smallest and largest value.
            for (int i = 0; i < AttribList.Count; i++ )
            {
                double minVal = Double.MaxValue;
                double maxVal = 0;
                foreach (genericSample s in AllSamples)
                {
                    double values = s.Value[i];
                    if (values < minVal) minVal = values;
                    if (values > maxVal) maxVal = values;
                }
                // Values 2, 5 and 9 store a range of 7.
                RootAttribRanges.Add(maxVal - minVal);
            }

            // Now, recursively construct the dtree and return it
            RootDTNode = RecursivelyGenerateDtNodes(RootNodeName, AllSamples);
            
        }

        /// <summary>
        /// Builds the node for SetOfSamples, then either marks it as a leaf or chooses a split and
        /// recurses into the child sets. Child names append ".L" or ".R" to the parent's name,
        /// giving T, T.L, T.R.L and so on.
        /// </summary>
        private dtNode RecursivelyGenerateDtNodes(string NodeName, List<genericSample> SetOfSamples)
        {
            dtNode thisDTNode = new dtNode(NodeName, SetOfSamples, AttribList);
            // First stop test, counted in DtStatNotCriticalMass; leaves get dtAttrib.dtLeafNode as
            // their decision attribute.
            if (SetOfSamples.Count <= dtNodeCriticalMass)
            {
                dtDtreeStatistics.DtStatNotCriticalMass++;
                thisDTNode.DecisionAttribute = dtAttrib.dtLeafNode;
                return thisDTNode;
            }

            // The selection of a decision attribute and a decision value (or range) is at the heart
            // of decision tree algorithms. The AttributeSelector decides how this selection should
            // be done and can change between different algorithms/heuristics
            double InfoGain;
            dtAttrib DecisionAttribute;
            double LowerBound, DecisionValue, LowestBound, UpperBound;
            dtHistograms Histograms;
            // Returns the best attribute and its split points through out parameters. LowestBound
            // is below LowerBound, LowerBound is below DecisionValue, and UpperBound is on top. It
            // also returns the histograms the choice was based on.
            AttributeSelection ComputeSelectedAttribute = new AttributeSelection(SetOfSamples, AttribList, RootAttribRanges,
                out InfoGain, out DecisionAttribute, out LowerBound, out DecisionValue, out LowestBound, out UpperBound, out Histograms);
            // The node keeps its own copy of the returned histograms, and the assertion checks
            // them against this node's sample count.
            thisDTNode.Histograms = new dtHistograms(Histograms);
            thisDTNode.Histograms.AssertConsistent(SetOfSamples.Count);

            // Second stop test, counted in DtStatNotEnoughInfoGain; the histograms are kept on the
            // leaf.
            if (InfoGain <= dtInfoGainCutOff)
            {
                dtDtreeStatistics.DtStatNotEnoughInfoGain++;
                thisDTNode.DecisionAttribute = dtAttrib.dtLeafNode;
                return thisDTNode;
            }

            // Now that we know the decision attribute and the decision value (or range)
            // go ahead and split the set of samples for this node into left and right halves
            // Depending on the decision attribute, it can return only two subsets OR three subsets
            List<genericSample> ls = new List<genericSample>();
            List<genericSample> ms = new List<genericSample>();
            List<genericSample> rs = new List<genericSample>();
            SamplesListClass Partition = new SamplesListClass();
            // Fills ls, ms and rs with the samples below, inside and above the chosen range.
            Partition.PartitionSamples(SetOfSamples, AttribList, DecisionAttribute, LowerBound, DecisionValue,ls, ms, rs);
            // This equals the total minus the largest part. For example, ls=0, ms=5 and rs=100
            // give min(105, 5, 100) = 5, which passes. If every sample lands in one part, the
            // result is 0 and the node becomes a leaf.
            int MinSplitOff = Math.Min(Math.Min(ls.Count + ms.Count, ms.Count + rs.Count), rs.Count + ls.Count);
            if (MinSplitOff <= dtMinSplitOff)
            {
                dtDtreeStatistics.DtStatNotEnoughSplitOff++;
                thisDTNode.DecisionAttribute = dtAttrib.dtLeafNode;
                return thisDTNode;
            }

            // With nothing below the range, this is a two-way split at DecisionValue: the middle
            // part goes left and the upper part goes right.
            if (ls.Count == 0)
            {
                thisDTNode.DecisionAttribute = DecisionAttribute;
                thisDTNode.LowerBound = LowerBound;
                thisDTNode.DecisionValue = DecisionValue;
                thisDTNode.UpperBound = UpperBound;
                thisDTNode.DecisionCriteria = "Left " + DecisionAttribute + " <= " + DecisionValue;
                thisDTNode.LeftDT = RecursivelyGenerateDtNodes(NodeName + ".L", ms);
                thisDTNode.RightDT = RecursivelyGenerateDtNodes(NodeName + ".R", rs);
                thisDTNode.Histograms.AssertConsistent(SetOfSamples.Count);
            }
            else if (rs.Count == 0)
            {
                // With nothing above the range, the split point becomes LowerBound and the bounds
                // shift down one step: the lower part goes left and the middle part goes right.
                thisDTNode.DecisionAttribute = DecisionAttribute;
                thisDTNode.DecisionValue = LowerBound;
                thisDTNode.LowerBound = LowestBound;
                thisDTNode.UpperBound = DecisionValue;
                thisDTNode.DecisionCriteria = "Left " + DecisionAttribute + " < " + LowerBound;
                thisDTNode.LeftDT = RecursivelyGenerateDtNodes(NodeName + ".L", ls);
                thisDTNode.RightDT = RecursivelyGenerateDtNodes(NodeName + ".R", ms);
                thisDTNode.Histograms.AssertConsistent(SetOfSamples.Count);
            }
            else
            {
                // All three parts are non-empty. The node splits the lower part from the rest at
                // LowerBound, and a new right node splits the middle part from the upper part at
                // DecisionValue.
                dtDtreeStatistics.DtStatNum3WaySplits++;

                // operate on two halves of dtree instead of three halves
                List<genericSample> mls = new List<genericSample>();
                Partition.AppendSamples(ms, rs, mls);
                string newName = NodeName + ".R";
                // This intermediate node is built here rather than by recursion, so the stop tests
                // never run on it. It reuses the parent's selection histograms and the parent's
                // split values.
                dtNode newDtNode = new dtNode(newName, mls, AttribList);
                newDtNode.Histograms = new dtHistograms(Histograms);
                newDtNode.DecisionAttribute = DecisionAttribute;
                newDtNode.DecisionCriteria = "Left " + DecisionAttribute + " <= " + DecisionValue;
                newDtNode.LowerBound = LowerBound;
                newDtNode.DecisionValue = DecisionValue;
                newDtNode.UpperBound = UpperBound;

                thisDTNode.DecisionAttribute = DecisionAttribute;
                thisDTNode.RightDT = newDtNode;
                thisDTNode.DecisionCriteria = "Left " + DecisionAttribute + " < " + LowerBound;
                thisDTNode.LowerBound = LowestBound;
                thisDTNode.DecisionValue = LowerBound;
                thisDTNode.UpperBound = DecisionValue;
                // The recursion order gives the lower part first, then the middle and upper parts
                // under the new node, named NodeName.R.L and NodeName.R.R.
                thisDTNode.LeftDT = RecursivelyGenerateDtNodes(NodeName + ".L", ls);
                newDtNode.LeftDT = RecursivelyGenerateDtNodes(newName + ".L", ms);
                newDtNode.RightDT = RecursivelyGenerateDtNodes(newName + ".R", rs);
                thisDTNode.Histograms.AssertConsistent(SetOfSamples.Count);
            }

            return thisDTNode;
        }
    }

    /// <summary>
    /// Writes a list of trees to one indented XML file. The element order it uses is the order
    /// DtreeRead expects: dttree, processDescription, systemInfo, statistics, then nested dtnode
    /// elements.
    /// </summary>
    class DtreeWrite
    {
        internal XmlWriter DtreeXmlWriter;
        /// <summary>
        /// Gates the companion text file. The constructor reads the flag before returning, so the
        /// text writer exists only when the flag is true at that point.
        /// </summary>
        internal bool DtreeWriteStream = false;
        internal System.IO.StreamWriter DtreeStmWriter;

        internal DtreeWrite(string XmlFilename)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";
            // Opened at construction; WriteDtree closes it at the end, so each instance writes one
            // file.
            DtreeXmlWriter = XmlWriter.Create(XmlFilename, settings);

            if (DtreeWriteStream)
            {
                // The text file's path is the XML path with every "xml" replaced by "txt".
                string StreamFilename = XmlFilename.Replace("xml", "txt");
                DtreeStmWriter = System.IO.File.CreateText(StreamFilename);
            }
        }

        /// <summary>
        /// Writes one dttree element per entry in DtreeList, each with its header attributes,
        /// description, system info, statistics and node tree, flushing after each tree. It then
        /// closes both writers.
        /// </summary>
        internal void WriteDtree(List<dtDtree> DtreeList, dtSysInfo MySysInfo, dtConfigInfo DtConfig)
        {
            // The root element gets the namespace URI "dt".
            DtreeXmlWriter.WriteStartElement("dtTreeReport", "dt");
            foreach (dtDtree diter in DtreeList)
            {
                DtreeXmlWriter.WriteStartElement("dttree");
                // A process index of -1 marks a system-wide tree.
                if (diter.DtProcIdx == -1)
                    DtreeXmlWriter.WriteAttributeString("type", "system");
                else
                    DtreeXmlWriter.WriteAttributeString("type", "process");
                DtreeXmlWriter.WriteAttributeString("processIndex", diter.DtProcIdx.ToString());
                DtreeXmlWriter.WriteAttributeString("processType", diter.DtProcType.ToString());
                DtreeXmlWriter.WriteAttributeString("mainModuleName", diter.DtMainModuleName);
                DtreeXmlWriter.WriteAttributeString("iconId", diter.DtIconId);
                // The escaped "/" and ":" are written literally instead of as culture separators,
                // so the text matches the ParseExact pattern DtreeRead uses.
                DtreeXmlWriter.WriteAttributeString("intervalStart", diter.DtIntervalStart.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
                DtreeXmlWriter.WriteAttributeString("intervalEnd", diter.DtIntervalEnd.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
                // Only the first three attributes are written, separated by spaces, so
                // DtreeAttribs needs at least three entries. The reader splits this value on
                // whitespace.
                DtreeXmlWriter.WriteAttributeString("attribs", diter.DtreeAttribs[0] + " " + diter.DtreeAttribs[1] + " " + diter.DtreeAttribs[2]);

                DtreeXmlWriter.WriteStartElement("processDescription");
                DtreeXmlWriter.WriteValue(diter.DtProcessDescription);
                DtreeXmlWriter.WriteEndElement();

                // The same system information is repeated inside every tree.
                DtreeXmlWriter.WriteStartElement("systemInfo");
                DtreeXmlWriter.WriteAttributeString("model", MySysInfo.Model);
                DtreeXmlWriter.WriteAttributeString("serialNum", MySysInfo.SerialNum);
                DtreeXmlWriter.WriteAttributeString("stag", MySysInfo.Stag);
                DtreeXmlWriter.WriteAttributeString("cpu", MySysInfo.Cpu);
                DtreeXmlWriter.WriteAttributeString("maxClockSpeed", MySysInfo.MaxClockSpeed);
                DtreeXmlWriter.WriteAttributeString("versionDate", DtConfig.VersionDate.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
                DtreeXmlWriter.WriteEndElement();

                WriteStatistics(diter.DtreeStatistics);

                if (DtreeWriteStream)
                    WriteSamplesDtreeStream(diter);

                // The node tree comes after the statistics, so each dtnode element nests inside
                // its dttree.
                WriteDtreeNode(diter.DtreeRoot);

                DtreeXmlWriter.WriteEndElement();
                DtreeXmlWriter.Flush();
            }
            DtreeXmlWriter.WriteEndElement();
            DtreeXmlWriter.Flush();
            DtreeXmlWriter.Close();
            if (DtreeWriteStream)
                DtreeStmWriter.Close();
        }

        /// <summary>
        /// Writes the node in pre-order. The child elements nest inside the parent's dtnode, left
        /// before right, which is the nesting ReadDtreeNode walks.
        /// </summary>
        private void WriteDtreeNode(dtNode DtWriteNode)
        {
            DtreeXmlWriter.WriteStartElement("dtnode");
            DtreeXmlWriter.WriteAttributeString("name", DtWriteNode.NodeName);
            DtreeXmlWriter.WriteAttributeString("attrib", DtWriteNode.DecisionAttribute.ToString());
            DtreeXmlWriter.WriteAttributeString("relation", DtWriteNode.DecisionCriteria);
            DtreeXmlWriter.WriteAttributeString("value", DtWriteNode.DecisionValue.ToString());
            DtreeXmlWriter.WriteAttributeString("lowerBound", DtWriteNode.LowerBound.ToString());
            DtreeXmlWriter.WriteAttributeString("upperBound", DtWriteNode.UpperBound.ToString());
            DtreeXmlWriter.WriteAttributeString("samples", DtWriteNode.NumberOfElements.ToString());

            // Exactly three histogram headers per node, indices 0 to 2, matching the three header
            // reads in DtreeRead.
            WriteHistoHeader(DtWriteNode, 0);
            WriteHistoHeader(DtWriteNode, 1);
            WriteHistoHeader(DtWriteNode, 2);

            if (DtreeWriteStream)
                WriteNodeDtreeStream(DtWriteNode);

            if (DtWriteNode.LeftDT != null)
                WriteDtreeNode(DtWriteNode.LeftDT);
            if (DtWriteNode.RightDT != null)
                WriteDtreeNode(DtWriteNode.RightDT);

            DtreeXmlWriter.WriteEndElement();
            DtreeXmlWriter.Flush();
        }

        /// <summary>
        /// Writes one statistics element with a settings child holding the logged tuning values,
        /// and a counters child holding the stop and split counts. DtreeRead looks them up by these
        /// same names.
        /// </summary>
        private void WriteStatistics(dtDtreeStatistics DtreeStatistics)
        {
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
        /// Writes the attribute name and the histogram bounds in "e2" format; for example, 1234.5
        /// is written as 1.23e+003.
        /// </summary>
        private void WriteHistoHeader(dtNode DtWriteNode, int iHisto)
        {
            dtHistograms.dthisto someHisto = DtWriteNode.Histograms.GetHistogram(iHisto);
            if (someHisto.Bottom == 1.8e300)
            {
                someHisto.Bottom = 0.0;
                someHisto.Top = 0.0;
            }
            DtreeXmlWriter.WriteStartElement("histo");
            DtreeXmlWriter.WriteAttributeString("attrib", DtWriteNode.Histograms.AttribList[iHisto].ToString());
            DtreeXmlWriter.WriteAttributeString("bottom", someHisto.Bottom.ToString("e2"));
            DtreeXmlWriter.WriteAttributeString("top", someHisto.Top.ToString("e2"));
            DtreeXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes 20 bucket counts, zero-padded to three digits (7 becomes 007). A "+" separates
        /// the first ten from the last ten.
        /// </summary>
        private void WriteHistoBuckets(dtNode DtWriteNode, int iHisto)
        {
            dtHistograms.dthisto someHisto = DtWriteNode.Histograms.GetHistogram(iHisto);
            DtreeXmlWriter.WriteStartElement("buckets");

            int x;
            for (x = 0; x < 10; x++)
                DtreeXmlWriter.WriteValue(someHisto.Buckets[x].ToString("d3") + " ");

            DtreeXmlWriter.WriteValue("+");
            for (x = 10; x < 20; x++)
                DtreeXmlWriter.WriteValue(someHisto.Buckets[x].ToString("d3") + " ");

            DtreeXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Adds one comma-separated line per internal node: the bottom and top of the three
        /// histograms in "e3" format, then the sample count. Leaf nodes write nothing.
        /// </summary>
        private void WriteNodeDtreeStream(dtNode DtWriteNode)
        {
            if (DtWriteNode.DecisionAttribute == dtAttrib.dtLeafNode)
                return;

            dtHistograms.dthisto someHisto = DtWriteNode.Histograms.GetHistogram(0);
            DtreeStmWriter.Write(someHisto.Bottom.ToString("e3") + "," + someHisto.Top.ToString("e3") + ",");
            someHisto = DtWriteNode.Histograms.GetHistogram(1);
            DtreeStmWriter.Write(someHisto.Bottom.ToString("e3") + "," + someHisto.Top.ToString("e3") + ",");
            someHisto = DtWriteNode.Histograms.GetHistogram(2);
            DtreeStmWriter.Write(someHisto.Bottom.ToString("e3") + "," + someHisto.Top.ToString("e3") + ",");
            DtreeStmWriter.WriteLine(DtWriteNode.NumberOfElements.ToString());
            DtreeStmWriter.Flush();
        }

        /// <summary>
        /// Writes a header with the module name and process index and a line of attribute names.
        /// Then comes one line per sample at the root, with its values separated by commas, and
        /// finally the attribute names again followed by NumSamples.
        /// </summary>
        private void WriteSamplesDtreeStream(dtDtree Dtree)
        {
            DtreeStmWriter.WriteLine(Dtree.DtMainModuleName + " " + Dtree.DtProcIdx.ToString());
            DtreeStmWriter.WriteLine(Dtree.DtreeAttribs[0] + "," + Dtree.DtreeAttribs[1] + "," + Dtree.DtreeAttribs[2]);

            int i;
            foreach (genericSample sp in Dtree.DtreeRoot.SetOfSamples)
            {
                for (i = 0; i < sp.Value.Length; i++)
                    if (i < sp.Value.Length - 1)
                        DtreeStmWriter.Write(sp.Value[i].ToString("e3") + ",");
                    else
                        DtreeStmWriter.WriteLine(sp.Value[i].ToString("e3"));
            }
            DtreeStmWriter.WriteLine(Dtree.DtreeAttribs[0] + "," + Dtree.DtreeAttribs[1] + "," + Dtree.DtreeAttribs[2] + ",NumSamples");
        }
    }

    /// <summary>
    /// Reads a file produced by DtreeWrite. It relies on the element order and on three histograms
    /// per node, and rebuilds one dtDtree per dttree element.
    /// </summary>
    class DtreeRead
    {
        private XmlReader DtreeXmlReader;
        private string FileName;
        private List<dtAttrib> AttribList;

        internal DtreeRead(string __FileName)
        {
            FileName = __FileName;
            // The reader is opened here and ReadDtree closes it, so each instance reads once.
            DtreeXmlReader = XmlReader.Create(FileName);
        }

        /// <summary>
        /// Appends one dtDtree per dttree element to DtreeList. System info and VersionDate come
        /// from the last tree read. Any XmlException clears the list and deletes the file.
        /// </summary>
        internal void ReadDtree(List<dtDtree> DtreeList, out dtSysInfo DtreeSysInfo, out DateTime VersionDate, bool NeedDtreeTime, dtDtreeStatistics DtreeStatistics)
        {
            //
            // Set defaults
            //
            DtreeSysInfo.Model = "unkModel";
            // Every field of the out struct gets a placeholder first. Only Model, SerialNum, Stag,
            // Cpu and MaxClockSpeed are later replaced from the file.
            DtreeSysInfo.ModelVendor = "unkModelVendor";
            DtreeSysInfo.ModelName = "unkModelName";
            DtreeSysInfo.ModelVersion = "unkModelVersion";
            DtreeSysInfo.SerialNum = "unkSerialNum";
            DtreeSysInfo.SurSerialNum = "unkSerialNum";
            DtreeSysInfo.Stag = "unkStag";
            DtreeSysInfo.Cpu = "unkCpu";
            DtreeSysInfo.MaxClockSpeed = "unkClock";
            DtreeSysInfo.systemFirstBootDate = DateTime.MinValue;
            VersionDate = DateTime.Now;

            try
            {
                // Moves to the root element, then into its first dttree child.
                DtreeXmlReader.MoveToContent();

                //
                // Skip over the dtreeReport element
                //
                DtreeXmlReader.ReadToDescendant("dttree");

                // Runs once per dttree element, reading attributes from the current element before
                // moving on to its child elements.
                do
                {
                    Int32 DtProcIdx = -1;
                    // A missing processIndex leaves -1.
                    if (DtreeXmlReader.MoveToAttribute("processIndex"))
                        DtProcIdx = DtreeXmlReader.ReadContentAsInt();

                    processType DtProcType = processType.processUnknown;
                    if (DtreeXmlReader.MoveToAttribute("processType"))
                    {
                        string procString = (string)DtreeXmlReader.ReadContentAs(typeof(string), null);
                        // The writer stored the enum's name, so Enum.Parse converts it back.
                        DtProcType = (processType)Enum.Parse(typeof(processType), procString);
                    }

                    string DtMainModuleName = "unknownModuleName";
                    if (DtreeXmlReader.MoveToAttribute("mainModuleName"))
                        DtMainModuleName = DtreeXmlReader.ReadContentAsString();

                    // A missing iconId gives "unknownString".
                    string DtIconId = ReadStringAttribute("iconId");

                    DateTime DtIntervalStart = DateTime.Now;
                    if (DtreeXmlReader.MoveToAttribute("intervalStart"))
                    {
                        string tString = DtreeXmlReader.ReadContentAsString();
                        System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
                        // Unless NeedDtreeTime is set, stored times are ignored and replaced by
                        // the current time.
                        if (NeedDtreeTime)
                            DtIntervalStart = DateTime.ParseExact(tString, "MM\\/dd\\/yyyy HH\\:mm\\:ss", provider);
                        else
                            DtIntervalStart = DateTime.Now;
                    }

                    DateTime DtIntervalEnd = DateTime.Now;
                    if (DtreeXmlReader.MoveToAttribute("intervalEnd"))
                    {
                        string tString = DtreeXmlReader.ReadContentAsString();
                        System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
                        if (NeedDtreeTime)
                            DtIntervalEnd = DateTime.ParseExact(tString, "MM\\/dd\\/yyyy HH\\:mm\\:ss", provider);
                        else
                            DtIntervalEnd = DateTime.Now;
                    }

                    List<dtAttrib> DtreeAttribs = new List<dtAttrib>();
                    if (DtreeXmlReader.MoveToAttribute("attribs"))
                    {
                        // ReadContentAs with string[] splits the value on whitespace, undoing the
                        // space-joined list the writer produced.
                        string[] tStrings = (string[])DtreeXmlReader.ReadContentAs(typeof(string[]), null);
                        foreach (string t in tStrings)
                        {
                            dtAttrib da = (dtAttrib)Enum.Parse(typeof(dtAttrib), t);
                            DtreeAttribs.Add(da);
                        }
                    }
                    // Must be set before ReadDtreeNode runs, because each node's histograms are
                    // built from this list.
                    AttribList = DtreeAttribs;

                    string DtProcessDescription = "unknownDescription";
                    if (DtreeXmlReader.ReadToFollowing("processDescription"))
                        DtProcessDescription = DtreeXmlReader.ReadElementContentAsString();

                    // The name "T" is overwritten by the name attribute when the root dtnode is
                    // read.
                    dtNode DtreeRoot = new dtNode("T", DtreeAttribs);

                    dtDtree newDtree = new dtDtree(DtProcIdx, DtProcType, DtMainModuleName, DtIconId, DtProcessDescription,
                        DtIntervalStart, DtIntervalEnd, DtreeAttribs, DtreeRoot);

                    // systemInfo is read for every tree, so the values from the last tree are the
                    // ones returned.
                    DtreeXmlReader.ReadToFollowing("systemInfo");

                    DtreeSysInfo.Model = ReadStringAttribute("model");
                    DtreeSysInfo.SerialNum = ReadStringAttribute("serialNum");
                    DtreeSysInfo.Stag = ReadStringAttribute("stag");
                    DtreeSysInfo.Cpu = ReadStringAttribute("cpu");
                    DtreeSysInfo.MaxClockSpeed = ReadStringAttribute("maxClockSpeed");
                    string tTime = ReadStringAttribute("versionDate");
                    // "unknownString" is what ReadStringAttribute returns when the attribute is
                    // missing.
                    if (tTime != "unknownString")
                    {
                        System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
                        if (NeedDtreeTime)
                            VersionDate = DateTime.ParseExact(tTime, "MM\\/dd\\/yyyy HH\\:mm\\:ss", provider);
                        else
                            VersionDate = DateTime.Now;
                    }
                    else
                        VersionDate = DateTime.Now;

                    // settings and counters are located by name after statistics, so their order
                    // must match WriteStatistics.
                    DtreeXmlReader.ReadToFollowing("statistics");
                    DtreeXmlReader.ReadToFollowing("settings");

                    newDtree.DtreeStatistics = new dtDtreeStatistics();
                    newDtree.DtreeStatistics.LogdtInfoGainCutOff = ReadDoubleAttribute("LogdtInfoGainCutOff");
                    newDtree.DtreeStatistics.LogdtNodeCriticalMass = ReadDoubleAttribute("LogdtNodeCriticalMass");
                    newDtree.DtreeStatistics.LogdtMinSplitOff = ReadDoubleAttribute("LogdtMinSplitOff");
                    newDtree.DtreeStatistics.LogdtFractionInMinCluster = ReadDoubleAttribute("LogdtFractionInMinCluster");

                    DtreeXmlReader.ReadToFollowing("counters");

                    // The counters were written as integers, are read as doubles and are cast back
                    // to int. A missing counter becomes -1.
                    newDtree.DtreeStatistics.LogDtStatNumNodes = (int)ReadDoubleAttribute("LogDtStatNumNodes");
                    newDtree.DtreeStatistics.LogDtStatNotCriticalMass = (int)ReadDoubleAttribute("LogDtStatNotCriticalMass");
                    newDtree.DtreeStatistics.LogDtStatNotEnoughInfoGain = (int)ReadDoubleAttribute("LogDtStatNotEnoughInfoGain");
                    newDtree.DtreeStatistics.LogDtStatNotEnoughSplitOff = (int)ReadDoubleAttribute("LogDtStatNotEnoughSplitOff");
                    newDtree.DtreeStatistics.LogDtStatNum3WaySplits = (int)ReadDoubleAttribute("LogDtStatNum3WaySplits");

                    DtreeStatistics = newDtree.DtreeStatistics; // Remember the last ones

                    // The root is filled in only if a dtnode element follows.
                    if (DtreeXmlReader.ReadToFollowing("dtnode"))
                        ReadDtreeNode(DtreeRoot);

                    newDtree.DtreeRoot = DtreeRoot;
                    DtreeList.Add(newDtree);
                } while (DtreeXmlReader.ReadToFollowing("dttree"));
            }
            catch (XmlException X)
            {
                // In case of XML exception, assume a corrupted file
                DtreeList.Clear();
                // A corrupt file is closed, deleted and reported through globalData.addmsg, and
                // the list is left empty.
                DtreeXmlReader.Close();
                System.IO.FileInfo F = new System.IO.FileInfo(FileName);
                F.Delete();
                globalData.addmsg("Warning: Exception reading " + FileName + "(subsequently, it is deleted):");
                globalData.addmsg("   " + X.Message);
            }
            DtreeXmlReader.Close();
        }

        /// <summary>
        /// Unlike the interval reads, this uses DateTime.Parse with the current culture. A missing
        /// attribute gives the current time.
        /// </summary>
        private DateTime ReadDateTimeAttribute(string Attribute)
        {
            DateTime aTime = DateTime.Now;
            if (DtreeXmlReader.MoveToAttribute(Attribute))
            {
                string tString = DtreeXmlReader.ReadContentAsString();
                aTime = DateTime.Parse(tString);
            }
            return aTime;
        }

        /// <summary>
        /// Returns "unknownString" when the attribute is absent, and ReadDtree checks for that
        /// value.
        /// </summary>
        private string ReadStringAttribute(string Attribute)
        {
            string aString = "unknownString";
            if (DtreeXmlReader.MoveToAttribute(Attribute))
                aString = DtreeXmlReader.ReadContentAsString();
            return aString;
        }

        /// <summary>
        /// Returns -1.0 when the attribute is absent.
        /// </summary>
        private double ReadDoubleAttribute(string Attribute)
        {
            double aDouble = -1.0;
            if (DtreeXmlReader.MoveToAttribute(Attribute))
                aDouble = DtreeXmlReader.ReadContentAsDouble();
            return aDouble;
        }

        /// <summary>
        /// Fills DtReadNode from the current dtnode element: its attributes, three histogram
        /// headers and any bucket rows. Then, for non-leaf nodes, it recurses into a left child and
        /// an optional right sibling.
        /// </summary>
        private void ReadDtreeNode(dtNode DtReadNode)
        {
            string NodeName = "unknownNodeName";
            if (DtreeXmlReader.MoveToAttribute("name"))
                NodeName = DtreeXmlReader.ReadContentAsString();
            // The name is always assigned, either from the attribute or as "unknownNodeName", so a
            // caller's placeholder name never survives.
            DtReadNode.NodeName = NodeName;

            dtAttrib DecisionAttribute = dtAttrib.dtLeafNode;
            if (DtreeXmlReader.MoveToAttribute("attrib"))
            {
                string attribString = DtreeXmlReader.ReadContentAsString();
                DecisionAttribute = (dtAttrib)Enum.Parse(typeof(dtAttrib), attribString);
            }
            DtReadNode.DecisionAttribute = DecisionAttribute;

            string DecisionCriteria = "unknownRelation";
            if (DtreeXmlReader.MoveToAttribute("relation"))
                DecisionCriteria = DtreeXmlReader.ReadContentAsString();
            DtReadNode.DecisionCriteria = DecisionCriteria;

            // A missing numeric attribute leaves Double.MinValue.
            double DecisionValue = Double.MinValue;
            if (DtreeXmlReader.MoveToAttribute("value"))
                DecisionValue = DtreeXmlReader.ReadContentAsDouble();
            DtReadNode.DecisionValue = DecisionValue;

            double LowerBound = Double.MinValue;
            if (DtreeXmlReader.MoveToAttribute("lowerBound"))
                LowerBound = DtreeXmlReader.ReadContentAsDouble();
            DtReadNode.LowerBound = LowerBound;

            double UpperBound = Double.MinValue;
            if (DtreeXmlReader.MoveToAttribute("upperBound"))
                UpperBound = DtreeXmlReader.ReadContentAsDouble();
            DtReadNode.UpperBound = UpperBound;

            int NumberOfElements = 0;
            if (DtreeXmlReader.MoveToAttribute("samples"))
                NumberOfElements = DtreeXmlReader.ReadContentAsInt();
            DtReadNode.NumberOfElements = NumberOfElements;

            // Fresh histograms are built from the current tree's attribute list and then
            // overwritten by the three header reads.
            dtHistograms newHist = new dtHistograms(AttribList);
            DtReadNode.Histograms = newHist;
            ReadHistoHeader(DtReadNode, 0);
            ReadHistoHeader(DtReadNode, 1);
            ReadHistoHeader(DtReadNode, 2);

            // After the third histo header the reader sits on one of its attributes. Skip moves
            // past that element, and Read advances one more node.
            DtreeXmlReader.Skip();   // End of stat row (attributes)

            DtreeXmlReader.Read();
            // Bucket rows, when present, come as three buckets elements, one per histogram, and
            // all are skipped.
            if (DtreeXmlReader.Name == "buckets")
            {
                DtreeXmlReader.Skip();   // End of buckets row
                DtreeXmlReader.ReadToFollowing("buckets");
                DtreeXmlReader.Skip();
                DtreeXmlReader.ReadToFollowing("buckets");   // End of buckets row
                DtreeXmlReader.Skip();
                DtreeXmlReader.Read();  // Read end of "dtnode"
            }

            //
            // Process Children
            //
            if (DtReadNode.DecisionAttribute == dtAttrib.dtLeafNode)
                return;

            // Leaf nodes return before this point. A non-leaf node reads its first nested dtnode
            // as the left child, then looks for a following sibling dtnode as the right child.
            if (DtreeXmlReader.Name == "dtnode")
            {
                // The placeholder name is replaced when the child's own name attribute is read.
                string childName = DtReadNode.NodeName + ".?";
                dtNode DtChildNode = new dtNode(childName, AttribList);
                ReadDtreeNode(DtChildNode);  // No side effect on reading (fallthru as well)
                DtReadNode.LeftDT = DtChildNode;

                // Right midpoint now tends to come back null, must skip ReadEndElement
                // There could be cases where my assumption is in error
                DtreeXmlReader.ReadEndElement();  // End of previous D
                // The right child is optional; when no sibling dtnode follows, RightDT is left as
                // it was.
                if (DtreeXmlReader.ReadToNextSibling("dtnode"))
                {
                    childName = DtReadNode.NodeName + ".?";
                    DtChildNode = new dtNode(childName, AttribList);
                    ReadDtreeNode(DtChildNode);
                    DtReadNode.RightDT = DtChildNode;
                    DtreeXmlReader.ReadEndElement();
                }
            }
        }

        /// <summary>
        /// Each call finds the next histo element in document order, so calls for indices 0, 1 and
        /// 2 must run in that order. The Histograms and AttribList on the node must have at least
        /// three slots.
        /// </summary>
        private void ReadHistoHeader(dtNode DtReadNode, int iHisto)
        {
            DtreeXmlReader.ReadToFollowing("histo");
            dtAttrib HistogramName = dtAttrib.dtLeafNode;
            if (DtreeXmlReader.MoveToAttribute("attrib"))
            {
                string tString = DtreeXmlReader.ReadContentAsString();
                HistogramName = (dtAttrib)Enum.Parse(typeof(dtAttrib), tString);
            }
            DtReadNode.Histograms.AttribList[iHisto] = HistogramName;

            // Missing bounds are stored as 1.8e301.
            double HistogramBottom = 1.8e301;
            if (DtreeXmlReader.MoveToAttribute("bottom"))
                HistogramBottom = DtreeXmlReader.ReadContentAsDouble();
            DtReadNode.Histograms.Histograms[iHisto].Bottom = HistogramBottom;

            double HistogramTop = 1.8e301;
            if (DtreeXmlReader.MoveToAttribute("top"))
                HistogramTop = DtreeXmlReader.ReadContentAsDouble();
            DtReadNode.Histograms.Histograms[iHisto].Top = HistogramTop;
        }
    }
}
