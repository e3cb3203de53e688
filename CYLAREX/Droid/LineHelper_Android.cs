/*
 * Checks whether the package in LINE_PACKAGE_NAME is installed and, if it is, sends plain text
 * straight to that app through an ACTION_SEND intent.
 */
using System;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using CYLAREX;
using CYLAREX.Droid;
using Intent = Android.Content.Intent;
using Application = Android.App.Application;

[assembly: Dependency(typeof(LineHelper_Android))]
namespace CYLAREX.Droid
{
    public class LineHelper_Android : ILineHelper
    {
        private const string LINE_PACKAGE_NAME = "jp.naver.line.android";

        public LineHelper_Android()
        {
        }

        public bool GetIsLineInstalled()
        {
            var pm = global::Xamarin.Forms.Forms.Context.PackageManager;
            try
            {
                // The return value is ignored. GetInstallerPackageName throws for a package the
                // package manager does not know, so the exception alone means the app is not
                // installed.
                pm.GetInstallerPackageName(LINE_PACKAGE_NAME);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool SendMessage(string msg)
        {
            if (GetIsLineInstalled())
            {
                var intent = new Intent();
                intent.SetAction(Intent.ActionSend);
                intent.PutExtra(Intent.ExtraText, msg);
                intent.SetType("text/plain");
                // SetPackage skips the chooser and sends the text only to that package.
                intent.SetPackage(LINE_PACKAGE_NAME);
                (global::Xamarin.Forms.Forms.Context as MainActivity).StartActivity(intent);
                return true;
            }
            return false;
        }
    }
}
