-- PlatinumView base database script (schema version 24, the version PlatinumDataConnection requires).
-- Run statement by statement by PlatinumDataConnection.executeDatabaseScript at first start and on every
-- restore: a statement ends with ';' (a function body with 'plpgsql;'), lines starting with '--' are skipped.
-- Later changes made from the pages are journaled in PlatinumAPRDataScript.sql and replayed after this script.

-- A setting id is unique over SETTING and every table inheriting it (triggers at the end). It comes first:
-- the script runner joins a statement with a following function body into one command.
CREATE OR REPLACE FUNCTION CheckPKSetting() RETURNS trigger AS $$
BEGIN
IF EXISTS (SELECT 1 FROM SETTING WHERE idSetting = NEW.idSetting) THEN
RAISE EXCEPTION 'setting id % already exists', NEW.idSetting;
END IF;
RETURN NEW;
END;
$$ LANGUAGE plpgsql;

CREATE TABLE VERSION (
idVersion INT NOT NULL,
CONSTRAINT pk_version PRIMARY KEY (idVersion));
INSERT INTO VERSION VALUES ('24');

-- Languages and units
CREATE TABLE LANGUAGE (
idLanguage VARCHAR(30) NOT NULL,
name VARCHAR(100),
resourceID VARCHAR(100),
CONSTRAINT pk_language PRIMARY KEY (idLanguage));
INSERT INTO LANGUAGE VALUES ('EN', 'English', null);
INSERT INTO LANGUAGE VALUES ('FR', 'Francais', null);
INSERT INTO LANGUAGE VALUES ('IT', 'Italiano', null);
INSERT INTO LANGUAGE VALUES ('RU', 'Russian', null);
INSERT INTO LANGUAGE VALUES ('ES', 'Spanish', null);

CREATE TABLE UNIT (
idUnit VARCHAR(30) NOT NULL,
CONSTRAINT pk_unit PRIMARY KEY (idUnit));
INSERT INTO UNIT VALUES ('mm');
INSERT INTO UNIT VALUES ('°');
INSERT INTO UNIT VALUES ('kV');
INSERT INTO UNIT VALUES ('mA');
INSERT INTO UNIT VALUES ('ms');

-- Lookup lists (PlatinumIDs and the generator defaults hold the same codes)
CREATE TABLE BODY_PART (idBodyPart VARCHAR(30) NOT NULL, CONSTRAINT pk_bodyPart PRIMARY KEY (idBodyPart));
INSERT INTO BODY_PART VALUES ('SPINE');
INSERT INTO BODY_PART VALUES ('ABDOMEN');
INSERT INTO BODY_PART VALUES ('CRANE');
INSERT INTO BODY_PART VALUES ('THORAX');
INSERT INTO BODY_PART VALUES ('PELVIS');
INSERT INTO BODY_PART VALUES ('LEGS');
INSERT INTO BODY_PART VALUES ('ARMS');

CREATE TABLE LATERALITY (idLaterality VARCHAR(30) NOT NULL, CONSTRAINT pk_laterality PRIMARY KEY (idLaterality));
INSERT INTO LATERALITY VALUES ('R');
INSERT INTO LATERALITY VALUES ('L');
INSERT INTO LATERALITY VALUES ('U');
INSERT INTO LATERALITY VALUES ('B');

CREATE TABLE PATIENT_POSITION (idPatientPosition VARCHAR(30) NOT NULL, CONSTRAINT pk_patientPosition PRIMARY KEY (idPatientPosition));
INSERT INTO PATIENT_POSITION VALUES ('HFP');
INSERT INTO PATIENT_POSITION VALUES ('HFDR');
INSERT INTO PATIENT_POSITION VALUES ('FFDR');
INSERT INTO PATIENT_POSITION VALUES ('FFP');
INSERT INTO PATIENT_POSITION VALUES ('HFS');
INSERT INTO PATIENT_POSITION VALUES ('HFDL');
INSERT INTO PATIENT_POSITION VALUES ('FFDL');
INSERT INTO PATIENT_POSITION VALUES ('FFS');

CREATE TABLE VIEW_POSITION (idViewPosition VARCHAR(30) NOT NULL, CONSTRAINT pk_viewPosition PRIMARY KEY (idViewPosition));
INSERT INTO VIEW_POSITION VALUES ('AP');
INSERT INTO VIEW_POSITION VALUES ('PA');
INSERT INTO VIEW_POSITION VALUES ('LL');
INSERT INTO VIEW_POSITION VALUES ('RL');
INSERT INTO VIEW_POSITION VALUES ('RLD');
INSERT INTO VIEW_POSITION VALUES ('LLD');
INSERT INTO VIEW_POSITION VALUES ('RLO');
INSERT INTO VIEW_POSITION VALUES ('LLO');

