using System;
using System.Collections.Generic;

namespace Modes.DataAccess
{
    /// <summary>
    /// Заголовок макета.
    /// </summary>
    public interface IMaketHeader
    {
        Guid Mrid { get; }

        /// <summary>
        /// Связанный макет (для макета автономной работы - макет 53500).
        /// </summary>
        Guid CrossMaket { get; set; }

        DateTime DtTarget { get; }

        int IdArea { get; }

        int Id_Task { get; }

        int IdLayer { get; }

        StatePosted StatePosted { get; }

        StateProceed StateProceed { get; }

        /// <summary>
        /// Принадлежность (отправитель) макета.
        /// </summary>
        string Sender { get; }

        string Comment { get; }

        /// <summary>
        /// Ответ шлюза на макет и комментарий к нему.
        /// </summary>
        string GateAnswer { get; }

        string GateComment { get; }

        DateTime DtCreated { get; }
    }

    /// <summary>
    /// Оборудование макета с признаками акцепта.
    /// </summary>
    public interface IMaketEquipmentInfo
    {
        Guid Mrid { get; }

        IList<IEquipmentInfo> EquipmentInfo { get; }
    }

    /// <summary>
    /// Оборудование в макете.
    /// </summary>
    public interface IEquipmentInfo
    {
        int IdInner { get; }

        bool IsInfrangible { get; }

        /// <summary>
        /// Слой, в который акцептованы значения; null - не акцептовано.
        /// </summary>
        int? IdLayerAccepted { get; }
    }

    /// <summary>
    /// Оборудование макета с данными.
    /// </summary>
    public interface IMaketEquipment
    {
        Guid Mrid { get; }

        int IdInner { get; }

        IList<MaketValue> Values { get; }
    }

    /// <summary>
    /// Значение точки параметра в макете.
    /// </summary>
    public class MaketValue
    {
        public int IdParam { get; set; }

        public int Point { get; set; }

        public double? Value { get; set; }
    }

    /// <summary>
    /// Заголовок макета (по строке MODES_Makets).
    /// </summary>
    public class MaketHeader : IMaketHeader
    {
        public MaketHeader(MaketListDataSet.MODES_MaketsRow row)
        {
            Mrid = row.mrid;
            DtTarget = row.dtTarget;
            IdArea = row.idArea;
            Id_Task = row.idTask;
            IdLayer = row.idLayer;
            StatePosted = ManagerMaketList.ConvertMaketStateToStatePosted(row.state);
            StateProceed = ManagerMaketList.ConvertMaketStateToStateProceed(row.state);
            Sender = row.sender;
            Comment = row.comment;
            GateAnswer = row.MPPMReply;
            GateComment = row.MPPMComment;
            DtCreated = row.IsNull("dtCreated") ? DateTime.MinValue : row.dtCreated;
        }

        public Guid Mrid { get; private set; }

        public Guid CrossMaket { get; set; }

        public DateTime DtTarget { get; private set; }

        public int IdArea { get; private set; }

        public int Id_Task { get; private set; }

        public int IdLayer { get; private set; }

        public StatePosted StatePosted { get; private set; }

        public StateProceed StateProceed { get; private set; }

        public string Sender { get; private set; }

        public string Comment { get; private set; }

        public string GateAnswer { get; private set; }

        public string GateComment { get; private set; }

        public DateTime DtCreated { get; private set; }
    }

    /// <summary>
    /// Оборудование макета с признаками акцепта.
    /// </summary>
    public class MaketEquipmentInfo : IMaketEquipmentInfo
    {
        public MaketEquipmentInfo(Guid mrid, IList<IEquipmentInfo> equipmentInfo)
        {
            Mrid = mrid;
            EquipmentInfo = equipmentInfo;
        }

        public Guid Mrid { get; private set; }

        public IList<IEquipmentInfo> EquipmentInfo { get; private set; }
    }

    /// <summary>
    /// Оборудование в макете (по строке MODES_MaketObjects).
    /// </summary>
    public class EquipmentInfo : IEquipmentInfo
    {
        public EquipmentInfo(MaketListDataSet.MODES_MaketObjectsRow row)
        {
            IdInner = row.idObject;
            IsInfrangible = row.infrangible;
            IdLayerAccepted = row.idLayerAccept;
        }

        public int IdInner { get; private set; }

        public bool IsInfrangible { get; private set; }

        public int? IdLayerAccepted { get; private set; }
    }

    /// <summary>
    /// Оборудование макета с данными.
    /// </summary>
    public class MaketEquipment : IMaketEquipment
    {
        public MaketEquipment(Guid mrid, int idInner, IList<MaketValue> values)
        {
            Mrid = mrid;
            IdInner = idInner;
            Values = values;
        }

        public Guid Mrid { get; private set; }

        public int IdInner { get; private set; }

        public IList<MaketValue> Values { get; private set; }
    }

    /// <summary>
    /// Папка (состояние отправки) макета; передается числом.
    /// </summary>
    public enum StatePosted
    {
        Draft = 0,
        Sended = 1,
        AutoSended = 2,
        Rejected = 3
    }

    /// <summary>
    /// Категория обработки макета (0 - не обработан).
    /// </summary>
    public enum StateProceed
    {
        spNone = 0,
        spAccepted = 1,
        spRemoved = 2
    }
}
