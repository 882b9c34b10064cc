using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.BusinessLogic;
using Modes.MdModules;
using Modes.NetAccess;

namespace Modes.DataAccess
{
    /// <summary>
    /// Модель, собранная из менеджеров метаданных, оборудования, данных, макетов и настроек
    /// (через сервер или над локальной базой).
    /// </summary>
    public partial class ManagerModel : IManagerModel
    {
        private readonly IManagerMetadata _managerMetadata;
        private readonly IManagerEquipment _managerEquipment;
        private readonly IManagerData _managerData;
        private readonly IManagerMaketList _managerMaketList;
        private readonly IManagerOptions _managerOptions;
        private readonly IServiceClient _serviceClient;
        private readonly Database _database;
        private readonly ModelType _modelType;

        public ManagerModel(IManagerMetadata managerMetadata, IManagerEquipment managerEquipment, IManagerData managerData,
            IManagerMaketList managerMaketList, IManagerOptions managerOptions, IServiceClient serviceClient, Database database, ModelType modelType)
        {
            _managerMetadata = managerMetadata;
            _managerEquipment = managerEquipment;
            _managerData = managerData;
            _managerMaketList = managerMaketList;
            _managerOptions = managerOptions;
            _serviceClient = serviceClient;
            _database = database;
            _modelType = modelType;
        }

        public IServiceClient ServiceClient
        {
            get { return _serviceClient; }
        }

        public IModesTimeSlice GetModesTimeSlice(DateTime dt, int idArea, bool fillData, int treeKind, int? idGate)
        {
            throw new NotImplementedException();
        }

        public IList<HeaderEquipments> GetObjectsTreeForDay(DateTime dtStart, int? idArea, out DateTime dtFrom, out DateTime? dtTo, int treeKind)
        {
            throw new NotImplementedException();
        }

        public IList<HeaderEquipments> GetHeaderEquipments(int? idArea, DateTime? dtTarget, DateTime? dtStart, DateTime? dtEnd)
        {
            throw new NotImplementedException();
        }

        public IList<HeaderEquipments> GetHeaderEquipments(int? idArea, int? idType, DateTime? dtStart, DateTime? dtEnd)
        {
            throw new NotImplementedException();
        }

        public DateTime GetActualVersionMetadata(int idArea)
        {
            throw new NotImplementedException();
        }

        public DataDataSet SaveV2(IList<IGenObject> objs, int layerOffset, DateTime date, ValueSource source, int userId)
        {
            throw new NotImplementedException();
        }

        public IList<IGenObject> RefreshObjects(IList<IGenObject> genObjs, ModesStorageDataSet.MODES_VarValDataTable data, int? idArea)
        {
            throw new NotImplementedException();
        }

        public IGenObject[] RefreshObject(IGenObject genObj, int dataWnd, int sourceType, int idTask, DateTime? date)
        {
            throw new NotImplementedException();
        }

        public void PrepareForEdit(IList<IGenObject> genObjs)
        {
            throw new NotImplementedException();
        }

        public IList<IMaketHeader> GetMaketHeaders(params Guid[] maketsUid)
        {
            throw new NotImplementedException();
        }

        public IList<IMaketHeader> GetMaketHeaders(DateTime dt1, DateTime dt2)
        {
            throw new NotImplementedException();
        }

        public IList<IMaketEquipmentInfo> GetMaketEquipmentInfo(IList<Guid> mrid)
        {
            throw new NotImplementedException();
        }

        public IList<IMaketEquipment> GetMaketEquipment(IList<Guid> mrid)
        {
            throw new NotImplementedException();
        }

        public HashSet<Guid> GetGuidRgt(Guid[] mridMakets, bool whichHas)
        {
            throw new NotImplementedException();
        }

        public Dictionary<Guid, IMaketEquipmentInfo> GetMaketsInfragibleObjects(Guid[] mridMakets)
        {
            throw new NotImplementedException();
        }

        public XmlDocument GenerateMaket(ICalc calc, IGenObject genObject, DateTime dtTarget, ModesTaskType idTask, ParamSource[] paramSources, SyncZone syncZone)
        {
            throw new NotImplementedException();
        }

        public MaketListDataSet CreateMaket53500(IEnumerable<QuerySaveMaket> queries, out List<Guid> maketUids, ValueSource valueSource, string author)
        {
            throw new NotImplementedException();
        }

        public MaketListDataSet CreateMaket(int idLayer, int idArea, DateTime dt, string name, string sender, string description, IList<IGenObject> objects,
            bool withData, bool infrangibleOnly, int idUser, ValueSource valueSource, bool backMaket)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Акцепт макета 53500 в локальной базе.
        /// </summary>
        public void AcceptMaket53500(Guid maketUid, int[] objInners, DateTime dt, int idLayer, out Guid[] updatedMaketsUids, int author, bool autoAccept)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Отмена акцепта макета 53500 в локальной базе.
        /// </summary>
        public void RejectMaket53500(Guid maketUid, int author)
        {
            throw new NotImplementedException();
        }
    }
}