CREATE TABLE PATIENT_TYPE (idPatientType VARCHAR(30) NOT NULL, CONSTRAINT pk_patientType PRIMARY KEY (idPatientType));
INSERT INTO PATIENT_TYPE VALUES ('BABY');
INSERT INTO PATIENT_TYPE VALUES ('THIN');
INSERT INTO PATIENT_TYPE VALUES ('NORMAL');
INSERT INTO PATIENT_TYPE VALUES ('FAT');

CREATE TABLE FOCAL_SPOT (idFocalSpot VARCHAR(30) NOT NULL, CONSTRAINT pk_focalSpot PRIMARY KEY (idFocalSpot));
INSERT INTO FOCAL_SPOT VALUES ('LARGE');
INSERT INTO FOCAL_SPOT VALUES ('SMALL');
INSERT INTO FOCAL_SPOT VALUES ('MICRO');

CREATE TABLE FILM_SCREEN (idFilmScreen VARCHAR(30) NOT NULL, CONSTRAINT pk_filmScreen PRIMARY KEY (idFilmScreen));
INSERT INTO FILM_SCREEN VALUES ('FS_1');
INSERT INTO FILM_SCREEN VALUES ('FS_2');
INSERT INTO FILM_SCREEN VALUES ('FS_3');

CREATE TABLE EXPOSURE_TECHNIQUE (idExposureTechnique VARCHAR(30) NOT NULL, CONSTRAINT pk_exposureTechnique PRIMARY KEY (idExposureTechnique));
INSERT INTO EXPOSURE_TECHNIQUE VALUES ('MAMS');
INSERT INTO EXPOSURE_TECHNIQUE VALUES ('MAS');
INSERT INTO EXPOSURE_TECHNIQUE VALUES ('AEC_OD');
INSERT INTO EXPOSURE_TECHNIQUE VALUES ('AEC_ODMA');

CREATE TABLE SCOPY_MODE (idScopyMode VARCHAR(30) NOT NULL, CONSTRAINT pk_scopyMode PRIMARY KEY (idScopyMode));
INSERT INTO SCOPY_MODE VALUES ('OFF');
INSERT INTO SCOPY_MODE VALUES ('CONT');
INSERT INTO SCOPY_MODE VALUES ('HLCONT');
INSERT INTO SCOPY_MODE VALUES ('PULSE');
INSERT INTO SCOPY_MODE VALUES ('HLPULSE');

CREATE TABLE SCOPY_ABS (idScopyABS VARCHAR(30) NOT NULL, CONSTRAINT pk_scopyABS PRIMARY KEY (idScopyABS));
INSERT INTO SCOPY_ABS VALUES ('OFF');
INSERT INTO SCOPY_ABS VALUES ('ON_KV');
INSERT INTO SCOPY_ABS VALUES ('ON_KVMA');

CREATE TABLE MAGNIFICATION (idMagnification VARCHAR(30) NOT NULL, CONSTRAINT pk_magnification PRIMARY KEY (idMagnification));
INSERT INTO MAGNIFICATION VALUES ('Nominal');
INSERT INTO MAGNIFICATION VALUES ('1');
INSERT INTO MAGNIFICATION VALUES ('2');
INSERT INTO MAGNIFICATION VALUES ('3');

CREATE TABLE CURVE (idCurve VARCHAR(30) NOT NULL, CONSTRAINT pk_curve PRIMARY KEY (idCurve));
INSERT INTO CURVE VALUES ('0');
INSERT INTO CURVE VALUES ('1');
INSERT INTO CURVE VALUES ('2');
INSERT INTO CURVE VALUES ('3');

CREATE TABLE DOSE (idDose VARCHAR(30) NOT NULL, CONSTRAINT pk_dose PRIMARY KEY (idDose));
INSERT INTO DOSE VALUES ('0');
INSERT INTO DOSE VALUES ('1');
INSERT INTO DOSE VALUES ('2');
INSERT INTO DOSE VALUES ('3');

CREATE TABLE COL_FILTER (idColFilter INT NOT NULL, CONSTRAINT pk_colFilter PRIMARY KEY (idColFilter));
INSERT INTO COL_FILTER VALUES ('1');
INSERT INTO COL_FILTER VALUES ('2');
INSERT INTO COL_FILTER VALUES ('3');
INSERT INTO COL_FILTER VALUES ('4');

