// Stand-in for the platform's Kingdee.BOS.Core.Util.ESignatureUtil: signature images kept as files.
using System;
using System.Collections.Generic;
using System.IO;
using Kingdee.BOS.BusinessEntity.UserManager;

namespace Kingdee.BOS.Core.Util
{
    public static class ESignatureUtil
    {
        // Signature images are kept as files below the application folder: ESignature, and ESignature/Temp for the temporary ones.
        private static readonly string ImageRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ESignature");

        private static readonly string TempRoot = Path.Combine(ImageRoot, "Temp");

        public static ESignatureUpdateResult SaveImage(long userId, byte[] image, string relativePath)
        {
            return Save(ImageRoot, userId, image, relativePath);
        }

        public static ESignatureUpdateResult SaveImageToTempFilePath(long userId, byte[] image, string relativePath)
        {
            return Save(TempRoot, userId, image, relativePath);
        }

        public static void DeleteImage(string relativePath)
        {
            Delete(ImageRoot, relativePath);
        }

        public static void DeleteTempFileImage(string relativePath)
        {
            Delete(TempRoot, relativePath);
        }

        // The path of a temporary image relative to the temporary folder.
        public static string GetTempFileRelativePath(string path)
        {
            return string.IsNullOrWhiteSpace(path) ? path : Path.GetFileName(path);
        }

        public static string MapTempFilePath(string relativePath)
        {
            return Path.Combine(TempRoot, relativePath ?? string.Empty);
        }

        private static ESignatureUpdateResult Save(string root, long userId, byte[] image, string relativePath)
        {
            if (image == null || image.Length == 0)
            {
                return new ESignatureUpdateResult { Success = false };
            }
            string name = string.IsNullOrWhiteSpace(relativePath) ? userId + "_" + Guid.NewGuid().ToString("N") + ".png" : relativePath;
            string fullPath = Path.Combine(root, name);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.WriteAllBytes(fullPath, image);
            return new ESignatureUpdateResult { Success = true, ImagePath = name };
        }

        private static void Delete(string root, string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return;
            }
            string fullPath = Path.Combine(root, relativePath);
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }
    }
}
