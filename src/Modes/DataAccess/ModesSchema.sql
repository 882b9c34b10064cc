-- Schema of the Modes databases (SQLite): the local cache that ManagerLocalCash keeps and the
-- server's own database. One statement per ';' at the end of a line.

-- == connection, users, layers, tasks, options (local cache and server)
CREATE TABLE [dbo.MODES_Layers] (id INT PRIMARY KEY, idArea INT NOT NULL, idTask INT NOT NULL, name TEXT, [offset] INT NOT NULL, offsetLocal INT NOT NULL);
CREATE TABLE MODES_Tasks (id INT PRIMARY KEY, name TEXT);
CREATE TABLE MODES_CCAreas (idArea INT PRIMARY KEY);
CREATE TABLE MODES_SyncZoneConfig (zone INT PRIMARY KEY, config TEXT);
CREATE TABLE MODES_Options (name TEXT PRIMARY KEY, value TEXT);
CREATE TABLE MODES_Users (idUser INT PRIMARY KEY, login TEXT NOT NULL UNIQUE, name TEXT, description TEXT, email TEXT, phone TEXT, passwordHash TEXT, lastLogin DATETIME, isBlocked BIT NOT NULL DEFAULT 0, userUid TEXT);
CREATE TABLE MODES_UserRoles (idUser INT NOT NULL, role TEXT NOT NULL);
CREATE TABLE MODES_UserStations (idUser INT NOT NULL, [inner] INT NOT NULL);
CREATE TABLE MODES_UserExcludeRoles (idUser INT NOT NULL, [inner] INT NOT NULL, role TEXT NOT NULL);
CREATE TABLE MODES_DbInfo (name TEXT PRIMARY KEY, value TEXT);
CREATE TABLE MODES_EndPoints (endPoint TEXT PRIMARY KEY);
CREATE TABLE MODES_VersionNSI (name TEXT PRIMARY KEY, version DATETIME);
CREATE TABLE MODES_ModelData (modelType INT NOT NULL, data TEXT);

-- == model: metadata, equipment, values
CREATE TABLE MODES_ValueTypes (id INT PRIMARY KEY, name TEXT);
CREATE TABLE MODES_EnumValues (id INT NOT NULL, idValueType INT NOT NULL, name TEXT, description TEXT);
CREATE TABLE MODES_Params (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT NOT NULL, idValueType INT NOT NULL, xmlTag TEXT);
CREATE TABLE MODES_ObjectTypes (id INT PRIMARY KEY, name TEXT NOT NULL, description TEXT, infrangible BIT NOT NULL DEFAULT 0);
CREATE TABLE MODES_ObjectTypeParams (id INTEGER PRIMARY KEY AUTOINCREMENT, idObjectType INT NOT NULL, idParam INT NOT NULL, isConst BIT NOT NULL DEFAULT 0, dt1 DATETIME NOT NULL, dt2 DATETIME, input BIT NOT NULL DEFAULT 0, required BIT NOT NULL DEFAULT 0, defSource INT, defVal TEXT, idSource INT NOT NULL DEFAULT 0, ord INT NOT NULL DEFAULT 0, description TEXT, step INT NOT NULL DEFAULT 0);
CREATE TABLE MODES_ObjectTypeParamAreas (idObjectTypeParam INT NOT NULL, idArea INT NOT NULL);
CREATE TABLE MODES_ObjectTypeParamTasks (idObjectTypeParam INT NOT NULL, idTask INT NOT NULL);
CREATE TABLE MODES_Objects ([inner] INT PRIMARY KEY, name TEXT, description TEXT, idObjectType INT NOT NULL, idArea INT, idOwner INT, ord INT NOT NULL DEFAULT 0, dt1 DATETIME NOT NULL, dt2 DATETIME);
CREATE TABLE MODES_ConstValues (idObject INT NOT NULL, idParam INT NOT NULL, value TEXT);
CREATE TABLE MODES_VarVal (idObject INT NOT NULL, idParam INT NOT NULL, dt DATETIME NOT NULL, point INT NOT NULL, idLayer INT NOT NULL, idSource INT NOT NULL, value FLOAT, user INT, dtWrite DATETIME, PRIMARY KEY (idObject, idParam, dt, point, idLayer));
CREATE TABLE [dbo.MODES_VarValHistory] (idObject INT NOT NULL, idParam INT NOT NULL, dt DATETIME NOT NULL, point INT NOT NULL, idLayer INT NOT NULL, idSource INT NOT NULL, value FLOAT, user INT, dtWrite DATETIME NOT NULL, action INT NOT NULL, comment TEXT, inHistory BIT NOT NULL DEFAULT 1);
CREATE TABLE MODES_Comments (idObject INT NOT NULL, idParam INT NOT NULL, dt DATETIME NOT NULL, idLayer INT NOT NULL, comment TEXT, user INT, dtWrite DATETIME, PRIMARY KEY (idObject, idParam, dt, idLayer));
CREATE TABLE MODES_StationLocks (idObject INT NOT NULL, dt DATETIME NOT NULL, login TEXT NOT NULL, lockTime DATETIME NOT NULL, PRIMARY KEY (idObject, dt));

