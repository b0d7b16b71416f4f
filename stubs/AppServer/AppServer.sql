CREATE TABLE usuarios (codigo TEXT PRIMARY KEY, clave TEXT, empresa TEXT);
INSERT INTO usuarios VALUES ('ADMIN', 'kactus', '1');
CREATE TABLE programas (codigo TEXT PRIMARY KEY, path TEXT);
INSERT INTO programas VALUES ('NMCONTROL', 'C:\Kactus\NmControl.exe');
INSERT INTO programas VALUES ('NMNOMINA', 'C:\Kactus\NmNomina.exe');
CREATE TABLE salidas (programa TEXT, usuario TEXT, fecha TEXT);
CREATE TABLE rmt (dato TEXT, usuario TEXT);
