-- The report tables of schema FOUNDATION (PostgreSQL) as mappings.xml maps them, with the version
-- rows that ZalvaviaSchema reads (24.1, the least ZalvaviaDataReportStorage accepts). Applied by
-- ZalvaviaDataReportStorage.CreateSchema; existing objects are kept. A context's children are
-- written before the context itself and go with it (deferred foreign keys, ON DELETE CASCADE).
CREATE SCHEMA IF NOT EXISTS foundation;
CREATE TABLE IF NOT EXISTS foundation.db_settings (skey varchar(100) PRIMARY KEY, nvalue int NOT NULL);
INSERT INTO foundation.db_settings (skey, nvalue) VALUES ('VERSION_0', 24), ('VERSION_1', 1), ('VERSION_2', 0), ('VERSION_3', 0) ON CONFLICT (skey) DO NOTHING;
CREATE TABLE IF NOT EXISTS foundation.jm_report_context (sjobid varchar(100) PRIMARY KEY, stranslationcontext text, ntranslationrevision int NOT NULL, sapplication text, ssequence text, sjobdescription text, sreportdescription text, sbasepath text, sreportpath text, dcreated timestamptz, nruntime int NOT NULL, sprofile text, nuserid int, sresultokcolor text, sreportstructure text);
CREATE TABLE IF NOT EXISTS foundation.jm_report_structure (nid bigserial PRIMARY KEY, sjobid varchar(100) NOT NULL REFERENCES foundation.jm_report_context (sjobid) ON DELETE CASCADE DEFERRABLE INITIALLY DEFERRED, ntype int NOT NULL, sparentid text, nindex int NOT NULL, soriginalitemid text, sitemid text, sitemname text, nseverity int NOT NULL, nfindingcount int NOT NULL, bcompleted boolean NOT NULL, bshowinsummary boolean NOT NULL);
CREATE TABLE IF NOT EXISTS foundation.jm_report_finding (nid bigserial PRIMARY KEY, nreportstructureidfk bigint NOT NULL REFERENCES foundation.jm_report_structure (nid) ON DELETE CASCADE, ssubject text, slocalizedsubject text, ssubjectcode text, sitemtype text, sitemid text, sdetail text, ncount int NOT NULL);
CREATE TABLE IF NOT EXISTS foundation.jm_report_attribute_value (sjobid varchar(100) NOT NULL REFERENCES foundation.jm_report_context (sjobid) ON DELETE CASCADE DEFERRABLE INITIALLY DEFERRED, skey text NOT NULL, nindex int NOT NULL, svalue text, PRIMARY KEY (sjobid, skey, nindex));
CREATE TABLE IF NOT EXISTS foundation.jm_report_severity (sjobid varchar(100) NOT NULL REFERENCES foundation.jm_report_context (sjobid) ON DELETE CASCADE DEFERRABLE INITIALLY DEFERRED, nlevel int NOT NULL, sname text, scolor text, ncount int NOT NULL, PRIMARY KEY (sjobid, nlevel));
CREATE TABLE IF NOT EXISTS foundation.jm_report_translation (scontext text NOT NULL, nrevision int NOT NULL, si18n text NOT NULL, sen text, PRIMARY KEY (scontext, si18n, nrevision));
