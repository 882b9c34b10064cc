using System;
using System.IO;
using System.Linq;
using Modes.BusinessLogic;
using Modes.DataAccess;
using Xunit;

namespace Modes.Tests
{
    /// <summary>
    /// CSV export of a day's generation objects (csv.sql): station ST (num_mod 1205), its units 1050
    /// (rge_ges) and 1060 (rge_tes), block 1234 (gen_block) and its boiler 1301.
    /// </summary>
    public class CsvExportTests : TestEnvironment
    {
        private static readonly DateTime Day = new DateTime(2024, 1, 15);
        private readonly string _folder;

        public CsvExportTests()
        {
            UseServer("srv", "base.sql", "csv.sql");
            _folder = Path.Combine(Path.GetDirectoryName(ServerData), "csv");
            Directory.CreateDirectory(_folder);
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", true, false);
        }

        private void Export(SelectedCSV selected, Action<CSVConfiguration> setup = null)
        {
            var config = new CSVConfiguration { FolderPath = _folder };
            if (setup != null)
            {
                setup(config);
            }
            new CSVCreater(selected, config, Day, ModesAggregateApiFactory.GetAggregateApi()).CreateCSV();
        }

        private string[] Lines(string kind)
        {
            return File.ReadAllLines(Path.Combine(_folder, kind + " 15.01.2024.csv"));
        }

        private static SelectedCSV All()
        {
            return new SelectedCSV { График_агрегатов = true, Ограничения_агрегатов = true, Ограничения_блоков = true, Ограничения_котлоагрегатов = true, Интегральные_ограничения = true };
        }

        [Fact]
        public void ExportWritesOneFilePerKindForTheLocalDay()
        {
            Export(All());

            // every hour of the model is a real point: 24 rows per object, empty fields for missing values
            string[] schedule = Lines("График агрегатов");
            Assert.Equal(48, schedule.Length);
            Assert.Equal(new[] { "1050;1;1;40", "1050;2;1;45,5", "1050;3;1;" }, schedule.Take(3));
            Assert.Equal("1060;1;;", schedule[24]);

            string[] units = Lines("Ограничения агрегатов");
            Assert.Equal(48, units.Length);
            Assert.Equal(new[] { "1050;1;100;10;;;;;;", "1050;2;;;;;;;;5" }, units.Take(2));
            Assert.Equal("1060;1;;;80;20;;;;", units[24]);

            // the state is the model's enum id (1 = ХР), not a name: state 0, no repair code;
            // stateBlok only where the state was entered by hand (hour 1)
            string[] blocks = Lines("Ограничения блоков");
            Assert.Equal(24, blocks.Length);
            Assert.Equal(new[] { "1234;1;200;50;0;;;0;", "1234;2;;;0;;;;", "1234;3;;;;;;;" }, blocks.Take(3));

            string[] boilers = Lines("Ограничения котлоагрегатов");
            Assert.Equal(24, boilers.Length);
            Assert.Equal(new[] { "1301;1;90;30", "1301;2;;" }, boilers.Take(2));

            // the station (type 1, named by num_mod) and the unit with daily limits (type 0);
            // rge_ges has no daily limits and gives no row
            Assert.Equal(new[] { "1205;1;24;1;500;900;1", "1060;1;24;0;300;;1" }, Lines("Интегральные ограничения"));
        }

        [Fact]
        public void RuleOneTakesTheOffsetsFromTheNames()
        {
            Export(All(), c =>
            {
                c.isCheck_num1 = true;
                c.Const_IDODU_RGEEKO_minus = 1000;
                c.Const_IDODU_ES_minus = 1200;
                c.Const_IDODU_EGO_minus = 12;
            });

            Assert.Equal("50;1;1;40", Lines("График агрегатов")[0]);
            Assert.Equal("60;1;;;80;20;;;;", Lines("Ограничения агрегатов")[24]);
            // EGO: offset times 100
            Assert.Equal("34;1;200;50;0;;;0;", Lines("Ограничения блоков")[0]);
            Assert.Equal("301;1;90;30", Lines("Ограничения котлоагрегатов")[0]);
            Assert.Equal(new[] { "5;1;24;1;500;900;1", "60;1;24;0;300;;1" }, Lines("Интегральные ограничения"));
        }

        [Fact]
        public void OnlySelectedKindsAreWritten()
        {
            Export(new SelectedCSV());
            Assert.Empty(Directory.GetFiles(_folder));

            Export(new SelectedCSV { Ограничения_котлоагрегатов = true });
            Assert.Equal(new[] { "Ограничения котлоагрегатов 15.01.2024.csv" }, Directory.GetFiles(_folder).Select(Path.GetFileName));
        }
    }
}
