/*
 * Wraps the email feature's platform chores behind one shared object. It finds the default mail
 * client from the registry, stores and reads encrypted settings under a current-user registry
 * subkey, loads and saves images, converts long file paths to short ones, checks whether a message
 * body has content and whether the system drive has room, and scales embedded image sizes. Callers
 * must run CreateInstance before GetInstance returns an object, and DeleteInstance clears it
 * again. Failures in the registry methods are traced through TraceEx and turned into a false or
 * fallback result instead of an exception.
 */
using System;
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Security;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Documents;
using System.Text;
using System.Runtime.InteropServices;
using Cyrofen.GoldenGate.SharedUI;

namespace Cyrofen.GoldenGate.Share.Email
{
    #region Common Class
    ///<summary>
    ///This class implements all the process methods for invokded in this document.
    ///</summary>
    public class EngineModel
    {
        #region Static method

        /// <summary>
        /// The single shared object; it stays null until CreateInstance runs and again after
        /// DeleteInstance.
        /// </summary>
        private static EngineModel uniqueInstance;

        /// <summary>
        /// Win32 call used by ToShortPathName; it fills the given buffer with the 8.3 form of an
        /// existing path and returns zero on failure.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetShortPathName", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint GetShortPathName([MarshalAs(UnmanagedType.LPTStr)]string lpszLongPath,[MarshalAs(UnmanagedType.LPTStr)]StringBuilder pszShortPath, uint cchBuffer);

        /// <summary>
        /// A second call without DeleteInstance in between keeps the first object and raises a
        /// trace assertion instead of replacing it.
        /// </summary>
        public static void CreateInstance()
        {
            if (uniqueInstance == null)
                uniqueInstance = new EngineModel();
            else
                System.Diagnostics.Trace.Assert(false, "The instance of EngineModel is not null before creating it.");
        }

        public static EngineModel GetInstance()
        {
            return uniqueInstance;
        }

        public static void DeleteInstance()
        {
            uniqueInstance = null;
        }

        #endregion

        #region Member

        /// <summary>
        /// Every registry value is encrypted and decrypted with this key, so values written by
        /// CreateRegistry or WriteRegistry can only be read back by ReadRegistry while the key is
        /// unchanged.
        /// </summary>
        private string encryptorKey = "EMAILKEY"; //DES takes a key of exactly eight ASCII characters
        /// <summary>
        /// Capacity of the buffer ToShortPathName passes to GetShortPathName.
        /// </summary>
        public int MAX_PATH = 260; 
        public int REASONABLE_PATH = 100; 


        #endregion

        #region Constructor

        private EngineModel() { }

        #endregion

        #region Document processing methods

        /// <summary>
        /// Reads the (Default) value of the current user's mail client key and falls back to the
        /// DefaultMailClient resource string when the key is missing, the value is empty or any
        /// error occurs.
        /// </summary>
        public string GetDefaultMailClientName()
        {
            //HKEY_CURRENT_USER\SOFTWARE\Clients\Mail
            string strKey = @"SOFTWARE\Clients\Mail\";
            try
            {//Find the default mail software in the machine
                using (RegistryKey currentKey = Registry.CurrentUser.OpenSubKey(strKey, false))
                {
                    if (currentKey == null)
                        throw new Exception("The specified key not found: " + strKey);
                    // The resource string is passed as the GetValue default, so a missing
                    // (Default) value yields the fallback name.
                    string defaultMailClientName = currentKey.GetValue(string.Empty
                        , ResourceLoader.LoadString("DefaultMailClient")) as string;

                    //Check if there is (Default) exists.
                    if ((String.IsNullOrEmpty(defaultMailClientName)) || (defaultMailClientName == string.Empty))
                        throw new Exception("There is no mail software, (Default), under the subkey: " + strKey);
                    return defaultMailClientName;
                }
            }
            catch (Exception e)
            {
                TraceEx.WriteLine("Error in GetDefaultMailClientName(): " + e.Message, ResourceLoader.LoadString("ProjectTitle"));
                return ResourceLoader.LoadString("DefaultMailClient");
            }
            finally
            {
                TraceEx.WriteLine("GetDefaultMailClientName() ended", ResourceLoader.LoadString("ProjectTitle"));
            }
        }