-- == makets and originals
-- kind: 0 - макет 53500, 1 - макет автономной работы; state: StatePosted + 10 * StateProceed
CREATE TABLE MODES_Makets (mrid GUID PRIMARY KEY, kind INT NOT NULL DEFAULT 0, dtTarget DATETIME NOT NULL, idArea INT NOT NULL, idTask INT NOT NULL, idLayer INT NOT NULL, state INT NOT NULL DEFAULT 0, sender TEXT, comment TEXT, MPPMReply TEXT, MPPMComment TEXT, dtCreated DATETIME, dtReceived DATETIME, dtSent DATETIME, dtChanged DATETIME, crossMrid GUID);
CREATE TABLE MODES_MaketObjects (maketMrid GUID NOT NULL, idObject INT NOT NULL, infrangible BIT NOT NULL DEFAULT 0, idLayerAccept INT, PRIMARY KEY (maketMrid, idObject));
CREATE TABLE MODES_MaketValues (maketMrid GUID NOT NULL, idObject INT NOT NULL, idParam INT NOT NULL, point INT NOT NULL, idSource INT NOT NULL DEFAULT 0, value FLOAT, oldValue FLOAT, oldSource INT, PRIMARY KEY (maketMrid, idObject, idParam, point));
CREATE TABLE MODES_Originals (id INTEGER PRIMARY KEY AUTOINCREMENT, dtTarget DATETIME NOT NULL, type INT NOT NULL, idGate INT NOT NULL, dt DATETIME NOT NULL, data BLOB, soResponse BLOB, sender TEXT, importer GUID, author GUID, authorNumber INT);

-- == modules
CREATE TABLE MODES_Modules (id INTEGER PRIMARY KEY, isLocal BIT NOT NULL, module INT NOT NULL, dtBegin DATETIME NOT NULL, data BLOB);
CREATE TABLE MODES_LocalEnumTypes (id INT PRIMARY KEY, name TEXT);
CREATE TABLE MODES_LocalEnumValues (idType INT NOT NULL, id INT NOT NULL, name TEXT, description TEXT);

-- == plans and power plans
-- day: сутки плана (системное время начала суток); version: время получения версии; clientId: клиент шлюза (станция)
CREATE TABLE MODES_PlanFactors (id INT PRIMARY KEY, name TEXT);
CREATE TABLE MODES_Plans (id INT PRIMARY KEY, day DATETIME NOT NULL, type INT NOT NULL, [inner] INT NOT NULL, clientId TEXT, version DATETIME NOT NULL);
CREATE TABLE MODES_PlanValues (idPlan INT NOT NULL, [inner] INT NOT NULL, idFactor INT NOT NULL, point INT NOT NULL, value FLOAT, PRIMARY KEY (idPlan, [inner], idFactor, point));
-- планы установки мощности; time - минуты от начала плана
CREATE TABLE MODES_PowerPlans (id INT PRIMARY KEY, mainObj INT NOT NULL, comment TEXT, ord INT NOT NULL DEFAULT 0, stateControlFrom INT NOT NULL, stateControlTo INT, stateDescription TEXT, valueParamsStep INT NOT NULL, type INT NOT NULL, analyzeParam INT NOT NULL);
CREATE TABLE MODES_PowerPlanAnalyzeValues (idPlan INT NOT NULL, value FLOAT NOT NULL);
CREATE TABLE MODES_PowerPlanValues (idPlan INT NOT NULL, [inner] INT NOT NULL, idParam INT NOT NULL, time INT NOT NULL, value FLOAT NOT NULL);

