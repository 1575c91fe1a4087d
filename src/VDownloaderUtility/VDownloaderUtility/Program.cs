/*
 * Reads command-line switches and records their effects in the current user's registry. Main walks
 * the arguments and hands the argument after "/licenseCode" or "/AutoRun" to that switch's
 * handler. The license is stored as UTF-8 bytes, and AutoRun adds or removes a Run entry that
 * starts VDownloader4.exe from this assembly's folder in silent mode. Any handler exception makes
 * Main return 1.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace VDownloaderUtility
{
    class Program
    {
        public const string AUTORUN_REGISTRY_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        public const string AUTORUN_REGISTRY_VALUE = "VDownloader";

        /// <summary>
        /// Appended to the autorun command line so the program launched at logon starts silently.
        /// </summary>
        public const string PARAM_SILENTMODE = "/silent";

        static int Main(string[] args)
        {
            // The index is not advanced past a consumed value, so that value is visited again,
            // matches no case and is ignored.
            for(int i = 0; i < args.Length; i++)
            {
                try
                {
                    switch (args[i])
                    {
                        // When the switch is the last argument, reading args[i + 1] throws, and
                        // the general catch returns exit code 1.
                        case "/licenseCode": HandleLicenseParameter(args[i + 1]); break;
                        case "/AutoRun":  HandleAutoRunParameter(args[i + 1]); break;
                    }
                }
                catch (ArgumentOutOfRangeException) { throw new Exception(String.Format("Value for {0} parameter not specified", args[i])); }
                catch (Exception){return 1;}
                
            }
            return 0;
        }

        private static void HandleAutoRunParameter(string parameterValue)
        {
            // A value starting with "/" is taken as the next switch rather than a value.
            if (String.IsNullOrEmpty(parameterValue) || parameterValue.StartsWith("/")) { throw new Exception("Value for AutoRun parameter not specified"); }

            try
            {
                // Boolean.Parse accepts only "true" or "false" in any case; "yes" throws, and Main
                // returns 1.
                SetAutoRunKey(!String.IsNullOrEmpty(parameterValue) && Boolean.Parse(parameterValue));
            }
            catch (Exception exc) { throw new Exception("Error AutoRun parameter handling", exc); }
        }

        private static void HandleLicenseParameter(string parameterValue)
        {
            if (String.IsNullOrEmpty(parameterValue) || parameterValue.StartsWith("/")) { throw new Exception("Value for License parameter not specified"); }

            byte[] licenseCode = System.Text.Encoding.UTF8.GetBytes(parameterValue);
                        
            if (licenseCode != null)
            {
                SaveLicense(licenseCode);
            }
        }

        /// <summary>
        /// Set autorun prodram registry key.
        /// </summary>
        private static void SetAutoRunKey(bool val)
        {
            try
            {
                var registryKey = Registry.CurrentUser.OpenSubKey(AUTORUN_REGISTRY_KEY, true);
                if (val)
                {
                    if (registryKey != null)
                        registryKey.SetValue(AUTORUN_REGISTRY_VALUE,
                                             String.Format("\"{0}\" {1}", Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "VDownloader4.exe"),
                                             PARAM_SILENTMODE));
                }
                else
                {
                    // Passing false lets deleting an absent value succeed quietly.
                    if (registryKey != null) registryKey.DeleteValue(AUTORUN_REGISTRY_VALUE, false);
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Unable set RunOnLoad={0}", exc);
            }
        }

        private static void SaveLicense(byte[] licenseCode)
        {
            // CreateSubKey opens an existing key or creates it, so each call overwrites the stored
            // License value.
            RegistryKey subKey = Registry.CurrentUser.CreateSubKey("Software\\VDownloader", RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (subKey != null)
            {
                subKey.SetValue("License", licenseCode, RegistryValueKind.Binary);
            }
        }



    }
}
