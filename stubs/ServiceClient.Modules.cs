// Stand-in for the central Modes server (Modes.NetAccess.ServiceClient), part: Modules.
// See ServiceClient.cs: the stand-in answers in-process over the server database.
// The module versions (main set and the local control centre's set) live in MODES_Modules and are read and
// written through ManagerModulesCe over Db; the local enum types are the server's own tables.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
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
            return new ManagerModulesCe(Db, ModelType.ModelARM, isLocalModules).GetRawLocalModules();
        }

        public ResultOperation UpdateRawLocalModules(ModulesDataSet modules, bool isLocalModules, bool isIdentity)
        {
            new ManagerModulesCe(Db, ModelType.ModelARM, isLocalModules).UpdateRawLocalModules(modules, isIdentity);
            // клиенты сбрасывают загруженные модули набора
            RaiseServiceEvent(new MEventNSIInfo(EventType.NSIAction) { Type = isLocalModules ? NSIType.modUnitCalc : NSIType.modUnit, Date = DateTime.UtcNow, DTTarget = DateTime.UtcNow.Date, User = Login });
            return new ResultOperation { Completed = true };
        }

        public EnumValueType[] GetLocalEnumTypes()
        {
            DataTable values = Db.ExecuteDataSet(Db.GetSqlStringCommand("select idType, id, name, description from MODES_LocalEnumValues order by idType, id")).Tables[0];
            return Db.ExecuteDataSet(Db.GetSqlStringCommand("select id, name from MODES_LocalEnumTypes order by id")).Tables[0].Rows.Cast<DataRow>()
                .Select(t => new EnumValueType
                {
                    Id = Convert.ToInt32(t["id"]),
                    Name = t["name"] as string,
                    Values = values.Rows.Cast<DataRow>().Where(v => Convert.ToInt32(v["idType"]) == Convert.ToInt32(t["id"]))
                        .Select(v => new EnumTypeItem { Id = Convert.ToInt32(v["id"]), Name = v["name"] as string, Description = v["description"] as string })
                        .ToArray()
                })
                .ToArray();
        }

        /// <summary>
        /// Заменяет все локальные типы перечислений переданными.
        /// </summary>
        public ResultOperation SetLocalEnumTypes(EnumValueType[] eTypes)
        {
            Db.ExecuteNonQuery(Db.GetSqlStringCommand("delete from MODES_LocalEnumValues"));
            Db.ExecuteNonQuery(Db.GetSqlStringCommand("delete from MODES_LocalEnumTypes"));
            foreach (EnumValueType eType in eTypes)
            {
                DbCommand cmd = Db.GetSqlStringCommand("insert into MODES_LocalEnumTypes (id, name) values (@id, @name)");
                Db.AddInParameter(cmd, "id", DbType.Int32, eType.Id);
                Db.AddInParameter(cmd, "name", DbType.String, eType.Name);
                Db.ExecuteNonQuery(cmd);
                foreach (EnumTypeItem item in eType.Values ?? new EnumTypeItem[0])
                {
                    cmd = Db.GetSqlStringCommand("insert into MODES_LocalEnumValues (idType, id, name, description) values (@idType, @id, @name, @description)");
                    Db.AddInParameter(cmd, "idType", DbType.Int32, eType.Id);
                    Db.AddInParameter(cmd, "id", DbType.Int32, item.Id);
                    Db.AddInParameter(cmd, "name", DbType.String, item.Name);
                    Db.AddInParameter(cmd, "description", DbType.String, item.Description);
                    Db.ExecuteNonQuery(cmd);
                }
            }
            return new ResultOperation { Completed = true };
        }

        public DateTime GetVersionModule(ModelType modelType, bool isLocalModules, ModesModule module)
        {
            return new ManagerModulesCe(Db, modelType, isLocalModules).GetVersionModule(module);
        }

        public List<ModuleDate> GetModuleFromDate(ModelType modelType, bool isLocalModules, ModesModule module, DateTime dt)
        {
            return new ManagerModulesCe(Db, modelType, isLocalModules).GetModuleFromDate(module, dt);
        }
    }
}
