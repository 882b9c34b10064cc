using System;
using System.Collections.Generic;

namespace Modes.DataAccess
{
    /// <summary>
    /// Модули расчета, проверки и автозаполнения.
    /// </summary>
    public interface IManagerModules
    {
        DateTime GetVersionModule(ModesModule module);

        List<ModuleDate> GetModuleFromDate(ModesModule module, DateTime dt);

        /// <summary>
        /// Все версии модулей набора со сборками.
        /// </summary>
        ModulesDataSet GetRawLocalModules();
    }
}
