/*
 * Takes gateway documents (plan graphs and makets) and turns them into local plan versions or new
 * makets. Each document is GZip-compressed UTF-16 XML. When isLocal is set, the raw original is
 * stored in the archive before the document is parsed. importPBR saves one plan version per
 * Station element and reports the highest version number. importMaket builds a single
 * MaketListDataSet holding the maket row, its object rows and their values, writes it in one
 * UpdateMakets call, and then returns its identifiers through the ref parameters. SaveOriginal
 * only archives the document.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess.OriginalsArchive;
using Modes.NetAccess;

namespace Modes.DataAccess
{
    /// <summary>
    /// Прием данных шлюза (плановых графиков и макетов обратного хода) в автономной работе.
    /// </summary>
    public class AdapterImportSO
    {
        private readonly IServiceClient _serviceClient;
        private readonly IManagerMaketList _managerMaketList;
        private readonly IManagerOptions _managerOptions;
        private readonly AdapterModules _adapterModules;
        private readonly ManagerOriginalsArchiveCE _managerOriginals;
        private readonly AdapterEvents _adapterEvents;
        private readonly IManagerEquipment _managerEquipment;
        private readonly IManagerMetadata _managerMetadata;
        private readonly IManagerPlans _managerPlans;
        private readonly AdapterSdc _adapterSdc;

        public AdapterImportSO(IServiceClient serviceClient, IManagerMaketList managerMaketList, IManagerOptions managerOptions, AdapterModules adapterModules,
            ManagerOriginalsArchiveCE managerOriginals, AdapterEvents adapterEvents, IManagerEquipment managerEquipment, IManagerMetadata managerMetadata,
            IManagerPlans managerPlans, AdapterSdc adapterSdc)
        {
            _serviceClient = serviceClient;
            _managerMaketList = managerMaketList;
            _managerOptions = managerOptions;
            _adapterModules = adapterModules;
            _managerOriginals = managerOriginals;
            _adapterEvents = adapterEvents;
            _managerEquipment = managerEquipment;
            _managerMetadata = managerMetadata;
            _managerPlans = managerPlans;
            _adapterSdc = adapterSdc;
        }

        /// <summary>
        /// Прием планового графика; тип графика (код вида оригинала 0-24) возвращается в planType.
        /// Документ (XML, сжатый как в SaveOriginal): &lt;PlanGraph&gt;&lt;Station clientId inner&gt;&lt;Object inner&gt;&lt;Factor id&gt;&lt;Point n v/&gt;;
        /// по каждой станции сохраняется новая версия плана типа planType на сутки dtTarget с датой версии dt.
        /// Оригинал сохраняется в архив (isLocal - для выгрузки на сервер при синхронизации).
        /// Результат удачного приема - ResultOperationSaveOriginal с клиентами станций и номером версии плана.
        /// </summary>
        public ResultOperation importPBR(DateTime dtTarget, OriginalStorageType type, int idGate, DateTime dt, byte[] data, byte[] soResponse,
            Guid? importer, Guid? author, ref PlanType planType, bool isLocal)
        {
            // Archiving comes before parsing, so an original whose XML fails to load is still in
            // the archive when the exception propagates.
            if (isLocal)
            {
                _managerOriginals.Save(dtTarget, (int)type, idGate, dt, data, soResponse, null, importer, author, null);
            }
            // The storage type code is used directly as the plan type. For example,
            // PlanGraphAccept (1) becomes the PlanType with value 1.
            planType = (PlanType)(int)type;
            XmlDocument doc = new XmlDocument();
            // Encoding.Unicode is UTF-16 little-endian, so the decompressed bytes must be text in
            // that encoding for LoadXml to succeed.
            doc.LoadXml(Encoding.Unicode.GetString(GZipCompressor.Decompress(data)));

            List<string> stations = new List<string>();
            int version = 0;
            // Only direct Station children of the root are read. A document with no stations
            // returns an empty station list and version 0.
            foreach (XmlElement xStation in doc.DocumentElement.SelectNodes("Station"))
            {
                List<PlanValueItem> values = new List<PlanValueItem>();
                foreach (XmlElement xObj in xStation.SelectNodes("Object"))
                {
                    foreach (XmlElement xFactor in xObj.SelectNodes("Factor"))
                    {
                        foreach (XmlElement xPoint in xFactor.SelectNodes("Point"))
                        {
                            // GetAttribute returns an empty string for a missing attribute, and
                            // int.Parse or double.Parse then throws. The invariant culture fixes
                            // '.' as the decimal separator.
                            values.Add(new PlanValueItem
                            {
                                IdInner = int.Parse(xObj.GetAttribute("inner"), CultureInfo.InvariantCulture),
                                IdFactor = int.Parse(xFactor.GetAttribute("id"), CultureInfo.InvariantCulture),
                                Point = int.Parse(xPoint.GetAttribute("n"), CultureInfo.InvariantCulture),
                                Value = double.Parse(xPoint.GetAttribute("v"), CultureInfo.InvariantCulture)
                            });
                        }
                    }
                }
                string clientId = xStation.GetAttribute("clientId");
                // The cast requires the CE plan manager. Any other IManagerPlans implementation
                // throws InvalidCastException here. Stations are saved one by one, and the
                // reported version is the largest: stations returning 3 and 5 give 5.
                version = Math.Max(version, ((ManagerPlansCe)_managerPlans).SavePlan(dtTarget, planType,
                    int.Parse(xStation.GetAttribute("inner"), CultureInfo.InvariantCulture), clientId, dt, values));
                stations.Add(clientId);
            }
            return new ResultOperationSaveOriginal { Completed = true, CompletedMessage = "Плановый график принят", Statinos = stations, Version = version };
        }

        /// <summary>
        /// Прием макета обратного хода (XML в формате ManagerModel.GenerateMaket): новый макет 53500
        /// слоя, действующего для целевой даты; идентификатор, задача и слой макета возвращаются в
        /// mrid, task, layer. Оригинал сохраняется в архив, если isLocal.
        /// Результат удачного приема - ResultOperationSaveOriginal со станциями макета.
        /// </summary>
        public ResultOperation importMaket(DateTime dtTarget, OriginalStorageType type, int idGate, DateTime dt, byte[] data, byte[] soResponse,
            Guid? importer, Guid? author, string sender, ref Guid mrid, ref ModesTaskType task, ref int layer, bool isLocal)
        {
            if (isLocal)
            {
                // Unlike importPBR, the sender is stored with the archived original.
                _managerOriginals.Save(dtTarget, (int)type, idGate, dt, data, soResponse, sender, importer, author, null);
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Encoding.Unicode.GetString(GZipCompressor.Decompress(data)));
            XmlElement root = doc.DocumentElement;
            // The syncZone attribute selects the area whose layers are searched.
            int idArea = int.Parse(root.GetAttribute("syncZone"), CultureInfo.InvariantCulture);
            // This calls the overload that treats dtTarget as the planning day and compares
            // against the current UTC time using OffsetSystem. Example: dtTarget is midnight,
            // layers have offsets 600 and 1200, and it is now 12:00 that day. The first layer
            // closed at 10:00, so the second (closing at 20:00) is chosen.
            ModesLayer current = CurrentLayerUtil.GetCurrentLayer(DateTime.SpecifyKind(dtTarget, DateTimeKind.Utc), _managerOptions.GetLayersByArea(idArea), LayerOffset.Current);

            MaketListDataSet ds = new MaketListDataSet();
            MaketListDataSet.MODES_MaketsRow maket = (MaketListDataSet.MODES_MaketsRow)ds.MODES_Makets.NewRow();
            // A fresh identifier is generated on every call, so importing the same document twice
            // creates two separate makets.
            maket.mrid = Guid.NewGuid();
            maket.dtTarget = DateTime.SpecifyKind(dtTarget, DateTimeKind.Unspecified);
            maket.idArea = idArea;
            maket.idTask = int.Parse(root.GetAttribute("task"), CultureInfo.InvariantCulture);
            // Layer id 0 is stored when the area has no layers or every layer has already closed.
            maket.idLayer = current != null ? current.Id : 0;
            // The imported maket starts as an unposted draft with no processing state.
            maket.state = ManagerMaketList.ConvertMaketStateToInt(StatePosted.Draft, StateProceed.spNone);
            maket.sender = sender;
            maket.dtCreated = DateTime.UtcNow;
            // dtReceived is the document's own date, while dtCreated above is the current UTC
            // time.
            maket.dtReceived = dt;
            ds.MODES_Makets.Rows.Add(maket);

            List<string> stations = new List<string>();
            foreach (XmlElement xObj in root.SelectNodes("Object"))
            {
                int inner = int.Parse(xObj.GetAttribute("inner"), CultureInfo.InvariantCulture);
                MaketListDataSet.MODES_MaketObjectsRow obj = (MaketListDataSet.MODES_MaketObjectsRow)ds.MODES_MaketObjects.NewRow();
                obj.maketMrid = maket.mrid;
                obj.idObject = inner;
                // Only the exact value "1" marks an object as infrangible. The names of
                // infrangible objects alone are reported as the maket's stations.
                obj.infrangible = xObj.GetAttribute("infrangible") == "1";
                ds.MODES_MaketObjects.Rows.Add(obj);
                if (obj.infrangible)
                {
                    stations.Add(xObj.GetAttribute("name"));
                }
                foreach (XmlElement xParam in xObj.SelectNodes("Param"))
                {
                    int idParam = int.Parse(xParam.GetAttribute("id"), CultureInfo.InvariantCulture);
                    foreach (XmlElement xPoint in xParam.SelectNodes("Point"))
                    {
                        // Every point is stored with source Original, keyed by maket, object,
                        // parameter and point number.
                        ManagerModel.AddValue(ds, maket.mrid, inner, idParam, int.Parse(xPoint.GetAttribute("n"), CultureInfo.InvariantCulture),
                            ValueSource.Original, double.Parse(xPoint.GetAttribute("v"), CultureInfo.InvariantCulture));
                    }
                }
            }
            // Nothing reaches the maket store until the whole document has been parsed. A parsing
            // error therefore leaves only the archived original behind.
            _managerMaketList.UpdateMakets(ds, null, null);

            // The ref outputs are set only after the write succeeds, so on an exception the
            // caller's mrid, task and layer keep their previous values.
            mrid = maket.mrid;
            task = (ModesTaskType)maket.idTask;
            layer = maket.idLayer;
            // Makets have no version number, so 0 is always reported.
            return new ResultOperationSaveOriginal { Completed = true, CompletedMessage = "Макет принят", Statinos = stations, Version = 0 };
        }

        /// <summary>
        /// Сохранение оригинала в архив без разбора.
        /// </summary>
        public ResultOperation SaveOriginal(DateTime dtTarget, int type, int idGate, DateTime dt, byte[] data, byte[] soResponse)
        {
            // The document is stored without being parsed, and sender, importer and author are
            // left null.
            _managerOriginals.Save(dtTarget, type, idGate, dt, data, soResponse, null, null, null, null);
            return new ResultOperation { Completed = true };
        }

        /// <summary>
        /// Сброс кэша при изменении НСИ: адаптер ничего не кэширует, все читается при приеме.
        /// </summary>
        public void ResetCash()
        {
        }
    }
}
