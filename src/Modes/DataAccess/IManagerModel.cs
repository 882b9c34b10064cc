/*
 * Declares the model-level operations: loading a day's time slice and object trees, saving and
 * refreshing generation objects, and reading or building makets. Results come back as maket
 * interfaces, MaketListDataSet or XmlDocument. Several lookups take nullable area, gate and date
 * arguments, where a null value leaves that argument unset. Some methods also return results
 * through out parameters.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Modes.BusinessLogic;
using Modes.MdModules;
using Modes.NetAccess;

namespace Modes.DataAccess
{
    /// <summary>
    /// Модель: объекты генерации, макеты и сохранение данных.
    /// </summary>
    public interface IManagerModel
    {
        IServiceClient ServiceClient { get; }

        IModesTimeSlice GetModesTimeSlice(DateTime dt, int idArea, bool fillData, int treeKind, int? idGate);

        /// <summary>
        /// Besides the tree, the call returns the period it covers through dtFrom and dtTo. dtTo is
        /// nullable, so that period can be open-ended.
        /// </summary>
        IList<HeaderEquipments> GetObjectsTreeForDay(DateTime dtStart, int? idArea, out DateTime dtFrom, out DateTime? dtTo, int treeKind);

        IList<HeaderEquipments> GetHeaderEquipments(int? idArea, DateTime? dtTarget, DateTime? dtStart, DateTime? dtEnd);

        IList<HeaderEquipments> GetHeaderEquipments(int? idArea, int? idType, DateTime? dtStart, DateTime? dtEnd);

        DateTime GetActualVersionMetadata(int idArea);

        /// <summary>
        /// Returns a DataDataSet, the same typed set that IManagerData.Update takes.
        /// </summary>
        DataDataSet SaveV2(IList<IGenObject> objs, int layerOffset, DateTime date, ValueSource source, int userId);

        IList<IGenObject> RefreshObjects(IList<IGenObject> genObjs, ModesStorageDataSet.MODES_VarValDataTable data, int? idArea);

        IGenObject[] RefreshObject(IGenObject genObj, int dataWnd, int sourceType, int idTask, DateTime? date);

        void PrepareForEdit(IList<IGenObject> genObjs);

        IList<IMaketHeader> GetMaketHeaders(params Guid[] maketsUid);

        IList<IMaketHeader> GetMaketHeaders(DateTime dt1, DateTime dt2);

        IList<IMaketEquipmentInfo> GetMaketEquipmentInfo(IList<Guid> mrid);

        IList<IMaketEquipment> GetMaketEquipment(IList<Guid> mrid);

        HashSet<Guid> GetGuidRgt(Guid[] mridMakets, bool whichHas);

        Dictionary<Guid, IMaketEquipmentInfo> GetMaketsInfragibleObjects(Guid[] mridMakets);

        XmlDocument GenerateMaket(ICalc calc, IGenObject genObject, DateTime dtTarget, ModesTaskType idTask, ParamSource[] paramSources, SyncZone syncZone);

        /// <summary>
        /// The uids of the created makets come back through maketUids, next to the returned set.
        /// </summary>
        MaketListDataSet CreateMaket53500(IEnumerable<QuerySaveMaket> queries, out List<Guid> maketUids, ValueSource valueSource, string author);

        MaketListDataSet CreateMaket(int idLayer, int idArea, DateTime dt, string name, string sender, string description, IList<IGenObject> objects,
            bool withData, bool infrangibleOnly, int idUser, ValueSource valueSource, bool backMaket);
    }
}
