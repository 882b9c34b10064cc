-- Makets on the server for day D of model.sql (2024-01-14 21:00 UTC): a sent maket 53500 of ST_A and a maket
-- of offline work linked to it (kind 1), with one value of unit 1011.
INSERT INTO MODES_Makets (mrid, kind, dtTarget, idArea, idTask, idLayer, state, sender, comment, dtCreated) VALUES ('6f0a3c1e-1111-4a00-8000-000000000001', 0, '2024-01-14 21:00:00', 0, 1, 3, 1, 'ST_A', 'Макет 53500', '2024-01-14 10:00:00');
INSERT INTO MODES_MaketObjects (maketMrid, idObject, infrangible) VALUES ('6f0a3c1e-1111-4a00-8000-000000000001', 1001, 1);
INSERT INTO MODES_Makets (mrid, kind, dtTarget, idArea, idTask, idLayer, state, sender, comment, dtCreated, crossMrid) VALUES ('6f0a3c1e-1111-4a00-8000-000000000002', 1, '2024-01-14 21:00:00', 0, 1, 3, 0, 'Тестов Т.Т. Слой: ГДП 2', 'Станции: Станция А', '2024-01-14 11:00:00', '6f0a3c1e-1111-4a00-8000-000000000001');
INSERT INTO MODES_MaketObjects (maketMrid, idObject, infrangible) VALUES ('6f0a3c1e-1111-4a00-8000-000000000002', 1001, 1);
INSERT INTO MODES_MaketObjects (maketMrid, idObject, infrangible) VALUES ('6f0a3c1e-1111-4a00-8000-000000000002', 1011, 0);
INSERT INTO MODES_MaketValues (maketMrid, idObject, idParam, point, idSource, value) VALUES ('6f0a3c1e-1111-4a00-8000-000000000002', 1011, 1, 3, 2, 55);
