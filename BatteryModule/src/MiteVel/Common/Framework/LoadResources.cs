/*
 * Picks a normal or a high-contrast style dictionary and merges it into the application's
 * resources. The dictionary comes either from a XAML file on disk or from a component resource of
 * the BatteryCheckPL assembly. The choice follows the system high-contrast flag and, for embedded
 * styles, also whether the desktop colour is opaque white. Each successful call appends a
 * dictionary rather than replacing earlier ones, so the one added last wins on key conflicts.
 */
using System;
using System.IO;
using System.Security;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Forms;
using System.Windows.Media;

namespace MiteVel.Common.Framework
{
    public class LoadResources
    {
        /// <summary>The tray names the loose style files (View\Styles beside it) Normal.</summary>
        public enum Mode{ Embedded, Loose, Normal = Loose };
        /// <summary>
        /// Normal has the same value as Loose, so both take the file branch. The method returns
        /// false only in that branch, when the file is missing or reading it fails; the embedded
        /// branch always returns true, and any failure there is not caught.
        /// </summary>
        public static bool LoadNormalOrHighContrastResources(Mode mode)
        {
            bool isLoaded = true;
            //External
            if (mode == Mode.Loose)
            {
                // The path is built from the process's current directory, not from the
                // executable's folder, so the result depends on where the program was started.
                string filePath = System.Environment.CurrentDirectory + "\\View\\Styles\\";

                if (SystemInformation.HighContrast)
                {
                    filePath += "HighContrastStyles.xaml";
                }
                else
                {
                    filePath += "NormalStyles.xaml";
                }
                if (File.Exists(filePath))
                {                    
                    try
                    {
                        using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // The cast throws if the file's root element is not a
                            // ResourceDictionary, and the catch below turns that into a false
                            // result.
                            ResourceDictionary dictionary = (ResourceDictionary)XamlReader.Load(fs);
                            Collection<ResourceDictionary> mergedDictionaries = System.Windows.Application.Current.Resources.MergedDictionaries;
                            mergedDictionaries.Add(dictionary);
                        }
                    }
                    catch (Exception)
                    {                        
                        // Any exception from opening, parsing or merging the file is swallowed
                        // here, so only the return value tells the caller about it.
                        isLoaded = false;
                    }
                }
                else
                {                    
                    // the styles are missing
                    isLoaded = false;
                }
            }
            else if (mode == Mode.Embedded)
            {
                // This relative pack URI names a resource in the BatteryCheckPL assembly, and the
                // file name is appended below.
                string fileName = "/BatteryCheckPL;component/Styles/";

                System.Windows.Media.Color whiteColour = System.Windows.Media.Color.FromArgb(255, 255, 255, 255);

                // Only an exact match with opaque white, ARGB 255,255,255,255, picks the white
                // variant; any other high-contrast desktop colour falls through to the next
                // branch.
                if (SystemInformation.HighContrast && System.Windows.SystemColors.DesktopColor == whiteColour)
                {
                    //White
                    fileName += "HighContrastStylesWhite.xaml";
                }
                else if (SystemInformation.HighContrast)
                {
                    //BlackorOther
                    fileName += "HighContrastStyles.xaml";
                }
                else
                {
                    //Normal
                    fileName += "NormalStyles.xaml";
                }                

                ResourceDictionary dictionary1 = new ResourceDictionary();
                // Setting Source loads the dictionary at once, and with no handler here, a missing
                // resource raises an exception that reaches the caller.
                dictionary1.Source = new Uri(fileName,
                UriKind.Relative);
                System.Windows.Application.Current.Resources.MergedDictionaries.Add(dictionary1);                
            }
            return isLoaded;
        }
    }
}