CREATE TABLE TABLE_MODE (idTableMode VARCHAR(30) NOT NULL, CONSTRAINT pk_table_mode PRIMARY KEY (idTableMode));
INSERT INTO TABLE_MODE VALUES ('radio');
INSERT INTO TABLE_MODE VALUES ('stitching');
INSERT INTO TABLE_MODE VALUES ('tomography');
INSERT INTO TABLE_MODE VALUES ('suspension');
INSERT INTO TABLE_MODE VALUES ('direct');
INSERT INTO TABLE_MODE VALUES ('urology');
INSERT INTO TABLE_MODE VALUES ('tomosynthesis');

CREATE TABLE IMAGER (idImager VARCHAR(30) NOT NULL, CONSTRAINT pk_imager PRIMARY KEY (idImager));
INSERT INTO IMAGER VALUES ('base');
INSERT INTO IMAGER VALUES ('flash');
INSERT INTO IMAGER VALUES ('eol');

-- Translations of the lookup lists
CREATE TABLE TRAD_BODY_PART (fk_idLanguage VARCHAR(30) NOT NULL, fk_idBodyPart VARCHAR(30) NOT NULL, name VARCHAR(100),
CONSTRAINT pk_tradBodyPart PRIMARY KEY (fk_idLanguage, fk_idBodyPart),
CONSTRAINT fk_idLanguage FOREIGN KEY (fk_idLanguage) REFERENCES LANGUAGE(idLanguage),
CONSTRAINT fk_idBodyPart FOREIGN KEY (fk_idBodyPart) REFERENCES BODY_PART(idBodyPart));
CREATE TABLE TRAD_PATIENT_POSITION (fk_idLanguage VARCHAR(30) NOT NULL, fk_idPatientPosition VARCHAR(30) NOT NULL, name VARCHAR(100),
CONSTRAINT pk_tradPatientPosition PRIMARY KEY (fk_idLanguage, fk_idPatientPosition),
CONSTRAINT fk_idLanguage FOREIGN KEY (fk_idLanguage) REFERENCES LANGUAGE(idLanguage),
CONSTRAINT fk_idPatientPosition FOREIGN KEY (fk_idPatientPosition) REFERENCES PATIENT_POSITION(idPatientPosition));
CREATE TABLE TRAD_VIEW_POSITION (fk_idLanguage VARCHAR(30) NOT NULL, fk_idViewPosition VARCHAR(30) NOT NULL, name VARCHAR(100),
CONSTRAINT pk_tradViewPosition PRIMARY KEY (fk_idLanguage, fk_idViewPosition),
CONSTRAINT fk_idLanguage FOREIGN KEY (fk_idLanguage) REFERENCES LANGUAGE(idLanguage),
CONSTRAINT fk_idViewPosition FOREIGN KEY (fk_idViewPosition) REFERENCES VIEW_POSITION(idViewPosition));
CREATE TABLE TRAD_LATERALITY (fk_idLanguage VARCHAR(30) NOT NULL, fk_idLaterality VARCHAR(30) NOT NULL, name VARCHAR(100),
CONSTRAINT pk_tradLaterality PRIMARY KEY (fk_idLanguage, fk_idLaterality),
CONSTRAINT fk_idLanguage FOREIGN KEY (fk_idLanguage) REFERENCES LANGUAGE(idLanguage),
CONSTRAINT fk_idLaterality FOREIGN KEY (fk_idLaterality) REFERENCES LATERALITY(idLaterality));
INSERT INTO TRAD_BODY_PART VALUES ('FR', 'SPINE', 'Rachis');
INSERT INTO TRAD_BODY_PART VALUES ('FR', 'ABDOMEN', 'Abdomen');
INSERT INTO TRAD_BODY_PART VALUES ('FR', 'CRANE', 'Crane');
INSERT INTO TRAD_BODY_PART VALUES ('FR', 'THORAX', 'Thorax');
INSERT INTO TRAD_BODY_PART VALUES ('FR', 'PELVIS', 'Pelvis');
INSERT INTO TRAD_BODY_PART VALUES ('FR', 'LEGS', 'Membres inf.');
INSERT INTO TRAD_BODY_PART VALUES ('FR', 'ARMS', 'Membres sup.');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('FR', 'HFP', 'Tête d abord - Sur le ventre');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('FR', 'HFDR', 'Tête d abord - Décubitus droit');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('FR', 'FFDR', 'Pieds d abord - Décubitus droit');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('FR', 'FFP', 'Pieds d abord - Sur le ventre');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('FR', 'HFS', 'Tête d abord - Sur le dos');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('FR', 'HFDL', 'Tête d abord - Décubitus gauche');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('FR', 'FFDL', 'Pieds d abord - Décubitus gauche');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('FR', 'FFS', 'Pieds d abord - Sur le dos');
INSERT INTO TRAD_VIEW_POSITION VALUES ('FR', 'AP', 'Antéro - Postérieur');
INSERT INTO TRAD_VIEW_POSITION VALUES ('FR', 'PA', 'Postéro - Antérieur');
INSERT INTO TRAD_VIEW_POSITION VALUES ('FR', 'LL', 'Latéral gauche');
INSERT INTO TRAD_VIEW_POSITION VALUES ('FR', 'RL', 'Latéral droit');
INSERT INTO TRAD_VIEW_POSITION VALUES ('FR', 'RLD', 'Décubitus latéral droit');
INSERT INTO TRAD_VIEW_POSITION VALUES ('FR', 'LLD', 'Décubitus latéral gauche');
INSERT INTO TRAD_VIEW_POSITION VALUES ('FR', 'RLO', 'Latéral droit oblique');
INSERT INTO TRAD_VIEW_POSITION VALUES ('FR', 'LLO', 'Latéral gauche oblique');
INSERT INTO TRAD_LATERALITY VALUES ('FR', 'R', 'Droite');
INSERT INTO TRAD_LATERALITY VALUES ('FR', 'L', 'Gauche');
INSERT INTO TRAD_LATERALITY VALUES ('FR', 'U', 'Ni droite, ni gauche');
INSERT INTO TRAD_LATERALITY VALUES ('FR', 'B', 'Droite et gauche');
INSERT INTO TRAD_BODY_PART VALUES ('IT', 'SPINE', 'Colonna');
INSERT INTO TRAD_BODY_PART VALUES ('IT', 'ABDOMEN', 'Addome');
INSERT INTO TRAD_BODY_PART VALUES ('IT', 'CRANE', 'Cranio');
INSERT INTO TRAD_BODY_PART VALUES ('IT', 'THORAX', 'Torace');
INSERT INTO TRAD_BODY_PART VALUES ('IT', 'PELVIS', 'Pelvi');
INSERT INTO TRAD_BODY_PART VALUES ('IT', 'LEGS', 'Gambe');
INSERT INTO TRAD_BODY_PART VALUES ('IT', 'ARMS', 'Braccia');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('IT', 'HFP', 'Testa avanti-prono');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('IT', 'HFDR', 'Testa avanti-decubito destro');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('IT', 'FFDR', 'Piedi avanti-decubito destro');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('IT', 'FFP', 'Piedi avanti-prono');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('IT', 'HFS', 'Testa avanti-supino');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('IT', 'HFDL', 'Testa avanti-decubito sinistro');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('IT', 'FFDL', 'Piedi avanti-decubito sinistro');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('IT', 'FFS', 'Piedi avanti-supino');
INSERT INTO TRAD_VIEW_POSITION VALUES ('IT', 'AP', 'Anteriore / Posteriore');
INSERT INTO TRAD_VIEW_POSITION VALUES ('IT', 'PA', 'Posteriore / Anteriore');
INSERT INTO TRAD_VIEW_POSITION VALUES ('IT', 'LL', 'Laterale sinistra');
INSERT INTO TRAD_VIEW_POSITION VALUES ('IT', 'RL', 'Laterale destra');
INSERT INTO TRAD_VIEW_POSITION VALUES ('IT', 'RLD', 'Laterale destra decubitus');
INSERT INTO TRAD_VIEW_POSITION VALUES ('IT', 'LLD', 'Laterale sinistra decubitus');
INSERT INTO TRAD_VIEW_POSITION VALUES ('IT', 'RLO', 'Laterale destra obliquo');
INSERT INTO TRAD_VIEW_POSITION VALUES ('IT', 'LLO', 'Laterale sinistra obliquo');
INSERT INTO TRAD_LATERALITY VALUES ('IT', 'R', 'Destra');
INSERT INTO TRAD_LATERALITY VALUES ('IT', 'L', 'Sinistra');
INSERT INTO TRAD_LATERALITY VALUES ('IT', 'U', 'Non accoppiato');
INSERT INTO TRAD_LATERALITY VALUES ('IT', 'B', 'Sinistra e destra insieme');
INSERT INTO TRAD_BODY_PART VALUES ('RU', 'SPINE', 'Позвоночник');
INSERT INTO TRAD_BODY_PART VALUES ('RU', 'ABDOMEN', 'Брюшная полость');
INSERT INTO TRAD_BODY_PART VALUES ('RU', 'CRANE', 'Шея');
INSERT INTO TRAD_BODY_PART VALUES ('RU', 'THORAX', 'Грудная клетка');
INSERT INTO TRAD_BODY_PART VALUES ('RU', 'PELVIS', 'Таз');
INSERT INTO TRAD_BODY_PART VALUES ('RU', 'LEGS', 'Ноги');
INSERT INTO TRAD_BODY_PART VALUES ('RU', 'ARMS', 'Руки');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('RU', 'HFP', 'Головой вперед – лицом вниз');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('RU', 'HFDR', 'Головой вперед – лежачее положение справа');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('RU', 'FFDR', 'Ноги вперед - лежачее положение справа');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('RU', 'FFP', 'Ноги вперед- лицом вниз');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('RU', 'HFS', 'Головой вперед - на спине');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('RU', 'HFDL', 'Головой вперед - лежачее положение слева');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('RU', 'FFDL', 'Ноги вперед - лежачее положение слева');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('RU', 'FFS', 'Ноги вперед - на спине');
INSERT INTO TRAD_VIEW_POSITION VALUES ('RU', 'AP', 'Передний / Задний');
INSERT INTO TRAD_VIEW_POSITION VALUES ('RU', 'PA', 'Задний / Передний');
INSERT INTO TRAD_VIEW_POSITION VALUES ('RU', 'LL', 'Левый бок');
INSERT INTO TRAD_VIEW_POSITION VALUES ('RU', 'RL', 'Правый бок');
INSERT INTO TRAD_VIEW_POSITION VALUES ('RU', 'RLD', 'Положение лежа на правом боку');
INSERT INTO TRAD_VIEW_POSITION VALUES ('RU', 'LLD', 'Положение лежа на левом боку');
INSERT INTO TRAD_VIEW_POSITION VALUES ('RU', 'RLO', 'Под углом на правом боку');
INSERT INTO TRAD_VIEW_POSITION VALUES ('RU', 'LLO', 'Под углом на левом боку');
INSERT INTO TRAD_LATERALITY VALUES ('RU', 'R', 'Правый');
INSERT INTO TRAD_LATERALITY VALUES ('RU', 'L', 'Левый');
INSERT INTO TRAD_LATERALITY VALUES ('RU', 'U', 'Непарный');
INSERT INTO TRAD_LATERALITY VALUES ('RU', 'B', 'И левый, и правый');
INSERT INTO TRAD_BODY_PART VALUES ('ES', 'SPINE', 'Columna');
INSERT INTO TRAD_BODY_PART VALUES ('ES', 'ABDOMEN', 'Abdomen');
INSERT INTO TRAD_BODY_PART VALUES ('ES', 'CRANE', 'Craneo');
INSERT INTO TRAD_BODY_PART VALUES ('ES', 'THORAX', 'Torax');
INSERT INTO TRAD_BODY_PART VALUES ('ES', 'PELVIS', 'Pelvis');
INSERT INTO TRAD_BODY_PART VALUES ('ES', 'LEGS', 'Piernas');
INSERT INTO TRAD_BODY_PART VALUES ('ES', 'ARMS', 'Brazos');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('ES', 'HFP', 'Cabeza primero-prono');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('ES', 'HFDR', 'Cabeza primero-decubito derecha');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('ES', 'FFDR', 'Pies primero-decubito right');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('ES', 'FFP', 'Pies primero-prono');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('ES', 'HFS', 'Cabeza primero-supino');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('ES', 'HFDL', 'Cabeza primero-decubito izquierda');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('ES', 'FFDL', 'Pies primero-decubito izquierda');
INSERT INTO TRAD_PATIENT_POSITION VALUES ('ES', 'FFS', 'Pies primero-supino');
INSERT INTO TRAD_VIEW_POSITION VALUES ('ES', 'AP', 'Anterior / Posterior');
INSERT INTO TRAD_VIEW_POSITION VALUES ('ES', 'PA', 'Posterior / Anterior');
INSERT INTO TRAD_VIEW_POSITION VALUES ('ES', 'LL', 'Lateral izquierda');
INSERT INTO TRAD_VIEW_POSITION VALUES ('ES', 'RL', 'Lateral derecha');
INSERT INTO TRAD_VIEW_POSITION VALUES ('ES', 'RLD', 'Lateral derecha decubito');
INSERT INTO TRAD_VIEW_POSITION VALUES ('ES', 'LLD', 'Lateral izquierda decubitos');
INSERT INTO TRAD_VIEW_POSITION VALUES ('ES', 'RLO', 'Lateral oblicua derecha');
INSERT INTO TRAD_VIEW_POSITION VALUES ('ES', 'LLO', 'Lateral oblique izquierda');
INSERT INTO TRAD_LATERALITY VALUES ('ES', 'R', 'Derecha');
INSERT INTO TRAD_LATERALITY VALUES ('ES', 'L', 'Izquierda');
INSERT INTO TRAD_LATERALITY VALUES ('ES', 'U', 'Desparejado');
INSERT INTO TRAD_LATERALITY VALUES ('ES', 'B', 'Ambos izquierda y derecha');

