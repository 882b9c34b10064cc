/*
 * Combines nine API interfaces into one contract and adds four read-only properties: the adapter
 * options, two AdapterModules instances and the ManagerGI instance.
 */
using Modes.Api;
using Modes.DataAccess;
using Modes.DataAccess.GraphInitialization;

namespace Modes.BusinessLogic
{
	public interface uInterface : IAggregateApi, IApiGateConnect, IApiMaket53500, 
        IApiMaketOffLine, IApiPlan, IApiSchedule, IApiSecurity, IApiZVK, IApiBusinessProcesses
	{
		AdapterOptions GetAdapterOptions
		{ get; }
		AdapterModules GetModulesAdapter
		{ get; }
		AdapterModules GetModulesAdapterLocal
		{ get; }

        /// <summary>
        /// Менеджер инициализации графа.
        /// </summary>
        ManagerGI GetManagerGI { get; }

	}
}
