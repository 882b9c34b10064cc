// Stand-in for the central Modes server (Modes.NetAccess.ServiceClient), part: Model.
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
        public DateTime GetMetaDataVersion(int syncZone)
        {
            throw new NotImplementedException();
        }

        public MetadataDataSet GetMetadata()
        {
            throw new NotImplementedException();
        }

        public EquipmentsDataSet GetEquipmentsByDay(DateTime dt, int workMode)
        {
            throw new NotImplementedException();
        }

        public ResultOperation AddVarParam(int idObjectType, int idParam, bool const_, DateTime dt1, DateTime? dt2, bool input, bool required, int? defSource, string defVal, int idSource, int order, string description, int[] idAreas, int step, int[] idTasks)
        {
            throw new NotImplementedException();
        }

        public ResultOperation AddParam(string paramName, int paramIdValueType, string paramXmlTag)
        {
            throw new NotImplementedException();
        }

        public ResultOperation DelParam(int id)
        {
            throw new NotImplementedException();
        }

        public ResultOperation DelVarParam(int idObjectTypeParam)
        {
            throw new NotImplementedException();
        }

        public ResultOperation EditVarParam(VarParamPropertyes[] varReincarnations)
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetData53500(DataDataSet data)
        {
            throw new NotImplementedException();
        }

        public void SetComment53500(int objInner, int idPar, DateTime dt, int idLayer, string comment)
        {
            throw new NotImplementedException();
        }

        public CommentInfo GetComment53500(int objInner, int idPar, DateTime dt, int idLayer)
        {
            throw new NotImplementedException();
        }

        public HistoryValue[] GetHistory53500(int objInner, int idPar, DateTime dt)
        {
            throw new NotImplementedException();
        }

        public ResultOperation DeleteData53500(int[] objInners, int idLayer, int idSource, DateTime dt)
        {
            throw new NotImplementedException();
        }

        public List<InfoLock> BlockStations(List<TaskToLock> stationsToLock)
        {
            throw new NotImplementedException();
        }

        public void ResetStation(List<TaskToLock> stationsToLock)
        {
            throw new NotImplementedException();
        }

        public MetadataDataSet GetMetadataByDay(ModelType modelType, DateTime dt, int idArea)
        {
            throw new NotImplementedException();
        }

        public EquipmentsDataSet GetEquipments(ModelType modelType)
        {
            throw new NotImplementedException();
        }

        public DataDataSet GetActualDataForObjects(ModelType modelType, int[] objInners, DateTime dt, int sourceType, int idTask, int[] idParams)
        {
            throw new NotImplementedException();
        }

        public void Update(ModelType modelType, DataDataSet data, int userId, bool writeInHistory, bool overrideAuthRoles)
        {
            throw new NotImplementedException();
        }

        public DataDataSet GetHistory(ModelType modelType, int objInner, int idPar, DateTime dt)
        {
            throw new NotImplementedException();
        }
    }
}
