/*
 * Brings a PostgreSQL schema forward one version at a time. It runs a fixed SQL script chosen by
 * the current version number, then calls itself until the required version is reached. Each script
 * rewrites the single VERSION row to the next number, alters tables and adds lookup or translation
 * rows, and it goes to the server as one Npgsql command on the shared myConnection. After each
 * script the stored version is read back into myCurrentVersion and
 * runCurrentVersionRegisteredQueries is called. The outcome reaches listeners as a BoolEventArgs
 * through one of two events, chosen by isUsingTestDatabase, and a failing script rethrows its
 * exception after the false event.
 */
namespace PlatinumView {
#region Using Directives
    using System;
    using Npgsql;
#endregion

    public partial class PlatinumDataConnection : IDisposable {
        /// <summary>
        /// Updates the database to the required Version based on the current one
        /// </summary>
        private void updateDatabaseVersion(int current, int required) {
            // Only consoles whose multiconsoleMode is not 2 run migrations; with mode 2 the method
            // returns at once, runs no SQL and raises neither UpdateScriptSuccessfulOnDatabase nor UpdateScriptSuccessfulOnTestDatabase, so no listener hears
            // success or failure.
            if (myApp.settings.multiconsoleMode != 2) {
                // There are three outcomes here. A lower current version runs the script chain, an
                // equal one reports success without touching the database, and a higher one
                // reports failure without throwing. For example, current 24 with required 23 falls
                // to the last branch and raises false.
                if (current < required) {
                    try {
                        // queries stays null for any version that has no case below (0, 1, or 24
                        // and above). That skips execution and the version refresh, but current is
                        // still advanced at the end of the try.
                        String queries = null;
                        switch (current) {
                            // Each case holds the script that moves the schema from the case
                            // number to the next one. Each starts by emptying VERSION and
                            // inserting the new number, so VERSION ends with exactly one row; for
                            // case 2 that row is '3'.
                            case 2:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('3');";
                                // ADD COLUMN with NOT NULL succeeds on a table that already has
                                // rows only because a DEFAULT is given, which writes FALSE into
                                // every existing workstation.
                                queries += " ALTER TABLE WORKSTATION ADD COLUMN isInStitchingMode BOOLEAN NOT NULL DEFAULT FALSE;";
                                // Seven French labels, one per body part id. The same seven ids,
                                // SPINE through ARMS, get Italian, Russian and Spanish labels in
                                // cases 16, 18 and 21.
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('FR', 'SPINE', 'Rachis');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('FR', 'ABDOMEN', 'Abdomen');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('FR', 'CRANE', 'Crane');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('FR', 'THORAX', 'Thorax');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('FR', 'PELVIS', 'Pelvis');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('FR', 'LEGS', 'Membres inf.');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('FR', 'ARMS', 'Membres sup.');";
                                break;
                            case 3:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('4');";
                                // Both triggers are dropped and then recreated under the same
                                // names as BEFORE INSERT row triggers calling CheckPKSetting.
                                // Dropping first is required because CREATE TRIGGER fails when a
                                // trigger of that name already exists on the table.
                                queries += " DROP TRIGGER CheckPKScopySetting ON SCOPY_SETTING;";
                                queries += " DROP TRIGGER CheckPKTomographySetting ON TOMOGRAPHY_SETTING;";
                                queries += " CREATE TRIGGER CheckPKTomographySetting BEFORE INSERT ON TOMOGRAPHY_SETTING FOR EACH ROW EXECUTE PROCEDURE CheckPKSetting ();";
                                queries += " CREATE TRIGGER CheckPKScopySetting BEFORE INSERT ON SCOPY_SETTING FOR EACH ROW EXECUTE PROCEDURE CheckPKSetting ();";
                                queries += " ALTER TABLE trad_setting DROP CONSTRAINT fk_idSetting;";
                                // geneID is added as a nullable column, filled from idWorkstation,
                                // and only then set NOT NULL. Adding it as NOT NULL with no
                                // default would fail on a table that already has rows.
                                queries += " ALTER TABLE workstation ADD COLUMN geneID VARCHAR(30);";
                                queries += " UPDATE workstation set geneID = idWorkstation;";
                                queries += " ALTER TABLE workstation ALTER COLUMN geneID SET NOT NULL;";
                                queries += " DROP SEQUENCE IF EXISTS workstation_sequence;";
                                // The sequence restarts at 1 and nextval is called four times
                                // below. That consumes the values 1 to 4, so the next nextval
                                // returns 5.
                                queries += " CREATE SEQUENCE workstation_sequence INCREMENT BY 1 START WITH 1;";
                                queries += " SELECT nextval('workstation_sequence');";
                                queries += " SELECT nextval('workstation_sequence');";
                                queries += " SELECT nextval('workstation_sequence');";
                                queries += " SELECT nextval('workstation_sequence');";
                                // French labels for eight patient positions, eight view positions
                                // and four laterality codes. The same code sets are repeated for
                                // Italian, Russian and Spanish in later cases.
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('FR', 'HFP', 'Tête d abord - Sur le ventre');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('FR', 'HFDR', 'Tête d abord - Décubitus droit');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('FR', 'FFDR', 'Pieds d abord - Décubitus droit');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('FR', 'FFP', 'Pieds d abord - Sur le ventre');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('FR', 'HFS', 'Tête d abord - Sur le dos');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('FR', 'HFDL', 'Tête d abord - Décubitus gauche');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('FR', 'FFDL', 'Pieds d abord - Décubitus gauche');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('FR', 'FFS', 'Pieds d abord - Sur le dos');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('FR', 'AP', 'Antéro - Postérieur');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('FR', 'PA', 'Postéro - Antérieur');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('FR', 'LL', 'Latéral gauche');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('FR', 'RL', 'Latéral droit');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('FR', 'RLD', 'Décubitus latéral droit');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('FR', 'LLD', 'Décubitus latéral gauche');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('FR', 'RLO', 'Latéral droit oblique');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('FR', 'LLO', 'Latéral gauche oblique');";
                                queries += " INSERT INTO TRAD_LATERALITY VALUES('FR', 'R', 'Droite');";
                                queries += " INSERT INTO TRAD_LATERALITY VALUES('FR', 'L', 'Gauche');";
                                queries += " INSERT INTO TRAD_LATERALITY VALUES('FR', 'U', 'Ni droite, ni gauche');";
                                queries += " INSERT INTO TRAD_LATERALITY VALUES('FR', 'B', 'Droite et gauche');";
                                break;
                            case 4:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('5');";
                                // Lowercase SQL works the same way, because PostgreSQL treats
                                // keywords without regard to case and folds unquoted identifiers.
                                // This adds one CURVE row with id '0'.
                                queries += " insert into CURVE values ('0', 'curveDisabled');";
                                break;
                            case 5:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('6');";
                                // Magnification ids are renamed in three steps: insert the new
                                // ids, repoint scopy_setting rows from each old id to its new one,
                                // and only then delete the old ids. For example, a setting holding
                                // 'MED' ends up with '1'. Deleting first would leave those rows
                                // holding ids that no longer exist in magnification.
                                queries += " insert into magnification values('Nominal', 'minMagnification');";
                                queries += " insert into magnification values('1', 'medMagnification');";
                                queries += " insert into magnification values('2', 'bigMagnification');";
                                queries += " insert into magnification values('3', 'fullMagnification');";
                                queries += " update scopy_setting set fk_idmagnification='Nominal' where fk_idmagnification='MIN';";
                                queries += " update scopy_setting set fk_idmagnification='1' where fk_idmagnification='MED';";
                                queries += " update scopy_setting set fk_idmagnification='2' where fk_idmagnification='BIG';";
                                queries += " update scopy_setting set fk_idmagnification='3' where fk_idmagnification='FULL';";
                                queries += " delete from magnification where idmagnification='MIN';";
                                queries += " delete from magnification where idmagnification='MED';";
                                queries += " delete from magnification where idmagnification='BIG';";
                                queries += " delete from magnification where idmagnification='FULL';";
                                // Adds the tomography flag with a FALSE default, so every existing
                                // workstation gets a value. Case 19 later reads this flag to pick
                                // a table mode and then drops it.
                                queries += " ALTER TABLE WORKSTATION ADD COLUMN isInTomographyMode BOOLEAN NOT NULL DEFAULT FALSE;";
                                break;
                            case 6:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('7');";
                                // table_setting is dropped if it exists and then created, so an
                                // existing table of that name cannot make CREATE TABLE fail. It
                                // takes over the positioning columns that SETTING loses further
                                // down, plus directMode.
                                queries += " DROP TABLE IF EXISTS table_setting;";
                                queries += " CREATE TABLE table_setting (";
                                queries += " idTableSetting INT NOT NULL,";
                                queries += " resourceID VARCHAR(100),";
                                queries += " crossVal REAL, longVal REAL,";
                                queries += " panelIOVal REAL, panelHFVal REAL, lifterVal REAL, SFDVal REAL, focalVal REAL, tiltingVal REAL, tubeIncidenceVal REAL,";
                                queries += " directMode BOOLEAN,";
                                queries += " parkedGrid BOOLEAN, nbShotsPerFilm INT,";
                                queries += " fk_idDistanceUnit VARCHAR(30), fk_idAngleUnit VARCHAR(30), fk_idColFilter INT,";
                                queries += " CONSTRAINT pk_tableSetting PRIMARY KEY (idTableSetting),";
                                queries += " CONSTRAINT fk_idDistanceUnit FOREIGN KEY (fk_idDistanceUnit) REFERENCES UNIT(idUnit),";
                                queries += " CONSTRAINT fk_idAngleUnit FOREIGN KEY (fk_idAngleUnit) REFERENCES UNIT(idUnit),";
                                queries += " CONSTRAINT fk_idColFilter FOREIGN KEY (fk_idColFilter) REFERENCES COL_FILTER(idColFilter));";
                                queries += " DROP SEQUENCE IF EXISTS table_setting_sequence;";
                                queries += " CREATE SEQUENCE table_setting_sequence INCREMENT BY 1 START WITH 1;";
                                // TRAD_TABLE_SETTING has to be created after table_setting,
                                // because its fk_idTableSetting constraint references
                                // table_setting's primary key.
                                queries += " DROP TABLE IF EXISTS TRAD_TABLE_SETTING;";
                                queries += " CREATE TABLE TRAD_TABLE_SETTING (";
                                queries += " fk_idLanguage VARCHAR(30) NOT NULL,";
                                queries += " fk_idTableSetting INT NOT NULL,";
                                queries += " name VARCHAR(100),";
                                queries += " CONSTRAINT pk_tradTableSetting PRIMARY KEY (fk_idLanguage, fk_idTableSetting),";
                                queries += " CONSTRAINT fk_idLanguage FOREIGN KEY (fk_idLanguage) REFERENCES LANGUAGE(idLanguage),";
                                queries += " CONSTRAINT fk_idTableSetting FOREIGN KEY (fk_idTableSetting) REFERENCES table_setting(idTableSetting));";
                                // No statement copies the values of the fourteen columns dropped
                                // from SETTING into table_setting. The new table therefore starts
                                // empty, and existing settings get a NULL fk_idTableSetting.
                                queries += " ALTER TABLE SETTING DROP COLUMN crossVal;";
                                queries += " ALTER TABLE SETTING DROP COLUMN longVal;";
                                queries += " ALTER TABLE SETTING DROP COLUMN panelIOVal;";
                                queries += " ALTER TABLE SETTING DROP COLUMN panelHFVal;";
                                queries += " ALTER TABLE SETTING DROP COLUMN lifterVal;";
                                queries += " ALTER TABLE SETTING DROP COLUMN SFDVal;";
                                queries += " ALTER TABLE SETTING DROP COLUMN focalVal;";
                                queries += " ALTER TABLE SETTING DROP COLUMN tiltingVal;";
                                queries += " ALTER TABLE SETTING DROP COLUMN tubeIncidenceVal;";
                                queries += " ALTER TABLE SETTING DROP COLUMN parkedGrid;";
                                queries += " ALTER TABLE SETTING DROP COLUMN nbShotsPerFilm;";
                                queries += " ALTER TABLE SETTING DROP COLUMN fk_idDistanceUnit;";
                                queries += " ALTER TABLE SETTING DROP COLUMN fk_idAngleUnit;";
                                queries += " ALTER TABLE SETTING DROP COLUMN fk_idColFilter;";
                                queries += " ALTER TABLE SETTING ADD COLUMN fk_idTableSetting INT;";
                                // A REFERENCES clause that names only a table points the foreign
                                // key at that table's primary key, here idTableSetting.
                                queries += " ALTER TABLE SETTING ADD FOREIGN KEY (fk_idTableSetting) REFERENCES table_setting;";
                                break;
                            case 7:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('8');";
                                // Every existing row gets FALSE for isPositionVisible through its
                                // default. columnval defaults to 0 but is nullable, so it can
                                // still be set to NULL later.
                                queries += " ALTER TABLE TABLE_SETTING ADD COLUMN isPositionVisible BOOL NOT NULL DEFAULT FALSE;";
                                queries += " ALTER TABLE TABLE_SETTING ADD COLUMN columnval REAL DEFAULT '0';";
                                break;
                            case 8:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('9');";
                                // parkedgrid is dropped from TABLE_SETTING. crossval and longval
                                // move back onto SETTING with a default of 43, which fills every
                                // existing row.
                                queries += " ALTER TABLE TABLE_SETTING DROP COLUMN parkedgrid;";
                                queries += " ALTER TABLE SETTING ADD COLUMN crossval REAL DEFAULT '43';";
                                queries += " ALTER TABLE SETTING ADD COLUMN longval REAL DEFAULT '43';";
                                //GridNeeded state the grid is needed for this specific setting
                                queries += " ALTER TABLE SETTING ADD COLUMN gridNeeded BOOLEAN DEFAULT 'False';";
                                //Measure Unit (cross and long are stored in mm)
                                queries += " ALTER TABLE SETTING ADD COLUMN fk_idDistanceUnit VARCHAR(30) DEFAULT 'mm';";
                                // The column above fills every existing setting with 'mm', so this
                                // constraint holds only if UNIT has a row whose idUnit is 'mm'.
                                queries += " ALTER TABLE SETTING ADD CONSTRAINT fk_idDistanceUnit FOREIGN KEY (fk_idDistanceUnit) REFERENCES UNIT(idUnit);";
                                //Additional ExamType
                                queries += " INSERT INTO EXAM_TYPE VALUES('STITCHING', null, true);";
                                // Procedures whose fk_examtype is an empty string are moved to
                                // GRAPHY_SCOPY. Rows holding NULL are not matched by = ''.
                                queries += " UPDATE EXAM_TYPE SET aecenabled='true' WHERE idexamtype='GRAPHY_SCOPY';";
                                queries += " UPDATE PROCEDURE SET fk_examtype='GRAPHY_SCOPY' WHERE fk_examtype='';";
                                //Laterality in protocol table
                                queries += " ALTER TABLE SETTING DROP COLUMN fk_idlaterality;";
                                // Laterality moves from SETTING to PROTOCOL with no copy between
                                // them. Every protocol therefore starts with a NULL
                                // fk_idlaterality, which the foreign key accepts.
                                queries += " ALTER TABLE PROTOCOL ADD COLUMN fk_idlaterality VARCHAR(30);";
                                queries += " ALTER TABLE PROTOCOL ADD CONSTRAINT fk_idlaterality FOREIGN KEY (fk_idlaterality) REFERENCES LATERALITY(idlaterality);";
                                //FKv & fMa in scopy_setting DEFAULT '0'
                                queries += " ALTER TABLE SCOPY_SETTING ADD COLUMN fKv REAL DEFAULT 0;";
                                queries += " ALTER TABLE SCOPY_SETTING ADD COLUMN fMa REAL DEFAULT 0;";
                                //Add isAPRVisible state
                                queries += " ALTER TABLE WORKSTATION ADD COLUMN isaprvisible BOOL NOT NULL DEFAULT TRUE;";
                                break;
                            case 9:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('10');";
                                // masval is NOT NULL with a default of '0', so existing settings
                                // get 0. The tracking flag is added as FALSE and is read later by
                                // case 19.
                                queries += " ALTER TABLE SETTING ADD COLUMN masval REAL NOT NULL DEFAULT '0';";
                                queries += " ALTER TABLE WORKSTATION ADD COLUMN isInTrackingMode BOOLEAN NOT NULL DEFAULT FALSE;";
                                break;
                            case 10:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('11');";
                                // Removes the 'OFF' magnification id. The statements are joined
                                // with no space after the semicolon, which PostgreSQL parses the
                                // same way.
                                queries += "DELETE FROM magnification WHERE idmagnification='OFF';";
                                break;
                            case 11:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('12');";
                                // col_filter gains resourceid before the four inserts, which is
                                // why each insert can supply two values, an id and a resource
                                // name. Case 19 drops resourceid again.
                                queries += " ALTER TABLE col_filter ADD COLUMN resourceid VARCHAR(100);";
                                queries += "INSERT INTO col_filter VALUES('1', 'filterNoneImage');";
                                queries += "INSERT INTO col_filter VALUES('2', 'filter2AlImage');";
                                queries += "INSERT INTO col_filter VALUES('3', 'filterAlCuImage');";
                                queries += "INSERT INTO col_filter VALUES('4', 'filterAl2CuImage');";
                                // The fk_idColFilter link moves from TABLE_SETTING to SETTING. The
                                // new column defaults to '1', the id inserted just above, so
                                // existing settings satisfy the foreign key added next. Case 20
                                // adds a nullable fk_idColFilter back to TABLE_SETTING.
                                queries += "ALTER TABLE TABLE_SETTING DROP COLUMN fk_idColFilter;";
                                queries += "ALTER TABLE SETTING ADD COLUMN fk_idColFilter INT DEFAULT '1';";
                                queries += "ALTER TABLE SETTING ADD CONSTRAINT fk_idColFilter FOREIGN KEY (fk_idColFilter) REFERENCES COL_FILTER(idColFilter);";
                                break;
                            case 12:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('13');";
                                // Cases 12 and 13 each add one nullable REAL column with no
                                // default: sidval on table_setting and irisval on setting.
                                queries += "ALTER TABLE table_setting ADD COLUMN sidval REAL;";
                                break;
                            case 13:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('14');";
                                queries += "ALTER TABLE setting ADD COLUMN irisval REAL;";
                                break;
                            case 14:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('15');";
                                // sequenceorder and feet_to_head are added with no defaults, so
                                // they are NULL everywhere. The only exception is STITCHING
                                // procedures, which the next update sets to true.
                                queries += "ALTER TABLE corresponds ADD COLUMN sequenceorder INTEGER;";
                                queries += "ALTER TABLE procedure ADD COLUMN feet_to_head BOOLEAN;";
                                queries += "UPDATE procedure SET feet_to_head='true' WHERE fk_examtype='STITCHING';";
                                // fk_idexamtype is dropped from PROTOCOL here, while PROCEDURE
                                // keeps fk_examtype until case 19.
                                queries += " ALTER TABLE PROTOCOL DROP COLUMN fk_idexamtype;";
                                queries += "ALTER TABLE protocol ADD COLUMN fk_idworkstation VARCHAR(30);";
                                queries += "ALTER TABLE protocol ADD CONSTRAINT fk_idworkstation FOREIGN KEY (fk_idworkstation) REFERENCES workstation(idworkstation);";
                                // The workstation link moves from setting to protocol. Each
                                // protocol takes fk_idworkstation from its first matching setting
                                // row (LIMIT 1 OFFSET 0 with no ORDER BY, so no defined order),
                                // and a protocol with no settings gets NULL. This copy must run
                                // before the next statement drops the source column.
                                queries += " UPDATE protocol p SET fk_idworkstation=(SELECT fk_idworkstation FROM setting WHERE idsetting=(SELECT idsetting FROM setting WHERE fk_idprotocol=p.idprotocol LIMIT 1 OFFSET 0));";
                                queries += " ALTER TABLE setting DROP COLUMN fk_idworkstation;";
                                break;
                            case 15:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('16');";
                                // IMAGER is created with three rows. workstation.fk_idimager
                                // defaults to 'base', one of those rows, so the foreign key added
                                // next holds for every existing workstation.
                                queries += " DROP TABLE IF EXISTS IMAGER;";
                                queries += " CREATE TABLE IMAGER (";
                                queries += " idImager VARCHAR(30) NOT NULL,";
                                queries += " resourceID VARCHAR(100),";
                                queries += " CONSTRAINT pk_imager PRIMARY KEY (idImager));";
                                queries += " INSERT INTO IMAGER VALUES ('base', 'filmImager');";
                                queries += " INSERT INTO IMAGER VALUES ('flash', 'flashImager');";
                                queries += " INSERT INTO IMAGER VALUES ('eol', 'eolImager');";
                                queries += " ALTER TABLE workstation ADD COLUMN fk_idimager VARCHAR(30) DEFAULT 'base';";
                                queries += " ALTER TABLE workstation ADD CONSTRAINT fk_idimager FOREIGN KEY (fk_idimager) REFERENCES imager(idImager);";
                                // Every workstation is set visible, and settings get
                                // collimatorAutoMode FALSE. Case 19 later drops isaprvisible.
                                queries += " UPDATE workstation SET isaprvisible='true';";
                                queries += " ALTER TABLE setting ADD COLUMN collimatorAutoMode BOOLEAN NOT NULL DEFAULT 'false';";
                                break;
                            case 16:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('17');";
                                // The LANGUAGE row for 'IT' is inserted ahead of the translation
                                // rows that use the same code. This case adds 27 translation rows:
                                // 7 body parts, 8 patient positions, 8 view positions and 4
                                // lateralities.
                                queries += " INSERT INTO LANGUAGE VALUES('IT', 'Italiano', null);";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('IT', 'SPINE', 'Colonna');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('IT', 'ABDOMEN', 'Addome');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('IT', 'CRANE', 'Cranio');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('IT', 'THORAX', 'Torace');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('IT', 'PELVIS', 'Pelvi');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('IT', 'LEGS', 'Gambe');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('IT', 'ARMS', 'Braccia');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('IT', 'HFP', 'Testa avanti-prono');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('IT', 'HFDR', 'Testa avanti-decubito destro');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('IT', 'FFDR', 'Piedi avanti-decubito destro');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('IT', 'FFP', 'Piedi avanti-prono');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('IT', 'HFS', 'Testa avanti-supino');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('IT', 'HFDL', 'Testa avanti-decubito sinistro');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('IT', 'FFDL', 'Piedi avanti-decubito sinistro');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('IT', 'FFS', 'Piedi avanti-supino');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('IT', 'AP', 'Anteriore / Posteriore');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('IT', 'PA', 'Posteriore / Anteriore');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('IT', 'LL', 'Laterale sinistra');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('IT', 'RL', 'Laterale destra');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('IT', 'RLD', 'Laterale destra decubitus');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('IT', 'LLD', 'Laterale sinistra decubitus');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('IT', 'RLO', 'Laterale destra obliquo');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('IT', 'LLO', 'Laterale sinistra obliquo');";
                                queries += " INSERT INTO TRAD_LATERALITY VALUES('IT', 'R', 'Destra');";
                                queries += " INSERT INTO TRAD_LATERALITY VALUES('IT', 'L', 'Sinistra');";
                                queries += " INSERT INTO TRAD_LATERALITY VALUES('IT', 'U', 'Non accoppiato');";
                                queries += " INSERT INTO TRAD_LATERALITY VALUES('IT', 'B', 'Sinistra e destra insieme');";
                                break;
                            case 17:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('18');";
                                // Five scan columns are added with an explicit NULL default, so
                                // existing settings hold NULL in each of them.
                                queries += " ALTER TABLE setting ADD COLUMN scanAngle REAL DEFAULT null;";
                                queries += " ALTER TABLE setting ADD COLUMN scanLength REAL DEFAULT null;";
                                queries += " ALTER TABLE setting ADD COLUMN scanInterval REAL DEFAULT null;";
                                queries += " ALTER TABLE setting ADD COLUMN nbScan REAL DEFAULT null;";
                                queries += " ALTER TABLE setting ADD COLUMN initialTOD REAL DEFAULT null;";
                                break;
                            case 18:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('19');";
                                // Same layout as case 16, for 'RU': one LANGUAGE row followed by
                                // 27 translation rows over the same ids.
                                queries += " INSERT INTO LANGUAGE VALUES('RU', 'Russian', null);";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('RU', 'SPINE', 'Позвоночник');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('RU', 'ABDOMEN', 'Брюшная полость');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('RU', 'CRANE', 'Шея');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('RU', 'THORAX', 'Грудная клетка');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('RU', 'PELVIS', 'Таз');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('RU', 'LEGS', 'Ноги');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('RU', 'ARMS', 'Руки');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('RU', 'HFP', 'Головой вперед – лицом вниз');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('RU', 'HFDR', 'Головой вперед – лежачее положение справа');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('RU', 'FFDR', 'Ноги вперед - лежачее положение справа');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('RU', 'FFP', 'Ноги вперед- лицом вниз');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('RU', 'HFS', 'Головой вперед - на спине');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('RU', 'HFDL', 'Головой вперед - лежачее положение слева');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('RU', 'FFDL', 'Ноги вперед - лежачее положение слева');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('RU', 'FFS', 'Ноги вперед - на спине');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('RU', 'AP', 'Передний / Задний');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('RU', 'PA', 'Задний / Передний');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('RU', 'LL', 'Левый бок');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('RU', 'RL', 'Правый бок');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('RU', 'RLD', 'Положение лежа на правом боку');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('RU', 'LLD', 'Положение лежа на левом боку');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('RU', 'RLO', 'Под углом на правом боку');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('RU', 'LLO', 'Под углом на левом боку');";
                                queries += " INSERT INTO TRAD_LATERALITY VALUES('RU', 'R', 'Правый');";
                                queries += " INSERT INTO TRAD_LATERALITY VALUES('RU', 'L', 'Левый');";
                                queries += " INSERT INTO TRAD_LATERALITY VALUES('RU', 'U', 'Непарный');";
                                queries += " INSERT INTO TRAD_LATERALITY VALUES('RU', 'B', 'И левый, и правый');";
                                break;
                            case 19:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('20');";

                                // TABLE_MODE table creation
                                queries += " DROP TABLE IF EXISTS TABLE_MODE;";
                                // TABLE_MODE is created with a resourceID column so the five
                                // inserts below can pass two values. resourceID is dropped near
                                // the end of this case, which is why cases 22 and 23 insert a
                                // single value.
                                queries += " CREATE TABLE TABLE_MODE (";
                                queries += " idTableMode VARCHAR(30) NOT NULL,";
                                queries += " resourceID VARCHAR(100),";
                                queries += " CONSTRAINT pk_table_mode PRIMARY KEY (idTableMode));";

                                // These five mode ids are the values that the workstation updates
                                // further down assign to fk_idtablemode.
                                queries += " INSERT INTO TABLE_MODE VALUES ('radio', 'normalWorkstation');";
                                queries += " INSERT INTO TABLE_MODE VALUES ('stitching', 'stitchingWorkstation2');";
                                queries += " INSERT INTO TABLE_MODE VALUES ('tomography', 'tomoWorkstation');";
                                queries += " INSERT INTO TABLE_MODE VALUES ('suspension', 'suspensionWorkstation');";
                                queries += " INSERT INTO TABLE_MODE VALUES ('direct', 'directWorkstation');";

                                // The new link columns are added as nullable because they are
                                // filled only by the updates further down.
                                queries += " ALTER TABLE workstation ADD COLUMN fk_idtablemode VARCHAR(30);";
                                queries += " ALTER TABLE protocol ADD COLUMN fk_geneid VARCHAR(30);";
                                queries += " ALTER TABLE protocol ADD COLUMN fk_idtablemode VARCHAR(30);";
                                queries += " ALTER TABLE protocol ADD COLUMN fk_idimager VARCHAR(30);";
                                queries += " ALTER TABLE procedure ADD COLUMN fk_geneid VARCHAR(30);";
                                queries += " ALTER TABLE procedure ADD COLUMN fk_idtablemode VARCHAR(30);";
                                queries += " ALTER TABLE procedure ADD COLUMN fk_idimager VARCHAR(30);";

                                // protocol's fk_idworkstation, which references
                                // workstation(idworkstation), is dropped before the old primary
                                // key, and pk_workstation is rebuilt later on (geneid,
                                // fk_idtablemode). procedure's fk_examtype constraint is dropped
                                // before EXAM_TYPE itself, and TRAD_EXAM_TYPE is dropped before
                                // EXAM_TYPE.
                                queries += " ALTER TABLE protocol DROP CONSTRAINT fk_idworkstation;";
                                queries += " ALTER TABLE workstation DROP CONSTRAINT pk_workstation;";
                                queries += " ALTER TABLE procedure DROP CONSTRAINT fk_examtype;";
                                queries += " DROP TABLE TRAD_EXAM_TYPE;";
                                queries += " DROP TABLE EXAM_TYPE;";

                                // Each update matches one exact combination of the four mode
                                // flags. Stitching alone gives 'stitching', tracking alone gives
                                // 'radio', tomography alone gives 'tomography', direct alone gives
                                // 'direct', and all four FALSE gives 'suspension'. Any other
                                // combination, such as two flags TRUE, leaves fk_idtablemode NULL.
                                // The primary key added later then fails on that row, and the
                                // upgrade aborts through the catch below.
                                queries += " UPDATE WORKSTATION SET fk_idtablemode='stitching' WHERE isinstitchingmode='True' AND isindirectmode='False' AND isintomographymode='False' AND isintrackingmode='False';";
                                queries += " UPDATE WORKSTATION SET fk_idtablemode='radio' WHERE isinstitchingmode='False' AND isindirectmode='False' AND isintomographymode='False' AND isintrackingmode='True';";
                                queries += " UPDATE WORKSTATION SET fk_idtablemode='tomography' WHERE isinstitchingmode='False' AND isindirectmode='False' AND isintomographymode='True' AND isintrackingmode='False';";
                                queries += " UPDATE WORKSTATION SET fk_idtablemode='suspension' WHERE isinstitchingmode='False' AND isindirectmode='False' AND isintomographymode='False' AND isintrackingmode='False';";
                                queries += " UPDATE WORKSTATION SET fk_idtablemode='direct' WHERE isinstitchingmode='False' AND isindirectmode='True' AND isintomographymode='False' AND isintrackingmode='False';";

                                // Protocols copy geneid, table mode and imager from the
                                // workstation they point to through fk_idworkstation, so these
                                // updates must run before that column is dropped. A protocol whose
                                // fk_idworkstation is NULL gets NULL in all three.
                                queries += " UPDATE PROTOCOL SET fk_geneid=(SELECT geneid FROM workstation WHERE protocol.fk_idworkstation = workstation.idworkstation);";
                                queries += " UPDATE PROTOCOL SET fk_idtablemode=(SELECT fk_idtablemode FROM workstation WHERE protocol.fk_idworkstation = workstation.idworkstation);";
                                queries += " UPDATE PROTOCOL SET fk_idimager=(SELECT fk_idimager FROM workstation WHERE protocol.fk_idworkstation = workstation.idworkstation);";

                                // Only STITCHING procedures get values, taken from the workstation
                                // in 'stitching' mode; other procedures get NULL. Each scalar
                                // subquery must return at most one row, so a STITCHING procedure
                                // with two stitching workstations makes the update fail and the
                                // upgrade abort.
                                queries += " UPDATE PROCEDURE SET fk_geneid=(SELECT geneid FROM workstation WHERE workstation.fk_idtablemode='stitching' AND procedure.fk_examtype = 'STITCHING');";
                                queries += " UPDATE PROCEDURE SET fk_idtablemode=(SELECT fk_idtablemode FROM workstation WHERE workstation.fk_idtablemode='stitching' AND procedure.fk_examtype = 'STITCHING');";
                                queries += " UPDATE PROCEDURE SET fk_idimager=(SELECT fk_idimager FROM workstation WHERE workstation.fk_idtablemode='stitching' AND procedure.fk_examtype = 'STITCHING');";

                                // IMAGER_EXAMS is dropped here but created only after the new
                                // workstation primary key exists. Its fk_workstation constraint
                                // references workstation's (fk_idtablemode, geneid) and needs a
                                // unique key on those columns.
                                queries += " DROP TABLE IF EXISTS IMAGER_EXAMS;";

                                queries += " ALTER TABLE workstation ADD CONSTRAINT fk_idtablemode FOREIGN KEY (fk_idtablemode) REFERENCES table_mode(idTableMode);";
                                // This primary key requires every workstation to have a non-NULL
                                // pair of geneid and fk_idtablemode, and no two workstations may
                                // share the same pair.
                                queries += " ALTER TABLE workstation ADD CONSTRAINT pk_workstation PRIMARY KEY (geneid, fk_idtablemode);";

                                queries += "CREATE TABLE IMAGER_EXAMS (";
                                queries += "fk_idtablemode VARCHAR(30), ";
                                queries += "fk_geneid VARCHAR(30), ";
                                queries += "fk_idimager VARCHAR(30), ";
                                queries += "CONSTRAINT pk_imager_exams PRIMARY KEY (fk_idtablemode, fk_geneid, fk_idimager), ";
                                queries += "CONSTRAINT fk_workstation FOREIGN KEY (fk_idtablemode, fk_geneid) REFERENCES WORKSTATION(fk_idtablemode, geneid), ";
                                queries += "CONSTRAINT fk_imager FOREIGN KEY (fk_idimager) REFERENCES IMAGER(idimager));";

                                // Inserts one IMAGER_EXAMS row per workstation, copying its mode,
                                // geneid and imager, so each protocol or procedure triple filled
                                // above has a matching row for the constraints added next. A
                                // triple with any NULL in it is not checked by those foreign keys.
                                queries += "INSERT INTO IMAGER_EXAMS(fk_idtablemode, fk_geneid, fk_idimager) SELECT fk_idtablemode, geneid, fk_idimager FROM WORKSTATION;";

                                // The constraint name fk_idworkstation is reused on protocol after
                                // the old constraint was dropped above. It now covers three
                                // columns instead of a single workstation id.
                                queries += " ALTER TABLE protocol ADD CONSTRAINT fk_idworkstation FOREIGN KEY (fk_geneid, fk_idtablemode, fk_idimager) REFERENCES IMAGER_EXAMS(fk_geneid, fk_idtablemode, fk_idimager);";
                                queries += " ALTER TABLE procedure ADD CONSTRAINT fk_idworkstation FOREIGN KEY (fk_geneid, fk_idtablemode, fk_idimager) REFERENCES IMAGER_EXAMS(fk_geneid, fk_idtablemode, fk_idimager);";

                                // Columns are dropped only after their data has been copied. This
                                // covers the protocol and procedure links, the workstation mode
                                // flags and the workstation imager, which now lives in
                                // IMAGER_EXAMS.
                                queries += "ALTER TABLE protocol DROP COLUMN fk_idworkstation;";
                                queries += "ALTER TABLE procedure DROP COLUMN fk_examtype;";
                                queries += "ALTER TABLE workstation DROP COLUMN isaprvisible;";
                                queries += "ALTER TABLE workstation DROP COLUMN idworkstation;";
                                queries += "ALTER TABLE workstation DROP COLUMN isinstitchingmode;";
                                queries += "ALTER TABLE workstation DROP COLUMN isindirectmode;";
                                queries += "ALTER TABLE workstation DROP COLUMN isintomographymode;";
                                queries += "ALTER TABLE workstation DROP COLUMN isintrackingmode;";
                                queries += "ALTER TABLE workstation DROP COLUMN fk_idimager;";

                                // resourceid is dropped from fifteen lookup tables, so later
                                // inserts into them, like those in cases 22 and 23, give only the
                                // id.
                                queries += "ALTER TABLE imager DROP COLUMN resourceid;";
                                queries += "ALTER TABLE table_mode DROP COLUMN resourceid;";
                                queries += "ALTER TABLE body_part DROP COLUMN resourceid;";
                                queries += "ALTER TABLE col_filter DROP COLUMN resourceid;";
                                queries += "ALTER TABLE curve DROP COLUMN resourceid;";
                                queries += "ALTER TABLE dose DROP COLUMN resourceid;";
                                queries += "ALTER TABLE film_screen DROP COLUMN resourceid;";
                                queries += "ALTER TABLE focal_spot DROP COLUMN resourceid;";
                                queries += "ALTER TABLE laterality DROP COLUMN resourceid;";
                                queries += "ALTER TABLE magnification DROP COLUMN resourceid;";
                                queries += "ALTER TABLE patient_position DROP COLUMN resourceid;";
                                queries += "ALTER TABLE patient_type DROP COLUMN resourceid;";
                                queries += "ALTER TABLE scopy_abs DROP COLUMN resourceid;";
                                queries += "ALTER TABLE scopy_mode DROP COLUMN resourceid;";
                                queries += "ALTER TABLE view_position DROP COLUMN resourceid;";
                                break;
                            case 20:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += "INSERT INTO VERSION VALUES ('21');";
                                // tomofocal defaults to 1150 for existing settings. TABLE_SETTING
                                // gets back an fk_idColFilter column that defaults to NULL, which
                                // the foreign key accepts, so existing rows need no matching
                                // filter row.
                                queries += "ALTER TABLE setting ADD COLUMN tomofocal REAL DEFAULT 1150;";
                                queries += "ALTER TABLE TABLE_SETTING ADD COLUMN fk_idColFilter INT DEFAULT null;";
                                queries += "ALTER TABLE TABLE_SETTING ADD CONSTRAINT fk_idColFilter FOREIGN KEY (fk_idColFilter) REFERENCES COL_FILTER(idColFilter);";
                                break;
                            case 21:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += "INSERT INTO VERSION VALUES ('22');";
                                // Same layout as cases 16 and 18, for 'ES': one LANGUAGE row and
                                // 27 translation rows.
                                queries += " INSERT INTO LANGUAGE VALUES('ES', 'Spanish', null);";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('ES', 'SPINE', 'Columna');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('ES', 'ABDOMEN', 'Abdomen');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('ES', 'CRANE', 'Craneo');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('ES', 'THORAX', 'Torax');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('ES', 'PELVIS', 'Pelvis');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('ES', 'LEGS', 'Piernas');";
                                queries += " INSERT INTO TRAD_BODY_PART VALUES('ES', 'ARMS', 'Brazos');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('ES', 'HFP', 'Cabeza primero-prono');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('ES', 'HFDR', 'Cabeza primero-decubito derecha');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('ES', 'FFDR', 'Pies primero-decubito right');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('ES', 'FFP', 'Pies primero-prono');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('ES', 'HFS', 'Cabeza primero-supino');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('ES', 'HFDL', 'Cabeza primero-decubito izquierda');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('ES', 'FFDL', 'Pies primero-decubito izquierda');";
                                queries += " INSERT INTO TRAD_PATIENT_POSITION VALUES('ES', 'FFS', 'Pies primero-supino');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('ES', 'AP', 'Anterior / Posterior');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('ES', 'PA', 'Posterior / Anterior');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('ES', 'LL', 'Lateral izquierda');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('ES', 'RL', 'Lateral derecha');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('ES', 'RLD', 'Lateral derecha decubito');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('ES', 'LLD', 'Lateral izquierda decubitos');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('ES', 'RLO', 'Lateral oblicua derecha');";
                                queries += " INSERT INTO TRAD_VIEW_POSITION VALUES('ES', 'LLO', 'Lateral oblique izquierda');";
                                queries += " INSERT INTO TRAD_LATERALITY VALUES('ES', 'R', 'Derecha');";
                                queries += " INSERT INTO TRAD_LATERALITY VALUES('ES', 'L', 'Izquierda');";
                                queries += " INSERT INTO TRAD_LATERALITY VALUES('ES', 'U', 'Desparejado');";
                                queries += " INSERT INTO TRAD_LATERALITY VALUES('ES', 'B', 'Ambos izquierda y derecha');";
                                break;
                            case 22:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('23');";
                                // After case 19, TABLE_MODE has only idTableMode, so a single
                                // value fills the row. Cases 22 and 23 each add one mode.
                                queries += " INSERT INTO TABLE_MODE VALUES ('urology');";
                                break;
                            case 23:
                                queries = "";
                                queries += "DELETE FROM VERSION;";
                                queries += " INSERT INTO VERSION VALUES ('24');";
                                queries += " INSERT INTO TABLE_MODE VALUES ('tomosynthesis');";
                                break;
                            // Versions with no script fall through with queries still null. The
                            // step is skipped and the chain moves on by one version.
                            default:
                                break;
                        }
                        // The whole script goes out as one command text holding many
                        // semicolon-separated statements. The using block disposes the command
                        // whether or not execution throws.
                        if (queries != null) {
                            NpgsqlCommand command = new NpgsqlCommand(queries, myConnection);
                            using (command) {
                                getExecuteNonQuery(command);
                            }
                            // The version is read back from the database rather than derived from
                            // current, and then runCurrentVersionRegisteredQueries runs. Neither
                            // happens for a skipped step.
                            myCurrentVersion = getDatabaseVersion();
                            runCurrentVersionRegisteredQueries();
                        }
                        // Each call advances exactly one version and then recurses, so going from
                        // 2 to 24 nests 22 frames. For example, current 22 with required 24 runs
                        // case 22 and recurses with 23. That call runs case 23, reaches 24 and
                        // reports success once.
                        current++;
                        if (current < required) {
                            updateDatabaseVersion(current, required);
                        } else {
                            // The test database reports through UpdateScriptSuccessfulOnTestDatabase and the real one through UpdateScriptSuccessfulOnDatabase,
                            // each to its own listeners, and only the real one writes the success
                            // log entry.
                            if (!isUsingTestDatabase) {
                                // Only the innermost frame, where current has reached required,
                                // writes the log entry and raises the event; the outer frames just
                                // return.
                                myLogs.addLogEntry("Database has been successfuly upgraded", 6);
                                if (this.UpdateScriptSuccessfulOnDatabase != null) {
                                    this.UpdateScriptSuccessfulOnDatabase(this, new BoolEventArgs(true));
                                }
                            } else if (this.UpdateScriptSuccessfulOnTestDatabase != null) {
                                this.UpdateScriptSuccessfulOnTestDatabase(this, new BoolEventArgs(true));
                            }
                        }
                    } catch (Exception) {
                        // The recursive call sits inside this try, so an exception from a later
                        // step passes through the catch of every pending frame. Each frame raises
                        // the false event before rethrowing, so listeners hear one false per
                        // frame. throw; passes on the original exception with its stack trace.
                        if (!isUsingTestDatabase) {
                            if (this.UpdateScriptSuccessfulOnDatabase != null) {
                                this.UpdateScriptSuccessfulOnDatabase(this, new BoolEventArgs(false));
                            }
                        } else if (this.UpdateScriptSuccessfulOnTestDatabase != null) {
                            this.UpdateScriptSuccessfulOnTestDatabase(this, new BoolEventArgs(false));
                        }
                        throw;
                    }
                } else if (current == required) {
                    // Equal versions on the first call mean there is nothing to do, so success is
                    // reported without logging or running SQL. Recursion never reaches this
                    // branch, because it only recurses while current is below required.
                    if (!isUsingTestDatabase) {
                        if (this.UpdateScriptSuccessfulOnDatabase != null) {
                            this.UpdateScriptSuccessfulOnDatabase(this, new BoolEventArgs(true));
                        }
                    } else if (this.UpdateScriptSuccessfulOnTestDatabase != null) {
                        this.UpdateScriptSuccessfulOnTestDatabase(this, new BoolEventArgs(true));
                    }
                } else {
                    // A database newer than required reports false but does not throw, unlike a
                    // failed script.
                    if (!isUsingTestDatabase) {
                        if (this.UpdateScriptSuccessfulOnDatabase != null) {
                            this.UpdateScriptSuccessfulOnDatabase(this, new BoolEventArgs(false));
                        }
                    } else if (this.UpdateScriptSuccessfulOnTestDatabase != null) {
                        this.UpdateScriptSuccessfulOnTestDatabase(this, new BoolEventArgs(false));
                    }
                }
            }
        }
    }
}
