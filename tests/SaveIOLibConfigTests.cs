/*
 * Checks what the configuration saver writes: each test mirrors the built install tree into a
 * fresh temp folder, may edit its registry folders, then runs the program under mono with the
 * registry, services folder and home all pointed into that copy. Results are read back from
 * ioRegInfo.xml, from which files moved between BaseDir and the saved folder, and from the service
 * file, whose text is the status that ServiceController reads and Stop overwrites with Stopped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs SaveIOLibConfig.exe on a copy of the stand-in install in stubs/install.
    /// </summary>
    public class SaveIOLibConfigTests : TempFolder
    {
        const string SavedRoot = @"SOFTWARE\Agilent\IO Libraries\CurrentVersion";

        readonly string software;
        readonly string saved;
        readonly string service;

        public SaveIOLibConfigTests()
        {
            string install = Built("install");
            foreach (string folder in Directory.GetDirectories(install, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(folder.Replace(install, Folder));
            foreach (string file in Directory.GetFiles(install, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(install, Folder));

            software = Path.Combine(Folder, "registry", "LocalMachine", "software");
            saved = Path.Combine(Folder, "home", ".config", "agtIOInfo");
            service = Path.Combine(Folder, "services", "Agilent Instrument Discovery Service");
        }

        int Save()
        {
            string output;
            // MONO_REGISTRY_PATH moves Mono's registry into the copy and MONO_IOMAP=all lets
            // Windows-style paths match despite case and backslashes; XDG_CONFIG_HOME is removed
            // so the saved folder lands under HOME/.config.
            return Run("mono", "\"" + Built("SaveIOLibConfig.exe") + "\"", Folder, new Dictionary<string, string>
            {
                { "MONO_REGISTRY_PATH", Path.Combine(Folder, "registry") },
                { "MONO_IOMAP", "all" },
                { "SERVICE_DIR", Path.Combine(Folder, "services") },
                { "HOME", Path.Combine(Folder, "home") },
                { "XDG_CONFIG_HOME", null }
            }, out output);
        }

        string[] SavedRows(string table)
        {
            var ds = new DataSet();
            ds.ReadXml(Path.Combine(saved, "ioRegInfo.xml"));
            // Each row becomes its fields joined by |, sorted ordinally so the order is fixed:
            // after SavedRoot, a backslash (0x5C) sorts before | (0x7C), so the interfaces rows
            // come before LogLevel.
            return ds.Tables[table].Rows.Cast<DataRow>().Select(row => string.Join("|", row.ItemArray)).OrderBy(row => row, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void SavesTheRegistryTreeAndTheDriverFiles()
        {
            Assert.Equal(0, Save());

            Assert.Equal(new[] { SavedRoot, SavedRoot + @"\interfaces", SavedRoot + @"\interfaces\lan0" }, SavedRows("IORegEntries"));
            Assert.Equal(new[]
            {
                SavedRoot + @"\interfaces\lan0|Hosts|alpha" + "\nbeta",
                SavedRoot + @"\interfaces\lan0|Mask|FF-00-10",
                SavedRoot + @"\interfaces\lan0|Port|5025",
                SavedRoot + "|LogLevel|verbose"
            }, SavedRows("RegValueNames"));

            // hwconfig.ini is saved but readme.txt is not; vxi0 is moved out of BaseDir, while
            // other stays there and isn't saved.
            Assert.True(File.Exists(Path.Combine(saved, "intfcfg", "hwconfig.ini")));
            Assert.False(File.Exists(Path.Combine(saved, "intfcfg", "readme.txt")));
            Assert.True(File.Exists(Path.Combine(saved, "etc", "vxi0", "vxi.cfg")));
            Assert.False(Directory.Exists(Path.Combine(Folder, "BaseDir", "etc", "vxi0")));
            Assert.False(Directory.Exists(Path.Combine(saved, "etc", "other")));
            Assert.True(Directory.Exists(Path.Combine(Folder, "BaseDir", "etc", "other")));
            Assert.Equal("Stopped", File.ReadAllText(service));
        }

        [Fact]
        public void SavesTheSecondKeysRootUnderTheSameSavedRoot()
        {
            // Removes the first key and moves the currentversion key under the second root; its
            // LogLevel value must still come out under SavedRoot.
            Directory.Delete(Path.Combine(software, "agilent"), true);
            Directory.CreateDirectory(Path.Combine(software, "hewlett-packard", "sicl"));
            Directory.Move(Path.Combine(software, "maker", "iolib", "currentversion"), Path.Combine(software, "hewlett-packard", "sicl", "currentversion"));

            Assert.Equal(0, Save());

            Assert.Contains(SavedRoot + "|LogLevel|verbose", SavedRows("RegValueNames"));
        }

        [Fact]
        public void DoesNothingWithoutEitherKey()
        {
            Directory.Delete(Path.Combine(software, "agilent"), true);

            Assert.Equal(0, Save());

            Assert.False(Directory.Exists(saved));
            Assert.Equal("Running", File.ReadAllText(service));
        }

        [Fact]
        public void WritesNoXmlWithoutBaseDir()
        {
            // Rewrites the key's values with only LogLevel, so there is no BaseDir value; the run
            // then exits with -1 (255) and writes no XML.
            File.WriteAllText(Path.Combine(software, "maker", "iolib", "currentversion", "values.xml"),
                "<values><value name=\"LogLevel\" type=\"string\">verbose</value></values>");

            Assert.Equal(255, Save());

            Assert.False(File.Exists(Path.Combine(saved, "ioRegInfo.xml")));
        }
    }
}
