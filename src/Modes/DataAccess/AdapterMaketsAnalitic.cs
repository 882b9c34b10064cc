using System;
using System.Collections.Generic;
using Modes.Api;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.MdModules;

namespace Modes.DataAccess
{
    /// <summary>
    /// Проверка данных объекта по заявкам (ЗВК).
    /// </summary>
    public class AdapterMaketsAnalitic
    {
        private readonly IAggregateApi _aggregateApi;
        private readonly IApiMaket53500 _apiMaket53500;

        public AdapterMaketsAnalitic(IAggregateApi aggregateApi, IApiMaket53500 apiMaket53500)
        {
            _aggregateApi = aggregateApi;
            _apiMaket53500 = apiMaket53500;
        }

        public List<CheckResult> CheckObjectDataByZVK(IGenObject genObject, IZVKHeader zvk, IList<IZVKParamsMapItem> zvkParamMap)
        {
            throw new NotImplementedException();
        }
    }
}
