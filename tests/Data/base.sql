-- The server's base data: database id, time zones, dispatch centre, tasks, layers, options, users and rights.
INSERT INTO MODES_DbInfo (name, value) VALUES ('sqlUid', '5d0c8a43-2f6e-4a31-9b7c-0e8f3d6a1b20');
INSERT INTO MODES_SyncZoneConfig (zone, config) VALUES (0, 'MSK;180;(UTC+03:00) Москва;MSK;MSK;;');
INSERT INTO MODES_SyncZoneConfig (zone, config) VALUES (1, 'YEKT;300;(UTC+05:00) Екатеринбург;YEKT;YEKT;;');
INSERT INTO MODES_CCAreas (idArea) VALUES (0);
INSERT INTO MODES_Tasks (id, name) VALUES (1, 'ГДП');
INSERT INTO MODES_Tasks (id, name) VALUES (3, 'ДНП');
-- offsets: minutes from the start of the planning day (system time, UTC) when the layer closes
INSERT INTO [dbo.MODES_Layers] (id, idArea, idTask, name, [offset], offsetLocal) VALUES (1, 0, 3, 'ДНП', -1980, -1800);
INSERT INTO [dbo.MODES_Layers] (id, idArea, idTask, name, [offset], offsetLocal) VALUES (2, 0, 1, 'ГДП 1', -420, -240);
INSERT INTO [dbo.MODES_Layers] (id, idArea, idTask, name, [offset], offsetLocal) VALUES (3, 0, 1, 'ГДП 2', 600, 780);
INSERT INTO [dbo.MODES_Layers] (id, idArea, idTask, name, [offset], offsetLocal) VALUES (4, 1, 1, 'ГДП ОЭС', -300, 0);
INSERT INTO MODES_Options (name, value) VALUES ('CurentStation', '-1');
INSERT INTO MODES_Users (idUser, login, name, description, passwordHash, userUid) VALUES (1, 'tester', 'Тестов Т.Т.', 'Диспетчер', '09433e1853385270b51511571e35eeca', '0a1b2c3d-0000-4000-8000-000000000001');
INSERT INTO MODES_Users (idUser, login, name, description, passwordHash, userUid) VALUES (2, '{oslogin}', 'Пользователь ОС', 'Вход по учетной записи', NULL, '0a1b2c3d-0000-4000-8000-000000000002');
INSERT INTO MODES_UserRoles (idUser, role) VALUES (1, 'GDP');
INSERT INTO MODES_UserRoles (idUser, role) VALUES (1, 'Maket53500');
INSERT INTO MODES_UserRoles (idUser, role) VALUES (1, 'Acceptor');
INSERT INTO MODES_UserRoles (idUser, role) VALUES (2, 'GDP');
INSERT INTO MODES_UserStations (idUser, [inner]) VALUES (1, 1001);
INSERT INTO MODES_UserStations (idUser, [inner]) VALUES (1, 1002);
INSERT INTO MODES_UserStations (idUser, [inner]) VALUES (2, 1001);
