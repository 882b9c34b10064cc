/*
 * Checks that CSVConfiguration falls back to defaults when no settings file exists and that
 * constructing it writes none. It also checks that writeXML stores every set field in
 * Modes/csvConfigurations.xml under AppData, and that a new instance reads them all back.
 */
using System.IO;
using Modes.DataAccess;
using Xunit;

namespace Modes.Tests
{
    public class CsvConfigurationTests : TestEnvironment
    {
        [Fact]
        public void MissingSettingsFileGivesDefaults()
        {
            var config = new CSVConfiguration();

            Assert.Equal("C:\\", config.FolderPath);
            Assert.False(config.isCheck_num1);
            Assert.Equal(0, config.EGO_num7_index);
            // Reading the defaults alone must not create the settings file.
            Assert.False(File.Exists(Path.Combine(AppData, "Modes", "csvConfigurations.xml")));
        }

        [Fact]
        public void SavedSettingsComeBackInNewInstance()
        {
            var config = new CSVConfiguration
            {
                FolderPath = "/tmp/export",
                isCheck_num1 = true,
                Const_IDODU_RGEEKO_minus = 3,
                Const_IDODU_ES_minus = 4,
                Const_IDODU_EGO_minus = 5,
                isCheck_num2 = true,
                isCheck_num3 = true,
                EGO_num7_index = 7
            };
            config.writeXML();

            // A fresh instance must load what writeXML saved, without being told to.
            var read = new CSVConfiguration();

            Assert.True(File.Exists(Path.Combine(AppData, "Modes", "csvConfigurations.xml")));
            Assert.Equal("/tmp/export", read.FolderPath);
            Assert.True(read.isCheck_num1);
            Assert.Equal(3, read.Const_IDODU_RGEEKO_minus);
            Assert.Equal(4, read.Const_IDODU_ES_minus);
            Assert.Equal(5, read.Const_IDODU_EGO_minus);
            Assert.True(read.isCheck_num2);
            Assert.True(read.isCheck_num3);
            Assert.Equal(7, read.EGO_num7_index);
        }
    }
}