-- Workstations (gene id + table mode) and the detectors each one serves
CREATE TABLE WORKSTATION (
resourceID VARCHAR(100),
geneID VARCHAR(30) NOT NULL,
fk_idTableMode VARCHAR(30) NOT NULL,
CONSTRAINT pk_workstation PRIMARY KEY (geneID, fk_idTableMode),
CONSTRAINT fk_idTableMode FOREIGN KEY (fk_idTableMode) REFERENCES TABLE_MODE(idTableMode));

CREATE TABLE IMAGER_EXAMS (
fk_idTableMode VARCHAR(30),
fk_geneID VARCHAR(30),
fk_idImager VARCHAR(30),
CONSTRAINT pk_imager_exams PRIMARY KEY (fk_idTableMode, fk_geneID, fk_idImager),
CONSTRAINT fk_workstation FOREIGN KEY (fk_idTableMode, fk_geneID) REFERENCES WORKSTATION(fk_idTableMode, geneID),
CONSTRAINT fk_imager FOREIGN KEY (fk_idImager) REFERENCES IMAGER(idImager));

-- The default workstation: gene 1, radiography, base detector
INSERT INTO WORKSTATION (resourceID, geneID, fk_idTableMode) VALUES ('normalWorkstation', '1', 'radio');
INSERT INTO IMAGER_EXAMS (fk_idTableMode, fk_geneID, fk_idImager) VALUES ('radio', '1', 'base');

