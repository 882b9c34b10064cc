// Stand-in for the central Modes server (Modes.NetAccess.ServiceClient), part: Modules.
// See ServiceClient.cs: the stand-in answers in-process over the server database.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Modes.MdModules;
using Renteza.Modes.Event.Filtration;

namespace Modes.NetAccess
{
    public partial class ServiceClient
    {
        public ModulesDataSet GetRawLocalModules(bool isLocalModules)
        {
            throw new NotImplementedException();
        }

        public ResultOperation UpdateRawLocalModules(ModulesDataSet modules, bool isLocalModules, bool isIdentity)
        {
            throw new NotImplementedException();
        }

        public EnumValueType[] GetLocalEnumTypes()
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetLocalEnumTypes(EnumValueType[] eTypes)
        {
            throw new NotImplementedException();
        }

        public DateTime GetVersionModule(ModelType modelType, bool isLocalModules, ModesModule module)
        {
            throw new NotImplementedException();
        }

        public List<ModuleDate> GetModuleFromDate(ModelType modelType, bool isLocalModules, ModesModule module, DateTime dt)
        {
            throw new NotImplementedException();
        }
    }
}
