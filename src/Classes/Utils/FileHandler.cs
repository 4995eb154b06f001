/*
 * Manages a scratch folder for the add-in under the system temp path and puts attachments, copied
 * files, bitmaps and PDF names into it. Every method that builds a path goes through GetTempDir,
 * which creates the folder on demand, so callers never have to create it first. Saved attachments
 * and copied files get collision-free names from CheckDuplicateFileName, and their attributes are
 * reset to normal so DeleteTemporaryFile can remove them later.
 */
using log4net;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace MELNORIX.Classes.Utils
{
    public class FileHandler
    {
        private static readonly ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The folder is the system temp path followed directly by the configured product name and
        /// " Outlook-Add-In". Each call checks for the folder again and creates it if it has been
        /// removed.
        /// </summary>
        private static string GetTempDir()
        {
            var tempDir = Path.GetTempPath() + Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue + " Outlook-Add-In";

            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }
            return tempDir;
        }

        public static void DeleteTemporaryFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
                LOG.Debug("Successfully deleted temporary file [TempPath: " + filePath + "]");
            }
        }

        public static string GetWebView2TempDir()
        {
            
            // A subfolder of the scratch folder, created if missing, so WebView2 data stays next
            // to the other temporary files.
            var text = GetTempDir() + "\\WebView2";
            if (!Directory.Exists(text))
            {
                Directory.CreateDirectory(text);
            }
            return text;
        }

        public static bool TemporaryFileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        public static string GeneratePDFMailFileName(DateTime now)
        {
            // Only builds the path and creates no file. The stamp has one-second resolution, so
            // two calls within the same second return the same path.
            return Path.Combine(GetTempDir(), "email_" + now.ToString("yyyy-MM-dd_hh-mm-ss") + ".pdf");
        }

        public static string SaveAttachmentToTemporaryFile(Attachment addedAttachment)
        {
            string filePath = Path.Combine(GetTempDir(), CheckDuplicateFileName(addedAttachment.FileName));
            addedAttachment.SaveAsFile(filePath);
            // Resets attributes such as read-only on the saved copy, since File.Delete throws on
            // read-only files.
            File.SetAttributes(filePath, FileAttributes.Normal);
            LOG.Debug("Successfully saved attachment as temporary file [TempPath: " + filePath + "]");

            return filePath;
        }

        public static string GetFileExtension(Attachment attachment)
        {
            var addedFile = new FileInfo(attachment.FileName);

            return addedFile.Extension;
        }

        public static string SaveBitmapToTemporaryFile(Bitmap image)
        {
            // A fresh GUID name makes a collision unlikely, so no duplicate-name check is done
            // here.
            var filePath = Path.Combine(GetTempDir(), Guid.NewGuid().ToString() + ".jpg");
            image.Save(filePath);
            // The bitmap is disposed here, so the caller must not use it after this call.
            image.Dispose();

            return filePath;
        }

        public static string CopyFileToTemporaryFile(string sourcePath)
        {
            var fileName = Path.GetFileName(sourcePath);
            var targetPath = Path.Combine(GetTempDir(), CheckDuplicateFileName(fileName));

            File.Copy(sourcePath, targetPath, true);
            // File.Copy keeps the source attributes, so they are reset to normal here as well.
            File.SetAttributes(targetPath, FileAttributes.Normal);

            LOG.Debug("Successfully copied file as temporary file [TempPath: " + targetPath + "]");

            return targetPath;
        }

        /// <summary>
        /// Returns the name unchanged if it is free; otherwise it inserts a counter before the
        /// extension, starting at 2. With report.pdf and report (2).pdf present, the result is
        /// report (3).pdf. Each candidate is built from the original name, so suffixes never stack.
        /// </summary>
        private static string CheckDuplicateFileName(string fileName)
        {
            var result = fileName;
            var i = 2;
            while (TemporaryFileExists(Path.Combine(GetTempDir(), result)))
            {
                result = Path.GetFileNameWithoutExtension(fileName) + " (" + i + ")" + Path.GetExtension(fileName);
                i++;
            }
            return result;
        }



    }
}
