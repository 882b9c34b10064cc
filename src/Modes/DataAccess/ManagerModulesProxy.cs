/*
 * Implements module access by forwarding every call to a remote service client, stamping each
 * request with the model type and local-modules flag fixed at construction. One instance therefore
 * always asks about one model and one module source, and changing either needs a new proxy.
 */
using System;
using System.Collections.Generic;
using Modes.NetAccess;

namespace Modes.DataAccess
{
    /// <summary>
    /// Модули с сервера (модули станций или локальные модули).
    /// </summary>
    public class ManagerModulesProxy : IManagerModules
    {
        private readonly IServiceClient _serviceClient;
        private readonly ModelType _modelType;
        private readonly bool _isLocalModules;

        public ManagerModulesProxy(IServiceClient serviceClient, ModelType modelType, bool isLocalModules)
        {
            _serviceClient = serviceClient;
            _modelType = modelType;
            _isLocalModules = isLocalModules;
        }

        public DateTime GetVersionModule(ModesModule module)
        {
            return _serviceClient.GetVersionModule(_modelType, _isLocalModules, module);
        }

        public List<ModuleDate> GetModuleFromDate(ModesModule module, DateTime dt)
        {
            return _serviceClient.GetModuleFromDate(_modelType, _isLocalModules, module, dt);
        }

        /// <summary>
        /// Only the local-modules flag goes with this request; the model type is not sent.
        /// </summary>
        public ModulesDataSet GetRawLocalModules()
        {
            return _serviceClient.GetRawLocalModules(_isLocalModules);
        }
    }
}
