/*
 * Stores and reads gateway originals in the MODES_Originals table. Save inserts one record and
 * then returns the highest id in the table as its number. GetOriginals loads rows either by a list
 * of ids or by a document-date range, and then maps them to OriginalData. The withData and
 * withCorrespondents flags decide whether the byte payloads and the sender, importer and author
 * fields are filled or left null. GetAll is GetOriginals with no filter, returned as tuples.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.Common;

namespace Modes.DataAccess.OriginalsArchive
{
    /// <summary>
    /// Архив оригиналов (данных шлюза) в базе данных: MODES_Originals. Документ и ответ шлюза
    /// хранятся так, как их передает клиент (UTF-16, сжатые GZip).
    /// </summary>
    public class ManagerOriginalsArchiveCE
    {
        /// <summary>
        /// Both SELECTs in GetOriginals share this column list. authorNumber is written by Save but
        /// is not listed here, so it is never read back.
        /// </summary>
        private const string Columns = "id, dtTarget, type, idGate, dt, data, soResponse, sender, importer, author";

        private readonly Database _database;

        public ManagerOriginalsArchiveCE(Database database)
        {
            _database = database;
        }

        /// <summary>
        /// Сохраняет оригинал; возвращает его номер.
        /// </summary>
        public int Save(DateTime dtTarget, int type, int idGate, DateTime dt, byte[] data, byte[] soResponse, string sender, Guid? importer, Guid? author, int? authorNumber)
        {
            DbCommand cmd = _database.GetSqlStringCommand("insert into MODES_Originals (dtTarget, type, idGate, dt, data, soResponse, sender, importer, author, authorNumber) " +
                "values (@dtTarget, @type, @idGate, @dt, @data, @soResponse, @sender, @importer, @author, @authorNumber)");
            _database.AddInParameter(cmd, "dtTarget", DbType.DateTime, DataUtil.Plain(dtTarget));
            _database.AddInParameter(cmd, "type", DbType.Int32, type);
            _database.AddInParameter(cmd, "idGate", DbType.Int32, idGate);
            _database.AddInParameter(cmd, "dt", DbType.DateTime, DataUtil.Plain(dt));
            _database.AddInParameter(cmd, "data", DbType.Binary, data);
            _database.AddInParameter(cmd, "soResponse", DbType.Binary, soResponse);
            _database.AddInParameter(cmd, "sender", DbType.String, sender);
            // Guids are stored as text, and GetOriginals parses them back with new Guid(string). A
            // null Guid is passed as a null parameter.
            _database.AddInParameter(cmd, "importer", DbType.String, importer == null ? null : importer.ToString());
            _database.AddInParameter(cmd, "author", DbType.String, author == null ? null : author.ToString());
            _database.AddInParameter(cmd, "authorNumber", DbType.Int32, authorNumber);
            _database.ExecuteNonQuery(cmd);
            // This runs as a separate command after the insert. It returns the largest id present
            // in MODES_Originals, not a value reported by the insert itself.
            return Convert.ToInt32(_database.ExecuteScalar(_database.GetSqlStringCommand("select max(id) from MODES_Originals")));
        }

        /// <summary>
        /// Все оригиналы архива: целевая дата, тип, шлюз, дата, данные, ответ шлюза.
        /// </summary>
        public List<Tuple<DateTime, OriginalStorageType, int, DateTime, byte[], byte[]>> GetAll()
        {
            // With no ids and no date bounds, this loads every row ordered by id, includes the
            // payloads and leaves the correspondent fields null. Type is then cast to
            // OriginalStorageType.
            return GetOriginals(null, null, null, true, false)
                .Select(n => Tuple.Create(n.DtTarget, (OriginalStorageType)n.Type, n.IdGate, n.Dt, n.Data, n.SoResponse)).ToList();
        }

        /// <summary>
        /// Оригиналы с номерами ids (null - все) и датой документа в интервале [from, to] (null - без границы).
        /// </summary>
        public OriginalData[] GetOriginals(int[] ids, DateTime? from, DateTime? to, bool withData, bool withCorrespondents)
        {
            List<DataRow> rows = new List<DataRow>();
            // When ids is given, the date range is ignored. Each id runs its own query, so results
            // follow the order of ids. An id with no row adds nothing, a repeated id is returned
            // twice, and an empty array returns nothing rather than all rows.
            if (ids != null)
            {
                foreach (int id in ids)
                {
                    DbCommand cmd = _database.GetSqlStringCommand("select " + Columns + " from MODES_Originals where id = @id");
                    _database.AddInParameter(cmd, "id", DbType.Int32, id);
                    rows.AddRange(_database.ExecuteDataSet(cmd).Tables[0].Rows.Cast<DataRow>());
                }
            }
            else
            {
                // A null bound disables that side of the filter, and bounds that are given are
                // inclusive. For example, from set and to null returns every original dated at or
                // after from.
                DbCommand cmd = _database.GetSqlStringCommand("select " + Columns + " from MODES_Originals where (@from is null or dt >= @from) and (@to is null or dt <= @to) order by id");
                _database.AddInParameter(cmd, "from", DbType.DateTime, from == null ? (object)null : DataUtil.Plain(from.Value));
                _database.AddInParameter(cmd, "to", DbType.DateTime, to == null ? (object)null : DataUtil.Plain(to.Value));
                rows.AddRange(_database.ExecuteDataSet(cmd).Tables[0].Rows.Cast<DataRow>());
            }
            // Data and SoResponse are null unless withData is true. Sender, Importer and Author
            // are null unless withCorrespondents is true. A DBNull cell also gives null.
            return rows.Select(n => new OriginalData
            {
                Id = Convert.ToInt32(n["id"]),
                DtTarget = Convert.ToDateTime(n["dtTarget"]),
                Type = Convert.ToInt32(n["type"]),
                IdGate = Convert.ToInt32(n["idGate"]),
                Dt = Convert.ToDateTime(n["dt"]),
                Data = withData && !n.IsNull("data") ? (byte[])n["data"] : null,
                SoResponse = withData && !n.IsNull("soResponse") ? (byte[])n["soResponse"] : null,
                Sender = withCorrespondents && !n.IsNull("sender") ? (string)n["sender"] : null,
                Importer = withCorrespondents && !n.IsNull("importer") ? new Guid(n["importer"].ToString()) : (Guid?)null,
                Author = withCorrespondents && !n.IsNull("author") ? new Guid(n["author"].ToString()) : (Guid?)null
            }).ToArray();
        }
    }
}
