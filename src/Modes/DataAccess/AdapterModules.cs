/*
 * Hands out fresh instances of calculation, check and auto-fill modules that apply on a date. Each
 * getter passes a module kind and interface to GetModuleByDay. That method takes the first version
 * the module manager lists for the date, loads that version's assembly bytes from the local
 * modules table, and remembers the first concrete class that implements the interface. Found
 * types, including null results, are cached by version id under _lock until RefreshCach clears
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Modes.MdModules;

namespace Modes.DataAccess
{
    /// <summary>
    /// Модули расчета, проверки и автозаполнения, действующие на дату.
    /// </summary>
    public class AdapterModules
    {
        private readonly IManagerModules _managerModules;

        // Загруженные классы модулей по версии (id строки модуля); null - в сборке нет нужного класса.
        private readonly Dictionary<int, Type> _moduleTypes = new Dictionary<int, Type>();
        private readonly object _lock = new object();

        public AdapterModules(IManagerModules managerModules)
        {
            _managerModules = managerModules;
        }

        public ICalc GetModuleICalcByDay(DateTime dt)
        {
            return (ICalc)GetModuleByDay(ModesModule.CalcDll, typeof(ICalc), dt);
        }

        public ICheck GetModuleICheckByDay(DateTime dt)
        {
            return (ICheck)GetModuleByDay(ModesModule.CheckDll, typeof(ICheck), dt);
        }

        public IAutoFill GetModuleIAutoFillByDay(DateTime dt)
        {
            return (IAutoFill)GetModuleByDay(ModesModule.AutoFillDll, typeof(IAutoFill), dt);
        }

        /// <summary>
        /// Asks for the same IAutoFill interface as the editable auto-fill getter and differs only
        /// in the module kind.
        /// </summary>
        public IAutoFill GetModuleIUneditableAutoFillByDay(DateTime dt)
        {
            return (IAutoFill)GetModuleByDay(ModesModule.UneditableAutoFillDll, typeof(IAutoFill), dt);
        }

        /// <summary>
        /// Сброс загруженных модулей.
        /// </summary>
        public void RefreshCach()
        {
            // Only the cached Type objects are forgotten; after this, the next call for a version
            // loads its bytes again.
            lock (_lock)
            {
                _moduleTypes.Clear();
            }
        }

        /// <summary>
        /// Новый экземпляр класса модуля, действующего на дату; null - модуля на дату нет.
        /// </summary>
        private object GetModuleByDay(ModesModule module, Type moduleInterface, DateTime dt)
        {
            List<ModuleDate> versions = _managerModules.GetModuleFromDate(module, dt);
            if (versions == null || versions.Count == 0)
            {
                return null;
            }

            // Only the first version in the manager's list is used, so that list's order decides
            // which module applies.
            int id = versions[0].Id;
            Type moduleType;
            lock (_lock)
            {
                if (!_moduleTypes.TryGetValue(id, out moduleType))
                {
                    ModulesDataSet.MODES_ModulesRow row = (ModulesDataSet.MODES_ModulesRow)_managerModules.GetRawLocalModules().MODES_Modules.Rows.Find(id);
                    if (row != null && row.data != null)
                    {
                        Assembly assembly = Assembly.Load(row.data);
                        // If GetTypes throws, the exception escapes before anything is stored, and
                        // the same id is tried again on the next call.
                        moduleType = assembly.GetTypes().FirstOrDefault(t => t.IsClass && !t.IsAbstract && moduleInterface.IsAssignableFrom(t));
                    }
                    // A null is stored as well, so a missing row, missing bytes or missing class
                    // is not looked up again until RefreshCach.
                    _moduleTypes[id] = moduleType;
                }
            }

            // Creates a new instance on every call through the class's public parameterless
            // constructor. If the class has no such constructor, CreateInstance throws.
            return moduleType == null ? null : Activator.CreateInstance(moduleType);
        }
    }
}
