using System;
using Modes.MdModules;

namespace Modes.DataAccess
{
    /// <summary>
    /// Модули расчета, проверки и автозаполнения, действующие на дату.
    /// </summary>
    public class AdapterModules
    {
        private readonly IManagerModules _managerModules;

        public AdapterModules(IManagerModules managerModules)
        {
            _managerModules = managerModules;
        }

        public ICalc GetModuleICalcByDay(DateTime dt)
        {
            throw new NotImplementedException();
        }

        public ICheck GetModuleICheckByDay(DateTime dt)
        {
            throw new NotImplementedException();
        }

        public IAutoFill GetModuleIAutoFillByDay(DateTime dt)
        {
            throw new NotImplementedException();
        }

        public IAutoFill GetModuleIUneditableAutoFillByDay(DateTime dt)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Сброс загруженных модулей.
        /// </summary>
        public void RefreshCach()
        {
            throw new NotImplementedException();
        }
    }
}
