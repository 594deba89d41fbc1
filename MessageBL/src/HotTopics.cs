/*
 * Fetches a hot-topics feed for the device model, stores it encrypted on disk, then reads it back
 * as TopicMessage values for the current culture. GetTopicMessages maps the culture folder to a
 * region and language code, then calls DownloadXmlFromServer, which writes the encrypted feed to
 * hottopicsFilePath. GetTopicMessages decrypts that file, picks the matching region and language
 * for each item, and deletes the file once the text has been parsed without error. The two methods
 * share only that file path and a temp file in the same folder.
 */
using System;
using System.IO;
using System.Text;

using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;

using System.Web;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.HighPrivilegeCommonFunc;

namespace MessageBL
{
    public class HotTopics
    {
        private const string VU_UPDATES_URL = @"https://support.example/perl/hottopic-feed.pl?mdl=";
        /// <summary>
        /// Appended directly to HotTopicFolderPath, so its leading backslash supplies the path
        /// separator; the plain download lands here before it is encrypted.
        /// </summary>
        private const string TEMP_FILE = @"\temp.xml";
        /// <summary>
        /// Looked up from ApplicationService when the instance is built; DownloadXmlFromServer
        /// checks it for null before use.
        /// </summary>
        private IHighPrivilegeCommonFunc _ihighPivilege = ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();

        public HotTopics()
        {
        }

        /// <summary>
        /// The feed's address, to which the model name is added: the setting HotTopicsUrl of
        /// section Message in Configuration.xml beside the program, else the code's own.
        /// </summary>
        private static string HotTopicsUrl
        {
            get { return new ConfigManager().GetConfig(Constants.MESSAGE_FEATURE_NAME, "HotTopicsUrl", VU_UPDATES_URL); }
        }

