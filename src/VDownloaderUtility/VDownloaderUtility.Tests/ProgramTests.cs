/*
 * Runs the utility's entry point in-process through reflection and checks its exit code and the
 * values it leaves in the current user's registry.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace VDownloaderUtility.Tests
{
    public class ProgramTests
    {
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private static readonly MethodInfo main = Assembly.Load("VDownloaderUtility").EntryPoint;

        private static int Run(params string[] args)
        {
            // Main is called with the whole string array as its single argument; the cast to int
            // expects Main to return an exit code.
            return (int)main.Invoke(null, new object[] { args });
        }

        [Fact]
        public void LicenseCodeIsStoredAsUtf8Bytes()
        {
            // The accented prefix makes UTF-8 bytes differ from other encodings, and the GUID
            // keeps a value from an earlier run from passing.
            var code = "ÉÈ-" + Guid.NewGuid();
            Assert.Equal(0, Run("/licenseCode", code));

            var license = Registry.CurrentUser.OpenSubKey(@"Software\VDownloader").GetValue("License");
            Assert.Equal(Encoding.UTF8.GetBytes(code), license);
        }

        [Fact]
        public void AutoRunSetsThenDeletesTheRunValue()
        {
            // The key is created first so the later OpenSubKey calls never return null.
            Registry.CurrentUser.CreateSubKey(RunKey);
            var exe = Path.Combine(Path.GetDirectoryName(main.DeclaringType.Assembly.Location), "VDownloader4.exe");

            Assert.Equal(0, Run("/AutoRun", "true"));
            Assert.Equal("\"" + exe + "\" /silent", Registry.CurrentUser.OpenSubKey(RunKey).GetValue("VDownloader"));

            Assert.Equal(0, Run("/AutoRun", "false"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(RunKey).GetValue("VDownloader"));
        }

        /// <summary>
        /// Covers a switch with no value, a value that is itself a switch, and a non-boolean value.
        /// </summary>
        [Theory]
        [InlineData("/AutoRun")]
        [InlineData("/licenseCode", "/AutoRun", "true")]
        [InlineData("/AutoRun", "maybe")]
        public void BadParameterExitsWithOne(params string[] args)
        {
            Assert.Equal(1, Run(args));
        }
    }
}
