-- Schema of the Modes databases (SQLite): the local cache that ManagerLocalCash keeps and the
-- server's own database. One statement per ';' at the end of a line.

-- == connection, users, layers, tasks, options (local cache and server)

-- == model: metadata, equipment, values

-- == makets and originals

-- == modules

-- == plans and power plans

-- == users' rights, ZVK, SDC, business processes

-- == gateway, events, export, news, reports, schedule

-- == synchronization
