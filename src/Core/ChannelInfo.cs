/*
 * Resolves the release channel and version string once per run and caches both in static fields.
 * The channel comes from a "-channel <name>" command-line pair, lowercased, and defaults to
 * "stable". The flags and the UI label compare against that cached value, so an unknown name
 * counts as none of stable, beta or alpha and gets an empty label.
 */
using System.IO;
using UnityEngine;

namespace BrasaVia.Core
{
    public static class ChannelInfo
    {
        private static string _channel;
        private static string _version;

        public static string Channel
        {
            get
            {
                if (_channel == null)
                    _channel = DetectChannel();
                return _channel;
            }
        }

        public static string Version
        {
            get
            {
                if (_version != null) return _version;
                var root    = Path.GetDirectoryName(Application.dataPath);
                var verFile = Path.Combine(root, "version.txt");
                // The file is looked up in the parent folder of Application.dataPath. Without it
                // Application.version is cached instead, and the file is not checked again.
                _version = File.Exists(verFile) ? File.ReadAllText(verFile).Trim() : Application.version;
                return _version;
            }
        }

        public static bool IsStable => Channel == "stable";
        public static bool IsBeta   => Channel == "beta";
        public static bool IsAlpha  => Channel == "alpha";

        public static string ChannelLabel
        {
            get
            {
                return Channel switch
                {
                    "beta"  => "BETA",
                    "alpha" => "ALPHA",
                    _       => ""
                };
            }
        }

        private static string DetectChannel()
        {
            var args = System.Environment.GetCommandLineArgs();
            // Stops one short of the end so args[i + 1] exists; a trailing "-channel" with no
            // value after it is ignored.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "-channel") return args[i + 1].ToLowerInvariant();
            }

            return "stable";
        }
    }
}
