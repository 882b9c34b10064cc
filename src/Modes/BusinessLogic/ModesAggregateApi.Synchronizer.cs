/*
 * Keeps the local cache in step with the server on a background thread for as long as the client
 * stays on the same connection. Each round loads only the parts whose Sync* flags are set. A flag
 * is cleared before its part loads and set again if Sync reports failure, so a failed part is
 * retried next round. Between rounds the loop waits waitTime seconds. The server address, name and
 * database are written only after a preparation round succeeds. If the thread ends because of a
 * reconnect, it requests synchronization again for the new client.
 */
using System;
using System.Data;
using System.Threading;
using Modes.Common;
using Modes.DataAccess;
using Modes.NetAccess;

namespace Modes.BusinessLogic
{
    public partial class ModesAggregateApi
    {
        // Таблицы кэша по частям синхронизации (имена как в схеме ModesSchema.sql)
        private static readonly string[] SyncTablesNSI = { "dbo.MODES_Layers", "MODES_Tasks", "MODES_CCAreas", "MODES_Options", "MODES_SyncZoneConfig",
            "MODES_ValueTypes", "MODES_EnumValues", "MODES_Params", "MODES_ObjectTypes", "MODES_ObjectTypeParams", "MODES_ObjectTypeParamAreas",
            "MODES_ObjectTypeParamTasks", "MODES_Objects", "MODES_ConstValues", "MODES_Modules", "MODES_LocalEnumTypes", "MODES_LocalEnumValues" };
        private static readonly string[] SyncTablesData = { "MODES_VarVal", "dbo.MODES_VarValHistory", "MODES_Comments" };
        private static readonly string[] SyncTablesMaket = { "MODES_Makets", "MODES_MaketObjects", "MODES_MaketValues" };
        private static readonly string[] SyncTablesGate = { "MODES_PlanFactors", "MODES_Plans", "MODES_PlanValues", "MODES_PowerPlans",
            "MODES_PowerPlanAnalyzeValues", "MODES_PowerPlanValues", "MODES_GateWays", "MODES_GateConnectionParams", "MODES_BackVersions",
            "MODES_Schedule", "MODES_ModelData", "MODES_News" };
        private static readonly string[] SyncTablesUsers = { "MODES_Users", "MODES_UserRoles", "MODES_UserStations", "MODES_UserExcludeRoles" };

