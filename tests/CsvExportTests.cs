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
    /// (rge_ges) and 1060 (rge_tes), block 1234 (gen_block) with boiler 1301, block 1235 with boilers
    /// 1302 and 1303. Only hours with a real point (a stored value) give rows.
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

            // 1060 has no declared output at all; hour 2 of 1050 is written for its one limit
            Assert.Equal(new[] { "1050;1;1;40", "1050;2;1;45,5" }, Lines("График агрегатов"));
            Assert.Equal(new[] { "1050;1;100;10;;;;;;", "1050;2;;;;;;;;5", "1060;1;;;80;20;;;;" }, Lines("Ограничения агрегатов"));

            // the state text gives state and repair code; stateBlok only where it was entered by hand (1234, hour 1)
            Assert.Equal(new[] { "1234;1;200;50;0;;;0;1", "1234;2;;;1;;;;0", "1235;1;300;100;0;;;;1", "1235;2;300;100;0;;;;1" }, Lines("Ограничения блоков"));
            // boilers 1302 and 1303 hold states only
            Assert.Equal(new[] { "1301;1;90;30" }, Lines("Ограничения котлоагрегатов"));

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
            Assert.Equal("60;1;;;80;20;;;;", Lines("Ограничения агрегатов")[2]);
            // EGO: offset times 100
            Assert.Equal("34;1;200;50;0;;;0;1", Lines("Ограничения блоков")[0]);
            Assert.Equal("301;1;90;30", Lines("Ограничения котлоагрегатов")[0]);
            Assert.Equal(new[] { "5;1;24;1;500;900;1", "60;1;24;0;300;;1" }, Lines("Интегральные ограничения"));
        }

        [Fact]
        public void RuleTwoTakesColdReserveLimitsByBoilerCount()
        {
            Export(new SelectedCSV { Ограничения_блоков = true }, c => c.isCheck_num2 = true);

            Assert.Equal(new[]
            {
                // one boiler, ХР: Pмин_ном and Pхр
                "1234;1;150;60;0;;;0;1",
                // ВКЛ right after ХР: Pмин_ном and Pмакс_ном
                "1234;2;210;60;1;;;;0",
                // two boilers, both ХР: Pмакс from Pхр
                "1235;1;250;100;0;;;;1",
                // two boilers, one ХР: Pмин from Pмакс_ном
                "1235;2;300;320;0;;;;1"
            }, Lines("Ограничения блоков"));
        }

        [Fact]
        public void StateSetInTheModelIsSavedAsTextAndExported()
        {
            IAggregateApi api = ModesAggregateApiFactory.GetAggregateApi();
            DateTime day = new DateTime(2024, 1, 14, 21, 0, 0, DateTimeKind.Utc);
            IGenObject block = api.GetGenObjectsForDay(day, 0, true).GetGenObjectFlatList().Single(n => n.Name == "1235");
            IVarParam state = block.GetVarParam("Состояние_ЕГО");
            Assert.False(state.GetPointInfo(2).IsRealPoint);
            state.SetValue(2, "ВКЛ", false);
            Assert.True(state.GetPointInfo(2).IsRealPoint);

            Assert.True(api.SaveData53500(new[] { new QuerySaveData { date = day, objList = new[] { block }, LayerOffset = 600, modesSource = ValueSource.Manual } }).Completed);
            Export(new SelectedCSV { Ограничения_блоков = true });

            Assert.Equal("1235;3;;;1;;;1;0", Lines("Ограничения блоков")[4]);
        }

        [Fact]
        public void OnlySelectedKindsAreWritten()
        {
            Export(new SelectedCSV());
            Assert.Empty(Directory.GetFiles(_folder));

            Export(new SelectedCSV { Ограничения_котлоагрегатов = true });
            Assert.Equal(new[] { "Ограничения котлоагрегатов 15.01.2024.csv" }, Directory.GetFiles(_folder).Select(Path.GetFileName));
        }

        [Fact]
        public void ReadAndWriteErrorsReachTheCaller()
        {
            Assert.ThrowsAny<IOException>(() => Export(All(), c => c.FolderPath = Path.Combine(_folder, "missing")));

            // with rule one the unit's name must be a number, also for its daily limits alone
            ServerSql("update MODES_Objects set name = 'ТГ-1' where [inner] = 112");
            Assert.Throws<FormatException>(() => Export(new SelectedCSV { Интегральные_ограничения = true }, c => c.isCheck_num1 = true));
        }
    }
}
