/*
 * Gathers what help output shows. The executable name and the version fall back to ApplicationInfo
 * while unset, and the footer is computed by a provider on every read.
 */
using System;
using System.Collections.Generic;

namespace CytaDor.CommandLineParser.Help
{
    public class HelpInfo
    {
        private string executable;
        private Version applicationVersion;
        public List<Example> Examples { get; } = new List<Example>();
        public bool PrintCommandIndex { get; set; } = true;

        public HelpInfo(string applicationName)
        {
            ApplicationName = applicationName;
        }
        public string ApplicationName { get; }
        public string Executable
        {
            get => executable ?? ApplicationInfo.Executable;
            set => executable = value;
        }
        public Version ApplicationVersion
        {
            get => applicationVersion ?? ApplicationInfo.EntryAssemblyVersion;
            set => applicationVersion = value;
        }
        public string Header => ApplicationVersion != null ? $"{ApplicationName} v. {ApplicationVersion}" : ApplicationName;

        public string Footer
        {
            get
            {
                if (FooterProvider != null)
                {
                    return FooterProvider.Invoke();
                }

                return "";
            }
            // Setting Footer replaces any FooterProvider with one that returns this fixed text.
            set => FooterProvider = () => value;
        }

        public Func<string> FooterProvider { get; set; }
    }
}