-- == users' rights, ZVK, SDC, business processes
CREATE TABLE MODES_Roles (name TEXT PRIMARY KEY, description TEXT);
CREATE TABLE ZVK_Requests (id INTEGER PRIMARY KEY AUTOINCREMENT, idZVKEquipment INT, repairType INT, dtCreate DATETIME, selfNumber INT, alienNumber INT, userState TEXT, workState TEXT, deviceState TEXT, createDate DATETIME, planDateBegin DATETIME, planDateEnd DATETIME, needRepairDateBegin DATETIME, needRepairDateEnd DATETIME, permitRepairDateBegin DATETIME, permitRepairDateEnd DATETIME, factRepairDateBegin DATETIME, factRepairDateEnd DATETIME, enterpriseName TEXT, category INT, condConstruction TEXT, deviceTypeId INT, contentWorks TEXT, secureInstructions TEXT, relayInstructions TEXT, operationalInstructions TEXT, remainInWork TEXT, derivedFromWork TEXT, power FLOAT, powerDown FLOAT, gtpgValues TEXT, childDeviceId INT, idZvkHost INT);
CREATE TABLE ZVK_Dictionary (kind TEXT NOT NULL, id INT NOT NULL, name TEXT, PRIMARY KEY (kind, id));
CREATE TABLE ZVK_ParamsMap (name TEXT NOT NULL, address TEXT, idParam INT NOT NULL);
CREATE TABLE ZVK_ObjectsMap (id INT PRIMARY KEY, name TEXT, idInner INT);
CREATE TABLE ZVK_Equipments (id INT PRIMARY KEY, name TEXT, idInner INT);
CREATE TABLE ZVK_Transfer (id INT NOT NULL, idZvkHost INT NOT NULL, dt DATETIME NOT NULL, status INT NOT NULL DEFAULT 0, request TEXT, PRIMARY KEY (id, idZvkHost));
CREATE TABLE SDC_Packs (mrid TEXT PRIMARY KEY, day DATETIME NOT NULL, idGate INT NOT NULL, purpose INT NOT NULL DEFAULT 0, clientId TEXT, version DATETIME, name TEXT, deliveryState INT NOT NULL DEFAULT 0, deliveryDt DATETIME, deliveryMessage TEXT, proceedState INT NOT NULL DEFAULT 0);
CREATE TABLE SDC_Items (uid TEXT PRIMARY KEY, packMrid TEXT NOT NULL, gouId TEXT, dt DATETIME NOT NULL, name TEXT, proceedState INT NOT NULL DEFAULT 0);
CREATE TABLE SDC_History (uid TEXT NOT NULL, dt DATETIME NOT NULL, user TEXT, description TEXT);
CREATE TABLE MODES_BP (id INT PRIMARY KEY, name TEXT, idTask INT NOT NULL);
CREATE TABLE MODES_BPStations (idBP INT NOT NULL, [inner] INT NOT NULL);
CREATE TABLE MODES_BPStates (id INTEGER PRIMARY KEY AUTOINCREMENT, [inner] INT NOT NULL, dt DATETIME NOT NULL, stage INT NOT NULL, mrid TEXT, comment TEXT, idPH INT, idTask INT, blockedBy TEXT, stopped BIT NOT NULL DEFAULT 0);
CREATE TABLE MODES_DpcCommands ([inner] INT NOT NULL, idParam INT NOT NULL, value INT, idLayerBefore INT NOT NULL, dt DATETIME NOT NULL, idSimulationType INT NOT NULL, isOverride BIT NOT NULL, dtWrite DATETIME NOT NULL);

-- == gateway, events, export, news, reports, schedule
CREATE TABLE MODES_GateWays (id INT PRIMARY KEY, name TEXT);
CREATE TABLE MODES_GateConnectionParams (id INT PRIMARY KEY, name TEXT);
CREATE TABLE MODES_GateVersions (gateTask INT NOT NULL, clientId TEXT NOT NULL, description TEXT, version DATETIME NOT NULL);
CREATE TABLE MODES_GateAcc (gateTask INT NOT NULL, clientId TEXT NOT NULL, description TEXT, version DATETIME NOT NULL, complete BIT NOT NULL DEFAULT 0);
CREATE TABLE MODES_BackVersions (dt DATETIME NOT NULL, gateTask INT NOT NULL, clientId TEXT NOT NULL, description TEXT, version DATETIME NOT NULL);
CREATE TABLE MODES_Event (id INTEGER PRIMARY KEY AUTOINCREMENT, evId INT NOT NULL, dt DATETIME NOT NULL, message TEXT, host TEXT);
CREATE TABLE MODES_EventParams (idEvent INT NOT NULL, idParam INT NOT NULL, value TEXT);
CREATE TABLE MODES_EventCategories (id INT PRIMARY KEY, name TEXT);
CREATE TABLE MODES_EventDefinitions (evId INT PRIMARY KEY, idCategory INT NOT NULL);
CREATE TABLE MODES_ExportRequests (id INTEGER PRIMARY KEY AUTOINCREMENT, dt DATETIME NOT NULL, exportType INT NOT NULL, clientId TEXT, types TEXT, login TEXT, dtRequest DATETIME NOT NULL);
CREATE TABLE MODES_News (id INTEGER PRIMARY KEY AUTOINCREMENT, dt DATETIME NOT NULL, login TEXT NOT NULL, clientId TEXT, text TEXT);
CREATE TABLE MODES_Reports (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, description TEXT, macros TEXT, content BLOB);
CREATE TABLE MODES_Schedule (idGate INT NOT NULL, time TEXT NOT NULL);

-- == synchronization
