using System;

namespace Modes.BusinessLogic
{
    public partial class ModesAggregateApi
    {
        /// <summary>
        /// Синхронизация локального кэша с сервером (поток CESyncThread).
        /// </summary>
        private void Synchronizer(object state)
        {
            throw new NotImplementedException();
        }
    }
}
