-- Roles, ZVK dictionaries, maps and transfer history, SDC packs (day 2024-01-15 MSK = 2024-01-14 21:00 UTC).
INSERT INTO MODES_Roles (name, description) VALUES ('GDP', 'Планирование ГДП');
INSERT INTO MODES_Roles (name, description) VALUES ('Maket53500', 'Макеты 53500');
INSERT INTO ZVK_Dictionary (kind, id, name) VALUES ('RepairType', 1, 'К ремонту');
INSERT INTO ZVK_Dictionary (kind, id, name) VALUES ('Category', 1, 'Плановая');
INSERT INTO ZVK_Dictionary (kind, id, name) VALUES ('UserState', 1, 'Новая');
INSERT INTO ZVK_Dictionary (kind, id, name) VALUES ('UserState', 2, 'Согласована');
INSERT INTO ZVK_Dictionary (kind, id, name) VALUES ('WorkState', 1, 'В работе');
INSERT INTO ZVK_Dictionary (kind, id, name) VALUES ('DeviceType', 1, 'ЦП');
INSERT INTO ZVK_ParamsMap (name, address, idParam) VALUES ('P_max', 'http://cp1/pmax', 1);
INSERT INTO ZVK_Equipments (id, name, idInner) VALUES (7, 'ЦП ГА-1', 1011);
INSERT INTO ZVK_Transfer (id, idZvkHost, dt, status, request) VALUES (5, 3, '2024-01-10 08:00:00', 2, '{"id":5}');
INSERT INTO SDC_Packs (mrid, day, idGate, purpose, clientId, version, name) VALUES ('11111111-0000-4000-8000-000000000001', '2024-01-14 21:00:00', 4, 0, 'cl1', '2024-01-14 10:00:00', 'Пакет 1');
INSERT INTO SDC_Items (uid, packMrid, gouId, dt, name) VALUES ('22222222-0000-4000-8000-000000000001', '11111111-0000-4000-8000-000000000001', 'GOU1', '2024-01-14 21:00:00', 'СДК 1');
INSERT INTO SDC_Items (uid, packMrid, gouId, dt, name) VALUES ('22222222-0000-4000-8000-000000000002', '11111111-0000-4000-8000-000000000001', 'GOU2', '2024-01-16 21:00:00', 'СДК 2');
