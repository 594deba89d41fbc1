/*
 * Reads the learn installer log XML from the ProgramData folder and flattens it into
 * SoftwareLearnFile records. Each ChangeItem node supplies an SMID and an Operation, and each
 * child of that node yields one record with a language code and four paths taken by child
 * position. Records collect in a list that is returned as an array. A missing file or a failed
 * load gives an empty array, and an exception gives the records gathered before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;

namespace LearnBL
{
	public class ParseLearnInstallerLog
    {
        #region Const
        // Under the machine's ProgramData folder (C:\ProgramData), wherever that is.
        private static string PATH_LEARNINSTALLERLOG
        {
            get
            {
                // The ProgramData environment variable is used when set, and the
                // CommonApplicationData special folder is the fallback. Path.Combine appends the
                // fixed relative part.
                return Path.Combine(Environment.GetEnvironmentVariable("ProgramData") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"Sony Corporation\PELVOVAN Care Learn\LearnInstallerLog.xml");
            }
        }
        #endregion

        public SoftwareLearnFile[] GetSoftwareLearnFileInfo()
        {
            List<SoftwareLearnFile> learnFilesLst = new List<SoftwareLearnFile>();
            try
            {
                if (File.Exists(PATH_LEARNINSTALLERLOG))
                {
                    var parser = new XMLWrapper();
                    if (parser.LoadXmlFile(PATH_LEARNINSTALLERLOG))
                    {
                        // FindChild gives null when there is no ChangeItem, and the loop tests for
                        // null first, so such a log yields no records.
                        XMLWrapper learnNode = parser.FindChild("ChangeItem");
                        do
                        {
                            if (learnNode == null)
                                break;

                            string smId = learnNode.GetAttrValue("SMID");
                            string operation = learnNode.GetAttrValue("Operation");

                            // A ChangeItem with no children adds nothing, even though it has an
                            // SMID and an Operation. Every child, whatever its element name,
                            // becomes a record.
                            XMLWrapper languageNode = learnNode.FirstChild();
                            do
                            {
                                if (languageNode == null)
                                    break;
                                SoftwareLearnFile leanFile = new SoftwareLearnFile();                              
                                leanFile.SMID = smId;
                                leanFile.Operation = operation;
                                leanFile.Language = languageNode.GetAttrValue("code");
                                // Paths are read by position, not by element name: child 0 is the
                                // learn XML path, 1 is content, 2 is background and 3 is movie.
                                // Reordering the children in the log shifts these fields.
                                leanFile.PathLearnXML = languageNode.GetChildContentByIndex(0);
                                leanFile.PathContent = languageNode.GetChildContentByIndex(1);
                                leanFile.PathBackground = languageNode.GetChildContentByIndex(2);
                                leanFile.PathMovie = languageNode.GetChildContentByIndex(3);
                                learnFilesLst.Add(leanFile);
                            } while (languageNode.NextSibling2());
                        } while (learnNode.NextSibling2());
                    }
                }
            }
            catch
            {
            }
            // The array is never null. If an exception cut parsing short, the records added before
            // it are still returned, which gives a partial result.
            return learnFilesLst.ToArray();
        }
	}
}
