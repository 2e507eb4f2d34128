/*
 * Exposes the INI reading and writing of GFCCoreDockerConfigManager through static methods. All of
 * them share one instance, which the static constructor creates before first use. Each method
 * passes its arguments straight through and returns the instance's result.
 */
using System;
using System.Collections.Generic;
using ConfigManager = Briririo.Zalvimex.Prime.GFCCoreDockerConfigManager;

namespace Briririo.Zalvimex.Prime
{
    public class DockerConfigManagerService
    {
        /// <summary>
        /// The manager holds no per-file state, so one shared instance can serve every caller and
        /// file path.
        /// </summary>
        private static ConfigManager dockerConfigManager;
        static DockerConfigManagerService()
        {
            dockerConfigManager = new ConfigManager();
        }

        public static void Write(string filePath, string section, string key, string val)
        {
            dockerConfigManager.write(filePath, section, key, val);
        }

        public static string Read(string filePath, string section, string key)
        {
            return dockerConfigManager.Read(filePath, section, key);
        }

        public static List<Tuple<string, string>> GetKeysAndValues(string filePath, string section)
        {
            return dockerConfigManager.GetKeysAndValues(filePath, section);
        }

        public static List<string> GetKeys(string filePath, string section)
        {
            return dockerConfigManager.GetKeys(filePath, section);
        }
        public static string[] GetSectionNames(string filePath)
        {
            return dockerConfigManager.GetSectionNames(filePath);
        }

    }
}