        /// <summary>
        /// Синхронизация локального кэша с сервером (поток CESyncThread): пока клиент работает с
        /// сервером, загружает в кэш части, отмеченные флагами Sync* (все - после подключения,
        /// далее - по событиям сервера). state - { пользователи, адреса сервера }.
        /// </summary>
        private void Synchronizer(object state)
        {
            // state must be a two-element string[][]: users first, server endpoints second.
            string[][] args = (string[][])state;
            string[] users = args[0];
            string[] servers = args[1];
            // The client is captured once. SyncConnected compares it with the current
            // _serviceClient, so after a reconnect the loop ends instead of switching connections
            // midway.
            IServiceClient client = _serviceClient;
            // Seconds to wait after a round. Sync may change it through ref, and it is reset to 1
            // after every wait.
            int waitTime = 1;
            try
            {
                while (SyncConnected(client))
                {
                    // With no flag set, the round loads nothing and only waits.
                    if (PrepareCash || SyncUsers || SyncNSI || SyncData || SyncMaket || SyncGate)
                    {
                        Logger.LogWrite(ELevel.log_info, ETaskType.TS_SYNC, "Загрузка локального кэша");
                        // A new cache manager is used for each round and disposed at its end.
                        using (ManagerLocalCash cash = new ManagerLocalCash())
                        {
                            IApiSynchronize sync = client.IApiSynchronize;
                            // Remembers whether this round started with preparation. The server
                            // record at the end is written only if that preparation also succeeded
                            // in this round.
                            bool prepare = PrepareCash;
                            if (prepare)
                            {
                                // автономная работа выгружена на сервер (или кэш другого сервера): ее следы не нужны
                                PrepareCash = false;
                                // The flag is cleared before the load, so an event that sets it
                                // again during the load is kept and causes another load next
                                // round.
                                if (!Sync(last => SyncPart("подготовка", last, cash.ClearOfflineWork), ref waitTime))
                                    PrepareCash = true;
                            }
                            if (SyncUsers)
                            {
                                SyncUsers = false;
                                // Only the rows for the given user logins are requested; the users
                                // tables are replaced wholesale.
                                if (!Sync(last => SyncPart("пользователи", last, () => cash.ReplaceTables(SyncTablesUsers, sync.GetLocalCashUsers(users))), ref waitTime))
                                    SyncUsers = true;
                            }
                            if (SyncNSI)
                            {
                                SyncNSI = false;
                                if (!Sync(last => SyncPart("НСИ", last, () =>
                                {
                                    // NSI tables are replaced first. The metadata versions of sync
                                    // zones 0 and 1 are then stored under fixed keys, so they
                                    // describe the tables just loaded.
                                    cash.ReplaceTables(SyncTablesNSI, sync.GetLocalCashTables(SyncTablesNSI));
                                    cash.SetVersionNSI("db.model_sz0", client.GetMetaDataVersion(0));
                                    cash.SetVersionNSI("db.model_sz1", client.GetMetaDataVersion(1));
                                }), ref waitTime))
                                    SyncNSI = true;
                            }
                            if (SyncData)
                            {
                                SyncData = false;
                                // Data and maket parts follow the same pattern: replace the listed
                                // tables, or restore the flag on failure.
                                if (!Sync(last => SyncPart("данные", last, () => cash.ReplaceTables(SyncTablesData, sync.GetLocalCashTables(SyncTablesData))), ref waitTime))
                                    SyncData = true;
                            }
                            if (SyncMaket)
                            {
                                SyncMaket = false;
                                if (!Sync(last => SyncPart("макеты", last, () => cash.ReplaceTables(SyncTablesMaket, sync.GetLocalCashTables(SyncTablesMaket))), ref waitTime))
                                    SyncMaket = true;
                            }
                            if (SyncGate)
                            {
                                SyncGate = false;
                                if (!Sync(last => SyncPart("планы, шлюзы, новости", last, () =>
                                {
                                    cash.ReplaceTables(SyncTablesGate, sync.GetLocalCashTables(SyncTablesGate));
                                    // Each row of the server's version table is copied by its name
                                    // and version columns. The casts throw if the columns hold
                                    // other types, and SyncPart then reports the part as failed.
                                    foreach (DataRow row in sync.GetLocalCashTables(new[] { "MODES_VersionNSI" }).Tables[0].Rows)
                                        cash.SetVersionNSI((string)row["name"], (DateTime)row["version"]);
                                }), ref waitTime))
                                    SyncGate = true;
                            }
                            // Кэш готов: сервер, его база данных и адреса записываются последними
                            if (prepare && !PrepareCash)
                            {
                                // On failure PrepareCash is set again. The next round then repeats
                                // the whole preparation, including clearing offline work, before
                                // writing the server record.
                                if (!Sync(last => SyncPart("сервер", last, () =>
                                {
                                    cash.SetConnectionEndPoins(servers);
                                    cash.SetServer(client.ServerName, client.UserInfoRoles.SqlDataBaseUID.ToString().ToLower());
                                }), ref waitTime))
                                    PrepareCash = true;
                            }
                        }
                        Logger.LogWrite(ELevel.log_info, ETaskType.TS_SYNC, "Загрузка локального кэша завершена");
                    }
                    // Sleeps in one-second steps so a lost or replaced connection ends the wait
                    // early. For example, with waitTime 5 there are at most five checks.
                    for (int i = 0; i < waitTime && SyncConnected(client); i++)
                        Thread.Sleep(1000);
                    waitTime = 1;
                }
                // переподключение (ReInitialize): синхронизация продолжается для нового подключения
                if (CESyncThread == Thread.CurrentThread && _serviceClient != client && SyncConnected(_serviceClient))
                {
                    // The reconnect path is taken only by the current sync thread, and only when a
                    // different client is already connected. The field is cleared before
                    // SynchronizeCache is set to true.
                    synchronizeCache = false;
                    SynchronizeCache = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends this thread after it is logged; the finally block still runs.
                Logger.LogWrite(ELevel.log_error, ETaskType.TS_SYNC, "Синхронизация локального кэша: " + ex.ToString());
            }
            finally
            {
                // синхронизация закончена (и не начата заново для нового подключения): при следующей работе с сервером ее можно включить снова
                if (CESyncThread == Thread.CurrentThread)
                    synchronizeCache = false;
            }
        }

        /// <summary>
        /// Клиент работает с тем же сервером, с которым начата синхронизация.
        /// </summary>
        private bool SyncConnected(IServiceClient client)
        {
            // False when there is no client, when _serviceClient has been replaced, when the
            // channel is inactive, or when offline work is on.
            return client != null && _serviceClient == client && client.ChannelActive && !ModesAggregateApiFactory.OfflineWork;
        }

        /// <summary>
        /// Загрузка части кэша для Sync: ошибка последней попытки пишется в журнал.
        /// </summary>
        private ResultOperation SyncPart(string part, bool last, Action load)
        {
            try
            {
                // Success is reported only when load returns without throwing.
                load();
                return new ResultOperation { Completed = true };
            }
            catch (Exception ex)
            {
                // Only the last attempt is written to the journal. Earlier failures return just
                // the message in the result.
                if (last)
                    Logger.LogWrite(ELevel.log_error, ETaskType.TS_SYNC, "Ошибка загрузки локального кэша (" + part + "): " + ex.ToString());
                return new ResultOperation { Completed = false, CompletedMessage = ex.Message };
            }
        }
    }
}