-- Table presets
CREATE TABLE TABLE_SETTING (
idTableSetting INT NOT NULL,
resourceID VARCHAR(100),
crossVal REAL, longVal REAL,
panelIOVal REAL, panelHFVal REAL, lifterVal REAL, SFDVal REAL, focalVal REAL, tiltingVal REAL, tubeIncidenceVal REAL,
directMode BOOLEAN,
nbShotsPerFilm INT,
fk_idDistanceUnit VARCHAR(30), fk_idAngleUnit VARCHAR(30),
isPositionVisible BOOLEAN NOT NULL DEFAULT FALSE,
columnval REAL DEFAULT '0',
sidval REAL,
fk_idColFilter INT DEFAULT null,
CONSTRAINT pk_tableSetting PRIMARY KEY (idTableSetting),
CONSTRAINT fk_idDistanceUnit FOREIGN KEY (fk_idDistanceUnit) REFERENCES UNIT(idUnit),
CONSTRAINT fk_idAngleUnit FOREIGN KEY (fk_idAngleUnit) REFERENCES UNIT(idUnit),
CONSTRAINT fk_idColFilter FOREIGN KEY (fk_idColFilter) REFERENCES COL_FILTER(idColFilter));

CREATE TABLE TRAD_TABLE_SETTING (
fk_idLanguage VARCHAR(30) NOT NULL,
fk_idTableSetting INT NOT NULL,
name VARCHAR(100),
CONSTRAINT pk_tradTableSetting PRIMARY KEY (fk_idLanguage, fk_idTableSetting),
CONSTRAINT fk_idLanguage FOREIGN KEY (fk_idLanguage) REFERENCES LANGUAGE(idLanguage),
CONSTRAINT fk_idTableSetting FOREIGN KEY (fk_idTableSetting) REFERENCES TABLE_SETTING(idTableSetting));