        /// <summary>
        /// Checks the machine-wide mail client key rather than the per-user one and returns true
        /// only when the key exists, holds at least one value and has a non-empty (Default) value.
        /// </summary>
        public bool CheckMailSoftware()
        {
            //HKEY_LOCAL_MACHINE\SOFTWARE\Clients\Mail
            string strKey = @"SOFTWARE\Clients\Mail\";
            try
            {//Find the default mail software in the machine
                using (RegistryKey currentKey = Registry.LocalMachine.OpenSubKey(strKey, false))
                {
                    if (currentKey == null)
                        throw new Exception("The specified key not found: " + strKey);

                    //Check if there is any mail software exists.
                    string[] mailSoftwareKeys = currentKey.GetValueNames();
                    if (mailSoftwareKeys.Length == 0)
                        throw new Exception("There is no values in the specified key: " + strKey);
                    //Check if there is (Default) exists.
                    string defaultMailClientName = currentKey.GetValue(string.Empty) as string;
                    if ((String.IsNullOrEmpty(defaultMailClientName)) || (defaultMailClientName == string.Empty))
                        throw new Exception("There is no mail software, (Default), under the subkey: " + strKey);

                    return true;
                }
            }
            catch (Exception e)
            {
                TraceEx.WriteLine("Error in GetDefaultMailClientName(): " + e.Message, ResourceLoader.LoadString("ProjectTitle"));
                return false;
            }
            finally
            {
                TraceEx.WriteLine("GetDefaultMailClientName() ended", ResourceLoader.LoadString("ProjectTitle"));
            }
        }

        public bool CheckNetwork()
        {
            return true;
        }