        public TopicMessage[] GetTopicMessages()
        {
            List<TopicMessage> messages = new List<TopicMessage>();

            VCCommonFunc vCCommonFunc = VCCommonFunc.Instance;

            string language = vCCommonFunc.CultureFolder;

            // Cultures not listed below fall back to US/EN; es-MX maps to region LA, not MX.
            string RegionCode = string.Empty;
            string LanguageCode = string.Empty;

            if (language == "fr-CA")
            {
                RegionCode = "CA";
                LanguageCode = "FR";
            }
            else if (language == "en-CA")
            {
                RegionCode = "CA";
                LanguageCode = "EN";
            }
            else if (language == "es-MX")
            {
                RegionCode = "LA";
                LanguageCode = "ES";
            }
            else if (language == "pt-BR")
            {
                RegionCode = "BR";
                LanguageCode = "PT";
            }
            else
            {
                    RegionCode = "US";
                    LanguageCode = "EN";
            }

        
            // The result is ignored. If the download fails, the earlier file has already been
            // removed, so the File.Exists check finds nothing. If no model name is available, an
            // existing file, if any, is read instead.
            DownloadXmlFromServer();

            if (File.Exists(VCPathManager.hottopicsFilePath))
            {
                string decryptStr = string.Empty;
				// Only a FormatException from the AES path switches to RSA decryption; any other
				// exception leaves this method.
				try
				{
						decryptStr = Aes.GetDecryptedContent(VCPathManager.hottopicsFilePath);
				}
                catch(System.FormatException)
                {
					Rsa.DecryptFileToString(VCPathManager.hottopicsFilePath, ref decryptStr);
                }
                // An empty result skips parsing but still reaches the file deletion below.
                if (!string.IsNullOrEmpty(decryptStr))
				{
						try
						{
								XMLWrapper xml = new XMLWrapper();
								xml.LoadXml(decryptStr);
								XMLWrapper xmlHotTopics = xml.FindChild("hottopics");
								if (xmlHotTopics != null)
								{
										XMLWrapper xmlItem = xmlHotTopics.FindChild("item");
									while (xmlItem != null)
										{
												TopicMessage message = new TopicMessage();
												
												XMLWrapper xmlRegion = xmlItem.GetChildWithTag("region");
												while (xmlRegion != null)
												{
														// Only the first region whose id matches is
														// examined; the break after it ends the region scan
														// even when no language in it fits, and that item is
														// then dropped.
														if (RegionCode == xmlRegion.GetAttrValue("id"))
														{

																XMLWrapper xmlLanguage = xmlRegion.GetChildWithTag("language");
																XMLWrapper xmlSelLanguage = null;
																// An exact language match wins and stops the scan,
																// while an EN entry is kept as a fallback. For
																// example, with LanguageCode FR and languages EN
																// then FR, EN is held first and FR replaces it; with
																// only ES and EN, EN is used.
																while (xmlLanguage != null)
																{
																		if (LanguageCode == xmlLanguage.GetAttrValue("id"))
																		{
																				xmlSelLanguage = xmlLanguage;
																				break;
																		}
																		else if ("EN" == xmlLanguage.GetAttrValue("id"))
																		{
																				xmlSelLanguage = xmlLanguage;
																		}
																		xmlLanguage = xmlLanguage.NextSibling();
																}

																if (xmlSelLanguage != null)
																{
																		message.ID = xmlItem.GetAttrValue("id");
																		message.DatePost = xmlItem.GetAttrValue("datepost");
																		message.Priority = xmlItem.GetAttrValue("priority");

																		message.IconURL = xmlItem.GetChildContent("iconurl");
																		// Title and description are HTML-decoded; the icon
																		// and link URLs are stored as they appear in the
																		// feed.
																		message.Title = HttpUtility.HtmlDecode(xmlSelLanguage.GetChildContent("title"));
																		message.Desciption = HttpUtility.HtmlDecode(xmlSelLanguage.GetChildContent("description"));
																		message.URL = xmlSelLanguage.GetChildContent("url");
																		
																		messages.Add(message);
																}
																break;
														}
														xmlRegion = xmlRegion.NextSibling();
												}
												xmlItem = xmlItem.NextSibling();
										}
								}
						}
						catch (Exception)
						{
								// A parsing failure returns the messages collected before it.
								return messages.ToArray();
						}
				}
					File.Delete(VCPathManager.hottopicsFilePath);
            }

            return messages.ToArray();
        }
        /// <summary>
        /// bRet is set before encryption, so true means the download reported 0. A missing model
        /// name or an earlier exception gives false, and all exceptions are swallowed here.
        /// </summary>
        private bool DownloadXmlFromServer()
        {
            bool bRet = false;
            try
            {
                string modelName = string.Empty;
                if (_ihighPivilege != null && _ihighPivilege.GetModelName(ref modelName))
                {
                    StringBuilder builder = new StringBuilder(HotTopicsUrl);
                    builder.Append(modelName);

                    string strURLPath = builder.ToString();

                    AsyncWeb downloadFile = new AsyncWeb();
                    int iRet = 1;

                    // Old feed and temp files are cleared first, so a failed download leaves no
                    // stale feed for GetTopicMessages to read.
                    if (Directory.Exists(VCPathManager.HotTopicFolderPath))
                    {
                        if (File.Exists(VCPathManager.hottopicsFilePath))
                        {
                            File.Delete(VCPathManager.hottopicsFilePath);
                        }

                        if (File.Exists(VCPathManager.HotTopicFolderPath + TEMP_FILE))
                        {
                            File.Delete(VCPathManager.HotTopicFolderPath + TEMP_FILE);
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(VCPathManager.HotTopicFolderPath);
                    }

                    iRet = downloadFile.Download(strURLPath, VCPathManager.HotTopicFolderPath + TEMP_FILE);

                    // Only a 0 return counts as success; the plain temp file is encrypted into
                    // hottopicsFilePath, and the temp file is removed below whether or not the
                    // download succeeded.
                    if (0 == iRet)
                    {
                        bRet = true;

                        Aes.EncryptFile(VCPathManager.HotTopicFolderPath + TEMP_FILE, VCPathManager.hottopicsFilePath);
                    }

                    if (File.Exists(VCPathManager.HotTopicFolderPath + TEMP_FILE))
                    {
                        File.Delete(VCPathManager.HotTopicFolderPath + TEMP_FILE);
                    }
                }
            }
            catch
            {
            }

            return bRet;
        }
    }
}