-- Protocols (generator APR) and procedures
CREATE TABLE PROTOCOL (
idProtocol INT NOT NULL,
fk_idBodyPart VARCHAR(30),
fk_idLaterality VARCHAR(30),
fk_idTableMode VARCHAR(30),
fk_idImager VARCHAR(30),
fk_geneID VARCHAR(30),
CONSTRAINT pk_protocol PRIMARY KEY (idProtocol),
CONSTRAINT fk_idLaterality FOREIGN KEY (fk_idLaterality) REFERENCES LATERALITY(idLaterality),
CONSTRAINT fk_idWorkstation FOREIGN KEY (fk_geneID, fk_idTableMode, fk_idImager) REFERENCES IMAGER_EXAMS(fk_geneID, fk_idTableMode, fk_idImager));

CREATE TABLE TRAD_PROTOCOL (
fk_idLanguage VARCHAR(30) NOT NULL,
fk_idProtocol INT NOT NULL,
name VARCHAR(100),
CONSTRAINT pk_tradProtocol PRIMARY KEY (fk_idLanguage, fk_idProtocol),
CONSTRAINT fk_idLanguage FOREIGN KEY (fk_idLanguage) REFERENCES LANGUAGE(idLanguage),
CONSTRAINT fk_idProtocol FOREIGN KEY (fk_idProtocol) REFERENCES PROTOCOL(idProtocol));

