/*
 * Tests the schedule and plan APIs on the plans.sql fixture: power setting plans resampled at 15,
 * 30 or 60 minute steps, the default plan chosen from the main object's state, writing a plan into
 * a layer of the day, reading plans offline from the cache, and plan versions and values. The
 * constructor drops process-wide caches so each test sees this server's data. Tests that write a
 * plan first store this assembly as the calculation module, because SetPowerPlan runs it and its
 * exception reaches the caller's message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Modes.Api;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.Common.PowerPlans;
using Modes.DataAccess;
using Xunit;

namespace Modes.Tests
{
    /// <summary>
    /// Plans of the day and power setting plans (plans.sql): plans 1 and 2 of ГЭС-П (3001) with its unit 3011.
    /// </summary>
    public class PlanTests : TestEnvironment
    {
        /// <summary>Day D (2024-01-15 MSK) in system time.</summary>
        private static readonly DateTime Day = new DateTime(2024, 1, 14, 21, 0, 0, DateTimeKind.Utc);

        public PlanTests()
        {
            UseServer("srv", "base.sql", "model.sql", "plans.sql");
            // the model and NSI caches of the power plans are process-wide: drop what another server left
            new ModesAggregateApi.NsiStorage().ResetCache();
            new ModesAggregateApi.ModelRepository().ResetCache();
        }

        private static IApiSchedule Schedule
        {
            // Asked for on each use, so it follows the API the last Initialize set up.
            get { return ModesAggregateApiFactory.GetApiShedule(); }
        }

        private static void Online()
        {
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", true, false);
        }

        private static string Values(PowerSettingPlanClient plan, string objectName, string paramName)
        {
            // Single throws if the object or parameter is missing or appears twice; values are
            // joined with single spaces to compare as one string.
            return string.Join(" ", plan.Objects.Single(n => n.Description == objectName).ValueParams.Single(n => n.ParamName == paramName).Values.Select(n => n.Value));
        }

        [Theory]
        [InlineData(15, "100 115 130 145 160", "0 0 0 0 1", "200 215 230 245 260", "1 1 1 1 1")]
        [InlineData(30, "100 130 160", "0 0 1", "200 230 260", "1 1 1")]
        [InlineData(60, "100 160", "0 1", "200 260", "1 1")]
        public void PowerPlansAreSteppedAndInterpolated(int step, string power1, string on1, string power2, string on2)
        {
            Online();
            // Worked example for step 15: ГА-1's Pплан goes from 100 at 00:00 to 160 at 01:00, so
            // the linear points between are 115, 130 and 145.
            IList<PowerSettingPlanClient> plans = Schedule.GetPowerSettingPlans(new[] { 3001 }, step);

            // Plans come back ordered by id.
            Assert.Equal(new[] { 1, 2 }, plans.Select(n => n.Id));
            PowerSettingPlanClient plan = plans[0];
            Assert.Equal("ГЭС-П", plan.Description);
            Assert.Equal("00:00", plan.StateControlFrom);
            Assert.Equal("02:00", plan.StateControlTo);
            // A plan with no end of state control shows "..." instead of a time.
            Assert.Equal("...", plans[1].StateControlTo);
            Assert.Equal(step, plan.ValueParamsStep);
            Assert.Equal(new[] { "ГЭС-П", "ГА-1" }, plan.Objects.Select(n => n.Description));
            Assert.Equal(new[] { true, false }, plan.Objects.Select(n => n.IsMainObject));
            Assert.Equal(new[] { "Pплан", "Вкл" }, plan.Objects[1].ValueParams.Select(n => n.ParamName));
            // The number of time points is 60 / step + 1, so step 15 gives five points from 00:00
            // to 01:00.
            Assert.Equal(Enumerable.Range(0, 60 / step + 1).Select(i => TimeSpan.FromMinutes(i * step).ToString(@"hh\:mm")),
                plan.Objects[1].ValueParams[0].Values.Select(n => n.Time));
            // analog: linear; discrete: the value before the point for plan type 0, after it for type 1
            Assert.Equal(power1, Values(plan, "ГА-1", "Pплан"));
            Assert.Equal(on1, Values(plan, "ГА-1", "Вкл"));
            Assert.Equal(power2, Values(plans[1], "ГА-1", "Pплан"));
            Assert.Equal(on2, Values(plans[1], "ГА-1", "Вкл"));
            Assert.Equal("0", Values(plan, "ГЭС-П", "Состояние"));
        }

        [Fact]
        public void PowerPlansByIdsKeepTheirValues()
        {
            Online();
            // Asked in the order 2, 1 but returned ordered by id; plan 2 has only the unit,
            // without the main object.
            IList<PowerSettingPlanClient> plans = Schedule.GetPowerSettingPlansByIdPlan(new[] { 2, 1 }, 30);

            Assert.Equal(new[] { 1, 2 }, plans.Select(n => n.Id));
            Assert.Equal("200 230 260", Values(plans[1], "ГА-1", "Pплан"));
            Assert.Equal(new[] { "ГА-1" }, plans[1].Objects.Select(n => n.Description));
        }

        [Fact]
        public void DefaultPowerPlanFollowsTheStateOfTheMainObject()
        {
            Online();
            // 10:00 MSK: ГЭС-П works for 2 h, which is plan 2
            DefaultPowerPlan inForce = Schedule.GetDefaultPowerPlan(Day.AddHours(10), 3001, 60, 0, 2);
            // The plan id comes from the state duration of the main object at that moment.
            Assert.Equal(2, inForce.PowerPlan.Id);
            Assert.True(inForce.IsDefault);
            // The duration is formatted as text, here two hours.
            Assert.Equal("2ч. ", inForce.StateDuration);
            Assert.Equal("200 260", Values(inForce.PowerPlan, "ГА-1", "Pплан"));

            // 08:00 MSK: under repair, no plan applies
            Assert.Null(Schedule.GetDefaultPowerPlan(Day.AddHours(8), 3001, 60, 0, 2));

            // no plans for the object: only the moment and the step
            DefaultPowerPlan none = Schedule.GetDefaultPowerPlan(Day.AddHours(10), 1001, 30, 0, 2);
            // An object without plans still gets a result, with no plan but the requested step
            // kept.
            Assert.Null(none.PowerPlan);
            Assert.Equal(30, none.Step);
        }

        [Fact]
        public void StepsOtherThan15_30_60AreRefused()
        {
            Online();
            // Step 45 is refused by all three entry points with the same exception type.
            Assert.Throws<ArgumentOutOfRangeException>(() => Schedule.GetPowerSettingPlans(new[] { 3001 }, 45));
            Assert.Throws<ArgumentOutOfRangeException>(() => Schedule.GetPowerSettingPlansByIdPlan(new[] { 1 }, 45));
            Assert.Throws<ArgumentOutOfRangeException>(() => Schedule.GetDefaultPowerPlan(Day, 3001, 45, 0, 2));
        }

        /// <summary>Stores this assembly as the calculation module (the test module of ModuleTests).</summary>
        private static void StoreCalcModule()
        {
            var modules = new ModulesDataSet();
            // Begin date well before the tested day, so the module is in force on it.
            modules.MODES_Modules.AddMODES_ModulesRow((int)ModesModule.CalcDll, new DateTime(2020, 1, 1), System.IO.File.ReadAllBytes(typeof(PlanTests).Assembly.Location));
            // Stored in the main set (false).
            Assert.True(ModesAggregateApiFactory.GetAggregateApi().UpdateRawLocalModules(modules, false).Completed);
        }

        [Fact]
        public void SetPowerPlanWritesThePlanIntoTheLayerOfTheDay()
        {
            Online();
            StoreCalcModule();

            // from 10:00 MSK: the plan's first hour is the interval before the moment; each value holds to the day's end
            Schedule.SetPowerPlan(new FillObjectsRequest { DateTime = Day.AddHours(10), IdPowerPlan = 1, SyncZone = 0, IdLayer = 3 });

            IModesTimeSlice slice = ModesAggregateApiFactory.GetAggregateApi().GetGenObjectsForDay(Day, 0, true);
            IGenObject unit = slice.FindGenObjectByIdInner(3011);
            IVarParam power = unit.GetVarParam("Pплан");
            // Hour 9 gets the plan's first value 100, hour 10 gets 160, and 160 holds through hour
            // 23; hour 8 keeps 1.0.
            Assert.Equal(new object[] { 1.0, 100.0, 160.0, 160.0 }, new[] { 8, 9, 10, 23 }.Select(power.GetValue));
            // The discrete parameter is written in the same hours: true at 8, false at 9, true at
            // 10.
            Assert.Equal(new object[] { true, false, true }, new[] { 8, 9, 10 }.Select(unit.GetVarParam("Вкл").GetValue));
            // Points written from the plan are marked with the Additional source.
            Assert.Equal(ValueSource.Additional, power.GetPointInfo(9).PointSource);
            // The station's own state parameter is written as 0 at hour 9.
            Assert.Equal(0, slice.FindGenObjectByIdInner(3001).GetVarParam("Состояние").GetValue(9));
        }

        [Fact]
        public void SetPowerPlanMistakes()
        {
            Online();
            StoreCalcModule();

            // the calculation fails on the plan's value: the day is named
            var failed = Assert.Throws<InvalidOperationException>(() => Schedule.SetPowerPlan(new FillObjectsRequest { DateTime = Day.AddHours(10), IdPowerPlan = 3, SyncZone = 0, IdLayer = 3 }));
            // The message starts with the day the fill began, in day.month.year form, then ends
            // with the module's own message.
            Assert.Equal("С 15.01.2024 не удалось применить данные: Ошибка при выполнении дорасчета. module failure", failed.Message);

            // days to come are in layer 5 (task 2, ОУ): no fill of the whole period
            DateTime future = TimeConverter.LocalHqToSystemEx(DateTime.Today.AddDays(30)).AddHours(10);
            // Asking for a fill of all dates is refused when the actual layer belongs to the one
            // given in the message.
            var refused = Assert.Throws<InvalidOperationException>(() => Schedule.SetPowerPlan(new FillObjectsRequest { DateTime = future, IdPowerPlan = 1, SyncZone = 0, IdLayer = 5, FillAllDates = true }));
            Assert.Equal("Нельзя заполнять на все сутки, если актуальный слой принадлежит ОУ.", refused.Message);
        }

        [Fact]
        public void OfflinePlansComeFromTheCache()
        {
            // The cache includes plans.sql, so plans can be read offline.
            FillCache("srv", "base.sql", "model.sql", "plans.sql");
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", false, false);

            Assert.Equal("100 160", Values(Schedule.GetPowerSettingPlansByIdPlan(new[] { 1 }, 60).Single(), "ГА-1", "Pплан"));
            Assert.Equal(new[] { 1, 2 }, Schedule.GetPowerSettingPlans(new[] { 3001 }, 60).Select(n => n.Id));
            // Gate plan versions are also served from the cache.
            Assert.Equal(new[] { "ST_A", "ST_B" }, ModesAggregateApiFactory.GetApiPlan().GetCurrentGatePlanVersionByDay(Day, null).Select(n => n.ClientId));
        }

        [Fact]
        public void PlanQueriesReturnWhatTheServerHolds()
        {
            Online();
            IApiPlan plans = ModesAggregateApiFactory.GetApiPlan();
            // Plan types are built from their numbers 1 and 2.
            var typeA = (PlanType)1;
            var typeB = (PlanType)2;

            Assert.Equal(new[] { "P", "Pmin", "Pmax" }, plans.GetPlanFactors().Select(n => n.Name));
            // Versions of the day for the object, by hour: 10, 12 and 15.
            Assert.Equal(new[] { 10, 12, 15 }, plans.GetPlanVersions(Day, 1001).Select(n => n.Version.Hour));

            // A header with a child, so the plan is asked for both the station and its unit.
            var station = new HeaderEquipments { IdInner = 1001, Children = { new HeaderEquipments { IdInner = 1011 } } };
            // the last version of the type: plan 2
            Assert.Equal(new double?[] { 190, 95.3, 96 }, plans.GetPlanByDay(Day, new[] { typeA }, new[] { station }).Select(n => n.Value));
            List<IGenObject> roots = ModesAggregateApiFactory.GetAggregateApi().GetGenObjectsForDay(Day, 0, false).GenTree.ToList();
            // Roots from the day's slice work too; unit 1011 appears twice in the result.
            Assert.Equal(new[] { 1001, 1011, 1011, 1021 }, plans.GetPlanByDay(Day, new[] { typeA }, roots).Select(n => n.IdInner));

            // the actual plan of the day is the last one received, whatever its type
            PlanType actual = default(PlanType);
            DateTime version = DateTime.MinValue;
            // The ref arguments receive the type and version of the plan that was returned.
            PlanValueItem value = plans.GetPlanValuesActual(Day, Day.AddDays(1), station, ref actual, ref version).Single();
            Assert.Equal(70, value.Value);
            Assert.Equal(typeB, actual);
            Assert.Equal(new DateTime(2024, 1, 14, 15, 0, 0), version);

            // Two groups of day and type pairs; each group gets its own entry in the result.
            var noData = plans.GetPlanNoData(new[] { new[] { new KeyValuePair<DateTime, PlanType>(Day, typeA), new KeyValuePair<DateTime, PlanType>(Day, typeB) }, new[] { new KeyValuePair<DateTime, PlanType>(Day.AddDays(1), typeB) } });
            // Each item is formatted as client id and type number.
            Assert.Equal(new[] { "ST_A 1", "ST_B 1", "ST_A 2" }, noData[0].Value.Select(n => n.Key + " " + (int)n.Value));
            // The next day has no missing data for the second group.
            Assert.Empty(noData[1].Value);

            GateTaskVersion gate = plans.GetCurrentGatePlanVersionByDay(Day, "ST_A").Single();
            Assert.Equal("Станция А", gate.Description);
            Assert.Equal(new DateTime(2024, 1, 14, 15, 0, 0), gate.Version);
            // A null client id gives the versions of all clients.
            Assert.Equal(new[] { "ST_A", "ST_B" }, plans.GetCurrentGatePlanVersionByDay(Day, null).Select(n => n.ClientId));
        }
    }
}
