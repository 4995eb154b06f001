/*
 * Stages files in a per-product folder under the user's temp path so that other code can work with
 * them by path: Outlook attachments, bitmaps and copies of existing files are written there, and
 * the new file's path is returned. Each write first makes sure the folder exists. Attachment and
 * copy names are made unique against files already in the folder, while bitmaps get a GUID name
 * instead. Callers own the staged files and delete or open them through the path helpers.
 */
using MELNORIX.Properties;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Drawing;
using System.IO;

namespace MELNORIX.Classes.UtilClasses
{
    /// <summary>
    /// Class for all basic file actions like copy file, transform outlook attachment into a file...
    /// </summary>
    public class FileHandler
    {
        /// <summary>
        /// GetTempPath ends with a separator, so plain concatenation gives a subfolder of the temp
        /// directory; the value is fixed once per process.
        /// </summary>
        private static readonly string TEMPORARY_DIRECTORY = System.IO.Path.GetTempPath() + BrandingConfig.product_name + " Outlook-Add-In";

        public static void DeleteTemporaryFile(string filePath)
        {
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        public static FileStream GetTemporaryFileStream(string filePath)
        {
            // The stream is read-only and the caller must dispose it; while it stays open,
            // DeleteTemporaryFile on the same path fails.
            return File.OpenRead(filePath);
        }

        public static bool TemporaryFileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        /**
        * ########## Attachment wrapper functions ##########
        */

        public static string SaveAttachmentToTemporaryFile(Attachment addedAttachment)
        {
            CheckTempDirectory();
            var tempPath = Path.Combine(TEMPORARY_DIRECTORY, CheckDuplicateFileName(addedAttachment.FileName));
            addedAttachment.SaveAsFile(tempPath);
            return tempPath;
        }

        /**
         * ########## Bitmap wrapper functions ##########
         */

        public static string SaveBitmapToTemporaryFile(Bitmap image)
        {
            CheckTempDirectory();
            // A GUID name is unique without probing the folder, so no duplicate check is made
            // here.
            var tempPath = System.IO.Path.Combine(TEMPORARY_DIRECTORY, Guid.NewGuid() + ".jpg");
            image.Save(tempPath);
            return tempPath;
        }

        /**
         * ########## Generic file wrapper functions ##########
         */

        public static string CopyFileToTemporaryFile(string sourcePath)
        {
            CheckTempDirectory();
            string fileName = Path.GetFileName(sourcePath);
            string tempFileName = CheckDuplicateFileName(fileName);
            var tempPath = System.IO.Path.Combine(TEMPORARY_DIRECTORY, tempFileName);
            File.Copy(sourcePath, tempPath, true);
            return tempPath;
        }

        private static string CheckDuplicateFileName(string fileName)
        {
            string newFileName = fileName;
            int i = 2;
            // The suffix is always built from the original name. With report.pdf and report
            // (2).pdf present, the loop first rejects report.pdf, then report (2).pdf, and returns
            // report (3).pdf.
            while (TemporaryFileExists(Path.Combine(TEMPORARY_DIRECTORY, newFileName)))
            {
                newFileName = Path.GetFileNameWithoutExtension(fileName) + " (" + i + ")" + Path.GetExtension(fileName);
                i++;
            }
            return newFileName;
        }

        private static void CheckTempDirectory()
        {
            if (Directory.Exists(TEMPORARY_DIRECTORY) == false)
                Directory.CreateDirectory(TEMPORARY_DIRECTORY);
        }

        public static string GenerateFullTempPathForFile(string fileName)
        {
            CheckTempDirectory();
            // No duplicate check is made here, so the returned path may name an existing file.
            return Path.Combine(TEMPORARY_DIRECTORY, fileName);
        }
    }
}