CREATE TABLE PROCEDURE (
idProcedure INT NOT NULL,
fk_bodyPart VARCHAR(30),
feet_to_head BOOLEAN,
fk_geneID VARCHAR(30),
fk_idTableMode VARCHAR(30),
fk_idImager VARCHAR(30),
CONSTRAINT pk_procedure PRIMARY KEY (idProcedure),
CONSTRAINT fk_bodyPart FOREIGN KEY (fk_bodyPart) REFERENCES BODY_PART(idBodyPart),
CONSTRAINT fk_idWorkstation FOREIGN KEY (fk_geneID, fk_idTableMode, fk_idImager) REFERENCES IMAGER_EXAMS(fk_geneID, fk_idTableMode, fk_idImager));

CREATE TABLE TRAD_PROCEDURE (
fk_idLanguage VARCHAR(30) NOT NULL,
fk_idProcedure INT NOT NULL,
name VARCHAR(100),
CONSTRAINT pk_tradProcedure PRIMARY KEY (fk_idLanguage, fk_idProcedure),
CONSTRAINT fk_idLanguage FOREIGN KEY (fk_idLanguage) REFERENCES LANGUAGE(idLanguage),
CONSTRAINT fk_idProcedure FOREIGN KEY (fk_idProcedure) REFERENCES PROCEDURE(idProcedure));

CREATE TABLE CORRESPONDS (
fk_idProcedure INT NOT NULL,
fk_idProtocol INT NOT NULL,
sequenceorder INTEGER,
CONSTRAINT fk_idProcedure FOREIGN KEY (fk_idProcedure) REFERENCES PROCEDURE(idProcedure),
CONSTRAINT fk_idProtocol FOREIGN KEY (fk_idProtocol) REFERENCES PROTOCOL(idProtocol));

-- Settings: one row per patient size of a protocol; scopy and tomography settings inherit SETTING
CREATE TABLE SETTING (
idSetting INT NOT NULL,
tensionVal REAL,
intensityVal REAL,
aecLock BOOLEAN,
opacityDensity REAL,
exposureTime REAL,
leftAECEnabled BOOLEAN,
centerAECEnabled BOOLEAN,
rightAECEnabled BOOLEAN,
fk_idViewPosition VARCHAR(30),
fk_idPatientPosition VARCHAR(30),
fk_idFocalSpot VARCHAR(30),
fk_idPatientType VARCHAR(30),
fk_idProtocol INT,
fk_idTensionUnit VARCHAR(30),
fk_idIntensityUnit VARCHAR(30),
fk_idExposureTechnique VARCHAR(30),
fk_idFilmScreen VARCHAR(30),
fk_idTimeUnit VARCHAR(30),
fk_idTableSetting INT,
crossval REAL DEFAULT '43',
longval REAL DEFAULT '43',
gridNeeded BOOLEAN DEFAULT 'False',
fk_idDistanceUnit VARCHAR(30) DEFAULT 'mm',
masval REAL NOT NULL DEFAULT '0',
fk_idColFilter INT DEFAULT '1',
irisval REAL,
collimatorAutoMode BOOLEAN NOT NULL DEFAULT 'false',
scanAngle REAL DEFAULT null,
scanLength REAL DEFAULT null,
scanInterval REAL DEFAULT null,
nbScan REAL DEFAULT null,
initialTOD REAL DEFAULT null,
tomofocal REAL DEFAULT 1150,
CONSTRAINT pk_setting PRIMARY KEY (idSetting),
CONSTRAINT fk_idViewPosition FOREIGN KEY (fk_idViewPosition) REFERENCES VIEW_POSITION(idViewPosition),
CONSTRAINT fk_idPatientPosition FOREIGN KEY (fk_idPatientPosition) REFERENCES PATIENT_POSITION(idPatientPosition),
CONSTRAINT fk_idFocalSpot FOREIGN KEY (fk_idFocalSpot) REFERENCES FOCAL_SPOT(idFocalSpot),
CONSTRAINT fk_idPatientType FOREIGN KEY (fk_idPatientType) REFERENCES PATIENT_TYPE(idPatientType),
CONSTRAINT fk_idProtocol FOREIGN KEY (fk_idProtocol) REFERENCES PROTOCOL(idProtocol),
CONSTRAINT fk_idTensionUnit FOREIGN KEY (fk_idTensionUnit) REFERENCES UNIT(idUnit),
CONSTRAINT fk_idIntensityUnit FOREIGN KEY (fk_idIntensityUnit) REFERENCES UNIT(idUnit),
CONSTRAINT fk_idExposureTechnique FOREIGN KEY (fk_idExposureTechnique) REFERENCES EXPOSURE_TECHNIQUE(idExposureTechnique),
CONSTRAINT fk_idFilmScreen FOREIGN KEY (fk_idFilmScreen) REFERENCES FILM_SCREEN(idFilmScreen),
CONSTRAINT fk_idTimeUnit FOREIGN KEY (fk_idTimeUnit) REFERENCES UNIT(idUnit),
CONSTRAINT fk_idTableSetting FOREIGN KEY (fk_idTableSetting) REFERENCES TABLE_SETTING(idTableSetting),
CONSTRAINT fk_idDistanceUnit FOREIGN KEY (fk_idDistanceUnit) REFERENCES UNIT(idUnit),
CONSTRAINT fk_idColFilter FOREIGN KEY (fk_idColFilter) REFERENCES COL_FILTER(idColFilter));

