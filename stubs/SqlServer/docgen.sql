-- The document database of the SQL Server stand-in, in PostgreSQL's dialect: the tables, views
-- and functions that DOCGEN's queries read.
create schema dbo;

create function dbo.BinaryToBase64(daten bytea) returns text language sql immutable
  as $$ select translate(encode(daten, 'base64'), E'\n', '') $$;

create table office_vorlage_datei (
  office_vorlage_dateinr int primary key,
  vorlage bytea,
  applikation varchar(20),
  extension varchar(10)
);

create table dokument (
  dokumentid varchar(22) primary key,
  dokumenttypnr int,
  office_vorlage_dateinr int references office_vorlage_datei,
  partnernr varchar(20),
  ersteller varchar(20),
  bezeichnung varchar(255),
  erstellt_am timestamp,
  dokument bytea,
  doktype varchar(1),
  extension varchar(10)
);

create table dokumentwert (
  dokumentid varchar(22) references dokument,
  beginntextmarke varchar(255) not null default '',
  endetextmarke varchar(255) not null default '',
  feldname varchar(255) not null default '',
  xvalue text
);

create function sp_dokumentwerte(p_dokumentid varchar, p_modus int)
  returns table (beginntextmarke varchar, endetextmarke varchar, feldname varchar, xvalue text) language sql
  as $$ select beginntextmarke, endetextmarke, feldname, xvalue from dokumentwert where dokumentid = p_dokumentid $$;

create table dokument_makro (
  dokumentid varchar(22) references dokument,
  makro varchar(255),
  bookmark varchar(255),
  reihenfolge int
);

create view view_ER_Makros as select dokumentid, makro, bookmark, reihenfolge from dokument_makro;

create table pdf_parameter (
  dokumentid varchar(22) references dokument,
  sort int,
  funktion int,
  officeelementtype int,
  officeelement varchar(255),
  officeelementinhaltalt text,
  officeelementinhaltneu text,
  kopienummer int,
  dokumentteil int
);

create view Relaunch_View_PDF_Parameter as select * from pdf_parameter;
