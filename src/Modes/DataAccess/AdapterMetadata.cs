using System;
using System.Collections.Generic;
using Modes.BusinessLogic;

namespace Modes.DataAccess
{
    /// <summary>
    /// Описание типов объектов и параметров, построенное по метаданным.
    /// </summary>
    public class AdapterMetadata
    {
        private readonly IManagerMetadata _managerMetadata;

        public AdapterMetadata(IManagerMetadata managerMetadata)
        {
            _managerMetadata = managerMetadata;
        }

        public IGenObjectTypeCollection GetObjectTypeCollection(DateTime dt, int idArea)
        {
            throw new NotImplementedException();
        }

        public List<IParamDefinition> GetAllParams()
        {
            throw new NotImplementedException();
        }

        public List<VarParamPropertyes> GetAllVarReincarnations(int idObjectType, string paramName, int idArea)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Сброс построенных описаний (после изменения НСИ).
        /// </summary>
        public void ResetCollectionData()
        {
            throw new NotImplementedException();
        }
    }
}
