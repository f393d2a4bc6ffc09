/*
 * Shared code reaches this through the dependency service to turn a bare file name into a full
 * path inside the folder returned for SpecialFolder.Personal.
 */
using System;
using System.IO;
using Ralsalio.Helpers;
using Ralsalio.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(FileHelper))]

namespace Ralsalio.Droid
{
    public class FileHelper : IFileHelper
    {
        public string GetLocalPathFilePath(string filename)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return Path.Combine(path, filename);
        }
    }
}
