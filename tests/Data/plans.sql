-- Plans of day D (2024-01-15 MSK = 2024-01-14 21:00 UTC) and power setting plans; goes after base.sql and model.sql.
INSERT INTO MODES_PlanFactors (id, name) VALUES (1, 'P'), (2, 'Pmin'), (3, 'Pmax');
INSERT INTO MODES_Plans (id, day, type, [inner], clientId, version) VALUES
 (1, '2024-01-14 21:00:00', 1, 1001, 'ST_A', '2024-01-14 10:00:00'),
 (2, '2024-01-14 21:00:00', 1, 1001, 'ST_A', '2024-01-14 12:00:00'),
 (3, '2024-01-14 21:00:00', 2, 1001, 'ST_A', '2024-01-14 15:00:00'),
 (4, '2024-01-14 21:00:00', 1, 1002, 'ST_B', '2024-01-14 11:00:00'),
 (5, '2024-01-15 21:00:00', 1, 1001, 'ST_A', '2024-01-15 10:00:00');
INSERT INTO MODES_PlanValues (idPlan, [inner], idFactor, point, value) VALUES
 (1, 1011, 1, 0, 90), (2, 1001, 1, 0, 190), (2, 1011, 1, 0, 95.3), (2, 1011, 1, 1, 96), (3, 1011, 1, 0, 70), (4, 1021, 1, 0, 50), (5, 1011, 1, 0, 99);
-- ГЭС-П (3001) and its unit (3011): hourly parameters, as the power plans need a parameter step
INSERT INTO MODES_Params (id, name, idValueType, xmlTag) VALUES (5, 'Pплан', 1, 'Pplan'), (6, 'Вкл', 2, 'On');
INSERT INTO MODES_ObjectTypes (id, name, description, infrangible) VALUES (3, 'ges', 'ГЭС', 1), (4, 'ga', 'Гидроагрегат', 0);
INSERT INTO MODES_ObjectTypeParams (id, idObjectType, idParam, isConst, dt1, dt2, ord, step) VALUES
 (11, 3, 4, 0, '2020-01-01 00:00:00', NULL, 1, 3600), (12, 4, 5, 0, '2020-01-01 00:00:00', NULL, 1, 3600), (13, 4, 6, 0, '2020-01-01 00:00:00', NULL, 2, 3600);
INSERT INTO MODES_ObjectTypeParamAreas (idObjectTypeParam, idArea) VALUES (11, 0), (12, 0), (13, 0);
INSERT INTO MODES_Objects ([inner], name, description, idObjectType, idArea, idOwner, ord, dt1, dt2) VALUES
 (3001, 'GES_P', 'ГЭС-П', 3, 0, NULL, 4, '2020-01-01 00:00:00', NULL), (3011, '1', 'ГА-1', 4, 0, 3001, 1, '2020-01-01 00:00:00', NULL);
INSERT INTO MODES_UserStations (idUser, [inner]) VALUES (1, 3001);
-- a layer of task 2 (ОУ), the first of the day: it is the current layer of days to come
INSERT INTO [dbo.MODES_Layers] (id, idArea, idTask, name, [offset], offsetLocal) VALUES (5, 0, 2, 'ОУ', -4500, -4320);
-- state of ГЭС-П on day D, layer 2: Ремонт (1) until 08:00 MSK, then Работа (0) until 10:00
INSERT INTO MODES_VarVal (idObject, idParam, dt, point, idLayer, idSource, value) VALUES
 (3001, 4, '2024-01-14 21:00:00', 6, 2, 0, 1), (3001, 4, '2024-01-14 21:00:00', 7, 2, 0, 1),
 (3001, 4, '2024-01-14 21:00:00', 8, 2, 0, 0), (3001, 4, '2024-01-14 21:00:00', 9, 2, 0, 0);
-- plans 1 and 2 apply while ГЭС-П works (state 0) up to 2 h and from 2 h; plan 3 makes the calculation fail
INSERT INTO MODES_PowerPlans (id, mainObj, comment, ord, stateControlFrom, stateControlTo, stateDescription, valueParamsStep, type, analyzeParam) VALUES
 (1, 3001, 'Пуск', 1, 0, 120, 'Работа до 2 ч', 60, 0, 4),
 (2, 3001, NULL, 2, 120, NULL, 'Работа от 2 ч', 60, 1, 4),
 (3, 3011, 'Сбой', 1, 0, NULL, NULL, 60, 0, 6);
INSERT INTO MODES_PowerPlanAnalyzeValues (idPlan, value) VALUES (1, 0), (2, 0), (3, 1);
INSERT INTO MODES_PowerPlanValues (idPlan, [inner], idParam, time, value) VALUES
 (1, 3001, 4, 0, 0), (1, 3011, 5, 0, 100), (1, 3011, 5, 60, 160), (1, 3011, 6, 0, 0), (1, 3011, 6, 60, 1),
 (2, 3011, 5, 0, 200), (2, 3011, 5, 60, 260), (2, 3011, 6, 0, 0), (2, 3011, 6, 60, 1),
 (3, 3011, 5, 0, -999);
