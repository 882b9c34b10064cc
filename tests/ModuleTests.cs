/*
 * Defines check, calculation and auto-fill modules inside the test assembly, then stores that
 * assembly's bytes on the test server as module libraries in the main set and the local control
 * centre's set, and checks how a day's slice loads and wraps them. The check module reports
 * negative values, the calculation module fills empty points with 1, and the auto-fill module
 * copies twice a value into the object's other parameters. All three read values through
 * ModuleValues, so a stored -999 makes them throw, which the failure test uses to see how the
 * slice's wrappers report errors. Each test connects, stores modules and only then asks for the
 * day's slice, so the slice sees the modules in force on that day.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Modes.BusinessLogic;
using Modes.DataAccess;
using Modes.MdModules;
using Xunit;

namespace Modes.Tests
{
    /// <summary>
    /// A user's module library: this test assembly is stored as the check, calculation and auto-fill
    /// module. A value of -999 makes each module throw.
    /// </summary>
    public class TestCheckModule : ICheck
    {
        /// <summary>
        /// Raised once for each flattened object, after all of that object's points have been
        /// scanned.
        /// </summary>
        public event EventHandler<CheckEventArgs> GenObjectChecked;

        /// <summary>
        /// Wraps the object in a one-element array so it gets the same flattening and the same null
        /// result when nothing is negative.
        /// </summary>
        public IList<CheckResult> CheckGenObject(IGenObject genObj, int? timeIndex = null)
        {
            return CheckGenObjects(new[] { genObj });
        }

        /// <summary>Reports every negative value; none: null.</summary>
        public IList<CheckResult> CheckGenObjects(IEnumerable<IGenObject> rootObjects, bool ignoreCheckFlags = false, CancellationToken? cTocken = null)
        {
            var result = new List<CheckResult>();
            // Flattening each root lets a caller pass only the station and still get results for
            // its units, as the expected strings for 1001 and 1011 show.
            foreach (var obj in rootObjects.SelectMany(o => o.GetFlatList()))
            {
                foreach (var p in obj.VarParams)
                {
                    for (int i = 0; i < p.PointCount; i++)
                    {
                        // ModuleValues.Get throws on -999 before any comparison, so a failure
                        // value aborts the whole check instead of being reported as negative.
                        double? v = ModuleValues.Get(p, i);
                        // A lifted comparison with a null value is false, so empty points are
                        // skipped; -5 at point 0 gives a result with point index 0.
                        if (v < 0)
                        {
                            // Code 7 is the value the tests look for at the start of each
                            // described result.
                            result.Add(new CheckResult("Отрицательное значение", 7, i, obj, p, CheckResultType.Error));
                        }
                    }
                }
                GenObjectChecked?.Invoke(this, new CheckEventArgs());
            }
            // The tests expect the slice's checker to give an empty collection when nothing is
            // found, so a null here does not reach callers that go through the slice.
            return result.Count > 0 ? result : null;
        }
    }

    public class TestCalcModule : ICalc
    {
        public event EventHandler<CalcEventArgs> GenObjectCalculated;

        public void Calculate(IEnumerable<IGenObject> rootObjects, bool ignoreCalcFlags = false, CancellationToken? cTocken = null)
        {
            // Objects are calculated one after another, so an exception stops at the failing
            // object and earlier objects keep the values already written.
            foreach (var obj in rootObjects.SelectMany(o => o.GetFlatList()))
            {
                Calculate(obj);
            }
        }

        /// <summary>Fills the empty points of each parameter with 1.</summary>
        public void Calculate(IGenObject genObj)
        {
            foreach (var p in genObj.VarParams)
            {
                for (int i = 0; i < p.PointCount; i++)
                {
                    // Points are visited in index order and Get throws at a -999 point; with the
                    // failure at point 3, point 2 is already filled with 1 and point 4 stays
                    // empty.
                    if (ModuleValues.Get(p, i) == null)
                    {
                        p.SetValue(i, 1.0, true);
                    }
                }
            }
            GenObjectCalculated?.Invoke(this, new CalcEventArgs());
        }
    }

    public class TestAutoFillModule : IAutoFill
    {
        /// <summary>Every other parameter of the object gets twice the value.</summary>
        public IDictionary<string, object> GetValues(IGenObject obj, string parameterName, object parameterValue)
        {
            // The failure check runs before the dictionary is built, so a failing call returns
            // nothing partial; a value Convert cannot turn into a double throws here too.
            if (Convert.ToDouble(parameterValue) == ModuleValues.Failure)
            {
                throw new InvalidOperationException("auto-fill failure");
            }
            // Example: a unit with Pмакс_общ, Pмин_общ and Pлок, asked with Pмакс_общ and 10.0,
            // gets 20.0 for each of the other two; ToDictionary throws if two parameters share a
            // name.
            return obj.VarParams.Where(p => p.Name != parameterName).ToDictionary(p => p.Name, p => (object)(Convert.ToDouble(parameterValue) * 2));
        }
    }

    /// <summary>
    /// Shared by all three modules so that any read of -999 throws the same exception.
    /// </summary>
    internal static class ModuleValues
    {
        public const double Failure = -999;

        public static double? Get(IVarParam p, int i)
        {
            object v = p.GetValue(i);
            if (v != null && Convert.ToDouble(v) == Failure)
            {
                throw new InvalidOperationException("module failure");
            }
            return v == null ? (double?)null : Convert.ToDouble(v);
        }
    }

    /// <summary>
    /// Modules stored on the server (main set and the local control centre's set), loaded by date.
    /// </summary>
    public class ModuleTests : TestEnvironment
    {
        /// <summary>
        /// Read once for the test class; every stored module row carries these same bytes, and the
        /// last version test compares a stored row with them byte for byte.
        /// </summary>
        private static readonly byte[] Library = File.ReadAllBytes(typeof(TestCheckModule).Assembly.Location);

        /// <summary>Day D of model.sql (2024-01-15 MSK) in system time; the modules are in force from 1 January.</summary>
        private static readonly DateTime Day = new DateTime(2024, 1, 14, 21, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// The begin date of the modules in the slice tests, before the checked day, so they are in
        /// force on it.
        /// </summary>
        private static readonly DateTime From = new DateTime(2024, 1, 1);

        public ModuleTests()
        {
            // xUnit builds a new instance for each test, so every test starts on a server loaded
            // from these scripts.
            UseServer("srv", "base.sql", "model.sql");
        }

        private static IAggregateApi Connect()
        {
            // Passing true here gives online work, as the offline tests show, where false starts
            // from the local cache.
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", true, false);
            return ModesAggregateApiFactory.GetAggregateApi();
        }

        private static void Store(IAggregateApi api, bool isLocal, DateTime dtBegin, params ModesModule[] modules)
        {
            var ds = new ModulesDataSet();
            foreach (var module in modules)
            {
                // One row per module kind, all with the same begin date and the same library
                // bytes.
                ds.MODES_Modules.AddMODES_ModulesRow((int)module, dtBegin, Library);
            }
            // The second argument picks the local control centre's set (true) or the main set
            // (false).
            Assert.True(api.UpdateRawLocalModules(ds, isLocal).Completed);
        }

        private static string Describe(CheckResult r)
        {
            // Produces "code id parameter point", the form of every expected string in these
            // tests.
            return r.Code + " " + r.GenObj.IdInner + " " + r.GenObjParam.Name + " " + r.PointIndex;
        }

        [Fact]
        public void DayObjectsCarryTheStoredModules()
        {
            var api = Connect();
            // The main set also gets the uneditable auto-fill module; the local set gets only
            // three kinds.
            Store(api, false, From, ModesModule.CheckDll, ModesModule.CalcDll, ModesModule.AutoFillDll, ModesModule.UneditableAutoFillDll);
            Store(api, true, From, ModesModule.CheckDll, ModesModule.CalcDll, ModesModule.AutoFillDll);

            IModesTimeSlice slice = api.GetGenObjectsForDay(Day, 0, true);
            IGenObject station = slice.GenTree[0];
            IGenObject unit = slice.FindGenObjectByIdInner(1011);
            // A negative value at point 0 is what gives the module's code-7 result for Pмин_общ.
            unit.GetVarParam("Pмин_общ").SetValue(0, -5.0, true);
            // the model has no parameter of the local control centre: the test adds one
            var local = new VarParam(99, "Pлок", ModesValueType.Analog, true, 24);
            local.SetValue(0, -1.0, true);
            unit.VarParams.Add(local);
            // A result stored before the check; the assertion below shows the main check leaves no
            // result on a local parameter, this one included.
            unit.SetCheckResult(local, 0, "прежний результат", CheckResultType.Error, 5);

            // the module's results, then the gaps (a null after a filled point); none on the local parameter
            Assert.Equal(new[] { "7 1011 Pмин_общ 0", "1 1001 Состояние 1", "1 1011 Pмакс_общ 2", "1 1011 Pмин_общ 1" },
                slice.Checker.CheckGenObjects(new[] { station }).Select(Describe));
            Assert.DoesNotContain(unit.CheckResults, r => r.GenObjParam.IsLocal);
            // The returned list has one gap result per parameter, but the object keeps one per
            // empty point: 22 for Pмакс_общ (points 2 to 23) and 23 for Pмин_общ (points 1 to 23).
            Assert.Equal(22 + 23, unit.CheckResults.Count(r => r.Code == 1));

            IList<CheckResult> localResults = slice.LocalChecker.CheckGenObjects(new[] { station });
            // The local checker also sees the added local parameter, so Pлок at point 0 gets its
            // code-7 result beside Pмин_общ.
            Assert.Equal(new[] { "7 1011 Pмин_общ 0", "7 1011 Pлок 0" }, localResults.Select(Describe));
            Assert.All(localResults, r => Assert.Equal(CheckResultExType.Local, r.ExCheckType));
            // nothing found: no results
            Assert.Empty(slice.LocalChecker.CheckGenObject(slice.GenTree[1]));
            Assert.Empty(slice.LocalChecker.CheckGenObjects(new[] { slice.GenTree[1] }));

            // Calculation fills empty points only: point 0 keeps its 120 and point 2 becomes 1.
            slice.Calculator.Calculate(new[] { station });
            Assert.Equal(120.0, unit.GetVarParam("Pмакс_общ").GetValue(0));
            Assert.Equal(1.0, unit.GetVarParam("Pмакс_общ").GetValue(2));

            // The auto-fill example traced above: 10.0 doubled to 20.0 for each parameter other
            // than Pмакс_общ.
            Assert.Equal(new Dictionary<string, object> { { "Pмин_общ", 20.0 }, { "Pлок", 20.0 } }, slice.AutoFill.GetValues(unit, "Pмакс_общ", 10.0));
            Assert.NotNull(slice.UneditableAutoFill);
            Assert.NotNull(slice.LocalCalculator);
            Assert.NotNull(slice.LocalAutoFill);
        }

        [Fact]
        public void FailingLocalModulesAreReportedByTheCovers()
        {
            var api = Connect();
            // Only the local set is stored, which is why the main wrappers below are null.
            Store(api, true, From, ModesModule.CheckDll, ModesModule.CalcDll, ModesModule.AutoFillDll);

            IModesTimeSlice slice = api.GetGenObjectsForDay(Day, 0, true);
            IGenObject station = slice.GenTree[0];
            IGenObject unit = slice.FindGenObjectByIdInner(1011);
            // Puts the failure value at point 3, in the middle of the points the modules walk
            // through.
            unit.GetVarParam("Pмакс_общ").SetValue(3, ModuleValues.Failure, true);

            // no main modules for the day: no covers
            Assert.Null(slice.Checker);
            Assert.Null(slice.Calculator);
            Assert.Null(slice.AutoFill);

            // the failure goes to the first parameter of the first object that has parameters
            Assert.Equal(new[] { "100 1001 Состояние 0" }, slice.LocalChecker.CheckGenObjects(new[] { station }).Select(Describe));
            // The failure result is also kept on the station object, not only returned.
            Assert.Contains(station.CheckResults, r => r.Code == 100);
            // Checking the unit alone puts the failure on its own first parameter at point 0.
            Assert.Equal(new[] { "100 1011 Pмакс_общ 0" }, slice.LocalChecker.CheckGenObject(unit).Select(Describe));

            // what the calculation changed before the failure stays
            slice.LocalCalculator.Calculate(new[] { station });
            // The wrapper does not rethrow: points 0 to 2 were filled before the exception at
            // point 3 and stay filled.
            Assert.Equal(1.0, unit.GetVarParam("Pмакс_общ").GetValue(2));
            Assert.Null(unit.GetVarParam("Pмакс_общ").GetValue(4));

            // A failing auto-fill comes back from the wrapper as an empty dictionary.
            Assert.Empty(slice.LocalAutoFill.GetValues(unit, "Pмакс_общ", ModuleValues.Failure));
        }

        [Fact]
        public void VersionsByDateAndRawSets()
        {
            var api = Connect();
            // Two main versions of the check module with different begin dates, and one local
            // version in between.
            Store(api, false, new DateTime(2024, 1, 1), ModesModule.CheckDll);
            Store(api, false, new DateTime(2024, 3, 1), ModesModule.CheckDll);
            Store(api, true, new DateTime(2024, 2, 1), ModesModule.CheckDll);

            // The latest begin date in the main set; a kind with no stored version gives
            // DateTime.MinValue.
            Assert.Equal(new DateTime(2024, 3, 1), api.GetVersionModule(ModesModule.CheckDll));
            Assert.Equal(DateTime.MinValue, api.GetVersionModule(ModesModule.CalcDll));
            // Before the first begin date no version applies.
            Assert.Empty(api.GetModuleFromDate(ModesModule.CheckDll, new DateTime(2023, 12, 31)));
            // Versions whose begin date is on or before the date, newest first; on the later
            // version's own begin date both are returned, so the bound is inclusive.
            Assert.Equal(new[] { new DateTime(2024, 1, 1) }, api.GetModuleFromDate(ModesModule.CheckDll, new DateTime(2024, 2, 15)).Select(m => m.DtBegin));
            Assert.Equal(new[] { new DateTime(2024, 3, 1), new DateTime(2024, 1, 1) }, api.GetModuleFromDate(ModesModule.CheckDll, new DateTime(2024, 3, 1)).Select(m => m.DtBegin));

            // The local set holds only the row stored with true.
            var local = api.GetRawLocalModules(true).MODES_Modules.Single();
            Assert.Equal((int)ModesModule.CheckDll, local.module);
            Assert.Equal(new DateTime(2024, 2, 1), local.dtBegin);
            Assert.Equal(Library, local.data);

            // a module exists from its date on; the set without a module of the kind gives null
            var adapter = ((uInterface)api).GetModulesAdapter;
            // A day before every stored version gives no module.
            Assert.Null(adapter.GetModuleICheckByDay(new DateTime(2023, 12, 31)));
            Assert.Equal("TestCheckModule", adapter.GetModuleICheckByDay(new DateTime(2024, 2, 15)).GetType().Name);
            // No calculation module was stored, so the adapter gives null rather than throwing.
            Assert.Null(adapter.GetModuleICalcByDay(new DateTime(2024, 2, 15)));

            // a deleted version is gone from the set
            var main = api.GetRawLocalModules(false);
            // Delete only marks the row; UpdateRawLocalModules writes the deletion, after which
            // the earlier version is the latest again.
            main.MODES_Modules.Single(r => r.dtBegin == new DateTime(2024, 3, 1)).Delete();
            api.UpdateRawLocalModules(main, false);
            Assert.Equal(new DateTime(2024, 1, 1), api.GetVersionModule(ModesModule.CheckDll));
        }

        [Fact]
        public void LocalEnumTypesRoundTrip()
        {
            var api = Connect();
            // The second type has no values, to show that an empty list survives the round trip.
            api.SetLocalEnumTypes(new[]
            {
                new EnumValueType { Id = 1, Name = "Состояние", Values = new[] { new EnumTypeItem { Id = 0, Name = "Работа", Description = "в работе" }, new EnumTypeItem { Id = 1, Name = "Резерв" } } },
                new EnumValueType { Id = 2, Name = "Пусто", Values = new EnumTypeItem[0] }
            });

            var types = api.GetLocalEnumTypes();

            // Types and their values come back in the order they were written.
            Assert.Equal(new[] { "Состояние", "Пусто" }, types.Select(t => t.Name));
            Assert.Equal(new[] { "Работа", "Резерв" }, types[0].Values.Select(v => v.Name));
            Assert.Equal("в работе", types[0].Values[0].Description);
            Assert.Empty(types[1].Values);
        }
    }
}