CREATE TABLE SCOPY_SETTING (
pulsePerSeconds REAL,
fk_idScopyMode VARCHAR(30),
fk_idScopyABS VARCHAR(30),
fk_idMagnification VARCHAR(30),
fk_idABSCurve VARCHAR(30),
fk_idRadCurve VARCHAR(30),
fk_idDoseLevel VARCHAR(30),
fKv REAL DEFAULT 0,
fMa REAL DEFAULT 0,
CONSTRAINT pk_scopySetting PRIMARY KEY (idSetting),
CONSTRAINT fk_idScopyMode FOREIGN KEY (fk_idScopyMode) REFERENCES SCOPY_MODE(idScopyMode),
CONSTRAINT fk_idScopyABS FOREIGN KEY (fk_idScopyABS) REFERENCES SCOPY_ABS(idScopyABS),
CONSTRAINT fk_idMagnification FOREIGN KEY (fk_idMagnification) REFERENCES MAGNIFICATION(idMagnification),
CONSTRAINT fk_idABSCurve FOREIGN KEY (fk_idABSCurve) REFERENCES CURVE(idCurve),
CONSTRAINT fk_idRadCurve FOREIGN KEY (fk_idRadCurve) REFERENCES CURVE(idCurve),
CONSTRAINT fk_idDoseLevel FOREIGN KEY (fk_idDoseLevel) REFERENCES DOSE(idDose)
) INHERITS (SETTING);

CREATE TABLE TOMOGRAPHY_SETTING (
CONSTRAINT pk_tomographySetting PRIMARY KEY (idSetting)
) INHERITS (SETTING);

-- The translated details of a setting; a setting may live in SETTING or in a table inheriting it,
-- so fk_idSetting has no foreign key
CREATE TABLE TRAD_SETTING (
fk_idLanguage VARCHAR(30) NOT NULL,
fk_idSetting INT NOT NULL,
bodyPositionDetails VARCHAR(255),
CONSTRAINT pk_tradSetting PRIMARY KEY (fk_idLanguage, fk_idSetting),
CONSTRAINT fk_idLanguage FOREIGN KEY (fk_idLanguage) REFERENCES LANGUAGE(idLanguage));

-- Ids of SETTING and of the tables inheriting it stay unique (function CheckPKSetting, first in this script)
CREATE TRIGGER CheckPKScopySetting BEFORE INSERT ON SCOPY_SETTING FOR EACH ROW EXECUTE PROCEDURE CheckPKSetting ();
CREATE TRIGGER CheckPKTomographySetting BEFORE INSERT ON TOMOGRAPHY_SETTING FOR EACH ROW EXECUTE PROCEDURE CheckPKSetting ();

-- Id sequences (nextval/setval by PlatinumDataConnection; no column default uses them, so they can be recreated)
CREATE SEQUENCE procedure_sequence INCREMENT BY 1 START WITH 1;
CREATE SEQUENCE protocol_sequence INCREMENT BY 1 START WITH 1;
CREATE SEQUENCE setting_sequence INCREMENT BY 1 START WITH 1;
CREATE SEQUENCE table_setting_sequence INCREMENT BY 1 START WITH 1;
CREATE SEQUENCE workstation_sequence INCREMENT BY 1 START WITH 1;
