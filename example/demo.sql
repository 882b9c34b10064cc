-- Data of the demo server for the example program: one dispatch centre, its tasks and layers, one user.
INSERT INTO MODES_DbInfo (name, value) VALUES ('sqlUid', '7b1e4c90-3a52-4f0e-8d61-2c9a5e7f0d13');
INSERT INTO MODES_SyncZoneConfig (zone, config) VALUES (0, 'MSK;180;(UTC+03:00) Москва;MSK;MSK;;');
INSERT INTO MODES_CCAreas (idArea) VALUES (0);
INSERT INTO MODES_Tasks (id, name) VALUES (1, 'ГДП');
INSERT INTO MODES_Tasks (id, name) VALUES (3, 'ДНП');
INSERT INTO [dbo.MODES_Layers] (id, idArea, idTask, name, [offset], offsetLocal) VALUES (1, 0, 3, 'ДНП', -1980, -1800);
INSERT INTO [dbo.MODES_Layers] (id, idArea, idTask, name, [offset], offsetLocal) VALUES (2, 0, 1, 'ГДП утро', -420, -240);
INSERT INTO [dbo.MODES_Layers] (id, idArea, idTask, name, [offset], offsetLocal) VALUES (3, 0, 1, 'ГДП день', 600, 780);
INSERT INTO MODES_Users (idUser, login, name, description, passwordHash) VALUES (1, 'demo', 'Демо Д.Д.', 'Пользователь примера', '3345a578ab6869f76ea3cfaefc55c4cb');
INSERT INTO MODES_UserRoles (idUser, role) VALUES (1, 'GDP');