        /// <summary>
        /// Creates HKCU\Software\subKey if needed and adds each pair as an encrypted value, but
        /// only for names that do not exist yet, so existing settings are never overwritten. A null
        /// dictionary or any registry error is traced and returns false.
        /// </summary>
        public bool CreateRegistry(string subKey, IDictionary<string, string> subKeyValue)
        {
            try
            {
                using (RegistryKey rootKey = Registry.CurrentUser.OpenSubKey("Software", true))
                using (RegistryKey subTreeKey = rootKey.CreateSubKey(subKey))
                {
                    foreach (KeyValuePair<string, string> kvp in subKeyValue)
                    {
                        if (subTreeKey.GetValue(kvp.Key) == null)
                            subTreeKey.SetValue(kvp.Key, Encryptor.Encrypt(kvp.Value, encryptorKey));
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                TraceEx.WriteLine("CreateRegistry fails for the reason, " + e.Message, ResourceLoader.LoadString("ProjectTitle"));
                return false;
            }
        }

        /// <summary>
        /// Fills in only the names the caller already put in the dictionary: each registry value
        /// with a matching name is decrypted into it, and other registry values are ignored.
        /// Entries with no registry value keep the caller's defaults. CreateSubKey also creates the
        /// subkey if it is absent.
        /// </summary>
        public bool ReadRegistry(string subKey, IDictionary<string, string> subKeyValue)
        {
            if (subKeyValue == null)
                return false;
            try
            {
                using (RegistryKey rootKey = Registry.CurrentUser.OpenSubKey("Software", true))
                using (RegistryKey subTreeKey = rootKey.CreateSubKey(subKey))
                {
                    string temp = string.Empty;
                    string[] existKeys = subTreeKey.GetValueNames();
                    foreach (string info in existKeys)
                    {
                        if (subKeyValue.ContainsKey(info))
                        {
                            temp = Encryptor.Decrypt((string)subTreeKey.GetValue(info), encryptorKey);
                            subKeyValue[info] = temp;
                        }
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                TraceEx.WriteLine("ReadRegistry fails for the reason, " + e.Message, ResourceLoader.LoadString("ProjectTitle"));
                return false;
            }
        }

        /// <summary>
        /// Counterpart to CreateRegistry: it re-encrypts and overwrites only values that already
        /// exist, so names not yet created through CreateRegistry are silently skipped.
        /// </summary>
        public bool WriteRegistry(string subKey, IDictionary<string, string> subKeyValue)
        {
            if (subKeyValue == null)
                return false;
            try
            {
                using (RegistryKey rootKey = Registry.CurrentUser.OpenSubKey("Software", true))
                using (RegistryKey subTreeKey = rootKey.CreateSubKey(subKey))
                {
                    foreach (KeyValuePair<string, string> kvp in subKeyValue)
                    {
                        if (subTreeKey.GetValue(kvp.Key) != null)
                            subTreeKey.SetValue(kvp.Key, Encryptor.Encrypt(kvp.Value, encryptorKey));
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                TraceEx.WriteLine("ReadRegistry fails for the reason, " + e.Message, ResourceLoader.LoadString("ProjectTitle"));
                return false;
            }
        }

        public void WriteLog(string error)
        {
            TraceEx.WriteLine(error, ResourceLoader.LoadString("ProjectTitle"));
        }

        /// <summary>
        /// Returns null and zero sizes for an empty path. Otherwise it reads the pixel size with
        /// System.Drawing, then decodes the file with WPF at that same size and freezes the result.
        /// </summary>
        public void GetImageSourceFromPath(string path, out ImageSource imageSource, out int imageWidth, out int imageHeight)
        {
            imageSource = null;
            imageWidth = 0;
            imageHeight = 0;

            if (path == string.Empty)
                return;

            new System.Windows.Controls.Image();
            using (System.Drawing.Image img = System.Drawing.Image.FromFile(path))
            {
                imageWidth = img.Width;
                imageHeight = img.Height;
                img.Dispose();
            }           
            BitmapImage bitImage = new BitmapImage();
            try
            {
                bitImage.BeginInit();
                //The below code can use another thread to release the resource while mail is sending.
                bitImage.CacheOption = BitmapCacheOption.OnLoad;
                //The meaning below is to prevent the exception if there are multiple same image
                //in the selected items to decode at the same time.
                bitImage.CreateOptions |= BitmapCreateOptions.IgnoreImageCache;
                bitImage.UriSource = new Uri(path);
                bitImage.DecodePixelWidth = imageWidth;
                bitImage.DecodePixelHeight = imageHeight;
                bitImage.EndInit();
            }
            catch (Exception e)
            {
                throw e;
            }
            // Freezing makes the image read-only so it can be used from threads other than the one
            // that decoded it.
            imageSource = bitImage;
            if (bitImage.CanFreeze)
                bitImage.Freeze();
        }

        /// <summary>
        /// Encodes the image as a single JPEG frame, creating or truncating the file, and returns
        /// the number of bytes written. FileShare.ReadWrite lets other readers and writers open the
        /// file while it is being saved.
        /// </summary>
        public long SaveImageSourceAsJpegFile(string filePath, ImageSource imageSource)
        {
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(imageSource as BitmapSource));
            using (FileStream fs = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                encoder.Save(fs);
                long length = fs.Length;
                fs.Dispose();
                fs.Close();
                return length;
            }
        }

        /// <summary>
        /// Returns false with a null buffer for an empty path. Otherwise the result depends on
        /// GetShortPathName returning a nonzero length, and the short path is left in the buffer.
        /// </summary>
        public bool ToShortPathName(string longName, out StringBuilder shortNameBuffer)
        {
            shortNameBuffer = null;

            if (longName == string.Empty)
                return false;               
                        
            shortNameBuffer = new StringBuilder(MAX_PATH);            
            uint bufferSize = Convert.ToUInt16(shortNameBuffer.Capacity);
            uint result = GetShortPathName(longName, shortNameBuffer, bufferSize);
            if (result != 0)
                return true;
            else
                return false;        
        }

        /// <summary>
        /// Returns false when called from a thread other than the document's dispatcher. A document
        /// with no blocks is empty. A BlockUIContainer anywhere, or a paragraph inline that carries
        /// any text decoration, makes it non-empty. Other block types and undecorated text do not
        /// change the result.
        /// </summary>
        public bool IsFlowDocumentEmpty(FlowDocument document)
        {
            if (!document.CheckAccess())
                return false;
            if (document.Blocks.Count == 0)
                return true;
            Block block = document.Blocks.FirstBlock;
            bool isEmpty = true;
            do
            {
                //If the document contains a graphic object, the message body is not empty.
                if (block is BlockUIContainer)
                {
                    isEmpty = false;
                    break;
                }

                if (block is Paragraph)
                {
                    Paragraph para = block as Paragraph;
                    if (para.Inlines.Count != 0)
                    {
                        Inline line = para.Inlines.FirstInline;
                        do
                        {
                            // The flag is reset for each inline, but the loop stops at the first
                            // decorated one, so any single decorated inline decides the result.
                            if (line.TextDecorations.Count != 0)
                                isEmpty = false;
                            else
                                isEmpty = true;
                            if (!isEmpty)
                                break;
                            line = line.NextInline;
                        } while (line != null);
                        if (!isEmpty)
                            break;
                    }
                }
                block = block.NextBlock;
            } while (block != null);
            return isEmpty;
        }

        /// <summary>
        /// Compares the space needed with the free space of the drive that holds the system
        /// directory. For example, a root of C:\ is trimmed to C, and 2 with unit mb becomes 2 ×
        /// 1024 × 1024 = 2,097,152 bytes. The result is true only when the free space is strictly
        /// greater.
        /// </summary>
        public bool IsSpaceEnough(long requiredSpace, string unit)
        {
            string windowsDriver = Directory.GetDirectoryRoot(Environment.SystemDirectory);
            windowsDriver = windowsDriver.Trim(":\\".ToCharArray());
            DriveInfo driverInfo = new DriveInfo(windowsDriver);
            unit = unit.ToLower();
            switch (unit)
            {
                case "bytes":
                case "byte":
                    break;
                case "gb":
                    requiredSpace = requiredSpace * 1024 * 1024 * 1024;
                    break;
                case "mb":
                    requiredSpace = requiredSpace * 1024 * 1024;
                    break;
                case "kb":
                    requiredSpace = requiredSpace * 1024; 
                    break;
                // An unknown unit raises a trace assertion and the value is then compared as plain
                // bytes.
                default:
                    System.Diagnostics.Trace.Assert(false );
                    break;
            }
            return driverInfo.AvailableFreeSpace > requiredSpace;
        }

        /// <summary>
        /// Determines the maximum dimension
        /// </summary>
        public int GetEmbedConvertedImageWidth(int sourceWidth, int sourceHeight, int bound)
        {
            int maxLength = 0;
            bool resize = false;
            if ((sourceWidth <= 0) || (sourceHeight <= 0))
                return 0;

            if ((sourceWidth >= bound) || (sourceHeight >= bound))
            {
                maxLength = bound;
                resize = true;
            }
            float ratio;
            if (resize)
            {
                if (sourceWidth >= sourceHeight)
                   ratio = (float)maxLength / (float)sourceWidth;
                else
                   ratio = (float)maxLength / (float)sourceHeight;
            }
            else
            {
                 ratio = 1;
            }
            int result = (int)Math.Round(sourceWidth * ratio);
            return result;
        }

        #endregion
    }
    #endregion
}
