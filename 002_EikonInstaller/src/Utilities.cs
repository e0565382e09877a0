/*
 * Static helpers for loading XML, reading node attributes, extracting 7-Zip archives through a
 * native library, checking that an HTTP or HTTPS URL answers, and expanding %NAME% environment
 * variables. Each helper turns failure into a false or empty result rather than throwing, so
 * callers test the return value. uncompress7zip is the only one that calls native code. On an
 * exception it writes the message to Error.log in the temp folder.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml;
using System.Net;

namespace EikonInstaller
{
    class Utilities
    {
        /// <summary>
        /// Arguments go as UTF-16 strings, target folder first. uncompress7zip treats a return of
        /// zero as success and any other value as failure.
        /// </summary>
        [DllImport("KobraZLib.dll", EntryPoint = "Kobra7zUncompress", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int Uncompress7Zip([MarshalAs(UnmanagedType.LPWStr)]string targetFolder, [MarshalAs(UnmanagedType.LPWStr)] string sourceFile);

        /// <summary>
        /// Fills the caller's xmlDoc in place. Any exception from Load, such as a missing file or
        /// malformed XML, gives false instead of propagating.
        /// </summary>
        public static bool loadXmlDoc(ref XmlDocument xmlDoc, string xmlPath)
        {
            try
            {
                xmlDoc.Load(xmlPath);
                return true;
            }
            catch (Exception) // If cann't read the xml file, return.
            {
                return false;
            }
        }

        /// <summary>
        /// A missing attribute gives "". A node without an attribute collection throws inside the
        /// try and also gives "".
        /// </summary>
        public static string getNodeAttribute(XmlNode xmlNode, string attributeName)
        {
            string result = "";

            try
            {
                // The name indexer gives null for an absent attribute, and this test keeps
                // InnerText from being read on null.
                if (xmlNode.Attributes[attributeName] != null)
                {
                    result = xmlNode.Attributes[attributeName].InnerText;
                }

                return result;
            }
            catch (Exception) // If there is no node named attributeName, return empty.
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns true only when the source file exists and the native call returns 0. A missing
        /// source returns false before targetDir is created.
        /// </summary>
        public static bool uncompress7zip(string source7zip, string targetDir)
        {
            string logFile = Path.Combine(Path.GetTempPath(), "Error.log");
            try
            {
                if (File.Exists(source7zip))
                {
                    // CreateDirectory also builds any missing parent folders, so a nested target
                    // path works.
                    if (!Directory.Exists(targetDir))
                    {
                        Directory.CreateDirectory(targetDir);
                    }

                    // Uncompress cab
                    if (Uncompress7Zip(targetDir, source7zip) != 0)
                    {
                        return false;
                    }

                    return true;
                }

                return false;  // source7zip not exist return false.
            }
            catch (BadImageFormatException err)
            {
                // write log to temp file
                StreamWriter sw = new StreamWriter(logFile);
                // new StreamWriter overwrites the file, so Error.log holds only the message from
                // the latest failure.
                sw.WriteLine(err.Message);
                sw.Dispose();

                return false;
            }
            catch (EntryPointNotFoundException err)
            {
                // write log to temp file
                StreamWriter sw = new StreamWriter(logFile);
                sw.WriteLine(err.Message);
                sw.Dispose();

                return false;
            }
            catch (Exception err)
            {
                // write log to temp file
                StreamWriter sw = new StreamWriter(logFile);
                sw.WriteLine(err.Message);
                sw.Dispose();

                return false;
            }
        }

        /// <summary>
        /// Returns false at once, with no network traffic, for text that is not an absolute http or
        /// https URI.
        /// </summary>
        public static bool URLExists(string urlString)
        {
            Uri urlObject;
            // The TryCreate result is not checked. urlObject stays null when parsing fails, and
            // the null test below handles that.
            Uri.TryCreate(urlString, UriKind.Absolute, out urlObject);

            // Check scheme is Http or Https.
            if (urlObject != null && (urlObject.Scheme == Uri.UriSchemeHttp || urlObject.Scheme == Uri.UriSchemeHttps))
            {
                HttpWebResponse response = null;
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urlObject.AbsoluteUri);
                    // HEAD asks only for headers. GetResponse raises WebException for error
                    // statuses such as 404, and that path returns false.
                    request.Method = "HEAD";
                    response = (HttpWebResponse)request.GetResponse();
                    // Try to get response result, if desn't null return true else false.
                    if (response.GetResponseStream() != null)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (WebException ) //Any expection return false.
                {
                    return false;
                }
                finally
                {
                    // Close the connection.
                    if (response != null)
                        response.Close();
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the expanded text through result. For example, if TEMP is C:\Tmp, then "%TEMP%\x"
        /// becomes "C:\Tmp\x". A variable that is unset or holds only whitespace leaves its %NAME%
        /// text unchanged.
        /// </summary>
        public static void ExpandEnvVariable(string data, ref string result)
        {
            string newData = data;
            // Matches do not overlap, so "%A%B%C%" yields the names A and C. "%%" yields an empty
            // name, which the whitespace test below skips.
            IList<string> variables = Regex.Matches(data.Replace(Environment.NewLine, ""), @"\%([^%]*)\%").Cast<Match>().Select(x => x.Groups[1].Value).ToList();
            
            for (int i = 0; i < variables.Count; i++)
            {
                string varName = variables.ElementAt(i);
                if (!string.IsNullOrWhiteSpace(varName))
                {
                    string varVal = "";
                    try
                    {
                        varVal = Environment.GetEnvironmentVariable(varName); 
                    }
                    catch (Exception)
                    {

                    }
                    if (!string.IsNullOrWhiteSpace(varVal))
                    {
                        // Replace changes every occurrence, so when a name appears twice in the
                        // list, the second pass finds nothing left to replace.
                        newData = newData.Replace("%" + varName + "%", varVal);
                    }
                }
            } // for-end
            result = newData;
        }
    }
}
